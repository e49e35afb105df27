/*
 * Lets the user mark at most one of eight time-slot buttons and reports the marked slot's text to
 * subscribers. A marked button gets a green border four wide. Each click handler stores its
 * button's text in a shared field, then calls the highlight routine. That routine clears every
 * border and then either marks the tapped button or, if it was already marked, leaves all of them
 * unmarked. ClearSelection empties the stored text and the borders without raising the event.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace PrinoVex.TrainingRegister.Controls
{
    public partial class TuesdayHandgunTimeSlotsControl : Grid
    {
        public TuesdayHandgunTimeSlotsControl()
        {
            InitializeComponent();
        }

        public delegate void TimeSelectedHandler(TuesdayHandgunTimeSlotsControl source, string timeSlot);
        public event TimeSelectedHandler TimeSelected;

        /// <summary>
        /// Holds the text of the last tapped button. It keeps that text after the button is
        /// unmarked and is emptied only by ClearSelection.
        /// </summary>
        private string _TimeSlot = "";

        // Helper to update button colors
        private void SetButtonHighlight(Button selected)
        {
            // This must be read before ResetToDefault, which zeroes every border; a width of
            // exactly 4 is the only sign of selection. If slot 3 is tapped twice, the first tap
            // sees 0, marks it and raises the event, and the second sees 4 and leaves everything
            // unmarked without raising it.
            var wasSelected = selected.BorderWidth == 4;
            ResetToDefault();

            if (wasSelected)
            {
                selected.BorderWidth = 0;
                selected.BorderColor = null;
                return;
            }
            else
            {
                selected.BorderWidth = 4;
                selected.BorderColor = Colors.Green;
            }

            // This fires when a slot is marked, not when it is unmarked, and passes the text of
            // the slot tapped.
            TimeSelected?.Invoke(this, _TimeSlot);
        }

        public void ButtonTimeSlot1_Clicked(object sender, EventArgs e)
        {
            _TimeSlot = ButtonTimeSlot1.Text;
            // When the sender is not a Button, a new detached Button is passed instead, so no
            // visible button is marked but the event still fires with this slot's text.
            SetButtonHighlight(sender as Button ?? new Button());
        }

        public void ButtonTimeSlot2_Clicked(object sender, EventArgs e)
        {
            _TimeSlot = ButtonTimeSlot2.Text;
            SetButtonHighlight(sender as Button ?? new Button());
        }

        public void ButtonTimeSlot3_Clicked(object sender, EventArgs e)
        {
            _TimeSlot = ButtonTimeSlot3.Text;
            SetButtonHighlight(sender as Button ?? new Button());
        }

        public void ButtonTimeSlot4_Clicked(object sender, EventArgs e)
        {
            _TimeSlot = ButtonTimeSlot4.Text;
            SetButtonHighlight(sender as Button ?? new Button());
        }

        public void ButtonTimeSlot5_Clicked(object sender, EventArgs e)
        {
            _TimeSlot = ButtonTimeSlot5.Text;
            SetButtonHighlight(sender as Button ?? new Button());
        }

        public void ButtonTimeSlot6_Clicked(object sender, EventArgs e)
        {
            _TimeSlot = ButtonTimeSlot6.Text;
            SetButtonHighlight(sender as Button ?? new Button());
        }

        public void ButtonTimeSlot7_Clicked(object sender, EventArgs e)
        {
            _TimeSlot = ButtonTimeSlot7.Text;
            SetButtonHighlight(sender as Button ?? new Button());
        }

        public void ButtonTimeSlot8_Clicked(object sender, EventArgs e)
        {
            _TimeSlot = ButtonTimeSlot8.Text;
            SetButtonHighlight(sender as Button ?? new Button());
        }

        public void ClearSelection()
        {
            _TimeSlot = string.Empty;
            ResetToDefault();
        }

        /// <summary>
        /// Uses the same zero width and null color as the unmarked state, which SetButtonHighlight
        /// relies on to tell marked from unmarked.
        /// </summary>
        private void ResetToDefault()
        {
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
    }
}
