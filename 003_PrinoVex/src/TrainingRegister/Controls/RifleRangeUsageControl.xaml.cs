/*
 * Provides a grid of eight range buttons in which clicking one toggles a green border on it,
 * clears the borders on the rest, and reports the range number. Each click handler maps its button
 * to a fixed number from 1 to 8 and passes the clicked button to the shared highlight method. The
 * only selection state is each button's border width.
 */
using System;

namespace PrinoVex.TrainingRegister.Controls
{
    public partial class RifleRangeUsageControl : Grid
    {
        /// <summary>
        /// rangeNumber is the fixed 1–8 value of the clicked button. It is sent whether the click
        /// selected or deselected that button.
        /// </summary>
        public delegate void RifleRangeSelectedHandler(RifleRangeUsageControl source, int rangeNumber);

        public event RifleRangeSelectedHandler? HandlerRiffleRangeSelected;

        public RifleRangeUsageControl()
        {
            InitializeComponent();
        }

        private void SetButtonHighlight(int rangeNumber, Button button)
        {
            // Read before the reset below, because afterwards every button has width 0 and each
            // click would look like a new selection.
            var wasSelected = 4 == button.BorderWidth;
            ButtonRange1.BorderWidth = 0;
            ButtonRange1.BorderColor = null;
            ButtonRange2.BorderWidth = 0;
            ButtonRange2.BorderColor = null;
            ButtonRange3.BorderWidth = 0;
            ButtonRange3.BorderColor = null;
            ButtonRange4.BorderWidth = 0;
            ButtonRange4.BorderColor = null;
            ButtonRange5.BorderWidth = 0;
            ButtonRange5.BorderColor = null;
            ButtonRange6.BorderWidth = 0;
            ButtonRange6.BorderColor = null;
            ButtonRange7.BorderWidth = 0;
            ButtonRange7.BorderColor = null;
            ButtonRange8.BorderWidth = 0;
            ButtonRange8.BorderColor = null;

            // Clicking range 3 twice: on the first click the width is 0, so the button is set to 4
            // and green. On the second click wasSelected is true, so every button ends at 0.
            if (wasSelected)
            {
                button.BorderWidth = 0;
                button.BorderColor = null;
            }
            else
            {
                button.BorderWidth = 4;
                button.BorderColor = Colors.Green;
            }

            // Copying to a local means a subscriber removed between the null check and the call
            // cannot cause a null invocation.
            var res = HandlerRiffleRangeSelected;
            if (res != null)
            {
                res(this, rangeNumber);
            }
        }

        private void ButtonRange1_Clicked(object? sender, EventArgs e)
        {
            // If sender is not a Button, a detached new Button is passed instead. All visible
            // borders are then cleared and the event still fires with 1.
            SetButtonHighlight(1, sender as Button ?? new Button());
        }

        private void ButtonRange2_Clicked(object? sender, EventArgs e)
        {
            SetButtonHighlight(2, sender as Button ?? new Button());
        }

        private void ButtonRange3_Clicked(object? sender, EventArgs e)
        {
            SetButtonHighlight(3, sender as Button ?? new Button());
        }

        private void ButtonRange4_Clicked(object? sender, EventArgs e)
        {
            SetButtonHighlight(4, sender as Button ?? new Button());
        }

        private void ButtonRange5_Clicked(object? sender, EventArgs e)
        {
            SetButtonHighlight(5, sender as Button ?? new Button());
        }

        private void ButtonRange6_Clicked(object? sender, EventArgs e)
        {
            SetButtonHighlight(6, sender as Button ?? new Button());
        }

        private void ButtonRange7_Clicked(object? sender, EventArgs e)
        {
            SetButtonHighlight(7, sender as Button ?? new Button());
        }

        private void ButtonRange8_Clicked(object? sender, EventArgs e)
        {
            SetButtonHighlight(8, sender as Button ?? new Button());
        }
    }
}
