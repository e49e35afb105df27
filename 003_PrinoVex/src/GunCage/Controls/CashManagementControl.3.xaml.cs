/*
 * Turns the skimmed cash amount held in the bindable CashSkimmed string into a petty-cash
 * correction. CorrectCashAfterCount allows only treasurers or system administrators, asks for
 * confirmation, saves one negative cash sales line, queues its history record, raises
 * SalesChangedEvent and clears the amount.
 */
using PrinoVex.Helpers;
using PrinoVex.Models;

namespace PrinoVex.GunCage.Controls;

public partial class CashManagementControl : ContentView
{
    /// <summary>
    /// Raised with null arguments only after a skim correction has been saved.
    /// </summary>
    public event SalesChanged? SalesChangedEvent;
    public static readonly BindableProperty CashSkimmedProperty =
        BindableProperty.Create(
            nameof(CashSkimmed)
            , typeof(string)
            , typeof(WeaponHandInControl)
            , string.Empty);
    public string CashSkimmed
    {
        get => (string)GetValue(CashSkimmedProperty);
        set => SetValue(CashSkimmedProperty, value);
    }

    /// <summary>
    /// Wrapper for callers that cannot await; the bool result is dropped.
    /// </summary>
    private async void StartCorrectCashAfterCount()
    {
        await CorrectCashAfterCount();
    }

    /// <summary>
    /// Returns true when there is nothing to correct or the correction was saved. Returns false on
    /// denied access or a declined prompt, and CashSkimmed then stays set.
    /// </summary>
    public async Task<bool> CorrectCashAfterCount()
    {
        // An empty amount means nothing was skimmed, so it succeeds without prompting.
        if (string.IsNullOrEmpty(CashSkimmed))
            return true;

        var memberData = await MemberData.Convert(await App.Engine.Database.GetMemberDataByMemberGuid(MemberRowGuid));
        // Either flag grants access.
        if (!memberData.Treasurer && !memberData.SystemAdministrator)
        {
            await App.Page.DisplayAlertAsync("Geen toegang", "Deze gebruiker heeft geen toegang tot deze functie, alleen de penningmeester kan afromen.", "Okay");
            return false;
        }

        // Parsed with the current culture and throws on non-numeric text; "50" becomes -50, used
        // as both price and total so the skim lowers the cash balance.
        var cashSkimmedNegative = -double.Parse(CashSkimmed);
        if (
            await App.Page.DisplayAlertAsync("Corrigeren van de kas...",
            string.Format(
                "Er is: € {0:F2} afgeroomd uit de kas door de penningmeester.\r\n\r\nWilt u dit verwerken in de kleine kas?"
                , cashSkimmedNegative)
            , "Ja", "Nee"))
        {
            // save the transaction into the member group "CashSkimmed".....
            var sales = new Database.Models.SalesData
            {
                LastChangeDate = DateTime.Now.Date,
                LineItemName = App.Engine.Database.CashSkimmedLineItemName,
                MemberRowGuid = MemberRowGuid,
                LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                PricePerItem = cashSkimmedNegative,
                Quantity = 1,
                PaymentType = EnumPaymentType.cash,
                TotalPrice = cashSkimmedNegative,
                TransactionId = "999999999"
            };

            await App.Engine.Database.SaveSalesData(sales, false);
            App.Engine.MessageQueue.PP_SaveSalesDataHistory(Database.Models.SalesDataHistory.Convert(sales));
            SalesChangedEvent?.Invoke(this, null);

            // Clearing makes a repeated call a no-op that returns true.
            CashSkimmed = string.Empty;
            return true;
        }

        return false;
    }
}
