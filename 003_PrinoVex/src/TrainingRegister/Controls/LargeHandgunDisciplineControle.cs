/*
 * Presents a two-row grid that asks which discipline was shot: a header label sits above a 2 by 3
 * grid of six bold buttons, and a choice is reported by invoking the DisciplineSelected delegate
 * with the clicked button's text. The instance constructor builds the layout through
 * InitializeComponent, and the static constructor fills stepTable before any instance exists.
 * Click steps pass the sender to SetButtonHighlight, while other steps clear borders, apply a
 * green border of width 4 or test for that width. The add and remove steps update the shared
 * delegate field with a compare-exchange loop. Every step is void and hands back only the ref int
 * arguments it writes.
 */
using System.CodeDom.Compiler;
using Microsoft;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using System.Runtime.ExceptionServices;
using System.Runtime.Versioning;
using System.Runtime.CompilerServices;
using System.Resources;

namespace PrinoVex.TrainingRegister.Controls;

[global::Microsoft.Maui.Controls.Xaml.XamlFilePath("TrainingRegister\\Controls\\LargeHandgunDisciplineControle.xaml")]
public partial class LargeHandgunDisciplineControle : global::Microsoft.Maui.Controls.Grid
{
	/// <summary>
	/// Receives the control that raised the choice and the text of the chosen button.
	/// </summary>
	public delegate void DisciplineSelectedHandler(LargeHandgunDisciplineControle source, string discipline);
	/// <summary>
	/// Holds all subscribed handlers combined into one delegate, and is replaced only through
	/// Interlocked.CompareExchange in the add and remove steps.
	/// </summary>
	private DisciplineSelectedHandler DisciplineSelected;

	/// <summary>
	/// Assigned from the freshly built buttons in InitializeComponent, or looked up by name in
	/// LoadFromXamlStep.
	/// </summary>
	private Button ButtonDiscipline1;
	private Button ButtonDiscipline2;
	private Button ButtonDiscipline3;
	private Button ButtonDiscipline4;
	private Button ButtonDiscipline5;
	private Button ButtonDiscipline6;

	/// <summary>
	/// Static table that InitializeStepTable fills once from the static constructor.
	/// </summary>
	private static nint[] stepTable;

