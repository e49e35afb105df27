using System.Collections.ObjectModel;
using System.Windows.Input;
using Syncfusion.Maui.Core.Annotations;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Toolbar;
using Syncfusion.Pdf.Parsing;
using Point = Microsoft.Maui.Graphics.Point;
using PointF = Microsoft.Maui.Graphics.PointF;

namespace Syncfusion.Maui.PdfViewer
{
    public partial class SfPdfViewer
    {
        #region Bindable properties

        public static readonly BindableProperty DocumentSourceProperty = BindableProperty.Create(nameof(DocumentSource), typeof(object), typeof(SfPdfViewer), null, propertyChanged: OnDocumentSourceChanged);
        public static readonly BindableProperty PageNumberProperty = BindableProperty.Create(nameof(PageNumber), typeof(int), typeof(SfPdfViewer), 0, BindingMode.OneWayToSource, propertyChanged: OnPageNumberChanged);
        public static readonly BindableProperty PageCountProperty = BindableProperty.Create(nameof(PageCount), typeof(int), typeof(SfPdfViewer), 0);
        public static readonly BindableProperty ZoomFactorProperty = BindableProperty.Create(nameof(ZoomFactor), typeof(double), typeof(SfPdfViewer), 1d, BindingMode.TwoWay, propertyChanged: OnZoomChanged, coerceValue: CoerceZoom);
        public static readonly BindableProperty MinZoomFactorProperty = BindableProperty.Create(nameof(MinZoomFactor), typeof(double), typeof(SfPdfViewer), 0.25, propertyChanged: OnMinZoomChanged, coerceValue: CoerceMinZoom);
        public static readonly BindableProperty MaxZoomFactorProperty = BindableProperty.Create(nameof(MaxZoomFactor), typeof(double), typeof(SfPdfViewer), 4d, propertyChanged: OnMaxZoomChanged, coerceValue: CoerceMaxZoom);
        public static readonly BindableProperty ZoomModeProperty = BindableProperty.Create(nameof(ZoomMode), typeof(ZoomMode), typeof(SfPdfViewer), ZoomMode.Default, propertyChanged: OnZoomModeChanged);
        public static readonly BindableProperty PageLayoutModeProperty = BindableProperty.Create(nameof(PageLayoutMode), typeof(PageLayoutMode), typeof(SfPdfViewer), PageLayoutMode.Continuous, propertyChanged: OnPageLayoutModeChanged);
        public static readonly BindableProperty AnnotationModeProperty = BindableProperty.Create(nameof(AnnotationMode), typeof(AnnotationMode), typeof(SfPdfViewer), AnnotationMode.None, propertyChanged: OnAnnotationModeChanged);
        public static readonly BindableProperty RedactionModeProperty = BindableProperty.Create(nameof(RedactionMode), typeof(RedactionMode), typeof(SfPdfViewer), RedactionMode.None, propertyChanged: OnRedactionModeChanged);
        public static readonly BindableProperty ShowToolbarsProperty = BindableProperty.Create(nameof(ShowToolbars), typeof(bool), typeof(SfPdfViewer), true, propertyChanged: ShowToolbarsPropertyChanged);
        public static readonly BindableProperty ShowScrollHeadProperty = BindableProperty.Create(nameof(ShowScrollHead), typeof(bool), typeof(SfPdfViewer), true, propertyChanged: OnShowScrollHeadPropertyChanged);
        public static readonly BindableProperty IsOutlineViewVisibleProperty = BindableProperty.Create(nameof(IsOutlineViewVisible), typeof(bool), typeof(SfPdfViewer), false, propertyChanged: OnIsOutlineViewVisibleChanged);
        public static readonly BindableProperty IsCommentsPanelVisibleProperty = BindableProperty.Create(nameof(IsCommentsPanelVisible), typeof(bool), typeof(SfPdfViewer), false, propertyChanged: OnIsCommentsPanelVisibleChanged);
        public static readonly BindableProperty EnableDocumentLinkNavigationProperty = BindableProperty.Create(nameof(EnableDocumentLinkNavigation), typeof(bool), typeof(SfPdfViewer), true, propertyChanged: OnEnableDocumentLinkAnnotationPropertyChanged);
        public static readonly BindableProperty EnableHyperlinkNavigationProperty = BindableProperty.Create(nameof(EnableHyperlinkNavigation), typeof(bool), typeof(SfPdfViewer), true, propertyChanged: OnEnableHyperlinkNavigationPropertyChanged);
        public static readonly BindableProperty EnableTextSelectionProperty = BindableProperty.Create(nameof(EnableTextSelection), typeof(bool), typeof(SfPdfViewer), true, propertyChanged: OnEnableTextSelectionPropertyChanged);
        public static readonly BindableProperty PersistZoomOnPageChangeProperty = BindableProperty.Create(nameof(PersistZoomOnPageChange), typeof(bool), typeof(SfPdfViewer), false, propertyChanged: OnPersistZoomOnPageChanged);
        public static readonly BindableProperty EnableLiquidGlassEffectProperty = BindableProperty.Create(nameof(EnableLiquidGlassEffect), typeof(bool), typeof(SfPdfViewer), false, propertyChanged: OnIsLiquidGlassEffectEnabledChanged);
        public static readonly BindableProperty OverscanCountProperty = BindableProperty.Create(nameof(OverscanCount), typeof(int), typeof(SfPdfViewer), 1, propertyChanged: OnOverscanCountChanged);
        public static readonly BindableProperty HorizontalOffsetProperty = BindableProperty.Create(nameof(HorizontalOffset), typeof(double?), typeof(SfPdfViewer), null);
        public static readonly BindableProperty VerticalOffsetProperty = BindableProperty.Create(nameof(VerticalOffset), typeof(double?), typeof(SfPdfViewer), null);
        public static readonly BindableProperty ExtentWidthProperty = BindableProperty.Create(nameof(ExtentWidth), typeof(double), typeof(SfPdfViewer), 0d);
        public static readonly BindableProperty ExtentHeightProperty = BindableProperty.Create(nameof(ExtentHeight), typeof(double), typeof(SfPdfViewer), 0d);

