/*
 * Turns counted euro bills and coins into amounts and keeps the register totals in step, with
 * bindable properties as its inputs and outputs. Setting a count property fires its static
 * callback. The callback prices the count with CalculateCash for bills or CalculateNumber for
 * coins, and CountChanged stores the result in the paired value property before calling
 * UpdateCashCounted. Setting a sales total, start amount or correction runs OnTotalsChanged
 * instead, which rebuilds TotalCashInRegister from rounded inputs plus the private skimmed amount
 * and then also calls UpdateCashCounted. The start-of-day correction button handler does no
 * arithmetic and only raises an event.
 */
namespace PrinoVex.Controls;

public partial class CashCalculatorControl : ContentView
{
    /// <summary>
    /// Each count property has a matching value property. Only the count property has a change
    /// callback, so the paired value is set when the count changes.
    /// </summary>
    public static readonly BindableProperty FivtyEuroBillsProperty = BindableProperty.Create(nameof(FivtyEuroBills), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d, propertyChanged: OnFivtyEuroBillsChanged);

    /// <summary>
    /// Holds FivtyEuroBills times 50, written through CountChanged. It has no callback of its own,
    /// so setting it directly changes neither the count nor any total.
    /// </summary>
    public static readonly BindableProperty FivtyEuroValueProperty = BindableProperty.Create(nameof(FivtyEuroValue), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d);

    public static readonly BindableProperty TwentyEuroBillsProperty = BindableProperty.Create(nameof(TwentyEuroBills), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d, propertyChanged: OnTwentyEuroBillsChanged);

    public static readonly BindableProperty TwentyEuroValueProperty = BindableProperty.Create(nameof(TwentyEuroValue), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d);

    public static readonly BindableProperty TenEuroBillsProperty = BindableProperty.Create(nameof(TenEuroBills), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d, propertyChanged: OnTenEuroBillsChanged);

    public static readonly BindableProperty TenEuroValueProperty = BindableProperty.Create(nameof(TenEuroValue), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d);

    public static readonly BindableProperty FiveEuroBillsProperty = BindableProperty.Create(nameof(FiveEuroBills), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d, propertyChanged: OnFiveEuroBillsChanged);

    public static readonly BindableProperty FiveEuroValueProperty = BindableProperty.Create(nameof(FiveEuroValue), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d);

    /// <summary>
    /// Coin counts are priced by CalculateNumber rather than CalculateCash, because the switch in
    /// CalculateCash matches only the bill denominations 50, 20, 10 and 5.
    /// </summary>
    public static readonly BindableProperty TwoEuroCoinsProperty = BindableProperty.Create(nameof(TwoEuroCoins), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d, propertyChanged: OnTwoEuroCoinsChanged);

    public static readonly BindableProperty TwoEuroValueProperty = BindableProperty.Create(nameof(TwoEuroValue), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d);

    public static readonly BindableProperty OneEuroCoinsProperty = BindableProperty.Create(nameof(OneEuroCoins), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d, propertyChanged: OnOneEuroCoinsChanged);

    public static readonly BindableProperty OneEuroValueProperty = BindableProperty.Create(nameof(OneEuroValue), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d);

    /// <summary>
    /// The 50, 20, 10 and 5 cent counts take the sub-euro branch of CalculateNumber, which rounds
    /// to whole cents.
    /// </summary>
    public static readonly BindableProperty FivtyEuroCentCoinsProperty = BindableProperty.Create(nameof(FivtyEuroCentCoins), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d, propertyChanged: OnFivtyEuroCentCoinsChanged);

    public static readonly BindableProperty FivtyEuroCentValueProperty = BindableProperty.Create(nameof(FivtyEuroCentValue), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d);

    public static readonly BindableProperty TwentyEuroCentCoinsProperty = BindableProperty.Create(nameof(TwentyEuroCentCoins), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d, propertyChanged: OnTwentyEuroCentCoinsChanged);

    public static readonly BindableProperty TwentyEuroCentValueProperty = BindableProperty.Create(nameof(TwentyEuroCentValue), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d);

