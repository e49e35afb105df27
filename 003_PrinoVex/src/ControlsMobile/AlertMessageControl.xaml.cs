/*
 * Shows an alert bar with a message and background colour, and lets callers await its dismissal.
 * ShowAlertAsync sets colour, text and visibility on the main thread, then IsDismissed polls
 * IsVisible until the dismiss button hides the view or the token is cancelled. The result is true
 * for a click and false for cancellation.
 */
namespace PrinoVex.ControlsMobile;

using Microsoft.Maui.ApplicationModel;
using Syncfusion.Maui.Buttons;

public partial class AlertMessageControl : ContentView
{
    public static readonly BindableProperty MessageProperty = BindableProperty.Create(
        propertyName: "Message",
        returnType: typeof(string),
        declaringType: typeof(AlertMessageControl),
        defaultValue: "no_data",
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: null);

    public static readonly BindableProperty AlertMsgBgColorProperty = BindableProperty.Create(
        propertyName: "AlertMsgBgColor",
        returnType: typeof(Color),
        declaringType: typeof(AlertMessageControl),
        defaultValue: Microsoft.Maui.Graphics.Colors.Wheat,
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: null);

    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public Color AlertMsgBgColor
    {
        get => (Color)GetValue(AlertMsgBgColorProperty);
        set => SetValue(AlertMsgBgColorProperty, value);
    }

    public async Task<bool> ShowAlertAsync(string message, Color bgColor, CancellationToken token, bool showClickHere)
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            AlertMsgBgColor = bgColor;
            Message = message;
            if (showClickHere)
            {
                // With showClickHere, a fixed two-line prompt is appended after a blank line.
                Message = $"{Message}\r\n\r\nKlik HIER om\r\nverder te gaan.";
                IsVisible = true;
            }
            else
            {
                IsVisible = true;
            }
        });
        return await IsDismissed(token);
    }

    private async Task<bool> IsDismissed(CancellationToken token)
    {
        //dit kan dan muisklik op het bericht/de balk
        while (IsVisible)
        {
            // Cancellation queues the hide without waiting for it and returns false, so callers
            // can tell it apart from a click.
            if (token.IsCancellationRequested)
            {
                MainThread.BeginInvokeOnMainThread(() => IsVisible = false);
                return false;
            }
            // Dismissal is noticed up to about 200 ms late.
            await Task.Delay(200);
        }
        return true;
    }

    public AlertMessageControl()
    {
        InitializeComponent();
    }

    private void ButtonMessageDismissed_Clicked(object sender, EventArgs e)
    {
        // Hiding the view ends the loop in IsDismissed, which then returns true.
        IsVisible = false;
    }
}