        /// <summary>The document to show: a stream or the bytes of a PDF file.</summary>
        public object? DocumentSource { get => GetValue(DocumentSourceProperty); set => SetValue(DocumentSourceProperty, value); }

        /// <summary>The page in view (1-based).</summary>
        public int PageNumber { get => (int)GetValue(PageNumberProperty); internal set => SetValue(PageNumberProperty, value); }

        public int PageCount { get => (int)GetValue(PageCountProperty); internal set => SetValue(PageCountProperty, value); }

        public double ZoomFactor { get => (double)GetValue(ZoomFactorProperty); set => SetValue(ZoomFactorProperty, value); }

        public double MinZoomFactor { get => (double)GetValue(MinZoomFactorProperty); set => SetValue(MinZoomFactorProperty, value); }

        public double MaxZoomFactor { get => (double)GetValue(MaxZoomFactorProperty); set => SetValue(MaxZoomFactorProperty, value); }

        public ZoomMode ZoomMode { get => (ZoomMode)GetValue(ZoomModeProperty); set => SetValue(ZoomModeProperty, value); }

        public PageLayoutMode PageLayoutMode { get => (PageLayoutMode)GetValue(PageLayoutModeProperty); set => SetValue(PageLayoutModeProperty, value); }

        public AnnotationMode AnnotationMode { get => (AnnotationMode)GetValue(AnnotationModeProperty); set => SetValue(AnnotationModeProperty, value); }

        public RedactionMode RedactionMode { get => (RedactionMode)GetValue(RedactionModeProperty); set => SetValue(RedactionModeProperty, value); }

