/*
 * A MAUI grid of six discipline buttons that behave as a single-select toggle group. Every click
 * handler passes its button to SetButtonHighlight, which clears all six borders and then either
 * highlights the clicked button in green or leaves everything cleared if it was already
 * highlighted. It then raises DisciplineSelected with that button's text.
 */
namespace PrinoVex.TrainingRegister.Controls {

    public partial class SmallRifleDisciplineControle : global::Microsoft.Maui.Controls.Grid {
        /// <summary>
        /// Raised after every click, whether the click selected or cleared a button; the string is
        /// the clicked button's Text in both cases.
        /// </summary>
        public event SmallRifleDisciplineControle.DisciplineSelectedHandler DisciplineSelected;

        public delegate void DisciplineSelectedHandler(SmallRifleDisciplineControle source, string discipline);

        public SmallRifleDisciplineControle() {
            InitializeComponent();
        }

        private void ButtonDiscipline1_Clicked(object sender, global::System.EventArgs e) {
            // If the sender is not a Button, a new detached Button is used instead, so the six
            // buttons are only cleared and the event carries that button's Text.
            SetButtonHighlight(sender as global::Microsoft.Maui.Controls.Button ?? new global::Microsoft.Maui.Controls.Button());
        }

        private void ButtonDiscipline2_Clicked(object sender, global::System.EventArgs e) {
            SetButtonHighlight(sender as global::Microsoft.Maui.Controls.Button ?? new global::Microsoft.Maui.Controls.Button());
        }

        private void ButtonDiscipline3_Clicked(object sender, global::System.EventArgs e) {
            SetButtonHighlight(sender as global::Microsoft.Maui.Controls.Button ?? new global::Microsoft.Maui.Controls.Button());
        }

        private void ButtonDiscipline4_Clicked(object sender, global::System.EventArgs e) {
            SetButtonHighlight(sender as global::Microsoft.Maui.Controls.Button ?? new global::Microsoft.Maui.Controls.Button());
        }

        private void ButtonDiscipline5_Clicked(object sender, global::System.EventArgs e) {
            SetButtonHighlight(sender as global::Microsoft.Maui.Controls.Button ?? new global::Microsoft.Maui.Controls.Button());
        }

        private void ButtonDiscipline6_Clicked(object sender, global::System.EventArgs e) {
            SetButtonHighlight(sender as global::Microsoft.Maui.Controls.Button ?? new global::Microsoft.Maui.Controls.Button());
        }

        private void SetButtonHighlight(global::Microsoft.Maui.Controls.Button button) {
            // The state has to be read before the reset below, because the reset also sets this
            // button's width to 0. A border width of exactly 4 is the only record of which button
            // is selected.
            bool wasSelected = button.BorderWidth == 4d;

            this.ButtonDiscipline1.BorderWidth = 0d;
            this.ButtonDiscipline1.BorderColor = null;
            this.ButtonDiscipline2.BorderWidth = 0d;
            this.ButtonDiscipline2.BorderColor = null;
            this.ButtonDiscipline3.BorderWidth = 0d;
            this.ButtonDiscipline3.BorderColor = null;
            this.ButtonDiscipline4.BorderWidth = 0d;
            this.ButtonDiscipline4.BorderColor = null;
            this.ButtonDiscipline5.BorderWidth = 0d;
            this.ButtonDiscipline5.BorderColor = null;
            this.ButtonDiscipline6.BorderWidth = 0d;
            this.ButtonDiscipline6.BorderColor = null;

            // For example, clicking a highlighted button 3 leaves no button highlighted, and
            // clicking it again gives it a 4-wide green border.
            if (wasSelected) {
                button.BorderWidth = 0d;
                button.BorderColor = null;
            }
            else {
                button.BorderWidth = 4d;
                button.BorderColor = global::Microsoft.Maui.Graphics.Colors.Green;
            }

            // Subscribers run synchronously here, after the borders have been updated.
            DisciplineSelected?.Invoke(this, button.Text);
        }
    }
}
