/*
 * Shows thirteen preset caliber buttons that work as a single-choice toggle group, plus a custom
 * caliber entry with a save button. Tapping a preset clears every border, gives that button a
 * green border of width 4 and hides the custom entry. Tapping the highlighted preset again clears
 * it and shows the entry. Each tap raises CaliberSelected with the button's text and type. Save
 * raises it with the entry text instead. Which preset is selected is kept only in the buttons'
 * border widths.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using PrinoVex.GunCage.Controls;
using PrinoVex.Models;
using Syncfusion.Maui.Core;

namespace PrinoVex.TrainingRegister.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RifleCaliberSelectionControl : Grid
    {
        public RifleCaliberSelectionControl()
        {
            InitializeComponent();

            // Once the XAML elements exist, the save button is shown whatever visibility the
            // markup gave it.
            if (ButtonSave != null)
            {
                ButtonSave.IsVisible = true;
            }
        }

        /// <summary>
        /// The handler gets the raising control, so one handler can serve several instances of this
        /// control.
        /// </summary>
        public delegate void CaliberSelectedHandler(RifleCaliberSelectionControl source, string caliber, EnumCaliberType caliberType);

        public event CaliberSelectedHandler? CaliberSelected;
                       
        /// <summary>
        /// Each click handler ignores sender and passes its own fixed button, so the pairing of
        /// handler and button depends on the XAML wiring.
        /// </summary>
        private void ButtonCaliber1_Clicked(object sender, EventArgs e)
        {
            SetButtonHighlight(ButtonCaliber1);
        }

        private void ButtonCaliber2_Clicked(object sender, EventArgs e)
        {
            SetButtonHighlight(ButtonCaliber2);
        }

        private void ButtonCaliber3_Clicked(object sender, EventArgs e)
        {
            SetButtonHighlight(ButtonCaliber3);
        }

        private void ButtonCaliber4_Clicked(object sender, EventArgs e)
        {
            SetButtonHighlight(ButtonCaliber4);
        }

        private void ButtonCaliber5_Clicked(object sender, EventArgs e)
        {
            SetButtonHighlight(ButtonCaliber5);
        }

        private void ButtonCaliber6_Clicked(object sender, EventArgs e)
        {
            SetButtonHighlight(ButtonCaliber6);
        }

        private void ButtonCaliber7_Clicked(object sender, EventArgs e)
        {
            SetButtonHighlight(ButtonCaliber7);
        }

        private void ButtonCaliber8_Clicked(object sender, EventArgs e)
        {
            SetButtonHighlight(ButtonCaliber8);
        }

        private void ButtonCaliber9_Clicked(object sender, EventArgs e)
        {
            SetButtonHighlight(ButtonCaliber9);
        }

        private void ButtonCaliber10_Clicked(object sender, EventArgs e)
        {
            SetButtonHighlight(ButtonCaliber10);
        }

        private void ButtonCaliber11_Clicked(object sender, EventArgs e)
        {
            SetButtonHighlight(ButtonCaliber11);
        }

        private void ButtonCaliber12_Clicked(object sender, EventArgs e)
        {
            SetButtonHighlight(ButtonCaliber12);
        }

        private void ButtonCaliber13_Clicked(object sender, EventArgs e)
        {
            SetButtonHighlight(ButtonCaliber13);
        }

        private void ButtonSave_Clicked(object sender, EventArgs e)
        {
            // Typed custom text is always reported as large_caliber and is passed on without any
            // check.
            CaliberSelected?.Invoke(this, CustomCaliberCtrl.Text, EnumCaliberType.large_caliber);
        }

        private void ResetToDefault()
        {
            // Clears all thirteen presets, so SetButtonHighlight can apply its own choice on a
            // blank group.
            ButtonCaliber1.BorderWidth = 0;
            ButtonCaliber1.BorderColor = null;
            ButtonCaliber2.BorderWidth = 0;
            ButtonCaliber2.BorderColor = null;
            ButtonCaliber3.BorderWidth = 0;
            ButtonCaliber3.BorderColor = null;
            ButtonCaliber4.BorderWidth = 0;
            ButtonCaliber4.BorderColor = null;
            ButtonCaliber5.BorderWidth = 0;
            ButtonCaliber5.BorderColor = null;
            ButtonCaliber6.BorderWidth = 0;
            ButtonCaliber6.BorderColor = null;
            ButtonCaliber7.BorderWidth = 0;
            ButtonCaliber7.BorderColor = null;
            ButtonCaliber8.BorderWidth = 0;
            ButtonCaliber8.BorderColor = null;
            ButtonCaliber9.BorderWidth = 0;
            ButtonCaliber9.BorderColor = null;
            ButtonCaliber10.BorderWidth = 0;
            ButtonCaliber10.BorderColor = null;
            ButtonCaliber11.BorderWidth = 0;
            ButtonCaliber11.BorderColor = null;
            ButtonCaliber12.BorderWidth = 0;
            ButtonCaliber12.BorderColor = null;
            ButtonCaliber13.BorderWidth = 0;
            ButtonCaliber13.BorderColor = null;
        }

        private void SetButtonHighlight(ButtonCaliber button)
        {
            // Selection is read from the border alone: a width of 4 means selected and any other
            // width counts as unselected.
            bool wasSelected = button.BorderWidth == 4;
            // Resetting every button first keeps at most one preset highlighted.
            ResetToDefault();

            // A second tap on the same preset toggles it off. For example, if button 3 has width 4
            // and is tapped, all widths end at 0 and the custom entry appears.
            if (wasSelected)
            {
                button.BorderWidth = 0;
                button.BorderColor = null;

                CustomCaliberCtrl.IsVisible = true;
            }
            else
            {
                // A newly chosen preset hides the custom entry, since a preset now supplies the
                // caliber.
                button.BorderWidth = 4;
                button.BorderColor = Colors.Green;

                CustomCaliberCtrl.IsVisible = false;
            }

            // This runs in both branches, so a deselect still reports the button's text and type.
            CaliberSelected?.Invoke(this, button.Text, button.CaliberType);
        }
    }
}
