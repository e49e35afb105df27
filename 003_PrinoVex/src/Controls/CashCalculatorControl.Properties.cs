/*
 * Exposes the cash-count figures of CashCalculatorControl as typed wrappers over GetValue and
 * SetValue, and derives the counted total and the difference from the register total. Each
 * denomination setter stores its value first, then passes its face value and the new value to
 * CalculateNumber or CalculateCash. The call is skipped while _UpdateActive is set, so code can
 * write these properties without setting off another calculation. UpdateCashCounted reads the
 * per-denomination counts and writes TotalCashCounted and CashDifference.
 */
namespace PrinoVex.Controls;

public partial class CashCalculatorControl
{
    public double FivtyEuroValue
    {
        get => (double)GetValue(FivtyEuroValueProperty);
        set
        {
            // The value is stored before the calculation runs, so a getter read during
            // CalculateNumber already returns the new amount.
            SetValue(FivtyEuroValueProperty, value);
            // The first argument is the face value in euros, for example 50 here and 0.05 for the
            // five-cent amount.
            if (!_UpdateActive)
                CalculateNumber(50, value);
        }
    }

    public double TwentyEuroValue
    {
        get => (double)GetValue(TwentyEuroValueProperty);
        set
        {
            SetValue(TwentyEuroValueProperty, value);
            if (!_UpdateActive)
                CalculateNumber(20, value);
        }
    }

    public double FiveEuroValue
    {
        get => (double)GetValue(FiveEuroValueProperty);
        set
        {
            SetValue(FiveEuroValueProperty, value);
            if (!_UpdateActive)
                CalculateNumber(5, value);
        }
    }

    /// <summary>
    /// Setters of the Bills and Coins count properties call CalculateCash, while setters of the
    /// Value properties call CalculateNumber.
    /// </summary>
    public double TenEuroBills
    {
        get => (double)GetValue(TenEuroBillsProperty);
        set
        {
            SetValue(TenEuroBillsProperty, value);
            if (!_UpdateActive)
                CalculateCash(10, value);
        }
    }

    public double TwoEuroCoins
    {
        get => (double)GetValue(TwoEuroCoinsProperty);
        set
        {
            SetValue(TwoEuroCoinsProperty, value);
            if (!_UpdateActive)
                CalculateCash(2, value);
        }
    }

    public double OneEuroCoins
    {
        get => (double)GetValue(OneEuroCoinsProperty);
        set
        {
            SetValue(OneEuroCoinsProperty, value);
            if (!_UpdateActive)
                CalculateCash(1, value);
        }
    }

    public double FivtyEuroCentValue
    {
        get => (double)GetValue(FivtyEuroCentValueProperty);
        set
        {
            SetValue(FivtyEuroCentValueProperty, value);
            if (!_UpdateActive)
                CalculateNumber(0.5, value);
        }
    }

    public double TenEuroCentCoins
    {
        get => (double)GetValue(TenEuroCentCoinsProperty);
        set
        {
            SetValue(TenEuroCentCoinsProperty, value);
            if (!_UpdateActive)
                CalculateCash(0.1, value);
        }
    }

    public double FiveEuroCentCoins
    {
        get => (double)GetValue(FiveEuroCentCoinsProperty);
        set
        {
            SetValue(FiveEuroCentCoinsProperty, value);
            if (!_UpdateActive)
                CalculateCash(0.05, value);
        }
    }

    public double FiveEuroCentValue
    {
        get => (double)GetValue(FiveEuroCentValueProperty);
        set
        {
            SetValue(FiveEuroCentValueProperty, value);
            if (!_UpdateActive)
                CalculateNumber(0.05, value);
        }
    }

    /// <summary>
    /// These three setters store the value and start no calculation.
    /// </summary>
    public double StartAmount
    {
        get => (double)GetValue(StartAmountProperty);
        set => SetValue(StartAmountProperty, value);
    }

    public double CashCorrectionSOB
    {
        get => (double)GetValue(CashCorrectionSOBProperty);
        set => SetValue(CashCorrectionSOBProperty, value);
    }

    public double CashCorrectionEOB
    {
        get => (double)GetValue(CashCorrectionEOBProperty);
        set => SetValue(CashCorrectionEOBProperty, value);
    }

	private void UpdateCashCounted()
	{
        // Rounds to two decimals, so floating-point sums such as 0.1 + 0.05 come out as whole
        // cents.
        TotalCashCounted = System.Math.Round(50 * FivtyEuroBills + 20 * TwentyEuroBills + 10 * TenEuroBills + 5 * FiveEuroBills + 2 * TwoEuroCoins + 1 * OneEuroCoins + 0.5 * FivtyEuroCentCoins + 0.2 * TwentyEuroCentCoins + 0.1 * TenEuroCentCoins + 0.05 * FiveEuroCentCoins, 2);
		// Equals counted minus register, so a shortfall is negative: with 100.004 in the register
		// and 95.5 counted, the result is -(100.00 - 95.50) = -4.5.
		CashDifference = -(System.Math.Round(TotalCashInRegister, 2) - System.Math.Round(TotalCashCounted, 2));
	}
}
