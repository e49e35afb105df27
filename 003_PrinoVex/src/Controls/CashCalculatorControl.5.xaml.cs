/*
 * A .NET MAUI content view that holds cash-count figures as double bindable properties: a count
 * and a value for each euro note and coin size from fifty euros down to five cents, plus start
 * amounts, cash corrections, sales totals and register, counted and difference totals. Every one
 * of these properties is registered with the same static OnCurrencyChanged callback, so any change
 * to any figure runs one shared handler. Two event handlers share the _FocusedEntry field. A
 * focused Entry is recorded there and HideKeyboard is called for it. A back-button click later
 * refocuses that same Entry and hides its soft input.
 */
using Microsoft.Maui.Controls;
using PrinoVex.Services;
using System.ComponentModel;

namespace PrinoVex.Controls
{
    public partial class CashCalculatorControl : ContentView, INotifyPropertyChanged
    {
        /// <summary>
        /// Each registration here uses the same pattern: a double with default(double), which is 0,
        /// and OnCurrencyChanged as the change callback. A new control therefore reads 0 for every
        /// figure until a binding or setter supplies one. BindableObject skips the callback when
        /// the new value equals the stored one, so setting 0 on a fresh control does not run it.
        /// </summary>
        public static readonly BindableProperty FivtyEuroValueProperty =
    BindableProperty.Create(
        nameof(FivtyEuroValue),
        typeof(double),
        typeof(CashCalculatorControl),
        default(double),
        propertyChanged: OnCurrencyChanged);

        /// <summary>
        /// The CLR wrapper only forwards to GetValue and SetValue, so bindings and code that use
        /// the property get the same callback behaviour. The unboxing cast is valid because the
        /// property is registered with typeof(double).
        /// </summary>
        public double FivtyEuroValue
        {
            get => (double)GetValue(FivtyEuroValueProperty);
            set => SetValue(FivtyEuroValueProperty, value);
        }

        /// <summary>
        /// The nameof here refers to a TwentyEuroBills member of this partial class. Through this
        /// registration, a change to that member feeds the shared OnCurrencyChanged callback like
        /// every other figure.
        /// </summary>
        public static readonly BindableProperty TwentyEuroBillsProperty =
            BindableProperty.Create(
                nameof(TwentyEuroBills),
                typeof(double),
                typeof(CashCalculatorControl),
                default(double),
                propertyChanged: OnCurrencyChanged);

        /// <summary>
        /// Notes and coins each have two properties, a Bills or Coins count and a Value amount.
        /// Both kinds are registered identically, so the code here gives no rule linking a count to
        /// its value.
        /// </summary>
        public static readonly BindableProperty TwentyEuroValueProperty =
    BindableProperty.Create(
        nameof(TwentyEuroValue),
        typeof(double),
        typeof(CashCalculatorControl),
        default(double),
        propertyChanged: OnCurrencyChanged);

        public double TwentyEuroValue
        {
            get => (double)GetValue(TwentyEuroValueProperty);
            set => SetValue(TwentyEuroValueProperty, value);
        }

        /// <summary>
        /// Counts are typed double, not int, like every other figure, so fractional input is not
        /// rejected at the property level.
        /// </summary>
        public static readonly BindableProperty TenEuroBillsProperty =
            BindableProperty.Create(
                nameof(TenEuroBills),
                typeof(double),
                typeof(CashCalculatorControl),
                default(double),
                propertyChanged: OnCurrencyChanged);

        public double TenEuroBills
        {
            get => (double)GetValue(TenEuroBillsProperty);
            set => SetValue(TenEuroBillsProperty, value);
        }

        public static readonly BindableProperty TenEuroValueProperty =
    BindableProperty.Create(
        nameof(TenEuroValue),
        typeof(double),
        typeof(CashCalculatorControl),
        default(double),
        propertyChanged: OnCurrencyChanged);


        public static readonly BindableProperty FiveEuroBillsProperty =
            BindableProperty.Create(
                nameof(FiveEuroBills),
                typeof(double),
                typeof(CashCalculatorControl),
                default(double),
                propertyChanged: OnCurrencyChanged);

        public static readonly BindableProperty FiveEuroValueProperty =
    BindableProperty.Create(
        nameof(FiveEuroValue),
        typeof(double),
        typeof(CashCalculatorControl),
        default(double),
        propertyChanged: OnCurrencyChanged);

        public double FiveEuroValue
        {
            get => (double)GetValue(FiveEuroValueProperty);
            set => SetValue(FiveEuroValueProperty, value);
        }

        /// <summary>
        /// The coin properties follow the same registration as the notes. A change to any of them
        /// reaches the one OnCurrencyChanged callback that also handles notes and totals.
        /// </summary>
        public static readonly BindableProperty TwoEuroCoinsProperty =
            BindableProperty.Create(
                nameof(TwoEuroCoins),
                typeof(double),
                typeof(CashCalculatorControl),
                default(double),
                propertyChanged: OnCurrencyChanged);

