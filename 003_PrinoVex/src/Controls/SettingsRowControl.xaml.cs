/*
 * Shows a settings row that re-raises its image button's click as OnClicked, with this control as
 * the sender, and holds the row's logo as a bindable image.
 */
using System;
using PrinoVex.Core;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Controls;

public partial class SettingsRowControl : ContentView
{
    public event OnClickedHandler? OnClicked;

    public delegate void OnClickedHandler(SettingsRowControl source, EventArgs args);

    /// <summary>
    /// Default is Engine.SettingsButtonImage, and the one-way binding carries updates only from the
    /// source into the control.
    /// </summary>
    public static readonly BindableProperty SettingsLogoProperty = BindableProperty.Create(nameof(SettingsLogo), typeof(ImageSource), typeof(SettingsRowControl), Engine.SettingsButtonImage, BindingMode.OneWay, null, SettingsLogoPropertyChanged);

    public SettingsRowControl()
	{
        InitializeComponent();
	}

    private static async void SettingsLogoPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is SettingsRowControl Overview) { }
    }

    private void ImageButtonSettings_Clicked(object sender, EventArgs e)
    {
        // The null-conditional invoke skips raising the event when nobody has subscribed.
        OnClicked?.Invoke(this, e);
    }

    public ImageSource SettingsLogo
    {
        get => (ImageSource)GetValue(SettingsLogoProperty);
        set => SetValue(SettingsLogoProperty, value);
    }
}