    public static readonly BindableProperty TenEuroCentCoinsProperty = BindableProperty.Create(nameof(TenEuroCentCoins), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d, propertyChanged: OnTenEuroCentCoinsChanged);

    public static readonly BindableProperty TenEuroCentValueProperty = BindableProperty.Create(nameof(TenEuroCentValue), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d);

    public static readonly BindableProperty FiveEuroCentCoinsProperty = BindableProperty.Create(nameof(FiveEuroCentCoins), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d, propertyChanged: OnFiveEuroCentCoinsChanged);

    public static readonly BindableProperty FiveEuroCentValueProperty = BindableProperty.Create(nameof(FiveEuroCentValue), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d);

    /// <summary>
    /// SalesTotal and CashCorrectionSOB call OnTotalsChanged directly. StartAmount,
    /// StartAmountPreviousReport, CreditSalesTotal and CashCorrectionEOB reach it through one-line
    /// forwarders, so a change to any of these six recomputes TotalCashInRegister.
    /// </summary>
    public static readonly BindableProperty SalesTotalProperty = BindableProperty.Create(nameof(SalesTotal), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d, propertyChanged: OnTotalsChanged);

    /// <summary>
    /// With no change callback, IdealSalesTotal is neither a term of TotalCashInRegister nor a
    /// trigger for recomputing it.
    /// </summary>
    public static readonly BindableProperty IdealSalesTotalProperty = BindableProperty.Create(nameof(IdealSalesTotal), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d);

    public static readonly BindableProperty CreditSalesTotalProperty = BindableProperty.Create(nameof(CreditSalesTotal), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d, propertyChanged: OnCreditSalesTotalChanged);

    public static readonly BindableProperty StartAmountProperty = BindableProperty.Create(nameof(StartAmount), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d, propertyChanged: OnStartAmountChanged);

    /// <summary>
    /// Output of OnTotalsChanged. A value set from outside lasts only until one of the six trigger
    /// properties changes again.
    /// </summary>
    public static readonly BindableProperty TotalCashInRegisterProperty = BindableProperty.Create(nameof(TotalCashInRegister), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d);

    public static readonly BindableProperty StartAmountPreviousReportProperty = BindableProperty.Create(nameof(StartAmountPreviousReport), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d, propertyChanged: OnStartAmountPreviousReportChanged);

    public static readonly BindableProperty TotalCashCountedProperty = BindableProperty.Create(nameof(TotalCashCounted), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d);

    /// <summary>
    /// Because the default binding mode is TwoWay, a binding that gives no mode also writes values
    /// set on this control back to its source.
    /// </summary>
    public static readonly BindableProperty CashDifferenceProperty = BindableProperty.Create(nameof(CashDifference), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnCashDifferenceChanged);

    public static readonly BindableProperty CashCorrectionSOBProperty = BindableProperty.Create(nameof(CashCorrectionSOB), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d, propertyChanged: OnTotalsChanged);

    public static readonly BindableProperty CashCorrectionEOBProperty = BindableProperty.Create(nameof(CashCorrectionEOB), typeof(double), typeof(CashCalculatorControl), defaultValue: 0d, propertyChanged: OnCashCorrectionEOBChanged);

    private Entry _FocusedEntry;

    /// <summary>
    /// The day's cash skimmed off the till, read by SetCashTotals.
    /// </summary>
    private double _CashSkimmed;

    /// <summary>
    /// True only between the two assignments in CountChanged, while a value property is being
    /// written. It is false again before UpdateCashCounted runs.
    /// </summary>
    private bool _UpdateActive;

    private CancellationTokenSource _CancellationTokenSource;

    /// <summary>
    /// Raised with this control as sender and EventArgs.Empty. Because the invoke is
    /// null-conditional, a click with no subscriber does nothing.
    /// </summary>
    public event SoDCorrectionClickedHandler OnSoDCorrectionClicked;

