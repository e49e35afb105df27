/*
 * Shows a canteen basket's receipt items, lets the user pick cash, iDEAL or a management payment,
 * and reflects the basket's payment state on screen. When a basket is assigned through the
 * bindable property, changes to its members or its receipt-item collection rerun CheckStates,
 * which redraws status text and buttons on the main thread from StatusToPayment and the method
 * flags. The payment buttons go through TryGetSwitchAddOtherMethod, which writes the chosen method
 * onto the basket under a one-slot semaphore and raises Finished for the host. The processed
 * button starts a 3-second polling timer that waits until CheckStates cancels _AlertMessageCTS for
 * a finished iDEAL payment.
 */
#nullable disable
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Canteen.Models;
using PrinoVex.ControlsMobile;
using PrinoVex.Models;
using PrinoVex.PaymentProcessor;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Platform;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.ListView;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.Canteen.Controls;

public partial class CheckoutControl : ContentView
{
    /// <summary>
    /// The list template has to be assigned after InitializeComponent, because ListReceiptItems
    /// only exists once the XAML has been loaded. The semaphore is created with an initial count of
    /// 1, so only one payment selection can hold it at a time.
    /// </summary>
    public CheckoutControl()
    {
        InitializeComponent();
        ListReceiptItems.ItemTemplate = CreateReceiptItemTemplate();
        _Log = App.Logger.CreateLogger<CheckoutControl>();

        _SempaphoreSlim_FinishPayment = new SemaphoreSlim(1);
    }

#region PROPS

    /// <summary>
    /// Managed the instance for this control, that is filled with all payments required.
    /// </summary>
    public static readonly BindableProperty ReceiptItemModelProperty =   BindableProperty.Create("ReceiptItemList", 
                                                                                                typeof(ObservableCollection<ReceiptItem>), 
                                                                                                typeof(CheckoutControl),
                                                                                                 null, 
                                                                                                 BindingMode.OneWay);


    /// <summary>
    /// Each visibility flag defaults to false and binds one way, so a button stays hidden until
    /// FillCheckoutControl, CheckPaymentOptions or a binding sets its flag.
    /// </summary>
    public static readonly BindableProperty ButtonCashPaymentIsVisibleProperty = BindableProperty.Create("ButtonCashPaymentIsVisible", 
                                                                                                          typeof(bool),
                                                                                                          typeof(CheckoutControl),
                                                                                                          false,
                                                                                                          BindingMode.OneWay);


    public static readonly BindableProperty ButtonPaymentManagementIsVisibleProperty = BindableProperty.Create("ButtonPaymentManagementIsVisible",
                                                                                                                typeof(bool),
                                                                                                                typeof(CheckoutControl),
                                                                                                                false,
                                                                                                                BindingMode.OneWay);

    public static readonly BindableProperty ButtonPaymentProcessedIsVisibleProperty = BindableProperty.Create("ButtonPaymentProcessedIsVisible",
                                                                                                              typeof(bool),
                                                                                                              typeof(CheckoutControl),
                                                                                                              false,
                                                                                                              BindingMode.OneWay);

    public static readonly BindableProperty ButtonPaymentIDealIsVisibleProperty = BindableProperty.Create("ButtonPaymentIDealIsVisible",
                                                                                                          typeof(bool),
                                                                                                          typeof(CheckoutControl),
                                                                                                          false,
                                                                                                          BindingMode.OneWay);
    /// <summary>
    /// The registered propertyChanged callback fires for every new basket, including one that a
    /// XAML binding sets without going through the CLR setter.
    /// </summary>
    public static readonly BindableProperty CanteenShoppingBasketProperty = BindableProperty.Create("CanteenShoppingBasket",
                                                                                                    typeof(CanteenShoppingBasketModel),
                                                                                                     typeof(CheckoutControl),
                                                                                                     null,
                                                                                                     BindingMode.OneWay,
                                                                                                     propertyChanged: CanteenShoppingBasketPropertyChanged);

