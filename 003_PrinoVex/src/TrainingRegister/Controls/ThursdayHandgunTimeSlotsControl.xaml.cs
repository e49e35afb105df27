/*
 * A Grid of eight time-slot buttons where at most one is selected at a time, and the selection is
 * reported to a parent through TimeSelected. Each click handler copies its button's text into
 * _TimeSlot and passes the button to SetButtonHighlight, which toggles the selection. A green
 * border of width 4 is both the visible highlight and the only record of which button is selected.
 * ClearSelection lets the parent reset the control without raising the event.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace PrinoVex.TrainingRegister.Controls;

public partial class ThursdayHandgunTimeSlotsControl : Grid
{
    /// <summary>
    /// Handlers receive the control itself and the slot text; the event fires only when a slot
    /// becomes selected, never on deselection or ClearSelection.
    /// </summary>
    public delegate void TimeSelectedHandler(ThursdayHandgunTimeSlotsControl source, string timeSlot);
    public event TimeSelectedHandler? TimeSelected;
    /// <summary>
    /// Text of the selected button, or empty when none is selected.
    /// </summary>
    private string _TimeSlot = "";

    public
      ThursdayHandgunTimeSlotsControl()
    {

        // The button fields are only set by InitializeComponent, so the border resets below must
        // come after it.
        InitializeComponent();

        // Remove the border from all buttons;

        ButtonTimeSlot1.BorderWidth = 0;
        // Starting every button at width 0 means the first tap on any button counts as a
        // selection, not a deselection.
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

    //**************************************************************************

    private void ButtonTimeSlot5_Clicked(object sender, EventArgs e)
    {
        // The text is stored before SetButtonHighlight because that method reports _TimeSlot and
        // clears it again if the tap turns out to deselect.
        _TimeSlot = ButtonTimeSlot5.Text;
        // A non-Button sender is swapped for a new Button that is not in the grid: no visible
        // border changes, but TimeSelected still fires with the stored text.
        SetButtonHighlight(sender as Button ?? new Button());
    }
    //**************************************************************************

    private void ButtonTimeSlot6_Clicked(object sender, EventArgs e)
    {
        _TimeSlot = ButtonTimeSlot6.Text;
        SetButtonHighlight(sender as Button ?? new Button());
    }

    //**************************************************************************

    private void ButtonTimeSlot7_Clicked(object sender, EventArgs e)
    {
        _TimeSlot = ButtonTimeSlot7.Text;
        SetButtonHighlight(sender as Button ?? new Button());
    }

    //**************************************************************************

    private void ButtonTimeSlot8_Clicked(object sender, EventArgs e)
    {
        _TimeSlot = ButtonTimeSlot8.Text;
        SetButtonHighlight(sender as Button ?? new Button());
    }

    //**************************************************************************

    private void ButtonTimeSlot1_Clicked(object sender, EventArgs e)
    {
        _TimeSlot = ButtonTimeSlot1.Text;
        SetButtonHighlight(sender as Button ?? new Button());
    }

    //**************************************************************************

    private void ButtonTimeSlot2_Clicked(object sender, EventArgs e)
    {
        _TimeSlot = ButtonTimeSlot2.Text;
        SetButtonHighlight(sender as Button ?? new Button());
    }

    //**************************************************************************

    private void ButtonTimeSlot3_Clicked(object sender, EventArgs e)
    {
        _TimeSlot = ButtonTimeSlot3.Text;
        SetButtonHighlight(sender as Button ?? new Button());
    }

    //**************************************************************************

    private void ButtonTimeSlot4_Clicked(object sender, EventArgs e)
    {
        _TimeSlot = ButtonTimeSlot4.Text;
        SetButtonHighlight(sender as Button ?? new Button());
    }

    //**************************************************************************

    private void SetButtonHighlight(Button selectedButton)
    {
        // Remember whether the selected button was already highlighted

        bool wasHighlighted = selectedButton.BorderWidth == 4;

        // Remove the border of all buttons to the default

        ResetToDefault();

        // wasHighlighted was read before ResetToDefault because the reset zeroes every width. For
        // example, tapping slot 3 twice selects it and then clears it, while tapping slot 5 after
        // slot 3 moves the highlight to slot 5.
        if (wasHighlighted)
        {
            // Second tap on the same button removes the highlight; no slot is reported, since
            // the page takes each report as the chosen slot

            _TimeSlot = string.Empty;
            selectedButton.BorderWidth = 0;
            selectedButton.BorderColor = null;
            return;
        }
        else
        {
            // Set bordercolor of selected button to green

            selectedButton.BorderWidth = 4;

            // Width 4 is the value the toggle test reads back, so both must change together.
            selectedButton.BorderColor = Colors.Green;
        }

        // Raise event to the parent view

        TimeSelected?.Invoke(this, _TimeSlot);

    }
    //**************************************************************************

    public void ClearSelection()
    {
        // Subscribers are not told about this clearing.
        _TimeSlot = string.Empty;
        ResetToDefault();
    }

    //**************************************************************************

    private void ResetToDefault()
    {

        // Every button must be listed here. A button left out could keep width 4, and two slots
        // would then appear selected.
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

    //**************************************************************************
}