    /// <summary>
    /// Prices a bill count by multiplying it by the denomination, e.g. 3 twenty-euro bills give 60.
    /// The count is not rounded, so a fractional or negative count passes straight into the result.
    /// </summary>
    private double CalculateCash(double EuroPCS, double BillsCount)
    {
        double cashValue = 0.0;
        // EuroPCS is matched by exact double equality. Any value other than 50, 20, 10 or 5 leaves
        // cashValue at 0.
        switch (EuroPCS)
        {
        case 50:
            cashValue = BillsCount * 50.0;
            break;
        case 20:
            cashValue = BillsCount * 20.0;
            break;
        case 10:
            cashValue = BillsCount * 10.0;
            break;
        case 5:
            cashValue = BillsCount * 5.0;
            break;
        }

        return cashValue;
    }

    /// <summary>
    /// Prices a coin count, choosing the branch by coin value: coins of 1 or more are rounded to
    /// whole euros, and smaller coins are rounded to whole cents.
    /// </summary>
    private double CalculateNumber(double CoinPCS, double CoinsCount)
    {
        double cashValue = 0.0;
        if (CoinPCS >= 1.0)
        {
            // Whole-euro coins: 7 two-euro coins give 14. Math.Round with no mode rounds halves to
            // even, so a count of 2.5 one-euro coins gives 2, not 3.
            cashValue = Math.Round(CoinsCount * CoinPCS, 0);
        }
        else if (CoinPCS < 1.0)
        {
            // The coin value is scaled to cents and the product rounded before dividing by 100.
            // For example, 7 coins of 0.2 give 140 cents and then 1.4, whereas 7 * 0.2 on its own
            // yields 1.4000000000000001.
            cashValue = Math.Round(CoinsCount * (CoinPCS * 100.0), 0) / 100.0;
        }

        return cashValue;
    }

    /// <summary>
    /// Counts are doubles, so whatever the binding supplies, including fractions, reaches
    /// CalculateCash as is.
    /// </summary>
    public double FivtyEuroBills
    {
        get => (double)GetValue(FivtyEuroBillsProperty);
        set => SetValue(FivtyEuroBillsProperty, value);
    }

    public double TwentyEuroBills
    {
        get => (double)GetValue(TwentyEuroBillsProperty);
        set => SetValue(TwentyEuroBillsProperty, value);
    }

    /// <summary>
    /// Written by CountChanged when TenEuroBills changes. Setting it here leaves TenEuroBills and
    /// the totals untouched.
    /// </summary>
    public double TenEuroValue
    {
        get => (double)GetValue(TenEuroValueProperty);
        set => SetValue(TenEuroValueProperty, value);
    }

    public double FiveEuroBills
    {
        get => (double)GetValue(FiveEuroBillsProperty);
        set => SetValue(FiveEuroBillsProperty, value);
    }

    public double TwoEuroValue
    {
        get => (double)GetValue(TwoEuroValueProperty);
        set => SetValue(TwoEuroValueProperty, value);
    }

    public double OneEuroValue
    {
        get => (double)GetValue(OneEuroValueProperty);
        set => SetValue(OneEuroValueProperty, value);
    }

    public double FivtyEuroCentCoins
    {
        get => (double)GetValue(FivtyEuroCentCoinsProperty);
        set => SetValue(FivtyEuroCentCoinsProperty, value);
    }

    public double TwentyEuroCentCoins
    {
        get => (double)GetValue(TwentyEuroCentCoinsProperty);
        set => SetValue(TwentyEuroCentCoinsProperty, value);
    }

    public double TwentyEuroCentValue
    {
        get => (double)GetValue(TwentyEuroCentValueProperty);
        set => SetValue(TwentyEuroCentValueProperty, value);
    }

    public double TenEuroCentValue
    {
        get => (double)GetValue(TenEuroCentValueProperty);
        set => SetValue(TenEuroCentValueProperty, value);
    }

    /// <summary>
    /// Setting this runs OnTotalsChanged directly, and the new value enters TotalCashInRegister
    /// rounded to two decimals.
    /// </summary>
    public double SalesTotal
    {
        get => (double)GetValue(SalesTotalProperty);
        set => SetValue(SalesTotalProperty, value);
    }

