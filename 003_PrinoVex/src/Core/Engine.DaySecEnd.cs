using PrinoVex.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Core
{
    /// <summary>
    /// Class containing principal able calculations and business rules
    /// </summary>
    internal partial class Engine
    {
        /// <summary>
        /// Run the end of day tasks, shut down app.
        /// </summary>
        /// <param name="runFromTimer">True = no confirmation is asked and weapons, attendees and gun cage reports are processed first</param>
        public async Task DaySecEnd(bool runFromTimer, DateTime reportingDate, bool fromNetMQ)
        {
            // Manual runs need the user's confirmation, because closing the day removes today's
            // data and its reports can no longer be printed.
            if (!runFromTimer)
            {
                bool answer = await App.Page.DisplayAlertAsync("Weet u het zeker...", "U gaat terug naar het hoofdmenu en de rapportage wordt afgesloten.\r\n\r\nAlle gegevens van vandaag worden verwijderd en u kan geen schietregister en andere rapoorten uitdraaien.\r\n\r\nAls u zeker weet dat er niet meer wordt geschoten en iedereen is afgemeld, klik dan op 'Ja'.", "Ja", "Nee");
                if (!answer)
                {
                    // Declining leaves everything as it was; no end-of-day job has run yet.
                    return;
                }
            }

            // Only timer runs sign out weapons, then attendees, then build the gun cage reports
            // for reportingDate, all before the end-of-day jobs.
            if (runFromTimer)
            {
                await SignOutWeaponsManager();
                await SignoutAllAttendees();
                await GenerateGunCagereportsAsync(reportingDate);
            }

            await EndOfDayActions(App.Engine.IsGunCage, App.Engine.IsCanteen, fromNetMQ, reportingDate);
            await SendGunCageStockReport();

            // Only the payment processor tells the other terminals to shut down, and it does so
            // before this app closes itself.
            if (App.Engine.IsPaymentProcessor)
            {
                _Log?.LogInformation("Payment processor - Sending the shutdown command to all clients...");
                App.Engine.MessageQueue.ShutdownClients();
            }
            else
            {
                _Log?.LogInformation("This system is not a paymet processor and hence no messages are send to other clients to shutdown.");
            }

            await ShutdownApp(runFromTimer, false, false);
        }
    }
}
