/*
 * Shows a shopping basket's receipt items at checkout, lets a double tap remove an item, and
 * raises Finished when payment is finalized. LoadShoppingBasketAsync binds the list and subscribes
 * to its changes, so every add or remove reruns DrawPaymentButtons, which decides which payment
 * options show. Finishing goes through FinishPayment, which raises Finished on the main thread
 * behind a one-slot semaphore. All alert messages share one cancellation source, so showing a new
 * message stops the previous message's hide timer.
 */
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Models;
using PrinoVex.PaymentProcessor;
using PrinoVex.SYTAREX;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.GunCage.Controls;

public partial class CheckoutControl : ContentView
{
    /// <summary>
    /// Kept so that a later DrawAlertMessage call can cancel the hide delay of the message shown
    /// before it.
    /// </summary>
    CancellationTokenSource _AlertMessageCTS;
    private readonly ILogger<CheckoutControl> _Log;
    private MollieIDeal _mollieIDeal = new MollieIDeal();

    public delegate void FinishedHandler(object sender, PrinoVex.Models.ReceiptItemEventArgs e);
    public event FinishedHandler Finished;

    public static readonly BindableProperty ReceiptItemModelProperty = BindableProperty.Create(nameof(GunCageShoppingBasket), typeof(GunCageShoppingBasketModel), typeof(CheckoutControl), defaultValue: null);
    public static readonly BindableProperty ButtonCashPaymentIsVisibleProperty = BindableProperty.Create(nameof(ButtonCashPaymentIsVisible), typeof(bool), typeof(CheckoutControl), defaultValue: false);
    public static readonly BindableProperty ButtonPaymentProcessedIsVisibleProperty = BindableProperty.Create(nameof(ButtonPaymentProcessedIsVisible), typeof(bool), typeof(CheckoutControl), defaultValue: false);
    public static readonly BindableProperty GunCageShoppingBasketProperty = BindableProperty.Create(nameof(GunCageShoppingBasket), typeof(GunCageShoppingBasketModel), typeof(CheckoutControl), defaultValue: null);
    public static readonly BindableProperty Mollie_iDealBarcodeProperty = BindableProperty.Create(nameof(Mollie_iDealBarcode), typeof(string), typeof(CheckoutControl), defaultValue: "");
    public static readonly BindableProperty SelectedCanteenItemProperty = BindableProperty.Create(nameof(SelectedReceiptItem), typeof(ReceiptItem), typeof(CheckoutControl), defaultValue: null);
    public static readonly BindableProperty BusyIndicatorTitleProperty = BindableProperty.Create(nameof(BusyIndicatorTitle), typeof(string), typeof(CheckoutControl), defaultValue: "");
    public static readonly BindableProperty BusyIndicatorRunningProperty = BindableProperty.Create(nameof(BusyIndicatorRunning), typeof(bool), typeof(CheckoutControl), defaultValue: false);

    /// <summary>
    /// Has one slot, so Finished handlers run one at a time.
    /// </summary>
    private readonly SemaphoreSlim _SemaphoreSlim_FinishPayment = new SemaphoreSlim(1, 1);

    public CheckoutControl()
    {
        _Log = App.Services.GetRequiredService<ILogger<CheckoutControl>>();
        this.InitializeComponent();
    }

    public GunCageShoppingBasketModel GunCageShoppingBasket { get => (GunCageShoppingBasketModel)GetValue(GunCageShoppingBasketProperty); set => SetValue(GunCageShoppingBasketProperty, value); }

    public bool ButtonPaymentProcessedIsVisible { get => (bool)GetValue(ButtonPaymentProcessedIsVisibleProperty); set => SetValue(ButtonPaymentProcessedIsVisibleProperty, value); }

    public async Task LoadShoppingBasketAsync(int GunCageReservationProfileID, GunCageShoppingBasketModel GunCageShoppingBasket)
    {
        // Cleared first so the list drops the previous basket before the new one is bound.
        ListReceiptItems.ItemsSource = null;

        // Each load uses the passed-in basket, with no payment type chosen; it supplies the items
        // shown.
        this.GunCageShoppingBasket = GunCageShoppingBasket ?? new GunCageShoppingBasketModel();
        this.GunCageShoppingBasket.GunCageReservationProfileID = GunCageReservationProfileID;
        this.GunCageShoppingBasket.PaymentType = EnumPaymentType.None;
        // The list is bound to the parameter's list. Any exception in this block is swallowed, so
        // the payment-processed button is still drawn.
        try
        {
            ListReceiptItems.ItemsSource = GunCageShoppingBasket.ReceiptItemList;

            // After this, every later add or remove runs ReceiptItemList_CollectionChanged, which
            // redraws the payment buttons.
            this.GunCageShoppingBasket.ReceiptItemList.CollectionChanged += ReceiptItemList_CollectionChanged;
        }
        catch { }

        DrawButtonPaymentProcessedAsync();
    }

