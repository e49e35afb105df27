using Microsoft.Extensions.Logging;
using PrinoVex.Canteen.Models;
using PrinoVex.Database.Models;
using PrinoVex.Interfaces;
using PrinoVex.Models;

namespace PrinoVex.Canteen;

/// <summary>
/// The page's joins to its controls: the member number the register control hands on, the
/// checkout's payment choice (booked here), the status line and the busy state.
/// </summary>
public partial class CanteenPage
{
    private bool IsRunning => busyindicator.IsRunning;

    void IContentPageBusyIndicator.ShutDownMessages(string title) => HideBusyIndicator(title);

    private Task<bool> IsReadyForInputAsync() => Task.FromResult(!IsRunning);

    private void SetStatusMessage(string message, Color color)
    {
        _PageViewModel.StatusMessage = message;
        _PageViewModel.StatusMessageColor = color;
        _PageViewModel.GridStatusMessageIsVisible = !string.IsNullOrWhiteSpace(message);
    }

    private void ShowSignedInMembers(List<Attendance> signedInMembers, Attendance attendance) => _PageViewModel.MembersRegistered = signedInMembers.Count;

    private void CheckOutCtrlIsVisible(bool isVisible) => _PageViewModel.CheckoutCtrlIsVisible = isVisible;

    /// <summary>
    /// Sales, top-up, inventory and checkout need a customer in the basket.
    /// </summary>
    private bool IsValideMenuLocation(EnumCanteenMenuItems menuItem) => _PageViewModel.CanteenShoppingBasket.MemberRowGuid != Guid.Empty;

    /// <summary>
    /// The member number typed, scanned or long-pressed on the register control selects the
    /// customer of the basket.
    /// </summary>
    private void RegisterMemberCtrl_OnMemberIdSubmitted(int memberID)
    {
        _PageViewModel.CanteenShoppingBasket.RegisterNumberConvert = memberID.ToString();
        btnRegisterMemberNumberConvert_Clicked(RegisterMemberCtrl, EventArgs.Empty);
    }

    /// <summary>
    /// The payment method chosen on the checkout: cash, on account (the member's wallet) or iDEAL.
    /// Cash and on account are booked at once; a wallet short of the total is refused and the
    /// basket stays. An iDEAL payment is started through Mollie and booked once it is paid.
    /// </summary>
    private async void CheckoutCtrl_Finished(bool IsCashPayment, bool IsIdeal, bool isManagement)
    {
        if (IsIdeal)
        {
            if (!await CheckoutCtrl.CreatePaymentIDeal(() => _ = BookBasketAsync(EnumPaymentType.ideal)))
                SetStatusMessage("De iDEAL-betaling kon niet worden gestart.", Colors.Red);
            CheckoutCtrl.BusyIndicatorRunning = false;
            return;
        }

        await BookBasketAsync(IsCashPayment ? EnumPaymentType.cash : EnumPaymentType.credit);
    }

    /// <summary>
    /// Books the basket as sales paid the given way; once booked the receipt is printed, the
    /// member is mailed a confirmation and the basket is emptied.
    /// </summary>
    private async Task BookBasketAsync(EnumPaymentType paymentType)
    {
        CanteenShoppingBasketModel basket = _PageViewModel.CanteenShoppingBasket;
        try
        {
            if (await basket.UpdateDatabaseAsync(paymentType))
            {
                SetStatusMessage($"Afgerekend: € {basket.TotalPrice:F2}", Colors.Green);
                await CheckoutCtrl.PrintReceiptAndSendConfirmation(paymentType);
                basket.Clear();
                ApplyMenuItem(EnumCanteenMenuItems.member_login);
            }
            else
            {
                SetStatusMessage("Onvoldoende tegoed om op rekening af te rekenen.", Colors.Red);
            }
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "Checkout");
            SetStatusMessage("Het afrekenen is mislukt.", Colors.Red);
        }
        finally
        {
            CheckoutCtrl.BusyIndicatorRunning = false;
        }
    }
}
