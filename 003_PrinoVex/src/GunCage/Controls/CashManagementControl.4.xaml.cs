/*
 * Checks an end-of-day cash count against the register total and, when they agree within two euros
 * or the user confirms a larger gap, writes a corrected sales record. VerifyBalance is the public
 * entry point. It parses the corrected count, compares it with TotalCashRegister, sets
 * FirstCashBalance from the drawer tray amount and fees, stores the envelope and a history entry,
 * then raises OnSalesChanged and clears the input. The two confirmation helpers follow the same
 * rule: a gap of two euros or less passes silently, and a larger one needs the dialog.
 * HandleGetResultAsync runs the per-denomination check only while a correction is entered.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using PrinoVex.Database.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Buttons;
using System.Windows;
namespace PrinoVex.GunCage.Controls;

public partial class CashManagementControl : ContentView, INotifyPropertyChanged
{
    private async Task<bool> ShowSuspiciousBalanceConfirmationAsync(SalesData missionImpossible)
    {
        const double suspiciousDifference = 2.00;

        // A null record returns false, so VerifyBalance then stops without saving anything.
        if (missionImpossible == null)
            return false;

        double totalCash = 0;
        totalCash += missionImpossible.OldCashBalance;

        // For example, OldCashBalance 100, FirstCashBalance 60, fee 5, StalerijPayments 3 and
        // Withdrawal 10 give 100 + 52 + 10 = 162; against a register total of 160 the gap is 2, so
        // this returns true without a dialog.
        double specialBalance = missionImpossible.FirstCashBalance - missionImpossible.SpecialAdministrationFee - missionImpossible.StalerijPayments;
        totalCash += specialBalance;

        totalCash += missionImpossible.Withdrawal;

        double totalBalance = totalCash - missionImpossible.TotalCashRegister;

        if (Math.Abs(totalBalance) <= suspiciousDifference)
            return true;

        return await BasicHelper.ConfirmActionAsync(
            "Controle bevestigen",
            "Is uitgevoerd:\n- Alle aanwezige munten en biljetten controleren\n- Het kassaverschil is gecontroleerd\nJe staat op het punt om een verschil van maximaal € 2.00 op de kassa te enveloperen.ndelen? Alleen als je het kassaverschil hebt gecontroleerd.",
            "Bevestigen",
            "Annuleren");
    }

    private static double RoundToNearestFive(double value)
    {
        // Rounds to a multiple of 0.05: 12.37 / 0.05 = 247.4, which rounds to 247 and gives 12.35.
        // Math.Round rounds halves to even, so 247.5 becomes 248. The product is a double and may
        // not be exactly representable.
        return Math.Round(((double)value) / 0.05) * 0.05;
    }

    private async Task<bool> HandleGetResultAsync()
    {
        // With a null or empty correction this returns false without checking any denominations.
        if (!string.IsNullOrEmpty(CashCorrectionAfterCountEOD))
        {
            return await ExecuteSaveLogicAfterCorrectionAsync();
        }
        return false;
    }

    /// <summary>Delegate raised when the sales data has changed.</summary>
    /// <param name="source">The source.</param>
    /// <param name="args">The arguments.</param>
    /// <summary>
    /// Each denomination field is added as it stands, so each must already hold a money value.
    /// Double.Parse uses the current culture and throws on empty or non-numeric text.
    /// </summary>
    private async Task<bool> ExecuteSaveLogicAfterCorrectionAsync()
    {
        double totalCash = 0;
        totalCash += Double.Parse(AmountOfEurocents);
        totalCash += Double.Parse(Amount05Cents);
        totalCash += Double.Parse(Amount10Cents);
        totalCash += Double.Parse(Amount20Cents);
        totalCash += Double.Parse(Amount50Cents);
        totalCash += Double.Parse(Amount1euro);
        totalCash += Double.Parse(Amount2euro);
        totalCash += Double.Parse(Amount5euro);
        totalCash += Double.Parse(Amount10euro);
        totalCash += Double.Parse(Amount20euro);
        totalCash += Double.Parse(Amount50euro);
        totalCash += Double.Parse(Amount100euro);
        totalCash += Double.Parse(Amount200euro);
        totalCash += Double.Parse(Amount500euro);

        // The register total is rounded to two decimals before the difference is taken.
        double totalBalance = totalCash - Math.Round(Double.Parse(TotalCashRegisterEnveloping), 2);

        if (Math.Abs(totalBalance) <= 2.00)
        {
            return true;
        }

        if (
           await BasicHelper.ConfirmActionAsync(
            "Controle bevestigen",
            $"Is uitgevoerd:\n- Alle aanwezige munten en biljetten controleren\n- Het kassaverschil is gecontroleerd\nJe staat op het punt om een verschil van maximaal € 2.00 op de kassa te enveloperen.",
            "Bevestigen",
            "Annuleren"))
        {
            return true;
        }
        else
        {
            return false;
        }

    }

    public async Task<bool> VerifyBalance()
    {
        // Null, empty or one-character input skips every check and save, and falls through to
        // return true.
        if (CashCorrectionAfterCountEOD?.Length > 1)
        {
            const double suspiciousDifference = 2.00;

            SalesData missionImpossible = this.CurrentSalesData;

            var newCashBalance = missionImpossible.FirstCashBalance;
            // Double.Parse uses the current culture and throws on non-numeric text.
            newCashBalance = Double.Parse(CashCorrectionAfterCountEOD);

            double totalCash = newCashBalance;

            double totalBalance = totalCash - missionImpossible.TotalCashRegister;

            if (Math.Abs(totalBalance) <= suspiciousDifference)
            {
                // The tray amount is 50 unless the DrawerTray receiver has a nonzero
                // ChargingSpeed, which then replaces it.
                var weaponReceiver = await Task.Run(() => App.Engine.PP_GetWeaponReceiverByType((int)PrinoVex.Database.Enumerations.StateType.DrawerTray));
                double amountTray = 50;
                if ((decimal)weaponReceiver.ChargingSpeed != 0)
                {
                    amountTray = (double)weaponReceiver.ChargingSpeed;
                }

                missionImpossible = SalesData.ConvertForEndOfDayModification(missionImpossible);
                // For example, fee 5, withdrawal 10 and tray 50 set FirstCashBalance to 65.
                missionImpossible.FirstCashBalance = missionImpossible.SpecialAdministrationFee + missionImpossible.Withdrawal + amountTray;

                App.Engine.PP_SetSalesEnvelop(missionImpossible);

                App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(missionImpossible));
                // The event is raised and the input cleared only while CurrentSalesData is set;
                // the save has already happened either way.
                if (this.CurrentSalesData != null)
                {
                    OnSalesChanged?.Invoke(this, null);
                    this.CashCorrectionAfterCountEOD = string.Empty;
                }
                return true;
            }

            // The dialog helper recomputes its own balance from the stored record rather than from
            // the parsed count. It can therefore return true without asking, even though this
            // branch was reached.
            if (await ShowSuspiciousBalanceConfirmationAsync(missionImpossible) == false)
            {
                return false;
            }

            var weaponReceiver2 = await Task.Run(() => App.Engine.PP_GetWeaponReceiverByType((int)PrinoVex.Database.Enumerations.StateType.DrawerTray));
            double amountTray2 = 50;
            if ((decimal)weaponReceiver2.ChargingSpeed != 0)
            {
                amountTray2 = (double)weaponReceiver2.ChargingSpeed;
            }

            missionImpossible = SalesData.ConvertForEndOfDayModification(missionImpossible);

            // For example, a count of 170, register 160, tray 50, fee 5, StalerijPayments 3 and
            // withdrawal 10 give 170 + 160 − 50 − 5 − 3 − 10 = 262.
            missionImpossible.FirstCashBalance = ((double?)totalCash ?? 0.0) + missionImpossible.TotalCashRegister - amountTray2 - missionImpossible.SpecialAdministrationFee
                - missionImpossible.StalerijPayments - missionImpossible.Withdrawal;

            missionImpossible.FirstCashBalance = Math.Round(missionImpossible.FirstCashBalance, 2);

            App.Engine.PP_SetSalesEnvelop(missionImpossible);

            // Any alert popup still open is closed before the history entry is queued.
            if (PopupManager.Instance.IsAlertPopupShowing)
                PopupManager.Instance.CloseAllPopups();
            App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(missionImpossible));

            if (this.CurrentSalesData != null)
            {
                OnSalesChanged?.Invoke(this, null);
                this.CashCorrectionAfterCountEOD = string.Empty;
            }
            return true;
        }
        else
        {
            return true;
        }
    }
}