    private async void ListReceiptItems_ItemDoubleTapped(object sender, Syncfusion.Maui.ListView.ItemDoubleTappedEventArgs e)
    {
        // Falls back to an empty ReceiptItem when nothing is selected, so Remove never gets null.
        this.SelectedReceiptItem = ListReceiptItems.SelectedItem as ReceiptItem == null ? new ReceiptItem() : ListReceiptItems.SelectedItem as ReceiptItem;

        GunCageShoppingBasket.Remove(this.SelectedReceiptItem);

        this.SelectedReceiptItem = new ReceiptItem();
    }

    private void DrawPaymentButtons()
    {
        // Reads as (any item has LicensLicenseItemID1 of 0, or the total is above 20) ?
        // IsIdealEnabled : false. For example, items totalling 15 that all have nonzero IDs hide
        // iDeal, while a total of 25 shows it only if iDeal is enabled.
        ButtonPaymentIDeal.IsVisible = ReceiptItemList.Where(i => i.LicensLicenseItemID1 == 0).ToList().Count > 0 ||
            ReceiptItemList.Sum(i => i.LineTotal) > 20 ? App.Engine.IsIdealEnabled : false;

        double TotalPaymentAmount = ReceiptItemList.Sum(i => i.LineTotal);

        // Only a total of exactly zero swaps the payment buttons for the no-payment panel. Any
        // other total, including a negative one, shows the payment buttons.
        StackLayoutPaymentButtons.IsVisible = !(0 == TotalPaymentAmount);
        StackLayoutNoPayment.IsVisible = 0 == TotalPaymentAmount;
    }

    public bool BusyIndicatorRunning { get => (bool)GetValue(BusyIndicatorRunningProperty); set => SetValue(BusyIndicatorRunningProperty, value); }

    private void FinishPayment(EnumPaymentType paymentType, bool paymentProcessing)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            //Only allow one thread to process the payments at a time...
            _SemaphoreSlim_FinishPayment.Wait();

            // The flag is true only for iDeal that is not still processing and has a non-blank
            // barcode. For example, iDeal, false and a text barcode give true, while Free always
            // gives false.
            Finished?.Invoke(this, new ReceiptItemEventArgs()
            {
                Waitingfor_iDealBarcodeToFinishTransaction = paymentType == EnumPaymentType.iDeal &&
                                                            !paymentProcessing &&
                                                            !string.IsNullOrWhiteSpace(Mollie_iDealBarcode)
            });

            _SemaphoreSlim_FinishPayment.Release();
        });
    }

    private void FinalizeButton_Tapped(object sender, TappedEventArgs e)
    {
        AlertMessageCtrl.IsVisible = false;

        #region Show cheap weapon (check if wepaons are in cart)...

        // Warns only weapons managers, and only when some item's barcode is longer than four
        // characters, starts with WP and has a unit price of at most 75.
        if (App.Engine.LoggedOnUser.WeaponsManager && GunCageShoppingBasket.ReceiptItemList.Where(i => i.Barcode.Length > 4)
                                                                       .Where(i => i.Barcode.StartsWith("WP"))
                                                                       .Where(i => i.UnitPrice <= 75)
                                                                       .Count() > 0)
        {
            DrawAlertMessage("Om te voorkomen dat je pistolen kwijtraakt, kun je ze het beste pinnen...");
        }

        #endregion

        // Runs whether or not the warning was shown. It always passes Free, so
        // Waitingfor_iDealBarcodeToFinishTransaction is false.
        FinishPayment(EnumPaymentType.Free, false);
    }

    public async void DrawAlertMessage(string message, int seconds = 15)
    {
        try
        {
            //Cancel a running injection task...
            if (_AlertMessageCTS != null && _AlertMessageCTS.Token.CanBeCanceled)
                _AlertMessageCTS.Cancel();
        }
        catch { }

        _AlertMessageCTS = new CancellationTokenSource();

        CancellationToken CancellationToken = _AlertMessageCTS.Token;

        _ = MainThread.InvokeOnMainThreadAsync(async () =>
        {
            AlertMessageCtrl.ShowMessage(message);

            // Waits the given seconds, 15 by default. On cancellation the exception ends this
            // lambda inside the discarded task.
            await Task.Delay(TimeSpan.FromSeconds(seconds), CancellationToken);

            AlertMessageCtrl.IsVisible = false;
        });
    }

    private void NoPayment_Button_Clicked(object sender, EventArgs e)
    {
        // Only hides the alert; it raises no Finished event.
        AlertMessageCtrl.IsVisible = false;
    }

    #region General stuff...

    private void ReceiptItemList_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Fires for each change to the list subscribed in LoadShoppingBasketAsync, so the iDeal
        // button and the zero-total panels follow the basket.
        DrawPaymentButtons();
    }

    #endregion
}
