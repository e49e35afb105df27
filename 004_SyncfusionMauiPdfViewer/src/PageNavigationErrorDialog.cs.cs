/*
 * Builds and runs the message dialog shown when page navigation fails. The constructor leaves the
 * title empty, fixes the width at 312, puts a word-wrapping description label in the body and a
 * single localized OK button in the footer. SetContent fills in the title and description before
 * the dialog is shown. Clicking OK passes the button to ResetButtonStyleOnClose and then closes
 * the dialog, and OnClose clears both texts. Two styling paths share the same controls:
 * ApplyStyleForButtons copies values from MessageDialogSettings, and ApplyLiquidGlassStyle uses
 * fixed constants. Where both set the same property, such as close-button visibility, header row
 * height or corner radius, the one called last decides.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui;
namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents a dialog for handling page navigation errors.
    /// </summary>
    internal class PageNavigationErrorDialog : DialogBase
    {
        #region Fields

        /// <summary>
        /// Displays specific details about the cause of the page navigation failure.
        /// </summary>
        private Label? DescriptionLabel;

        /// <summary>
        /// Button that closes the dialog.
        /// </summary>
        private MaterialButton? okButton;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the theme settings applied to the dialog.
        /// </summary>
        internal MessageDialogThemeSettings? MessageDialogSettings { get; set; }

        #endregion
        #region Methods

        /// <summary>
        /// Does nothing unless MessageDialogSettings has been assigned, so assign the settings
        /// before calling this. It styles the dialog grid, the close icon button, the OK button,
        /// the title and description labels, and the outer border container from that one settings
        /// object.
        /// </summary>
        internal void ApplyStyleForButtons()
        {
            if (MessageDialogSettings != null)
            {
                if (this.Dialog != null)
                {
                    this.Dialog.BackgroundColor = MessageDialogSettings.DialogBackgroundColor;
                    // An Auto header row sizes to its content and undoes the fixed 32 set by
                    // ApplyLiquidGlassStyle. This indexing assumes the Dialog grid has at least
                    // one row definition.
                    this.Dialog.RowDefinitions[0].Height = GridLength.Auto;
                }

                // The pattern match skips this block when CloseButton is null or is not a
                // MaterialIconButton.
                if (this.CloseButton is MaterialIconButton closeButton)
                {
                    closeButton.NormalBackgroundColor = MessageDialogSettings.CloseButtonBackgroundColor;
                    closeButton.HoverBackgroundColor = MessageDialogSettings.CloseButtonHoverBackgroundColor;
                    closeButton.PressedBackgroundColor = MessageDialogSettings.CloseButtonPressedBackgroundColor;
                    closeButton.NormalBorderColor = MessageDialogSettings.CloseButtonIconBorderColor;
                    closeButton.HoverBorderColor = MessageDialogSettings.CloseButtonHoverIconBorderColor;
                    closeButton.PressedBorderColor = MessageDialogSettings.CloseButtonPressedIconBorderColor;
                    closeButton.NormalBorderThickness = MessageDialogSettings.CloseButtonIconBorderThickness;
                    closeButton.HoverBorderThickness = MessageDialogSettings.CloseButtonHoverIconBorderThickness;
                    closeButton.PressedBorderThickness = MessageDialogSettings.CloseButtonPressedIconBorderThickness;
                    closeButton.NormalTextColor = MessageDialogSettings.CloseButtonIconForegroundColor;
                    closeButton.HoverTextColor = MessageDialogSettings.CloseButtonHoverIconForegroundColor;
                    closeButton.PressedTextColor = MessageDialogSettings.CloseButtonPressedIconForegroundColor;
                    closeButton.NormalFontSize = MessageDialogSettings.CloseButtonFontSize;
                    // Turns the close button back on, which reverses the hiding done by
                    // ApplyLiquidGlassStyle.
                    closeButton.IsVisible = true;
                }

                // okButton is assigned by CreateOptions during construction, so this check fails
                // only if CreateTextButton returns a different MaterialButton subtype.
                if (okButton is MaterialTextButton textButton)
                {
                    textButton.NormalTextColor = MessageDialogSettings.OkButtonTextColor;
                    textButton.HoverTextColor = MessageDialogSettings.OkButtonHoverTextColor;
                    textButton.PressedTextColor = MessageDialogSettings.OkButtonPressedTextColor;
                    textButton.DisabledTextColor = MessageDialogSettings.OkButtonDisabledTextColor;
                    textButton.NormalBackgroundColor = MessageDialogSettings.OkButtonBackgroundColor;
                    textButton.HoverBackgroundColor = MessageDialogSettings.OkButtonHoverBackgroundColor;
                    textButton.PressedBackgroundColor = MessageDialogSettings.OkButtonPressedBackgroundColor;
                    textButton.DisabledBackgroundColor = MessageDialogSettings.OkButtonDisabledBackgroundColor;
                    textButton.NormalBorderColor = MessageDialogSettings.OkButtonBorderColor;
                    textButton.HoverBorderColor = MessageDialogSettings.OkButtonHoverBorderColor;
                    textButton.PressedBorderColor = MessageDialogSettings.OkButtonPressedBorderColor;
                    textButton.DisabledBorderColor = MessageDialogSettings.OkButtonDisabledBorderColor;
                    textButton.NormalBorderThickness = MessageDialogSettings.OkButtonBorderThickness;
                    textButton.HoverBorderThickness = MessageDialogSettings.OkButtonHoverBorderThickness;
                    textButton.PressedBorderThickness = MessageDialogSettings.OkButtonPressedBorderThickness;
                    textButton.DisabledBorderThickness = MessageDialogSettings.OkButtonDisabledBorderThickness;
                    textButton.NormalFontSize = MessageDialogSettings.OkButtonFontSize;
                    textButton.NormalCornerRadius = MessageDialogSettings.OkButtonCornerRadius;
                    // The button width is fixed at 86 no matter what the theme settings say.
                    textButton.WidthRequest = 86;
                }

                if (MessageDialogSettings != null)
                {
                    if (this.TitleLabel != null)
                    {
                        TitleLabel.FontSize = MessageDialogSettings.DialogTitleFontSize;
                        TitleLabel.TextColor = MessageDialogSettings.DialogTitleTextColor;
                    }

                    // DescriptionLabel is created in the constructor, so after construction this
                    // check normally passes.
                    if (this.DescriptionLabel != null)
                    {
                        DescriptionLabel.FontSize = MessageDialogSettings.DialogDescriptionFontSize;
                        DescriptionLabel.TextColor = MessageDialogSettings.DialogDescriptionTextColor;
                    }
                    // Corner radius can only be set when the stroke shape is a RoundRectangle. Any
                    // other shape keeps its own geometry.
                    if (this.BackgroundContent.StrokeShape is RoundRectangle roundRectangle)
                    {
                        roundRectangle.CornerRadius = MessageDialogSettings.DialogCornerRadius;
                    }

                    // The outer container takes DialogBorderColor as its fill. This is separate
                    // from DialogBackgroundColor, which was applied to the inner Dialog grid
                    // above.
                    this.BackgroundContent.BackgroundColor = MessageDialogSettings.DialogBorderColor;
                    this.BackgroundContent.StrokeThickness = MessageDialogSettings.DialogBorderThickness;
                }
            }
        }
        /// <summary>
        /// Applies a fixed look that ignores MessageDialogSettings. The grid and border become
        /// transparent, the header row is 32 high, the corners are rounded, and the close icon is
        /// hidden. The description label is not restyled here.
        /// </summary>
        internal void ApplyLiquidGlassStyle()
        {
            if (okButton is MaterialTextButton textButton)
            {
                textButton.NormalTextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;
                textButton.HoverTextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;
                textButton.PressedTextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;
                textButton.DisabledTextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;
                textButton.NormalBackgroundColor = LiquidGlassConstants.PrimaryFlatButtonBackgroundColor;
                textButton.HoverBackgroundColor = LiquidGlassConstants.PrimaryFlatButtonHoverColor;
                textButton.PressedBackgroundColor = LiquidGlassConstants.PrimaryFlatButtonBackgroundColor;
                textButton.DisabledBackgroundColor = LiquidGlassConstants.PrimaryFlatButtonBackgroundColor;
                textButton.NormalBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                textButton.HoverBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                textButton.PressedBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                textButton.DisabledBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                textButton.NormalBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                textButton.HoverBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                textButton.PressedBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                textButton.DisabledBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                // The font size assigned from the constant here is replaced by the literal 16 two
                // lines below, so 16 is what stays in effect.
                textButton.NormalFontSize = LiquidGlassConstants.ButtonFontSize;
                textButton.NormalCornerRadius = 24;
                textButton.NormalFontSize = 16;
            }
            if (this.Dialog != null)
            {
                this.Dialog.BackgroundColor = Colors.Transparent;
                // The header row height is fixed at 32, unlike the Auto height used by
                // ApplyStyleForButtons.
                this.Dialog.RowDefinitions[0].Height = 32;
            }
            if (TitleLabel != null)
            {
                TitleLabel.FontSize = 16;
            }
            if (this.BackgroundContent.StrokeShape is RoundRectangle roundRectangle)
            {
                roundRectangle.CornerRadius = 34;
            }

            // A transparent fill plus zero stroke thickness removes the visible border, so only
            // the content and buttons are drawn.
            this.BackgroundContent.BackgroundColor = Colors.Transparent;
            this.BackgroundContent.StrokeThickness = 0;
            if (this.CloseButton != null)
            {
                // Hiding the close icon leaves the OK button as the visible control for dismissing
                // the dialog.
                this.CloseButton.IsVisible = false;
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="PageNavigationErrorDialog"/> class.
        /// </summary>
        internal PageNavigationErrorDialog()
        {
            // The title stays empty until SetContent supplies one.
            this.Title = "";

            if (this.Dialog != null)
            {
                // This width matches the description label's MaximumWidthRequest of 312, so
                // wrapped text fits the dialog.
                this.Dialog.WidthRequest = 312;
            }

            //Creates description label for navigation failure dialog.
            CreateDescription();

            //Adds description to body of Page navigation dialog.
            this.AddBody(DescriptionLabel);

            //Creates ok button and add to footer section of navigation dialog.
            this.AddFooterOptions(this.CreateOptions(), new Thickness());
        }

        #endregion
        #region Methods

        /// <summary>
        ///  Sets specific details about the cause of the page navigation failure.
        /// </summary>
        /// <param name="title">The title text.</param>
        /// <param name="description">The description text.</param>
        internal void SetContent(string title, string description)
        {
            // Call this before showing the dialog each time, because OnClose clears both the title
            // and the description.
            this.Title = title;
            if (this.DescriptionLabel != null)
            {
                this.DescriptionLabel.Text = description;
                // Reapplies the label's accessibility settings, with no heading level, whenever
                // new description text is set.
                DescriptionLabel.SetAccessibility("", "", SemanticHeadingLevel.None);
            }
        }

        #region Description

        /// <summary>
        /// Creates  Description for navigation failure dialog.
        /// </summary>
        private void CreateDescription()
        {
            // Word wrap combined with a maximum width of 312 makes long messages break into lines
            // instead of widening the dialog. LineHeight 1.25 is a multiplier on the font's line
            // spacing. Turning off font auto scaling keeps the text size independent of the system
            // text-size setting. The constructor must run this before AddBody, or AddBody would
            // receive a null label.
            this.DescriptionLabel = new Label()
            {
                MaximumWidthRequest = 312,
                LineHeight = 1.25,
                FontAutoScalingEnabled = false,
                LineBreakMode = LineBreakMode.WordWrap
            };
        }

        #endregion
        #region Close Button

        /// <summary>
        /// This method is invoked when CloseButton clicks.
        /// </summary>
        /// <param name="sender">The PageNavigationErrorDialog.</param>
        /// <param name="e">The EventArgs.</param>
        private void CloseButton_Clicked(object? sender, EventArgs e)
        {
            // The sender is the OK button, because that is the only control this handler is
            // attached to.
            ResetButtonStyleOnClose(sender);
            this.Close();
        }

        #endregion

        #region CreateOptions

        /// <summary>
        /// Creates the ok button.
        /// </summary>
        /// <returns>A list of options.</returns>
        private List<MaterialButton> CreateOptions()
        {
            // The caption is looked up as the localized string for the key "Ok".
            this.okButton = this.CreateTextButton(SfPdfViewerResources.GetLocalizedString("Ok"));
            this.okButton.FontAutoScalingEnabled = false;
            // Spaces are removed from the dialog name plus a suffix to build the automation id.
            // For example, a Name of "Nav Error" gives "NavErrorOkButton". A null Name
            // concatenates as empty, which gives "OkButton".
            var automationId = (this.Name + "OkButton").Replace(" ", "");
            this.okButton.AutomationId = automationId;
            // CreateOptions runs once from the constructor, so the handler is attached exactly
            // once.
            this.okButton.Clicked += CloseButton_Clicked;
            // AddFooterOptions takes a list, so the single button is wrapped in a one-element
            // list.
            List<MaterialButton> button = new List<MaterialButton>() { this.okButton };
            return button;
        }

        #endregion

        #region Close

        /// <summary>
        /// This method is invoked when closing the dialog options.
        /// </summary>
        protected override void OnClose()
        {
            // Clearing the title and description before base.OnClose stops text from a previous
            // error showing the next time the dialog opens.
            this.Title = "";
            if (this.DescriptionLabel != null)
                this.DescriptionLabel.Text = "";
            base.OnClose();
        }

        #endregion

        internal void SetLiquidGlassEffect(bool isEffectEnable)
        {

        }

#endregion
    }
}
