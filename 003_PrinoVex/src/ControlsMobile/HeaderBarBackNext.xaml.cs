/*
 * Header bar that copies its bindable title and back-button text into the view model held in its
 * binding context, raises its own events for back, next and mail-queue taps, and opens an about
 * page on feedback taps. The view model is read once after InitializeComponent for the mail-queue
 * count, while the property handlers read the binding context anew on each change.
 */
using System;
using PrinoVex.ControlsModels;
using PrinoVex.Views;
using Microsoft.Maui.Controls;

namespace PrinoVex.ControlsMobile;

/// <summary>
/// HeaderBarBackNext.xaml
/// </summary>
public partial class HeaderBarBackNext : global::Microsoft.Maui.Controls.Grid
{
    public static readonly BindableProperty HeaderTitleProperty = BindableProperty.Create(
        nameof(HeaderTitle), typeof(string), typeof(HeaderBarBackNext), string.Empty, BindingMode.Default,
        propertyChanged: HeaderTitleChanged);

    public static readonly BindableProperty BackButtonTextProperty = BindableProperty.Create(
        nameof(BackButtonText), typeof(string), typeof(HeaderBarBackNext), string.Empty, BindingMode.Default,
        propertyChanged: BackButtonTextChanged);

    private readonly HeaderBarBackNextViewModel PageViewModel;

    public event MailQueuePressed OnMailQueuePressed;

    public event MenuActionBack OnMenuActionBack;

    public event MenuActionNext OnMenuActionNext;

    public HeaderBarBackNext()
    {
        InitializeComponent();
        // The cast yields null when the context set by the XAML is not a
        // HeaderBarBackNextViewModel.
        PageViewModel = BindingContext as HeaderBarBackNextViewModel;
    }

    public string HeaderTitle
    {
        get => (string)GetValue(HeaderTitleProperty);
        set => SetValue(HeaderTitleProperty, value);
    }

    public string BackButtonText
    {
        get => (string)GetValue(BackButtonTextProperty);
        set => SetValue(BackButtonTextProperty, value);
    }

    private static void HeaderTitleChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // A context of any other type drops the value; a null new value is stored as an empty
        // string.
        if (bindable.BindingContext is HeaderBarBackNextViewModel viewModel)
        {
            viewModel.HeaderTitle = newValue as string ?? string.Empty;
        }
    }

    private static void BackButtonTextChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable.BindingContext is HeaderBarBackNextViewModel viewModel)
        {
            viewModel.BackButtonText = newValue as string ?? string.Empty;
        }
    }

    public void SetMailQueueCount(int queueCount)
    {
        // Only a positive count changes the view model: after 3 then 0, the button stays shown
        // with count 3.
        if (queueCount > 0)
        {
            PageViewModel.ShowMailQueueButton = true;
            PageViewModel.QueueCount = queueCount;
        }
    }

    private void ImageButtonBack_Clicked(object sender, EventArgs e)
    {
        // With no subscriber the tap does nothing; the bar passes itself as the source.
        OnMenuActionBack?.Invoke(this, EventArgs.Empty);
    }

    private void ImageButtonNext_Clicked(object sender, EventArgs e)
    {
        OnMenuActionNext?.Invoke(this, EventArgs.Empty);
    }

    private void ImageButtonMailQueue_Clicked(object sender, EventArgs e)
    {
        OnMailQueuePressed?.Invoke(this, EventArgs.Empty);
    }

    private async void ImageButtonFeedback_Clicked(object sender, EventArgs e)
    {
        // Pushes onto the navigation stack this grid reaches through its Navigation property.
        await Navigation.PushAsync(new AboutPage());
    }

    private void ImageButtonFind_Clicked(object sender, EventArgs e)
    {
    }

/// <summary>
/// Each handler receives the bar that raised the event and an empty EventArgs.
/// </summary>
public delegate void MenuActionBack(HeaderBarBackNext source, global::System.EventArgs args);

public delegate void MenuActionNext(HeaderBarBackNext source, global::System.EventArgs args);

public delegate void MailQueuePressed(HeaderBarBackNext source, global::System.EventArgs args);
}
