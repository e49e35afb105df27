using PrinoVex.Core.CoreEventArgs;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Core;

internal partial class Engine
{

    #region "Events"

    #region "LiveSync"
    // Live sync client count changed event
    public delegate void LiveSyncClientCountChanged(Engine source, EventArgs args);

    // Live sync server client count changed event
    public delegate void LiveSyncServerClientCountChangedChanged(Engine source, EventArgs args);

    // Live sync send completed event
    public delegate void LiveSyncSendCompletedHandler(Engine source, EventArgs args);

    // Live sync sending event
    public delegate void LiveSyncSendingHandler(Engine source, EventArgs args);

    // Live sync receive completed event
    public delegate void LiveSyncReceiveCompletedHandler(Engine source, EventArgs args);

    // Live sync receiving event
    public delegate void LiveSyncReceivingHandler(Engine source, EventArgs args);

    // Total discovered client count changed event
    public delegate void TotalDiscoveredClientCountChanged(Engine source, EventArgs args);
    #endregion

    #region "Database"
    // Database SendingData invoked event
    public delegate void DatabaseSendingDataHandler(Engine source, EventArgs args);

    // Database ReceivingData invoked event
    public delegate void DatabaseReceivingDataHandler(Engine source, EventArgs args);

    // Database ReceivedData completed event
    public delegate void DatabaseReceiveCompletedHandler(Engine source, EventArgs args);

    // Database SendData completed event
    public delegate void DatabaseSendCompletedHandler(Engine source, EventArgs args);
    #endregion

    #region "DeltaSyncServer"
    // New client count changed event
    public delegate void DeltaSyncServerClientCountChanged(Engine source, EventArgs args);
    #endregion

    #region "DeltaSyncClient"
    // Delta sync client count changed event
    public delegate void DeltaSyncClientCountChanged(Engine source, EventArgs args);

    // Database SendData completed event
    public delegate void DeltaSyncSendCompletedHandler(Engine source, EventArgs args);

    // Database SendingData invoked event
    public delegate void DeltaSyncSendingHandler(Engine source, EventArgs args);

    // Database ReceivedData completed event
    public delegate void DeltaSyncReceiveCompletedHandler(Engine source, EventArgs args);

    // Database ReceivedData invoked event
    public delegate void DeltaSyncReceivingHandler(Engine source, EventArgs args);

    // DeltaSync status message event
    public delegate void DeltaSyncStatusUpdateHandler(Engine source, string message);
    #endregion

    #region "Payment Processor"
    // Local payment processor client count changed event
    public delegate void PaymentProcessorClientCountChanged(Engine source, EventArgs args);

    // Database ReceivedData invoked event
    public delegate void PaymentProcessorReceivingDataHandler(Engine source, EventArgs args);

    // Database ReceivedData completed event
    public delegate void PaymentProcessorReceiveCompletedHandler(Engine source, EventArgs args);

    // Database SendData invoked event
    public delegate void PaymentProcessorSendingDataHandler(Engine source, EventArgs args);

    // Database SendData completed event
    public delegate void PaymentProcessorSendCompletedHandler(Engine source, EventArgs args);

    // New client count changed event
    public delegate void PaymentProcessorServerClientCountChanged(Engine source, EventArgs args);
    #endregion

    #region "Users/roles"
    // LoggedOnUser changed event
    public delegate void LoggedOnUserChanged(Engine source, EventArgs args);

    // Roles changed event
    public delegate void RolesChanged(Engine source, EventArgs args);
    #endregion

    #region "Busy indicator"
    /// <summary>
    /// The title string is the only payload, so start and stop handlers receive the text directly
    /// rather than event args.
    /// </summary>
    public delegate void OnStartBusyIndicatorHandler(Engine source, string title);
    public delegate void OnStopBusyIndicatorHandler(Engine source, string title);
    #endregion

    #region "Pinpad/Wallet"
    // Ewallet balance changed event
    public delegate void WalletChanged(Engine source, Wallet wallet);

    // Ewallet transaction history changed event
    public delegate void WalletTransactionHistoryChanged(Engine source, WalletTransactionHistoryEventArgs args);

    // PP wallet changed event
    public delegate void PP_WalletChanged(Engine source, WalletEventArgs args);

    // PP sales data history changed event
    public delegate void PP_SalesDataHistoryChanged(Engine source, SalesDataHistoryEventArgs args);
    #endregion

    #region "On engine started"
    // Engine started event
    public delegate void EngineStarted(Engine source, EventArgs args);
    #endregion

    #region "Database status message handler"
    // Database status message changed event
    public delegate void DbStatusMessageChanged(object source, string message);
    #endregion

    #endregion

    #region "Timers"
    // Run the end of day check when the date changed since startup, then re-arm the 60 second cycle
    private async void CheckEndOfDay()
    {
        // async void gives callers nothing to await and no exception to catch, so the finally is
        // the only place that keeps the timer cycle alive.
        try
        {
            // Compares calendar dates only, so the check fires once the local date rolls past the
            // startup day, regardless of how many hours have passed.
            if (this._StartupTime.Date != DateTime.Now.Date)
                await this.EndOfDay(this._StartupTime, true, false);
        }
        finally
        {
            // Re-arms in finally so a failing EndOfDay cannot stop the one-minute cycle; the next
            // check starts 60000 ms after this one finishes, not on a fixed schedule.
            this._60SecondCycle.SetDelay(60000);
        }
    }

    /// <summary>
    /// Returns the stored last-startup date when one exists, otherwise saves startupTime under
    /// "LastStartupDate" and returns it; startupTime is also the result on any exception.
    /// generateReport and addExpired are not read here.
    /// </summary>
    public async Task<DateTime> EndOfDay(DateTime startupTime, bool generateReport, bool addExpired)
    {
        try
        {
            // Read the last startup date, store the given one when none was saved yet
            Setting setting = await App.Engine.Database.LoadSetting("LastStartupDate");
            // An empty RowGuid is taken as "no stored setting", so the first run seeds the key
            // instead of parsing a missing value.
            if (setting.RowGuid == Guid.Empty)
            {
                // The caller's startupTime is what gets saved, not DateTime.Now, so the first
                // stored date matches the startup being checked.
                await App.Engine.Database.SaveSetting(new()
                {
                    Key = "LastStartupDate",
                    Value = startupTime.Ticks.ToString()
                }, false);
                // On first run the stored and given dates are the same, so returning startupTime
                // keeps the result consistent with what was just written.
                return startupTime;
            }

            // The value is stored as tick text, so adding it to default(DateTime) rebuilds the
            // instant; for example "638000000000000000" becomes the DateTime with those ticks. A
            // non-numeric or out-of-range value throws and falls through to the catch.
            DateTime lastStartup = default(DateTime).AddTicks(long.Parse(setting.Value));
            if (lastStartup != DateTime.MinValue)
                return lastStartup;
        }
        catch (Exception ex)
        {
            // Log
            _Log?.LogError(ex, "Error checking for end of day.");
        }
        // Reached when the stored ticks are zero (lastStartup equals DateTime.MinValue) or an
        // exception was logged.
        return startupTime;
    }

    #endregion // timers
}