    public double IdealSalesTotal
    {
        get => (double)GetValue(IdealSalesTotalProperty);
        set => SetValue(IdealSalesTotalProperty, value);
    }

    /// <summary>
    /// A change here recomputes TotalCashInRegister, but CreditSalesTotal itself is not one of the
    /// summed terms.
    /// </summary>
    public double CreditSalesTotal
    {
        get => (double)GetValue(CreditSalesTotalProperty);
        set => SetValue(CreditSalesTotalProperty, value);
    }

    public double TotalCashInRegister
    {
        get => (double)GetValue(TotalCashInRegisterProperty);
        set => SetValue(TotalCashInRegisterProperty, value);
    }

    /// <summary>
    /// Enters the register total rounded to two decimals. Its forwarder makes every change
    /// recompute that total.
    /// </summary>
    public double StartAmountPreviousReport
    {
        get => (double)GetValue(StartAmountPreviousReportProperty);
        set => SetValue(StartAmountPreviousReportProperty, value);
    }

    /// <summary>
    /// Has no change callback, so writing it starts no recalculation.
    /// </summary>
    public double TotalCashCounted
    {
        get => (double)GetValue(TotalCashCountedProperty);
        set => SetValue(TotalCashCountedProperty, value);
    }

    /// <summary>
    /// SetValue does not raise propertyChanged when the new value equals the stored one, so
    /// writing an unchanged total back from a change callback does not trigger it again; a
    /// value that differs even slightly, such as 0.30000000000000004 against 0.3, does.
    /// </summary>
    public double CashDifference
    {
        get => (double)GetValue(CashDifferenceProperty);
        set => SetValue(CashDifferenceProperty, value);
    }

    /// <summary>
    /// Each count callback prices the new value on the same control and hands the result to
    /// CountChanged. For example, setting FivtyEuroBills to 4 stores 200 in FivtyEuroValue.
    /// </summary>
    private static void OnFivtyEuroBillsChanged(BindableObject bindable, object oldValue, object newValue) => ((CashCalculatorControl)bindable).CountChanged(FivtyEuroValueProperty, ((CashCalculatorControl)bindable).CalculateCash(50, (double)newValue));

    private static void OnTwentyEuroBillsChanged(BindableObject bindable, object oldValue, object newValue) => ((CashCalculatorControl)bindable).CountChanged(TwentyEuroValueProperty, ((CashCalculatorControl)bindable).CalculateCash(20, (double)newValue));

    private static void OnTenEuroBillsChanged(BindableObject bindable, object oldValue, object newValue) => ((CashCalculatorControl)bindable).CountChanged(TenEuroValueProperty, ((CashCalculatorControl)bindable).CalculateCash(10, (double)newValue));

    private static void OnFiveEuroBillsChanged(BindableObject bindable, object oldValue, object newValue) => ((CashCalculatorControl)bindable).CountChanged(FiveEuroValueProperty, ((CashCalculatorControl)bindable).CalculateCash(5, (double)newValue));

    /// <summary>
    /// Two-euro coins use CalculateNumber with 2, so 7 coins give 14 after rounding to whole euros.
    /// </summary>
    private static void OnTwoEuroCoinsChanged(BindableObject bindable, object oldValue, object newValue) => ((CashCalculatorControl)bindable).CountChanged(TwoEuroValueProperty, ((CashCalculatorControl)bindable).CalculateNumber(2, (double)newValue));

    private static void OnOneEuroCoinsChanged(BindableObject bindable, object oldValue, object newValue) => ((CashCalculatorControl)bindable).CountChanged(OneEuroValueProperty, ((CashCalculatorControl)bindable).CalculateNumber(1, (double)newValue));

    /// <summary>
    /// With 0.5, 3 coins become 150 cents and then 1.5.
    /// </summary>
    private static void OnFivtyEuroCentCoinsChanged(BindableObject bindable, object oldValue, object newValue) => ((CashCalculatorControl)bindable).CountChanged(FivtyEuroCentValueProperty, ((CashCalculatorControl)bindable).CalculateNumber(0.5, (double)newValue));

