// Colours, thicknesses, font sizes and corner radii of the message, hyperlink and redaction warning
// dialogs (Material 3 light values); each dialog copies them onto its buttons, labels and frame.
namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>What every dialog has: its frame, title, description and close button.</summary>
    internal class DialogThemeSettings
    {
        internal Color CloseButtonBackgroundColor { get; set; } = Color.FromArgb("#00000000");
        internal double CloseButtonFontSize { get; set; } = 24;
        internal Color CloseButtonHoverBackgroundColor { get; set; } = Color.FromArgb("#146750A4");
        internal Color CloseButtonHoverIconBorderColor { get; set; } = Color.FromArgb("#00000000");
        internal double CloseButtonHoverIconBorderThickness { get; set; } = 0;
        internal Color CloseButtonHoverIconForegroundColor { get; set; } = Color.FromArgb("#49454F");
        internal Color CloseButtonIconBorderColor { get; set; } = Color.FromArgb("#00000000");
        internal double CloseButtonIconBorderThickness { get; set; } = 0;
        internal Color CloseButtonIconForegroundColor { get; set; } = Color.FromArgb("#49454F");
        internal Color CloseButtonPressedBackgroundColor { get; set; } = Color.FromArgb("#1F6750A4");
        internal Color CloseButtonPressedIconBorderColor { get; set; } = Color.FromArgb("#00000000");
        internal double CloseButtonPressedIconBorderThickness { get; set; } = 0;
        internal Color CloseButtonPressedIconForegroundColor { get; set; } = Color.FromArgb("#49454F");
        internal Color DialogBackgroundColor { get; set; } = Color.FromArgb("#F7F2FA");
        internal Color DialogBorderColor { get; set; } = Color.FromArgb("#CAC4D0");
        internal double DialogBorderThickness { get; set; } = 1;
        internal double DialogCornerRadius { get; set; } = 28;
        internal double DialogDescriptionFontSize { get; set; } = 14;
        internal Color DialogDescriptionTextColor { get; set; } = Color.FromArgb("#49454F");
        internal double DialogTitleFontSize { get; set; } = 20;
        internal Color DialogTitleTextColor { get; set; } = Color.FromArgb("#1C1B1F");
    }

    /// <summary>A message with one button, OK.</summary>
    internal class MessageDialogThemeSettings : DialogThemeSettings
    {
        internal Color OkButtonBackgroundColor { get; set; } = Color.FromArgb("#6750A4");
        internal Color OkButtonBorderColor { get; set; } = Color.FromArgb("#00000000");
        internal double OkButtonBorderThickness { get; set; } = 0;
        internal double OkButtonCornerRadius { get; set; } = 20;
        internal Color OkButtonDisabledBackgroundColor { get; set; } = Color.FromArgb("#1F1C1B1F");
        internal Color OkButtonDisabledBorderColor { get; set; } = Color.FromArgb("#1F1C1B1F");
        internal double OkButtonDisabledBorderThickness { get; set; } = 0;
        internal Color OkButtonDisabledTextColor { get; set; } = Color.FromArgb("#611C1B1F");
        internal double OkButtonFontSize { get; set; } = 14;
        internal Color OkButtonHoverBackgroundColor { get; set; } = Color.FromArgb("#7965AF");
        internal Color OkButtonHoverBorderColor { get; set; } = Color.FromArgb("#00000000");
        internal double OkButtonHoverBorderThickness { get; set; } = 0;
        internal Color OkButtonHoverTextColor { get; set; } = Color.FromArgb("#FFFFFF");
        internal Color OkButtonPressedBackgroundColor { get; set; } = Color.FromArgb("#7965AF");
        internal Color OkButtonPressedBorderColor { get; set; } = Color.FromArgb("#00000000");
        internal double OkButtonPressedBorderThickness { get; set; } = 0;
        internal Color OkButtonPressedTextColor { get; set; } = Color.FromArgb("#FFFFFF");
        internal Color OkButtonTextColor { get; set; } = Color.FromArgb("#FFFFFF");
    }

    /// <summary>A question with two buttons, Open (or go ahead) and Cancel.</summary>
    internal class ConfirmDialogThemeSettings : DialogThemeSettings
    {
        internal Color CancelButtonBackgroundColor { get; set; } = Color.FromArgb("#00000000");
        internal Color CancelButtonBorderColor { get; set; } = Color.FromArgb("#79747E");
        internal double CancelButtonBorderThickness { get; set; } = 0;
        internal double CancelButtonCornerRadius { get; set; } = 20;
        internal Color CancelButtonDisabledBackgroundColor { get; set; } = Color.FromArgb("#1F1C1B1F");
        internal Color CancelButtonDisabledBorderColor { get; set; } = Color.FromArgb("#1F1C1B1F");
        internal double CancelButtonDisabledBorderThickness { get; set; } = 0;
        internal Color CancelButtonDisabledTextColor { get; set; } = Color.FromArgb("#611C1B1F");
        internal double CancelButtonFontSize { get; set; } = 14;
        internal Color CancelButtonHoverBackgroundColor { get; set; } = Color.FromArgb("#146750A4");
        internal Color CancelButtonHoverBorderColor { get; set; } = Color.FromArgb("#79747E");
        internal double CancelButtonHoverBorderThickness { get; set; } = 0;
        internal Color CancelButtonHoverTextColor { get; set; } = Color.FromArgb("#6750A4");
        internal Color CancelButtonPressedBackgroundColor { get; set; } = Color.FromArgb("#1F6750A4");
        internal Color CancelButtonPressedBorderColor { get; set; } = Color.FromArgb("#79747E");
        internal double CancelButtonPressedBorderThickness { get; set; } = 0;
        internal Color CancelButtonPressedTextColor { get; set; } = Color.FromArgb("#6750A4");
        internal Color CancelButtonTextColor { get; set; } = Color.FromArgb("#6750A4");
        internal Color OpenButtonBackgroundColor { get; set; } = Color.FromArgb("#6750A4");
        internal Color OpenButtonBorderColor { get; set; } = Color.FromArgb("#00000000");
        internal double OpenButtonBorderThickness { get; set; } = 0;
        internal double OpenButtonCornerRadius { get; set; } = 20;
        internal Color OpenButtonDisabledBackgroundColor { get; set; } = Color.FromArgb("#1F1C1B1F");
        internal Color OpenButtonDisabledBorderColor { get; set; } = Color.FromArgb("#1F1C1B1F");
        internal double OpenButtonDisabledBorderThickness { get; set; } = 0;
        internal Color OpenButtonDisabledTextColor { get; set; } = Color.FromArgb("#611C1B1F");
        internal double OpenButtonFontSize { get; set; } = 14;
        internal Color OpenButtonHoverBackgroundColor { get; set; } = Color.FromArgb("#7965AF");
        internal Color OpenButtonHoverBorderColor { get; set; } = Color.FromArgb("#00000000");
        internal double OpenButtonHoverBorderThickness { get; set; } = 0;
        internal Color OpenButtonHoverTextColor { get; set; } = Color.FromArgb("#FFFFFF");
        internal Color OpenButtonPressedBackgroundColor { get; set; } = Color.FromArgb("#7965AF");
        internal Color OpenButtonPressedBorderColor { get; set; } = Color.FromArgb("#00000000");
        internal double OpenButtonPressedBorderThickness { get; set; } = 0;
        internal Color OpenButtonPressedTextColor { get; set; } = Color.FromArgb("#FFFFFF");
        internal Color OpenButtonTextColor { get; set; } = Color.FromArgb("#FFFFFF");
    }

    internal class HyperlinkThemeSettings : ConfirmDialogThemeSettings
    {
    }

    internal class RedactionApplyWarningThemeSettings : ConfirmDialogThemeSettings
    {
    }
}
