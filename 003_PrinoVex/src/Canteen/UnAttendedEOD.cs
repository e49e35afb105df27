/*
 * Records an end-of-day cash correction for the canteen as a single cash sales line dated today.
 * It saves that line, queues a history copy built from the same object, and mails an alert when
 * the difference is large.
 */
using PrinoVex.Database.Models;

namespace PrinoVex.Canteen;

class UnAttendedEOD
{
    public static async Task _checkEODCompletionTask()
    {
        double _cashDifference = 0;

        SalesData cashManagement = new SalesData();
        cashManagement.LastChangeDate = DateTime.Now.Date;
        cashManagement.MemberRowGuid = App.Engine.Database.SystemRowGuid;
        cashManagement.LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid;
        cashManagement.PricePerItem = _cashDifference;
        cashManagement.Quantity = 1;

        cashManagement.PaymentType = PrinoVex.Models.EnumPaymentType.cash;
        // With a quantity of 1, the total equals the per-item price, so both carry the cash
        // difference.
        cashManagement.TotalPrice = _cashDifference;
        cashManagement.TransactionId = "999999999";
        cashManagement.LineItemName = "!!Kas correctie (einde dag)!!";


        await App.Engine.Database.SaveSalesData(cashManagement, false);
        App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.FromSalesData(cashManagement));
        // Uses the absolute value, so a shortfall of -30 alerts just as a surplus of 30 does.
        if (Math.Abs(_cashDifference) > 25)
        {
            await PrinoVex.Send.MailTemplates.SendCashCorrectionAlertEmail("Kantine", _cashDifference, DateTime.Now, Enums.GlobalDefaults.eChashManagementTypes.EOD);
        }
    }
}
