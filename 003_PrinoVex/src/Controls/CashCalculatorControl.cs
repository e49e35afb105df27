using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Helpers;
using PrinoVex.Models;

namespace PrinoVex.Controls;

/// <summary>
/// Represents a control that assists with cash counting, including keypad entry and automatic total calculation.
/// </summary>
public partial class CashCalculatorControl : ContentView
{
    /// <summary>
    /// Constructor
    /// </summary>
    public CashCalculatorControl()
    {
        this.InitializeComponent();
        this.BindingContext = this; // Set the binding context to the control itself for proper data binding.

        this.Entry50EuroNotesCount.Focus(); // Set focus to the first entry field on load

        // The returned task is not awaited, so the totals fill in after the constructor has
        // returned.
        this.SetCashTotals(); // Load the start amounts, sales totals and cash corrections and calculate the cash in the register.
    }

    /// <summary>
    /// Represents the method that handles a click on the start of business correction.
    /// </summary>
    public delegate void SoDCorrectionClickedHandler(CashCalculatorControl source, EventArgs eventArgs);

    /// <summary>
    /// Loads the start amount of the previous report, the sales totals per payment type, the start amount
    /// and the cash corrections, and calculates the total amount of cash in the register.
    /// </summary>
    /// <remarks>The total is calculated from values that are each rounded to two decimal places.</remarks>
    private async Task SetCashTotals()
    {
        // Each query is awaited in turn, so the loads run one after another and the total is set
        // only after all of them finish.
        this._CashSkimmed = await App.Engine.Database.GetTotalCashSkimmed(DateTime.Now);
        this.StartAmountPreviousReport = await App.Engine.Database.GetStartAmountPreviousReport(DateTime.Now);
        this.SalesTotal = await App.Engine.Database.GetSalesAmountByType(EnumPaymentType.cash);
        this.IdealSalesTotal = await App.Engine.Database.GetSalesAmountByType(EnumPaymentType.ideal);
        this.CreditSalesTotal = await App.Engine.Database.GetSalesAmountByType(EnumPaymentType.credit);
        this.StartAmount = await App.Engine.Database.GetSalesDataStartAmount(DateTime.Now);
        this.CashCorrectionEOB = await App.Engine.Database.CashCorrectionEOD(DateTime.Now);
        this.CashCorrectionSOB = await App.Engine.Database.CashCorrection(DateTime.Now);
        // Each part is rounded to two decimals before adding, so the total is a sum of cent
        // amounts. For example 12.345 rounds to 12.35 (ToEven would give 12.34 only for exact
        // binary halves) and 100.0 stays 100.00.
        this.TotalCashInRegister = Math.Round(this.SalesTotal, 2) + 
            Math.Round(this.CashCorrectionEOB, 2) + Math.Round(this.CashCorrectionSOB, 2) + Math.Round(this.StartAmountPreviousReport, 2) + Math.Round(this._CashSkimmed, 2);
    }

    /// <summary>
    /// Only hides the keyboard; the changed text is not parsed or stored here.
    /// </summary>
    private async Task ReadDouble(object sender, TextChangedEventArgs e)
    {
        if (sender is Entry entry)
        {
            // The check reads the keyboard state through the first entry field, whichever entry
            // raised the event.
            if (this.Entry50EuroNotesCount.IsSoftKeyboardShowing())
            {
                await entry.HideKeyboardAsync(); // Dismiss the keyboard if it is visible
            }
        }
    }
} // public partial class CashCalculatorControl : ContentView
