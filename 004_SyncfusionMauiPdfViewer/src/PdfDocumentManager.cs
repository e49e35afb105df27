using System.ComponentModel;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Opens a document for the viewer: the PDF model the annotations, forms, text and redaction
    /// work on, the page images, and where each page sits in the document view (pages stacked
    /// top to bottom with a gap, in screen units of PageSizeMultiplier per point).
    /// </summary>
    internal class PdfDocumentManager : INotifyPropertyChanged
    {
        /// <summary>The gap between two pages in the document view.</summary>
        internal const double PageSpacing = 8;

        private int pageCount;
        private double pageSizeMultiplier = AnnotationConstants.PageSizeMultiplier;
        private CancellationTokenSource? annotationsLoading;
        private byte[]? documentData;

        public event PropertyChangedEventHandler? PropertyChanged;
        internal event EventHandler<DocumentLoadedEventArgs>? DocumentLoadingCompleted;
        internal event EventHandler<DocumentLoadFailedEventArgs?>? DocumentLoadingFailed;
        internal event EventHandler<PasswordRequestedEventArgs?>? PasswordRequested;
        internal event EventHandler<EventArgs>? AnnotationsLoadingCompleted;
        internal event EventHandler<string>? PdfPageCacheMangerAssigned;

        internal PdfLoadedDocument? LoadedDocument { get; private set; }

        internal string? Password { get; private set; }

        internal bool IsLoadingInProgress { get; set; }

        internal int PageCount
        {
            get => pageCount;
            private set { pageCount = value; OnPropertyChanged(nameof(PageCount)); }
        }

        internal double PageSizeMultiplier
        {
            get => pageSizeMultiplier;
            set { pageSizeMultiplier = value; OnPropertyChanged(nameof(PageSizeMultiplier)); }
        }

        /// <summary>Each page's bounds in the document view (0-based page index), at zoom 1.</summary>
        internal Dictionary<int, Rect> PagesBoundsInfo { get; } = [];

        internal double MaxPageWidth { get; private set; }

        internal double DocumentHeight { get; private set; }

        internal PdfPageContentManager PageContentManager { get; } = new();

        internal PdfPageCacheManager? PdfPageCacheManager { get; private set; }

        internal AnnotationsLoader? annotationsLoader;

        internal TextInfoManager? TextInfoManager { get; set; }

        /// <summary>Opens the document and lays out its pages; on success raises DocumentLoadingCompleted, then loads the annotations and forms.</summary>
        internal void LoadDocument(Stream source, object? documentSource, string? password, FlattenOptions? flattenOptions, CancellationToken cancellationToken = default)
        {
            UnloadCurrentDocument();
            IsLoadingInProgress = true;
            try
            {
                MemoryStream data = new();
                if (source.CanSeek)
                    source.Position = 0;
                source.CopyTo(data);
                documentData = data.ToArray();
                try
                {
                    LoadedDocument = string.IsNullOrEmpty(password) ? new PdfLoadedDocument(new MemoryStream(documentData)) : new PdfLoadedDocument(new MemoryStream(documentData), password);
                }
                catch (Exception ex) when (ex.Message.Contains("password", StringComparison.OrdinalIgnoreCase))
                {
                    IsLoadingInProgress = false;
                    if (string.IsNullOrEmpty(password))
                        PasswordRequested?.Invoke(this, new PasswordRequestedEventArgs(documentSource));
                    else
                        InvokeDocumentLoadFailed(ex, "Can't open an encrypted document. The password is invalid.");
                    return;
                }
                Password = password;
                if (cancellationToken.IsCancellationRequested)
                {
                    UnloadCurrentDocument();
                    InvokeDocumentLoadFailed(null, "Document loading has been cancelled");
                    return;
                }
                LayoutPages();
                PageContentManager.CreateNewPageContentProvider(this, new MemoryStream(documentData), password);
                PageCount = LoadedDocument.Pages.Count;
                IsLoadingInProgress = false;
                DocumentLoadingCompleted?.Invoke(this, new DocumentLoadedEventArgs(PageCount, MaxPageWidth, DocumentHeight));
                LoadAnnotations(flattenOptions ?? FlattenOptions.None);
            }
            catch (Exception ex)
            {
                UnloadCurrentDocument();
                InvokeDocumentLoadFailed(ex, ex.Message);
            }
        }

        internal Task LoadDocumentAsync(Stream source, object? documentSource, string? password, FlattenOptions? flattenOptions, CancellationToken cancellationToken = default) =>
            Task.Run(() => LoadDocument(source, documentSource, password, flattenOptions, cancellationToken), cancellationToken);

        /// <summary>Stacks the pages top to bottom, each as wide as it shows (turned pages swap width and height).</summary>
        private void LayoutPages()
        {
            PagesBoundsInfo.Clear();
            double top = 0;
            MaxPageWidth = 0;
            for (int i = 0; i < LoadedDocument!.Pages.Count; i++)
            {
                PdfPageBase page = LoadedDocument.Pages[i];
                bool turned = page.Rotation is PdfPageRotateAngle.RotateAngle90 or PdfPageRotateAngle.RotateAngle270;
                double width = (turned ? page.Size.Height : page.Size.Width) * PageSizeMultiplier;
                double height = (turned ? page.Size.Width : page.Size.Height) * PageSizeMultiplier;
                PagesBoundsInfo[i] = new Rect(0, top, width, height);
                MaxPageWidth = Math.Max(MaxPageWidth, width);
                top += height + PageSpacing;
            }
            DocumentHeight = Math.Max(0, top - PageSpacing);
        }

        /// <summary>Reads the form fields and every page's annotations, then raises AnnotationsLoadingCompleted.</summary>
        private void LoadAnnotations(FlattenOptions flattenOptions)
        {
            if (annotationsLoader is null || LoadedDocument is null)
                return;
            annotationsLoading = new CancellationTokenSource();
            CancellationToken token = annotationsLoading.Token;
            if (flattenOptions == FlattenOptions.Unsupported)
                FlattenUnsupportedAnnotations();
            annotationsLoader.LoadFormFields(LoadedDocument, token);
            for (int i = 0; i < LoadedDocument.Pages.Count && !token.IsCancellationRequested; i++)
                annotationsLoader.LoadAnnotations(LoadedDocument.Pages[i], i + 1, token);
            if (!token.IsCancellationRequested)
                AnnotationsLoadingCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Marks the annotations the viewer cannot edit to be drawn into their pages on save.</summary>
        private void FlattenUnsupportedAnnotations()
        {
            string[] supported = ["Square", "Circle", "Line", "PolyLine", "Polygon", "Ink", "Highlight", "Underline", "StrikeOut", "Squiggly", "FreeText", "Stamp", "Text", "Link", "Widget", "Popup"];
            foreach (PdfPageBase page in LoadedDocument!.Pages)
                foreach (var annotation in page.Annotations)
                    if (!supported.Contains(annotation.Dictionary["Subtype"]?.ToString()?.TrimStart('/')))
                        annotation.Flatten = true;
        }

        internal void CancelAnnotationsLoadingTask() => annotationsLoading?.Cancel();

        /// <summary>Reads the page images again from the document as it is now (after a redaction, say).</summary>
        internal void ReloadDocument()
        {
            if (LoadedDocument is null)
                return;
            MemoryStream data = new();
            LoadedDocument.Save(data);
            documentData = data.ToArray();
            PageContentManager.Reload(new MemoryStream(documentData), Password);
            PdfPageCacheManager?.Unload();
        }

        internal void InitializePdfPageCacheManager()
        {
            PdfPageCacheManager = new PdfPageCacheManager();
            PdfPageCacheManager.SetContentManager(PageContentManager);
            PdfPageCacheManager.PageSizeMultiplier = PageSizeMultiplier;
            PdfPageCacheMangerAssigned?.Invoke(this, nameof(PdfPageCacheManager));
        }

        internal void UnloadCurrentDocument()
        {
            CancelAnnotationsLoadingTask();
            PageContentManager.DestroyCurrentPageContentProvider();
            PdfPageCacheManager?.Unload();
            LoadedDocument?.Close(true);
            LoadedDocument = null;
            documentData = null;
            Password = null;
            PagesBoundsInfo.Clear();
            MaxPageWidth = 0;
            DocumentHeight = 0;
            IsLoadingInProgress = false;
            if (pageCount != 0)
                PageCount = 0;
        }

        internal void InvokeDocumentLoadFailed(Exception? exception, string message)
        {
            IsLoadingInProgress = false;
            DocumentLoadingFailed?.Invoke(this, new DocumentLoadFailedEventArgs(message));
        }

        /// <summary>A rectangle of page points in screen units.</summary>
        internal Rect GetFactoredRect(Rect rect, double multiplier) => new(rect.X * multiplier, rect.Y * multiplier, rect.Width * multiplier, rect.Height * multiplier);

        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
