/*
 * Turns five discipline buttons into a single-choice toggle group that reports each click to
 * subscribers. Each click handler funnels into SetButtonHighlight, which clears all borders
 * through ResetToDefault and then gives the clicked button a green 4-wide border unless it already
 * had one. The border width is the only selection state, so Reset clears the selection.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace PrinoVex.TrainingRegister.Controls
{
    public partial class SmallHandgunDisciplineControle : Grid
    {
        public delegate void DisciplineSelectedHandler(SmallHandgunDisciplineControle source, string discipline);

        /// <summary>
        /// Raised after every click, whether the button became selected or deselected, with the
        /// clicked button's text as the discipline.
        /// </summary>
        public event DisciplineSelectedHandler DisciplineSelected;

        public SmallHandgunDisciplineControle()
        {
            InitializeComponent();
        }

        public void Reset()
        {
            this.ResetToDefault();
        }

        private void ButtonDiscipline1_Clicked(object? sender, EventArgs e)
        {
            // A sender that is not a Button is replaced by a detached Button, so all five borders
            // are cleared and the event still fires.
            this.SetButtonHighlight(sender as Button ?? new Button());
        }

        private void ButtonDiscipline2_Clicked(object? sender, EventArgs e)
        {
            this.SetButtonHighlight(sender as Button ?? new Button());
        }

        private void ButtonDiscipline3_Clicked(object? sender, EventArgs e)
        {
            this.SetButtonHighlight(sender as Button ?? new Button());
        }

        private void ButtonDiscipline4_Clicked(object? sender, EventArgs e)
        {
            this.SetButtonHighlight(sender as Button ?? new Button());
        }

        private void ButtonDiscipline5_Clicked(object? sender, EventArgs e)
        {
            this.SetButtonHighlight(sender as Button ?? new Button());
        }

        private void ResetToDefault()
        {
            this.ButtonDiscipline1.BorderWidth = 0;
            this.ButtonDiscipline1.BorderColor = null;
            this.ButtonDiscipline2.BorderWidth = 0;
            this.ButtonDiscipline2.BorderColor = null;
            this.ButtonDiscipline3.BorderWidth = 0;
            this.ButtonDiscipline3.BorderColor = null;
            this.ButtonDiscipline4.BorderWidth = 0;
            this.ButtonDiscipline4.BorderColor = null;
            this.ButtonDiscipline5.BorderWidth = 0;
            this.ButtonDiscipline5.BorderColor = null;
        }

        private void SetButtonHighlight(Button selectedButton)
        {
            // Read before ResetToDefault sets every width to 0. A button clicked at width 4 ends
            // with all five cleared, while one at width 0 ends at 4.
            bool wasSelected = 4 == selectedButton.BorderWidth;
            this.ResetToDefault();
            if (wasSelected)
            {
                selectedButton.BorderWidth = 0;
                selectedButton.BorderColor = null;
            }
            else
            {
                selectedButton.BorderWidth = 4;
                selectedButton.BorderColor = Colors.Green;
            }
            DisciplineSelected?.Invoke(this, selectedButton.Text);
        }
    }
}
