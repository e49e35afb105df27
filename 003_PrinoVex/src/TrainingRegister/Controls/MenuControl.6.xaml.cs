/*
 * Closes out the day from the menu after a yes/no confirmation, stopping if weapons are handed
 * out; it then asks live-sync clients for a canteen report, polls for replies while reporting
 * status through OnStartBusyIndicator, and finally pushes an EOD-mode StartOfDayPage.
 */
using System;
using System.Threading.Tasks;
using PrinoVex.GunCage;
using PrinoVex.Views;
using Microsoft.Maui.Controls;

namespace PrinoVex.TrainingRegister.Controls
{
    public partial class MenuControl : ContentView
    {
        public delegate void OnStartBusyIndicatorHandler(MenuControl control, string message);

        /// <summary>
        /// A null-conditional invoke means nothing happens when no subscriber is attached.
        /// </summary>
        public event OnStartBusyIndicatorHandler? OnStartBusyIndicator;

        private async void DagAfsluitenClick(object? sender, EventArgs e)
        {
            bool confirm = await App.Page.DisplayAlertAsync("Weet u het zeker...", "U gaat de dag aflsluiten?\r\n\r\nAlle schutters worden afgemeld en de rapportage wordt voorbereid.\r\n\r\nAls u zeker weet dat er niet meer wordt geschoten en iedereen is afgemeld, klik dan op 'Ja'.", "Ja", "Nee");
            if (!confirm)
                return;

            if (await WeaponsHandedOut())
            { await App.Page.DisplayAlertAsync("Wapens uitgegeven", "Er zijn  wapens uitgegeven; er kan geen rapportage worden uitgedraaid", "Okay"); return; }

            OnStartBusyIndicator?.Invoke(this, "Wachten op kantine terminal ...");
            // With no connected clients, the wait is skipped and the page opens at once.
            if (App.Engine.LiveSyncConnectedClientCount > 0)
            {
                App.Engine.MessageQueue.GetCanteenReport();
                int waitLeft = 20;
                while (waitLeft > 0)
                {
                    // The delay comes before the response check, so the status text counts 20 down
                    // to 1, giving about twenty seconds at most.
                    await Task.Delay(1000);
                    OnStartBusyIndicator?.Invoke(this, "Wachten 20s (" + waitLeft.ToString() + ") ...");
                    waitLeft--;
                    if (App.Engine.AllTerminalsResponded)
                        break;
                }
            }

            StartOfDayPage page = new StartOfDayPage(Enums.GlobalDefaults.eChashManagementTypes.EOD, "Telkamer");
            page.OnFinished += Page_OnFinished;
            await Navigation.PushAsync(page);
       }
    }
}