        public bool ShowToolbars { get => (bool)GetValue(ShowToolbarsProperty); set => SetValue(ShowToolbarsProperty, value); }

        /// <summary>Whether the scroll head (the page number beside the scroll bar) shows while scrolling.</summary>
        public bool ShowScrollHead { get => (bool)GetValue(ShowScrollHeadProperty); set => SetValue(ShowScrollHeadProperty, value); }

        public bool IsOutlineViewVisible { get => (bool)GetValue(IsOutlineViewVisibleProperty); set => SetValue(IsOutlineViewVisibleProperty, value); }

        public bool IsCommentsPanelVisible { get => (bool)GetValue(IsCommentsPanelVisibleProperty); set => SetValue(IsCommentsPanelVisibleProperty, value); }

        public bool EnableDocumentLinkNavigation { get => (bool)GetValue(EnableDocumentLinkNavigationProperty); set => SetValue(EnableDocumentLinkNavigationProperty, value); }

        public bool EnableHyperlinkNavigation { get => (bool)GetValue(EnableHyperlinkNavigationProperty); set => SetValue(EnableHyperlinkNavigationProperty, value); }

        public bool EnableTextSelection { get => (bool)GetValue(EnableTextSelectionProperty); set => SetValue(EnableTextSelectionProperty, value); }

        /// <summary>How many pages beyond those in view are made ready on each side.</summary>
        public int OverscanCount { get => (int)GetValue(OverscanCountProperty); set => SetValue(OverscanCountProperty, value); }

        public double? HorizontalOffset { get => (double?)GetValue(HorizontalOffsetProperty); private set => SetValue(HorizontalOffsetProperty, value); }

        public double? VerticalOffset { get => (double?)GetValue(VerticalOffsetProperty); private set => SetValue(VerticalOffsetProperty, value); }

        public double ExtentWidth { get => (double)GetValue(ExtentWidthProperty); private set => SetValue(ExtentWidthProperty, value); }

        public double ExtentHeight { get => (double)GetValue(ExtentHeightProperty); private set => SetValue(ExtentHeightProperty, value); }

        #endregion

        #region Public members

        public AnnotationSettings AnnotationSettings { get; } = new();

        public RedactionSettings RedactionSettings { get; } = new();

        public TextSearchSettings TextSearchSettings { get; } = new();

        public TextSelectionSettings TextSelectionSettings { get; } = new();

        public PrintSettings PrintSettings { get; } = new();

        public ToolbarCollection Toolbars { get; } = new();

        /// <summary>The annotations of the loaded document.</summary>
        public ReadOnlyObservableCollection<Annotation> Annotations =>
            new(annotationsLoader?.Annotations ?? []);

        public ReadOnlyObservableCollection<FormField> FormFields =>
            new(annotationsLoader?.FormFields ?? []);

        public ObservableCollection<RedactionMark> RedactionMarks => RedactionManager?.RedactionMarks ?? [];

        /// <summary>The annotation selected in the view, or null.</summary>
        public Annotation? SelectedAnnotation { get; internal set; }

        public RedactionMark? SelectedRedactionMark { get; internal set; }

        #endregion

        #region State

        internal PdfDocumentManager? m_documentManager;
        internal ViewportManager? m_viewportManager;
        internal TextSearchManager? m_textSearchManager;
        internal TextInfoManager? m_textInfoManager;
        internal AnnotationsLoader? annotationsLoader;
        internal ChangeTracker? changeTracker;
        internal KeyboardGestureManager? m_keyboardGestureManager;
        internal RedactionManager? RedactionManager { get; set; }

