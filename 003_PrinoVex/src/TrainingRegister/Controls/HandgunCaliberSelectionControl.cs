/*
 * A caliber picker made of eight preset buttons and a free-text entry. Any preset click goes
 * through SetButtonHighlight, which toggles a green border on that button, hides the text input
 * while a preset is highlighted, and raises OnCaliberSelected with the button's text and type.
 * Typing shows a save button, and saving raises the same event with the typed text.
 */
namespace PrinoVex.TrainingRegister.Controls;

public partial class HandgunCaliberSelectionControl : Grid
{
    public delegate void CaliberSelectedHandler(HandgunCaliberSelectionControl source, string caliber, Models.EnumCaliberType caliberType);

    public event CaliberSelectedHandler? OnCaliberSelected;

    public HandgunCaliberSelectionControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// All eight click handlers do the same thing; the cast requires the sender to be a
    /// ButtonCaliber.
    /// </summary>
    private void ButtonCaliber1_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight((ButtonCaliber)sender);
    }

    private void ButtonCaliber2_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight((ButtonCaliber)sender);
    }

    private void ButtonCaliber3_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight((ButtonCaliber)sender);
    }

    private void ButtonCaliber4_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight((ButtonCaliber)sender);
    }

    private void ButtonCaliber5_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight((ButtonCaliber)sender);
    }

    private void ButtonCaliber6_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight((ButtonCaliber)sender);
    }

    private void ButtonCaliber7_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight((ButtonCaliber)sender);
    }

    private void ButtonCaliber8_Clicked(object sender, EventArgs e)
    {
        SetButtonHighlight((ButtonCaliber)sender);
    }

    private void EntryCaliber_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.NewTextValue))
        {
            ButtonSave.IsVisible = false;
            // Emptying the entry also clears every preset highlight.
            ResetToDefault();
        }
        else
        {
            ButtonSave.IsVisible = true;
        }
    }

    private void ButtonSave_Clicked(object sender, EventArgs e)
    {
        // A typed caliber is always reported as large_caliber, whatever the text.
        OnCaliberSelected?.Invoke(this, EntryCaliber.Text, Models.EnumCaliberType.large_caliber);
    }

    private void SetButtonHighlight(ButtonCaliber buttonCaliber)
    {
        // Border width is the only record of selection, so it must be read before ResetToDefault
        // clears it. For example, clicking a button at width 4 resets all buttons, leaves this one
        // at 0 and shows the text input again.
        bool wasSelected = buttonCaliber.BorderWidth == 4d;
        ResetToDefault();

        if (wasSelected)
        {
            buttonCaliber.BorderWidth = 0d;
            buttonCaliber.BorderColor = null;
            this.SfTextInputLayoutCaliber.IsVisible = true;
        }
        else
        {
            buttonCaliber.BorderWidth = 4d;
            buttonCaliber.BorderColor = Colors.Green;
            this.SfTextInputLayoutCaliber.IsVisible = false;
        }

        // Raised on deselection as well as selection, with the same text and type either way.
        OnCaliberSelected?.Invoke(this, buttonCaliber.Text, buttonCaliber.CaliberType);
    }

    /// <summary>
    /// Clears only the button borders; text input and save button visibility are left as they are.
    /// </summary>
    public void ResetToDefault()
    {
        ButtonCaliber1.BorderWidth = 0d;
        ButtonCaliber1.BorderColor = null;
        ButtonCaliber2.BorderWidth = 0d;
        ButtonCaliber2.BorderColor = null;
        ButtonCaliber3.BorderWidth = 0d;
        ButtonCaliber3.BorderColor = null;
        ButtonCaliber4.BorderWidth = 0d;
        ButtonCaliber4.BorderColor = null;
        ButtonCaliber5.BorderWidth = 0d;
        ButtonCaliber5.BorderColor = null;
        ButtonCaliber6.BorderWidth = 0d;
        ButtonCaliber6.BorderColor = null;
        ButtonCaliber7.BorderWidth = 0d;
        ButtonCaliber7.BorderColor = null;
        ButtonCaliber8.BorderWidth = 0d;
        ButtonCaliber8.BorderColor = null;
    }
}
