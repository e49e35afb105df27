/*
 * Runs the checkout step for the gun cage basket. FinishPayment is the entry point: it lets one
 * run at a time through a semaphore, stamps the receipt items with a cash or iDeal payment code,
 * then runs ProcessPackages on a worker thread, which sends the basket through debit card and
 * Mollie receipts and adds up what they register. If anything was registered it raises Finished,
 * and it empties the basket when gun cage items were handled. GunCageShoppingBasket and
 * ReceiptItemList usually point at the same item collection, and both the payment code and the
 * busy indicator work on that shared state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Helpers;
using PrinoVex.Middleware;
using PrinoVex.Models;
using PrinoVex.ModelsMobile;
using PrinoVex.PaymentProcessor;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.GunCage.Controls;

public partial class CheckoutControl : ContentView
{
    async Task<double> ProcessPackages()
    {
        // Running total of what the receipts report. If an exception is swallowed below, the
        // amount added before it is still returned.
        double paymentsRegistered = 0;
        // Any failure in either receipt is swallowed by the empty catch, so a later step only sees
        // a smaller total, possibly 0.
        try
        {
            // Debit processing of items which do not have
            // a orderFinalized_guid value, and process it
            if (GunCageShoppingBasket.DebitProcessed == false && GunCageShoppingBasket.ReceiptItems.Any())
            {
                // Each receipt gets its own event handlers. The debit pass runs before the iDeal
                // pass, and both read the same ReceiptItems.
                DebitcardReceipt debitcardReceipt = new(GunCageShoppingBasket.ReceiptItems);
                debitcardReceipt.PaymentProcessed += (object sender, EventArgs e) => DebitCardReceipt_PaymentProcessed(sender, e);
                debitcardReceipt.Processed += (object sender, EventArgs e) => DebitCardReceipt_Processed(sender, e);
                // The amount this receipt reports is added to the running total.
                paymentsRegistered += await debitcardReceipt?.ProcessReceiptAsync();
            }
            // IDeal processing of items, not processed yet
            if (GunCageShoppingBasket.IDealProcessed == false && GunCageShoppingBasket.ReceiptItems.Any())
            {
                // This pass runs whenever IDealProcessed is false and items remain, even if the
                // debit pass above already ran.
                MollieReceipt eventReceipt = new(this.GunCageShoppingBasket.ReceiptItems);
                eventReceipt.PaymentProcessed += (object sender, EventArgs e) => MollieReceipt_PaymentProcessed(sender, e);
                eventReceipt.Processed += (object sender, EventArgs e) => MollieReceipt_Processed(sender, e);
                paymentsRegistered += await eventReceipt?.ProcessReceiptAsync();
            }
        }
        catch { }
        return paymentsRegistered;
    }
    /// <summary>
    /// Only one of the two flags is acted on, and cash wins when both are true. The semaphore is
    /// released on every path past the wait: in the no-method branch directly, and otherwise in the
    /// finally block.
    /// </summary>
    async Task FinishPayment(bool IsCashPayment, bool IsIDeal)
    {
        // try to aquire thread semaphore else
        if (this._SemaphoreSlim_FinishPayment.Wait(10) == false)
        {
            // A second call that arrives while a run holds the semaphore waits at most 10 ms. It
            // then turns the busy indicator off and returns without processing.
            Debug.WriteLine("Method: CheckoutCtrl.FinishPayment, can not aquire thread semaphore!");
            if (BusyIndicatorRunning == true)
                BusyIndicatorRunning = false;
            return;
        }
        // These controls and bindable properties are changed on the main thread, before any
        // processing starts.
        await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
        {
            ButtonFinalize.IsEnabled = false;
            ButtonCashPaymentIsVisible = false;
            string header = Globalisation.CheckoutControl_Started_Processing_Payment;
            BusyIndicatorTitle = $"{header}{Environment.NewLine}";
            BusyIndicatorRunning = true;
        });
        if (IsCashPayment == true)
        {
            // Set datetime
            SetReceiptItemListDateTime((int)Qkey.CountAs.PaymentType_Cash);
            // The short delay comes after stamping the items, so the later steps read the payment
            // code already set.
            await Task.Delay(37); // wait 37ms to make sure all properties are set
        }
        else if (IsIDeal == true)
        {
            // Set datetime
            SetReceiptItemListDateTime((int)Qkey.CountAs.PaymentType_iDeal);
            await Task.Delay(37); // wait 37ms to make sure all properties are set
        }
        else
        {
            // Error, can not finish, no payment method selected
            Debug.WriteLine("Method: CheckoutCtrl.FinishPayment, no payment method selected!");
            // The 1.7 second pause keeps the busy indicator visible before it is hidden.
            await Task.Delay(1700);
            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
            {
                ButtonCashPaymentIsVisible = false;
                BusyIndicatorRunning = false;
            });
            // This early return is outside the try/finally below, so the semaphore must be
            // released here.
            _SemaphoreSlim_FinishPayment.Release();
            return;
        }
        long paymentsRegistered = 0;
        try
        {
            bool IsProcessed = false;
            // ProcessPackages runs on the thread pool. Its double total is cast to long, which
            // drops the fraction: debit 12.5 plus iDeal 0 gives 12, but a total of 0.4 gives 0 and
            // takes the no-payment branch.
            paymentsRegistered = (long)await Task.Run(async () => await ProcessPackages());
            if (this.GunCageShoppingBasket != null)
            {
                foreach (var receiptItem in GunCageShoppingBasket.ReceiptItems)
                {
                    // Origin is compared case-insensitively. Items named with either special
                    // prefix do not count.
                    if (receiptItem.origin.ToLower() != Qkey.Gunshop.GUN_CAGE.ToLower())
                        continue;
                    if (receiptItem.name == _SpecialMachinePrefix || receiptItem.name == _SERIEPREFIX)
                        continue;
                    // Set IsProcessed counter to true, so it will reach else part, all receipts items
                    // are processed
                    IsProcessed = true; // show barcode
                }
                // Reset shopping basket
                if (IsProcessed == true)
                {
                    // This check compares ProductType exactly, unlike the lowercase origin check
                    // above. The basket is reset only if such an item is also present.
                    var glc = GunCageShoppingBasket.ReceiptItems.Where(rcpt => rcpt.ProductType == Qkey.Gunshop.GUN_CAGE);
                    if (glc.Any() == true)
                        await ResetShoppingBasket();
                }
            }
            else
                DebugLogger.DEBUG_LINE(" SessionManager.GunCageShoppingBasketModel DOES NOT EXPOSE A ReceiptItem for ReceiptMode Gun Cage");
            // A zero total means nothing was registered. Finished is raised only in the other
            // branch.
            if (paymentsRegistered == 0)
            {
                // Send an alert, no payments processed
                string errmsg = string.Format("{0}{1}{2}{3}",
                @Globalisation.CheckoutControl_No_Payment_Checked_For_Registration,
                Environment.NewLine, Environment.NewLine, Globalisation.CheckoutControl_Start_Payment_Process_Again);
                if (BusyIndicatorRunning == true)
                    BusyIndicatorRunning = false;
                if (BusyIndicatorRunning == true)
                    BusyIndicatorRunning = false;
            }
            else
            {
                // Finish
                Finished?.Invoke(this, null);
                if (BusyIndicatorRunning == true)
                    BusyIndicatorRunning = false;
                if (BusyIndicatorRunning == true)
                    BusyIndicatorRunning = false;
            }
        }
        finally
        {
            try
            {
                // Releasing here also covers the case where processing or the reset throws.
                if (_SemaphoreSlim_FinishPayment != null)
                    _SemaphoreSlim_FinishPayment.Release();
            }
            catch (Exception ex) { Debug.WriteLine($"payment registation {ex.Message}"); }
        }
    }
    #region Shopping Basket Stuff 5 mei 2024
    /// <summary>
    /// The payment code is passed to the basket model. If the displayed list is a separate
    /// collection, it is then refilled from the basket.
    /// </summary>
    void SetReceiptItemListDateTime(int crystalCode)
    {
        // Receipt item list
        if (this.GunCageShoppingBasket != null)
        {
            this.GunCageShoppingBasket.SetReceiptItemListDateTime(crystalCode);
            // The GunCageShoppingBasket setter makes both names point at one collection. Clearing
            // it here would also empty the basket, so the method stops.
            if (ReferenceEquals(this.ReceiptItemList, this.GunCageShoppingBasket.ReceiptItems))
                return;
            if (this.ReceiptItemList != null && this.ReceiptItemList.Count > 0)
                this.ReceiptItemList.Clear();
            foreach (var receiptItem in this.GunCageShoppingBasket.ReceiptItems)
                this.ReceiptItemList.Add(receiptItem);
        }
    }
    /// <summary>
    /// Both collections are cleared before UpdateDatabaseAsync and CountItemsAsQB run, so those
    /// calls see an empty basket.
    /// </summary>
    async Task ResetShoppingBasket()
    {
        // Clear current shopping basket
        try
        {
            if (this.ReceiptItemList != null && this.ReceiptItemList.Count > 0)
                this.ReceiptItemList.Clear();
            GunCageShoppingBasket.ReceiptItems.Clear();
            await GunCageShoppingBasket.UpdateDatabaseAsync();
            GunCageShoppingBasket.CountItemsAsQB();
        }
        finally { }
    }
    #endregion
    /// <summary>
    /// The report name picks the receipt type: the payment terminal name uses a debit card receipt
    /// and the iDeal name uses a Mollie receipt. The method returns the amount that receipt reports
    /// and writes it to the debug output.
    /// </summary>
    async Task<double> ProcessReceipt(string crystalRepurtName, GunCageShoppingBasketModel cart, CancellationToken token)
    {
        double registrated = 0;
        DebitcardReceipt? paymentReceipt = null;
        if (crystalRepurtName == Qkey.CrystalReports.PaymentTerminalSauceLabsAndNetum)
            paymentReceipt = new(cart.ReceiptItems);
        if (paymentReceipt != null)
        {
            paymentReceipt.PaymentProcessed += (object? sender, EventArgs e) => DebitCardReceipt_PaymentProcessed(sender, e);
            paymentReceipt.Processed += (object? sender, EventArgs e) => DebitCardReceipt_Processed(sender, e);
            registrated = await paymentReceipt.ProcessReceiptAsync();
        }
        else
        {
            MollieReceipt? eventReceipt = null;
            if (crystalRepurtName == Qkey.CrystalReports.iDealPaymentNetum)
                eventReceipt = new(cart.ReceiptItems);
            eventReceipt.PaymentProcessed += (object? sender, EventArgs e) => MollieReceipt_PaymentProcessed(sender, e);
            eventReceipt.Processed += (object? sender, EventArgs e) => MollieReceipt_Processed(sender, e);
            registrated = await eventReceipt?.ProcessReceiptAsync();
        }
        Debug.WriteLine("{0}", registrated);
        return registrated;
    }

    /// <summary>
    /// The GunCageShoppingBasket setter subscribes this handler to the basket's item collection.
    /// Its body does nothing with the change.
    /// </summary>
    private void ReceiptItemList_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
    }

    /// <summary>
    /// Once a basket is assigned, this usually holds the basket's own ReceiptItems instance, not a
    /// copy.
    /// </summary>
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

    public bool ButtonPaymentProcessedIsVisible
    {
        get => (bool)GetValue(ButtonPaymentProcessedIsVisibleProperty);
        set => SetValue(ButtonPaymentProcessedIsVisibleProperty, value);
    }
    
    /// <summary>
    /// A non-null value makes ReceiptItemList point at the basket's item collection and subscribes
    /// to its changes. A null value leaves ReceiptItemList as it was.
    /// </summary>
    public GunCageShoppingBasketModel GunCageShoppingBasket
    {
        get => (GunCageShoppingBasketModel)GetValue(GunCageShoppingBasketProperty);
        set
        {
            SetValue(GunCageShoppingBasketProperty, value);
            if (value != null)
            {
                ReceiptItemList = value.ReceiptItems;
                ReceiptItemList.CollectionChanged += ReceiptItemList_CollectionChanged;
            }
        }
    }
    public string Mollie_iDealBarcode
    {
        get => (string)GetValue(Mollie_iDealBarcodeProperty);
        set => SetValue(Mollie_iDealBarcodeProperty, value);
    }
    /// <summary>
    /// The value is stored through SelectedCanteenItemProperty.
    /// </summary>
    public ReceiptItem SelectedReceiptItem
    {
        get => (ReceiptItem)GetValue(SelectedCanteenItemProperty);
        set => SetValue(SelectedCanteenItemProperty, value);
    }
    public string BusyIndicatorTitle
    {
        get => (string)GetValue(BusyIndicatorTitleProperty);
        set => SetValue(BusyIndicatorTitleProperty, value);
    }
    /// <summary>
    /// FinishPayment turns this on before processing and off on every exit path, including when the
    /// semaphore is busy.
    /// </summary>
    public bool BusyIndicatorRunning
    {
        get => (bool)GetValue(BusyIndicatorRunningProperty);
        set => SetValue(BusyIndicatorRunningProperty, value);
    }
}