        private string? m_password;
        private FlattenOptions? flattenOptions = FlattenOptions.None;
        private CancellationTokenSource? m_cancellationTokenSource;
        private bool? m_isAsynchronousLoadRequest;
        internal bool m_isControlLoaded;
        private bool m_isDocumentLoaded;
        internal bool m_newDocumentLoad;
        private double m_density = 1;
        private int? m_goToPageRequest;
        private Point? m_scrollToRequest;
        private double? m_zoomToRequest;
        private int? m_overscanCountRequest;
        private PageLayoutMode m_pageLayoutModeRequest = PageLayoutMode.Continuous;
        private PasswordRequestedEventArgs? m_passwordRequestedEventArgs;
        private bool isAnnotationLoaderInitialized;
        private bool pageBufferPerSideModifiedInternal;
        internal bool modificationMade;
        private double preserveZoom = 1;
        private DisplayOrientation previousDeviceOrientation;
        private ObservableCollection<OutlineElement>? documentOutline;
        internal StickyNoteAnnotation? focusedStickyNote;
        internal InkEraserView? eraserPointer;
        internal bool eraserPressed;
        internal List<Annotation> BackupAnnotations { get; } = [];
        internal List<InkAnnotation>? BackUpAnnotations { get; set; } = [];
        internal bool IsZoomModeChanging { get; set; }
        internal bool IsSinglePageScrollViewInitializing { get; set; }
        /// <summary>The custom stamp made last; it is the stamp the next tap in the stamp mode puts on the page.</summary>
        internal StandardStamps? CreatedCustomStamp
        {
            get => createdCustomStamp;
            set => PendingCustomStamp = createdCustomStamp = value;
        }

        private StandardStamps? createdCustomStamp;

        /// <summary>The standard stamp picked from the stamp list; the next tap in the stamp mode puts it on the page.</summary>
        internal StampType? PendingStampType { get; set; }

        /// <summary>The custom stamp picked from the stamp list (its picture); it goes before PendingStampType.</summary>
        internal StandardStamps? PendingCustomStamp { get; set; }
        internal SecondaryAnnotationToolbarViewModel SecondaryAnnotationToolbarViewModel { get; } = new();
        internal ToolbarToolTipSettings? TooltipSettings { get; set; }
        internal SfToolbar? previousToolbar;

        #endregion

        #region Views

        internal SfInteractiveScrollViewExt? ScrollView { get; private set; }
        internal PdfDocumentView? DocumentView { get; private set; }
        internal SinglePageViewContainer? SinglePageViewContainer { get; private set; }
        internal BusyIndicator? LoadingIndicator { get; private set; }
        internal Grid? ToolbarGridView { get; private set; }
        internal Grid? PrimaryToolbarGridViewDesktop { get; set; }
        internal Grid? SecondaryToolbarGridViewDesktop { get; set; }
        internal Grid? TopToolbarGridViewMobile { get; set; }
        internal Grid? BottomToolbarGridViewMobile { get; set; }
        internal ScrollableViewContainer? ScrollViewGridDesktop { get; set; }
        internal Grid? ScrollViewGridMobile { get; set; }
        internal Grid? ScrollableIndicatorStart { get; set; }
        internal Grid? ScrollableIndicatorEnd { get; set; }
        internal Grid? RedactionOverlay { get; set; }
        internal Grid? RedactionPageDialogOverlay { get; set; }
        internal Border? toast;
        internal Label? toastText;

