using Microsoft.Maui.Controls.Shapes;
using System.Collections.Generic;

namespace Syncfusion.Maui.PdfViewer
{
    internal class MessageDialog : DialogBase
    {
        private Label? DescriptionLabel;

        private MaterialButton? closeButton;

        internal MessageDialogThemeSettings? MessageDialogSettings { get; set; }

        internal void ApplyStyleForButtons()
        {
            if (MessageDialogSettings != null)
            {
                if (this.CloseButton != null)
                {
                    this.CloseButton.NormalBackgroundColor = MessageDialogSettings.CloseButtonBackgroundColor;
                    this.CloseButton.HoverBackgroundColor = MessageDialogSettings.CloseButtonHoverBackgroundColor;
                    this.CloseButton.PressedBackgroundColor = MessageDialogSettings.CloseButtonPressedBackgroundColor;
                    this.CloseButton.NormalBorderColor = MessageDialogSettings.CloseButtonIconBorderColor;
                    this.CloseButton.HoverBorderColor = MessageDialogSettings.CloseButtonHoverIconBorderColor;
                    this.CloseButton.PressedBorderColor = MessageDialogSettings.CloseButtonPressedIconBorderColor;
                    this.CloseButton.NormalBorderThickness = MessageDialogSettings.CloseButtonIconBorderThickness;
                    this.CloseButton.HoverBorderThickness = MessageDialogSettings.CloseButtonHoverIconBorderThickness;
                    this.CloseButton.PressedBorderThickness = MessageDialogSettings.CloseButtonPressedIconBorderThickness;
                    this.CloseButton.NormalTextColor = MessageDialogSettings.CloseButtonIconForegroundColor;
                    this.CloseButton.HoverTextColor = MessageDialogSettings.CloseButtonHoverIconForegroundColor;
                    this.CloseButton.PressedTextColor = MessageDialogSettings.CloseButtonPressedIconForegroundColor;
                    this.CloseButton.NormalFontSize = MessageDialogSettings.CloseButtonFontSize;
                }
                if (closeButton is MaterialTextButton closeTextBtn)
                {
                    closeTextBtn.NormalBackgroundColor = MessageDialogSettings.CloseButtonBackgroundColor;
                    closeTextBtn.HoverBackgroundColor = MessageDialogSettings.CloseButtonHoverBackgroundColor;
                    closeTextBtn.PressedBackgroundColor = MessageDialogSettings.CloseButtonPressedBackgroundColor;
                    closeTextBtn.NormalBorderColor = MessageDialogSettings.CloseButtonIconBorderColor;
                    closeTextBtn.HoverBorderColor = MessageDialogSettings.CloseButtonHoverIconBorderColor;
                    closeTextBtn.PressedBorderColor = MessageDialogSettings.CloseButtonPressedIconBorderColor;
                    closeTextBtn.NormalBorderThickness = MessageDialogSettings.CloseButtonIconBorderThickness;
                    closeTextBtn.HoverBorderThickness = MessageDialogSettings.CloseButtonHoverIconBorderThickness;
                    closeTextBtn.PressedBorderThickness = MessageDialogSettings.CloseButtonPressedIconBorderThickness;
                    closeTextBtn.NormalTextColor = MessageDialogSettings.CloseButtonIconForegroundColor;
                    closeTextBtn.HoverTextColor = MessageDialogSettings.CloseButtonHoverIconForegroundColor;
                    closeTextBtn.PressedTextColor = MessageDialogSettings.CloseButtonPressedIconForegroundColor;
                    closeTextBtn.NormalFontSize = MessageDialogSettings.CloseButtonFontSize;
                }
                if (this.TitleLabel != null)
                {
                    this.TitleLabel.FontSize = MessageDialogSettings.DialogTitleFontSize;
                    this.TitleLabel.TextColor = MessageDialogSettings.DialogTitleTextColor;
                }
                if (this.DescriptionLabel != null)
                {
                    this.DescriptionLabel.FontSize = MessageDialogSettings.DialogDescriptionFontSize;
                    this.DescriptionLabel.TextColor = MessageDialogSettings.DialogDescriptionTextColor;
                }
                if (this.Dialog != null)
                {
                    this.Dialog.BackgroundColor = MessageDialogSettings.DialogBackgroundColor;
                }
                if (this.BackgroundContent.StrokeShape is RoundRectangle strokeShape)
                {
                    strokeShape.CornerRadius = MessageDialogSettings.DialogCornerRadius;
                }
                this.BackgroundContent.BackgroundColor = MessageDialogSettings.DialogBorderColor;
                this.BackgroundContent.StrokeThickness = MessageDialogSettings.DialogBorderThickness;
            }
        }

