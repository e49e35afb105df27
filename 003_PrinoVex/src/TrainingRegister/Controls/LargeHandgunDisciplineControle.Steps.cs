namespace PrinoVex.TrainingRegister.Controls;

/// <summary>
/// The members LargeHandgunDisciplineControle.cs calls that no file declares: its step table (set
/// up empty), the event its listener takes, the six buttons' click handlers, and the highlight and
/// reset that run its steps in order.
/// </summary>
public partial class LargeHandgunDisciplineControle
{
    static void InitializeStepTable() => stepTable = [];

    /// <summary>The discipline chosen, for the page that hosts the control.</summary>
    public event DisciplineSelectedHandler OnDisciplineSelected { add => DisciplineSelected += value; remove => DisciplineSelected -= value; }

    void ButtonDiscipline1_Clicked(object? sender, EventArgs e) { int a = 0, b = 0, c = 0; ButtonClickedStep1(ref a, ref b, ref c, this, sender); }

    void ButtonDiscipline2_Clicked(object? sender, EventArgs e) { int a = 0, b = 0, c = 0; ButtonClickedStep2(ref a, ref b, ref c, this, sender); }

    void ButtonDiscipline3_Clicked(object? sender, EventArgs e) { int a = 0, b = 0, c = 0; ButtonClickedStep3(ref a, ref b, ref c, this, sender); }

    void ButtonDiscipline4_Clicked(object? sender, EventArgs e) { int a = 0, b = 0, c = 0; ButtonClickedStep4(ref a, ref b, ref c, this, sender); }

    void ButtonDiscipline5_Clicked(object? sender, EventArgs e) { int a = 0, b = 0, c = 0; ButtonClickedStep5(ref a, ref b, ref c, this, sender); }

    void ButtonDiscipline6_Clicked(object? sender, EventArgs e) { int a = 0, b = 0, c = 0; ButtonClickedStep6(ref a, ref b, ref c, this, sender); }

    /// <summary>
    /// All buttons lose their border; a button that was the selected one stays cleared, any other
    /// becomes the selected one. Either way the listener gets the button's discipline.
    /// </summary>
    void SetButtonHighlight(Button button)
    {
        int block6 = 0, block7 = 0, block8 = 0;
        CheckHighlightStep(ref block6, ref block7, ref block8, button, this);
        if (block6 == 14)
        {
            ClearHighlightStep(ref block6, ref block7, ref block8, button, this);
            NotifyStep(ref block6, ref block7, ref block8, button, this);
        }
        else
            HighlightAndNotifyStep(ref block6, ref block7, ref block8, button, this);
    }

    void ResetToDefault() { int a = 0, b = 0, c = 0; ClearAllButtonsStep(ref a, ref b, ref c, this); }
}
