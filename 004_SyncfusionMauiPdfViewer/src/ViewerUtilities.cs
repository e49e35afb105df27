using Syncfusion.Pdf;
using SfColor = Syncfusion.Drawing.Color;
using SfRectangleF = Syncfusion.Drawing.RectangleF;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>Conversions between page points, the document view's coordinates and the PDF library's values.</summary>
    internal static class ConversionUtil
    {
        /// <summary>The rectangle holding all the given rectangles.</summary>
        internal static RectF GetBoundingBox(List<RectF> rectangles)
        {
            if (rectangles.Count == 0)
                return RectF.Zero;
            float x = rectangles.Min(r => r.X), y = rectangles.Min(r => r.Y);
            return new RectF(x, y, rectangles.Max(r => r.Right) - x, rectangles.Max(r => r.Bottom) - y);
        }

        internal static Rect GetBoundingBox(List<Rect> rectangles) => GetBoundingBox(rectangles.Select(r => (RectF)r).ToList());

        internal static RectF ConvertRectangleFToRectF(SfRectangleF r) => new(r.X, r.Y, r.Width, r.Height);

        internal static double ConvertPdfRotateAngleToDouble(PdfPageRotateAngle angle) => (int)angle * 90;

        internal static SfColor ToSfColor(Color color, double opacity) =>
            SfColor.FromArgb((int)Math.Round(color.Alpha * opacity * 255), (int)Math.Round(color.Red * 255), (int)Math.Round(color.Green * 255), (int)Math.Round(color.Blue * 255));

        /// <summary>A point of an unrotated page (from its top left) as it shows on the page turned by the rotation.</summary>
        internal static Point AdjustForRotation(double width, double height, PdfPageRotateAngle rotation, double x, double y) => rotation switch
        {
            PdfPageRotateAngle.RotateAngle90 => new Point(height - y, x),
            PdfPageRotateAngle.RotateAngle180 => new Point(width - x, height - y),
            PdfPageRotateAngle.RotateAngle270 => new Point(y, width - x),
            _ => new Point(x, y),
        };

        internal static Rect AdjustForRotation(double width, double height, PdfPageRotateAngle rotation, Rect r) => rotation switch
        {
            PdfPageRotateAngle.RotateAngle90 => new Rect(height - r.Bottom, r.X, r.Height, r.Width),
            PdfPageRotateAngle.RotateAngle180 => new Rect(width - r.Right, height - r.Bottom, r.Width, r.Height),
            PdfPageRotateAngle.RotateAngle270 => new Rect(r.Y, width - r.Right, r.Height, r.Width),
            _ => r,
        };

        /// <summary>A point on the turned page back on the unrotated page.</summary>
        internal static Point ReverseRotation(double width, double height, PdfPageRotateAngle rotation, double x, double y) => rotation switch
        {
            PdfPageRotateAngle.RotateAngle90 => new Point(y, height - x),
            PdfPageRotateAngle.RotateAngle180 => new Point(width - x, height - y),
            PdfPageRotateAngle.RotateAngle270 => new Point(width - y, x),
            _ => new Point(x, y),
        };

        internal static Rect ReverseRotation(double width, double height, PdfPageRotateAngle rotation, Rect r) => rotation switch
        {
            PdfPageRotateAngle.RotateAngle90 => new Rect(r.Y, height - r.Right, r.Height, r.Width),
            PdfPageRotateAngle.RotateAngle180 => new Rect(width - r.Right, height - r.Bottom, r.Width, r.Height),
            PdfPageRotateAngle.RotateAngle270 => new Rect(width - r.Bottom, r.X, r.Height, r.Width),
            _ => r,
        };

        /// <summary>The page (1-based) under a point of the zoomed content; in single-page layout the current page.</summary>
        internal static int GetPageNumberFromClientPoint(PointF point, ViewportManager viewportManager, PageLayoutMode mode)
        {
            if (mode == PageLayoutMode.Single)
                return viewportManager.CurrentPageNumber;
            double zoom = viewportManager.ZoomFactor;
            foreach (var (index, bounds) in viewportManager.PagesBoundsInfo)
                if (point.Y / zoom >= bounds.Top && point.Y / zoom <= bounds.Bottom)
                    return index + 1;
            return viewportManager.CurrentPageNumber;
        }

        /// <summary>A point of the zoomed content as a point on the page, in page points.</summary>
        internal static PointF ConvertClientPointToPagePoint(PointF point, int pageNumber, Size contentSize, double documentViewHeight, ViewportManager viewportManager, double pageSizeMultiplier, PageLayoutMode mode)
        {
            double zoom = viewportManager.ZoomFactor <= 0 ? 1 : viewportManager.ZoomFactor;
            Rect page = mode == PageLayoutMode.Continuous && viewportManager.PagesBoundsInfo.TryGetValue(pageNumber - 1, out Rect bounds) ? bounds : Rect.Zero;
            return new PointF((float)((point.X / zoom - page.X) / pageSizeMultiplier), (float)((point.Y / zoom - page.Y) / pageSizeMultiplier));
        }

        /// <summary>A point on a page (in page points) as a point in the scroll view's visible area.</summary>
        internal static PointF ConvertPagePointToClientPoint(PointF point, int pageNumber, SfInteractiveScrollViewExt scrollView, double documentViewHeight, ViewportManager viewportManager, double pageSizeMultiplier)
        {
            double zoom = viewportManager.ZoomFactor <= 0 ? 1 : viewportManager.ZoomFactor;
            Rect page = scrollView is SinglePageScrollView || !viewportManager.PagesBoundsInfo.TryGetValue(pageNumber - 1, out Rect bounds) ? Rect.Zero : bounds;
            return new PointF((float)((page.X + point.X * pageSizeMultiplier) * zoom - scrollView.ScrollX), (float)((page.Y + point.Y * pageSizeMultiplier) * zoom - scrollView.ScrollY));
        }
    }

    internal static class DispatcherUtils
    {
        /// <summary>Runs the action on the view's dispatcher thread: at once when already on it, else queued.</summary>
        internal static void Dispatch(BindableObject view, Action action)
        {
            IDispatcher? dispatcher = view.Dispatcher ?? Application.Current?.Dispatcher;
            if (dispatcher is null || !dispatcher.IsDispatchRequired)
                action();
            else
                dispatcher.Dispatch(action);
        }
    }

    internal static class ViewUtils
    {
        /// <summary>Draws freehand strokes (each x y x y ...) as connected lines with the canvas's stroke settings.</summary>
        internal static void DrawStrokes(ICanvas canvas, IEnumerable<List<float>> strokes)
        {
            foreach (var stroke in strokes)
            {
                var path = new PathF();
                for (int i = 0; i + 1 < stroke.Count; i += 2)
                {
                    if (i == 0)
                        path.MoveTo(stroke[0], stroke[1]);
                    else
                        path.LineTo(stroke[i], stroke[i + 1]);
                }
                canvas.DrawPath(path);
            }
        }

        /// <summary>Asks the platform to draw the view sharp at this zoom; rasterising is the renderer's part, so there is nothing to change here.</summary>
        internal static void PreserveQualityOnZoom(View? view, double zoomFactor)
        {
        }
    }

    internal static class CollectionUtils
    {
        /// <summary>What to add (in desired, not in current) and what to remove (in current, not in desired).</summary>
        internal static void CompareLists(List<int> current, List<int> desired, out List<int> toAdd, out List<int> toRemove)
        {
            toAdd = desired.Except(current).ToList();
            toRemove = current.Except(desired).ToList();
        }
    }

    internal static class AnnotationConstants
    {
        /// <summary>The zoom the annotation views are drawn at; the viewer keeps it current.</summary>
        internal static double ZoomFactor { get; set; } = 1;
        /// <summary>Screen units per page point (96 dpi against 72).</summary>
        internal const double PageSizeMultiplier = 96d / 72d;
        internal const int SelectionBorderMargin = 8;
        internal const int SelectionBorderThickness = 1;
        internal const float SignatureFontSize = 16;
        internal const float SignatureInkStrokeSize = 2;
        internal const float MaximumFreeHandSignatureDimension = 200;
        internal static readonly Size DefaultMaximumSize = new(double.MaxValue, double.MaxValue);
        internal static readonly Size DefaultMinimumSize = new(10, 10);
        internal static readonly Size ApprovedStampSize = new(158, 50);
        internal static readonly Size AsIsStampSize = new(84, 50);
        internal static readonly Size CompletedStamSize = new(158, 50);
        internal static readonly Size ConfidentialStampSize = new(180, 50);
        internal static readonly Size DepartmentalStampSize = new(190, 50);
        internal static readonly Size DraftStampSize = new(104, 50);
        internal static readonly Size ExpiredStampSize = new(130, 50);
        internal static readonly Size FinalStampSize = new(96, 50);
        internal static readonly Size ForCommentStampSize = new(180, 50);
        internal static readonly Size ForPublicReleaseStampSize = new(260, 50);
        internal static readonly Size InformationOnlyStampSize = new(250, 50);
        internal static readonly Size NotApprovedStampSize = new(200, 50);
        internal static readonly Size NotForPublicReleaseStamSize = new(300, 50);
        internal static readonly Size PreliminaryResultsStampSize = new(280, 50);
        internal static readonly Size VoidStampSize = new(84, 50);
    }

    internal static class FormConstants
    {
        internal const float MaxComboBoxListViewHeight = 200;
        internal const float MiniComboBoxListViewHeight = 40;
    }

    internal static class ToolbarConstants
    {
        internal const double TopToolbarDesktopHeight = 56;
        internal const double ToolbarPaddingHeight = 8;
        internal const double IconSize = 24;
        internal const double ListViewWidthDesktop = 200;
        internal const double ListViewWidthMobile = 160;
        internal const double ListViewToolbarTopMargin = 4;
        internal const double MoreOptionToolbarWidth = 200;
        internal const double MoreOptionToolbarTopMargin = 4;
        internal const double ViewModeOptionsListViewWidth = 200;
        internal const double ViewModeOptionsLabelItemsWidthRequest = 140;
        internal const double PageListViewLabelItemsWidthRequest = 140;
        internal const double ShapeAnnotationListViewLabelItemsWidthRequest = 110;
        internal const double TextMarkupAnnotationListViewLabelItemsWidthRequest = 110;
        internal const double StickyNoteIconListViewLabelItemsWidthRequest = 110;
        internal const double StickyNoteIconListView = 160;
        internal const double StampListViewLabelWidth = 140;
        internal const double StampListViewToolbarWidth = 200;
        internal const double StampTabBarHeight = 48;
        internal const double ToolBarButtonIconLabelWidthRequest = 110;
        internal const double SearchDialogWidth = 360;
        internal const double CommentsPanelWidth = 320;
        internal const double CommentsPanelMinWidth = 240;
    }

    /// <summary>The look of the toolbars and dialogs when the liquid glass effect is on.</summary>
    internal static class LiquidGlassConstants
    {
        internal const double ButtonFontSize = 14;
        internal const double ButtonStrokeThickness = 1;
        internal const double DialogCornerRadius = 20;
        internal const double DesktopDropDownWidth = 220;
        internal static readonly Thickness DropDownLiquidGlassPadding = new(8);
        internal static readonly Thickness DropDownNormalPadding = new(0);
        internal static readonly Color ButtonStrokeColor = Color.FromArgb("#33FFFFFF");
        internal static readonly Color CheckBoxCheckedColor = Color.FromArgb("#0A84FF");
        internal static readonly Color PrimaryButtonBackgroundColor = Color.FromArgb("#0A84FF");
        internal static readonly Color PrimaryButtonHoverColor = Color.FromArgb("#3395FF");
        internal static readonly Color PrimaryButtonTextColor = Colors.White;
        internal static readonly Color PrimaryFlatButtonBackgroundColor = Colors.Transparent;
        internal static readonly Color PrimaryFlatButtonHoverColor = Color.FromArgb("#1A0A84FF");
        internal static readonly Color PrimaryFlatButtonTextColor = Color.FromArgb("#0A84FF");
        internal static readonly Color SecondaryFlatButtonBackgroundColor = Colors.Transparent;
        internal static readonly Color SecondaryFlatButtonDisabledColor = Color.FromArgb("#14000000");
        internal static readonly Color SecondaryFlatButtonHoverColor = Color.FromArgb("#14000000");
        internal static readonly Color SecondaryFlatButtonTextColor = Color.FromArgb("#1C1B1F");
        internal static readonly Color SliderThumbColor = Color.FromArgb("#0A84FF");
        internal static readonly Color SliderTrackColor = Color.FromArgb("#0A84FF");
        internal static readonly Color TabViewNormalColor = Color.FromArgb("#49454F");
        internal static readonly Color TabViewSelectionColor = Color.FromArgb("#0A84FF");
    }

    /// <summary>The toolbar icons, as characters of a symbol font.</summary>
    internal static class ToolbarMaterialFontName
    {
        internal const string Annotation = "\u270E", AreaRedact = "\u25A7", Arrow = "\u2197", BackIcon = "\u2190", Bookmark = "\u2691", Circle = "\u25EF", CircleCheck = "\u2714",
            Close = "\u2715", Cloud = "\u2601", Comment = "\u2709", ContinuousPage = "\u2630", Delete = "\u2326", Edit = "\u270F", EditProperties = "\u2699", Eraser = "\u232B",
            File = "\u25A4", FitToPage = "\u2B1A", FitToWidth = "\u2194", FreeText = "T", Help = "?", Highlight = "\u2592", Ink = "\u2712", Insert = "\u2038", Key = "\u26BF", Line = "\u2571",
            MoreOption = "\u22EE", NewParagraph = "\u00B6", NextPage = "\u203A", Notes = "\u2630", Opacity = "\u25D1", PageEdit = "\u2398", PageRedact = "\u25A9", PageSettings = "\u2699",
            Paragraph = "\u00B6", Plus = "+", Polygon = "\u2B20", Polyline = "\u2A4B", PreviousPage = "\u2039", Print = "\u2399", Rectangle = "\u25AD", Redo = "\u21B7", RightArrow = "\u2192",
            Search = "\u2315", Shape = "\u25A0", Signature = "\u270D", SinglePage = "\u25AF", Square = "\u25A1", Squiggly = "\u223F", Stamp = "\u2756", StickyNoteIcons = "\u2709",
            StokeColor = "\u25CC", StrikeThrough = "S", TextColor = "A", TextFillColor = "\u25A3", TextMarkup = "\u2261", TextRedact = "\u2588", TextSize = "\u24C9", Thickness = "\u2261",
            Underline = "U", Undo = "\u21B6", ZoomMode = "\u2315";
    }

    /// <summary>The viewer's texts (English).</summary>
    internal static class SfPdfViewerResources
    {
        private static readonly Dictionary<string, string> English = new()
        {
            ["AddHighlightToastMessage"] = "Select text to highlight", ["AddSquigglyToastMessage"] = "Select text to add squiggly", ["AddStrikeoutToastMessage"] = "Select text to strike out",
            ["AddUnderlineToastMessage"] = "Select text to underline", ["AddStampToastMessage"] = "Tap to add a stamp", ["AddStickyNoteToastMessage"] = "Tap to add a sticky note",
            ["DrawArrowToastMessage"] = "Drag to draw an arrow", ["DrawCircleToastMessage"] = "Drag to draw a circle", ["DrawCloudToastMessage"] = "Tap to draw a cloud",
            ["DrawLineToastMessage"] = "Drag to draw a line", ["DrawPolygonToastMessage"] = "Tap to draw a polygon", ["DrawPolylineToastMessage"] = "Tap to draw a polyline",
            ["DrawSquareToastMessage"] = "Drag to draw a rectangle", ["AddReply"] = "Add reply", ["AddYourComment"] = "Add your comment", ["EditYourComment"] = "Edit your comment",
            ["ApplyRedactionsConfirmation"] = "The marked content will be removed for good. Apply the redactions?", ["CanOpenWebPage"] = "Do you want to open", ["OpenWebPage"] = "Open web page",
            ["ContinuousPage"] = "Continuous page", ["PageByPage"] = "Page by page", ["CreateStamps"] = "Create stamp", ["CustomStamps"] = "Custom stamps", ["StandardStamps"] = "Standard stamps",
            ["CurrentPage"] = "Current page", ["SpecificPage"] = "Specific page", ["EvenPagesOnly"] = "Even pages only", ["OddPagesOnly"] = "Odd pages only", ["PageRange"] = "Page range",
            ["MarkPageRange"] = "Mark page range", ["CustomText"] = "Custom text", ["DocumentLoadFailed"] = "The document could not be loaded.", ["FreeTextEditorPlaceHolder"] = "Enter text",
            ["FitToPage"] = "Fit to page", ["FitToWidth"] = "Fit to width", ["FillColor"] = "Fill color", ["FillOpacity"] = "Fill opacity", ["FontColor"] = "Font color", ["FontSize"] = "Font size",
            ["GuestUser"] = "Guest User", ["InvalidPageNumber"] = "Invalid page number", ["InvalidPasswordError"] = "The password is not valid.", ["MatchCase"] = "Match case",
            ["NewParagraph"] = "New paragraph", ["NoColor"] = "No color", ["NoComments"] = "No comments", ["OutlineColor"] = "Outline color", ["RedactArea"] = "Redact area",
            ["RedactPages"] = "Redact pages", ["RedactText"] = "Redact text", ["RedactedAreaFillColor"] = "Redacted area fill color", ["RedactionMarkAppearance"] = "Redaction mark appearance",
            ["RedactionProperties"] = "Redaction properties", ["RepeatOverlayText"] = "Repeat overlay text", ["UseOverlayText"] = "Use overlay text", ["Strikeout"] = "Strikeout",
            ["XFAFormNotSupportedMessage"] = "This PDF cannot be loaded because it contains an XFA form.",
        };

        /// <summary>The text for a key; a key without an entry is its own text (most keys are plain English words).</summary>
        internal static string? GetLocalizedString(string key) => English.TryGetValue(key, out string? text) ? text : key;
    }

    internal static class SfPdfViewerExtensions
    {
        /// <summary>Names the view for screen readers and UI automation.</summary>
        internal static void SetAccessibility(this VisualElement view, string description = "", string hint = "", SemanticHeadingLevel headingLevel = SemanticHeadingLevel.None)
        {
            SemanticProperties.SetDescription(view, description);
            if (!string.IsNullOrEmpty(hint))
                SemanticProperties.SetHint(view, hint);
            SemanticProperties.SetHeadingLevel(view, headingLevel);
            if (string.IsNullOrEmpty(view.AutomationId) && !string.IsNullOrEmpty(description))
                view.AutomationId = description;
        }

        /// <summary>Sets the screen reader's description and heading level.</summary>
        internal static void SetAccessibility(this VisualElement view, string description, SemanticHeadingLevel headingLevel)
            => view.SetAccessibility(description, string.Empty, headingLevel);
    }
}