    /// <summary>
    /// The default "no_data" is what a binding reads until a value is set.
    /// </summary>
    public static readonly BindableProperty Mollie_iDealBarcodeProperty = BindableProperty.Create("Mollie_iDealBarcode",
                                                                                                   typeof(string),
                                                                                                   typeof(CheckoutControl),
                                                                                                   "no_data",
                                                                                                   BindingMode.OneWay);

    public static readonly BindableProperty BusyIndicatorTitleProperty = BindableProperty.Create("BusyIndicatorTitle",
                                                                                                  typeof(string),
                                                                                                  typeof(CheckoutControl),
                                                                                                  null,
                                                                                                  BindingMode.OneWay);
    public static readonly BindableProperty BusyIndicatorRunningProperty = BindableProperty.Create("BusyIndicatorRunning",
                                                                                                    typeof(bool),
                                                                                                    typeof(CheckoutControl),
                                                                                                    null,
                                                                                                    BindingMode.OneWay);

    public ObservableCollection<ReceiptItem> ReceiptItemList
    {
        get => (ObservableCollection<ReceiptItem>)GetValue(ReceiptItemModelProperty);
        set => SetValue(ReceiptItemModelProperty, value);
    }

    public bool ButtonCashPaymentIsVisible
    {
        get => (bool)GetValue(ButtonCashPaymentIsVisibleProperty);
        set => SetValue(ButtonCashPaymentIsVisibleProperty, value);
    }

    public bool ButtonPaymentManagementIsVisible
    {
        get => (bool)GetValue(ButtonPaymentManagementIsVisibleProperty);
        set => SetValue(ButtonPaymentManagementIsVisibleProperty, value);
    }

    public bool ButtonPaymentProcessedIsVisible
    {
        get => (bool)GetValue(ButtonPaymentProcessedIsVisibleProperty);
        set => SetValue(ButtonPaymentProcessedIsVisibleProperty, value);
    }

    public bool ButtonPaymentIDealIsVisible
    {
        get => (bool)GetValue(ButtonPaymentIDealIsVisibleProperty);
        set => SetValue(ButtonPaymentIDealIsVisibleProperty, value);
    }

    public CanteenShoppingBasketModel CanteenShoppingBasket
    {
        get => (CanteenShoppingBasketModel)GetValue(CanteenShoppingBasketProperty);
        set => SetValue(CanteenShoppingBasketProperty, value);
    }

    /// <summary>
    /// Runs for every new basket, also one the page's binding sets past the CLR setter.
    /// Detaches from the previous basket, so the old basket does not keep calling CheckStates for
    /// a control it no longer feeds.
    /// </summary>
    private static void CanteenShoppingBasketPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // The callback is static, so the instance being changed comes in through bindable.
        var control = (CheckoutControl)bindable;
        // The handlers are detached from the old basket's own ReceiptItems collection, matching
        // the collection they were attached to when that basket was assigned.
        if (oldValue is CanteenShoppingBasketModel old)
        {
            old.OnMemberChanged -= control.CanteenShoppingBasket_OnMemberChanged;
            old.ReceiptItems.CollectionChanged -= control.ReceiptItemList_CollectionChanged;
        }

        if (newValue is CanteenShoppingBasketModel value)
        {
            // ReceiptItemList has to point at the new collection before the CollectionChanged
            // subscription, because the handler is attached through that property.
            control.ReceiptItemList = value.ReceiptItems;
            control.ReceiptItemList.CollectionChanged += control.ReceiptItemList_CollectionChanged;
            value.OnMemberChanged += control.CanteenShoppingBasket_OnMemberChanged;
            // Calling CheckStates right away syncs the buttons with the new basket's current state
            // instead of waiting for its first change event.
            control.CheckStates();
        }
    }

    public string Mollie_iDealBarcode
    {
        get => (string)GetValue(Mollie_iDealBarcodeProperty);
        set => SetValue(Mollie_iDealBarcodeProperty, value);
    }

    public string BusyIndicatorTitle
    {
        get => (string)GetValue(BusyIndicatorTitleProperty);
        set => SetValue(BusyIndicatorTitleProperty, value);
    }
