/*
 * Six range buttons act as a single-choice toggle: each click handler passes its fixed range
 * number and its button to SetButtonHighlight, which clears every border, highlights the clicked
 * button unless it already was, then raises HandgunRangeSelected. Border width is the only
 * selection state.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace PrinoVex.TrainingRegister.Controls
{
    public partial class HandgunRangeUsageControl : Grid
    {
        /// <summary>
        /// Subscribers get this control and a range number from 1 to 6.
        /// </summary>
        public delegate void HandgunRangeSelectedHandler(HandgunRangeUsageControl source, int rangeNumber);

        public event HandgunRangeSelectedHandler? HandgunRangeSelected;

        public HandgunRangeUsageControl()
        {
            InitializeComponent();
        }

        private void ButtonRange1_Clicked(object? sender, EventArgs e)
        {
            // A non-Button sender becomes a detached new button that counts as unhighlighted, so
            // all six real buttons end up cleared.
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

        private void SetButtonHighlight(int rangeNumber, Button button)
        {
            // Read before the reset, which would otherwise make it always false; clicking range 3
            // twice highlights it, then clears it.
            bool isHighlighted = (4.0 == button.BorderWidth);
            ButtonRange1.BorderWidth = 0.0;
            ButtonRange1.BorderColor = null;
            ButtonRange2.BorderWidth = 0.0;
            ButtonRange2.BorderColor = null;
            ButtonRange3.BorderWidth = 0.0;
            ButtonRange3.BorderColor = null;
            ButtonRange4.BorderWidth = 0.0;
            ButtonRange4.BorderColor = null;
            ButtonRange5.BorderWidth = 0.0;
            ButtonRange5.BorderColor = null;
            ButtonRange6.BorderWidth = 0.0;
            ButtonRange6.BorderColor = null;

            if (isHighlighted)
            {
                button.BorderWidth = 0.0;
                button.BorderColor = null;
            }
            else
            {
                // Must stay equal to the width tested above, or a second click would no longer
                // clear the highlight.
                button.BorderWidth = 4.0;
                button.BorderColor = Colors.Green;
            }

            // Raised when unhighlighting too, with the same number; the local copy guards against
            // unsubscription between the check and the call.
            HandgunRangeSelectedHandler? handgunRangeSelected = HandgunRangeSelected;
            if (handgunRangeSelected != null)
            {
                handgunRangeSelected(this, rangeNumber);
            }
        }
    }
}