        public double TwoEuroCoins
        {
            get => (double)GetValue(TwoEuroCoinsProperty);
            set => SetValue(TwoEuroCoinsProperty, value);
        }

        public static readonly BindableProperty TwoEuroValueProperty =
    BindableProperty.Create(
        nameof(TwoEuroValue),
        typeof(double),
        typeof(CashCalculatorControl),
        default(double),
        propertyChanged: OnCurrencyChanged);

        public static readonly BindableProperty OneEuroCoinsProperty =
            BindableProperty.Create(
                nameof(OneEuroCoins),
                typeof(double),
                typeof(CashCalculatorControl),
                default(double),
                propertyChanged: OnCurrencyChanged);

        public double OneEuroCoins
        {
            get => (double)GetValue(OneEuroCoinsProperty);
            set => SetValue(OneEuroCoinsProperty, value);
        }

        public static readonly BindableProperty OneEuroValueProperty =
    BindableProperty.Create(
        nameof(OneEuroValue),
        typeof(double),
        typeof(CashCalculatorControl),
        default(double),
        propertyChanged: OnCurrencyChanged);

        /// <summary>
        /// The cent-coin properties use the same double type and zero default as the euro ones. All
        /// amounts stay in one unit system as far as these registrations go.
        /// </summary>
        public static readonly BindableProperty FivtyEuroCentCoinsProperty =
            BindableProperty.Create(
                nameof(FivtyEuroCentCoins),
                typeof(double),
                typeof(CashCalculatorControl),
                default(double),
                propertyChanged: OnCurrencyChanged);

        public static readonly BindableProperty FivtyEuroCentValueProperty =
    BindableProperty.Create(
        nameof(FivtyEuroCentValue),
        typeof(double),
        typeof(CashCalculatorControl),
        default(double),
        propertyChanged: OnCurrencyChanged);

        public double FivtyEuroCentValue
        {
            get => (double)GetValue(FivtyEuroCentValueProperty);
            set => SetValue(FivtyEuroCentValueProperty, value);
        }

        public static readonly BindableProperty TwentyEuroCentCoinsProperty =
            BindableProperty.Create(
                nameof(TwentyEuroCentCoins),
                typeof(double),
                typeof(CashCalculatorControl),
                default(double),
                propertyChanged: OnCurrencyChanged);

        public static readonly BindableProperty TwentyEuroCentValueProperty =
    BindableProperty.Create(
        nameof(TwentyEuroCentValue),
        typeof(double),
        typeof(CashCalculatorControl),
        default(double),
        propertyChanged: OnCurrencyChanged);

        public static readonly BindableProperty TenEuroCentCoinsProperty =
            BindableProperty.Create(
                nameof(TenEuroCentCoins),
                typeof(double),
                typeof(CashCalculatorControl),
                default(double),
                propertyChanged: OnCurrencyChanged);

        public double TenEuroCentCoins
        {
            get => (double)GetValue(TenEuroCentCoinsProperty);
            set => SetValue(TenEuroCentCoinsProperty, value);
        }

        public static readonly BindableProperty TenEuroCentValueProperty =
    BindableProperty.Create(
        nameof(TenEuroCentValue),
        typeof(double),
        typeof(CashCalculatorControl),
        default(double),
        propertyChanged: OnCurrencyChanged);


        public static readonly BindableProperty FiveEuroCentCoinsProperty =
            BindableProperty.Create(
                nameof(FiveEuroCentCoins),
                typeof(double),
                typeof(CashCalculatorControl),
                default(double),
                propertyChanged: OnCurrencyChanged);

        public double FiveEuroCentCoins
        {
            get => (double)GetValue(FiveEuroCentCoinsProperty);
            set => SetValue(FiveEuroCentCoinsProperty, value);
        }

        public static readonly BindableProperty FiveEuroCentValueProperty =
    BindableProperty.Create(
        nameof(FiveEuroCentValue),
        typeof(double),
        typeof(CashCalculatorControl),
        default(double),
        propertyChanged: OnCurrencyChanged);

        public double FiveEuroCentValue
        {
            get => (double)GetValue(FiveEuroCentValueProperty);
            set => SetValue(FiveEuroCentValueProperty, value);
        }

        /// <summary>
        /// Report-level figures start here and share the OnCurrencyChanged callback with the
        /// denomination properties. A change to any of them also runs that shared handler.
        /// </summary>
        public static readonly BindableProperty StartAmountPreviousReportProperty =
            BindableProperty.Create(
                nameof(StartAmountPreviousReport),
                typeof(double),
                typeof(CashCalculatorControl),
                default(double),
                propertyChanged: OnCurrencyChanged);