        internal PrimaryToolbarViewDesktop? TopToolbarDesktop { get; set; }
        internal AnnotationsToolbarViewDesktop? AnnotationsToolbarViewDesktop { get; set; }
        internal RedactionToolbarViewDesktop? RedactionToolbarViewDesktop { get; set; }
        internal HighlightAnnotationToolbarViewDesktop? HighlightAnnotationToolbarViewDesktop { get; set; }
        internal UnderlineAnnotationToolbarViewDesktop? UnderlineAnnotationToolbarViewDesktop { get; set; }
        internal StrikeOutAnnotationToolbarViewDesktop? StrikeOutAnnotationToolbarViewDesktop { get; set; }
        internal SquigglyAnnotationToolbarViewDesktop? SquigglyAnnotationToolbarViewDesktop { get; set; }
        internal DesktopAnnotationToolbarView? InkSecondaryAnnotationToolbarViewDesktop { get; set; }
        internal DesktopAnnotationToolbarView? EraserSecondaryAnnotationToolbarViewDesktop { get; set; }
        internal DesktopAnnotationToolbarView? StampAnnotationToolbarViewDesktop { get; set; }
        internal DesktopAnnotationToolbarView? StickyNoteSecondaryAnnotationToolbarViewDesktop { get; set; }
        internal DesktopAnnotationToolbarView? FreeTextSecondaryAnnotationToolbarViewDesktop { get; set; }
        internal DesktopAnnotationToolbarView? ShapeAnnotationsToolbarViewDesktop { get; set; }
        internal DesktopAnnotationToolbarView? TextMarkupToolbarViewDesktop { get; set; }
        internal ArrowSecondaryAnnotationToolbarViewDesktop? ArrowSecondaryAnnotationToolbarViewDesktop { get; set; }
        internal CircleSecondaryAnnotationToolbarViewDesktop? CircleSecondaryAnnotationToolbarViewDesktop { get; set; }
        internal LineSecondaryAnnotationToolbarViewDesktop? LineSecondaryAnnotationToolbarViewDesktop { get; set; }
        internal PolygonSecondaryAnnotationToolbarViewDesktop? PolygonSecondaryAnnotationToolbarViewDesktop { get; set; }
        internal PolylineSecondaryAnnotationToolbarViewDesktop? PolylineSecondaryAnnotationToolbarViewDesktop { get; set; }
        internal RectangleSecondaryAnnotationToolbarViewDesktop? RectangleSecondaryAnnotationToolbarViewDesktop { get; set; }
        internal MoreOptionToolbarLayout? MoreOptionToolbarLayoutViewDesktop { get; set; }
        internal MoreOptionToolbarLayout? StampMoreOptionLayoutViewDesktop { get; set; }
        internal MoreOptionToolbarLayout? ViewModeOptionsLayout { get; set; }
        internal MoreOptionToolbarLayout? PageSizeListViewLayout { get; set; }
        internal MoreOptionToolbarLayout? ShapeAnnotationListViewLayout { get; set; }
        internal MoreOptionToolbarLayout? TextMarkupListViewLayout { get; set; }
        internal MoreOptionToolbarLayout? StickyNoteIconListViewLayout { get; set; }
        internal MoreOptionToolbarLayout? FontSizeListViewLayout { get; set; }
        internal MoreOptionToolbarLayout? RedactionLayout { get; set; }
        internal MoreOptionToolbarLayout? RedactionPageDialogLayout { get; set; }
        internal MoreOptionToolbarLayout? RedactionDialogMobileLayout { get; set; }
        internal ViewModeOptions? ViewModeOptionsDesktop { get; set; }
        internal PageSizeListView? PageSizeListView { get; set; }
        internal ShapeAnnotationListView? ShapeAnnotationListView { get; set; }
        internal TextMarkupAnnotationListView? TextMarkupAnnotationListView { get; set; }
        internal StickyNoteIconListView? StickyNoteIconListView { get; set; }
        internal FontSizeListView? FontSizeListView { get; set; }
        internal FileOperationListView? FileOperationListView { get; set; }
        internal StampListView? StandardStampListView { get; set; }
        internal StampListView? CustomStampListView { get; set; }
        internal CustomStampDialog? CustomStampViewDialog { get; set; }
        internal StampContextMenu? StampContextMenu { get; set; }

