/*
 * Shows eight time-slot buttons in a Grid, highlights at most one with a green border 4 wide, and
 * reports the chosen slot's text through TimeSelected. Each click handler stores its button's text
 * in _TimeSlot and then calls SetButtonHighlight. That method notes whether the button was
 * highlighted, clears all eight borders, and then either leaves the button cleared or highlights
 * it and raises the event. ClearSelection empties both the stored text and the borders.
 */
namespace PrinoVex.TrainingRegister.Controls;

public partial class SaturdayRifleTimeSlotsControl : Grid {
    public delegate void TimeSelectedHandler( SaturdayRifleTimeSlotsControl source, string timeSlot );

    /// <summary>
    /// Raised with this control and the tapped button's text, only when a slot becomes highlighted.
    /// </summary>
    public event TimeSelectedHandler? TimeSelected;
    /// <summary>
    /// Holds the text of the most recently tapped button; a deselecting tap does not empty it, only
    /// ClearSelection does.
    /// </summary>
    string _TimeSlot = string.Empty;

    public SaturdayRifleTimeSlotsControl() {
        InitializeComponent();
    }

    public void ClearSelection() {
        _TimeSlot = string.Empty;
        ResetToDefault();
    }

    /// <summary>
    /// Clears the border on all eight buttons but leaves _TimeSlot unchanged, so a caller wanting a
    /// full reset uses ClearSelection instead.
    /// </summary>
    public void ResetToDefault() {
        ButtonTimeSlot1.BorderWidth = 0;
        ButtonTimeSlot1.BorderColor = null;
        ButtonTimeSlot2.BorderWidth = 0;
        ButtonTimeSlot2.BorderColor = null;
        ButtonTimeSlot3.BorderWidth = 0;
        ButtonTimeSlot3.BorderColor = null;
        ButtonTimeSlot4.BorderWidth = 0;
        ButtonTimeSlot4.BorderColor = null;
        ButtonTimeSlot5.BorderWidth = 0;
        ButtonTimeSlot5.BorderColor = null;
        ButtonTimeSlot6.BorderWidth = 0;
        ButtonTimeSlot6.BorderColor = null;
        ButtonTimeSlot7.BorderWidth = 0;
        ButtonTimeSlot7.BorderColor = null;
        ButtonTimeSlot8.BorderWidth = 0;
        ButtonTimeSlot8.BorderColor = null;
    }

    void SetButtonHighlight( Button button ) {
        // The state must be read before ResetToDefault wipes every border; a width of exactly 4 is
        // what marks the selected button.
        bool isHighlighted = button.BorderWidth == 4;
        ResetToDefault();
        if ( isHighlighted ) {
            button.BorderWidth = 0;
            button.BorderColor = null;
            return;
        } else {
            button.BorderWidth = 4;
            button.BorderColor = Colors.Green;
        }
        // Fires on select with the slot text just set; a second tap on the same slot deselects it
        // and reports nothing.
        TimeSelected?.Invoke( this, _TimeSlot );
    }

    /// <summary>
    /// Each handler sets _TimeSlot first because SetButtonHighlight reports that field, not the
    /// button's own text.
    /// </summary>
    void ButtonTimeSlot1_Clicked( object? sender, EventArgs e ) {
        _TimeSlot = ButtonTimeSlot1.Text;
        SetButtonHighlight( sender as Button ?? new Button() );
    }

    void ButtonTimeSlot2_Clicked( object? sender, EventArgs e ) {
        _TimeSlot = ButtonTimeSlot2.Text;
        SetButtonHighlight( sender as Button ?? new Button() );
    }

    void ButtonTimeSlot3_Clicked( object? sender, EventArgs e ) {
        _TimeSlot = ButtonTimeSlot3.Text;
        SetButtonHighlight( sender as Button ?? new Button() );
    }

    void ButtonTimeSlot4_Clicked( object? sender, EventArgs e ) {
        _TimeSlot = ButtonTimeSlot4.Text;
        SetButtonHighlight( sender as Button ?? new Button() );
    }

    void ButtonTimeSlot5_Clicked( object? sender, EventArgs e ) {
        _TimeSlot = ButtonTimeSlot5.Text;
        SetButtonHighlight( sender as Button ?? new Button() );
    }

    void ButtonTimeSlot6_Clicked( object? sender, EventArgs e ) {
        _TimeSlot = ButtonTimeSlot6.Text;
        SetButtonHighlight( sender as Button ?? new Button() );
    }

    void ButtonTimeSlot7_Clicked( object? sender, EventArgs e ) {
        _TimeSlot = ButtonTimeSlot7.Text;
        SetButtonHighlight( sender as Button ?? new Button() );
    }

    void ButtonTimeSlot8_Clicked( object? sender, EventArgs e ) {
        _TimeSlot = ButtonTimeSlot8.Text;
        SetButtonHighlight( sender as Button ?? new Button() );
    }
}
