/*
 * Header bar for member pages: a grid whose back, next, menu, title, search and mail-queue buttons
 * raise private events, which pages can reach only through the Add and Remove methods. Title and
 * back-button text set on the bindable properties are copied into the control's own view model,
 * which is also its binding context. The search strip is shown by setting its TranslationY to 0
 * and hidden by setting it back to -200. Typing in the strip raises an event carrying the text and
 * the selected search type's ID.
 */
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.ListView;
using System.IO;
using System.Runtime.CompilerServices;
using PrinoVex;
using PrinoVex.ControlsModels;
using PrinoVex.Models;

namespace PrinoVex.ControlsMobile;

/// <summary>
/// A tap or click on one of the header bar's buttons, as the pages' click handlers take it.
/// </summary>
public delegate void TappedEventHandler(object? sender, EventArgs e);

public partial class HeaderBarMemberPageControl : Grid
{
    /// <summary>
    /// Each event gets its own delegate type, with the control as sender; the title event passes
    /// the button's text instead of EventArgs.
    /// </summary>
    public delegate void MenuPressed(HeaderBarMemberPageControl source, EventArgs args);
    public delegate void MenuActionBack(HeaderBarMemberPageControl source, EventArgs args);
    public delegate void MenuActionNext(HeaderBarMemberPageControl source, EventArgs args);
    public delegate void SearchPressed(HeaderBarMemberPageControl source, EventArgs args);
    public delegate void SearchTextChanged(HeaderBarMemberPageControl source, SearchTextEventArgs search);
    public delegate void TitlePressed(HeaderBarMemberPageControl source, string Title);
    public delegate void MailQueuePressed(HeaderBarMemberPageControl source, EventArgs args);


    /// <summary>
    /// Default string.Empty, so the change callback runs only once a different value is set.
    /// </summary>
    public static readonly BindableProperty HeaderTitleProperty = BindableProperty.Create("HeaderTitle", typeof(string), typeof(HeaderBarMemberPageControl), string.Empty, propertyChanged: HeaderTitleChanged);
    public static readonly BindableProperty BackButtonTextProperty = BindableProperty.Create("BackButtonText", typeof(string), typeof(HeaderBarMemberPageControl), string.Empty, propertyChanged: BackButtonTextChanged);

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

    /// <summary>
    /// No access modifier makes these events private, so outside code subscribes through the Add
    /// methods below.
    /// </summary>
    event MenuPressed? MenuPressedEvent;
    event MenuActionBack? MenuActionBackEvent;
    event MenuActionNext? MenuActionNextEvent;
    event SearchPressed? SearchPressedEvent;
    event SearchTextChanged? SearchTextChangedEvent;
    event TitlePressed? TitlePressedEvent;
    event MailQueuePressed? MailQueuePressedEvent;

    private readonly HeaderBarMemberPageControlViewModel PageViewModel;

    public HeaderBarMemberPageControl()
	{
		InitializeComponent();

        // The property-changed callbacks find this view model through BindingContext, so replacing
        // the context from outside breaks HeaderTitleChanged.
        BindingContext = PageViewModel = new HeaderBarMemberPageControlViewModel();

    }

