/*
 * A partial of a MAUI ContentView that holds cash-drawer figures for a register report: start
 * amounts, corrections, sales totals, cash in the register and end-of-day count values. SalesTotal
 * and CashSkimmed are backed by bindable properties bound OneWayToSource, so values set on the
 * control flow out to the bound source. Deposit runs three after-count checks in a fixed order and
 * stops at the first that fails. The async void wrappers each run one check and discard its
 * result.
 */
using CommunityToolkit.Mvvm.Input;
using PrinoVex.GunCage.Models;
using PrinoVex.GunCage.Services;
using System.Runtime.CompilerServices;
using Color = Microsoft.Maui.Graphics.Color;
using IDispatcher = Microsoft.Maui.Dispatching.IDispatcher;

namespace PrinoVex.GunCage.Controls;

public partial class CashManagementControl : ContentView
{
    /// <summary>
    /// With OneWayToSource, the control pushes SalesTotal out to its binding source, and source
    /// changes do not flow back in. The default is 0.0.
    /// </summary>
    public static readonly BindableProperty SalesTotalProperty =
        BindableProperty.Create(nameof(SalesTotal), typeof(double), typeof(CashManagementControl), 0.0, BindingMode.OneWayToSource);

    /// <summary>
    /// The skim amount is held as text with a default of "0", which Deposit treats as nothing
    /// skimmed.
    /// </summary>
    public static readonly BindableProperty CashSkimmedProperty =
        BindableProperty.Create(nameof(CashSkimmed), typeof(string), typeof(CashManagementControl), "0", BindingMode.OneWayToSource);


    #region Cash Drawer Movements

    public double StartAmountPreviousReport { get; set; } = 0.00;
    public double CashCorrectionSOB { get; set; } = 0.00;
    public double StartAmount { get; set; } = 0.00;
    public double SalesTotal
    {
        get => (double)GetValue(SalesTotalProperty);
        set => SetValue(SalesTotalProperty, value);
    }
    public double IdealSalesTotal { get; set; } = 0.00;
    public double CreditSalesTotal { get; set; } = 0.00;

    public double CashCorrectionEOB { get; set; } = 0.00;
    public double TotalCashInRegister { get; set; } = 0.00;

    // EOD
    public string CashCorrectionAfterCount { get; set; } = string.Empty;
    public string CashSkimmed
    {
        get => (string)GetValue(CashSkimmedProperty);
        set => SetValue(CashSkimmedProperty, value);
    }
    public string CashCorrectionAfterCountEOD { get; set; } = string.Empty;

    /// <summary>
    /// A check runs only when its input text is not exactly "0", and a value such as "0.00" still
    /// triggers it. The first check that returns false ends the deposit with false and skips the
    /// rest.
    /// </summary>
    private async Task<bool> Deposit()
    {
        if (CashCorrectionAfterCount != "0")
        {
            bool correctionOk = await CorrectCashAfterCount();
            if (!correctionOk)
                return false;
        }

        if (CashSkimmed != "0")
        {
            bool skimmedOk = await CashSkimmedCheck();
            if (!skimmedOk)
                return false;
        }

        if (CashCorrectionAfterCountEOD != "0")
        {
            bool correctionEodOk = await CorrectCashAfterCountEOD();
            if (!correctionEodOk)
                return false;
        }

        return true;
    }


    /// <summary>
    /// Because this is async void, the caller gets neither the check's result nor any exception.
    /// </summary>
    async void CorrectCashAndCorrectBalance()
    {
        await CorrectCashAfterCount();
    }

    async Task<bool> CorrectCashAfterCount()
    {
        if (CashCorrectionAfterCount != "0")
        {
            return false;
        }

        return await Task.FromResult(true);
    }

    async void CashSkimmedCheckFnc()
    {
        await CashSkimmedCheck();
    }

    /// <summary>
    /// This completes synchronously with true, so the skim step never stops Deposit.
    /// </summary>
    async Task<bool> CashSkimmedCheck()
    {
        return await Task.FromResult(true);
    }

    async void CorrectCashAfterCountEODOnDemand()
    {
        await CorrectCashAfterCountEOD();
    }

    /// <summary>
    /// Like the skim check, this returns true at once.
    /// </summary>
    async Task<bool> CorrectCashAfterCountEOD()
    {
        return await Task.FromResult(true);
    }

    #endregion
}