	/// <summary>
	/// Builds the outer grid with an Auto header row over a Star row and one Star column, then
	/// nests a grid of two Star rows and three Star columns holding the six buttons. Buttons 1 to 3
	/// go in row 0 and buttons 4 to 6 in row 1, in columns 0 to 2. Each button is registered in the
	/// control's name scope, reusing an existing scope if one is attached, so FindByName can
	/// resolve it. StyleId is set only when it is still null, so a value assigned earlier is kept.
	/// The MemberNotNull attributes hold because all six fields are assigned before layout starts.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull("ButtonDiscipline1")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull("ButtonDiscipline2")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull("ButtonDiscipline3")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull("ButtonDiscipline4")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull("ButtonDiscipline5")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull("ButtonDiscipline6")]
	private void InitializeComponent()
	{
        var rowDefinition1 = new RowDefinition();
        var rowDefinition2 = new RowDefinition();
        var columnDefinition1 = new ColumnDefinition();
        var label1 = new Label();
        var rowDefinition3 = new RowDefinition();
        var rowDefinition4 = new RowDefinition();
        var columnDefinition2 = new ColumnDefinition();
        var columnDefinition3 = new ColumnDefinition();
        var columnDefinition4 = new ColumnDefinition();
        var buttonDiscipline1 = new Button();
        var buttonDiscipline2 = new Button();
        var buttonDiscipline3 = new Button();
        var buttonDiscipline4 = new Button();
        var buttonDiscipline5 = new Button();
        var buttonDiscipline6 = new Button();
        var grid1 = new Grid();
        var __nameScope = global::Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(this) ?? new global::Microsoft.Maui.Controls.Internals.NameScope();
        global::Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(this, __nameScope);
        __nameScope.RegisterName("ButtonDiscipline1", buttonDiscipline1);
        
        if (buttonDiscipline1.StyleId is null)
            buttonDiscipline1.StyleId = "ButtonDiscipline1";
        
        __nameScope.RegisterName("ButtonDiscipline2", buttonDiscipline2);
        
        if (buttonDiscipline2.StyleId is null)
            buttonDiscipline2.StyleId = "ButtonDiscipline2";
        
        __nameScope.RegisterName("ButtonDiscipline3", buttonDiscipline3);
        
        if (buttonDiscipline3.StyleId is null)
            buttonDiscipline3.StyleId = "ButtonDiscipline3";
        
        __nameScope.RegisterName("ButtonDiscipline4", buttonDiscipline4);
        
        if (buttonDiscipline4.StyleId is null)
            buttonDiscipline4.StyleId = "ButtonDiscipline4";
        
        __nameScope.RegisterName("ButtonDiscipline5", buttonDiscipline5);
        
        if (buttonDiscipline5.StyleId is null)
            buttonDiscipline5.StyleId = "ButtonDiscipline5";
        
        __nameScope.RegisterName("ButtonDiscipline6", buttonDiscipline6);
        
        if (buttonDiscipline6.StyleId is null)
            buttonDiscipline6.StyleId = "ButtonDiscipline6";
        ButtonDiscipline1 = buttonDiscipline1;
        ButtonDiscipline2 = buttonDiscipline2;
        ButtonDiscipline3 = buttonDiscipline3;
        ButtonDiscipline4 = buttonDiscipline4;
        ButtonDiscipline5 = buttonDiscipline5;
        ButtonDiscipline6 = buttonDiscipline6;
        this.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnSpacingProperty, 5.0);
        this.SetValue(global::Microsoft.Maui.Controls.Grid.RowSpacingProperty, 5.0);
        rowDefinition1.SetValue(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, global::Microsoft.Maui.GridLength.Auto);
        this.RowDefinitions.Add(rowDefinition1);
        rowDefinition2.SetValue(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, global::Microsoft.Maui.GridLength.Star);
        this.RowDefinitions.Add(rowDefinition2);
        columnDefinition1.SetValue(global::Microsoft.Maui.Controls.ColumnDefinition.WidthProperty, global::Microsoft.Maui.GridLength.Star);
        this.ColumnDefinitions.Add(columnDefinition1);
        label1.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 0);
        label1.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, 0);
        label1.SetValue(global::Microsoft.Maui.Controls.Label.FontSizeProperty, 50.0);
        label1.SetValue(global::Microsoft.Maui.Controls.Label.FontFamilyProperty, "bold");
        label1.SetValue(global::Microsoft.Maui.Controls.Label.TextProperty, "Welke discipline is er geschoten?");
        this.Children.Add(label1);
        grid1.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 1);
        grid1.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, 0);
        grid1.SetValue(global::Microsoft.Maui.Controls.Grid.RowSpacingProperty, 5.0);
        grid1.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnSpacingProperty, 5.0);
        rowDefinition3.SetValue(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, global::Microsoft.Maui.GridLength.Star);
        grid1.RowDefinitions.Add(rowDefinition3);
        rowDefinition4.SetValue(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, global::Microsoft.Maui.GridLength.Star);
        grid1.RowDefinitions.Add(rowDefinition4);
        columnDefinition2.SetValue(global::Microsoft.Maui.Controls.ColumnDefinition.WidthProperty, global::Microsoft.Maui.GridLength.Star);
        grid1.ColumnDefinitions.Add(columnDefinition2);
        columnDefinition3.SetValue(global::Microsoft.Maui.Controls.ColumnDefinition.WidthProperty, global::Microsoft.Maui.GridLength.Star);
        grid1.ColumnDefinitions.Add(columnDefinition3);
        columnDefinition4.SetValue(global::Microsoft.Maui.Controls.ColumnDefinition.WidthProperty, global::Microsoft.Maui.GridLength.Star);
        grid1.ColumnDefinitions.Add(columnDefinition4);
        buttonDiscipline1.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 0);
        buttonDiscipline1.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, 0);
        buttonDiscipline1.SetValue(global::Microsoft.Maui.Controls.Button.TextProperty, "Vrij pistool");
        buttonDiscipline1.SetValue(global::Microsoft.Maui.Controls.Button.FontSizeProperty, 30.0);
        buttonDiscipline1.SetValue(global::Microsoft.Maui.Controls.Button.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.Bold);
        buttonDiscipline1.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Fill);
        buttonDiscipline1.Clicked += new global::System.EventHandler(ButtonDiscipline1_Clicked);
        grid1.Children.Add(buttonDiscipline1);
        buttonDiscipline2.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 0);
        buttonDiscipline2.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, 1);
        buttonDiscipline2.SetValue(global::Microsoft.Maui.Controls.Button.TextProperty, "Sportpistool zwaar");
        buttonDiscipline2.SetValue(global::Microsoft.Maui.Controls.Button.FontSizeProperty, 30.0);
        buttonDiscipline2.SetValue(global::Microsoft.Maui.Controls.Button.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.Bold);
        buttonDiscipline2.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Fill);
        buttonDiscipline2.Clicked += new global::System.EventHandler(ButtonDiscipline2_Clicked);
        grid1.Children.Add(buttonDiscipline2);
        buttonDiscipline3.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 0);
        buttonDiscipline3.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, 2);
        buttonDiscipline3.SetValue(global::Microsoft.Maui.Controls.Button.TextProperty, "Standaard Pistool");
        buttonDiscipline3.SetValue(global::Microsoft.Maui.Controls.Button.FontSizeProperty, 30.0);
        buttonDiscipline3.SetValue(global::Microsoft.Maui.Controls.Button.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.Bold);
        buttonDiscipline3.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Fill);
        buttonDiscipline3.Clicked += new global::System.EventHandler(ButtonDiscipline3_Clicked);
        grid1.Children.Add(buttonDiscipline3);
        buttonDiscipline4.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 1);
        buttonDiscipline4.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, 0);
        buttonDiscipline4.SetValue(global::Microsoft.Maui.Controls.Button.TextProperty, "Meesterkaart Zwaar");
        buttonDiscipline4.SetValue(global::Microsoft.Maui.Controls.Button.FontSizeProperty, 30.0);
        buttonDiscipline4.SetValue(global::Microsoft.Maui.Controls.Button.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.Bold);
        buttonDiscipline4.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Fill);
        buttonDiscipline4.Clicked += new global::System.EventHandler(ButtonDiscipline4_Clicked);
        grid1.Children.Add(buttonDiscipline4);
        buttonDiscipline5.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 1);
        buttonDiscipline5.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, 1);
        buttonDiscipline5.SetValue(global::Microsoft.Maui.Controls.Button.TextProperty, "Militair pistool");
        buttonDiscipline5.SetValue(global::Microsoft.Maui.Controls.Button.FontSizeProperty, 30.0);
        buttonDiscipline5.SetValue(global::Microsoft.Maui.Controls.Button.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.Bold);
        buttonDiscipline5.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Fill);
        buttonDiscipline5.Clicked += new global::System.EventHandler(ButtonDiscipline5_Clicked);
        grid1.Children.Add(buttonDiscipline5);
        buttonDiscipline6.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 1);
        buttonDiscipline6.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, 2);
        buttonDiscipline6.SetValue(global::Microsoft.Maui.Controls.Button.TextProperty, "Service Pistool zwaar");
        buttonDiscipline6.SetValue(global::Microsoft.Maui.Controls.Button.FontSizeProperty, 30.0);
        buttonDiscipline6.SetValue(global::Microsoft.Maui.Controls.Button.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.Bold);
        buttonDiscipline6.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Fill);
        buttonDiscipline6.Clicked += new global::System.EventHandler(ButtonDiscipline6_Clicked);
        grid1.Children.Add(buttonDiscipline6);
        this.Children.Add(grid1);
    }

    private static void HighlightAndNotifyStep(ref int block6, ref int block7, ref int block8, Button button, LargeHandgunDisciplineControle _this)
    {
        // A width of exactly 4 is what CheckHighlightStep tests for, so both steps must use the
        // same width.
        button.BorderWidth = 4;
        button.BorderColor = global::Microsoft.Maui.Graphics.Colors.Green;
        // Copying the field to a local first means a handler removed on another thread after the
        // null check cannot turn the invoke into a null call.
        var disciplineSelected = _this.DisciplineSelected;
        if (disciplineSelected is null)
        {
            block7 = 0;
        }
        else
        {
            disciplineSelected(_this, button.Text);
            block7 = 0;
        }
    }

    private static void ButtonClickedStep1(ref int block6, ref int block7, ref int block8, LargeHandgunDisciplineControle _this, object sender)
    {
        // If the sender is not a Button, a new unattached Button is passed instead, so
        // SetButtonHighlight never receives null.
        _this.SetButtonHighlight(sender as Button ?? new Button());
        block7 = 0;
    }

    private static void LoadFromXamlStep(ref int block6, ref int block7, ref int block8, LargeHandgunDisciplineControle _this)
    {
        // Loads the layout from the XAML resource at runtime, then reads the six fields back by
        // name because that load does not assign them.
        global::Microsoft.Maui.Controls.Xaml.Extensions.LoadFromXaml(_this, typeof(global::PrinoVex.TrainingRegister.Controls.LargeHandgunDisciplineControle));
        _this.ButtonDiscipline1 = _this.FindByName<Button>("ButtonDiscipline1");
        _this.ButtonDiscipline2 = _this.FindByName<Button>("ButtonDiscipline2");
        _this.ButtonDiscipline3 = _this.FindByName<Button>("ButtonDiscipline3");
        _this.ButtonDiscipline4 = _this.FindByName<Button>("ButtonDiscipline4");
        _this.ButtonDiscipline5 = _this.FindByName<Button>("ButtonDiscipline5");
        _this.ButtonDiscipline6 = _this.FindByName<Button>("ButtonDiscipline6");
        block7 = 0;
    }

    private static void ClearHighlightStep(ref int block6, ref int block7, ref int block8, Button button, LargeHandgunDisciplineControle _this)
    {
        button.BorderWidth = 0;
        button.BorderColor = null;
        // Clears the highlight by setting the width to 0 and the color to null, which also means a
        // later CheckHighlightStep will not see a width of 4 on this button.
        block6 = 16;
    }

    private static void ButtonClickedStep2(ref int block6, ref int block7, ref int block8, LargeHandgunDisciplineControle _this, object sender)
    {
        _this.SetButtonHighlight(sender as Button ?? new Button());
        block7 = 0;
    }

    private static void EventAccessorDoneStep(ref int block6, ref int block7, ref int block8, ref DisciplineSelectedHandler item1, ref DisciplineSelectedHandler item2, ref DisciplineSelectedHandler current, LargeHandgunDisciplineControle _this, DisciplineSelectedHandler value)
    {
        block7 = 0;
    }

    private static void CheckHighlightStep(ref int block6, ref int block7, ref int block8, Button button, LargeHandgunDisciplineControle _this)
    {
        int num = 1;
        // Exact equality is reliable here only because the highlight step sets the width to the
        // literal 4.
        if (4 == button.BorderWidth)
            num = 0;
        // The width is read before ResetToDefault runs, so the result reflects the state before
        // the reset.
        _this.ResetToDefault();
        // A highlighted button gives num = 0 and so 14, while any other width gives 15.
        block6 = num * 1 + 14;
    }

    private static void ButtonClickedStep3(ref int block6, ref int block7, ref int block8, LargeHandgunDisciplineControle _this, object sender)
    {
        _this.SetButtonHighlight(sender as Button ?? new Button());
        block7 = 0;
    }

    private static void NotifyStep(ref int block6, ref int block7, ref int block8, Button button, LargeHandgunDisciplineControle _this)
    {
        var disciplineSelected = _this.DisciplineSelected;
        if (disciplineSelected is null)
        {
            block7 = 0;
        }
        else
        {
            disciplineSelected(_this, button.Text);
            block7 = 0;
        }
    }

    private static void ButtonClickedStep4(ref int block6, ref int block7, ref int block8, LargeHandgunDisciplineControle _this, object sender)
    {
        _this.SetButtonHighlight(sender as Button ?? new Button());
        block7 = 0;
    }

    private static void RemoveHandlerRetryStep(ref int local1, ref int num, ref int local3, ref DisciplineSelectedHandler item1, ref DisciplineSelectedHandler item2, ref DisciplineSelectedHandler current, LargeHandgunDisciplineControle _this, DisciplineSelectedHandler value)
    {
        DisciplineSelectedHandler handler = item1;
        item2 = handler;
        // Starts from item1, the value the previous failed exchange returned, rather than reading
        // the field again.
        DisciplineSelectedHandler handler2 = (DisciplineSelectedHandler) System.Delegate.Remove(item2, value);
        current = handler2;
        // The exchange succeeds only if no other thread changed the field since item2 was read,
        // and it returns the value the field held at that moment.
        DisciplineSelectedHandler local2 = System.Threading.Interlocked.CompareExchange(ref _this.DisciplineSelected, current, item2);
        item1 = local2;
        // On success (item1 == item2) this gives (0)·1 + 5 = 5, and on failure it gives
        // (−1)·(−1)·(−1) + 5 = 4.
        local1 = (((item1 == item2) ? 1 : 0) + -1) * -1 * -1 + 5;
    }

    private static void ResetToDefaultStep(ref int block6, ref int block7, ref int block8, LargeHandgunDisciplineControle _this)
    {
        _this.ResetToDefault();
        block7 = 0;
    }

    private static void AddHandlerRetryStep(ref int local1, ref int num, ref int local3, ref DisciplineSelectedHandler item1, ref DisciplineSelectedHandler item2, ref DisciplineSelectedHandler current, LargeHandgunDisciplineControle _this, DisciplineSelectedHandler value)
    {
        DisciplineSelectedHandler handler = item1;
        item2 = handler;
        DisciplineSelectedHandler handler2 = (DisciplineSelectedHandler) System.Delegate.Combine(item2, value);
        current = handler2;
        DisciplineSelectedHandler local2 = System.Threading.Interlocked.CompareExchange(ref _this.DisciplineSelected, current, item2);
        item1 = local2;
        // Works like the remove formula but with offset 2, giving 2 when the exchange succeeded
        // and 1 when another thread changed the field first.
        local1 = (((item1 == item2) ? 1 : 0) + -1) * -1 * -1 + 2;
    }

    private static void AddHandlerStep(ref int local1, ref int num, ref int local3, ref DisciplineSelectedHandler item1, ref DisciplineSelectedHandler item2, ref DisciplineSelectedHandler current, LargeHandgunDisciplineControle _this, DisciplineSelectedHandler value)
    {
        // First attempt of the add loop, using a fresh read of the field as the expected value.
        // Delegate.Combine with a null current field simply yields value.
        DisciplineSelectedHandler disciplineSelected = _this.DisciplineSelected;
        item1 = disciplineSelected;
        DisciplineSelectedHandler handler = item1;
        item2 = handler;
        DisciplineSelectedHandler handler2 = (DisciplineSelectedHandler) System.Delegate.Combine(item2, value);
        current = handler2;
        disciplineSelected = System.Threading.Interlocked.CompareExchange(ref _this.DisciplineSelected, current, item2);
        item1 = disciplineSelected;
        local1 = (((item1 == item2) ? 1 : 0) + -1) * -1 * -1 + 2;
    }

    private static void RemoveHandlerStep(ref int local1, ref int num, ref int local3, ref DisciplineSelectedHandler item1, ref DisciplineSelectedHandler item2, ref DisciplineSelectedHandler current, LargeHandgunDisciplineControle _this, DisciplineSelectedHandler value)
    {
        // First attempt of the remove loop. Delegate.Remove removes the last occurrence of value
        // and returns the list unchanged if value is not subscribed.
        DisciplineSelectedHandler disciplineSelected = _this.DisciplineSelected;
        item1 = disciplineSelected;
        DisciplineSelectedHandler handler = item1;
        item2 = handler;
        DisciplineSelectedHandler handler2 = (DisciplineSelectedHandler) System.Delegate.Remove(item2, value);
        current = handler2;
        disciplineSelected = System.Threading.Interlocked.CompareExchange(ref _this.DisciplineSelected, current, item2);
        item1 = disciplineSelected;
        local1 = (((item1 == item2) ? 1 : 0) + -1) * -1 * -1 + 5;
    }

    private static void ButtonClickedStep5(ref int block6, ref int block7, ref int block8, LargeHandgunDisciplineControle _this, object sender)
    {
        _this.SetButtonHighlight(sender as Button ?? new Button());
        block7 = 0;
    }

    private static void ButtonClickedStep6(ref int block6, ref int block7, ref int block8, LargeHandgunDisciplineControle _this, object sender)
    {
        _this.SetButtonHighlight(sender as Button ?? new Button());
        block7 = 0;
    }

    private static void EventAccessorStartStep(ref int block6, ref int block7, ref int block8, ref DisciplineSelectedHandler item1, ref DisciplineSelectedHandler item2, ref DisciplineSelectedHandler current, LargeHandgunDisciplineControle _this, DisciplineSelectedHandler value)
    {
        block7 = 4;
    }

    private static void ClearAllButtonsStep(ref int block6, ref int block7, ref int block8, LargeHandgunDisciplineControle _this)
    {
        // Requires all six fields to be assigned, either by InitializeComponent or by
        // LoadFromXamlStep. Otherwise the first access throws a NullReferenceException.
        _this.ButtonDiscipline1.BorderWidth = 0;
        _this.ButtonDiscipline1.BorderColor = null;
        _this.ButtonDiscipline2.BorderWidth = 0;
        _this.ButtonDiscipline2.BorderColor = null;
        _this.ButtonDiscipline3.BorderWidth = 0;
        _this.ButtonDiscipline3.BorderColor = null;
        _this.ButtonDiscipline4.BorderWidth = 0;
        _this.ButtonDiscipline4.BorderColor = null;
        _this.ButtonDiscipline5.BorderWidth = 0;
        _this.ButtonDiscipline5.BorderColor = null;
        _this.ButtonDiscipline6.BorderWidth = 0;
        _this.ButtonDiscipline6.BorderColor = null;
        block7 = 0;
    }

    static LargeHandgunDisciplineControle()
    {
        // Runs once per type, before the first instance is constructed or any static member is
        // used.
        InitializeStepTable();
    }

    public LargeHandgunDisciplineControle()
    {
        // Builds the full layout and wires the click handlers before the control can be shown.
        InitializeComponent();
    }
}