    private static void OnTwentyEuroCentCoinsChanged(BindableObject bindable, object oldValue, object newValue) => ((CashCalculatorControl)bindable).CountChanged(TwentyEuroCentValueProperty, ((CashCalculatorControl)bindable).CalculateNumber(0.2, (double)newValue));

    private static void OnTenEuroCentCoinsChanged(BindableObject bindable, object oldValue, object newValue) => ((CashCalculatorControl)bindable).CountChanged(TenEuroCentValueProperty, ((CashCalculatorControl)bindable).CalculateNumber(0.1, (double)newValue));

    /// <summary>
    /// With 0.05, 13 coins become 65 cents and then 0.65.
    /// </summary>
    private static void OnFiveEuroCentCoinsChanged(BindableObject bindable, object oldValue, object newValue) => ((CashCalculatorControl)bindable).CountChanged(FiveEuroCentValueProperty, ((CashCalculatorControl)bindable).CalculateNumber(0.05, (double)newValue));

    /// <summary>
    /// The sales totals, the start amount of the previous report, the corrections and the cash
    /// skimmed off (booked negative) make up the cash that should be in the register, as
    /// SetCashTotals adds them up.
    /// </summary>
    private static void OnTotalsChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // The cast assumes the property was set on this control. On any other BindableObject it
        // throws InvalidCastException.
        var control = (CashCalculatorControl)bindable;
        // Each term is rounded to two decimals before the sum. For example, a SalesTotal of
        // 120.456 becomes 120.46, and with CashCorrectionEOB -5, CashCorrectionSOB 0,
        // StartAmountPreviousReport 150 and _CashSkimmed -100 the total is 165.46. StartAmount and
        // CreditSalesTotal are not terms.
        control.TotalCashInRegister = Math.Round(control.SalesTotal, 2) + Math.Round(control.CashCorrectionEOB, 2) + Math.Round(control.CashCorrectionSOB, 2) + Math.Round(control.StartAmountPreviousReport, 2) + Math.Round(control._CashSkimmed, 2);
        // Runs after the new TotalCashInRegister is stored.
        control.UpdateCashCounted();
    }

    /// <summary>
    /// CreditSalesTotal is not in the sum, so a change to it only refreshes the total from the
    /// other inputs.
    /// </summary>
    private static void OnCreditSalesTotalChanged(BindableObject bindable, object oldValue, object newValue) => OnTotalsChanged(bindable, oldValue, newValue);

    /// <summary>
    /// StartAmount is a different property from StartAmountPreviousReport. Only the latter is added
    /// into the total.
    /// </summary>
    private static void OnStartAmountChanged(BindableObject bindable, object oldValue, object newValue) => OnTotalsChanged(bindable, oldValue, newValue);

    private static void OnStartAmountPreviousReportChanged(BindableObject bindable, object oldValue, object newValue) => OnTotalsChanged(bindable, oldValue, newValue);

    private static void OnCashCorrectionEOBChanged(BindableObject bindable, object oldValue, object newValue) => OnTotalsChanged(bindable, oldValue, newValue);

    private static void OnCashDifferenceChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    /// <summary>
    /// Writes the value of a changed count under _UpdateActive, so the value setters do not count
    /// again, and then totals the counted cash.
    /// </summary>
    private void CountChanged(BindableProperty valueProperty, double value)
    {
        _UpdateActive = true;
        SetValue(valueProperty, value);
        _UpdateActive = false;
        // Runs once for each count change, after the flag has been cleared, so any code it reaches
        // sees _UpdateActive as false.
        UpdateCashCounted();
    }

    /// <summary>
    /// Raises OnSoDCorrectionClicked for the start-of-day correction button.
    /// </summary>
    private void ButtonAdjustStartOfDay_Clicked(object sender, EventArgs e) => OnSoDCorrectionClicked?.Invoke(this, EventArgs.Empty);
}
