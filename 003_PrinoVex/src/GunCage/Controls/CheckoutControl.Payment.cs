using PrinoVex.Communication.Models;
using PrinoVex.Converters;
using PrinoVex.Models;
using PrinoVex.PaymentProcessor;
using Microsoft.Maui.Graphics;

namespace PrinoVex.GunCage.Controls;

/// <summary>
/// The payment steps the checkout calls: showing a payment on the status control, reading the
/// basket, and following an iDEAL payment until Mollie reports it.
/// </summary>
public partial class CheckoutControl
{
    public bool ButtonPaymentIDealIsVisible { get; set; }

    /// <summary>
    /// How the selected line of the basket is paid.
    /// </summary>
    public EnumPaymentType PaymentMethod { get; set; }

    /// <summary>
    /// Shows the basket and the payment buttons that fit its total and the member's wallet.
    /// </summary>
    public async Task ReloadData()
    {
        if (GunCageShoppingBasket == null)
            return;
        GunCageShoppingBasket.WalletInfo = await App.Engine.Database.GetMemberWalletByGuidAsync(GunCageShoppingBasket.MemberRowGuid);
        ReceiptItemList = GunCageShoppingBasket.ReceiptItems;
        OnPropertyChanged(nameof(ReceiptItemList));
        CheckoutGunCageShoppingBasket(GunCageShoppingBasket, CheckoutControlMode.ManualCheckout);
        StackLayoutPaymentButtons.IsVisible = GunCageShoppingBasket.TotalPrice > 0;
        StackLayoutNoPayment.IsVisible = GunCageShoppingBasket.TotalPrice <= 0;
    }

    /// <summary>
    /// A basket with nothing to pay is closed at once, so the next member starts empty.
    /// </summary>
    public async Task QuickCheckout()
    {
        if (GunCageShoppingBasket != null && GunCageShoppingBasket.ReceiptItems.Count > 0 && GunCageShoppingBasket.TotalPrice <= 0)
            await FinishCheckout();
    }

    public Task Clear()
    {
        setMode(CheckoutControlMode.Start);
        Mollie_iDealBarcode = string.Empty;
        recreateSortedItems();
        OnPropertyChanged(nameof(ReceiptItemList));
        return Task.CompletedTask;
    }

    private void ShowiDeal(string mollie_iDealBarcode, double totalPrice)
    {
        PaymentStatusCtrl.Mollie_iDealBarcode = mollie_iDealBarcode;
        PaymentStatusCtrl.TotalPrice = totalPrice;
        PaymentStatusCtrl.UpdateStatusOfCtrl("Scan de QR-code om met iDEAL te betalen.", Colors.LightBlue);
        PaymentStatusCtrl.IsVisible = true;
        GunCageShoppingBasket.MolliePayment.PaymentStatusChanged -= OnMolliePaymentUpdate;
        GunCageShoppingBasket.MolliePayment.PaymentStatusChanged += OnMolliePaymentUpdate;
        App.Engine.MessageQueue.UpdateGunCageDisplayMolliePayment(new MolliePaymentUpdate { Mollie_iDealBarcode = mollie_iDealBarcode, TotalPrice = totalPrice });
    }

    private void ShowPaymentProcessedTick(double totalPrice, string paymentMethod)
        => ShowPaid(totalPrice, $"Betaald met {paymentMethod}: {totalPrice:C2}");

    private void ShowCashPaymentTick(double totalPrice)
        => ShowPaid(totalPrice, $"Contant betaald: {totalPrice:C2}");

    private void ShowPaid(double totalPrice, string message)
    {
        PaymentStatusCtrl.TotalPrice = totalPrice;
        PaymentStatusCtrl.UpdateStatusOfCtrl(message, Colors.Green);
        PaymentStatusCtrl.IsVisible = true;
    }

    /// <summary>
    /// Mollie reports the iDEAL payment: a paid basket is booked and closed; a failed, cancelled
    /// or expired one stays open for another way of paying.
    /// </summary>
    private void OnMolliePaymentUpdate(MollieIDeal source, MollieIDealEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (e.Status == EnumPaymentStatus.paid)
            {
                source.PaymentStatusChanged -= OnMolliePaymentUpdate;
                App.Engine.MessageQueue.UpdateGunCageDisplayMolliePayment(new MolliePaymentUpdate { PaymentCompleted = true, TotalPrice = GunCageShoppingBasket.TotalPrice });
                GunCageShoppingBasket.PaymentType = EnumPaymentType.ideal;
                await GunCageShoppingBasket.UpdateDatabaseAsync();
                ShowPaymentProcessedTick(GunCageShoppingBasket.TotalPrice, EnumToStringConverter.GetPaymentTypeForLable(EnumPaymentType.ideal));
                await FinishCheckout();
            }
            else if (e.Status is EnumPaymentStatus.failed or EnumPaymentStatus.canceled or EnumPaymentStatus.expired)
            {
                source.PaymentStatusChanged -= OnMolliePaymentUpdate;
                App.Engine.MessageQueue.UpdateGunCageDisplayMolliePayment(new MolliePaymentUpdate { Status = e.Status, Terminated = true, TotalPrice = GunCageShoppingBasket.TotalPrice, Color = Colors.Red });
                PaymentStatusCtrl.UpdateStatusOfCtrl($"Betaling is niet gelukt ({e.Status}).", Colors.Red);
                Mollie_iDealBarcode = string.Empty;
            }
        });
    }
}