#endregion

#region PRIVS

    /// <summary>
    /// A new source is created by each processed-button click, and it is cancelled in CheckStates
    /// once an iDEAL payment is finished; the cancellation is the signal that the polling timer
    /// waits for.
    /// </summary>
    private CancellationTokenSource _AlertMessageCTS;

    private readonly ILogger<CheckoutControl> _Log;

    /// <summary>
    /// Guards TryGetSwitchAddOtherMethod, so a second payment selection that arrives while one is
    /// held gives up instead of running in parallel.
    /// </summary>
    private readonly SemaphoreSlim _SempaphoreSlim_FinishPayment;

    private MollieIDeal _mollieIDeal;
    #endregion

    #region EVENTS

    /// <summary>
    /// Provides a method used to notify any client of a finish request.
    /// </summary>
    public delegate void FinishedHandler(bool IsCashPayment, bool IsIdeal, bool isManagement);
    /// <summary>
    /// Raised by TryGetSwitchAddOtherMethod; the three buttons in this control pass exactly one
    /// true flag among the three.
    /// </summary>
    public event FinishedHandler Finished;

    #endregion

    #region INTERFACED METHODS

    /// <summary>
    /// Only the four button visibility flags are assigned, in the order cash, iDEAL, management,
    /// processed.
    /// </summary>
    public void FillCheckoutControl(string totalCheckOut,
                                    bool buttonCashPaymentIsVisible,
                                    bool buttonPaymentManagementIsVisible,
                                    bool buttonPaymentProcessedIsVisible,
                                    bool buttonPaymentIDealIsVisible)
    {       
        ButtonCashPaymentIsVisible = buttonCashPaymentIsVisible;

        ButtonPaymentIDealIsVisible = buttonPaymentIDealIsVisible;

        ButtonPaymentManagementIsVisible = buttonPaymentManagementIsVisible;

        ButtonPaymentProcessedIsVisible = buttonPaymentProcessedIsVisible;
    }

    #endregion

    #region EVENTS

    /// <summary>
    /// Adding or removing receipt items can change whether the processed button and the payment
    /// buttons should show, so the whole state is recomputed.
    /// </summary>
    private void ReceiptItemList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        CheckStates();
    }

    private void CanteenShoppingBasket_OnMemberChanged(object sender, EventArgs e)
    {
        CheckStates();
    }
    /// <summary>
    /// The handlers are async void because they are UI event handlers, so an exception escaping
    /// TryGetSwitchAddOtherMethod would not return to any caller; that method catches and logs its
    /// own errors.
    /// </summary>
    private async void ButtonPaymentCash_Clicked(object sender, EventArgs e)
    {
        await TryGetSwitchAddOtherMethod( true, false, false);
    }

    private async void ButtonPaymentIDeal_Clicked(object sender, EventArgs e)
    {
        await TryGetSwitchAddOtherMethod( false,  true, false);
    }

    private async void ButtonPaymentManagement_Clicked(object sender, EventArgs e)
    {
        await TryGetSwitchAddOtherMethod( false, false , true);
    }

    private void ButtonPaymentProcessed_Clicked(object sender, EventArgs e)
    {
        // Each click replaces the field, and the timer handler reads the field at every tick, so
        // running timers react to whichever source the latest click created.
        _AlertMessageCTS = new CancellationTokenSource();
        //start notification polling
        System.Timers.Timer pollingTimer = new System.Timers.Timer() { Enabled = true, AutoReset = true, Interval = 3000.0 };
        // A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the handler
        // posts its UI changes to the main thread.
        pollingTimer.Elapsed += PollingTimer_Elapsed;
        pollingTimer.Start();
    }

    /// <summary>
    /// Public, so the host can force a redraw. Because the work is posted to the main thread, it
    /// can be called from any thread, including event handlers raised off the UI thread.
    /// </summary>
    public void CheckStates()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // The processed button depends only on whether the receipt has items, and this runs
            // before the basket null check, so it is updated even when no basket is assigned.
            if (ReceiptItemList.Count == 0)
                ButtonPaymentProcessedIsVisible = false;
            else
                ButtonPaymentProcessedIsVisible = true;

            if (CanteenShoppingBasket == null)
            {
                return;
            }

            // Example: with NOT_STARTED and 3 items, the status shows "Nog niet betaald!", all
            // three payment buttons appear and finalize is disabled; with 0 items, the status
            // control is hidden.
            if (CanteenShoppingBasket.StatusToPayment == StatusToPayments.NOT_STARTED)
            {
                if (ReceiptItemList.Count > 0)
                {
                    PaymentStatusCtrl.FillPaymentStatusControl(Color.FromArgb("#6B773C"), PaymentStatusControl.ImageShared, "Nog niet betaald!");

                    ButtonPaymentCash.IsVisible = true;
                    ButtonPaymentIDeal.IsVisible = true;
                    ButtonPaymentManagement.IsVisible = true;
                    ButtonFinalize.IsEnabled = false;
                }
                else
                {
                    PaymentStatusCtrl.IsVisible = false;
                }
            }
            else if (CanteenShoppingBasket.StatusToPayment == StatusToPayments.STARTED)
            {
                // While a payment is STARTED, any chosen method keeps finalize disabled and shows
                // "Nog niet afgerond!" with a 2000 argument; the branches are checked in the order
                // cash, iDEAL, commercial, so the first true flag wins.
                if (CanteenShoppingBasket.IsCashPayment)
                {
                    //button Cash is clicked, the finalize button has to be blocked, to prevent that the user has to finalize with pressing the button finalize. The user has to press the '...'foto.
                    PaymentStatusCtrl.FillPaymentStatusControl(Color.FromArgb("#FF8A05"), PaymentStatusControl.ImageShared, "Nog niet afgerond!", 2000);
                    ButtonFinalize.IsEnabled = false;
                }
                else if (CanteenShoppingBasket.IsIDeal)
                {
                    PaymentStatusCtrl.FillPaymentStatusControl(Color.FromArgb("#FF8A05"), PaymentStatusControl.ImageShared, "Nog niet afgerond!", 2000);
                    ButtonFinalize.IsEnabled = false;
                }
                else if (CanteenShoppingBasket.IsCommercial)
                {
                    PaymentStatusCtrl.FillPaymentStatusControl(Color.FromArgb("#FF8A05"), PaymentStatusControl.ImageShared, "Nog niet afgerond!", 2000);
                    ButtonFinalize.IsEnabled = false;
                }
                else
                {
                    // With STARTED but no method flag set, the payment buttons are shown again and
                    // finalize is enabled.
                    PaymentStatusCtrl.IsVisible = false;
                    ButtonPaymentCash.IsVisible = true;
                    ButtonPaymentIDeal.IsVisible = true;
                    ButtonPaymentManagement.IsVisible = true;
                    ButtonFinalize.IsEnabled = true;
                }
            }
            else if (CanteenShoppingBasket.StatusToPayment == StatusToPayments.FINISHED)
            {
                // In FINISHED, each method shows its own completion message, and finalize is
                // enabled after the branch whatever the method is.
                if(CanteenShoppingBasket.IsCashPayment)
                {                        
                    PaymentStatusCtrl.FillPaymentStatusControl(Color.FromArgb("#FF8A05"), PaymentStatusControl.ShippingCompleteIcon, "Betaald met contant geld!");
                    ButtonPaymentProcessed.IsEnabled = false;
                }
                else if (CanteenShoppingBasket.IsIDeal)
                {
                    // Cancelling the source lets the polling timer stop on its next tick; the
                    // IsCancellationRequested check keeps repeated CheckStates calls from
                    // cancelling again.
                    if(_AlertMessageCTS != null && _AlertMessageCTS.Token.IsCancellationRequested == false)
                        _AlertMessageCTS.Cancel();

                    ButtonPaymentProcessed.IsVisible = false;
                    PaymentStatusCtrl.FillPaymentStatusControl(Color.FromArgb("#FF8A05"), PaymentStatusControl.ShippingCompleteIcon, "Betaling is goedgekeurd!");
                }
                else if (CanteenShoppingBasket.IsCommercial)
                {        
                    PaymentStatusCtrl.FillPaymentStatusControl(Color.FromArgb("#FF8A05"), PaymentStatusControl.ShippingCompleteIcon, "Overige betaalmethode geaccepteerd!");                 
                }
                ButtonFinalize.IsEnabled = true;
            }
        });
    }

    /// <summary>
    /// Poll till 1) a payment id is received, or 2) the payment if finished. 
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    private void PollingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        //if not canelled, the payment is still not processed
        if (_AlertMessageCTS.Token.IsCancellationRequested == false)
            return;

        //cancelled poll
        (sender as System.Timers.Timer).Stop();

        // The check above runs every 3000 ms and returns while the source is not cancelled; only
        // after cancellation does the timer stop itself and post the approval message.
        try
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                PaymentStatusCtrl.FillPaymentStatusControl(Color.FromArgb("#FF8A05"), PaymentStatusControl.ShippingCompleteIcon, "Betaling is goedgekeurd!");
                ButtonPaymentProcessed.IsVisible = false;
            });
        }
        catch (Exception ex)
        {
            Logging.LogError(ex);
        }
    }
    #endregion

    /// <summary>
    /// Cash payment is offered only when the logged-on user is a canteen manager. The management
    /// button is re-evaluated only for a basket with a non-empty member guid; otherwise it keeps
    /// its previous value.
    /// </summary>
    public async void CheckPaymentOptions()
    {
        ButtonCashPaymentIsVisible = App.Engine.LoggedOnUser.CanteenManager;
        if (CanteenShoppingBasket != null && CanteenShoppingBasket.MemberRowGuid != Guid.Empty)
        {
            // The member record is loaded from the database by guid and converted before
            // IsManagementOrVolunteer decides whether the management option is shown.
            var memberData = await MemberData.Convert(await App.Engine.Database.GetMemberDataByMemberGuid(CanteenShoppingBasket.MemberRowGuid));
            ButtonPaymentManagementIsVisible = memberData.IsManagementOrVolunteer();
        }
    }

    #region PRIVATE METHODS

    /// <summary>
    /// Exactly one flag is true when called from the three payment buttons, and the flags are
    /// copied onto the basket in the same order before Finished is raised with them.
    /// </summary>
    private async Task TryGetSwitchAddOtherMethod(bool IsCashPayment, bool IsIDeal, bool isManagement)
    {
        // The acquired flag makes the finally block release only a slot this call actually took;
        // an early return after a failed Wait must not release.
        bool acquired = false;
        try
        {
            ResetCheckoutControl();

            // Waits at most 10 ms for the slot, so a selection that overlaps one already in
            // progress is dropped rather than queued.
            if (_SempaphoreSlim_FinishPayment.Wait(10) == false)
                return;

            acquired = true;

            // Setting the method flags on the basket may raise its member-changed event, which
            // reruns CheckStates on the main thread.
            CanteenShoppingBasket.IsCashPayment = IsCashPayment;

            CanteenShoppingBasket.IsIDeal = IsIDeal;

            CanteenShoppingBasket.IsCommercial = isManagement;

            BusyIndicatorTitle = $"Bestellen iDEAL betaling";

            BusyIndicatorRunning = true;

            StackLayoutPaymentButtons.IsVisible = true;

            StackLayoutNoPayment.IsVisible = false;

            ButtonFinalize.IsEnabled = false;

            // Finished is raised while the semaphore is still held, so any selection arriving
            // before the host's handler returns is rejected.
            if (Finished != null)
                Finished.Invoke(IsCashPayment, IsIDeal, isManagement);
        }
        catch (Exception ex)
        {
            Logging.LogError(ex);
        }
        finally
        {
            if (acquired)
                _SempaphoreSlim_FinishPayment.Release();
        }
    }
    
    #endregion
}
