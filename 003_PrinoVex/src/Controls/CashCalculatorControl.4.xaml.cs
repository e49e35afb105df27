/*
 * Registers the bindable properties of a cash-counting control and supplies small static steps
 * that work on them. Each step takes state, running and spare by reference and does one piece of
 * work on a CashCalculatorControl. It then either writes the next step number into state or clears
 * running. The properties are doubles that default to 0.0 and are bound two-way: a count and a
 * value for each denomination, plus register totals. Counting steps multiply a denomination by a
 * count and hold _UpdateActive up until the product is written back; setter and branch steps
 * choose the next state from that flag or from exact denomination literals. One step adds a
 * SoDCorrectionClickedHandler to the udz field with a compare-and-swap and reports through state
 * whether the swap took effect.
 */
namespace PrinoVex.Controls;
public partial class CashCalculatorControl : global::Microsoft.Maui.Controls.ContentView
{
    /// <summary>
    /// Assigns every static BindableProperty field of the control, and it has to run before any
    /// getter or setter step below, because GetValue and SetValue use these fields as keys. Each
    /// property is registered under the name of its CLR property, owned by CashCalculatorControl,
    /// typed double with default 0.0, TwoWay, and wired to its own PropertyChanged callback.
    /// </summary>
    private static void CompletionDestination(ref int state, ref int running, ref int spare)
    {
        // Each denomination from FivtyEuroBills down to FiveEuroCentCoins gets a count property
        // (Bills or Coins) and a matching Value property; the counting step further down computes
        // such a value as denomination times count.
        FivtyEuroBillsProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(FivtyEuroBills), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: FivtyEuroBillsPropertyChanged);
        FivtyEuroValueProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(FivtyEuroValue), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: FivtyEuroValuePropertyChanged);
        TwentyEuroBillsProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(TwentyEuroBills), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: TwentyEuroBillsPropertyChanged);
        TwentyEuroValueProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(TwentyEuroValue), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: TwentyEuroValuePropertyChanged);
        TenEuroBillsProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(TenEuroBills), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: TenEuroBillsPropertyChanged);
        TenEuroValueProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(TenEuroValue), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: TenEuroValuePropertyChanged);
        FiveEuroBillsProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(FiveEuroBills), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: FiveEuroBillsPropertyChanged);
        FiveEuroValueProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(FiveEuroValue), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: FiveEuroValuePropertyChanged);
        TwoEuroCoinsProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(TwoEuroCoins), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: TwoEuroCoinsPropertyChanged);
        TwoEuroValueProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(TwoEuroValue), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: TwoEuroValuePropertyChanged);
        OneEuroCoinsProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(OneEuroCoins), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: OneEuroCoinsPropertyChanged);
        OneEuroValueProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(OneEuroValue), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: OneEuroValuePropertyChanged);
        FivtyEuroCentCoinsProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(FivtyEuroCentCoins), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: FivtyEuroCentCoinsPropertyChanged);
        FivtyEuroCentValueProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(FivtyEuroCentValue), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: FivtyEuroCentValuePropertyChanged);
        TwentyEuroCentCoinsProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(TwentyEuroCentCoins), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: TwentyEuroCentCoinsPropertyChanged);
        TwentyEuroCentValueProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(TwentyEuroCentValue), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: TwentyEuroCentValuePropertyChanged);
        TenEuroCentCoinsProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(TenEuroCentCoins), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: TenEuroCentCoinsPropertyChanged);
        TenEuroCentValueProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(TenEuroCentValue), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: TenEuroCentValuePropertyChanged);
        FiveEuroCentCoinsProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(FiveEuroCentCoins), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: FiveEuroCentCoinsPropertyChanged);
        FiveEuroCentValueProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(FiveEuroCentValue), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: FiveEuroCentValuePropertyChanged);

        // These registrations cover register totals rather than single denominations. They share
        // the same double type, 0.0 default and TwoWay mode, so values the control sets also flow
        // back to a bound source.
        SalesTotalProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(SalesTotal), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: SalesTotalPropertyChanged);
        IdealSalesTotalProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(IdealSalesTotal), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: IdealSalesTotalPropertyChanged);
        CreditSalesTotalProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(CreditSalesTotal), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: CreditSalesTotalPropertyChanged);
        StartAmountProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(StartAmount), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: StartAmountPropertyChanged);
        TotalCashInRegisterProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(TotalCashInRegister), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: TotalCashInRegisterPropertyChanged);
        StartAmountPreviousReportProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(StartAmountPreviousReport), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: StartAmountPreviousReportPropertyChanged);
        TotalCashCountedProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(TotalCashCounted), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: TotalCashCountedPropertyChanged);
        CashDifferenceProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(CashDifference), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: CashDifferencePropertyChanged);
        CashCorrectionSOBProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(CashCorrectionSOB), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: CashCorrectionSOBPropertyChanged);
        CashCorrectionEOBProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(CashCorrectionEOB), typeof(double), typeof(CashCalculatorControl), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: CashCorrectionEOBPropertyChanged);

        // Clearing running ends this step once all registrations are done; no follow-up state is
        // set.
        running = 0;
    }
    /// <summary>
    /// Receives the changed bindable object but only clears running, so reaching this step ends the
    /// pass without touching the control.
    /// </summary>
    private static void TimeSpanRawInfoBinaryCrossAppDomainString(ref int state, ref int running, ref int spare, global::Microsoft.Maui.Controls.BindableObject bindable)
    {
        running = 0;
    }
    private static void Callivt(ref int state, ref int running, ref int spare, global::Microsoft.Maui.Controls.BindableObject bindable)
    {
        running = 0;

    }
    private static void getAceFlagsRfcName(ref int state, ref int running, ref int spare, global::Microsoft.Maui.Controls.BindableObject bindable)
    {
        running = 0;
    }

    private static void GlobalizationAssemblyParameterBuilder(ref int state, ref int running, ref int spare, global::Microsoft.Maui.Controls.BindableObject bindable)
    {
        running = 0;
    }

    /// <summary>
    /// Moves to state 189, the state the count-writing steps below also go to, but without
    /// assigning count to any property.
    /// </summary>
    private static void IsEqualOrSupersetOfLockType(ref int state, ref int running, ref int spare, ref int count, double denomination, double amount, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        state = 189;
    }

    /// <summary>
    /// Writes the computed product into FivtyEuroValue, then lowers _UpdateActive before calling
    /// UpdateCashCounted. This keeps the flag, raised while the product was computed, from still
    /// being up when the recount runs.
    /// </summary>
    private static void getInterfaceTypeReturnType(ref int state, ref int running, ref int spare, ref double value, double denomination, double count, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        control.FivtyEuroValue = value;
        control._UpdateActive = false;
        control.UpdateCashCounted();
        running = 0;
    }

    /// <summary>
    /// Adds a handler to the control's udz field without a lock. It reads the current delegate,
    /// combines the new one onto it, and swaps the result in only if udz still holds what was read.
    /// </summary>
    private static void IVectorViewToIReadOnlyListAdapterSetField(ref int state, ref int running, ref int spare, ref global::PrinoVex.Controls.CashCalculatorControl.SoDCorrectionClickedHandler handler, ref global::PrinoVex.Controls.CashCalculatorControl.SoDCorrectionClickedHandler previous, ref global::PrinoVex.Controls.CashCalculatorControl.SoDCorrectionClickedHandler combined, global::PrinoVex.Controls.CashCalculatorControl control, global::PrinoVex.Controls.CashCalculatorControl.SoDCorrectionClickedHandler added)
    {
        // The snapshot is also written out through previous, so the caller keeps the exact
        // reference the swap compared against.
        var current = handler;
        previous = current;
        var merged = (global::PrinoVex.Controls.CashCalculatorControl.SoDCorrectionClickedHandler)global::System.Delegate.Combine(previous, added);
        combined = merged;
        // CompareExchange returns what udz held just before the call; that equals previous only
        // when the swap actually replaced it.
        var exchanged = global::System.Threading.Interlocked.CompareExchange(ref control.udz, combined, previous);
        handler = exchanged;
        // Equal references give (1 - 1) * -1 + 2 = 2. Different references, meaning udz changed
        // after it was read, give (0 - 1) * -1 + 2 = 3. Handler now holds the current udz, so a
        // further attempt starts from it.
        var next = (((object)handler == (object)previous ? 1 : 0) + -1) * -1 * 1 + 2;
        state = next;
    }
    /// <summary>
    /// Stores the integer count into FivtyEuroCentCoins, widened to double, and moves to state 189.
    /// </summary>
    private static void ClassNameLiveActivities(ref int state, ref int running, ref int spare, ref int count, double denomination, double amount, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        control.FivtyEuroCentCoins = count;
        state = 189;
    }

    private static void StringToHGlobalAutoIsLastFrameFromForeignExceptionStackTrace(ref int state, ref int running, ref int spare, global::Microsoft.Maui.Controls.BindableObject bindable)
    {
        running = 0;
    }

    /// <summary>
    /// Computes the amount for one denomination and returns it through value; for example,
    /// denomination 50.0 with count 3 gives 150.0.
    /// </summary>
    private static void WdiContextDescriptionMetadataErrorReportUrl(ref int state, ref int running, ref int spare, ref double value, double denomination, double count, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        var product = denomination * count;
        value = product;
        // _UpdateActive stays true from here until the write-back step clears it after storing the
        // value.
        control._UpdateActive = true;
        // This uses exact double equality: 0.05 gives 1 * 10 + 142 = 152, and any other
        // denomination gives 142. It matches the literal 0.05 that this file passes to
        // CalculateNumber and CalculateCash.
        var next = (denomination == 0.05 ? 1 : 0) * 10 + 142;
        state = next;

    }

    /// <summary>
    /// Forwards value to CalculateNumber with denomination 0.05 and ends the step.
    /// </summary>
    private static void getHostExecutionContextManagerOptimized(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control, double value)
    {
        control.CalculateNumber(0.05, value);
        running = 0;
    }
    /// <summary>
    /// Stores value into TwoEuroValue through SetValue, which runs that property's PropertyChanged
    /// callback when the value differs, and then branches on _UpdateActive.
    /// </summary>
    private static void getRankReflectionTypeInfo(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control, double value)
    {
        control.SetValue(TwoEuroValueProperty, value);
        // True maps to 0 and false to 1, so the next state is 54 while an update is active and 55
        // otherwise.
        var inactive = control._UpdateActive switch { true => 0, _ => 1 };
        var next = inactive * 1 + 54;
        state = next;
    }

    private static void ShadowCopyFilesValueRSACryptoServiceProvider(ref int state, ref int running, ref int spare, ref int count, double denomination, double amount, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        // A denomination of exactly 50.0 gives 1 * 10 + 178 = 188; any other gives 178.
        var next = (denomination == 50.0 ? 1 : 0) * 10 + 178;
        state = next;
    }

    private static void CustomMarshalerRemoting(ref int state, ref int running, ref int spare, ref int count, double denomination, double amount, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        // A zero amount gives (1 - 1) * -1 + 166 = 166; any other amount, negative or NaN
        // included, gives 167.
        var next = ((0.0 == amount ? 1 : 0) + -1) * -1 * 1 + 166;
        state = next;
    }

    /// <summary>
    /// Reads TenEuroValue. The cast unboxes the stored object, which holds a double because the
    /// property is registered with typeof(double) and a 0.0 default.
    /// </summary>
    private static double IsolatedStorageSecurityOptionsInternalStore(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        var value = (double)control.GetValue(TenEuroValueProperty);
        running = 0;
        return value;
    }

    private static double CommonApplicationDataDispatchException(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        var value = (double)control.GetValue(TwoEuroValueProperty);
        running = 0;
        return value;
    }

    /// <summary>
    /// Follows the same pattern as the other count writers: the integer count goes into
    /// TenEuroBills and state becomes 189.
    /// </summary>
    private static void IntersectsetBufferWidth(ref int state, ref int running, ref int spare, ref int count, double denomination, double amount, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        control.TenEuroBills = count;
        state = 189;
    }

    private static void RectgetConcurrentScheduler(ref int state, ref int running, ref int spare, ref double value, double denomination, double count, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        // A denomination of exactly 2.0 gives state 157; others give 147.
        var next = (denomination == 2.0 ? 1 : 0) * 10 + 147;
        state = next;
    }

    private static void CustAttrGetEventToken(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control, double value)
    {
        running = 0;
    }

    private static double FindNameJapaneseLunisolarCalendar(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        var value = (double)control.GetValue(TwentyEuroCentValueProperty);
        running = 0;
        return value;
    }

    /// <summary>
    /// Stores TenEuroValue, then moves to state 34 when _UpdateActive is true and 35 when it is
    /// false.
    /// </summary>
    private static void BindingFlagsgetConstructor(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control, double value)
    {
        control.SetValue(TenEuroValueProperty, value);
        var inactive = control._UpdateActive switch { true => 0, _ => 1 };
        var next = inactive * 1 + 34;
        state = next;
    }

    /// <summary>
    /// Writes the count into FiveEuroBills and joins the shared state 189.
    /// </summary>
    private static void ApplicationUrlSetInterfaceConstraints(ref int state, ref int running, ref int spare, ref int count, double denomination, double amount, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        control.FiveEuroBills = count;
        state = 189;
    }

    /// <summary>
    /// Stores value into FivtyEuroCentCoins and goes to state 69 or 70 by the same _UpdateActive
    /// rule as the other setter steps.
    /// </summary>
    private static void SpecialNameAttributeMacCodePage(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control, double value)
    {
        control.SetValue(FivtyEuroCentCoinsProperty, value);
        var inactive = control._UpdateActive switch { true => 0, _ => 1 };
        var next = inactive * 1 + 69;
        state = next;
    }

    /// <summary>
    /// Writes CashCorrectionEOB and finishes without a follow-up state; its PropertyChanged
    /// callback runs inside SetValue when the value changes.
    /// </summary>
    private static void IsPointerSetAuditRule(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control, double value)
    {
        control.SetValue(CashCorrectionEOBProperty, value);
        running = 0;
    }

    /// <summary>
    /// Resets count to zero through the ref parameter and hands off to state 168.
    /// </summary>
    private static void getFullTrustAssembliesgetIsCanceled(ref int state, ref int running, ref int spare, ref int count, double denomination, double amount, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        var zero = 0;
        count = zero;
        state = 168;
    }

    private static void CurrentManagedThreadIdRootCodeGroup(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control, double value)
    {
        running = 0;
    }

    /// <summary>
    /// Forwards value to CalculateCash with denomination 0.05; the step further down does the same
    /// with 50.0.
    /// </summary>
    private static void AwaitTaskContinuationWriteAsyncInternald(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control, double value)
    {
        control.CalculateCash(0.05, value);
        running = 0;
    }

    private static void CHARINFOEnable(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control, double value)
    {
        running = 0;
    }

    /// <summary>
    /// Writes the count into OneEuroCoins and moves to state 189.
    /// </summary>
    private static void getIsAutoLayoutReadWriteParameters(ref int state, ref int running, ref int spare, ref int count, double denomination, double amount, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        control.OneEuroCoins = count;
        state = 189;
    }

    private static void setPercentDecimalSeparatorICustomFactory(ref int state, ref int running, ref int spare, ref int count, double denomination, double amount, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        // Exactly 0.2 gives 1 * 10 + 171 = 181; any other denomination gives 171.
        var next = (denomination == 0.2 ? 1 : 0) * 10 + 171;
        state = next;
    }

    /// <summary>
    /// Stores the counted total; this is a plain SetValue with no branch on _UpdateActive.
    /// </summary>
    private static void getArgCountCCMAX(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control, double value)
    {
        control.SetValue(TotalCashCountedProperty, value);
        running = 0;
    }

    /// <summary>
    /// Reads SalesTotal through GetValue; this and the other read steps clear running and return
    /// the value directly.
    /// </summary>
    private static double ReleaseTypeAttrSoapLanguage(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        var value = (double)control.GetValue(SalesTotalProperty);
        running = 0;
        return value;
    }

    private static double RecyclesetPartialTrustVisibleAssemblies(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        var value = (double)control.GetValue(FivtyEuroValueProperty);
        running = 0;
        return value;
    }

    /// <summary>
    /// Reads CreditSalesTotal the same way as the other totals.
    /// </summary>
    private static double RTSpecialNameopOnesComplement(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        var value = (double)control.GetValue(CreditSalesTotalProperty);
        running = 0;
        return value;
    }

    /// <summary>
    /// Forwards value to CalculateCash with denomination 50.0 and ends the step.
    /// </summary>
    private static void HistoryGetFieldTypeAndNameFromXmlAttribute(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control, double value)
    {
        control.CalculateCash(50.0, value);
        running = 0;
    }

    /// <summary>
    /// Another step that only clears running, whatever bindable object it receives.
    /// </summary>
    private static void SetAppPathgetXCertificate(ref int state, ref int running, ref int spare, global::Microsoft.Maui.Controls.BindableObject bindable)
    {

        running = 0;
    }

    private static void RevertAllIFormatter(ref int state, ref int running, ref int spare, global::Microsoft.Maui.Controls.BindableObject bindable)
    {

        running = 0;
    }

    /// <summary>
    /// Reads FiveEuroBills, the count property for that denomination, rather than its Value
    /// property.
    /// </summary>
    private static double IDLFLAGFINGetAsyncResult(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control)
    {
        var value = (double)control.GetValue(FiveEuroBillsProperty);
        running = 0;
        return value;
    }
    private static void DestinationgetChannelPriority(ref int state, ref int running, ref int spare, ref global::PrinoVex.Controls.CashCalculatorControl.SoDCorrectionClickedHandler handler, ref global::PrinoVex.Controls.CashCalculatorControl.SoDCorrectionClickedHandler previous, ref global::PrinoVex.Controls.CashCalculatorControl.SoDCorrectionClickedHandler combined, global::PrinoVex.Controls.CashCalculatorControl control, global::PrinoVex.Controls.CashCalculatorControl.SoDCorrectionClickedHandler removed)
    {
        running = 0;
    }

    private static void getStructuralComparerIetfLanguageTag(ref int state, ref int running, ref int spare, global::PrinoVex.Controls.CashCalculatorControl control, double value)
    {
        running = 0;
    }
}
