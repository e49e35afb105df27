/*
 * Backs a cash-calculator view whose amounts live in bindable properties, so XAML bindings and
 * code read and write the same values. Several denomination setters, once _UpdateActive is true,
 * pass a matching value back through CalculateNumber. CalculateNumber chooses the target property
 * from its eanCode argument. A click on ButtonAdjustStartOfDay raises a start-of-day correction
 * event that fires once per subscription.
 */
using PrinoVex.CustomControls;
using Microsoft.Maui.Controls;
using System.Runtime;

namespace PrinoVex.Controls;

public partial class CashCalculatorControl : ContentView
{
    public CashCalculatorControl()
    {
        InitializeComponent();
    }

    public delegate void SoDCorrectionClickedHandler(object sender, bool isAdd);
    /// <summary>
    /// Private, so only this class can attach handlers. ClickedOnEvent detaches all of them before
    /// raising it.
    /// </summary>
    private event SoDCorrectionClickedHandler OnAddOnSoDCorrectionClicked;

    #region  CashCalculatorControl Properties
    public double FivtyEuroBills
    {
        get => (double)GetValue(FivtyEuroBillsProperty);
        set
        {
            SetValue(FivtyEuroBillsProperty, value);
            // The follow-up call runs only once CalculateNumber has set _UpdateActive to true.
            // CalculateNumber does not reset it.
            if (_UpdateActive)
            {
                if (value == 0.05)
                    CalculateNumber(20, value);
            }
        }
    }
    public double FiveEuroValue
    {
        get => (double)GetValue(FiveEuroValueProperty);
        set
        {
            SetValue(FiveEuroValueProperty, value);
            if (_UpdateActive)
            {
                if (value == 0.05)
                    CalculateNumber(5, value);
            }
        }
    }
    public double TwentyEuroCentCoins
    {
        get => (double)GetValue(TwentyEuroCentCoinsProperty);
        set
        {
            SetValue(TwentyEuroCentCoinsProperty, value);
            if (_UpdateActive)
            {
                if (value == 0.2)
                    CalculateNumber(20, value);
            }
        }
    }
    public double TenEuroCentValue
    {
        get => (double)GetValue(TenEuroCentValueProperty);
        set
        {
            SetValue(TenEuroCentValueProperty, value);
            if (_UpdateActive)
            {
                if (value == 0.1)
                    CalculateNumber(1);
            }
        }
    }
    
    public double SalesTotal
    {
        get => (double)GetValue(SalesTotalProperty);
        set
        {
            SetValue(SalesTotalProperty, value);
        }
    }

    public double CreditSalesTotal
    {
        get => (double)GetValue(CreditSalesTotalProperty);
        set
        {
            SetValue(CreditSalesTotalProperty, value);
        }
    }

    public double TotalCashInRegister
    {
        get => (double)GetValue(TotalCashInRegisterProperty);
        set
        {
            // Stored rounded to two decimals, so 10.126 becomes 10.13 and the stored total never
            // carries more than cent precision.
            SetValue(TotalCashInRegisterProperty, Math.Round(value, 2));
        }
    }

    public double StartAmountPreviousReport
    {
        get => (double)GetValue(StartAmountPreviousReportProperty);
        set => SetValue(StartAmountPreviousReportProperty, value);
    }

    #endregion

    #region private overrides / events

    private async void ClickedOnEvent(object? sender, EventArgs e)
    {
        if (sender.Equals(ButtonAdjustStartOfDay))
        {
            // Copying the handler, removing it from the event and then invoking the copy lets
            // every handler attached at that moment run once and be dropped. A listener must
            // subscribe again to hear the next click.
            SoDCorrectionClickedHandler ACB = OnAddOnSoDCorrectionClicked;
            OnAddOnSoDCorrectionClicked -= ACB;
            ACB?.Invoke(sender, true);
        }
       
    }

    #endregion

    #region public interface

    #region methods
    /// <summary>
    /// eanCode picks the property that receives value: 0.5, 0.2, 0.1 and 0.05 each map to one
    /// property. Any other code, including the default 0, only turns _UpdateActive on. The match is
    /// an exact double comparison, so a computed 0.1 such as 0.3 - 0.2 falls to default.
    /// </summary>
    public void CalculateNumber(double value, double eanCode = 0)
    {
        // Set before the switch so that the setter it reaches already sees updates as active.
        _UpdateActive = true;
        switch (eanCode)
        {
            case 0.5: OneEuroValue = value;     break;
            case 0.2: TwentyEuroCentCoins = value;break;
            case 0.1: TenEuroCentValue = value;break;
            case 0.05: FivtyEuroBills = value;break;
            default:  break;
        }
    }
    #endregion properties // methods

    #endregion
}