        internal TopToolbarView? TopToolbarMobile { get; set; }
        internal BottomToolbarView? BottomToolbarViewMobile { get; set; }
        internal MoreOptionToolbarLayout? MoreOptionToolbarLayoutViewMobile { get; set; }
        internal MoreOptionToolbarView? MoreOptionToolbarViewMobile { get; set; }
        internal PageSettingsLayoutView? PageSettingsLayoutViewMobile { get; set; }
        internal PageLayoutModeToolbar? PageSettingsLayoutMobile { get; set; }
        internal ZoomModeView? ZoomModeViewMobile { get; set; }
        internal ZoomToolbar? ZoomModeToolbarMobile { get; set; }
        internal SearchToolbar? SearchToolbarViewMobile { get; set; }
        internal MatchCaseToolbar? MatchCaseToolbarLayoutMobile { get; set; }
        internal ColorToolbarView? ColorToolbarViewMobile { get; set; }
        internal SliderToolbarView? SliderToolbarViewMobile { get; set; }
        internal StickyNoteIconsToolbarView? StickyNoteIconsViewMobile { get; set; }
        internal RedactionIconsToolbarView? RedactionIconsViewMobile { get; set; }
        internal ShapeAnnotationsToolbarView? ShapeAnnotationsToolbarViewMobile { get; set; }
        internal TextMarkupToolbarView? TextMarkupToolbarViewMobile { get; set; }
        internal FreeTextSecondaryAnnotationToolbarView? FreeTextEditToolbarViewMobile { get; set; }
        internal InkSecondaryAnnotationToolbarView? InkEditToolbarViewMobile { get; set; }
        internal EraserSecondaryAnnotationToolbarView? EraserEditToolbarViewMobile { get; set; }
        internal LineSecondaryAnnotationToolbarView? LineEditToolbarViewMobile { get; set; }
        internal ArrowSecondaryAnnotationToolbarView? ArrowEditToolbarViewMobile { get; set; }
        internal RectangleSecondaryAnnotationToolbarView? RectangleEditToolbarViewMobile { get; set; }
        internal CircleSecondaryAnnotationToolbarView? CircleEditToolbarViewMobile { get; set; }
        internal PolygonSecondaryAnnotationToolbarView? PolygonEditToolbarViewMobile { get; set; }
        internal PolylineSecondaryAnnotationToolbarView? PolylineEditToolbarViewMobile { get; set; }
        internal HighlightAnnotationToolbarView? HighlightEditToolbarViewMobile { get; set; }
        internal UnderlineAnnotationToolbarView? UnderlineEditToolbarViewMobile { get; set; }
        internal StrikeOutAnnotationToolbarView? StrikeOutEditToolbarViewMobile { get; set; }
        internal SquigglyAnnotationToolbarView? SquigglyEditToolbarViewMobile { get; set; }
        internal StickyNoteSecondaryAnnotationToolbarView? StickyNoteEditToolbarViewMobile { get; set; }
        internal StampSecondaryAnnotationToolbarView? StampEditToolbarViewMobile { get; set; }
        internal StampViewDialog? StampViewDialogMobile { get; set; }
        internal CustomStampDialogMobile? CustomStampViewDialogMobile { get; set; }
        internal RedactionDialogMobile? RedactionDialogMobile { get; set; }

        internal ColorPalette? ColorPalette { get; set; }
        internal OpacityPalette? OpacityPalette { get; set; }
        internal ThicknessPalette? ThicknessPalette { get; set; }
        internal StrokeAndFillColorPalette? StrokeAndFillColorPalette { get; set; }
        internal FreeTextColorPalette? FreeTextColorPalette { get; set; }
        internal SearchDialog? SearchDialog { get; set; }
        internal OutlineView? OutlineView { get; set; }
        internal CommentsPanel? CommentsPanel { get; set; }
        internal PageCountLabelView? PageCountLabelView { get; set; }
        internal StickyNoteDialog? StickyNoteDialog { get; set; }
        internal RedactionDialog? RedactionDialog { get; set; }
        internal RedactionPageDialog? RedactionPageDialog { get; set; }
        private PasswordDialog? passwordDialog;
        private MessageDialog? messageDialog;
        private HyperlinkDialog? hyperlinkDialog;
        private SignatureViewOverlay? signatureViewOverlay;

        #endregion
    }
}