        internal void ApplyLiquidGlassStyle()
        {
            if (MessageDialogSettings != null)
            {
                if (this.closeButton is MaterialTextButton closeTextBtn)
                {
                    closeTextBtn.NormalBackgroundColor = LiquidGlassConstants.SecondaryFlatButtonBackgroundColor;
                    closeTextBtn.HoverBackgroundColor = LiquidGlassConstants.SecondaryFlatButtonHoverColor;
                    closeTextBtn.PressedBackgroundColor = LiquidGlassConstants.SecondaryFlatButtonBackgroundColor;
                    closeTextBtn.NormalBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                    closeTextBtn.HoverBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                    closeTextBtn.PressedBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                    closeTextBtn.NormalBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                    closeTextBtn.HoverBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                    closeTextBtn.PressedBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                    closeTextBtn.NormalTextColor = LiquidGlassConstants.SecondaryFlatButtonTextColor;
                    closeTextBtn.HoverTextColor = LiquidGlassConstants.SecondaryFlatButtonTextColor;
                    closeTextBtn.PressedTextColor = LiquidGlassConstants.SecondaryFlatButtonTextColor;
                    closeTextBtn.NormalFontSize = LiquidGlassConstants.ButtonFontSize;
                    closeTextBtn.WidthRequest = 98;
                }
                if (this.Dialog != null)
                {
                    this.Dialog.BackgroundColor = Colors.Transparent;
                }
                if (this.BackgroundContent.StrokeShape is RoundRectangle strokeShape)
                {
                    strokeShape.CornerRadius = 34;
                }
                if (this.TitleLabel != null)
                {
                    this.TitleLabel.FontSize = 16;
                }
                if (this.CloseButton != null)
                {
                    this.CloseButton.IsVisible = false;
                }
                this.BackgroundContent.BackgroundColor = Colors.Transparent;
            }
        }

        /// <summary>
        /// <para>
        /// Initializes a new instance of the <see cref="MessageDialog"/> class.
        /// </para>
        /// </summary>
        internal MessageDialog()
        {
            this.Title = "";
            CreateDescription();
            AddBody(this.DescriptionLabel!);
            AddFooterOptions(CreateOptions(), new Thickness());
        }

        /// <summary>
        /// <para>
        /// Sets details for a MessageDialog.
        /// </para>
        /// </summary>
        /// <param name="title">The title as a string value.</param>
        /// <param name="description">The description as a string value.</param>
        internal void SetContent(string title, string description)
        {
            this.Title = title;
            if (DescriptionLabel != null)
            {
                this.DescriptionLabel.Text = description;
                this.DescriptionLabel.SetAccessibility("", "", SemanticHeadingLevel.None);
            }
        }

        /// <summary>
        /// <para>
        /// Creates description element.
        /// </para>
        /// </summary>
        private void CreateDescription()
        {
            this.DescriptionLabel = new Label
            {
                MaximumWidthRequest = 312,
                LineHeight = 1.25,
                FontAutoScalingEnabled = false,
#if MACCATALYST
                LineBreakMode = LineBreakMode.CharacterWrap
#else
                LineBreakMode = LineBreakMode.WordWrap
#endif
            };
        }

        /// <summary>
        /// Handles the visibility of the message dialog in the MessageDialog class.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void CloseButton_Clicked(object? sender, EventArgs e)
        {
            ResetButtonStyleOnClose(sender);
            this.Close();
        }

        /// <summary>
        /// <para>
        /// Creates ok or cancel option.
        /// </para>
        /// </summary>
        private List<MaterialButton> CreateOptions()
        {
            this.closeButton = CreateTextButton(SfPdfViewerResources.GetLocalizedString("Close"));
            closeButton.FontAutoScalingEnabled = false;
            string closeButtonName = (this.Name + "CloseButton").Replace(" ", "");
            this.closeButton.AutomationId = closeButtonName;
            this.closeButton.Released += CloseButton_Clicked;
            var options = new List<MaterialButton>() { this.closeButton };
            return options;
        }

        /// <summary>
        /// <para>
        /// Overrides close to reset the title and description.
        /// </para>
        /// </summary>
        protected override void OnClose()
        {
            this.Title = "";
            if (this.DescriptionLabel != null)
                this.DescriptionLabel.Text = "";
            base.OnClose();
        }

        internal void SetLiquidGlassEffect(bool isEffectEnable)
        {
        }
    }
}
