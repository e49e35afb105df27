/*
 * Refreshes the summary on the main thread when the start-of-day setting is stored as "True" and
 * the user is a canteen manager, then deletes the setting.
 */
using PrinoVex.Database.Models;
using PrinoVex.Interfaces;

namespace PrinoVex.Canteen
{
    public partial class CanteenPage : ContentPage, IContentPageBusyIndicator, IDisposable
    {
        private async Task CheckDailyReport()
        {
            Setting result = await App.Engine.Database.LoadSetting("StartOfDayRoutine");
            // An empty RowGuid counts as no stored setting.
            if (result.RowGuid != Guid.Empty && result.Value == "True" && App.Engine.LoggedOnUser.CanteenManager)
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await UpdateSummary();
                });

                // Runs only after UpdateSummary finishes, so an exception there leaves the setting
                // stored.
                await App.Engine.Database.DeleteSetting("StartOfDayRoutine");
            }
        }
    }
}
