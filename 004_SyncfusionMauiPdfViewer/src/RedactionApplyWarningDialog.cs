/*
 * Shows a confirmation dialog before redactions are applied, built on DialogBase. The constructor
 * creates a description label and two footer buttons (Cancel, then OK) and hands them to the base
 * dialog. SetContent then fills in the localized title and message. One of two styling passes
 * themes the controls: ApplyStyleForButtons copies colors, borders and fonts from WarningSettings,
 * while ApplyLiquidGlassStyle uses LiquidGlassConstants, makes the dialog transparent and hides
 * the close button. Releasing OK raises RedactRequested, announces the result to screen readers
 * and closes the dialog; Cancel does the same without raising the event.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.Internals;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Content.Internals;
using Syncfusion.Maui.Common;
using LayoutOptions = Microsoft.Maui.Controls.LayoutOptions;

#nullable disable
namespace Syncfusion.Maui.PdfViewer
{
/// <summary>
/// The dialog removes no content itself; releasing OK only raises RedactRequested and then closes.
/// </summary>
internal class RedactionApplyWarningDialog : DialogBase
{
	/// <summary>
	/// Created by CreateDescription before the constructor passes it to AddBody; SetContent and
	/// ApplyStyleForButtons still null-check it before use.
	/// </summary>
	private Label DescriptionLabel;

	/// <summary>
	/// Assigned in CreateOptions. The style methods restyle it only when it is a
	/// MaterialTextButton, so any other MaterialButton keeps the base styling.
	/// </summary>
	private MaterialButton okButton;

	private MaterialButton cancelButton;

	/// <summary>
	/// Null until a caller assigns it. Both style methods return without changing anything while it
	/// is null, so it must be set before either is called.
	/// </summary>
	internal RedactionApplyWarningThemeSettings WarningSettings { get; set; }

	/// <summary>
	/// Raised only from OkButton_Clicked, with EventArgs.Empty, and before the dialog closes.
	/// </summary>
	internal event EventHandler RedactRequested;

	/// <summary>
	/// CreateDescription must run before AddBody, because AddBody receives the label field it
	/// assigns. CreateOptions returns Cancel first and OK second, and the footer gets a zero
	/// margin.
	/// </summary>
	internal RedactionApplyWarningDialog()
	{
		this.CreateDescription();
		this.AddBody((View)this.DescriptionLabel);
		this.AddFooterOptions(this.CreateOptions(), new Thickness(0));

		if (this.Dialog is not null)
		{
		}
	}

	/// <summary>
	/// Copies every visual state (normal, hover, pressed, disabled) for both action buttons from
	/// WarningSettings, then themes the close button, title, description and dialog frame.
	/// </summary>
	internal void ApplyStyleForButtons()
	{
		if (this.WarningSettings != null)
		{
			if (this.okButton is MaterialTextButton okTextButton)
			{
				okTextButton.NormalTextColor = this.WarningSettings.OpenButtonTextColor;
				okTextButton.HoverTextColor = this.WarningSettings.OpenButtonHoverTextColor;
				okTextButton.PressedTextColor = this.WarningSettings.OpenButtonPressedTextColor;
				okTextButton.DisabledTextColor = this.WarningSettings.OpenButtonDisabledTextColor;

				okTextButton.NormalBackgroundColor = this.WarningSettings.OpenButtonBackgroundColor;
				okTextButton.HoverBackgroundColor = this.WarningSettings.OpenButtonHoverBackgroundColor;
				okTextButton.PressedBackgroundColor = this.WarningSettings.OpenButtonPressedBackgroundColor;
				okTextButton.DisabledBackgroundColor = this.WarningSettings.OpenButtonDisabledBackgroundColor;

				okTextButton.NormalBorderColor = this.WarningSettings.OpenButtonBorderColor;
				okTextButton.HoverBorderColor = this.WarningSettings.OpenButtonHoverBorderColor;
				okTextButton.PressedBorderColor = this.WarningSettings.OpenButtonPressedBorderColor;
				okTextButton.DisabledBorderColor = this.WarningSettings.OpenButtonDisabledBorderColor;

				okTextButton.NormalBorderThickness = this.WarningSettings.OpenButtonBorderThickness;
				okTextButton.HoverBorderThickness = this.WarningSettings.OpenButtonHoverBorderThickness;
				okTextButton.PressedBorderThickness = this.WarningSettings.OpenButtonPressedBorderThickness;
				okTextButton.DisabledBorderThickness = this.WarningSettings.OpenButtonDisabledBorderThickness;

				okTextButton.NormalFontSize = this.WarningSettings.OpenButtonFontSize;
				okTextButton.NormalCornerRadius = this.WarningSettings.OpenButtonCornerRadius;
				// The width is fixed at 91 for both buttons, whatever WarningSettings holds.
				okTextButton.WidthRequest = 91;
			}
			if (this.cancelButton is MaterialTextButton cancelTextButton)
			{
				cancelTextButton.NormalTextColor = this.WarningSettings.CancelButtonTextColor;
				cancelTextButton.HoverTextColor = this.WarningSettings.CancelButtonHoverTextColor;
				cancelTextButton.PressedTextColor = this.WarningSettings.CancelButtonPressedTextColor;
				cancelTextButton.DisabledTextColor = this.WarningSettings.CancelButtonDisabledTextColor;

				cancelTextButton.NormalBackgroundColor = this.WarningSettings.CancelButtonBackgroundColor;
				cancelTextButton.HoverBackgroundColor = this.WarningSettings.CancelButtonHoverBackgroundColor;
				cancelTextButton.PressedBackgroundColor = this.WarningSettings.CancelButtonPressedBackgroundColor;
				cancelTextButton.DisabledBackgroundColor = this.WarningSettings.CancelButtonDisabledBackgroundColor;

				cancelTextButton.NormalBorderColor = this.WarningSettings.CancelButtonBorderColor;
				cancelTextButton.HoverBorderColor = this.WarningSettings.CancelButtonHoverBorderColor;
				cancelTextButton.PressedBorderColor = this.WarningSettings.CancelButtonPressedBorderColor;
				cancelTextButton.DisabledBorderColor = this.WarningSettings.CancelButtonDisabledBorderColor;

				cancelTextButton.NormalBorderThickness = this.WarningSettings.CancelButtonBorderThickness;
				cancelTextButton.HoverBorderThickness = this.WarningSettings.CancelButtonHoverBorderThickness;
				cancelTextButton.PressedBorderThickness = this.WarningSettings.CancelButtonPressedBorderThickness;
				cancelTextButton.DisabledBorderThickness = this.WarningSettings.CancelButtonDisabledBorderThickness;

				cancelTextButton.NormalFontSize = this.WarningSettings.CancelButtonFontSize;
				cancelTextButton.NormalCornerRadius = this.WarningSettings.CancelButtonCornerRadius;
				cancelTextButton.WidthRequest = 91;
			}

			if (this.CloseButton is not null)
			{
				this.CloseButton.NormalBackgroundColor = this.WarningSettings.CloseButtonBackgroundColor;
				this.CloseButton.HoverBackgroundColor = this.WarningSettings.CloseButtonHoverBackgroundColor;
				this.CloseButton.PressedBackgroundColor = this.WarningSettings.CloseButtonPressedBackgroundColor;

				this.CloseButton.NormalBorderColor = this.WarningSettings.CloseButtonIconBorderColor;
				this.CloseButton.HoverBorderColor = this.WarningSettings.CloseButtonHoverIconBorderColor;
				this.CloseButton.PressedBorderColor = this.WarningSettings.CloseButtonPressedIconBorderColor;
				this.CloseButton.NormalBorderThickness = this.WarningSettings.CloseButtonIconBorderThickness;
				this.CloseButton.HoverBorderThickness = this.WarningSettings.CloseButtonHoverIconBorderThickness;
				this.CloseButton.PressedBorderThickness = this.WarningSettings.CloseButtonPressedIconBorderThickness;
				this.CloseButton.NormalTextColor=this.WarningSettings.CloseButtonIconForegroundColor;
				this.CloseButton.HoverTextColor = this.WarningSettings.CloseButtonHoverIconForegroundColor;
				this.CloseButton.PressedTextColor = this.WarningSettings.CloseButtonPressedIconForegroundColor;
				this.CloseButton.NormalFontSize = this.WarningSettings.CloseButtonFontSize;
				// Making the close button visible again reverses the hiding done by
				// ApplyLiquidGlassStyle, so switching back to this style shows it again.
				this.CloseButton.IsVisible = true;
			}

			if (this.CloseButton is not null)
			{
				// Gives the icon-only close button a spoken name for screen readers.
				this.CloseButton.SetAccessibility("Close warning dialog", "");
			}

			if (this.TitleLabel is not null)
			{
				this.TitleLabel.FontSize = this.WarningSettings.DialogTitleFontSize;
				this.TitleLabel.TextColor = this.WarningSettings.DialogTitleTextColor;
				// The title width is fixed at 200, independent of the settings.
				this.TitleLabel.WidthRequest = 200;
			}

			if (this.DescriptionLabel is not null)
			{
				this.DescriptionLabel.FontSize = this.WarningSettings.DialogDescriptionFontSize;
				this.DescriptionLabel.TextColor = this.WarningSettings.DialogDescriptionTextColor;
				this.DescriptionLabel.SetAccessibility(description: "");
			}

			// The base footer layout gets 8 units of spacing and sits at the end edge; the liquid
			// glass style uses 16 and centers it instead.
			if (this.stackLayout is not null)
			{
				this.stackLayout.Spacing = 8;
				this.stackLayout.HorizontalOptions = LayoutOptions.End;
			}

			if (this.Dialog is not null)
				this.Dialog.BackgroundColor = this.WarningSettings.DialogBackgroundColor;

			// The corner radius is applied only when the stroke shape is a RoundRectangle. Any
			// other shape keeps its own corners.
			if (this.BackgroundContent.StrokeShape is RoundRectangle backgroundContentRoundRectangle)
				backgroundContentRoundRectangle.CornerRadius = this.WarningSettings.DialogCornerRadius;
			// DialogBorderColor is applied as the background color of BackgroundContent, and
			// DialogBorderThickness as its stroke thickness.
			this.BackgroundContent.BackgroundColor = this.WarningSettings.DialogBorderColor;
			this.BackgroundContent.StrokeThickness = this.WarningSettings.DialogBorderThickness;
		}
	}

	/// <summary>
	/// Restyles the buttons from LiquidGlassConstants rather than from WarningSettings.
	/// WarningSettings still acts as the null gate. The title and description labels are not
	/// touched, so they keep their earlier styling.
	/// </summary>
	internal void ApplyLiquidGlassStyle()
	{
		if (this.WarningSettings != null)
		{
			if (this.okButton is MaterialTextButton okTextButton)
			{
				okTextButton.NormalTextColor = LiquidGlassConstants.PrimaryButtonTextColor;
				okTextButton.HoverTextColor = LiquidGlassConstants.PrimaryButtonTextColor;
				okTextButton.PressedTextColor = LiquidGlassConstants.PrimaryButtonTextColor;
				okTextButton.DisabledTextColor = LiquidGlassConstants.PrimaryButtonTextColor;

				okTextButton.NormalBackgroundColor = LiquidGlassConstants.PrimaryButtonBackgroundColor;
				okTextButton.HoverBackgroundColor = LiquidGlassConstants.PrimaryButtonHoverColor;
				okTextButton.PressedBackgroundColor = LiquidGlassConstants.PrimaryButtonBackgroundColor;
				okTextButton.DisabledBackgroundColor = LiquidGlassConstants.PrimaryButtonBackgroundColor;

				okTextButton.NormalBorderColor = LiquidGlassConstants.ButtonStrokeColor;
				okTextButton.HoverBorderColor = LiquidGlassConstants.ButtonStrokeColor;
				okTextButton.PressedBorderColor = LiquidGlassConstants.ButtonStrokeColor;
				okTextButton.DisabledBorderColor = LiquidGlassConstants.ButtonStrokeColor;

				okTextButton.NormalBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
				okTextButton.HoverBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
				okTextButton.PressedBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
				okTextButton.DisabledBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
				// The corner radius is fixed at 20 here rather than taken from settings.
				okTextButton.NormalCornerRadius = 20;

				okTextButton.NormalFontSize = LiquidGlassConstants.ButtonFontSize;
				// Fixed sizes give the OK button 125 by 40; the Cancel button below gets 124.5 by
				// 40.
				okTextButton.WidthRequest = 125;
				okTextButton.HeightRequest = 40;
			}


			if (this.stackLayout is not null)
			{
				this.stackLayout.Spacing = 16;
				this.stackLayout.HorizontalOptions = LayoutOptions.Center;
			}

			if (this.cancelButton is MaterialTextButton cancelTextButton)
			{
				// This value from settings is replaced by the later assignment of 20, which is the
				// one that remains.
				cancelTextButton.NormalCornerRadius = this.WarningSettings.CancelButtonCornerRadius;

				cancelTextButton.NormalTextColor = LiquidGlassConstants.SecondaryFlatButtonTextColor;
				cancelTextButton.HoverTextColor = LiquidGlassConstants.SecondaryFlatButtonTextColor;
				cancelTextButton.PressedTextColor = LiquidGlassConstants.SecondaryFlatButtonTextColor;
				cancelTextButton.DisabledTextColor = LiquidGlassConstants.SecondaryFlatButtonTextColor;

				cancelTextButton.NormalBackgroundColor = LiquidGlassConstants.SecondaryFlatButtonBackgroundColor;
				cancelTextButton.HoverBackgroundColor = LiquidGlassConstants.SecondaryFlatButtonHoverColor;
				cancelTextButton.PressedBackgroundColor = LiquidGlassConstants.SecondaryFlatButtonBackgroundColor;
				// Cancel is the only button here with a separate disabled background color; every
				// other state of OK shares the primary color, except hover.
				cancelTextButton.DisabledBackgroundColor = LiquidGlassConstants.SecondaryFlatButtonDisabledColor;

				cancelTextButton.NormalBorderColor = LiquidGlassConstants.ButtonStrokeColor;
				cancelTextButton.HoverBorderColor = LiquidGlassConstants.ButtonStrokeColor;
				cancelTextButton.PressedBorderColor = LiquidGlassConstants.ButtonStrokeColor;
				cancelTextButton.DisabledBorderColor = LiquidGlassConstants.ButtonStrokeColor;

				cancelTextButton.NormalBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
				cancelTextButton.HoverBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
				cancelTextButton.PressedBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
				cancelTextButton.DisabledBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;

				cancelTextButton.NormalFontSize = LiquidGlassConstants.ButtonFontSize;
				cancelTextButton.NormalCornerRadius = 20;
				cancelTextButton.WidthRequest = 124.5;
				cancelTextButton.HeightRequest = 40;
			}

			// With the close button hidden, only Cancel and OK can close the dialog in this style.
			if (this.CloseButton is not null)
				this.CloseButton.IsVisible = false;
			// Both the dialog and its background are made transparent, so whatever lies behind
			// them shows through.
			if (this.Dialog is not null)
				this.Dialog.BackgroundColor = Colors.Transparent;

			if (this.BackgroundContent.StrokeShape is RoundRectangle backgroundContentRoundRectangle)
				backgroundContentRoundRectangle.CornerRadius = LiquidGlassConstants.DialogCornerRadius;
			this.BackgroundContent.BackgroundColor = Colors.Transparent;
		}
	}

	/// <summary>
	/// Each lookup falls back to the English text when the localized resource returns null. The two
	/// newlines in the fallback message leave a blank line before the question.
	/// </summary>
	internal void SetContent()
	{
		Title = SfPdfViewerResources.GetLocalizedString("Warning")?? "Warning";
		if (DescriptionLabel is not null)
		{
			DescriptionLabel.Text = SfPdfViewerResources.GetLocalizedString("ApplyRedactionsConfirmation") ?? "You are about to permanently remove all content that has been marked for redaction. Once the document is saved, this operation cannot be undone.\n\nAre you sure you want to continue?";
		}
	}
	/// <summary>
	/// Builds the description label with a width between 240 and 312 and word wrapping. Font auto
	/// scaling is turned off, so system text size does not change the 14-point size. These defaults
	/// stay under the liquid glass style but are replaced by ApplyStyleForButtons.
	/// </summary>
	private void CreateDescription()
	{

		this.DescriptionLabel = new Label();
		this.DescriptionLabel.MinimumWidthRequest = 240;
		this.DescriptionLabel.MaximumWidthRequest = 312;
		this.DescriptionLabel.LineHeight = 1.25;
		this.DescriptionLabel.FontSize = 14;
		this.DescriptionLabel.FontAutoScalingEnabled = false;
		this.DescriptionLabel.TextColor = Color.FromRgba("#49454F");
		this.DescriptionLabel.LineBreakMode = LineBreakMode.WordWrap;
	}

	private List<MaterialButton> CreateOptions()
	{
		// Both buttons use localized captions with English fallbacks, tail truncation for long
		// text, and no font auto scaling.
		this.cancelButton = this.CreateTextButton(SfPdfViewerResources.GetLocalizedString("Cancel") ?? "Cancel");
		this.cancelButton.SetAccessibility("Cancel");
		this.cancelButton.LineBreakMode = LineBreakMode.TailTruncation;
		this.cancelButton.FontAutoScalingEnabled = false;
		// With a Name of "Warning Dialog", for example, this id becomes
		// "WarningDialogCancelButton".
		string cancelName = this.CreateAutomationId("CancelButton");
		this.cancelButton.AutomationId = cancelName;
		// Both handlers are attached to Released, not to a click event, so they run when the press
		// ends.
		this.cancelButton.Released+=this.CancelButton_Clicked;
		this.okButton = this.CreateTextButton(SfPdfViewerResources.GetLocalizedString("Ok") ?? "OK");
		this.okButton.SetAccessibility("Apply redactions");
		this.okButton.LineBreakMode = LineBreakMode.TailTruncation;
		this.okButton.FontAutoScalingEnabled = false;
		string okName = this.CreateAutomationId("OKButton");
		this.okButton.AutomationId = okName;
		this.okButton.Released += this.OkButton_Clicked;

		// The list order sets the footer order: Cancel first, then OK.
		List<MaterialButton> buttonList = new List<MaterialButton>() { cancelButton, okButton };
		return buttonList;
	}

	/// <summary>
	/// Subscribers run while the dialog is still open, because the event is raised before the
	/// announcement and the Close call.
	/// </summary>
	private void OkButton_Clicked(object sender, EventArgs e)
	{
		this.RedactRequested?.Invoke(this, EventArgs.Empty);
		SemanticScreenReader.Announce("Redactions will be applied after save.");
		// The sender button is passed to the base reset helper before closing.
		ResetButtonStyleOnClose(sender);
		this.Close();
	}

	/// <summary>
	/// Announces the cancellation and closes the dialog without raising RedactRequested, so nothing
	/// is applied.
	/// </summary>
	private void CancelButton_Clicked(object sender, EventArgs e)
	{
		SemanticScreenReader.Announce("Cancelled. No changes were applied.");
		ResetButtonStyleOnClose(sender);
		this.Close();
	}

	/// <summary>
	/// Prefixes the view name with the dialog's Name and strips all spaces, giving each button a
	/// stable AutomationId.
	/// </summary>
	private string CreateAutomationId(string viewName)
	{
		return (this.Name + viewName).Replace(" ", "");
	}

	protected override void OnClose()
	{
	}

	internal void SetLiquidGlassEffect(bool isEffectEnable)
	{
	}
}
}
