/*
 * Shows eight time-slot buttons on a grid and lets the user pick one at a time. Each click handler
 * stores its button's text as the current slot and passes the button to SetButtonHighlight. That
 * method clears every border, then either gives the pressed button a green border and raises
 * TimeSelected with the stored text, or, if that button was already marked, leaves all buttons
 * unmarked. ClearSelection lets the host empty the stored slot and remove the borders.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace PrinoVex.TrainingRegister.Controls
{
    public partial class SaturdayHandgunTimeSlotsControl : Grid
    {
        public delegate void TimeSelectedHandler(SaturdayHandgunTimeSlotsControl source, string timeSlot);
        /// <summary>
        /// Subscribers get this control and the chosen slot text, and are called only when a button
        /// becomes highlighted.
        /// </summary>
        public event TimeSelectedHandler? TimeSelected;
        /// <summary>
        /// Holds the text of the last pressed button; it is empty until a click or after
        /// ClearSelection.
        /// </summary>
        private string _TimeSlot = string.Empty;

        public SaturdayHandgunTimeSlotsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resets the slot and the borders without raising TimeSelected.
        /// </summary>
        public void ClearSelection()
        {
            _TimeSlot = string.Empty;
            ResetToDefault();
        }

        private void ButtonTimeSlot1_Clicked(object? sender, EventArgs e)
        {
            _TimeSlot = ButtonTimeSlot1.Text;
            // The fallback gives SetButtonHighlight a non-null button, so the click path never
            // takes its null branch.
            SetButtonHighlight((sender as Button) ?? new Button());
        }

        private void ButtonTimeSlot2_Clicked(object? sender, EventArgs e)
        {
            _TimeSlot = ButtonTimeSlot2.Text;
            SetButtonHighlight((sender as Button) ?? new Button());
        }

        private void ButtonTimeSlot3_Clicked(object? sender, EventArgs e)
        {
            _TimeSlot = ButtonTimeSlot3.Text;
            SetButtonHighlight((sender as Button) ?? new Button());
        }

        private void ButtonTimeSlot4_Clicked(object? sender, EventArgs e)
        {
            _TimeSlot = ButtonTimeSlot4.Text;
            SetButtonHighlight((sender as Button) ?? new Button());
        }

        private void ButtonTimeSlot5_Clicked(object? sender, EventArgs e)
        {
            _TimeSlot = ButtonTimeSlot5.Text;
            SetButtonHighlight((sender as Button) ?? new Button());
        }

        private void ButtonTimeSlot6_Clicked(object? sender, EventArgs e)
        {
            _TimeSlot = ButtonTimeSlot6.Text;
            SetButtonHighlight((sender as Button) ?? new Button());
        }

        private void ButtonTimeSlot7_Clicked(object? sender, EventArgs e)
        {
            _TimeSlot = ButtonTimeSlot7.Text;
            SetButtonHighlight((sender as Button) ?? new Button());
        }

        private void ButtonTimeSlot8_Clicked(object? sender, EventArgs e)
        {
            _TimeSlot = ButtonTimeSlot8.Text;
            SetButtonHighlight((sender as Button) ?? new Button());
        }

        /// <summary>
        /// Changes only border width and color on all eight buttons; _TimeSlot is left as it is.
        /// </summary>
        private void ResetToDefault()
        {
            // Reset alle knoppen naar normale stijl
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

        private void SetButtonHighlight(Button b)
        {
            if (b == null)
            {
                ResetToDefault();
                return;
            }

            // A border width of 4 marks the selected button, so it must be read before the reset
            // wipes it. Example: with slot 3 selected, clicking slot 3 gives true, every border
            // goes to 0 and no event fires. Clicking slot 5 instead gives false, so slot 3 is
            // cleared and slot 5 turns green.
            bool wasSelected = b.BorderWidth == 4;
            // Resetting first keeps at most one button highlighted.
            ResetToDefault();

            if (wasSelected)
            {
                b.BorderWidth = 0;
                b.BorderColor = null;
                return;
            }
            else
            {
                b.BorderWidth = 4;
                b.BorderColor = Colors.Green;
            }

            // The event fires on select, not on deselect, and the text passed is always the
            // pressed button's slot text, never empty.
            var handler = TimeSelected;

            // Copying the delegate to a local first means the null check and the call see the same
            // subscriber list.
            if (handler == null)
                return;

            handler(this, _TimeSlot);
        }
    }
}
