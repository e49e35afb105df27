/*
 * Shows a payment status panel with a message, background colour, total price, receipt items and a
 * barcode string, and lets a caller await its dismissal. ShowStatusAndWaitForDismiss cancels any
 * earlier wait, shows the panel through UpdateStatusOfCtrl, then polls until the panel is hidden
 * or its token is cancelled. The dismiss button either raises Cancelled and clears, or, with no
 * subscriber, cancels the current token and clears on the main thread. cancelTokenSource is the
 * state shared between the waiting caller and the dismiss handler.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using PrinoVex.Converters;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Layouts;
using Syncfusion.Maui.Barcode;
using Syncfusion.Maui.ListView;

namespace PrinoVex.ControlsMobile;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PaymentStatusControl : ContentView
{

    private readonly ILogger<PaymentStatusControl> _log;
    
    public PaymentStatusControl(){
        InitializeComponent();
    }

    /// <summary>
    /// Registered under the name ReceiptItemList, the same name as the wrapper property further
    /// down.
    /// </summary>
    public static readonly BindableProperty ReceiptItemModelProperty = BindableProperty.Create("ReceiptItemList",
        typeof(ObservableCollection<ReceiptItem>), typeof(PaymentStatusControl), null, BindingMode.TwoWay);
    /// <summary>
    /// Message and the barcode default to "no_data", which their setters also store for blank input
    /// and Clear restores.
    /// </summary>
    public static readonly BindableProperty MessageProperty = BindableProperty.Create("Message", typeof(string), typeof(PaymentStatusControl), "no_data", BindingMode.TwoWay);
    public static readonly BindableProperty TotalPriceProperty = BindableProperty.Create("TotalPrice", typeof(double), typeof(PaymentStatusControl), 0.0, BindingMode.TwoWay);
    public static readonly BindableProperty BgColorProperty = BindableProperty.Create("BgColor", typeof(Color), typeof(PaymentStatusControl), Colors.LightBlue, BindingMode.TwoWay);
    public static readonly BindableProperty Mollie_iDealBarcodeProperty = BindableProperty.Create("Mollie_iDealBarcode", typeof(string), typeof(PaymentStatusControl), "no_data", BindingMode.TwoWay); 
    
    public event CancelledHandler Cancelled;
    
    public delegate void CancelledHandler(PaymentStatusControl source, EventArgs args);

    private CancellationTokenSource cancelTokenSource = new CancellationTokenSource();

    /// <summary>
    /// Either path ends with Clear, which hides the panel and so also ends a pending IsDismissed
    /// loop.
    /// </summary>
    private void ButtonMessageDismissed_Clicked(object? sender, EventArgs e)
    {
        if (Cancelled != null)
        {
            Cancelled(this, EventArgs.Empty);
            Clear();
        }
        else
        {
            Debug.WriteLine("######## eventCancelled is NULL");
     
            // Cancelling releases any caller waiting in IsDismissed. The new source gives the next
            // ShowStatusAndWaitForDismiss call a fresh token.
            cancelTokenSource.Cancel();
            cancelTokenSource = new CancellationTokenSource();
            MainThread.BeginInvokeOnMainThread(() => Clear());
        }
    }
    
    
    /// <summary>
    /// Polls every 200 ms rather than awaiting an event. A dismissal or cancellation is therefore
    /// noticed up to about 200 ms late.
    /// </summary>
    public async Task IsDismissed(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            await Task.Delay(200);
            if (!IsVisible)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Cancelling first releases any earlier caller still waiting, so only the latest call stays
    /// pending. The result is true whether the wait ended by hiding or by cancellation.
    /// </summary>
    public async Task<bool> ShowStatusAndWaitForDismiss(string message, Color bgColor)
    {
        cancelTokenSource.Cancel();
        cancelTokenSource = new CancellationTokenSource();
        UpdateStatusOfCtrl(message, bgColor);
        // The first visibility check comes after the 200 ms delay, giving the update posted above
        // time to set IsVisible. If that update has not run by then, the wait returns at once.
        CancellationToken token = cancelTokenSource.Token;
        await IsDismissed(token);
        return true;
    }

    public void UpdateStatusOfCtrl(string message, Color bgColor)
    {
        // Posted to the main thread because these bound UI properties may be set from background
        // callers.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            this.BgColor = bgColor;
            // For example, "paid" is shown as "Status: paid".
            this.Message = "Status: " + message;
            this.IsVisible = true;
        });
    }

    public void UpdateMessageOfCtrl(string message)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            this.Message = message;
        });
    }


    public string Mollie_iDealBarcode
    {
        get { return (string)GetValue(Mollie_iDealBarcodeProperty); }
        set
        {
            // Null, empty or whitespace-only input is stored as "no_data".
            if (string.IsNullOrWhiteSpace(value))
            {
                SetValue(Mollie_iDealBarcodeProperty, "no_data");
            }
            else
            {
                SetValue(Mollie_iDealBarcodeProperty, value);
            }
        }
    }
    
 
    public string Message
    {
        get { return (string)GetValue(MessageProperty); }
        set
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                value = "no_data";
            }
            SetValue(MessageProperty, value);
        }
    }

    public double TotalPrice
    {
        get { return (double)GetValue(TotalPriceProperty); }
        set { SetValue(TotalPriceProperty, value); }
    }

    public Color BgColor
    {
        get { return (Color)GetValue(BgColorProperty); }
        set { SetValue(BgColorProperty, value); }
    }

    public ObservableCollection<ReceiptItem> ReceiptItemList
    {
        get { return (ObservableCollection<ReceiptItem>)GetValue(ReceiptItemModelProperty); }
        set { SetValue(ReceiptItemModelProperty, value); }
    }

    /// <summary>
    /// Resets every bound value to its default. Setting IsVisible to false ends any IsDismissed
    /// loop at its next check.
    /// </summary>
    public async void Clear()
    {
        ReceiptItemList = null;
        Message = "no_data";
        Mollie_iDealBarcode = "no_data";
        BgColor = Colors.LightBlue;
        IsVisible = false;
    }
}