        /// <summary>
        /// The SOB and EOB correction figures are separate properties with separate wrappers. Each
        /// is changed on its own, and each change raises the shared callback.
        /// </summary>
        public static readonly BindableProperty CashCorrectionSOBProperty =
            BindableProperty.Create(
                nameof(CashCorrectionSOB),
                typeof(double),
                typeof(CashCalculatorControl),
                default(double),
                propertyChanged: OnCurrencyChanged);

        public double CashCorrectionSOB
        {
            get => (double)GetValue(CashCorrectionSOBProperty);
            set => SetValue(CashCorrectionSOBProperty, value);
        }

        public static readonly BindableProperty StartAmountProperty =
            BindableProperty.Create(
                nameof(StartAmount),
                typeof(double),
                typeof(CashCalculatorControl),
                default(double),
                propertyChanged: OnCurrencyChanged);

        public double StartAmount
        {
            get => (double)GetValue(StartAmountProperty);
            set => SetValue(StartAmountProperty, value);
        }

        /// <summary>
        /// The sales totals are registered as writable bindable properties, not computed getters.
        /// Whatever value the binding source supplies is stored, and OnCurrencyChanged runs on each
        /// change.
        /// </summary>
        public static readonly BindableProperty SalesTotalProperty =
            BindableProperty.Create(
                nameof(SalesTotal),
                typeof(double),
                typeof(CashCalculatorControl),
                default(double),
                propertyChanged: OnCurrencyChanged);

        public static readonly BindableProperty CreditSalesTotalProperty =
            BindableProperty.Create(
                nameof(CreditSalesTotal),
                typeof(double),
                typeof(CashCalculatorControl),
                default(double),
                propertyChanged: OnCurrencyChanged);

        public static readonly BindableProperty CashCorrectionEOBProperty =
            BindableProperty.Create(
                nameof(CashCorrectionEOB),
                typeof(double),
                typeof(CashCalculatorControl),
                default(double),
                propertyChanged: OnCurrencyChanged);

        public double CashCorrectionEOB
        {
            get => (double)GetValue(CashCorrectionEOBProperty);
            set => SetValue(CashCorrectionEOBProperty, value);
        }

        /// <summary>
        /// The register, counted and difference totals are also plain settable doubles. Nothing in
        /// these registrations derives them from the other figures; any such link would have to
        /// come from the shared callback or the bound source.
        /// </summary>
        public static readonly BindableProperty TotalCashInRegisterProperty =
            BindableProperty.Create(
                nameof(TotalCashInRegister),
                typeof(double),
                typeof(CashCalculatorControl),
                default(double),
                propertyChanged: OnCurrencyChanged);

        public static readonly BindableProperty TotalCashCountedProperty =
            BindableProperty.Create(
                nameof(TotalCashCounted),
                typeof(double),
                typeof(CashCalculatorControl),
                default(double),
                propertyChanged: OnCurrencyChanged);

        public static readonly BindableProperty CashDifferenceProperty =
            BindableProperty.Create(
                nameof(CashDifference),
                typeof(double),
                typeof(CashCalculatorControl),
                default(double),
                propertyChanged: OnCurrencyChanged);

        /// <summary>
        /// This focus handler stores the focused Entry in _FocusedEntry, shared state that
        /// OnBackButtonClicked reads later. As async void, any exception from the awaited call
        /// escapes to the dispatcher rather than to a caller.
        /// </summary>
        async void OnEntryFocused(object sender, FocusEventArgs e)
        {
            // The direct cast throws InvalidCastException if the event comes from a view that is
            // not an Entry. A null sender casts to null instead of throwing.
            _FocusedEntry = (Entry)sender;
            // The check only excludes a null sender; after a successful cast from a non-null
            // sender it is always true.
            if (_FocusedEntry != null)
            {
                // The original sender object is passed on, not the cast Entry, so HideKeyboard
                // receives exactly what raised the event.
                await HideKeyboard(sender);
            }
        }

        /// <summary>
        /// This handler works only on the last Entry recorded by OnEntryFocused. The field is not
        /// cleared here, so repeated clicks keep acting on that same Entry.
        /// </summary>
        async void OnBackButtonClicked(object? sender, EventArgs e)
        {
            // If no Entry has been focused since the control was created, the click does nothing.
            var hasValue = _FocusedEntry != null;

            if (hasValue)
            {
                // The saved Entry is given focus again before its keyboard is hidden, so the hide
                // call targets an entry that has just requested focus.
                _FocusedEntry!.Focus();
                // This 200 ms pause lets the focus request settle before the soft input is hidden.
                // Without it, the hide could run before the Entry is focused again.
                await Task.Delay(200);
                // CancellationToken.None means this hide request is never cancelled, so the
                // handler waits for it to finish.
                await _FocusedEntry.HideSoftInputAsync(CancellationToken.None);
            }
        }
    }
}
