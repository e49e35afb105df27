/*
 * Routes end-of-day handling by role and loads the database and communications keys into the
 * engine. Canteen and gun cage roles hand off to their own async handlers. Any other role runs the
 * shared end-of-day actions, unless the call came over NetMQ, and then shuts the app down.
 */
using PrinoVex.Helpers;
using PrinoVex.Helpers.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Core;

internal partial class Engine
{
    #region init

    /// <summary>
    /// Canteen is checked first, so if both role flags are set the canteen path runs.
    /// </summary>
    internal async Task EndOfDay(System.DateTime startupTime, bool fromTimer = true, bool fromNetMQ = false)
    {
        if (this.IsCanteen)
        {
            await this.EndOfDayCanteenAsync(startupTime, fromTimer, fromNetMQ);
        }
        else if (this.IsGunCage)
        {
            await this.EndOfDayGunCageAsync(startupTime, fromTimer, fromNetMQ);
        }
        else
        {
            if (!fromNetMQ)
            {
                // IsGunCage and IsCanteen are both false on this branch.
                await this.EndOfDayActions(this.IsGunCage, this.IsCanteen, fromNetMQ, startupTime);
            }
            this._Log?.LogInformation("End of day called, but no post processing needed for this role.");
            await this.ShutdownApp(fromTimer, false, false);
        }
    }

    private async Task GetDatabasePassword()
    {
        var dbp = await BrivevioCrypto.GetDatabaseKey();
        if (string.IsNullOrEmpty(dbp))
        {
            this._Log?.LogInformation("Database password is empty. Please check your installation.");
        }
        // An empty key is still passed on; the check above only logs it.
        this.SetDatabasePassword(dbp);
    }

    private async Task GetCommunicationsPassword()
    {
        var ck = await BrivevioCrypto.GetCommunicationsKey();
        if (string.IsNullOrEmpty(ck))
        {
            this._Log?.LogInformation("Communications password is empty. Please check your installation.");
        }
        this.SetCommunicationsPassword(ck);
    }

    #endregion

    /// <summary>
    /// As async void, callers cannot await completion, and an exception from FinalTasks is not
    /// returned to the caller.
    /// </summary>
    internal async void C7Upload(BrivevioFtpArguments args)
    {
        await this.FinalTasks(args);
    }
}