    /// <summary>
    /// Copies a new title into the view model. If the binding context is no longer this view model,
    /// or the new value is null, it throws ApplicationException.
    /// </summary>
    private static void HeaderTitleChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable.BindingContext is HeaderBarMemberPageControlViewModel model && newValue is string value)
        {
            model.HeaderTitle = value;
        }
        else
        {
            throw new ApplicationException();
        }            
    }

    private static void BackButtonTextChanged(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable.BindingContext as HeaderBarMemberPageControlViewModel ?? new HeaderBarMemberPageControlViewModel()).BackButtonText = newValue as string ?? string.Empty;
    }

    private void ImageButtonBack_Clicked(object? sender, EventArgs e)
    {
        MenuActionBackEvent?.Invoke(this, new EventArgs());
    }

    private void ImageButtonHeaderTitle_Clicked(object? sender, EventArgs e)
    {
        // Passes the button's current text, which need not equal the HeaderTitle property.
        TitlePressedEvent?.Invoke(this, imageButtonHeaderTitle.Text);
    }

    /// <summary>
    /// Moves the strip into view; the close button puts it back at -200, the XAML's TranslationY,
    /// which CloseSearchMenu compares against, so these must stay equal.
    /// </summary>
    private void ImageButtonSearch_Clicked(object? sender, EventArgs e)
    {
        searchMenu.TranslationY = 0;
        SearchPressedEvent?.Invoke(this, new EventArgs());
    }

    private void ImageButtonMenu_Clicked(object? sender, EventArgs e)
    {
        MenuPressedEvent?.Invoke(this, new EventArgs());
    }

    private void ImageButtonMailQueue_Clicked(object? sender, EventArgs e)
    {
        MailQueuePressedEvent?.Invoke(this, EventArgs.Empty);
    }

    private void ImageButtonNext_Clicked(object? sender, EventArgs e)
    {
        MenuActionNextEvent?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Raises the search event only while a SearchType is selected in the combo box; with nothing
    /// selected, text changes are dropped.
    /// </summary>
    private void SearchEntry_TextChanged(object? sender, TextChangedEventArgs e)
    {
        if (ComboBoxSearchType.SelectedItem is SearchType type)
        {
            SearchTextChangedEvent?.Invoke(this, new SearchTextEventArgs()
            {
                SearchText = searchEntry.Text,
                SearchID = type.ID
            });
        }
    }

    private void ImageButtonCloseSearch_Clicked(object? sender, EventArgs e)
    {
        searchMenu.TranslationY = -200;
    }

    /// <summary>
    /// Hides the search strip only if it is not already at the hidden offset, reusing the close
    /// button's handler with no sender.
    /// </summary>
    public void CloseSearchMenu()
    {
        if (searchMenu.TranslationY != -200)
        {
            ImageButtonCloseSearch_Clicked(null, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Subscribes through the handler's Invoke method group, so a TappedEventHandler fits the
    /// differently typed private event.
    /// </summary>
    public void AddMenuActionBack(TappedEventHandler actionBack)
    {
        MenuActionBackEvent += actionBack.Invoke;
    }

    public void AddMenuPressed(TappedEventHandler menuPressed)
    {
        MenuPressedEvent += menuPressed.Invoke;
    }

    public void AddSearchPressed(TappedEventHandler searchPressed)
    {
        SearchPressedEvent += searchPressed.Invoke;
    }

    public void AddSearchTextChanged(SearchTextChanged searchTextChanged)
    {
        SearchTextChangedEvent += searchTextChanged.Invoke;
    }

    public void AddTitlePressed(TitlePressed titlePressed)
    {
        TitlePressedEvent += titlePressed.Invoke;
    }

    /// <summary>
    /// Removal works with a fresh Invoke conversion because delegates with the same target and
    /// method compare equal.
    /// </summary>
    public void RemoveTitlePressed(TitlePressed titlePressed)
    {
        TitlePressedEvent -= titlePressed.Invoke;
    }

    public void AddMailQueuePressed(EventHandler mailQueuePressed)
    {
        MailQueuePressedEvent += mailQueuePressed.Invoke;
    }

    public void RemoveMailQueuePressed(EventHandler mailQueuePressed)
    {
        MailQueuePressedEvent -= mailQueuePressed.Invoke;
    }

    /// <summary>
    /// Subscribes to the next button despite its name; it has no matching remove method, as with
    /// the other Tapped subscriptions.
    /// </summary>
    public void ButtonNextPressed(TappedEventHandler actionNext)
    {
        MenuActionNextEvent += actionNext.Invoke;
    }

    /// <summary>
    /// May be called from any thread: the view-model update is queued onto the main thread, and the
    /// count is stored in either branch.
    /// </summary>
    public void UpdateMailQueueCount(int count)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (count > 0)
            {
                PageViewModel.ShowMailQueueButton = false;
                PageViewModel.QueueCount = count;
            }
            else
            {
                PageViewModel.ShowMailQueueButton = true;
                PageViewModel.QueueCount= count;
            }
        });

    }
}
