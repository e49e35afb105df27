/*
 * Builds a dialog that asks whether to open a hyperlink's web address, and opens it in the system
 * browser when the user confirms. The constructor creates the description label and the Cancel and
 * Open buttons and hands them to the DialogBase body and footer. The caller supplies Uri and the
 * title and description text through SetContent, then applies one of two look-and-feel passes.
 * ApplyStyleForButtons copies values from HyperlinkSettings, while ApplyLiquidGlassStyle uses
 * fixed LiquidGlassConstants. Both button handlers end in Close, and OnClose then clears the title
 * and description text so the same instance can be shown again.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Shapes;
namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Uses the title label, close button, grid, border and footer stack supplied by DialogBase,
    /// and fills in only the body text and the two footer buttons.
    /// </summary>
    internal class HyperlinkDialog : DialogBase
    {
        /// <summary>
        /// Assigned once in CreateDescription during construction. It is shared by SetContent, the
        /// style passes and OnClose, which each still check it for null before use.
        /// </summary>
        private Label DescriptionLabel;

        /// <summary>
        /// Set in CreateOptions. The style passes change it only when the runtime type is
        /// MaterialTextButton.
        /// </summary>
        private MaterialButton openButton;

        private MaterialButton cancelButton;

        /// <summary>
        /// Theme values read by ApplyStyleForButtons. While this is null that method changes
        /// nothing.
        /// </summary>
        internal HyperlinkThemeSettings? HyperlinkSettings { get; set; } 

        /// <summary>
        /// The address launched by the Open button. SetContent does not assign it, so the caller
        /// must set it separately, and OnClose leaves it as is.
        /// </summary>
        internal string Uri { get; set; }

        /// <summary>
        /// CreateDescription must run before AddBody, since DescriptionLabel is null until then.
        /// CreateOptions also fills the button fields that the style methods later read.
        /// </summary>
        internal HyperlinkDialog()
        {
            CreateDescription();
            AddBody(DescriptionLabel);
            AddFooterOptions(CreateOptions(), new Thickness(0));
        }

        /// <summary>
        /// Applies the themed colors, borders, font sizes and corner radii for the Normal, Hover,
        /// Pressed and Disabled states of each button, then styles the title, description, dialog
        /// and footer. Only properties set on both paths are overwritten when this runs after
        /// ApplyLiquidGlassStyle. The grid's first row height set by that method stays as it was.
        /// </summary>
        internal void ApplyStyleForButtons()
        {
            // A single null check guards every step, so with no settings the dialog keeps its
            // construction-time look.
            if (HyperlinkSettings != null)
            {
                if (openButton is MaterialTextButton clickOpenButton)
                {
                    clickOpenButton.NormalTextColor = HyperlinkSettings.OpenButtonTextColor;
                    clickOpenButton.HoverTextColor = HyperlinkSettings.OpenButtonHoverTextColor;
                    clickOpenButton.PressedTextColor = HyperlinkSettings.OpenButtonPressedTextColor;
                    clickOpenButton.DisabledTextColor = HyperlinkSettings.OpenButtonDisabledTextColor;
                    clickOpenButton.NormalBackgroundColor = HyperlinkSettings.OpenButtonBackgroundColor;
                    clickOpenButton.HoverBackgroundColor = HyperlinkSettings.OpenButtonHoverBackgroundColor;
                    clickOpenButton.PressedBackgroundColor = HyperlinkSettings.OpenButtonPressedBackgroundColor;
                    clickOpenButton.DisabledBackgroundColor = HyperlinkSettings.OpenButtonDisabledBackgroundColor;
                    clickOpenButton.NormalBorderColor = HyperlinkSettings.OpenButtonBorderColor;
                    clickOpenButton.HoverBorderColor = HyperlinkSettings.OpenButtonHoverBorderColor;
                    clickOpenButton.PressedBorderColor = HyperlinkSettings.OpenButtonPressedBorderColor;
                    clickOpenButton.DisabledBorderColor = HyperlinkSettings.OpenButtonDisabledBorderColor;
                    clickOpenButton.NormalBorderThickness = HyperlinkSettings.OpenButtonBorderThickness;
                    clickOpenButton.HoverBorderThickness = HyperlinkSettings.OpenButtonHoverBorderThickness;
                    clickOpenButton.PressedBorderThickness = HyperlinkSettings.OpenButtonPressedBorderThickness;
                    clickOpenButton.DisabledBorderThickness = HyperlinkSettings.OpenButtonDisabledBorderThickness;
                    clickOpenButton.NormalFontSize = HyperlinkSettings.OpenButtonFontSize;
                    clickOpenButton.NormalCornerRadius = HyperlinkSettings.OpenButtonCornerRadius;
                    // Size is fixed here regardless of theme, so this overrides the 91 and 114
                    // widths set in CreateOptions, giving both buttons a 91 by 40 size.
                    clickOpenButton.WidthRequest = 91;
                    clickOpenButton.HeightRequest = 40;
                }

                if (cancelButton is MaterialTextButton clickCancelButton)
                {
                    clickCancelButton.NormalTextColor = HyperlinkSettings.CancelButtonTextColor;
                    clickCancelButton.HoverTextColor = HyperlinkSettings.CancelButtonHoverTextColor;
                    clickCancelButton.PressedTextColor = HyperlinkSettings.CancelButtonPressedTextColor;
                    clickCancelButton.DisabledTextColor = HyperlinkSettings.CancelButtonDisabledTextColor;
                    clickCancelButton.NormalBackgroundColor = HyperlinkSettings.CancelButtonBackgroundColor;
                    clickCancelButton.HoverBackgroundColor = HyperlinkSettings.CancelButtonHoverBackgroundColor;
                    clickCancelButton.PressedBackgroundColor = HyperlinkSettings.CancelButtonPressedBackgroundColor;
                    clickCancelButton.DisabledBackgroundColor = HyperlinkSettings.CancelButtonDisabledBackgroundColor;
                    clickCancelButton.NormalBorderColor = HyperlinkSettings.CancelButtonBorderColor;
                    clickCancelButton.HoverBorderColor = HyperlinkSettings.CancelButtonHoverBorderColor;
                    clickCancelButton.PressedBorderColor = HyperlinkSettings.CancelButtonPressedBorderColor;
                    clickCancelButton.DisabledBorderColor = HyperlinkSettings.CancelButtonDisabledBorderColor;
                    clickCancelButton.NormalBorderThickness = HyperlinkSettings.CancelButtonBorderThickness;
                    clickCancelButton.HoverBorderThickness = HyperlinkSettings.CancelButtonHoverBorderThickness;
                    clickCancelButton.PressedBorderThickness = HyperlinkSettings.CancelButtonPressedBorderThickness;
                    clickCancelButton.DisabledBorderThickness = HyperlinkSettings.CancelButtonDisabledBorderThickness;
                    clickCancelButton.NormalFontSize = HyperlinkSettings.CancelButtonFontSize;
                    clickCancelButton.NormalCornerRadius = HyperlinkSettings.CancelButtonCornerRadius;
                    clickCancelButton.WidthRequest = 91;
                    clickCancelButton.HeightRequest = 40;
                }


                // The close button has no Disabled state values here. The visibility step turns it
                // back on if ApplyLiquidGlassStyle had hidden it.
                if (CloseButton is MaterialIconButton clickCloseButton)
                {

                    clickCloseButton.NormalBackgroundColor = HyperlinkSettings.CloseButtonBackgroundColor;
                    clickCloseButton.HoverBackgroundColor = HyperlinkSettings.CloseButtonHoverBackgroundColor;
                    clickCloseButton.PressedBackgroundColor = HyperlinkSettings.CloseButtonPressedBackgroundColor;
                    clickCloseButton.NormalBorderColor = HyperlinkSettings.CloseButtonIconBorderColor;
                    clickCloseButton.HoverBorderColor = HyperlinkSettings.CloseButtonHoverIconBorderColor;
                    clickCloseButton.PressedBorderColor = HyperlinkSettings.CloseButtonPressedIconBorderColor;
                    clickCloseButton.NormalBorderThickness = HyperlinkSettings.CloseButtonIconBorderThickness;
                    clickCloseButton.HoverBorderThickness = HyperlinkSettings.CloseButtonHoverIconBorderThickness;
                    clickCloseButton.PressedBorderThickness = HyperlinkSettings.CloseButtonPressedIconBorderThickness;
                    clickCloseButton.NormalTextColor = HyperlinkSettings.CloseButtonIconForegroundColor;
                    clickCloseButton.HoverTextColor = HyperlinkSettings.CloseButtonHoverIconForegroundColor;
                    clickCloseButton.PressedTextColor = HyperlinkSettings.CloseButtonPressedIconForegroundColor;
                    clickCloseButton.NormalFontSize = HyperlinkSettings.CloseButtonFontSize;
                    clickCloseButton.IsVisible = true;
                }

                if (TitleLabel != null)
                {
                    TitleLabel.FontSize = HyperlinkSettings.DialogTitleFontSize;
                    TitleLabel.TextColor = HyperlinkSettings.DialogTitleTextColor;
                    TitleLabel.WidthRequest = 200;
                }

                if (DescriptionLabel != null)
                {
                    DescriptionLabel.FontSize = HyperlinkSettings.DialogDescriptionFontSize;
                    DescriptionLabel.TextColor = HyperlinkSettings.DialogDescriptionTextColor;
                }
                if (Dialog != null)
                    Dialog.BackgroundColor = HyperlinkSettings.DialogBackgroundColor;

                // The corner radius is applied only when the border's stroke shape is a
                // RoundRectangle, and the setting is cast to CornerRadius for it. The background
                // and stroke thickness below are set either way.
                if (BackgroundContent.StrokeShape is RoundRectangle clickRoundRect)
                    clickRoundRect.CornerRadius = (CornerRadius)HyperlinkSettings.DialogCornerRadius;
                BackgroundContent.BackgroundColor = HyperlinkSettings.DialogBorderColor;
                BackgroundContent.StrokeThickness = HyperlinkSettings.DialogBorderThickness;

                // Themed layout puts the footer buttons 8 units apart, aligned to the end of the
                // row.
                if (stackLayout != null)
                {
                    stackLayout.Spacing = 8;
                    stackLayout.HorizontalOptions = LayoutOptions.End;
                }
            }
        }

        /// <summary>
        /// Restyles the dialog with fixed LiquidGlassConstants and does not depend on
        /// HyperlinkSettings. Open becomes the primary filled button and Cancel the flat secondary
        /// one, and every state shares one stroke color and thickness.
        /// </summary>
        internal void ApplyLiquidGlassStyle()
        {
            if (openButton is MaterialTextButton openBtn)
            {
                openBtn.NormalTextColor = LiquidGlassConstants.PrimaryButtonTextColor;
                openBtn.HoverTextColor = LiquidGlassConstants.PrimaryButtonTextColor;
                openBtn.PressedTextColor = LiquidGlassConstants.PrimaryButtonTextColor;
                openBtn.DisabledTextColor = LiquidGlassConstants.PrimaryButtonTextColor;
                openBtn.NormalBackgroundColor = LiquidGlassConstants.PrimaryButtonBackgroundColor;
                openBtn.HoverBackgroundColor = LiquidGlassConstants.PrimaryButtonHoverColor;
                openBtn.PressedBackgroundColor = LiquidGlassConstants.PrimaryButtonBackgroundColor;
                openBtn.DisabledBackgroundColor = LiquidGlassConstants.PrimaryButtonBackgroundColor;
                openBtn.NormalBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                openBtn.HoverBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                openBtn.PressedBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                openBtn.DisabledBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                openBtn.NormalBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                openBtn.HoverBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                openBtn.PressedBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                openBtn.DisabledBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                // Radius 20 with the widths below gives rounded buttons that ignore theme values.
                // No HeightRequest is set, so any height from an earlier ApplyStyleForButtons call
                // remains.
                openBtn.NormalCornerRadius = 20;
                openBtn.NormalFontSize = LiquidGlassConstants.ButtonFontSize;
                openBtn.WidthRequest = 125;
            }

            if (cancelButton is MaterialTextButton cancelBtn)
            {
                cancelBtn.NormalTextColor = LiquidGlassConstants.SecondaryFlatButtonTextColor;
                cancelBtn.HoverTextColor = LiquidGlassConstants.SecondaryFlatButtonTextColor;
                cancelBtn.PressedTextColor = LiquidGlassConstants.SecondaryFlatButtonTextColor;
                cancelBtn.DisabledTextColor = LiquidGlassConstants.SecondaryFlatButtonTextColor;
                cancelBtn.NormalBackgroundColor = LiquidGlassConstants.SecondaryFlatButtonBackgroundColor;
                cancelBtn.HoverBackgroundColor = LiquidGlassConstants.SecondaryFlatButtonHoverColor;
                cancelBtn.PressedBackgroundColor = LiquidGlassConstants.SecondaryFlatButtonBackgroundColor;
                cancelBtn.DisabledBackgroundColor = LiquidGlassConstants.SecondaryFlatButtonDisabledColor;
                cancelBtn.NormalBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                cancelBtn.HoverBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                cancelBtn.PressedBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                cancelBtn.DisabledBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                cancelBtn.NormalBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                cancelBtn.HoverBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                cancelBtn.PressedBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                cancelBtn.DisabledBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                cancelBtn.NormalFontSize = LiquidGlassConstants.ButtonFontSize;
                cancelBtn.NormalCornerRadius = 20;
                cancelBtn.WidthRequest = 124.5;
            }

            if (TitleLabel != null)
                TitleLabel.FontSize = 16;

            // Hidden on this path only. ApplyStyleForButtons sets IsVisible back to true.
            if (CloseButton != null)
                CloseButton.IsVisible = false;

            if (Dialog != null)
            {
                Dialog.BackgroundColor = Colors.Transparent;
                // Assumes the grid has at least one row definition, otherwise indexing row 0
                // throws. The title row is pinned to 32 units.
                Dialog.RowDefinitions[0].Height = new GridLength(32);
            }

            BackgroundContent.BackgroundColor = Colors.Transparent;

            if (stackLayout != null)
            {
                // The footer is centered with 16 units of spacing, compared with 8 units aligned
                // to the end in the themed pass.
                stackLayout.Spacing = 16;
                stackLayout.HorizontalOptions = LayoutOptions.Center;
            }
        }

        /// <summary>
        /// Sets only the visible text and never touches Uri.
        /// </summary>
        internal void SetContent(string title, string description)
        {
            Title = title;
            if (DescriptionLabel != null)
            {
                // The description is appended directly to the localized prompt with no separator
                // added. For example, a description of "example.com" becomes the prompt string
                // followed immediately by "example.com".
                DescriptionLabel.Text = SfPdfViewerResources.GetLocalizedString("CanOpenWebPage") + description;
            }
        }

        /// <summary>
        /// Width is kept between 240 and 312 with word wrapping, so long addresses wrap onto more
        /// lines instead of widening the dialog. Auto-scaling is off, so the size 14 font stays
        /// fixed.
        /// </summary>
        private void CreateDescription()
        {
            DescriptionLabel = new Label()
            {
                MinimumWidthRequest = 240,
                MaximumWidthRequest = 312,
                LineHeight = 1.25,
                FontSize = 14,
                FontAutoScalingEnabled = false,
                TextColor = Color.FromRgba("#49454F"),
                LineBreakMode = LineBreakMode.WordWrap,
            };
        }

        /// <summary>
        /// Cancel is listed before Open, and that list order is what AddFooterOptions receives.
        /// Automation ids are derived from the dialog's Name so UI tests can find each button.
        /// </summary>
        private List<MaterialButton> CreateOptions()
        {
            cancelButton = CreateTextButton(SfPdfViewerResources.GetLocalizedString("Cancel"));
            cancelButton.WidthRequest = 114;
            cancelButton.LineBreakMode = LineBreakMode.TailTruncation;
            cancelButton.FontAutoScalingEnabled = false;
            string cancelButtonId = CreateAutomationId("CancelButton");
            cancelButton.AutomationId = cancelButtonId;
            // The handlers are attached to Released, so the action fires when the press ends
            // rather than on first touch.
            cancelButton.Released += CancelButton_Clicked;
            openButton = CreateTextButton(SfPdfViewerResources.GetLocalizedString("Open"));
            openButton.WidthRequest = 91;
            openButton.LineBreakMode = LineBreakMode.TailTruncation;
            openButton.FontAutoScalingEnabled = false;
            string openButtonId = CreateAutomationId("OpenButton");
            openButton.AutomationId = openButtonId;
            openButton.Released += OpenButton_Clicked;
            List<MaterialButton> options = new List<MaterialButton>() { cancelButton, openButton };
            return options;
        }

        /// <summary>
        /// Requests the browser launch and closes the dialog without waiting for the launch to
        /// finish.
        /// </summary>
        private void OpenButton_Clicked(object sender, EventArgs e)
        {
            // An empty or null Uri skips the launch, but the dialog still closes.
            if (!string.IsNullOrEmpty(Uri))
            {
                Browser.Default.OpenAsync(Uri, BrowserLaunchMode.SystemPreferred);
            }

            // The sender's style is reset before Close so the button does not keep its pressed
            // look when the dialog is shown again.
            ResetButtonStyleOnClose(sender);
            Close();
        }

        /// <summary>
        /// Follows the same reset-then-close order as Open, but launches nothing.
        /// </summary>
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            ResetButtonStyleOnClose(sender);
            Close();
        }

        /// <summary>
        /// Removes every space from the combined string. For example, a Name of "My Dialog" with
        /// "OpenButton" gives "MyDialogOpenButton".
        /// </summary>
        private string CreateAutomationId(string viewName)
        {
            return (Name + viewName).Replace(" ", "");
        }

        /// <summary>
        /// Clears the text before calling the base close logic, so a reused dialog never shows the
        /// previous link's title or prompt. Uri and styling are left unchanged.
        /// </summary>
        protected override void OnClose()
        {
            Title = "";

            if (DescriptionLabel != null)
                DescriptionLabel.Text = "";

            // The base implementation runs last, after this dialog's own fields have been reset.
            base.OnClose();
        }
        internal void SetLiquidGlassEffect(bool isEffectEnable)
        {
        }
    }
}
