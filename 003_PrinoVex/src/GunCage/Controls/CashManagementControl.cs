/*
 * Books cash corrections and skimmed cash as sales lines for a register view. Each correction
 * handler parses the counted amount the user typed and subtracts TotalCashInRegister. After the
 * user answers yes to an alert, it saves the difference as one cash SalesData line. The skim
 * handler saves the typed amount as a negative cash line. Every path that saves a line then raises
 * SalesChangedEvent. Only the start-of-day correction also queues a history record and clears its
 * input.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace PrinoVex.GunCage.Controls
{
    public partial class CashManagementControl : ContentView
    {

        /// <summary>
        /// Returns true whenever input was present, whether the user confirms or declines. Returns
        /// false only for empty input. double.Parse throws on text that is not a number in the
        /// current culture.
        /// </summary>
        private async Task<bool> OnCorrectionClicked(object? sender, TappedEventArgs e)
        {
            if (!string.IsNullOrEmpty(CashCorrectionAfterCount))
            {
                double countedCash = double.Parse(CashCorrectionAfterCount); // Totale getelde hoeveeheid kas

                // Example: counted 480.00 against 500.00 in the app gives -20.00, which is booked
                // as a negative line that lowers the cash total.
                double diff = countedCash - TotalCashInRegister;  // verschil door correctie uit te voeren

                bool answer = await App.Page.DisplayAlertAsync("Corrigeren van de kas...", $"Het verschil is: € {diff:F2}. \r\n\r\nIn kas volgens app:\t\t€ {TotalCashInRegister:F2}\r\nGetelde hoeveeheid:\t€ {countedCash:F2}\r\n\t\t\t------ - \r\nVerschil\t\t\t€ {diff:F2}\r\n\r\nWilt u dit verschil verwerken in de kleine kas?", "Ja", "Nee");
                if (answer == true)
                {
                    // LastChangeDate keeps only the date, unlike the skim line, which keeps the
                    // full time. With Quantity 1, TotalPrice equals PricePerItem.
                    Database.Models.SalesData oldkas = new Database.Models.SalesData();
                    oldkas.LastChangeDate = DateTime.Now.Date;
                    oldkas.LineItemName = "!!Kas correctie (begin dag)!!";
                    oldkas.MemberRowGuid = App.Engine.Database.SystemRowGuid;
                    oldkas.LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid;
                    oldkas.PricePerItem = diff; // kas erbij tellen of er vanaf doen.
                    oldkas.Quantity = 1;
                    oldkas.PaymentType = PrinoVex.Models.EnumPaymentType.cash;
                    oldkas.TotalPrice = diff;
                    oldkas.TransactionId = "999999999";


                    // Awaited so the line is stored before the history copy is queued and before
                    // listeners are told that sales changed.
                    await App.Engine.Database.SaveSalesData(oldkas, false);

                    // The history record is built from the same object that was just saved.
                    App.Engine.MessageQueue.PP_SaveSalesDataHistory(Database.Models.SalesDataHistory.FromSalesData(oldkas));

                    SalesChangedEvent?.Invoke(this, null);

                    // Clearing the input makes a further click return false without booking
                    // anything.
                    CashCorrectionAfterCount = string.Empty;

                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same flow as the start-of-day correction, with a different line name. No history record
        /// is queued, and the typed count stays in its field after booking.
        /// </summary>
        private async Task<bool> OnCorrectionEndOfDayClicked(object? sender, TappedEventArgs e)
        {
            if (!string.IsNullOrEmpty(CashCorrectionAfterCountEOD))
            {
                double countedCash = double.Parse(CashCorrectionAfterCountEOD); // Totale getelde hoeveeheid kas

                double diff = countedCash - TotalCashInRegister;  // verschil door correctie uit te voeren

                bool answer = await App.Page.DisplayAlertAsync("Corrigeren van de kas...", $"Het verschil is: € {diff:F2}. \r\n\r\nIn kas volgens app:\t\t€ {TotalCashInRegister:F2}\r\nGetelde hoeveeheid:\t€ {countedCash:F2}\r\n\t\t\t------ - \r\nVerschil\t\t\t€ {diff:F2}\r\n\r\nWilt u dit verschil verwerken in de kleine kas?", "Ja", "Nee");

                if (answer == true)
                {
                    Database.Models.SalesData oldkas = new Database.Models.SalesData();
                    oldkas.LastChangeDate = DateTime.Now.Date;
                    oldkas.LineItemName = "!!Kas correctie (einde dag)!!";
                    oldkas.MemberRowGuid = App.Engine.Database.SystemRowGuid;
                    oldkas.LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid;
                    oldkas.PricePerItem = diff; // kas erbij tellen of er vanaf doen.
                    oldkas.Quantity = 1;
                    oldkas.PaymentType = PrinoVex.Models.EnumPaymentType.cash;
                    oldkas.TotalPrice = diff;
                    oldkas.TransactionId = "999999999";


                    await App.Engine.Database.SaveSalesData(oldkas, false);
                    SalesChangedEvent?.Invoke(this, null);

                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The bool result is discarded. Null is passed for the TappedEventArgs, which neither
        /// correction handler reads.
        /// </summary>
        private async void ButtonCorrectCashAfterCount_Clicked(object? sender, EventArgs e) => await OnCorrectionClicked(sender, null);

        private async void ButtonCorrectCashAfterCountEOD_Clicked(object? sender, EventArgs e) => await OnCorrectionEndOfDayClicked(sender, null);

        /// <summary>
        /// Cash taken out of the register is booked as a negative cash line.
        /// </summary>
        private async void ButtonCashSkimmed_Clicked(object? sender, EventArgs e)
        {
            // Text that does not parse, zero and negative amounts are ignored without any message.
            // For example, "50" becomes a line of -50.
            if (!double.TryParse(CashSkimmed, out double skimmed) || skimmed <= 0)
                return;

            // Unlike the correction lines, this one gets an explicit new RowGuid and keeps the
            // time of day in LastChangeDate.
            await App.Engine.Database.SaveSalesData(new Database.Models.SalesData
            {
                RowGuid = Guid.NewGuid(),
                LastChangeDate = DateTime.Now,
                LineItemName = "!!Kas afgeroomd!!",
                MemberRowGuid = App.Engine.Database.SystemRowGuid,
                LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                PricePerItem = -skimmed,
                Quantity = 1,
                PaymentType = PrinoVex.Models.EnumPaymentType.cash,
                TotalPrice = -skimmed,
                TransactionId = "999999999"
            }, false);
            SalesChangedEvent?.Invoke(this, null);
            // Clearing the input keeps a repeat click from booking the same amount again.
            CashSkimmed = string.Empty;
        }
    }
}
