/*
 * A MAUI Grid control that shows one score card's result for a target, exposing bindable
 * properties for the card's row guid, target number, sale mode, basket, text, colour, layout
 * positions, visibility flags and score model. Most property-changed callbacks write a timestamped
 * line to the debug output, and a TargetNumber change also recomputes the card text through
 * SetCardText. The static helpers sharing the (state, running, reserved) reference parameters each
 * do one step, such as reading or writing a property, applying a colour layout, choosing card text
 * by target number, or adding or removing a subscriber, and they report the outcome through those
 * parameters. Two delegate fields hold the card-handout and print-again subscribers, which are
 * called with the control, its TargetNumber and its SytarexCardRowGuid.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Database.Models;
using PrinoVex.SYTAREX.Models;
using PrinoVex.Models;

namespace PrinoVex.SYTAREX.Controls;



public partial class SytarexScoreCardResultControl : Grid
{
    #region Delegate

    /// <summary>
    /// Multicast backing field for card-handout subscribers; AddCardHandoutHandler,
    /// RetryAddCardHandoutHandler and RemoveCardHandoutHandler change it by compare-exchange, so
    /// concurrent subscribers cannot overwrite each other's additions.
    /// </summary>
    private OnCardHandoutHandler? _onCardHandout;
    /// <summary>
    /// Subscribers receive the control, its TargetNumber and its SytarexCardRowGuid, the same three
    /// values RaisePrintAgain passes to print-again subscribers.
    /// </summary>
    public delegate void OnCardHandoutHandler(SytarexScoreCardResultControl sender, uint targetNumber, Guid sytarexCardRowGuid);
    /// <summary>
    /// Backing field for print-again subscribers, updated by AddPrintAgainHandler's
    /// compare-exchange and read once per raise in RaisePrintAgain.
    /// </summary>
    private OnPrintAgainHandler? _onPrintAgain;
    public delegate void OnPrintAgainHandler(SytarexScoreCardResultControl sender, uint targetNumber, Guid sytarexCardRowGuid);
    #endregion Delegate

    #region Constructors

    /// <summary>
    /// None of these properties set a default value. Until set, the guid is Guid.Empty, the target
    /// number is 0, booleans are false, and CardText and SytarexScore are null.
    /// </summary>
    public static readonly BindableProperty SytarexCardRowGuidProperty =
       BindableProperty.Create(nameof(SytarexCardRowGuid), typeof(Guid), typeof(SytarexScoreCardResultControl), propertyChanged: LastSytarexResultsChanged);

    /// <summary>
    /// Changing this runs SetCardText through TargetNumberPropertyChanged, so the card label
    /// follows the target; 0 is the unset value, which CheckTargetNumber routes differently from
    /// any real target.
    /// </summary>
    public static readonly BindableProperty TargetNumberProperty =
       BindableProperty.Create(nameof(TargetNumber), typeof(uint), typeof(SytarexScoreCardResultControl), propertyChanged: TargetNumberPropertyChanged);

    /// <summary>
    /// The callbacks for SaleMode and GunCageShoppingBasket only log the change; neither callback
    /// updates other properties.
    /// </summary>
    public static readonly BindableProperty SaleModeProperty =
       BindableProperty.Create(nameof(SaleMode), typeof(bool), typeof(SytarexScoreCardResultControl), propertyChanged: SaleModePropertyChanged);

    public static readonly BindableProperty GunCageShoppingBasketProperty =
       BindableProperty.Create(nameof(GunCageShoppingBasket), typeof(PrinoVex.Models.GunCageShoppingBasketModel), typeof(SytarexScoreCardResultControl), propertyChanged: GunCageShoppingBasketPropertyChanged);

    /// <summary>
    /// The callbacks for CardText, CardColor and the three visibility flags log the change and then
    /// write newValue back onto the same property.
    /// </summary>
    public static readonly BindableProperty CardTextProperty =
       BindableProperty.Create(nameof(CardText), typeof(string), typeof(SytarexScoreCardResultControl), propertyChanged: CardTextPropertyChanged);

    public static readonly BindableProperty CardColorProperty =
       BindableProperty.Create(nameof(CardColor), typeof(Color), typeof(SytarexScoreCardResultControl), propertyChanged: CardColorPropertyChanged);

    /// <summary>
    /// Both colour layouts set CardPosition1 to End and CardPosition2 to Start; ResetCard sets both
    /// back to the default LayoutOptions value.
    /// </summary>
    public static readonly BindableProperty CardPosition1Property =
       BindableProperty.Create(nameof(CardPosition1), typeof(LayoutOptions), typeof(SytarexScoreCardResultControl), propertyChanged: CardPosition1PropertyChanged);

    public static readonly BindableProperty CardPosition2Property =
       BindableProperty.Create(nameof(CardPosition2), typeof(LayoutOptions), typeof(SytarexScoreCardResultControl), propertyChanged: CardPosition2PropertyChanged);

    /// <summary>
    /// Grid column index for the card. The white layout sets it to 1 and ColumnPosition2 to 0, and
    /// ResetCard sets it back to 0.
    /// </summary>
    public static readonly BindableProperty ColumnPosition1Property =
       BindableProperty.Create(nameof(ColumnPosition1), typeof(int), typeof(SytarexScoreCardResultControl), propertyChanged: ColumnPosition1PropertyChanged);

    /// <summary>
    /// ResetCard does not change this column, so after a reset it keeps whatever value the last
    /// layout gave it.
    /// </summary>
    public static readonly BindableProperty ColumnPosition2Property =
       BindableProperty.Create(nameof(ColumnPosition2), typeof(int), typeof(SytarexScoreCardResultControl), propertyChanged: ColumnPosition2PropertyChanged);

    public static readonly BindableProperty ButtonHandOutIsVisibleProperty =
       BindableProperty.Create(nameof(ButtonHandOutIsVisible), typeof(bool), typeof(SytarexScoreCardResultControl), propertyChanged: ButtonHandOutIsVisiblePropertyChanged);

    public static readonly BindableProperty LabelScoreIsVisibleProperty =
       BindableProperty.Create(nameof(LabelScoreIsVisible), typeof(bool), typeof(SytarexScoreCardResultControl), propertyChanged: LabelScoreIsVisiblePropertyChanged);

    public static readonly BindableProperty ButtonPrintAgainIsVisibleProperty =
       BindableProperty.Create(nameof(ButtonPrintAgainIsVisible), typeof(bool), typeof(SytarexScoreCardResultControl), propertyChanged: ButtonPrintAgainIsVisiblePropertyChanged);


    /// <summary>
    /// ResetCard sets this to a new empty SytarexScoreCardResultModel rather than null, so bindings
    /// to the score still find an object after a reset.
    /// </summary>
    public static readonly BindableProperty SytarexScoreProperty =
       BindableProperty.Create(nameof(SytarexScore), typeof(SytarexScoreCardResultModel), typeof(SytarexScoreCardResultControl), propertyChanged: SytarexScorePropertyChanged);



    #endregion Constructors

    private readonly SemaphoreSlim _SempaphoreSlim_Load;

    /// <summary>
    /// A helper that finishes its step sets running to 0; a helper that branches writes a state
    /// code instead, for example 72 once the card text is chosen. No helper here reads or writes
    /// reserved.
    /// </summary>
    private static Color GetCardColor(ref int state, ref int running, ref int reserved, SytarexScoreCardResultControl control)
    {
        Color cardColor = (Color)control.GetValue(CardColorProperty);
        running = 0;
        return cardColor;
    }

    private static void SetCardColor(ref int state, ref int running, ref int reserved, SytarexScoreCardResultControl control, Color cardColor)
    {
        control.SetValue(CardColorProperty, cardColor);
        running = 0;
    }

    /// <summary>
    /// The white layout sets the colour, both card positions and both columns, so the card goes to
    /// column 1 and the other element to column 0.
    /// </summary>
    private static void ApplyWhiteCardLayout(ref int state, ref int running, ref int reserved, ref uint targetNumber, SytarexScoreCardResultControl control)
    {
        control.CardColor = Colors.White;
        control.CardPosition1 = LayoutOptions.End;
        control.CardPosition2 = LayoutOptions.Start;
        control.ColumnPosition1 = 1;
        control.ColumnPosition2 = 0;
        running = 0;
    }

    /// <summary>
    /// The remove works on a snapshot of the field, and Delegate.Remove returns that snapshot
    /// unchanged when value is not in its list. The compare-exchange stores the result only if the
    /// field still equals the snapshot. State 5 means the write succeeded; state 4 means another
    /// thread changed the field first, and current then holds that newer delegate.
    /// </summary>
    private static void RemoveCardHandoutHandler(ref int state, ref int running, ref int reserved, ref OnCardHandoutHandler? current, ref OnCardHandoutHandler? expected, ref OnCardHandoutHandler? updated, SytarexScoreCardResultControl control, OnCardHandoutHandler? value)
    {
        current = control._onCardHandout;
        expected = current;
        updated = (OnCardHandoutHandler?)Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange(ref control._onCardHandout, updated, expected);
        state = (object?)current == (object?)expected ? 5 : 4;
    }

    /// <summary>
    /// Runs after a successful compare-exchange. It only clears running and leaves the three
    /// delegate references as the swap left them.
    /// </summary>
    private static void FinishCardHandoutHandlerUpdate(ref int state, ref int running, ref int reserved, ref OnCardHandoutHandler? current, ref OnCardHandoutHandler? expected, ref OnCardHandoutHandler? updated, SytarexScoreCardResultControl control, OnCardHandoutHandler? value)
    {
        running = 0;
    }

    private static void SetLabelScoreIsVisible(ref int state, ref int running, ref int reserved, SytarexScoreCardResultControl control, bool labelScoreIsVisible)
    {
        control.SetValue(LabelScoreIsVisibleProperty, labelScoreIsVisible);
        running = 0;
    }

    /// <summary>
    /// The retry does not read the field again: it uses the current value returned by the failed
    /// compare-exchange as the new expected value. For example, if this thread took snapshot X
    /// while another stored Y, the exchange returns Y, state becomes 1, and this step combines Y
    /// with value and tries again. It repeats until state becomes 2.
    /// </summary>
    private static void RetryAddCardHandoutHandler(ref int state, ref int running, ref int reserved, ref OnCardHandoutHandler? current, ref OnCardHandoutHandler? expected, ref OnCardHandoutHandler? updated, SytarexScoreCardResultControl control, OnCardHandoutHandler? value)
    {
        expected = current;
        updated = (OnCardHandoutHandler?)Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange(ref control._onCardHandout, updated, expected);
        state = (object?)current == (object?)expected ? 2 : 1;
    }

    /// <summary>
    /// Each fixed-text step writes a two-line label (amount, then card ordinal) separated by CRLF
    /// and sets state 72, the shared exit after text is chosen.
    /// </summary>
    private static void SetSeventhCardText(ref int state, ref int running, ref int reserved, ref uint targetNumber, SytarexScoreCardResultControl control)
    {
        control.CardText = $"{"€ 0,50"}\r\n{"7de kaart"}";
        state = 72;
    }

    private static void SetSytarexScore(ref int state, ref int running, ref int reserved, SytarexScoreCardResultControl control, SytarexScoreCardResultModel value)
    {
        control.SetValue(SytarexScoreProperty, value);
        running = 0;
    }

    /// <summary>
    /// The first add attempt reads the field fresh. On success (state 2) the new subscriber is
    /// stored; on a lost race (state 1) RetryAddCardHandoutHandler continues from the returned
    /// value.
    /// </summary>
    private static void AddCardHandoutHandler(ref int state, ref int running, ref int reserved, ref OnCardHandoutHandler? current, ref OnCardHandoutHandler? expected, ref OnCardHandoutHandler? updated, SytarexScoreCardResultControl control, OnCardHandoutHandler? value)
    {
        current = control._onCardHandout;
        expected = current;
        updated = (OnCardHandoutHandler?)Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange(ref control._onCardHandout, updated, expected);
        state = (object?)current == (object?)expected ? 2 : 1;
    }

    private static void SetSaleMode(ref int state, ref int running, ref int reserved, SytarexScoreCardResultControl control, bool saleMode)
    {
        control.SetValue(SaleModeProperty, saleMode);
        running = 0;
    }

    /// <summary>
    /// Unlike the white layout, the red layout leaves ColumnPosition1 and ColumnPosition2
    /// unchanged, so the columns stay as the previous layout or reset left them.
    /// </summary>
    private static void ApplyRedCardLayout(ref int state, ref int running, ref int reserved, ref uint targetNumber, SytarexScoreCardResultControl control)
    {
        control.CardColor = Colors.Red;
        control.CardPosition1 = LayoutOptions.End;
        control.CardPosition2 = LayoutOptions.Start;
        running = 0;
    }

    private static void SetCardPosition1(ref int state, ref int running, ref int reserved, SytarexScoreCardResultControl control, LayoutOptions value)
    {
        control.SetValue(CardPosition1Property, value);
        running = 0;
    }

    private static void SetCardTextValue(ref int state, ref int running, ref int reserved, SytarexScoreCardResultControl control, string value)
    {
        control.SetValue(CardTextProperty, value);
        running = 0;
    }

    private static void FinishPrintAgainHandlerUpdate(ref int state, ref int running, ref int reserved, ref OnPrintAgainHandler? current, ref OnPrintAgainHandler? expected, ref OnPrintAgainHandler? updated, SytarexScoreCardResultControl control, OnPrintAgainHandler? value)
    {
        running = 0;
    }

    /// <summary>
    /// Targets 2 and 5 get an amount of € 0,00, while targets 6, 7 and 10 get € 0,50 in the helpers
    /// shown.
    /// </summary>
    private static void SetSecondCardText(ref int state, ref int running, ref int reserved, ref uint targetNumber, SytarexScoreCardResultControl control)
    {
        control.CardText = $"{"€ 0,00"}\r\n{"2de kaart"}";
        state = 72;
    }

    private static void SetFifthCardText(ref int state, ref int running, ref int reserved, ref uint targetNumber, SytarexScoreCardResultControl control)
    {
        control.CardText = $"{"€ 0,00"}\r\n{"5de kaart"}";
        state = 72;
    }

    /// <summary>
    /// The target is mapped to a state from 79 to 89. Casting the zero-based index to uint makes
    /// both too-small and too-large targets fall into the last slot. For example, TargetNumber 1
    /// gives index 0 and state 79; 10 gives index 9 and state 88; 11 gives index 10 and state 89; 0
    /// gives index -1, which as uint is 4294967295, so state 89.
    /// </summary>
    private static void SelectCardTextByTargetNumber(ref int state, ref int running, ref int reserved, ref uint targetNumber, SytarexScoreCardResultControl control)
    {
        targetNumber = control.TargetNumber;
        int index = (int)targetNumber - 1;
        state = ((uint)index > 9u ? 10 : index) + 79;
    }

    private static int GetColumnPosition2(ref int state, ref int running, ref int reserved, SytarexScoreCardResultControl control)
    {
        int columnPosition2 = (int)control.GetValue(ColumnPosition2Property);
        running = 0;
        return columnPosition2;
    }

    private static uint GetTargetNumber(ref int state, ref int running, ref int reserved, SytarexScoreCardResultControl control)
    {
        uint targetNumber = (uint)control.GetValue(TargetNumberProperty);
        running = 0;
        return targetNumber;
    }

    /// <summary>
    /// The delegate is copied to a local before the null check, so a subscriber removed on another
    /// thread between the check and the call cannot leave a null to invoke. With no subscribers the
    /// step just finishes.
    /// </summary>
    private static void RaisePrintAgain(ref int state, ref int running, ref int reserved, SytarexScoreCardResultControl control)
    {
        OnPrintAgainHandler? handler = control._onPrintAgain;
        if (handler == null)
        {
            running = 0;
            return;
        }
        handler(control, control.TargetNumber, control.SytarexCardRowGuid);
        running = 0;
    }

    private static string GetCardText(ref int state, ref int running, ref int reserved, SytarexScoreCardResultControl control)
    {
        string cardText = (string)control.GetValue(CardTextProperty);
        running = 0;
        return cardText;
    }

    private static void SetCardPosition2(ref int state, ref int running, ref int reserved, SytarexScoreCardResultControl control, LayoutOptions value)
    {
        control.SetValue(CardPosition2Property, value);
        running = 0;
    }

    /// <summary>
    /// Same compare-exchange pattern as the card-handout add, with state 8 for a successful store
    /// and 7 when another thread changed the field first.
    /// </summary>
    private static void AddPrintAgainHandler(ref int state, ref int running, ref int reserved, ref OnPrintAgainHandler? current, ref OnPrintAgainHandler? expected, ref OnPrintAgainHandler? updated, SytarexScoreCardResultControl control, OnPrintAgainHandler? value)
    {
        current = control._onPrintAgain;
        expected = current;
        updated = (OnPrintAgainHandler?)Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange(ref control._onPrintAgain, updated, expected);
        state = (object?)current == (object?)expected ? 8 : 7;
    }

    private static void SetSytarexCardRowGuid(ref int state, ref int running, ref int reserved, SytarexScoreCardResultControl control, Guid value)
    {
        control.SetValue(SytarexCardRowGuidProperty, value);
        running = 0;
    }

    /// <summary>
    /// Matches a result to this card by row guid alone. If neither guid has been set, both are
    /// Guid.Empty and the result counts as this card's.
    /// </summary>
    private static bool IsResultOfThisCard(ref int state, ref int running, ref int reserved, SytarexResults result, SytarexScoreCardResultControl control)
    {
        bool isResultOfThisCard = result.SytarexCardRowGuid == control.SytarexCardRowGuid;
        running = 0;
        return isResultOfThisCard;
    }

    /// <summary>
    /// Sends an unset target (0) to state 75 and any other target to state 73.
    /// </summary>
    private static void CheckTargetNumber(ref int state, ref int running, ref int reserved, ref uint targetNumber, SytarexScoreCardResultControl control)
    {
        state = control.TargetNumber != 0u ? 73 : 75;
    }

    private static bool GetButtonPrintAgainIsVisible(ref int state, ref int running, ref int reserved, SytarexScoreCardResultControl control)
    {
        bool buttonPrintAgainIsVisible = (bool)control.GetValue(ButtonPrintAgainIsVisibleProperty);
        running = 0;
        return buttonPrintAgainIsVisible;
    }

    private static void SetSixthCardText(ref int state, ref int running, ref int reserved, ref uint targetNumber, SytarexScoreCardResultControl control)
    {
        control.CardText = $"{"€ 0,50"}\r\n{"6de kaart"}";
        state = 72;
    }

    /// <summary>
    /// ResetCard clears the score, text, positions and visibility flags. It does not change
    /// TargetNumber, SytarexCardRowGuid, CardColor or ColumnPosition2.
    /// </summary>
    private static void ResetCard(ref int state, ref int running, ref int reserved, ref LayoutOptions layoutOptions, SytarexScoreCardResultControl control)
    {
        control.SytarexScore = new SytarexScoreCardResultModel();
        control.ColumnPosition1 = 0;
        // The same default LayoutOptions value goes into both card positions, so both positions
        // are set to identical values.
        layoutOptions = default;
        control.CardPosition1 = layoutOptions;
        // Empty rather than null, so text bindings see a string.
        control.CardText = String.Empty;
        layoutOptions = default;
        control.CardPosition2 = layoutOptions;
        control.ButtonHandOutIsVisible = false;
        control.LabelScoreIsVisible = false;
        control.ButtonPrintAgainIsVisible = false;
        // SetCardText runs last, after the text and flags are cleared, so whatever it derives from
        // TargetNumber is not overwritten by the reset.
        control.SetCardText();
        running = 0;
    }

    private static void SetTenthCardText(ref int state, ref int running, ref int reserved, ref uint targetNumber, SytarexScoreCardResultControl control)
    {
        control.CardText = $"{"€ 0,50"}\r\n{"10de kaart"}";
        state = 72;
    }

    /// <summary>
    /// These wrappers read and write the bindable store directly, so setting them from code or from
    /// XAML runs the same property-changed callbacks.
    /// </summary>
    public Guid SytarexCardRowGuid
    {
        get => (Guid)GetValue(SytarexCardRowGuidProperty);
        set => SetValue(SytarexCardRowGuidProperty, value);
    }

    public uint TargetNumber
    {
        get => (uint)GetValue(TargetNumberProperty);
        set => SetValue(TargetNumberProperty, value);
    }

    public bool SaleMode
    {
        get => (bool)GetValue(SaleModeProperty);
        set => SetValue(SaleModeProperty, value);
    }

    public GunCageShoppingBasketModel GunCageShoppingBasket
    {
        get => (GunCageShoppingBasketModel)GetValue(GunCageShoppingBasketProperty);
        set => SetValue(GunCageShoppingBasketProperty, value);
    }

    public string CardText
    {
        get => (string)GetValue(CardTextProperty);
        set => SetValue(CardTextProperty, value);
    }

    public Color CardColor
    {
        get => (Color)GetValue(CardColorProperty);
        set => SetValue(CardColorProperty, value);
    }

    public LayoutOptions CardPosition1
    {
        get => (LayoutOptions)GetValue(CardPosition1Property);
        set => SetValue(CardPosition1Property, value);
    }

    public LayoutOptions CardPosition2
    {
        get => (LayoutOptions)GetValue(CardPosition2Property);
        set => SetValue(CardPosition2Property, value);
    }

    public int ColumnPosition1
    {
        get => (int)GetValue(ColumnPosition1Property);
        set => SetValue(ColumnPosition1Property, value);
    }

    public int ColumnPosition2
    {
        get => (int)GetValue(ColumnPosition2Property);
        set => SetValue(ColumnPosition2Property, value);
    }

    public bool ButtonHandOutIsVisible
    {
        get => (bool)GetValue(ButtonHandOutIsVisibleProperty);
        set => SetValue(ButtonHandOutIsVisibleProperty, value);
    }

    public bool LabelScoreIsVisible
    {
        get => (bool)GetValue(LabelScoreIsVisibleProperty);
        set => SetValue(LabelScoreIsVisibleProperty, value);
    }

    public bool ButtonPrintAgainIsVisible
    {
        get => (bool)GetValue(ButtonPrintAgainIsVisibleProperty);
        set => SetValue(ButtonPrintAgainIsVisibleProperty, value);
    }

    public SytarexScoreCardResultModel SytarexScore
    {
        get => (SytarexScoreCardResultModel)GetValue(SytarexScoreProperty);
        set => SetValue(SytarexScoreProperty, value);
    }

    private static async void SytarexCardRowGuidPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // Each callback logs the control's hash code, so the log can tell which of several card
        // controls changed; most also log the old value.
        Debug.WriteLine($"[SytarexScoreCardResultControl] SytarexCardRowGuid property changed time='{DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss")}' CurControl varName='SytarexScoreCardResultControl' '{bindable.GetHashCode()}'");
    }

    /// <summary>
    /// Besides logging, this is the callback that recomputes the card text whenever the target
    /// changes.
    /// </summary>
    private static async void TargetNumberPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        Debug.WriteLine($"[SytarexScoreCardResultControl] TargetNumber property changed time='{DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss")}' CurControl varName='SytarexScoreCardResultControl' '{bindable.GetHashCode()}' <- '{oldValue}'");
        (bindable as SytarexScoreCardResultControl)?.SetCardText();
    }

    private static async void SaleModePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        Debug.WriteLine($"[SytarexScoreCardResultControl] SaleMode property changed time='{DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss")}' CurControl varName='SytarexScoreCardResultControl' '{bindable.GetHashCode()}' <- '{oldValue}'");
    }

    private static async void GunCageShoppingBasketPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        Debug.WriteLine($"[SytarexScoreCardResultControl] GunCageShoppingBasket property changed time='{DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss")}' CurControl varName='SytarexScoreCardResultControl' '{bindable.GetHashCode()}' <- '{oldValue}'");
    }

    private static async void CardTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        Debug.WriteLine($"[SytarexScoreCardResultControl] CardText property changed time='{DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss")}' CurControl varName='SytarexScoreCardResultControl' '{bindable.GetHashCode()}' <- '{oldValue}'");
        // The control is resolved with a safe cast, and on success newValue is written back onto
        // CardText.
        var obj = bindable as SytarexScoreCardResultControl;
        if (obj != null)
        {
            obj.CardText = (string)newValue;
        }
        else
        {
            obj = (SytarexScoreCardResultControl)((SytarexScoreCardResultControl)bindable).FindByName("SytarexScoreCardResultControlCtrl");
            obj.CardText = (string)newValue;
        }
    }

    /// <summary>
    /// CardColor only writes back onto the same control; unlike the CardText callback, it does not
    /// look up a named child control.
    /// </summary>
    private static async void CardColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        Debug.WriteLine($"[SytarexScoreCardResultControl] CardColor property changed time='{DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss")}' CurControl varName='SytarexScoreCardResultControl' '{bindable.GetHashCode()}' <- '{oldValue}'");
        var obj = bindable as SytarexScoreCardResultControl;
        if (obj != null)
        {
            obj.CardColor = (Color)newValue;
        }
    }

    private static async void CardPosition1PropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        Debug.WriteLine($"[SytarexScoreCardResultControl] CardPosition1 property changed time='{DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss")}' CurControl varName='SytarexScoreCardResultControl' '{bindable.GetHashCode()}' <- '{oldValue}'");
    }

    private static async void CardPosition2PropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        Debug.WriteLine($"[SytarexScoreCardResultControl] CardPosition2 property changed time='{DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss")}' CurControl varName='SytarexScoreCardResultControl' '{bindable.GetHashCode()}' <- '{oldValue}'");
    }

    private static async void ColumnPosition1PropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        Debug.WriteLine($"[SytarexScoreCardResultControl] ColumnPosition1 property changed time='{DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss")}' CurControl varName='SytarexScoreCardResultControl' '{bindable.GetHashCode()}' <- '{oldValue}'");
    }

    private static async void ColumnPosition2PropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        Debug.WriteLine($"[SytarexScoreCardResultControl] ColumnPosition2 property changed time='{DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss")}' CurControl varName='SytarexScoreCardResultControl' '{bindable.GetHashCode()}' <- '{oldValue}'");
    }

    /// <summary>
    /// The visibility callbacks follow the same pattern: log, cast the bindable to this control,
    /// and write back the new bool.
    /// </summary>
    private static async void ButtonHandOutIsVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        Debug.WriteLine($"[SytarexScoreCardResultControl] ButtonHandOutIsVisible property changed time='{DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss")}' CurControl varName='SytarexScoreCardResultControl' '{bindable.GetHashCode()}' <- '{oldValue}'");
        var obj = bindable as SytarexScoreCardResultControl;
        if (obj != null)
        {
            obj.ButtonHandOutIsVisible = (bool)newValue;
        }
    }

    private static async void LabelScoreIsVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        Debug.WriteLine($"[SytarexScoreCardResultControl] LabelScoreIsVisible property changed time='{DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss")}' CurControl varName='SytarexScoreCardResultControl' '{bindable.GetHashCode()}' <- '{oldValue}'");
        var obj = bindable as SytarexScoreCardResultControl;
        if (obj != null)
        {
            obj.LabelScoreIsVisible = (bool)newValue;
        }
    }

    private static async void ButtonPrintAgainIsVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        Debug.WriteLine($"[SytarexScoreCardResultControl] ButtonPrintAgainIsVisible property changed time='{DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss")}' CurControl varName='SytarexScoreCardResultControl' '{bindable.GetHashCode()}' <- '{oldValue}'");
        var obj = bindable as SytarexScoreCardResultControl;
        if (obj != null)
        {
            obj.ButtonPrintAgainIsVisible = (bool)newValue;
        }
    }

    /// <summary>
    /// A score change is only logged here; it does not update the visibility flags, which ResetCard
    /// and external bindings set.
    /// </summary>
    private static async void SytarexScorePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        Debug.WriteLine($"[SytarexScoreCardResultControl] SytarexScore property changed time='{DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss")}' CurControl varName='SytarexScoreCardResultControl' '{bindable.GetHashCode()}' <- '{oldValue}'");
    }
}
