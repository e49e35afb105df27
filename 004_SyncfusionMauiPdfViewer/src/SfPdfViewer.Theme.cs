namespace Syncfusion.Maui.PdfViewer
{
    public partial class SfPdfViewer
    {
        // The colours of the viewer's own parts; a theme dictionary sets them through the dynamic resources of OnControlThemeChanged.
        internal static readonly BindableProperty ControlBackgroundColorProperty = ThemeColor(nameof(ControlBackgroundColor), "#F7F2FB");
        internal Color ControlBackgroundColor { get => (Color)GetValue(ControlBackgroundColorProperty); set => SetValue(ControlBackgroundColorProperty, value); }
        internal static readonly BindableProperty DesktopToolbarIconIsHoveredColorProperty = ThemeColor(nameof(DesktopToolbarIconIsHoveredColor), "#1A1D1B20");
        internal Color DesktopToolbarIconIsHoveredColor { get => (Color)GetValue(DesktopToolbarIconIsHoveredColorProperty); set => SetValue(DesktopToolbarIconIsHoveredColorProperty, value); }
        internal static readonly BindableProperty DesktopToolbarIconIsPressedColorProperty = ThemeColor(nameof(DesktopToolbarIconIsPressedColor), "#331D1B20");
        internal Color DesktopToolbarIconIsPressedColor { get => (Color)GetValue(DesktopToolbarIconIsPressedColorProperty); set => SetValue(DesktopToolbarIconIsPressedColorProperty, value); }
        internal static readonly BindableProperty DesktopToolbarStrokeSliderActiveFillColorProperty = ThemeColor(nameof(DesktopToolbarStrokeSliderActiveFillColor), "#6750A4");
        internal Color DesktopToolbarStrokeSliderActiveFillColor { get => (Color)GetValue(DesktopToolbarStrokeSliderActiveFillColorProperty); set => SetValue(DesktopToolbarStrokeSliderActiveFillColorProperty, value); }
        internal static readonly BindableProperty DesktopToolbarStrokeSliderInActiveFillColorProperty = ThemeColor(nameof(DesktopToolbarStrokeSliderInActiveFillColor), "#E7E0EC");
        internal Color DesktopToolbarStrokeSliderInActiveFillColor { get => (Color)GetValue(DesktopToolbarStrokeSliderInActiveFillColorProperty); set => SetValue(DesktopToolbarStrokeSliderInActiveFillColorProperty, value); }
        internal static readonly BindableProperty DesktopToolbarStrokeSliderThumbOverlayStyleColorProperty = ThemeColor(nameof(DesktopToolbarStrokeSliderThumbOverlayStyleColor), "#A41F6750");
        internal Color DesktopToolbarStrokeSliderThumbOverlayStyleColor { get => (Color)GetValue(DesktopToolbarStrokeSliderThumbOverlayStyleColorProperty); set => SetValue(DesktopToolbarStrokeSliderThumbOverlayStyleColorProperty, value); }
        internal static readonly BindableProperty DesktopToolbarStrokeSliderThumbStyleColorProperty = ThemeColor(nameof(DesktopToolbarStrokeSliderThumbStyleColor), "#6750A4");
        internal Color DesktopToolbarStrokeSliderThumbStyleColor { get => (Color)GetValue(DesktopToolbarStrokeSliderThumbStyleColorProperty); set => SetValue(DesktopToolbarStrokeSliderThumbStyleColorProperty, value); }
        internal static readonly BindableProperty MobileSearchBusyIndicatorColorProperty = ThemeColor(nameof(MobileSearchBusyIndicatorColor), "#6750A4");
        internal Color MobileSearchBusyIndicatorColor { get => (Color)GetValue(MobileSearchBusyIndicatorColorProperty); set => SetValue(MobileSearchBusyIndicatorColorProperty, value); }
        internal static readonly BindableProperty MobileSeparatorColorProperty = ThemeColor(nameof(MobileSeparatorColor), "#CAC4D0");
        internal Color MobileSeparatorColor { get => (Color)GetValue(MobileSeparatorColorProperty); set => SetValue(MobileSeparatorColorProperty, value); }
        internal static readonly BindableProperty MobileToolbarBackgroundColorProperty = ThemeColor(nameof(MobileToolbarBackgroundColor), "#F7F2FB");
        internal Color MobileToolbarBackgroundColor { get => (Color)GetValue(MobileToolbarBackgroundColorProperty); set => SetValue(MobileToolbarBackgroundColorProperty, value); }
        internal static readonly BindableProperty MobileToolbarIconIsHoveredColorProperty = ThemeColor(nameof(MobileToolbarIconIsHoveredColor), "#1A1D1B20");
        internal Color MobileToolbarIconIsHoveredColor { get => (Color)GetValue(MobileToolbarIconIsHoveredColorProperty); set => SetValue(MobileToolbarIconIsHoveredColorProperty, value); }
        internal static readonly BindableProperty MobileToolbarIconIsPressedColorProperty = ThemeColor(nameof(MobileToolbarIconIsPressedColor), "#331D1B20");
        internal Color MobileToolbarIconIsPressedColor { get => (Color)GetValue(MobileToolbarIconIsPressedColorProperty); set => SetValue(MobileToolbarIconIsPressedColorProperty, value); }
        internal static readonly BindableProperty MobileToolbarSliderActiveFillColorProperty = ThemeColor(nameof(MobileToolbarSliderActiveFillColor), "#6750A4");
        internal Color MobileToolbarSliderActiveFillColor { get => (Color)GetValue(MobileToolbarSliderActiveFillColorProperty); set => SetValue(MobileToolbarSliderActiveFillColorProperty, value); }
        internal static readonly BindableProperty MobileToolbarSliderInActiveFillColorProperty = ThemeColor(nameof(MobileToolbarSliderInActiveFillColor), "#E7E0EC");
        internal Color MobileToolbarSliderInActiveFillColor { get => (Color)GetValue(MobileToolbarSliderInActiveFillColorProperty); set => SetValue(MobileToolbarSliderInActiveFillColorProperty, value); }
        internal static readonly BindableProperty MobileToolbarSliderThumbStyleColorProperty = ThemeColor(nameof(MobileToolbarSliderThumbStyleColor), "#6750A4");
        internal Color MobileToolbarSliderThumbStyleColor { get => (Color)GetValue(MobileToolbarSliderThumbStyleColorProperty); set => SetValue(MobileToolbarSliderThumbStyleColorProperty, value); }
        internal static readonly BindableProperty MobileToolbarTextColorProperty = ThemeColor(nameof(MobileToolbarTextColor), "#49454F");
        internal Color MobileToolbarTextColor { get => (Color)GetValue(MobileToolbarTextColorProperty); set => SetValue(MobileToolbarTextColorProperty, value); }
        internal static readonly BindableProperty PageLayoutModeSelectionColorProperty = ThemeColor(nameof(PageLayoutModeSelectionColor), "#331D1B20");
        internal Color PageLayoutModeSelectionColor { get => (Color)GetValue(PageLayoutModeSelectionColorProperty); set => SetValue(PageLayoutModeSelectionColorProperty, value); }
        internal static readonly BindableProperty PageSizeListViewBackgroundColorProperty = ThemeColor(nameof(PageSizeListViewBackgroundColor), "#EEE8F4");
        internal Color PageSizeListViewBackgroundColor { get => (Color)GetValue(PageSizeListViewBackgroundColorProperty); set => SetValue(PageSizeListViewBackgroundColorProperty, value); }
        internal static readonly BindableProperty PageSizeListViewHoverColorProperty = ThemeColor(nameof(PageSizeListViewHoverColor), "#1A1D1B20");
        internal Color PageSizeListViewHoverColor { get => (Color)GetValue(PageSizeListViewHoverColorProperty); set => SetValue(PageSizeListViewHoverColorProperty, value); }
        internal static readonly BindableProperty PageSizeListViewPressedColorProperty = ThemeColor(nameof(PageSizeListViewPressedColor), "#331D1B20");
        internal Color PageSizeListViewPressedColor { get => (Color)GetValue(PageSizeListViewPressedColorProperty); set => SetValue(PageSizeListViewPressedColorProperty, value); }
        internal static readonly BindableProperty PageSizeListViewTextColorProperty = ThemeColor(nameof(PageSizeListViewTextColor), "#1C1B1F");
        internal Color PageSizeListViewTextColor { get => (Color)GetValue(PageSizeListViewTextColorProperty); set => SetValue(PageSizeListViewTextColorProperty, value); }
        internal static readonly BindableProperty PrimaryToolbarViewDesktopEntryViewBackgroundColorProperty = ThemeColor(nameof(PrimaryToolbarViewDesktopEntryViewBackgroundColor), "#FFFFFF");
        internal Color PrimaryToolbarViewDesktopEntryViewBackgroundColor { get => (Color)GetValue(PrimaryToolbarViewDesktopEntryViewBackgroundColorProperty); set => SetValue(PrimaryToolbarViewDesktopEntryViewBackgroundColorProperty, value); }
        internal static readonly BindableProperty PrimaryToolbarViewDesktopEntryViewFocusedColorProperty = ThemeColor(nameof(PrimaryToolbarViewDesktopEntryViewFocusedColor), "#6750A4");
        internal Color PrimaryToolbarViewDesktopEntryViewFocusedColor { get => (Color)GetValue(PrimaryToolbarViewDesktopEntryViewFocusedColorProperty); set => SetValue(PrimaryToolbarViewDesktopEntryViewFocusedColorProperty, value); }
        internal static readonly BindableProperty PrimaryToolbarViewDesktopEntryViewTextColorProperty = ThemeColor(nameof(PrimaryToolbarViewDesktopEntryViewTextColor), "#1C1B1F");
        internal Color PrimaryToolbarViewDesktopEntryViewTextColor { get => (Color)GetValue(PrimaryToolbarViewDesktopEntryViewTextColorProperty); set => SetValue(PrimaryToolbarViewDesktopEntryViewTextColorProperty, value); }
        internal static readonly BindableProperty PrimaryToolbarViewDesktopEntryViewUnFocusedColorProperty = ThemeColor(nameof(PrimaryToolbarViewDesktopEntryViewUnFocusedColor), "#79747E");
        internal Color PrimaryToolbarViewDesktopEntryViewUnFocusedColor { get => (Color)GetValue(PrimaryToolbarViewDesktopEntryViewUnFocusedColorProperty); set => SetValue(PrimaryToolbarViewDesktopEntryViewUnFocusedColorProperty, value); }
        internal static readonly BindableProperty PrimaryToolbarViewDesktopSeparatorColorProperty = ThemeColor(nameof(PrimaryToolbarViewDesktopSeparatorColor), "#CAC4D0");
        internal Color PrimaryToolbarViewDesktopSeparatorColor { get => (Color)GetValue(PrimaryToolbarViewDesktopSeparatorColorProperty); set => SetValue(PrimaryToolbarViewDesktopSeparatorColorProperty, value); }
        internal static readonly BindableProperty PrimaryToolbarViewEntryViewStrokeColorProperty = ThemeColor(nameof(PrimaryToolbarViewEntryViewStrokeColor), "#79747E");
        internal Color PrimaryToolbarViewEntryViewStrokeColor { get => (Color)GetValue(PrimaryToolbarViewEntryViewStrokeColorProperty); set => SetValue(PrimaryToolbarViewEntryViewStrokeColorProperty, value); }
        internal static readonly BindableProperty ScrollableIndicatorColorProperty = ThemeColor(nameof(ScrollableIndicatorColor), "#F7F2FB");
        internal Color ScrollableIndicatorColor { get => (Color)GetValue(ScrollableIndicatorColorProperty); set => SetValue(ScrollableIndicatorColorProperty, value); }
        internal static readonly BindableProperty ShapeAnnotationListViewBackgroundColorProperty = ThemeColor(nameof(ShapeAnnotationListViewBackgroundColor), "#EEE8F4");
        internal Color ShapeAnnotationListViewBackgroundColor { get => (Color)GetValue(ShapeAnnotationListViewBackgroundColorProperty); set => SetValue(ShapeAnnotationListViewBackgroundColorProperty, value); }
        internal static readonly BindableProperty ShapeAnnotationListViewHoverColorProperty = ThemeColor(nameof(ShapeAnnotationListViewHoverColor), "#1A1D1B20");
        internal Color ShapeAnnotationListViewHoverColor { get => (Color)GetValue(ShapeAnnotationListViewHoverColorProperty); set => SetValue(ShapeAnnotationListViewHoverColorProperty, value); }
        internal static readonly BindableProperty ShapeAnnotationListViewPressedColorProperty = ThemeColor(nameof(ShapeAnnotationListViewPressedColor), "#331D1B20");
        internal Color ShapeAnnotationListViewPressedColor { get => (Color)GetValue(ShapeAnnotationListViewPressedColorProperty); set => SetValue(ShapeAnnotationListViewPressedColorProperty, value); }
        internal static readonly BindableProperty ShapeAnnotationListViewTextColorProperty = ThemeColor(nameof(ShapeAnnotationListViewTextColor), "#1C1B1F");
        internal Color ShapeAnnotationListViewTextColor { get => (Color)GetValue(ShapeAnnotationListViewTextColorProperty); set => SetValue(ShapeAnnotationListViewTextColorProperty, value); }
        internal static readonly BindableProperty StampContextMenuBackgroundColorProperty = ThemeColor(nameof(StampContextMenuBackgroundColor), "#EEE8F4");
        internal Color StampContextMenuBackgroundColor { get => (Color)GetValue(StampContextMenuBackgroundColorProperty); set => SetValue(StampContextMenuBackgroundColorProperty, value); }
        internal static readonly BindableProperty StampContextMenuIsHoveredColorProperty = ThemeColor(nameof(StampContextMenuIsHoveredColor), "#1A1D1B20");
        internal Color StampContextMenuIsHoveredColor { get => (Color)GetValue(StampContextMenuIsHoveredColorProperty); set => SetValue(StampContextMenuIsHoveredColorProperty, value); }
        internal static readonly BindableProperty StampContextMenuIsPressedColorProperty = ThemeColor(nameof(StampContextMenuIsPressedColor), "#331D1B20");
        internal Color StampContextMenuIsPressedColor { get => (Color)GetValue(StampContextMenuIsPressedColorProperty); set => SetValue(StampContextMenuIsPressedColorProperty, value); }
        internal static readonly BindableProperty StampContextMenuSeparatorColorProperty = ThemeColor(nameof(StampContextMenuSeparatorColor), "#CAC4D0");
        internal Color StampContextMenuSeparatorColor { get => (Color)GetValue(StampContextMenuSeparatorColorProperty); set => SetValue(StampContextMenuSeparatorColorProperty, value); }
        internal static readonly BindableProperty StickyNoteIconListViewBackgroundColorProperty = ThemeColor(nameof(StickyNoteIconListViewBackgroundColor), "#EEE8F4");
        internal Color StickyNoteIconListViewBackgroundColor { get => (Color)GetValue(StickyNoteIconListViewBackgroundColorProperty); set => SetValue(StickyNoteIconListViewBackgroundColorProperty, value); }
        internal static readonly BindableProperty StickyNoteIconListViewHoverColorProperty = ThemeColor(nameof(StickyNoteIconListViewHoverColor), "#1A1D1B20");
        internal Color StickyNoteIconListViewHoverColor { get => (Color)GetValue(StickyNoteIconListViewHoverColorProperty); set => SetValue(StickyNoteIconListViewHoverColorProperty, value); }
        internal static readonly BindableProperty StickyNoteIconListViewPressedColorProperty = ThemeColor(nameof(StickyNoteIconListViewPressedColor), "#331D1B20");
        internal Color StickyNoteIconListViewPressedColor { get => (Color)GetValue(StickyNoteIconListViewPressedColorProperty); set => SetValue(StickyNoteIconListViewPressedColorProperty, value); }
        internal static readonly BindableProperty StickyNoteIconListViewTextColorProperty = ThemeColor(nameof(StickyNoteIconListViewTextColor), "#1C1B1F");
        internal Color StickyNoteIconListViewTextColor { get => (Color)GetValue(StickyNoteIconListViewTextColorProperty); set => SetValue(StickyNoteIconListViewTextColorProperty, value); }
        internal static readonly BindableProperty TextMarkupAnnotationListViewBackgroundColorProperty = ThemeColor(nameof(TextMarkupAnnotationListViewBackgroundColor), "#EEE8F4");
        internal Color TextMarkupAnnotationListViewBackgroundColor { get => (Color)GetValue(TextMarkupAnnotationListViewBackgroundColorProperty); set => SetValue(TextMarkupAnnotationListViewBackgroundColorProperty, value); }
        internal static readonly BindableProperty TextMarkupAnnotationListViewHoverColorProperty = ThemeColor(nameof(TextMarkupAnnotationListViewHoverColor), "#1A1D1B20");
        internal Color TextMarkupAnnotationListViewHoverColor { get => (Color)GetValue(TextMarkupAnnotationListViewHoverColorProperty); set => SetValue(TextMarkupAnnotationListViewHoverColorProperty, value); }
        internal static readonly BindableProperty TextMarkupAnnotationListViewPressedColorProperty = ThemeColor(nameof(TextMarkupAnnotationListViewPressedColor), "#331D1B20");
        internal Color TextMarkupAnnotationListViewPressedColor { get => (Color)GetValue(TextMarkupAnnotationListViewPressedColorProperty); set => SetValue(TextMarkupAnnotationListViewPressedColorProperty, value); }
        internal static readonly BindableProperty TextMarkupAnnotationListViewTextColorProperty = ThemeColor(nameof(TextMarkupAnnotationListViewTextColor), "#1C1B1F");
        internal Color TextMarkupAnnotationListViewTextColor { get => (Color)GetValue(TextMarkupAnnotationListViewTextColorProperty); set => SetValue(TextMarkupAnnotationListViewTextColorProperty, value); }
        internal static readonly BindableProperty ToastBackgroundColorProperty = ThemeColor(nameof(ToastBackgroundColor), "#313033");
        internal Color ToastBackgroundColor { get => (Color)GetValue(ToastBackgroundColorProperty); set => SetValue(ToastBackgroundColorProperty, value); }
        internal static readonly BindableProperty ToastTextColorProperty = ThemeColor(nameof(ToastTextColor), "#F4EFF4");
        internal Color ToastTextColor { get => (Color)GetValue(ToastTextColorProperty); set => SetValue(ToastTextColorProperty, value); }
        internal static readonly BindableProperty ToolbarBorderColorProperty = ThemeColor(nameof(ToolbarBorderColor), "#CAC4D0");
        internal Color ToolbarBorderColor { get => (Color)GetValue(ToolbarBorderColorProperty); set => SetValue(ToolbarBorderColorProperty, value); }
        internal static readonly BindableProperty ToolbarDesktopBackgroundColorProperty = ThemeColor(nameof(ToolbarDesktopBackgroundColor), "#F7F2FB");
        internal Color ToolbarDesktopBackgroundColor { get => (Color)GetValue(ToolbarDesktopBackgroundColorProperty); set => SetValue(ToolbarDesktopBackgroundColorProperty, value); }
        internal static readonly BindableProperty ToolbarDesktopTextColorProperty = ThemeColor(nameof(ToolbarDesktopTextColor), "#49454F");
        internal Color ToolbarDesktopTextColor { get => (Color)GetValue(ToolbarDesktopTextColorProperty); set => SetValue(ToolbarDesktopTextColorProperty, value); }
        internal static readonly BindableProperty ViewModeOptionBackgroundColorProperty = ThemeColor(nameof(ViewModeOptionBackgroundColor), "#EEE8F4");
        internal Color ViewModeOptionBackgroundColor { get => (Color)GetValue(ViewModeOptionBackgroundColorProperty); set => SetValue(ViewModeOptionBackgroundColorProperty, value); }
        internal static readonly BindableProperty ViewModeOptionHoverColorProperty = ThemeColor(nameof(ViewModeOptionHoverColor), "#1A1D1B20");
        internal Color ViewModeOptionHoverColor { get => (Color)GetValue(ViewModeOptionHoverColorProperty); set => SetValue(ViewModeOptionHoverColorProperty, value); }
        internal static readonly BindableProperty ViewModeOptionPressedColorProperty = ThemeColor(nameof(ViewModeOptionPressedColor), "#331D1B20");
        internal Color ViewModeOptionPressedColor { get => (Color)GetValue(ViewModeOptionPressedColorProperty); set => SetValue(ViewModeOptionPressedColorProperty, value); }
        internal static readonly BindableProperty ViewModeOptionTextColorProperty = ThemeColor(nameof(ViewModeOptionTextColor), "#1C1B1F");
        internal Color ViewModeOptionTextColor { get => (Color)GetValue(ViewModeOptionTextColorProperty); set => SetValue(ViewModeOptionTextColorProperty, value); }
        internal Color ZoomModeSelectionColor => PageLayoutModeSelectionColor;
        internal Color TooltipBackground { get; set; } = Color.FromArgb("#313033");
        internal Color TooltipTextColor { get; set; } = Color.FromArgb("#F4EFF4");
        internal double TooltipTextSize { get; set; } = 14;

        private static BindableProperty ThemeColor(string name, string color) => BindableProperty.Create(name, typeof(Color), typeof(SfPdfViewer), Color.FromArgb(color));
    }
}
