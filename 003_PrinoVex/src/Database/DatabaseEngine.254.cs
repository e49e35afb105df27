/*
 * Upgrades stored data in two independent steps: it reads payment-processor settings into engine
 * fields, then renames matching targets and saves them. StatusMessageChanged listeners are told
 * the upgrade has started before either step. Errors in the first step are silently ignored;
 * errors in the second are logged, and result is returned either way.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    private async Task<bool> UpgradeDatabase(string dbPath)
    {
        var upgradeScope = new DatabaseUpgradeScope();
        bool result = true;
        try
        {
            // Copying the event to a local keeps it from becoming null between the check and the
            // call.
            var handler = this.StatusMessageChanged;
            if (handler != null)
            {
                handler(this, "Upgrading database...");
            }

            var isPayment = await this.LoadSetting("IsPaymentProcessor");
            // An empty RowGuid marks the setting as absent, so the flag defaults to false.
            if (isPayment.RowGuid == Guid.Empty)
            {
                this._isPaymentProcessor = false;
            }
            else if (isPayment.Value == "1")
            {
                this._isPaymentProcessor = true;
            }
            else
            {
                this._isPaymentProcessor = false;
                // The IP is read only when the flag exists and its value is not "1"; LocationId is
                // read only when the IP exists.
                var setting = await this.LoadSetting("PaymentProcessorIP");
                if (setting.RowGuid != Guid.Empty)
                {
                    this._paymentProcessorIP = setting.Value;
                    var setting2 = await this.LoadSetting("LocationId");
                    if (setting2.RowGuid != Guid.Empty)
                    {
                        this._locationId = setting2.Value;
                    }
                }
            }
        }
        catch { }

        try
        {
            var targets = await this.LoadTargets();
            using List<Target>.Enumerator enumer00 = targets.GetEnumerator();
            while (enumer00.MoveNext())
            {
                var target = enumer00.Current;
                // Only targets whose name compares equal are renamed and saved; all others are
                // left untouched.
                if (target.TargetName.CompareTo("Competitiekaart") == 0)
                {
                    target.TargetName = "Competitie starten";
                    await this.SaveTarget(target, false);
                }
            }
        }
        catch
        {
            _Log.LogError("Failed to create SytarexCards, SytarexResults, SytarexTypes  table during upgrade from 0.0.28");
        }
        return result;
    }

    public delegate void StatusMessageChangedHandler(object sender, string message);
}
