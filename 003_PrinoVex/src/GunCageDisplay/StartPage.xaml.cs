/*
 * Runs a display page that mirrors a gun-cage station. The constructor takes its view model from
 * the XAML binding context, subscribes to that model's payment-completed and terminated events,
 * and registers handlers on the engine's message queue. Member, weapon, basket and payment updates
 * are moved to the main thread and passed to view-model loaders. Payment results and alert
 * messages each show a timed alert. All three alert paths share one cancellation source, so each
 * new alert cancels the previous one and gets a token that cancels after five seconds.
 */
using System.Threading;
using PrinoVex.Communication.Models;
using PrinoVex.Converters;
using PrinoVex.GunCageDisplay.PageViewModels;
using PrinoVex.Core;
using PrinoVex.Models;
using Microsoft.Maui.Graphics;

namespace PrinoVex.GunCageDisplay;

public partial class StartPage : ContentPage
{
    private readonly StartPageViewModel _pageViewModel;
    /// <summary>
    /// Shared by every alert path. It is replaced each time because a cancelled source cannot be
    /// reset.
    /// </summary>
    private CancellationTokenSource _AlertMessageCTS;
    public StartPage()
    {
        InitializeComponent();
        // The cast throws if the binding context is another type; a null context fails at the next
        // line.
        _pageViewModel = (StartPageViewModel)BindingContext;
        _AlertMessageCTS = new CancellationTokenSource();
        _pageViewModel.OnPaymentCompleted += (_, _) => PaymentSucceeded();
        _pageViewModel.OnTerminated += (_, _) => PaymentFailed();

        // The gun-cage station sends its member, weapon, basket, iDEAL and alert updates through
        // live sync; the message queue raises them here.
        App.Engine.MessageQueue.OnUpdateGunCageDisplayMemberData += (MessageQueue.UpdateGunCageDisplayMemberDataHandler)((_, rowGuid) => MemberDataUpdate(rowGuid));
        App.Engine.MessageQueue.OnUpdateGunCageDisplayWeaponData += (MessageQueue.UpdateGunCageDisplayWeaponDataHandler)((_, rowGuid) => WeaponDataUpdate(rowGuid));
        App.Engine.MessageQueue.OnUpdateGunCageDisplayShoppingBasket += (MessageQueue.UpdateGunCageDisplayShoppingBasketHandler)((_, items) => UpdateShoppingBasket(items));
        App.Engine.MessageQueue.OnUpdateGunCageDisplayMolliePayment += (MessageQueue.UpdateGunCageDisplayMolliePaymentHandler)((_, payment) => UpdateMolliePayment(payment));
        App.Engine.MessageQueue.OnUpdateGunCageDisplayAlertMesssage += (MessageQueue.UpdateGunCageDisplayAlertMesssageHandler)((_, message) => MainThread.BeginInvokeOnMainThread(() => ShowAlertMessage(message)));
    }

    public async void PaymentSucceeded()
    {
        // While the page is hidden nothing is shown, and any earlier alert keeps its own token.
        if (IsVisible)
        {
            // Cancelling the old source first ends whatever alert is still using its token before
            // the new one starts.
            _AlertMessageCTS.Cancel();
            _AlertMessageCTS = new CancellationTokenSource();
            _AlertMessageCTS.CancelAfter(5000);

            await AlertMessageCtrl.ShowAlertAsync("Betaling is gelukt.", Colors.Green, _AlertMessageCTS.Token, false);
        }
    }

    public async void PaymentFailed()
    {
        if (IsVisible)
        {
            _AlertMessageCTS.Cancel();
            _AlertMessageCTS = new CancellationTokenSource();
            _AlertMessageCTS.CancelAfter(5000);

            await AlertMessageCtrl.ShowAlertAsync("Betaling is niet gelukt. \r\n \r\n Probeer opnieuw...", Colors.Red, _AlertMessageCTS.Token, false);
        }
    }

    public void MemberDataUpdate(Guid rowGuid)
    {
        // Queue events may arrive off the UI thread, so the load is posted to the main thread and
        // this method returns without waiting for it.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await _pageViewModel.LoadMemberDataAsync(rowGuid);
        });
    }

    public async void ShowAlertMessage(DisplayAlertMessage displayAlertMessage)
    {
        if (IsVisible)
        {
            _AlertMessageCTS.Cancel();
            _AlertMessageCTS = new CancellationTokenSource();
            _AlertMessageCTS.CancelAfter(5000);

            // C2 uses the current culture's currency with two decimals, so 12.5 appears as 12.50
            // with that culture's symbol.
            var totalPaid = $"Start tegoed: {displayAlertMessage.StartCredit:C2}\r\n" +
                            $"Huidig tegoed: {displayAlertMessage.EndCredit:C2}\r\n" +
                            "\r\n" +
                            $"Totaal betaald: {displayAlertMessage.TotalPrice:C2}\r\n";

            var paymentType = EnumToStringConverter.GetPaymentTypeForLable(displayAlertMessage.PaymentType);

            // The alert shows the message with the payment-type label in parentheses, a blank
            // line, then the credit summary.
            await AlertMessageCtrl.ShowAlertAsync($"{displayAlertMessage.Message} ({paymentType})\r\n\r\n{totalPaid}", 
                                                    displayAlertMessage.Color, 
                                                    _AlertMessageCTS.Token, false);
        }
    }

    public void UpdateShoppingBasket(List<ReceiptItem> receiptItems)
    {
        // Same main-thread marshalling as the member update; the list is handed to the view model
        // as received.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await _pageViewModel.LoadReceiptItemsAsync(receiptItems);
        });
    }

    public void UpdateMolliePayment(MolliePaymentUpdate molliePaymentUpdate)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await _pageViewModel.UpdatePaymentAsync(molliePaymentUpdate);
        });
    }

    public void WeaponDataUpdate(Guid rowGuid)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await _pageViewModel.LoadWeaponAsync(rowGuid);
        });
    }
}
