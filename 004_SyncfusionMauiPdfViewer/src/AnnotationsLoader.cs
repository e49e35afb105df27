namespace Syncfusion.Maui.PdfViewer
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Graphics;
    using Syncfusion.Maui.Core.Internals;
    using Syncfusion.Pdf;
    using Syncfusion.Pdf.Graphics;
    using Syncfusion.Pdf.Interactive;
    using Syncfusion.Pdf.IO;
    using Syncfusion.Pdf.Parsing;
    using Syncfusion.Pdf.Primitives;
    using Rect = Microsoft.Maui.Graphics.Rect;
    using Size = Syncfusion.Drawing.SizeF;


    using TapEventArgs = Syncfusion.Maui.Core.Internals.TapEventArgs;
    using KeyEventArgs = Syncfusion.Maui.Core.Internals.KeyEventArgs;
    using InkErasedEventArgs = Syncfusion.Maui.Core.Annotations.InkErasedEventArgs;

    /// <summary>
    /// Loads and manages PDF annotations, including parsing, rendering, saving, and user interactions.
    /// </summary>
    internal class AnnotationsLoader : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets a value indicating whether document hyperlinks are tappable (and allow ctrl+click navigation on Desktop platforms).
        /// </summary>
        internal bool EnableDocumentLinkNavigation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether web hyperlinks are tappable (and allow ctrl+click navigation on Desktop platforms).
        /// </summary>
        internal bool EnableHyperlinkNavigation { get; set; }

        /// <summary>
        /// Occurs when a link annotation is tapped.
        /// </summary>
        internal event EventHandler<LinkTappedEventArgs>? LinkTapped;

        /// <summary>
        /// Occurs when an annotation container is tapped.
        /// </summary>
        internal event EventHandler? AnnotationContainerTapped;

        /// <summary>
        /// Occurs when a form field is tapped.
        /// </summary>
        internal event EventHandler<FormFieldEventArgs>? FormFieldTapped;

        /// <summary>
        /// Occurs when the smart pen color property is changed.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        private AnnotationMode annotationMode;
        
        private PageLayoutMode pageLayoutMode;

        /// <summary>
        /// Occurs when a request to change the pan mode is sent.
        /// </summary>
        internal event EventHandler<PanModeChangeRequestedEventArgs>? PanModeChangeRequested;

        /// <summary>
        /// Occurs when an annotation is selected.
        /// </summary>
        internal event EventHandler<AnnotationEventArgs>? AnnotationSelected;

        /// <summary>
        /// Occurs when an annotation is deselected.
        /// </summary>
        internal event EventHandler<AnnotationEventArgs>? AnnotationDeselected;

        /// <summary>
        /// Occurs when an annotation is added.
        /// </summary>
        internal event EventHandler<AnnotationEventArgs>? AnnotationAdded;

        /// <summary>
        /// Occurs when an ink session ends.
        /// </summary>
        internal event EventHandler<InkSessionEndedEventArgs>? InkSessionEnded;

        /// <summary>
        /// Occurs when an annotation's property is about to change.
        /// </summary>
        internal event EventHandler<AnnotationPropertyChangingEventArgs>? AnnotationPropertyChanging;

        /// <summary>
        /// Occurs when an annotation's property has changed.
        /// </summary>
        internal event EventHandler<PropertyChangedEventArgs>? AnnotationPropertyChanged;

        /// <summary>
        /// Occurs when a form field's property has changed.
        /// </summary>
        internal event EventHandler<PropertyChangedEventArgs>? FormFieldPropertyChanged;

        /// <summary>
        /// Occurs when a form widget's property has changed.
        /// </summary>
        internal event EventHandler<PropertyChangedEventArgs>? FormWidgetPropertyChanged;

        /// <summary>
        /// Occurs when a form field focus has changed.
        /// </summary>
        internal event EventHandler<FormFieldFocusChangedEvenArgs>? FormFieldFocusChanged;

        /// <summary>
        /// Occurs when an ink is erased.
        /// </summary>
        internal event EventHandler<InkErasedEventArgs>? InkErased;

        /// <summary>
        /// Occurs when the page is tapped.
        /// </summary>
        internal event EventHandler? PageTapped;

        /// <summary>
        /// Occurs when the page is tapped to add a signature annotation.
        /// </summary>
        internal event EventHandler<AnnotationEventArgs>? PageTappedToAddSignature;

        /// <summary>
        /// Occurs when a sticky note is double-tapped.
        /// </summary>
        internal event EventHandler<AnnotationEventArgs>? StickyNoteDoubleTapped;

        /// <summary>
        /// Occurs when a sticky note is selected.
        /// </summary>
        internal event EventHandler<AnnotationEventArgs>? StickyNoteSelected;

        /// <summary>
        /// Occurs when a sticky note is pointer-entered.
        /// </summary>
        internal event EventHandler<AnnotationEventArgs>? StickyNotePointerEntered;

        /// <summary>
        /// Occurs when a sticky note is pointer-exited.
        /// </summary>
        internal event EventHandler<AnnotationEventArgs>? StickyNotePointerExited;

        /// <summary>
        /// Occurs when a free text annotation is double-tapped.
        /// </summary>
        internal event EventHandler<AnnotationEventArgs>? FreeTextAnnotationDoubleTapped;

        /// <summary>
        /// Occurs when a Text form field is tapped.
        /// </summary>
        internal event EventHandler<TapEventArgs>? TextFormFieldTapped;

        #region Properties

        /// <summary>
        /// Gets the annotations.
        /// </summary>
        internal ObservableCollection<Annotation> Annotations { get; private set; } = new ObservableCollection<Annotation>();

        /// <summary>
        /// Gets the form fields.
        /// </summary>
        internal ObservableCollection<FormField> FormFields { get; private set; } = new ObservableCollection<FormField>();

        /// <summary>
        /// Gets the custom bookmarks.
        /// </summary>
        internal ObservableCollection<Bookmark> CustomBookmarks { get; private set; } = new ObservableCollection<Bookmark>();

        /// <summary>
        /// Gets or sets the annotation settings.
        /// </summary>
        internal AnnotationSettings? Settings { get; set; }

        /// <summary>
        /// Gets the loaded bookmarks in the document.
        /// </summary>
        internal List<Bookmark> Bookmarks { get; private set; } = new List<Bookmark>();

        /// <summary>
        /// Gets the form widgets.
        /// </summary>
        internal ObservableCollection<Widget> FormWidgets { get; private set; } = new ObservableCollection<Widget>();

        /// <summary>
        /// Gets or sets a value indicating whether any search is started.
        /// </summary>
        internal bool IsSearchStarted { get; set; }

        /// <summary>
        /// Gets the unconfirmed inks.
        /// </summary>
        internal List<InkAnnotation> UnconfirmedInks { get; set; } = new List<InkAnnotation>();

        /// <summary>
        /// Gets or sets a value indicating whether tapped on same page.
        /// </summary>
        internal bool TappedOnSamePage { get; set; } = false;

        /// <summary>
        /// Gets the comments panel annotations.
        /// </summary>
        internal SortedDictionary<int, List<Annotation>> CommentsPanelAnnotations { get; private set; } = new SortedDictionary<int, List<Annotation>>();

        /// <summary>
        /// Gets or sets the previously tapped page number.
        /// </summary>
        internal int PreviouslyTappedPageNumber { get; set; } = 0;

        /// <summary>
        /// Gets or sets the loaded document annotations before current load occurs.
        /// </summary>
        internal List<Annotation> BackupAnnotation { get; set; } = new List<Annotation>();

        #endregion

        #region Fields

        /// <summary>
        /// The comments panel.
        /// </summary>
        internal CommentsPanel? CommentsPanel;

        private PdfDocumentManager? documentManager;
        private List<Syncfusion.Pdf.Interactive.PdfAnnotation>? removedPdfAnnotations;
        private List<Syncfusion.Pdf.Interactive.PdfAnnotation>? unsupportedPdfAnnotations;
        private PdfLoadedDocument? pdfLoadedDocument;

        /// <summary>
        /// To detect whether document printing is taking place currently.
        /// </summary>
        private bool isPrinting = false;
        private bool isFlattenRequiredOnSave = false;
        private bool containsSignature = false;

        private readonly object formWidgetsLock = new();
        private readonly object formFieldLock = new();
        private readonly object loackForAnnotationParsing = new();
        private readonly object pageAnnotationsAccessLock = new();

        private Dictionary<Annotation, Syncfusion.Pdf.Interactive.PdfAnnotation> PdfAnnotationMap = new Dictionary<Annotation, PdfAnnotation>();
        private List<Annotation> annotationsList = new List<Annotation>();
        private List<string> defaultFonts = new List<string> { "Helvetica", "Courier", "TimesNewRoman", "Symbol" };
        private List<int> parsedAnnotationPageNumbers = new List<int>();
        private List<int> parsingAnnotationPageNumbers = new List<int>();
        private Dictionary<int, List<Annotation>> pageWiseAnnotations = new Dictionary<int, List<Annotation>>();
        #endregion

        #region Internal Methods
        // Hover tracking for sticky note: annotation currently under pointer
        private Annotation? hoveredStickyNote;
        /// <summary>
        /// Initializes a new instance of the <see cref="AnnotationsLoader"/> class.
        /// </summary>
        internal AnnotationsLoader()
        {
            this.removedPdfAnnotations = new List<Syncfusion.Pdf.Interactive.PdfAnnotation>();
            this.unsupportedPdfAnnotations = new List<Syncfusion.Pdf.Interactive.PdfAnnotation>();
        }

        /// <summary>
        /// Waits until the specified page's annotations have been parsed and then handles their rendering.
        /// </summary>
        /// <param name="page">The PDF page view whose annotations should be handled.</param>
        private async void WaitForParsingPageAnnotations(PdfPageView page)
        {
            // This polls about every millisecond on the calling context until the page number
            // appears in the parsed list. It never returns early.
            var parsed = false;

            while (!parsed)
            {
                if (parsedAnnotationPageNumbers != null)
                {
                    parsed = parsedAnnotationPageNumbers.Contains(page.PageNumber);
                }

                await Task.Delay(1);
            }

            this.HandleAnnotationRendering(page);
        }

        /// <summary>
        /// Requests a change of the pan mode.
        /// </summary>
        /// <param name="enablePan">The enable pan value.</param>
        /// <param name="pointerType">The type of the pointer device used in the editing.</param>
        internal void RequestPanModeChange(bool enablePan, PointerDeviceType pointerType)
        {
            this.PanModeChangeRequested?.Invoke(this, new PanModeChangeRequestedEventArgs(enablePan, pointerType));
        }

        /// <summary>
        /// Saves the PDF document with its updated annotations and form fields to a stream.
        /// </summary>
        /// <param name="outputStream">Using the output stream to save the PDF document.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        internal void Save(Stream outputStream, CancellationToken cancellationToken = default)
        {
            if (documentManager != null)
            {
                // We need to cancel annotationLoadingTask to prevent the insertion of annotations while saving is happening
                this.documentManager.CancelAnnotationsLoadingTask();
            }

            // Field values are pushed into the live document before any save or copy, so the copy
            // also carries the current field values.
            SaveForm();

            if (this.Annotations != null && FormFields != null)
            {
                // These two flags must be computed before SaveAnnotations runs, because they
                // decide whether annotations are written into the copy or into the live document.
                this.isFlattenRequiredOnSave = this.Annotations.Any(annotation => annotation.FlattenOnSave) || FormFields.Any(formField => formField.FlattenOnSave);
                this.containsSignature = this.Annotations.Any(annotation => annotation is InkAnnotation { IsSignature: true } || (annotation is StampAnnotation stamp && stamp.IsSignature));
            }

            // Flattening or signatures are applied to a separate copy reloaded from the manager's
            // current bytes, so the live document keeps its editable fields and annotations. The
            // copy is reopened with the same password when there is one.
            if ((this.isFlattenRequiredOnSave || this.containsSignature) && documentManager?.LoadedDocument != null)
            {
                MemoryStream stream = new MemoryStream();
                this.documentManager.LoadedDocument.Save(stream);
                stream.Position = 0;

                if (documentManager.Password == null)
                {
                    pdfLoadedDocument = new PdfLoadedDocument(stream);
                }
                else
                {
                    pdfLoadedDocument = new PdfLoadedDocument(stream, documentManager.Password);
                }
            }

            this.SaveAnnotations(cancellationToken);
            this.SaveCustomBookmarks();
            this.PreserveUnsupportedAnnotations();

            if (this.isFlattenRequiredOnSave)
            {
                this.FlattenRelevantFormFieldsOnSave();
            }

            if (this.isFlattenRequiredOnSave || this.containsSignature)
            {
                // With a copy in use, the output comes from the copy and the live document is not
                // saved.
                pdfLoadedDocument?.Save(outputStream);
            }
            else
            {
                documentManager?.LoadedDocument?.Save(outputStream);
            }

            // Both flags are reset so that the next SaveAnnotations call, for example from an
            // export, writes straight to the live document again.
            this.isFlattenRequiredOnSave = false;
            this.containsSignature = false;

            // The caller receives the stream rewound to 0, so the stream must be seekable.
            outputStream.Position = 0;
            pdfLoadedDocument?.Dispose();
            pdfLoadedDocument = null;
        }

        /// <summary>
        /// Flattens relevant form fields on save.
        /// </summary>
        internal void FlattenRelevantFormFieldsOnSave()
        {
            if (FormFields != null)
            {
                foreach (var field in FormFields)
                {
                    var loadedField = field.LoadedField;
                    if (documentManager != null && this.documentManager.LoadedDocument != null && pdfLoadedDocument != null)
                    {
                        // Fields are matched by index between the live form and the copy. This
                        // holds because the copy is a reload of the live document with the same
                        // field order.
                        int fieldIndex = this.documentManager.LoadedDocument.Form.Fields.IndexOf(loadedField);
                        if (field.FlattenOnSave)
                        {
                            pdfLoadedDocument.Form.Fields[fieldIndex].Flatten = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the custom bookmarks to the names dictionary of the document catalog.
        /// </summary>
        private void SaveCustomBookmarks()
        {
            // The format is "Name/Page," per bookmark, for example "Intro/3,Summary/7,", with a
            // trailing comma. Names containing "/" or "," would not read back as written.
            string customBookmarks = string.Empty;

            if (CustomBookmarks != null && CustomBookmarks.Count > 0)
            {
                for (int i = 0; i < CustomBookmarks.Count; i++)
                {
                    string bookmark = string.Join("/", CustomBookmarks[i].Name, CustomBookmarks[i].PageNumber);
                    customBookmarks = customBookmarks + bookmark + ",";
                }

                // Bookmarks go into the copy when a copy is active, otherwise into the live
                // document. With no custom bookmarks nothing is written, and an existing entry
                // stays as it was.
                PdfCatalog? catalog = pdfLoadedDocument == null ? documentManager?.LoadedDocument?.Catalog : pdfLoadedDocument.Catalog;

                if (catalog != null)
                {
                    var namesDictionary = catalog.Names;

                    if (namesDictionary == null)
                    {
                        // CreateNamesIfNone adds the names dictionary to the catalog. Names is
                        // therefore read again before it is used.
                        catalog.CreateNamesIfNone();
                    }

                    namesDictionary = catalog.Names;
                    namesDictionary.m_dictionary["CustomBookmarks"] = new PdfReferenceHolder(new PdfString(customBookmarks));
                }
            }
        }

        /// <summary>
        /// Assigns the loaded bookmarks.
        /// </summary>
        /// <param name="bookmarks">The bookmarks.</param>
        internal void AssignCustomBookmark(List<Bookmark> bookmarks)
        {
            this.Bookmarks = bookmarks;
        }

        /// <summary>
        /// Saves the document for printing purposes.
        /// </summary>
        /// <param name="outputStream">using the output stream to save the PDF document.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        internal void SaveDocumentForPrinting(Stream outputStream, CancellationToken cancellationToken = default)
        {
            if (documentManager?.LoadedDocument != null)
            {
                SaveForm();

                MemoryStream stream = new MemoryStream();
                this.documentManager.LoadedDocument.Save(stream);
                stream.Position = 0;

                // Pdf loaded document is used instead of documentManager’s loaded document for printing purpose.
                // This is to avoid changes in the original loaded document. Changing document permissions,
                // flatten form fields and removing annotations are done in pdfloaded document used for saving.
                if (documentManager.Password == null)
                {
                    pdfLoadedDocument = new PdfLoadedDocument(stream);
                }
                else
                {
                    pdfLoadedDocument = new PdfLoadedDocument(stream, documentManager.Password);
                    // The print copy has its permissions and passwords cleared, so the printed
                    // output is produced from an unencrypted document. The live document keeps its
                    // security.
                    pdfLoadedDocument.Security.Permissions = Syncfusion.Pdf.Security.PdfPermissionsFlags.Default;
                    pdfLoadedDocument.Security.UserPassword = string.Empty;
                    pdfLoadedDocument.Security.OwnerPassword = string.Empty;
                }

                // isPrinting switches SaveAnnotations to the print copy and stops it from adding
                // entries to the map. It is reset before saving, so later saves behave normally.
                isPrinting = true;
                SaveAnnotations(cancellationToken);
                this.PreserveUnsupportedAnnotations();

                if (pdfLoadedDocument.Form != null)
                {
                    // The below is required since form fields in loadedDocument in DocumentManager need to be intact.
                    pdfLoadedDocument.Form.FlattenFields();
                }

                isPrinting = false;
                pdfLoadedDocument.Save(outputStream);
                outputStream.Position = 0;
                pdfLoadedDocument.Dispose();
                stream.Dispose();
            }
        }

        /// <summary>
        /// Saves the form.
        /// </summary>
        private void SaveForm()
        {
            if (FormFields != null)
            {
                foreach (var formField in FormFields)
                {
                    formField.Save();
                }
            }

            // The argument false asks the form not to regenerate default appearances. The
            // appearances already produced by each field's Save are kept.
            this.documentManager?.LoadedDocument?.Form?.SetDefaultAppearance(false);
        }

        /// <summary>
        /// Re-applies the print flag and the appearance of previously unsupported annotations before saving,
        /// so the original annotation appearance is preserved in the output document.
        /// </summary>
        private void PreserveUnsupportedAnnotations()
        {
            if (unsupportedPdfAnnotations is not null)
            {
                // Unsupported annotations are not loaded as editable items. Here they get only the
                // Print flag and a regenerated appearance, so they still show when printed or
                // flattened.
                foreach (var annotation in unsupportedPdfAnnotations)
                {
                    // Forcefully setting Print Flag to make previously unsupported annotations
                    // visible after flattening in web browser https://issues.chromium.org/issues/40590017
                    annotation.AnnotationFlags = PdfAnnotationFlags.Print;
                    annotation.SetAppearance(true);
                }
            }
        }
        /// <summary>
        /// Stores all the annotations from AnnotationList to respective PDF pages as annotation.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        internal void SaveAnnotations(CancellationToken cancellationToken)
        {
            // An open ink session is ended first, so aggregated strokes become final before they
            // are written.
            if (annotationMode == AnnotationMode.Ink)
            {
                EndInkSession();
            }

            if (this.Annotations != null)
            {
                foreach (Annotation annotation in this.Annotations)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    int pageIndex = annotation.PageNumber - 1;
                    PdfLoadedPage? loadedPage = null;

                    // We do not need to delete and readd the same annotation to update its properties
                    // We can directly update the existing annotation in the document, unless it is a signature
                    if ((this.isFlattenRequiredOnSave || this.containsSignature) || isPrinting)
                    {
                        // The copy is built by saving and reloading the live document, so its
                        // pages and annotation order match the live pages index for index. The
                        // lookups below rely on that.
                        loadedPage = pdfLoadedDocument?.Pages[pageIndex] as PdfLoadedPage;
                    }
                    else
                    {
                        loadedPage = documentManager?.LoadedDocument?.Pages[pageIndex] as PdfLoadedPage;
                    }

                    PdfAnnotation? pdfAnnotation = null;

                    if (!isPrinting)
                    {
                        // Signatures are left without a mapped object when writing to the copy, so
                        // SaveToPage receives null for them and creates the signature from
                        // scratch.
                        if (pdfLoadedDocument != null && PdfAnnotationMap != null && PdfAnnotationMap.ContainsKey(annotation) && annotation is not InkAnnotation { IsSignature: true } && annotation is not StampAnnotation { IsSignature: true })
                        {
                            pdfAnnotation = PdfAnnotationMap[annotation];
                        }

                        if (pdfLoadedDocument == null && (PdfAnnotationMap != null && PdfAnnotationMap.ContainsKey(annotation)))
                        {
                            pdfAnnotation = PdfAnnotationMap[annotation];
                        }

                        // Mapped objects belong to the live document. Their position on the live
                        // page is used to find the matching object at the same index on the copy's
                        // page.
                        if (documentManager != null && documentManager.LoadedDocument != null && pdfLoadedDocument != null && pdfAnnotation != null && loadedPage != null)
                        {
                            // We should not modify the objects in documentManager. But we should modify the objects in pdfLoadedDocument.
                            // So we are finding the original annotation object using PdfDictionary comparison and using it to retrieve the object
                            // that needs to be modified from pdfLoadedDocument.
                            int savedAnnotationIndex = -1;
                            PdfLoadedPage? originalPage = documentManager.LoadedDocument.Pages[pageIndex] as PdfLoadedPage;

                            if (originalPage != null)
                            {
                                savedAnnotationIndex = originalPage.Annotations.IndexOf(pdfAnnotation);
                            }

                            if (savedAnnotationIndex >= 0)
                            {
                                pdfAnnotation = loadedPage.Annotations[savedAnnotationIndex];
                            }
                            else
                            {
                                // A mapped object that is missing from the live page is put back
                                // there, so the live document stays in step with the map.
                                originalPage?.Annotations.Add(pdfAnnotation);
                            }
                        }
                    }
                    else
                    {
                        // When printing, the mapped object is also resolved by index into the
                        // print copy. The bounds check guards against the copy's page holding
                        // fewer annotations.
                        if (PdfAnnotationMap != null && PdfAnnotationMap.ContainsKey(annotation) && annotation is not InkAnnotation { IsSignature: true } && annotation is not StampAnnotation { IsSignature: true }
                            && documentManager?.LoadedDocument != null && pdfLoadedDocument != null)
                        {
                            // In this scenario we will be directly modifying the annotation in documentManager's loaded document
                            // So we are finding the original annotation and using it to directly modify the same object.
                            PdfAnnotation matchingPdfAnnotation = PdfAnnotationMap[annotation];
                            PdfLoadedPage? originalPage = documentManager.LoadedDocument.Pages[pageIndex] as PdfLoadedPage;

                            if (originalPage != null && matchingPdfAnnotation != null)
                            {
                                int savedAnnotationIndex = originalPage.Annotations.IndexOf(matchingPdfAnnotation);
                                if (savedAnnotationIndex >= 0 && loadedPage != null && savedAnnotationIndex < loadedPage.Annotations.Count)
                                {
                                    pdfAnnotation = loadedPage.Annotations[savedAnnotationIndex];
                                }
                            }
                        }
                    }

                    // SaveToPage either updates the passed object or creates a new one when it is
                    // null. It needs Settings, so nothing is written while Settings is null.
                    if (loadedPage != null && Settings != null)
                    {
                        var annot = annotation.SaveToPage(loadedPage, pdfAnnotation, Settings, isPrinting);
                        // Only objects written to the live document, or to the save copy, enter
                        // the map. Print-copy objects are never mapped, because that copy is
                        // disposed right after printing.
                        if (!isPrinting && PdfAnnotationMap != null && !PdfAnnotationMap.ContainsKey(annotation) && annot is not null)
                            PdfAnnotationMap.Add(annotation, annot);
                    }
                }
            }

            // Deletions are applied after all writes. An annotation removed in the UI never
            // reaches SaveToPage, because it is no longer in Annotations.
            RemoveDeletedAnnotationsFromDocument();
        }

        /// <summary>
        /// Removes all PDF annotations deleted by user from loaded document.
        /// </summary>
        private void RemoveDeletedAnnotationsFromDocument()
        {
            if (this.removedPdfAnnotations != null && this.removedPdfAnnotations.Any())
            {
                foreach (PdfAnnotation annotationToRemove in this.removedPdfAnnotations)
                {
                    if (this.PdfAnnotationMap != null)
                    {
                        // This is a reverse lookup by value over the whole map, linear in the
                        // number of mapped annotations. The page is taken from the UI annotation,
                        // not from the PDF object.
                        var annotation = this.PdfAnnotationMap.FirstOrDefault(x => x.Value == annotationToRemove).Key;
                        if (annotation != null)
                        {
                            int pageIndex = annotation.PageNumber - 1;
                            PdfLoadedPage? originalPage = this.documentManager?.LoadedDocument?.Pages[pageIndex] as PdfLoadedPage;

                            if (pdfLoadedDocument != null)
                            {
                                PdfLoadedPage? savedPage = pdfLoadedDocument?.Pages[pageIndex] as PdfLoadedPage;

                                if (savedPage != null)
                                {
                                    // The queued object is normally a live-document object, so the
                                    // copy usually does not contain it. In that case the else
                                    // branch removes the copy's annotation at the same index
                                    // instead.
                                    if (savedPage.Annotations.Contains(annotationToRemove))
                                    {
                                        pdfLoadedDocument?.Pages?[pageIndex]?.Annotations?.Remove(annotationToRemove);
                                    }
                                    else
                                    {
                                        // The code for finding original annotation to remove but removes the annotation from saved document
                                        if (originalPage != null && savedPage != null)
                                        {
                                            int savedAnnotationIndex = originalPage.Annotations.IndexOf(annotationToRemove);
                                            if (savedAnnotationIndex >= 0 && savedAnnotationIndex < savedPage.Annotations.Count)
                                            {
                                                savedPage.Annotations.RemoveAt(savedAnnotationIndex);
                                            }
                                        }
                                    }
                                }
                            }

                            if (originalPage != null)
                            {
                                if (originalPage.Annotations.Contains(annotationToRemove))
                                {
                                    documentManager?.LoadedDocument?.Pages?[pageIndex]?.Annotations?.Remove(annotationToRemove);
                                }
                                else
                                {
                                    // The code for finding saved annotation to remove but removes its reference in original document
                                    foreach (var originalAnnotation in originalPage.Annotations)
                                    {
                                        // The collection does not hold this instance, so the entry
                                        // sharing the same underlying PDF dictionary is removed
                                        // instead. The loop stops at the first match.
                                        if (originalAnnotation.Dictionary == annotationToRemove.Dictionary)
                                        {
                                            originalPage.Annotations.Remove(originalAnnotation);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The queue is cleared only after a pass that had entries. An annotation restored
                // through UpdateRemovedAnnotationCollection must be taken off the queue before
                // this point.
                this.removedPdfAnnotations.Clear();
            }
        }

        /// <summary>
        /// Updates the removed annotation collection.
        /// </summary>
        /// <param name="annotation">The annotation.</param>
        /// <param name="shouldAdd">Indicates whether the annotation should be added or removed from the collection.</param>
        internal void UpdateRemovedAnnotationCollection(Annotation annotation, bool shouldAdd)
        {
            // Only annotations that came from, or were written to, the document have a PDF object.
            // Purely in-memory annotations have nothing to queue or unqueue.
            if (this.PdfAnnotationMap != null && this.PdfAnnotationMap.ContainsKey(annotation))
            {
                PdfAnnotation pdfAnnotation = PdfAnnotationMap[annotation];

                if (shouldAdd)
                {
                    if (this.removedPdfAnnotations != null && !this.removedPdfAnnotations.Contains(pdfAnnotation))
                    {
                        this.removedPdfAnnotations?.Add(pdfAnnotation);
                    }
                }
                else
                {
                    if (this.removedPdfAnnotations != null && this.removedPdfAnnotations.Contains(pdfAnnotation))
                    {
                        this.removedPdfAnnotations?.Remove(pdfAnnotation);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the annotation to document.
        /// </summary>
        /// <param name="annotation">The annotation.</param>
        internal void AddAnnotationToDocument(Annotation annotation)
        {
            PdfLoadedPage? page = this.documentManager?.LoadedDocument?.Pages[annotation.PageNumber - 1] as PdfLoadedPage;
            PdfAnnotation? pdfAnnotation = null;

            if (this.PdfAnnotationMap != null && this.PdfAnnotationMap.ContainsKey(annotation))
            {
                pdfAnnotation = this.PdfAnnotationMap[annotation];
                if (page != null && !page.Annotations.Contains(pdfAnnotation))
                {
                    page.Annotations.Add(pdfAnnotation);
                }
            }
        }

        /// <summary>
        /// Exports the annotations.
        /// </summary>
        /// <param name="exportAnnotationStream">Using the stream, allows the data export.</param>
        /// <param name="dataFormat">The format of the annotation data.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="annotations">Exports the mentioned annotation data in the list.</param>
        internal void ExportAnnotations(Stream exportAnnotationStream, AnnotationDataFormat dataFormat, CancellationToken cancellationToken, List<Annotation>? annotations)
        {
            using Stream stream = new MemoryStream();
            if (documentManager != null)
            {
                // We need to cancel annotationLoadingTask to prevent the insertion of annotations while saving is happening
                this.documentManager.CancelAnnotationsLoadingTask();
            }

            // Exporting a given list works on a throwaway copy. Every annotation on every page is
            // cleared there first, so only the listed annotations are exported.
            if (annotations != null)
            {
                if (!annotations.Any())
                {
                    // An empty list returns at once. Nothing is written and the export stream's
                    // position is left unchanged.
                    return;
                }

                MemoryStream memoryStream = new MemoryStream();
                documentManager?.LoadedDocument?.Save(memoryStream);
                memoryStream.Position = 0;
                using (PdfLoadedDocument loadedDocument = new PdfLoadedDocument(memoryStream))
                {
                    foreach (PdfLoadedPage loadedPage in loadedDocument.Pages)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        loadedPage.Annotations.Clear();
                    }

                    foreach (Annotation annotation in annotations)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        int pageIndex = annotation.PageNumber - 1;
                        if (loadedDocument.Pages[pageIndex] is PdfLoadedPage page && Settings != null)
                        {
                            annotation.SaveToPage(page, null, this.Settings, false);
                        }
                    }

                    loadedDocument.Save(stream);
                }
            }
            else
            {
                // With no list, all current edits are first written into the live document and
                // then everything it holds is exported.
                this.SaveAnnotations(cancellationToken);
                documentManager?.LoadedDocument?.Save(stream);
            }

            // The document is reloaded from the saved bytes, so the export reflects the saved
            // state rather than in-memory objects.
            if (stream.Length > 0)
            {
                stream.Position = 0;
                using (PdfLoadedDocument pdfLoadedDocument = new PdfLoadedDocument(stream))
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    pdfLoadedDocument.ExportAnnotations(exportAnnotationStream, dataFormat);
                }
            }

            exportAnnotationStream.Position = 0;
        }

        /// <summary>
        /// Exports the form data.
        /// </summary>
        /// <param name="exportFormStream">using the stream, allows the data export.</param>
        /// <param name="dataFormat">The format of the form data.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        internal void ExportFormData(Stream exportFormStream, DataFormat dataFormat, CancellationToken cancellationToken)
        {
            using Stream stream = new MemoryStream();

            if (documentManager?.LoadedDocument?.Form != null)
            {
                SaveForm();
                documentManager?.LoadedDocument?.Save(stream);
            }

            if (stream.Length > 0)
            {
                stream.Position = 0;
                using (PdfLoadedDocument pdfLoadedDocument = new PdfLoadedDocument(stream))
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    // The empty string is passed as the third argument of ExportData.
                    pdfLoadedDocument.Form.ExportData(exportFormStream, dataFormat, "");
                }
            }

            exportFormStream.Position = 0;
        }

        /// <summary>
        /// Imports the form data.
        /// </summary>
        /// <param name="stream">Using the stream, allows to load a data file.</param>
        /// <param name="dataFormat">The file format of the data.</param>
        /// <param name="continueImportOnError">If set to <c>true</c>, continues import on error.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        internal void ImportFormData(Stream stream, DataFormat dataFormat, bool continueImportOnError, CancellationToken cancellationToken)
        {
            stream.Position = 0;
            var settings = new ImportFormSettings();
            settings.DataFormat = dataFormat;
            settings.IgnoreErrors = continueImportOnError;

            // The data is imported into the live form first. Each field model then reloads its
            // value from the updated PDF field.
            this.documentManager?.LoadedDocument?.Form.ImportData(stream, settings);

            if (FormFields != null)
            {
                foreach (var formField in FormFields)
                {
                    formField.UpdateImportedValue();
                }
            }
        }

        /// <summary>
        /// Imports the annotations and returns it as a list.
        /// </summary>
        /// <param name="stream">Allows to load the annotation stream.</param>
        /// <param name="dataFormat">The format of the annotation data.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>List of imported annotations.</returns>
        internal List<Annotation> ImportAndGetAnnotations(Stream stream, AnnotationDataFormat dataFormat, CancellationToken cancellationToken)
        {
            var importAnnotations = new List<Annotation>();
            // Imported annotations are added to the live document's pages. The scan below returns
            // only those whose dictionaries are not already in the map.
            documentManager?.LoadedDocument?.ImportAnnotations(stream, dataFormat);
            var loadedPages = this.documentManager?.LoadedDocument?.Pages;

            for (int i = 0; i < loadedPages?.Count; i++)
            {
                var loadedPage = loadedPages?[i];
                if (loadedPage != null)
                {
                    List<Annotation> importAnnotation = GetImportedAnnotationsFromPage(loadedPage, i + 1, cancellationToken);

                    if (cancellationToken.IsCancellationRequested)
                    {
                        return importAnnotations;
                    }

                    if (importAnnotation.Count > 0)
                    {
                        importAnnotations.AddRange(importAnnotation);
                    }
                }
            }

            return importAnnotations;
        }

        /// <summary>
        /// Gets the imported annotations from the given PDF page as a list of Annotation objects.
        /// </summary>
        /// <param name="page">The PDF page to retrieve imported annotations.</param>
        /// <param name="pageNumber">The page number to validate the imported annotation's page number.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The list of Annotation objects.</returns>
        internal List<Annotation> GetImportedAnnotationsFromPage(PdfPageBase page, int pageNumber, CancellationToken cancellationToken)
        {
            var annotations = new List<Annotation>();
            var pdfAnnotations = page.Annotations;

            foreach (var item in pdfAnnotations)
            {
                // If the annotation is a popup annotation with a parent annotation, it should be skipped, as it is already
                // added in the comments collection of the parent annotation
                if (item is PdfLoadedPopupAnnotation)
                {
                    // A popup carrying "IRT" replies to another annotation and is already read as
                    // that parent's comment, so it is skipped here to avoid a duplicate.
                    if (item.Dictionary.ContainsKey("IRT"))
                    {
                        continue;
                    }
                }

                if (!IsLinkAnnotation(item) && !IsExistentBeforeImporting(item))
                {
                    var annotation = this.CreateExistingAnnotation(item, pageNumber);

                    if (cancellationToken.IsCancellationRequested)
                    {
                        return annotations;
                    }

                    // Hidden annotations are still created and mapped by CreateExistingAnnotation,
                    // but they are left out of the returned list.
                    if (annotation != null && !annotation.Hidden)
                    {
                        if (!string.IsNullOrEmpty(item.Author))
                            annotation.Author = item.Author;
                        annotation.SetModifiedDate(item.ModifiedDate);
                        if (!string.IsNullOrEmpty(item.Text))
                            annotation.SetPdfText(item.Text);
                        annotations.Add(annotation);
                    }
                }
            }

            return annotations;
        }

        /// <summary>
        /// Determines whether the specified annotation exists before importing.
        /// </summary>
        /// <param name="pdfAnnotation">The PDF annotation.</param>
        /// <returns>true if it already exists else false.</returns>
        private bool IsExistentBeforeImporting(Syncfusion.Pdf.Interactive.PdfAnnotation pdfAnnotation)
        {
            if (PdfAnnotationMap != null)
            {
                foreach (var item in PdfAnnotationMap)
                {
                    // Identity is decided by the underlying PDF dictionary, not by the wrapper
                    // object, because the library can hand out different wrappers for the same
                    // entry.
                    if (item.Value.Dictionary == pdfAnnotation.Dictionary)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the form field from the loaded field of the PDF document.
        /// </summary>
        /// <param name="loadedField">The loaded field of the PDF document.</param>
        /// <param name="pageIndex">The index of the PDF page.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The form field model.</returns>
        private FormField? GetFormField(PdfLoadedField loadedField, int pageIndex, CancellationToken cancellationToken)
        {
            // The multiplier scales PDF page units to view units. It falls back to the constant
            // when no document manager has been set yet.
            double multiplier = documentManager != null ? 
                documentManager.PageSizeMultiplier 
                : AnnotationConstants.PageSizeMultiplier;
            // Order matters in this switch when one loaded field type derives from another,
            // because the first matching case wins. Any unlisted field type yields null and is
            // ignored.
            switch (loadedField)
            {
                case PdfLoadedTextBoxField textBoxField:
                    return new TextFormField(textBoxField, pageIndex, multiplier, cancellationToken);

                case PdfLoadedComboBoxField comboField:
                    return new ComboBoxFormField(comboField, pageIndex, multiplier, cancellationToken);

                case PdfLoadedRadioButtonListField radioListField:
                    return new RadioButtonFormField(radioListField, pageIndex, multiplier, cancellationToken);

                case PdfLoadedCheckBoxField checkBoxField:
                    return new CheckboxFormField(checkBoxField, pageIndex, multiplier, cancellationToken);

                case PdfLoadedListBoxField listField:
                    return new ListBoxFormField(listField, pageIndex, multiplier, cancellationToken);

                case PdfLoadedSignatureField signatureField:
                    return new SignatureFormField(signatureField, pageIndex, multiplier, cancellationToken);

                case PdfLoadedButtonField buttonField:
                    return new ButtonFormField(buttonField, pageIndex, multiplier, cancellationToken);
            }

            return null;
        }

        /// <summary>
        /// Registers the form fields in the loaded PDF document.
        /// </summary>
        /// <param name="loadedDocument">The loaded PDF document.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        internal void LoadFormFields(PdfLoadedDocument loadedDocument, CancellationToken cancellationToken)
        {
            if (!cancellationToken.IsCancellationRequested)
            {
                if (loadedDocument.Form != null)
                {
                    var formFieldCollection = loadedDocument.Form.Fields;

                    foreach (PdfLoadedField loadedField in formFieldCollection)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        // pageIndex is 0-based, and it is -1 if the field's page is not found in
                        // the document.
                        int pageIndex = loadedDocument.Pages.IndexOf(loadedField.Page);
                        var field = this.GetFormField(loadedField, pageIndex, cancellationToken);

                        if (field != null)
                        {
                            field.PropertyChanged += FormField_PropertyChanged;
                            field.FormFieldFocusChanged += FormField_FormFieldFocusChanged;

                            // CustomData is copied only when the field dictionary has that key.
                            if (loadedField.Dictionary.ContainsKey("CustomData"))
                            {
                                field.CustomData = loadedField.GetValue("CustomData");
                            }

                            if (field is ListBoxFormField listBoxFormField)
                            {
                                listBoxFormField.KeyDown += ListBoxField_KeyDown;
                                listBoxFormField.KeyUp += ListBoxField_KeyUp;
                            }
                            // FormFields and FormWidgets can be read from other threads through
                            // snapshots taken under the same locks, so additions are made under
                            // those locks.
                            lock (formFieldLock)
                            {
                                FormFields?.Add(field);
                            }
                            
                            bool add;

                            if (loadedField is PdfLoadedSignatureField)
                            {
                                var loadedSignatureField = loadedField as PdfLoadedSignatureField;
                                // A signed signature field keeps its model in FormFields but adds
                                // no widgets, so it is not rendered as an editable widget.
                                add = loadedSignatureField != null && !loadedSignatureField.IsSigned;
                            }
                            else
                            {
                                add = true;
                            }

                            if (add)
                            {
                                foreach (var widget in field.Widgets)
                                {
                                    widget.PropertyChanged += Widget_PropertyChanged!;
                                    lock (formWidgetsLock)
                                    {
                                        FormWidgets?.Add(widget);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void ListBoxField_KeyDown(object? sender, KeyEventArgs e)
        {
            var field = sender as ListBoxFormField;
            if(field != null && field.IsInEditMode)
            {
                // While a list box is in edit mode, holding Control or Command turns panning off.
                // The key-up handler turns it back on without checking edit mode.
                if (e.Key == KeyboardKey.Control || e.Key == KeyboardKey.CommandSquareImage)
                {
                    this.RequestPanModeChange(false, PointerDeviceType.Touch);
                }
            }
        }

        private void ListBoxField_KeyUp(object? sender, KeyEventArgs e)
        {
            if (e.Key == KeyboardKey.Control || e.Key == KeyboardKey.CommandSquareImage)
            {
                this.RequestPanModeChange(true, PointerDeviceType.Touch);
            }
        }

        /// <summary>
        /// Determines whether annotation overlaps any signature field.
        /// </summary>
        /// <param name="annotation">The annotation being examined.</param>
        private void CheckInkOverlapsSignatureField(Annotation annotation)
        {
            if (this.FormFields != null)
            {
                List<FormField> formFields = new List<FormField>();
                lock(formFieldLock)
                {
                    formFields = this.FormFields.ToList();
                }
                IEnumerable<FormField> results = formFields.Where(x => x is SignatureFormField && x.PageNumber == annotation.PageNumber);
                foreach (var field in results)
                {
                    RectF calculatedAnnotationBounds = annotation.BoundingBox;
                    // The bounds are shrunk by 5 on each side before the containment test. For
                    // example, (10,10,100,40) becomes (15,15,90,30), so ink that barely touches
                    // the widget edge still counts as inside.
                    RectF actualAnnotationBounds = new RectF(calculatedAnnotationBounds.X + 5, calculatedAnnotationBounds.Y + 5, calculatedAnnotationBounds.Width - 10, calculatedAnnotationBounds.Height - 10);
                    // Ink's bounds should be within signature widget's bounds. If partially included, we should leave
                    //the overlapping ink also.
                    if (field is SignatureFormField signatureField && signatureField.Widgets[0].Bounds.Contains(actualAnnotationBounds))
                    {
                        signatureField.SetSignature(annotation);
                    }
                }
            }
        }

        /// <summary>
        /// Registers the annotations of the given PDF page within the PDF document.
        /// </summary>
        /// <param name="page">The PDF page to load annotations.</param>
        /// <param name="pageNumber">The pageNumber to be used while loading annotations for a page in document. From 1</param>
        /// <param name="cancellationToken">The cancellationToken.</param>
        internal void LoadAnnotations(PdfPageBase page, int pageNumber, CancellationToken cancellationToken = default)
        {
            lock (this.loackForAnnotationParsing)
            {
                // A page is parsed at most once. A call for a page already parsed, or being parsed on
                // another thread, returns without waiting.
                if ((this.parsedAnnotationPageNumbers != null && this.parsedAnnotationPageNumbers.Contains(pageNumber)) || (this.parsingAnnotationPageNumbers != null && this.parsingAnnotationPageNumbers.Contains(pageNumber)))
                {
                    return;
                }

                this.parsingAnnotationPageNumbers?.Add(pageNumber);
            }


            var annotations = new List<Annotation>();

            if (FormWidgets != null)
            {
                List<Widget> formWidgets = new List<Widget>();
                lock (formWidgetsLock)
                {
                    formWidgets = FormWidgets.ToList();
                }
                // zOrder starts after the number of form widgets on the page, so annotations stack
                // above widgets. For example, 3 widgets give the first annotation ZOrder 3.
                int zOrder = formWidgets.Where(x => x.PageIndex == pageNumber - 1).Count();

                PdfLoadedAnnotationCollection pdfAnnotations;

                // The page's annotation collection is obtained under the lock shared with
                // GetLinkViews, because both can run on different threads for the same page.
                lock (this.pageAnnotationsAccessLock)
                {
                    pdfAnnotations = page.Annotations;
                }

                foreach (var item in pdfAnnotations)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // On cancellation the page stays in the parsing list and is never marked
                        // parsed, so later LoadAnnotations calls for this page return early.
                        return;
                    }

                    // If the annotation is a popup annotation with a parent annotation, it should be skipped, as it is already
                    // added in the comments collection of the parent annotation
                    if (item is PdfLoadedPopupAnnotation)
                    {
                        if (item.Dictionary.ContainsKey("IRT"))
                        {
                            continue;
                        }
                    }

                    if (!IsLinkAnnotation(item))
                    {
                        var annotation = this.CreateExistingAnnotation(item, pageNumber);
                        if (annotation != null)
                        {
                            annotation.ZOrder = zOrder++;
                            if (annotation is InkAnnotation || annotation is StampAnnotation)
                            {
                                this.CheckInkOverlapsSignatureField(annotation);
                            }

                            if (!annotation.Hidden)
                            {
                                if (!string.IsNullOrEmpty(item.Author))
                                    annotation.Author = item.Author;
                                annotation.SetModifiedDate(item.ModifiedDate);
                                // SetPdfText is called even when the text is empty, unlike the
                                // import path, which skips empty text.
                                annotation.SetPdfText(item.Text);
                                this.UpdateCommentsPanelAnnotationsCollection(annotation, true);
                                annotations.Add(annotation);
                                annotationsList.Add(annotation);
                            }
                        }
                    }
                }
                // Considering the single saved instance, customer requires to add the backup annotation in
                // the document after complete loading the document.
                if (BackupAnnotation != null)
                {
                    // Annotations kept from before the current load are placed after the
                    // document's own annotations on the same page, continuing the same zOrder
                    // count.
                    foreach (Annotation annotationBeforeLoad in BackupAnnotation)
                    {
                        if (annotationBeforeLoad.PageNumber == pageNumber)
                        {
                            if (annotationBeforeLoad != null)
                            {
                                annotationBeforeLoad.ZOrder = zOrder++;
                                if (annotationBeforeLoad is InkAnnotation || annotationBeforeLoad is StampAnnotation)
                                {
                                    this.CheckInkOverlapsSignatureField(annotationBeforeLoad);
                                }

                                if (!annotationBeforeLoad.Hidden)
                                {
                                    this.UpdateCommentsPanelAnnotationsCollection(annotationBeforeLoad, true);
                                    annotations.Add(annotationBeforeLoad);
                                    annotationsList.Add(annotationBeforeLoad);
                                }
                            }
                        }
                    }
                }
            }

            // Only the first parse result for a page is stored. Later edits reach it through
            // RemoveFromAnnotationsList.
            if (!pageWiseAnnotations.ContainsKey(pageNumber))
            {
                pageWiseAnnotations[pageNumber] = annotations;
            }

            // A page is added to the parsed list before it leaves the parsing list, so a
            // concurrent check never sees the page in neither list.
            lock (this.loackForAnnotationParsing)
            {
                this.parsedAnnotationPageNumbers?.Add(pageNumber);
                this.parsingAnnotationPageNumbers?.Remove(pageNumber);
            }

            // A new collection instance is assigned on every page load. Handlers attached to the
            // previous instance do not see annotations from later pages.
            this.Annotations = new ObservableCollection<Annotation>(annotationsList);
        }

        /// <summary>
        /// Adds the annotation to annotation list.
        /// </summary>
        /// <param name="annotation">Adding the corresponding annotation.</param>
        internal void AddToAnnotationsList(Annotation annotation)
        {
            if (!annotationsList.Contains(annotation))
                annotationsList.Add(annotation);
        }

        /// <summary>
        /// Removes the corresponding annotation.
        /// </summary>
        /// <param name="annotation">Removes the request annotation.</param>
        internal void RemoveFromAnnotationsList(Annotation annotation)
        {
            if (annotationsList.Contains(annotation))
                annotationsList.Remove(annotation);
            // The page-wise cache must also drop the annotation. Otherwise pages rendered before
            // all pages are parsed would show it again.
            if (pageWiseAnnotations != null && pageWiseAnnotations.ContainsKey(annotation.PageNumber))
                pageWiseAnnotations[annotation.PageNumber].Remove(annotation);
        }

        /// <summary>
        /// Updates the comments panel annotations collection when an annotation is added or deleted.
        /// </summary>
        /// <param name="annotation">The annotation.</param>
        /// <param name="isAdded">If set to true, annotation is added. Else, annotation is deleted.</param>
        internal void UpdateCommentsPanelAnnotationsCollection(Annotation annotation, bool isAdded)
        {
            if (annotation == null || this.CommentsPanelAnnotations == null)
            {
                return;
            }

            var pageNumberInternal = annotation.PageNumber;

            if (isAdded)
            {
                if (!this.CommentsPanelAnnotations.TryGetValue(pageNumberInternal, out var pageAnnotations))
                {
                    pageAnnotations = new List<Annotation>();
                    this.CommentsPanelAnnotations[pageNumberInternal] = pageAnnotations;
                }

                if (!pageAnnotations.Contains(annotation))
                {
                    pageAnnotations.Add(annotation);
                }
            }
            else
            {
                if (this.CommentsPanelAnnotations.TryGetValue(pageNumberInternal, out var pageAnnotations))
                {
                    pageAnnotations.Remove(annotation);

                    // An emptied page entry is removed, so the comments panel lists only pages
                    // that have annotations.
                    if (this.CommentsPanelAnnotations[pageNumberInternal].Count == 0)
                    {
                        this.CommentsPanelAnnotations.Remove(pageNumberInternal);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the loaded custom bookmarks from the document.
        /// </summary>
        internal void GetLoadedCustomBookmarks()
        {
            if (documentManager != null && documentManager.LoadedDocument != null)
            {
                PdfCatalog? catalog = documentManager.LoadedDocument.Catalog;

                if (catalog != null)
                {
                    var namesDictionary = catalog.Names;

                    if (namesDictionary != null)
                    {
                        foreach (var item in namesDictionary.m_dictionary.Items)
                        {
                            if (item.Key.Value == "CustomBookmarks")
                            {
                                PdfReferenceHolder referenceHolder = (PdfReferenceHolder)item.Value;
                                PdfString customBookmarkString = (PdfString)referenceHolder.Object;
                                var value = customBookmarkString.Value;
                                // The trailing comma leaves an empty last element. Its empty name
                                // fails the check below, so it is skipped.
                                var bookmarkArray = value.Split(',').ToList();

                                foreach (var bookmarkElement in bookmarkArray)
                                {
                                    var element = bookmarkElement.Split("/").ToList();

                                    if (element[0] != string.Empty)
                                    {
                                        var bookmarkName = element[0];
                                        var pageNumber = element[1];

                                        // int.Parse throws when the part after "/" is not an
                                        // integer, or when an element has no "/" at all.
                                        this.CustomBookmarks?.Add(new Bookmark(bookmarkName, int.Parse(pageNumber)));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// this method maps the synfusion annotation to pdfannotation object after adding the annotation to document.
        /// </summary>
        /// <param name="annotation">annotation objecf</param>
        /// <param name="pdfAnnotation">synfusion pdf equivalent annotation </param>
        internal void MapAnnotationToPdfAnnotation(Annotation annotation, PdfAnnotation pdfAnnotation)
        {
            this.PdfAnnotationMap?.Add(annotation, pdfAnnotation);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Determines whether the specified PDF annotation is link annotation.
        /// </summary>
        /// <param name="pdfAnnotation">The PDF annotation.</param>
        /// <returns>Returns true, if it is link annotation.</returns>
        private bool IsLinkAnnotation(PdfAnnotation pdfAnnotation)
        {
            return pdfAnnotation is PdfLoadedDocumentLinkAnnotation
                || pdfAnnotation is PdfLoadedWebLinkAnnotation
                || pdfAnnotation is PdfLoadedTextWebLinkAnnotation
                || pdfAnnotation is PdfLoadedFileLinkAnnotation
                || pdfAnnotation is PdfUriAnnotation
                || pdfAnnotation is PdfLoadedUriAnnotation;
        }

        private void CreateAnnotationComments(PdfLoadedPopupAnnotation pdfComment, Annotation annotation)
        {
            var comment = new Comment();
            comment.Author = !string.IsNullOrWhiteSpace(pdfComment.Author) ? pdfComment.Author : SfPdfViewerResources.GetLocalizedString("GuestUser") ?? "Guest User";
            comment.ModifiedDate = pdfComment.ModifiedDate;
            comment.Text = pdfComment.Text;
            annotation.Comments.Add(comment);
        }

        /// <summary>
        /// Creates the existing annotation.
        /// </summary>
        /// <param name="pdfAnnotation">The PDF annotation.</param>
        /// <param name="pageNumber">The page number to store as an iniitial page for the annotation.</param>
        /// <returns>Returns the annotation.</returns>
        private Annotation? CreateExistingAnnotation(PdfAnnotation pdfAnnotation, int pageNumber)
        {
            Annotation? annotation = null;
            // Only loaded annotations are converted. Any other PDF annotation type returns null
            // and is neither mapped nor tracked.
            if (pdfAnnotation is PdfLoadedAnnotation loadedAnnotation)
            {
                RectF rect = new Microsoft.Maui.Graphics.RectF((float)loadedAnnotation.Bounds.X, (float)loadedAnnotation.Bounds.Y, (float)loadedAnnotation.Bounds.Width, (float)loadedAnnotation.Bounds.Height);

                if (loadedAnnotation is PdfLoadedStyledAnnotation pdfAnnotationStyle)
                {
                    // Styled annotations use ObtainBounds, which is called again for each
                    // coordinate, instead of the plain Bounds.
                    rect = new Microsoft.Maui.Graphics.RectF((float)pdfAnnotationStyle.ObtainBounds().X, (float)pdfAnnotationStyle.ObtainBounds().Y, (float)pdfAnnotationStyle.ObtainBounds().Width, (float)pdfAnnotationStyle.ObtainBounds().Height);
                }

                // The bounds are mapped into the rotated page's view space. The sticky-note and
                // free-text branches recompute their own rectangles, replacing this result.
                rect = (RectF)ConversionUtil.AdjustForRotation(loadedAnnotation.Page.Size.Width, loadedAnnotation.Page.Size.Height, loadedAnnotation.Page.Rotation, rect);

                if (loadedAnnotation is PdfLoadedRectangleAnnotation || loadedAnnotation is PdfLoadedSquareAnnotation)
                {
                    annotation = new SquareAnnotation(rect, pageNumber);
                    if (loadedAnnotation is PdfLoadedRectangleAnnotation loadedRectangle && loadedRectangle.Comments?.Count > 0)
                    {
                        foreach (PdfLoadedPopupAnnotation pdfSubComment in loadedRectangle.Comments)
                        {
                            CreateAnnotationComments(pdfSubComment, annotation);
                        }
                    }
                    else if (loadedAnnotation is PdfLoadedSquareAnnotation loadedSquare && loadedSquare.Comments?.Count > 0)
                    {
                        foreach (PdfLoadedPopupAnnotation pdfSubComment in loadedSquare.Comments)
                        {
                            CreateAnnotationComments(pdfSubComment, annotation);
                        }
                    }
                }
                else if (loadedAnnotation is PdfLoadedCircleAnnotation || loadedAnnotation is PdfLoadedEllipseAnnotation)
                {
                    annotation = new CircleAnnotation(rect, pageNumber);
                    if (loadedAnnotation is PdfLoadedCircleAnnotation loadedCircle && loadedCircle.Comments?.Count > 0)
                    {
                        foreach (PdfLoadedPopupAnnotation pdfSubComment in loadedCircle.Comments)
                        {
                            CreateAnnotationComments(pdfSubComment, annotation);
                        }
                    }
                    else if (loadedAnnotation is PdfLoadedEllipseAnnotation loadedEllipse && loadedEllipse.Comments?.Count > 0)
                    {
                        foreach (PdfLoadedPopupAnnotation pdfSubComment in loadedEllipse.Comments)
                        {
                            CreateAnnotationComments(pdfSubComment, annotation);
                        }
                    }
                }
                else if (loadedAnnotation is PdfLoadedLineAnnotation loadedLine)
                {
                    float[] loadedLinePoints = new float[4];
                    PdfLoadedPage pdfLoadedPage = loadedLine.Page;
                    Size pdfPageSize = pdfLoadedPage.Size;

                    loadedLinePoints[0] = loadedLine.LinePoints[0];
                    // PDF y grows upward from the bottom. Subtracting from the page height flips
                    // to a top-left origin, for example a height of 792 and y 700 gives 92.
                    loadedLinePoints[1] = pdfPageSize.Height - loadedLine.LinePoints[1];
                    loadedLinePoints[2] = loadedLine.LinePoints[2];
                    loadedLinePoints[3] = pdfPageSize.Height - loadedLine.LinePoints[3];

                    var startPoint = ConversionUtil.AdjustForRotation(pdfPageSize.Width, pdfPageSize.Height, pdfLoadedPage.Rotation, loadedLinePoints[0], loadedLinePoints[1]);
                    var endPoint = ConversionUtil.AdjustForRotation(pdfPageSize.Width, pdfPageSize.Height, pdfLoadedPage.Rotation, loadedLinePoints[2], loadedLinePoints[3]);

                    startPoint = new Point(startPoint.X, startPoint.Y);
                    endPoint = new Point(endPoint.X, endPoint.Y);

                    loadedLinePoints[0] = (float)startPoint.X;
                    loadedLinePoints[1] = (float)startPoint.Y;
                    loadedLinePoints[2] = (float)endPoint.X;
                    loadedLinePoints[3] = (float)endPoint.Y;
                    // There is no way to retrieve arrow style start change
                    if (loadedLine.EndLineStyle == PdfLineEndingStyle.OpenArrow || loadedLine.EndLineStyle == PdfLineEndingStyle.ClosedArrow)
                        annotation = new LineAnnotation(loadedLinePoints, pageNumber, rect, LineEndingStyle.Open);
                    else
                        annotation = new LineAnnotation(loadedLinePoints, pageNumber, rect, LineEndingStyle.None);
                    if (loadedLine.Comments?.Count > 0)
                    {
                        foreach (PdfLoadedPopupAnnotation pdfSubComment in loadedLine.Comments)
                        {
                            CreateAnnotationComments(pdfSubComment, annotation);
                        }
                    }
                }
                else if (loadedAnnotation is PdfLoadedPolyLineAnnotation loadedPolyline)
                {
                    List<PointF> polylinePoints = new List<PointF>();
                    var pointsArray = loadedPolyline.PolylinePoints;
                    var pdfLoadedPage = loadedPolyline.Page;
                    Size pdfPageSize = pdfLoadedPage.Size;
                    // Stopping at Length minus 1 ignores a trailing unpaired value. For example, 5
                    // values give the pairs at indexes 0 and 2.
                    var pointsArrayLength = (double)pointsArray.Length - 1;

                    for (int i = 0; i < pointsArrayLength; i += 2)
                    {
                        PointF point = new PointF(pointsArray[i], pdfPageSize.Height - pointsArray[i + 1]);
                        point = (PointF)ConversionUtil.AdjustForRotation(pdfPageSize.Width, pdfPageSize.Height, pdfLoadedPage.Rotation, point.X, point.Y);
                        point = new PointF((float)point.X, (float)point.Y);
                        polylinePoints.Add(point);
                    }

                    // An additional removal of endpoints is necessary for PDF files
                    // where the end points are added multiple times to the points collection.
                    if (polylinePoints.Count >= 2 && (polylinePoints[polylinePoints.Count - 1] == polylinePoints[polylinePoints.Count - 2]))
                        polylinePoints.RemoveAt(polylinePoints.Count - 1);

                    annotation = new PolylineAnnotation(polylinePoints, pageNumber, loadedPolyline.Border.Width);
                    if (loadedPolyline.Comments?.Count > 0)
                    {
                        foreach (PdfLoadedPopupAnnotation pdfSubComment in loadedPolyline.Comments)
                        {
                            CreateAnnotationComments(pdfSubComment, annotation);
                        }
                    }
                }
                else if (loadedAnnotation is PdfLoadedPolygonAnnotation loadedPolygon)
                {
                    List<PointF> polygonPoints = new List<PointF>();
                    var pointsArray = loadedPolygon.PolygonPoints;
                    var pdfLoadedPage = loadedPolygon.Page;
                    Size pdfPageSize = pdfLoadedPage.Size;
                    var pointsArrayLength = (double)pointsArray.Length - 1;

                    for (int i = 0; i < pointsArrayLength; i += 2)
                    {
                        PointF point = new PointF(pointsArray[i], pdfPageSize.Height - pointsArray[i + 1]);
                        point = (PointF)ConversionUtil.AdjustForRotation(pdfPageSize.Width, pdfPageSize.Height, pdfLoadedPage.Rotation, point.X, point.Y);
                        point = new PointF((float)point.X, (float)point.Y);
                        // Polygon points are made unique anywhere in the list, which also drops a
                        // closing point that repeats the first one.
                        if (!polygonPoints.Contains(point))
                            polygonPoints.Add(point);
                    }
                    annotation = new PolygonAnnotation(polygonPoints, pageNumber, loadedPolygon.Border.BorderLineWidth);
                    if (loadedPolygon.Comments?.Count > 0)
                    {
                        foreach (PdfLoadedPopupAnnotation pdfSubComment in loadedPolygon.Comments)
                        {
                            CreateAnnotationComments(pdfSubComment, annotation);
                        }
                    }
                }
                else if (loadedAnnotation is PdfLoadedInkAnnotation loadedInk)
                {
                    // A negative Y is clamped to 0, but the ink annotation below is built from its
                    // points, not from this rectangle.
                    if (rect.Y < 0)
                    {
                        rect.Y = 0;
                    }

                    annotation = new InkAnnotation(loadedInk.BorderWidth, loadedInk.InkPointsCollection, pageNumber, loadedInk.Page.Size.Height);
                    var loadedPage = loadedInk.Page;
                    // Rotated pages get a separate rotated copy of the points. The original points
                    // are left as loaded.
                    if (loadedPage.Rotation != PdfPageRotateAngle.RotateAngle0)
                    {
                        //Rotates the ink points thick line according to the loadedpage rotation.
                        var rotatedInkPoints = new List<List<float>>();
                        InkAnnotation? inkAnnotation = annotation as InkAnnotation;
                        if (inkAnnotation != null)
                        {
                            var inkPoints = inkAnnotation.PointsCollection;
                            foreach (var subList in inkPoints)
                            {
                                var rotatedSubList = new List<float>();

                                for (int i = 0; i < subList.Count; i += 2)
                                {
                                    var point = ConversionUtil.AdjustForRotation(loadedPage.Size.Width, loadedPage.Size.Height, loadedPage.Rotation, subList[i], subList[i + 1]);
                                    point = new Point((float)point.X, (float)point.Y);

                                    rotatedSubList.Add((float)point.X);
                                    rotatedSubList.Add((float)point.Y);
                                }
                                rotatedInkPoints.Add(rotatedSubList);
                            }
                            inkAnnotation.SetRotatedPointsCollection(rotatedInkPoints);
                        }
                    }
                    if (loadedInk.Comments?.Count > 0)
                    {
                        foreach (PdfLoadedPopupAnnotation pdfSubComment in loadedInk.Comments)
                        {
                            CreateAnnotationComments(pdfSubComment, annotation);
                        }
                    }
                }
                else if (loadedAnnotation is PdfLoadedRubberStampAnnotation loadedStampAnnotation)
                {
                    System.IO.Stream[]? images = null;
                    images = loadedStampAnnotation.GetImages();

                    if (images != null && images.Length > 0)
                    {
                        // Handle image-based stamp: first image is used as normal state
                        var normalImageStream = images[0];
                        if (normalImageStream != null)
                        {
                            annotation = new StampAnnotation(normalImageStream, pageNumber, rect);
                        }
                    }
                    else
                    {
                        // Check for icons before creating custom stamp
                        if (loadedStampAnnotation.Dictionary.ContainsKey("Name"))
                        {
                            var iconName = loadedStampAnnotation.Dictionary.Items[new PdfName("Name")].ToString();
                            // A stamp without images is loaded only when its Name is one of the
                            // standard stamp names. Other such stamps are dropped without being
                            // added to the unsupported list.
                            if (iconName != null && IsValidIconName(iconName))
                            {
                                // Icon-based stamp
                                annotation = new StampAnnotation(rect, pageNumber, loadedStampAnnotation);
                            }
                        }
                    }

                    if (annotation is StampAnnotation savedStamp)
                    {
                        // Stamp-specific settings
                        savedStamp.LoadedPageRotation = (int)loadedStampAnnotation.Page.Rotation * 90;
                        savedStamp.AnnotationRotation = (int)loadedStampAnnotation.Rotate * 90;
                    }
                    if (loadedStampAnnotation.Comments?.Count > 0 && annotation != null)
                    {
                        foreach (PdfLoadedPopupAnnotation pdfSubComment in loadedStampAnnotation.Comments)
                        {
                            CreateAnnotationComments(pdfSubComment, annotation);
                        }
                    }
                }
                else if (loadedAnnotation is PdfLoadedTextMarkupAnnotation loadedTextMarkup)
                {
                    var markupType = loadedTextMarkup.TextMarkupAnnotationType;
                    var boundsCollection = loadedTextMarkup.BoundsCollection;
                    var boundsArray = new List<RectF>();
                    var loadedPage = loadedTextMarkup.Page;
                    var pageSize = loadedPage.Size;

                    foreach (var bounds in boundsCollection)
                    {
                        var textMarkupRect = ConversionUtil.ConvertRectangleFToRectF(bounds);
                        // Transform the rect based on the page rotation
                        textMarkupRect = (RectF)ConversionUtil.AdjustForRotation(pageSize.Width, pageSize.Height, loadedPage.Rotation, textMarkupRect);

                        var point = new Point(textMarkupRect.X, textMarkupRect.Y);
                        var rectF = new RectF((float)point.X, (float)point.Y, textMarkupRect.Width, textMarkupRect.Height);
                        boundsArray.Add(rectF);
                    }

                    // This code is used to create a new RectF for bouds of loaded annotation to resolve lint error of 
                    //conversion from 'double' to 'float'
                    var rectangles = new List<RectF>();
                    for (int i = 0; i < boundsArray.Count; i++)
                    {
                        var textMarkupRect = new RectF((float)boundsArray[i].X, (float)boundsArray[i].Y, boundsArray[i].Width, (float)boundsArray[i].Height);
                        rectangles.Add(textMarkupRect);
                    }

                    // The annotation bounds are the union of all the rotated markup rectangles.
                    var bound = ConversionUtil.GetBoundingBox(rectangles);
                    rect = bound;
                    // Markup types not listed here leave annotation null, so that annotation is
                    // skipped.
                    switch (markupType)
                    {
                        case PdfTextMarkupAnnotationType.Highlight:
                            annotation = new HighlightAnnotation(pageNumber, boundsArray, rect) { Rotation = loadedPage.Rotation };
                            break;
                        case PdfTextMarkupAnnotationType.Underline:
                            annotation = new UnderlineAnnotation(pageNumber, boundsArray, rect) { Rotation = loadedPage.Rotation };
                            break;
                        case PdfTextMarkupAnnotationType.Squiggly:
                            annotation = new SquigglyAnnotation(pageNumber, boundsArray, rect) { Rotation = loadedPage.Rotation };
                            break;
                        case PdfTextMarkupAnnotationType.StrikeOut:
                            annotation = new StrikeOutAnnotation(pageNumber, boundsArray, rect) { Rotation = loadedPage.Rotation };
                            break;
                    }

                    if (loadedTextMarkup.Comments?.Count > 0 && annotation != null)
                    {
                        foreach (PdfLoadedPopupAnnotation pdfSubComment in loadedTextMarkup.Comments)
                        {
                            CreateAnnotationComments(pdfSubComment, annotation);
                        }
                    }                
                }
                else if (loadedAnnotation is PdfLoadedPopupAnnotation loadedPopup)
                {
                    if (loadedAnnotation is PdfLoadedStyledAnnotation popupStyle)
                    {
                        var bounds = popupStyle.ObtainBounds();
                        rect = new RectF((float)bounds.X, (float)bounds.Y, (float)bounds.Width, (float)bounds.Height);
                    }
                    // Adjust rect for sticky note rotation depending on page.Rotation
                    var loadedPage = loadedAnnotation.Page;
                    // Sticky notes use their own rotation mapping, which moves the origin but
                    // keeps width and height.
                    rect = (RectF)AdjustForStickyRotation(loadedPage.Size.Width, loadedPage.Size.Height, loadedPage.Rotation, rect);
                    // The current width of sticky note tool-tip is 75.0F which may be changed in upcoming release.
                    annotation = new StickyNoteAnnotation(pageNumber, rect, loadedPopup.Text!, (StickyNoteIcon)loadedPopup.Icon);

                    var cultures = CultureInfo.CurrentCulture;
                    // The date is formatted with the current culture's short date and time
                    // patterns, so the stored string differs between locales.
                    var description = $"{cultures.DateTimeFormat.ShortDatePattern} {cultures.DateTimeFormat.ShortTimePattern}";
                    annotation.DateTime = loadedPopup.ModifiedDate.ToString(description, cultures);
                    annotation.Author = loadedPopup.Author;

                    if (loadedPopup.Comments?.Count > 0)
                    {
                        foreach (PdfLoadedPopupAnnotation pdfSubComment in loadedPopup.Comments)
                        {
                            CreateAnnotationComments(pdfSubComment, annotation);
                        }
                    }
                }
                else if (loadedAnnotation is PdfLoadedFreeTextAnnotation loadedFreeText)
                {
                    if (loadedAnnotation is PdfLoadedStyledAnnotation freeTextStyle)
                    {
                        rect = new RectF((float)freeTextStyle.ObtainBounds().X, (float)freeTextStyle.ObtainBounds().Y, (float)freeTextStyle.ObtainBounds().Width, (float)freeTextStyle.ObtainBounds().Height);
                    }

                    // On 90 and 270 degree pages the free-text rectangle has its width and height
                    // swapped, unlike the sticky-note mapping.
                    rect = (RectF)AdjustForFreeTextRotation(loadedFreeText.Page.Size.Width, loadedFreeText.Page.Size.Height, loadedFreeText.Page.Rotation, rect);
                    annotation = new FreeTextAnnotation(loadedFreeText.Text!, pageNumber, rect);

                    if (loadedFreeText.Comments?.Count > 0)
                    {
                        foreach (PdfLoadedPopupAnnotation pdfSubComment in loadedFreeText.Comments)
                        {
                            CreateAnnotationComments(pdfSubComment, annotation);
                        }
                    }

                    var freeTextAnnotation = annotation as FreeTextAnnotation;
                    if (freeTextAnnotation != null)
                        freeTextAnnotation.loadedAnnotation = loadedFreeText;

                    //Check the font availability
                    bool isDefaultFont = defaultFonts.Contains(loadedFreeText.Font.Name); // validation for default fonts

                    /* Condition 2. 
                        * When a PDF loads in an older version, such as 1.7, it checks the properties 
                        * `InnerColor` and `BorderColor`. In PDF 1.7, it is possible to have a border 
                        * and background color with zero values. In this scenario, if the TextMarkupColor 
                        * is set, it will be applied to the free text annotation.
                        */
                    bool hasOldVersionZeroColor =
                        (loadedFreeText.InnerColor.A == 0 && loadedFreeText.Color.A == 0);
                    //To validate the TextColor
                    bool isTextColorHasColor = hasOldVersionZeroColor && AnnotationsLoader.IsWhite(loadedFreeText.TextMarkupColor);
                    //To validate the BorderColor
                    bool isBorderColor = (hasOldVersionZeroColor && (AnnotationsLoader.IsWhite(loadedFreeText.BorderColor))) && loadedFreeText.Border.Width > 0;

                    //To check whether it is null or zero
                    if (loadedFreeText.RotateAngle == 0 && isDefaultFont == false && (!(isTextColorHasColor)) && (!(isBorderColor)))
                    {

                        var template = loadedFreeText.CreateTemplate();
                        if (template is not null)
                        {
                            PdfDictionary? dict = null;
                            if (loadedFreeText.Dictionary != null && loadedFreeText.Dictionary.ContainsKey("AP") && loadedFreeText.Dictionary["AP"] is PdfDictionary)
                            {
                                dict = PdfCrossTable.Dereference(loadedFreeText.Dictionary["AP"]) as PdfDictionary;
                            }
                            else if (loadedFreeText.Dictionary != null && loadedFreeText.Dictionary.ContainsKey("AP") && loadedFreeText.Dictionary["AP"] is PdfReferenceHolder)
                            {
                                var reference = loadedFreeText.Dictionary["AP"] as PdfReferenceHolder;
                                if (reference != null)
                                    dict = PdfCrossTable.Dereference(reference!.Object) as PdfDictionary;
                            }
                            if (dict is not null)
                            {
                                var clonedTemplate = PdfCloneUtility.ClonePrimitive(dict);
                                var synfusionAnnot = annotation as FreeTextAnnotation;
                                if (synfusionAnnot != null && clonedTemplate is not null)
                                    synfusionAnnot.pdfDictionary = clonedTemplate! as PdfDictionary;
                            }
                        }
                        var freeTextAnnotationn = annotation as FreeTextAnnotation;
                        if (template is not null)
                            freeTextAnnotationn?.SetAppearanceObject(template);
                    }
                }
                else
                {
                    // Unsupported types are kept aside so that PreserveUnsupportedAnnotations can
                    // restore their print flag and appearance on save and print.
                    this.unsupportedPdfAnnotations?.Add(loadedAnnotation);
                }

                if (annotation != null)
                {
                    annotation.PropertyChanging += Annotation_PropertyChanging;
                    annotation.PropertyChanged += Annotation_PropertyChanged;
                    if (pdfAnnotation.Dictionary.ContainsKey("CustomData"))
                    {
                        annotation.CustomData = loadedAnnotation.GetValues("CustomData").FirstOrDefault();
                    }

                    annotation.SetName(loadedAnnotation.Name);

                    if (annotation is InkAnnotation ink)
                        ink.SetThickness(loadedAnnotation.Border.Width);
                    else if (annotation is ShapeAnnotation shapeAnnotation)
                    {
                        shapeAnnotation.SetThickness(loadedAnnotation.Border.Width);
                        SetBorderStyle(shapeAnnotation, loadedAnnotation);
                    }

                    annotation.SetColor(new Microsoft.Maui.Graphics.Color(loadedAnnotation.Color.R, loadedAnnotation.Color.G, loadedAnnotation.Color.B, loadedAnnotation.Color.A));
                    annotation.SetFillColor(new Microsoft.Maui.Graphics.Color(loadedAnnotation.InnerColor.R, loadedAnnotation.InnerColor.G, loadedAnnotation.InnerColor.B, loadedAnnotation.InnerColor.A));
                    annotation.SetOpacity(loadedAnnotation.Opacity);

                    // Locking is detected only when the flags are exactly Locked plus Print. Any
                    // extra flag leaves the annotation unlocked.
                    if (loadedAnnotation.AnnotationFlags == (PdfAnnotationFlags.Locked | PdfAnnotationFlags.Print))
                        annotation.SetIsLocked(true);

                    if (annotation is FreeTextAnnotation freeTextAnnotation && pdfAnnotation is PdfLoadedFreeTextAnnotation loadedFreetextAnnotation)
                    {
                        if (loadedFreetextAnnotation.Rotate == Syncfusion.Pdf.Interactive.PdfAnnotationRotateAngle.RotateAngle0)
                            freeTextAnnotation.SetFreeTextRotation(loadedAnnotation.Page.Rotation);
                        else
                            freeTextAnnotation.FreeTextRotation = 0;

                        freeTextAnnotation.IsNewlyAdded = false;
                        freeTextAnnotation.SetBorderThickness(loadedAnnotation.Border.Width);
                        freeTextAnnotation.SetTextSize((float)loadedFreetextAnnotation.Font.Size);
                        // Both branches take the text colour from TextMarkupColor. Only
                        // non-callout free text also maps Color to fill and reads the border
                        // colour.
                        if (loadedFreetextAnnotation.AnnotationIntent == PdfAnnotationIntent.FreeTextCallout)
                        {
                            //maps text color to TextMarkupColor of callout annoation
                            annotation.SetColor(new Microsoft.Maui.Graphics.Color(loadedFreetextAnnotation.TextMarkupColor.R, loadedFreetextAnnotation.TextMarkupColor.G, loadedFreetextAnnotation.TextMarkupColor.B, loadedFreetextAnnotation.TextMarkupColor.A));
                        }
                        else
                        {
                            annotation.SetColor(new Microsoft.Maui.Graphics.Color(loadedFreetextAnnotation.TextMarkupColor.R, loadedFreetextAnnotation.TextMarkupColor.G, loadedFreetextAnnotation.TextMarkupColor.B, loadedFreetextAnnotation.TextMarkupColor.A));
                            annotation.SetFillColor(new Microsoft.Maui.Graphics.Color(loadedAnnotation.Color.R, loadedAnnotation.Color.G, loadedAnnotation.Color.B, loadedAnnotation.Color.A));
                            freeTextAnnotation.SetBorderColor(new Microsoft.Maui.Graphics.Color(loadedFreetextAnnotation.BorderColor.R, loadedFreetextAnnotation.BorderColor.G, loadedFreetextAnnotation.BorderColor.B, loadedFreetextAnnotation.BorderColor.A));
                        }
                    }

                    if (annotation is StickyNoteAnnotation stickyNoteAnnotation)
                    {
                        if (loadedAnnotation.AnnotationFlags == (PdfAnnotationFlags.NoZoom | PdfAnnotationFlags.NoRotate | PdfAnnotationFlags.Locked | PdfAnnotationFlags.Print))
                            annotation.SetIsLocked(true);
                        if (loadedAnnotation.AnnotationFlags == (PdfAnnotationFlags.NoZoom | PdfAnnotationFlags.NoRotate | PdfAnnotationFlags.Hidden))
                            annotation.Hidden = true;
                    }
                    // Only the Hidden flag on its own hides a general annotation. Sticky notes
                    // also accept the NoZoom, NoRotate and Hidden combination above.
                    if (loadedAnnotation.AnnotationFlags == (PdfAnnotationFlags.Hidden))
                        annotation.Hidden = true;
                    // Every created annotation is mapped, hidden ones included, so later saves
                    // update the existing PDF object instead of adding a second one.
                    this.MapAnnotationToPdfAnnotation(annotation, pdfAnnotation);
                }
            }
            return annotation;
        }

        /// <summary>
        /// Determines whether the provided iconName is a valid icon name or not.
        /// </summary>
        /// <param name="iconName">The icon name to check.</param>
        /// <returns>bool indicating whether the provided iconName is valid.</returns>
        private bool IsValidIconName(string iconName)
        {
            // To get the icon name and set default shape in the combobox
            if (iconName.ToUpper() == "APPROVED" || iconName.ToUpper() == "/SBAPPROVED" || iconName.ToUpper() == "/#23APPROVED")
            {
                return true;
            }
            else if (iconName.ToUpper() == "ASIS" || iconName.ToUpper() == "/SBASIS" || iconName.ToUpper() == "/#23ASIS")
            {
                return true;
            }
            else if (iconName.ToUpper() == "DEPARTMENTAL" || iconName.ToUpper() == "/SBDEPARTMENTAL" || iconName.ToUpper() == "/#23DEPARTMENTAL")
            {
                return true;
            }
            else if (iconName.ToUpper() == "EXPIRED" || iconName.ToUpper() == "/SBEXPIRED" || iconName.ToUpper() == "/#23EXPIRED")
            {
                return true;
            }
            else if (iconName.ToUpper() == "DRAFT" || iconName.ToUpper() == "/SBDRAFT" || iconName.ToUpper() == "/#23DRAFT")
            {
                return true;
            }
            else if (iconName.ToUpper() == "CONFIDENTIAL" || iconName.ToUpper() == "/SBCONFIDENTIAL" || iconName.ToUpper() == "/#23CONFIDENTIAL")
            {
                return true;
            }
            else if (iconName.ToUpper() == "VOID" || iconName.ToUpper() == "/SBVOID" || iconName.ToUpper() == "/#23VOID")
            {
                return true;
            }
            else if (iconName.ToUpper() == "FINAL" || iconName.ToUpper() == "/SBFINAL" || iconName.ToUpper() == "/#23FINAL")
            {
                return true;
            }
            else if (iconName.ToUpper() == "NOTAPPROVED" || iconName.ToUpper() == "/SBNOTAPPROVED" || iconName.ToUpper() == "/#23NOTAPPROVED")
            {
                return true;
            }
            else if (iconName.ToUpper() == "COMPLETED" || iconName.ToUpper() == "/SBCOMPLETED" || iconName.ToUpper() == "/#23COMPLETED")
            {
                return true;
            }
            else if (iconName.ToUpper() == "FORPUBLICRELEASE" || iconName.ToUpper() == "/SBFORPUBLICRELEASE" || iconName.ToUpper() == "/#23FORPUBLICRELEASE")
            {
                return true;
            }
            else if (iconName.ToUpper() == "NOTFORPUBLICRELEASE" || iconName.ToUpper() == "/SBNOTFORPUBLICRELEASE" || iconName.ToUpper() == "/#23NOTFORPUBLICRELEASE")
            {
                return true;
            }
            else if (iconName.ToUpper() == "FORCOMMENT" || iconName.ToUpper() == "/SBFORCOMMENT" || iconName.ToUpper() == "/#23FORCOMMENT")
            {
                return true;
            }
            else if (iconName.ToUpper() == "PRELIMINARYRESULTS" || iconName.ToUpper() == "/SBPRELIMINARYRESULTS" || iconName.ToUpper() == "/#23PRELIMINARYRESULTS")
            {
                return true;
            }
            else if (iconName.ToUpper() == "INFORMATIONONLY" || iconName.ToUpper() == "/SBINFORMATIONONLY" || iconName.ToUpper() == "/#23INFORMATIONONLY")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fires when form field's property changed.
        /// </summary>
        /// <param name="sender">The object.</param>
        /// <param name="e">The event args.</param>
        private void FormField_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.FormFieldPropertyChanged?.Invoke(sender, e);
        }

        private void FormField_FormFieldFocusChanged(object? sender, FormFieldFocusChangedEvenArgs e)
        {
            this.FormFieldFocusChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Fires when widget's property changed.
        /// </summary>
        /// <param name="sender">The object.</param>
        /// <param name="e">The event args.</param>
        private void Widget_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.FormWidgetPropertyChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Fires when annotation's property changed.
        /// </summary>
        /// <param name="sender">The object.</param>
        /// <param name="e">The event args.</param>
        private void Annotation_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            this.AnnotationPropertyChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Sets the style of the border.
        /// </summary>
        /// <param name="shapeAnnotation">The annotation.</param>
        /// <param name="loadedAnnotation">The loaded annotation.</param>
        private void SetBorderStyle(ShapeAnnotation shapeAnnotation, PdfLoadedAnnotation loadedAnnotation)
        {
            if (shapeAnnotation != null && loadedAnnotation != null)
            {
                if (shapeAnnotation is SquareAnnotation squareAnnotation)
                {
                    var borderStyle = squareAnnotation.BorderStyle;
                    if (loadedAnnotation is PdfLoadedRectangleAnnotation loadedRectangle)
                        borderStyle = (BorderStyle)loadedRectangle.BorderEffect.Style;
                    else if (loadedAnnotation is PdfLoadedSquareAnnotation loadedSquare)
                        borderStyle = (BorderStyle)loadedSquare.BorderEffect.Style;
                    squareAnnotation.SetBorderStyleWithoutNotification(borderStyle);
                }
                else if (shapeAnnotation is PolygonAnnotation polygonAnnotation)
                {
                    var borderStyle = polygonAnnotation.BorderStyle;
                    if (loadedAnnotation is PdfLoadedPolygonAnnotation loadedPolygon)
                        borderStyle = (BorderStyle)loadedPolygon.BorderEffect.Style;
                    polygonAnnotation.SetBorderStyleWithoutNotification(borderStyle);
                }
            }
        }

        /// <summary>
        /// Determines whether the given color is white.
        /// </summary>
        /// <param name="color">The color to check.</param>
        /// <returns>Returns true, if the color is white.</returns>
        internal static bool IsWhite(PdfColor color) => color.R == 255 && color.G == 255 && color.B == 255;
        #endregion Private Methods

        /// <summary>
        /// Fires when the sticky note doubletapped.
        /// </summary>
        /// <param name="stickyNoteAnnotation">The Sticky note annotation.</param>
        internal void OnStickyNoteDoubleTapped(Annotation stickyNoteAnnotation)
        {
            this.StickyNoteDoubleTapped?.Invoke(this, new AnnotationEventArgs(stickyNoteAnnotation));
        }

        /// <summary>
        /// Fires when the sticky note Selected.
        /// </summary>
        /// <param name="stickyNoteAnnotation">The Sticky note annotation.</param>
        internal void OnStickyNoteSelected(Annotation stickyNoteAnnotation)
        {
            this.StickyNoteSelected?.Invoke(this, new AnnotationEventArgs(stickyNoteAnnotation));
        }

        /// <summary>
        /// Called when the pointer enters a sticky note annotation. Used for desktop tooltip display.
        /// </summary>
        /// <param name="stickyNoteAnnotation">The sticky note annotation being hovered.</param>
        internal void OnStickyNotePointerEntered(Annotation stickyNoteAnnotation)
        {
            hoveredStickyNote = stickyNoteAnnotation;
            this.StickyNotePointerEntered?.Invoke(this, new AnnotationEventArgs(stickyNoteAnnotation));
        }

        /// <summary>
        /// Called when the pointer exits a sticky note annotation. Used to hide desktop tooltip.
        /// </summary>
        internal void OnStickyNotePointerExited()
        {
            // This reports the last entered note, which can be null if no note was entered before.
            this.StickyNotePointerExited?.Invoke(this, new AnnotationEventArgs(hoveredStickyNote));
        }

        /// <summary>
        /// Fires when the free text annotation doubletapped.
        /// </summary>
        /// <param name="stickyNoteAnnotation">The free text annotation.</param>
        internal void OnFreeTextDoubleTapped(Annotation stickyNoteAnnotation)
        {
            this.FreeTextAnnotationDoubleTapped?.Invoke(this, new AnnotationEventArgs(stickyNoteAnnotation));
        }
        #region Link Annotation rendering

        /// <summary>
        /// Renders the link annotations of the given page.
        /// </summary>
        /// <param name="pageView">The page view.</param>
        internal void RenderLinkAnnotations(PdfPageView pageView)
        {
            List<LinkView> linkAnnotations = GetLinkViews(pageView.PageNumber - 1);
            AddLinkViewsToPage(pageView, linkAnnotations);
        }

        /// <summary>
        /// Renders the link annotations of the given page after collecting them on a background thread.
        /// </summary>
        /// <param name="pageView">The page view.</param>
        internal async void RenderLinkAnnotationsAsync(PdfPageView pageView)
        {
            List<LinkView> linkAnnotations = await Task.Run(() => GetLinkViews(pageView.PageNumber - 1)).ConfigureAwait(true);
            AddLinkViewsToPage(pageView, linkAnnotations);
        }

        /// <summary>
        /// Places the link views on the page, below the annotation container when present.
        /// </summary>
        /// <param name="pageView">The page view.</param>
        /// <param name="linkAnnotations">The link views.</param>
        private void AddLinkViewsToPage(PdfPageView pageView, List<LinkView> linkAnnotations)
        {
            if (linkAnnotations == null || linkAnnotations.Count == 0)
            {
                return;
            }

            double multiplier = documentManager != null ? documentManager.PageSizeMultiplier : 1d;
            var annotationContainer = pageView.Children.FirstOrDefault(x => x is AnnotationContainerExt);
            // Links are inserted just before the annotation container, so annotations stay above
            // them for hit testing. Without a container they are appended at the end.
            int insertIndex = annotationContainer is AnnotationContainerExt ? pageView.Children.IndexOf(annotationContainer) : -1;

            foreach (LinkView linkView in linkAnnotations)
            {
                double x = linkView.UnscaledBounds.X * multiplier;
                double y = linkView.UnscaledBounds.Y * multiplier;
                double width = linkView.UnscaledBounds.Width * multiplier;
                double height = linkView.UnscaledBounds.Height * multiplier;
                Rect bounds = new Rect(x, y, width, height);
                AbsoluteLayout.SetLayoutBounds(linkView, bounds);

                if (insertIndex >= 0)
                {
                    pageView.Children.Insert(insertIndex, linkView);
                    // The index is advanced after each insert, so the links keep their order and
                    // all stay below the container.
                    insertIndex++;
                }
                else
                {
                    pageView.Children.Add(linkView);
                }
            }
        }

        internal List<LinkView> GetLinkViews(int pageIndex)
        {
            List<LinkView> linkAnnotations = new List<LinkView>();
            var page = this.documentManager?.LoadedDocument?.Pages[pageIndex] as PdfLoadedPage;
            if (page != null)
            {
                PdfLoadedAnnotationCollection pdfAnnotations;
                lock (this.pageAnnotationsAccessLock)
                {
                    pdfAnnotations = page.Annotations;
                }
                foreach (var item in pdfAnnotations)
                {
                    // Only URI, text web link and document link annotations become link views.
                    // File links and other link types are skipped.
                    if (item is PdfUriAnnotation || item is PdfLoadedUriAnnotation || item is PdfLoadedTextWebLinkAnnotation || item is PdfLoadedDocumentLinkAnnotation)
                    {
                        Syncfusion.Drawing.RectangleF bounds = item.Bounds;
                        if (bounds.Height > 0 && bounds.Width > 0)
                        {
                            // To handle bound of link partially overlapped on page.
                            Rect r = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height);
                            // A link that runs past the page bottom is trimmed. For example, on a
                            // page 792 high a link at y 780 with height 20 becomes 12 high.
                            if (bounds.Bottom > page.Size.Height)
                            {
                                r.Height -= bounds.Bottom - page.Size.Height;
                            }
                            else if (bounds.Top < 0)
                            {
                                // A link starting above the top is clamped. For example, y -5 with
                                // height 20 becomes y 0 with height 15.
                                r = new Rect(bounds.X, 0, bounds.Width, bounds.Height + bounds.Top);
                            }

                            var linkView = new LinkView
                            {
                                BackgroundColor = Colors.Transparent,
                                Opacity = 0.25,
                                PageNumber = pageIndex + 1,
                                UnscaledBounds = item is PdfUriAnnotation ? r : ConversionUtil.AdjustForRotation(page.Size.Width, page.Size.Height, page.Rotation, r),
                            };

                            switch (item)
                            {
                                case PdfLoadedDocumentLinkAnnotation loadedDocumentLinkAnnotation:
                                    if (loadedDocumentLinkAnnotation.Destination != null)
                                    {
                                        var destinationPage = loadedDocumentLinkAnnotation.Destination.Page as PdfLoadedPage;
                                        if (destinationPage != null)
                                        {
                                            // The destination page number is 1-based. The
                                            // destination point is mapped for that page's
                                            // rotation.
                                            linkView.DestinationPageNumber = this.documentManager!.LoadedDocument!.Pages.IndexOf(destinationPage) + 1;
                                            Point p = ConversionUtil.AdjustForRotation(destinationPage.Size.Width, destinationPage.Size.Height, destinationPage.Rotation, loadedDocumentLinkAnnotation.Destination.Location.X, loadedDocumentLinkAnnotation.Destination.Location.Y);
                                            linkView.Destination = new Point(p.X ,p.Y);
                                        }
                                    }
                                    break;
                                case PdfLoadedUriAnnotation loadedUriAnnotation:
                                    linkView.Uri = (loadedUriAnnotation).Uri;
                                    break;
                                case PdfUriAnnotation uriAnnotation:
                                    linkView.Uri = (uriAnnotation).Uri;
                                    break;
                                case PdfLoadedTextWebLinkAnnotation loadedTextWebLinkAnnotation:
                                    linkView.Uri = loadedTextWebLinkAnnotation.Url;
                                    break;
                            }

                            linkAnnotations.Add(linkView);
                        }
                    }
                }
            }
            return linkAnnotations;
        }

        /// <summary>
        /// Adjusts bounds for sticky notes in accordance with the rotation of the PDF page.
        /// </summary>
        /// <param name="pageWidth">The width of the page.</param>
        /// <param name="pageHeight">The height of the page.</param>
        /// <param name="pageRotationAngle">The rotation angle of the page.</param>
        /// <param name="bounds">The boundaries of the sticky note annotation.</param>
        /// <returns>Returns adjusted bounds of the sticky note annotation for page with certain rotation.</returns>
        private Rect AdjustForStickyRotation(double pageWidth, double pageHeight, PdfPageRotateAngle pageRotationAngle, Rect bounds)
        {
            if (pageRotationAngle == PdfPageRotateAngle.RotateAngle90)
            {
                // For a 90 degree page, the note's x becomes the page height minus its y, and its
                // y becomes its old x. Width and height are unchanged.
                var x = pageHeight - bounds.Y;
                var y = bounds.X;
                return new Rect(x, y, bounds.Width, bounds.Height);
            }
            else if (pageRotationAngle == PdfPageRotateAngle.RotateAngle180)
            {
                var x = pageWidth - bounds.X;
                var y = pageHeight - bounds.Y;
                return new Rect(x, y, bounds.Width, bounds.Height);
            }
            else if (pageRotationAngle == PdfPageRotateAngle.RotateAngle270)
            {
                var x = bounds.Y;
                var y = pageWidth - bounds.X;
                return new Rect(x, y, bounds.Width, bounds.Height);
            }
            else
            {
                return bounds;
            }
        }

        private Rect AdjustForFreeTextRotation(double pageWidth,double pageHeight,PdfPageRotateAngle pageRotationAngle, Rect bounds)
        {
            if (pageRotationAngle == PdfPageRotateAngle.RotateAngle90)
            {
                var rightBottom = bounds.Y + bounds.Height;
                var x = pageHeight - rightBottom;
                var y = bounds.X;

                // At 90 degrees the rectangle's bottom edge becomes its left edge, and width and
                // height trade places.
                return new Rect(x, y, bounds.Height, bounds.Width);
            }
            else if (pageRotationAngle == PdfPageRotateAngle.RotateAngle180)
            {
                // At 180 degrees the far corner is mirrored. For example, on a 600 by 800 page,
                // (10,20,100,50) becomes (490,730,100,50).
                double bottomRightX = bounds.X + bounds.Width;
                double bottomRightY = bounds.Y + bounds.Height;
                double x = pageWidth - bottomRightX;
                double y = pageHeight - bottomRightY;
                return new Rect(x, y, bounds.Width, bounds.Height);
            }

            else if (pageRotationAngle == PdfPageRotateAngle.RotateAngle270)
            {
                var rightX = bounds.X + bounds.Width;
                var x = bounds.Y;
                var y = pageWidth - rightX;

                return new Rect(x, y, bounds.Height, bounds.Width);
            }
            else
            {
                return bounds;
            }
        }

        /// <summary>
        /// Returns the bounds adjusted for the CropBox; currently always an empty rectangle.
        /// </summary>
        /// <param name="bounds">the bounds of the free text annotation</param>
        /// <returns>An empty rectangle.</returns>
        private Rect AdjustForCropBox(Rect bounds)
        {
            return Rect.Zero;
        }


        internal void RenderAnnotations(PdfPageView page)
        {
            if (parsedAnnotationPageNumbers != null && !parsedAnnotationPageNumbers.Contains(page.PageNumber))
            {
                if (parsingAnnotationPageNumbers != null && parsingAnnotationPageNumbers.Contains(page.PageNumber))
                {
                    // If another thread is parsing this page, rendering is deferred to
                    // WaitForParsingPageAnnotations, which renders once parsing ends. The render
                    // call below still runs immediately with whatever is available.
                    WaitForParsingPageAnnotations(page);
                }
                else if(this.documentManager?.LoadedDocument is not null)
                {
                    LoadAnnotations(this.documentManager.LoadedDocument.Pages[page.PageNumber - 1], page.PageNumber);
                }
            }
            HandleAnnotationRendering(page);
        }

        internal void HandleAnnotationRendering(PdfPageView page)
        {
            // The full Annotations collection is used only once every page has been parsed. Before
            // that, only the per-page parse results are rendered.
            if (documentManager != null && documentManager.LoadedDocument != null && parsedAnnotationPageNumbers?.Count == documentManager?.PageCount && this.Annotations != null && this.Annotations.Any())
            {
                var results = this.Annotations.Where(x => x != null && x.PageNumber == page.PageNumber);

                if (results.Any() && page != null)
                {
                    foreach (var item in results)
                    {
                        page.AddOrQueueAnnotation(item);
                    }
                }
            }
            else if (pageWiseAnnotations != null && pageWiseAnnotations.Any() && page != null)
            {
                if (pageWiseAnnotations.ContainsKey(page.PageNumber))
                {
                    List<Annotation> annotationsList = pageWiseAnnotations[page.PageNumber];
                    foreach (Annotation annotation in annotationsList)
                    {
                        page.AddOrQueueAnnotation(annotation);
                    }
                }
            }

            // Unconfirmed inks are not yet in the document annotations, so they are re-added while
            // Ink mode is active and the page is recreated.
            if (this.AnnotationMode == AnnotationMode.Ink && UnconfirmedInks != null && UnconfirmedInks.Any() && page != null)
            {
                var results = UnconfirmedInks.Where(x => x != null && x.PageNumber == page.PageNumber);
                if (results.Any())
                {
                    foreach (InkAnnotation item in results)
                    {
                        page.AddOrQueueAnnotation(item);
                    }
                }
            }

        }

        #endregion Link Annotation rendering

        /// <summary>
        /// For handling form fields
        /// </summary>
        /// <param name="page"></param>
        internal void RenderFormFields(PdfPageView page)
        {
            // Use the grid to prepare the visual rendering of the form fields on the page.
            // In this way, actions to update the model can be performed later.
            if (FormWidgets != null)
            {
                List<Widget> formWidgets = new List<Widget>();
                lock (formWidgetsLock)
                {
                    formWidgets = this.FormWidgets.ToList();
                }
                if (formWidgets != null)
                {
                    var results = formWidgets.Where(x => x.PageIndex == page.PageNumber - 1);
                    if (results.Any())
                    {
                        foreach (Widget field in results)
                        {
                            page?.AddOrQueueFormWidget(field);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the comment panel.
        /// </summary>
        /// <param name="commentPanel">The comment panel.</param>
        internal void SetCommentPanel(CommentsPanel commentPanel)
        {
            if (commentPanel != null)
            {
                this.CommentsPanel = commentPanel;
            }
        }

        /// <summary>
        /// Sets the document manager.
        /// </summary>
        /// <param name="documentManager">The document manager.</param>
        internal void SetDocumentManager(PdfDocumentManager documentManager)
        {
            if (documentManager != null)
            {
                this.documentManager = documentManager;
            }
        }

        /// <summary>
        /// Refreshes the annotations.
        /// </summary>
        internal void RefreshAnnotations()
        {
            // This method is used to redraw the annotations for change in properties associated with the annotation bounds.
            // Basically we are resetting pageViewInstance to null for each annotations associated with the annotation list.
            if (this.Annotations != null)
            {
                List<Annotation> annotationList = this.Annotations.ToList();
                foreach (Annotation annotation in annotationList)
                {
                    // Views are only marked dirty here. Nothing is redrawn until each view checks
                    // this flag.
                    annotation.MarkAnnotationViewDirty = true;
                }

                annotationList.Clear();
            }
        }

        /// <summary>
        /// Unloads the annotations.
        /// </summary>
        internal void Unload()
        {

            // Annotations will be loaded any time before screen refresh or while visually unloading the document.
            this.parsedAnnotationPageNumbers?.Clear();
            // Unload clears state but keeps the collections, so the loader can take another
            // document.
            this.parsingAnnotationPageNumbers?.Clear();
            this.pageWiseAnnotations?.Clear();
            this.Annotations?.Clear();
            this.annotationsList.Clear();
            this.CommentsPanelAnnotations?.Clear();
            this.FormFields?.Clear();
            this.FormWidgets?.Clear();
            this.CustomBookmarks?.Clear();
            this.PdfAnnotationMap?.Clear();
            this.removedPdfAnnotations?.Clear();
            this.unsupportedPdfAnnotations?.Clear();
            this.UnconfirmedInks?.Clear();
            this.isFlattenRequiredOnSave = false;
            this.containsSignature = false;
            this.BackupAnnotation?.Clear();
            this.Bookmarks?.Clear();
        }

        /// <summary>
        /// Dispose all contents which are present in this class.
        /// </summary>
        internal void Dispose()
        {
            // Annotations will be loaded any time before screen refresh or while visually unloading the document.
            this.parsedAnnotationPageNumbers?.Clear();
            // After Dispose these collections are null, so the null-conditional calls elsewhere
            // turn into no-ops instead of throwing.
            this.parsedAnnotationPageNumbers = null;
            this.parsingAnnotationPageNumbers?.Clear();
            this.parsingAnnotationPageNumbers = null;
            this.Annotations?.Clear();
            this.CommentsPanelAnnotations?.Clear();
            this.Annotations = null;
            this.annotationsList.Clear();
            this.CommentsPanelAnnotations = null;
            this.FormFields?.Clear();
            this.FormFields = null;
            this.FormWidgets?.Clear();
            this.FormWidgets = null;
            this.CustomBookmarks?.Clear();
            this.CustomBookmarks = null;
            this.PdfAnnotationMap?.Clear();
            this.PdfAnnotationMap = null;
            this.removedPdfAnnotations?.Clear();
            this.removedPdfAnnotations = null;
            this.unsupportedPdfAnnotations?.Clear();
            this.unsupportedPdfAnnotations = null;
            this.UnconfirmedInks?.Clear();
            this.UnconfirmedInks = null;
            this.BackupAnnotation?.Clear();
            this.BackupAnnotation = null;
            this.Bookmarks?.Clear();
            this.Bookmarks = null;
            this.isFlattenRequiredOnSave = false;
            this.containsSignature = false;
            if (documentManager != null)
            {
                this.documentManager = null;
            }

            if (this.CommentsPanel != null)
            {
                this.CommentsPanel = null;
            }

            if (this.Settings != null)
            {
                this.Settings = null;
            }

            this.LinkTapped = null;
            this.AnnotationContainerTapped = null;
            this.FormFieldTapped = null;
            this.PropertyChanged = null;
            this.PanModeChangeRequested = null;
            this.AnnotationSelected = null;
            this.AnnotationDeselected = null;
            this.AnnotationAdded = null;
            this.InkSessionEnded = null;
            this.AnnotationPropertyChanging = null;
            this.AnnotationPropertyChanged = null;
            this.FormFieldPropertyChanged = null;
            this.FormWidgetPropertyChanged = null;
            this.FormFieldFocusChanged = null;
            this.InkErased = null;
            this.PageTapped = null;
            this.PageTappedToAddSignature = null;
            this.StickyNoteDoubleTapped = null;
            this.StickyNoteSelected = null;
            this.StickyNotePointerEntered = null;
            this.StickyNotePointerExited = null;
            this.FreeTextAnnotationDoubleTapped = null;
        }


        /// <summary>
        /// Requests a link annotation tap event.
        /// </summary>
        /// <param name="linkView">The link view.</param>
        internal void OnLinkTapped(LinkView linkView)
        {
            this.LinkTapped?.Invoke(this, new LinkTappedEventArgs(linkView));
        }

        /// <summary>
        /// Sets the container tap to avoid pan request on TapGesture.
        /// </summary>
        internal void OnAnnotationContainerTapped()
        {
            this.AnnotationContainerTapped?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fires when the form field is tapped.
        /// </summary>
        /// <param name="fieldItem">The Form field.</param>
        internal void OnFormFieldTapped(Widget fieldItem)
        {
            this.FormFieldTapped?.Invoke(this, new FormFieldEventArgs(fieldItem));
        }

        /// <summary>
        /// Fires when the PDF page is tapped.
        /// </summary>
        internal void OnPageTapped(PdfPageView pageView)
        {
            this.PageTapped?.Invoke(pageView, EventArgs.Empty);
        }

        internal void OnAnnotationSelected(AnnotationEventArgs e)
        {
            this.AnnotationSelected?.Invoke(this, e);
        }

        internal void OnAnnotationDeselected(AnnotationEventArgs e)
        {
            this.AnnotationDeselected?.Invoke(this, e);
        }

        internal void OnInkErased(InkErasedEventArgs e)
        {
            this.InkErased?.Invoke(this, e);
        }

        internal void OnTextFormFieldTapped(PdfPageView pageView, TapEventArgs e)
        {
            this.TextFormFieldTapped?.Invoke(pageView, e);
        }

        #region Handling Signature

        /// <summary>
        /// Fires when the page is tapped to add a signature.
        /// </summary>
        /// <param name="pageNumber">The pageNumber where the signature needs to be added.</param>
        /// <param name="pagePosition">The position where the annotation needs to be added.</param>
        /// <param name="zoomfactor">The current zoomfactor of the document.</param>
        internal void OnTapToAddSignature(int pageNumber, Syncfusion.Drawing.PointF pagePosition, double zoomfactor)
        {
            // The tap position is scaled by the zoom factor before the signature is placed.
            pagePosition = new Syncfusion.Drawing.PointF((float)(pagePosition.X * zoomfactor), (float)(pagePosition.Y * zoomfactor));
            Annotation? annotation = null;
            if (SignatureHelper.CurrentSignatureItem is DrawSignatureItem drawSignatureItem)
            {
                var pointsArray = ConvertInkPointOriginToTappedPoint(drawSignatureItem.InkPoints, pagePosition);
                if (SignatureHelper.CurrentSignatureItem.Annotation != null)
                {
                    if (SignatureHelper.CurrentSignatureItem.Annotation is InkAnnotation inkAnnotation)
                    {
                        inkAnnotation.PageNumber = pageNumber;
                        inkAnnotation.PointsCollection = pointsArray;
                        annotation = inkAnnotation;
                    }
                }
                else
                {
                    InkAnnotation inkAnnotation = new InkAnnotation(pointsArray, pageNumber);
                    //note: if IsSignature is false, the signature’s delete button have to explicitly removed when form fields are saved
                    inkAnnotation.IsSignature = true;
                    inkAnnotation.Color = drawSignatureItem.Color;
                    // Ink size will be changed upon setting signature size. To avoid this, border width is left untouched.
                    inkAnnotation.BorderWidth = AnnotationConstants.SignatureInkStrokeSize;
                    annotation = inkAnnotation;
                }
            }
            else if (SignatureHelper.CurrentSignatureItem is TypeSignatureItem typeSignatureItem)
            {
                if (SignatureHelper.CurrentSignatureItem.Annotation != null)
                {
                    if (SignatureHelper.CurrentSignatureItem.Annotation is StampAnnotation stampAnnotation)
                    {
                        stampAnnotation.PageNumber = pageNumber;
                        stampAnnotation.Position = new Point(pagePosition.X, pagePosition.Y);
                        annotation = stampAnnotation;
                    }
                }
                else
                {
                    StampAnnotation stampAnnotation = new StampAnnotation(pageNumber, new Point(pagePosition.X, pagePosition.Y), typeSignatureItem.Text!, typeSignatureItem.FontFamily!, typeSignatureItem.TextColor, false);
                    annotation = stampAnnotation;
                }
            }
            else if (SignatureHelper.CurrentSignatureItem is ImageSignatureItem imageSignatureItem)
            {
                if (imageSignatureItem.ImageStream != null)
                {
                    // An image signature is centred on the tap point. For example, a 200 by 80
                    // image tapped at (300,400) is placed at (200,360).
                    var imageX = pagePosition.X - (imageSignatureItem.ImageSize.Width / 2.0f);
                    var imageY = pagePosition.Y - (imageSignatureItem.ImageSize.Height / 2.0f);
                    if (SignatureHelper.CurrentSignatureItem.Annotation != null)
                    {
                        if (SignatureHelper.CurrentSignatureItem.Annotation is StampAnnotation stampAnnotation)
                        {
                            stampAnnotation.PageNumber = pageNumber;
                            stampAnnotation.SetBounds((RectF)new Rect(imageX, imageY, imageSignatureItem.ImageSize.Width, imageSignatureItem.ImageSize.Height));
                            annotation = stampAnnotation;
                        }
                    }
                    else
                    {
                        StampAnnotation stampAnnotation = new StampAnnotation(imageSignatureItem.ImageStream, pageNumber, (RectF)new Rect(imageX, imageY, imageSignatureItem.ImageSize.Width, imageSignatureItem.ImageSize.Height));
                        stampAnnotation.IsSignature = true;
                        annotation = stampAnnotation;
                    }
                }
            }
            // The item's annotation is cleared so that the next use of the same item creates a new
            // annotation instead of moving this one.
            if (SignatureHelper.CurrentSignatureItem != null)
            {
                SignatureHelper.CurrentSignatureItem.Annotation = null;
            }

            // This is needed so that a tap on the document after the up event does not add a signature
            SignatureHelper.CurrentSignatureItem = null;
            // The event still fires when nothing was created, for example for an image item with
            // no stream, and then it carries a null annotation.
            PageTappedToAddSignature?.Invoke(this, new AnnotationEventArgs(annotation));
        }

        /// <summary>
        /// This method converts the points collection to single set of points.
        /// </summary>
        /// <param name="pointsToConvert">The points list which are to be adjusted.</param>
        /// <param name="tappedPoint">The point where the signature is added.</param>
        private List<List<float>> ConvertInkPointOriginToTappedPoint(List<List<float>> pointsToConvert, Syncfusion.Drawing.PointF tappedPoint)
        {
            List<List<float>> points = new List<List<float>>();
            if (pointsToConvert.Count > 0)
            {
                // Even indexes hold X values and odd indexes hold Y values across all strokes. The
                // combined minimum and maximum give the drawing's bounding box.
                float sourceMinimumX = pointsToConvert.SelectMany(list => list.Where((_, index) => index % 2 == 0)).Min();
                float sourceMinimumY = pointsToConvert.SelectMany(list => list.Where((_, index) => index % 2 != 0)).Min();
                float sourceMaximumX = pointsToConvert.SelectMany(list => list.Where((_, index) => index % 2 == 0)).Max();
                float sourceMaximumY = pointsToConvert.SelectMany(list => list.Where((_, index) => index % 2 != 0)).Max();
                var sourceWidth = sourceMaximumX - sourceMinimumX;
                var sourceHeight = sourceMaximumY - sourceMinimumY;

                var targetWidth = sourceWidth;
                var targetHeight = sourceHeight;

                // Only the shorter side is held to the maximum dimension, and the other side keeps
                // the aspect ratio. For a 300 by 100 drawing whose height exceeds the maximum M,
                // the result is 3M by M.
                if (targetWidth < targetHeight)
                {
                    if (targetWidth > AnnotationConstants.MaximumFreeHandSignatureDimension)
                    {
                        targetHeight = AnnotationConstants.MaximumFreeHandSignatureDimension * (targetHeight / targetWidth);
                        targetWidth = AnnotationConstants.MaximumFreeHandSignatureDimension;
                    }
                }
                else
                {
                    if (targetHeight > AnnotationConstants.MaximumFreeHandSignatureDimension)
                    {
                        targetWidth = AnnotationConstants.MaximumFreeHandSignatureDimension * (targetWidth / targetHeight);
                        targetHeight = AnnotationConstants.MaximumFreeHandSignatureDimension;
                    }
                }

                var horizontalScaleFactor = (float)(targetWidth / sourceWidth);
                var verticalScaleFactor = (float)(targetHeight / sourceHeight);

                foreach (var pointsList in pointsToConvert)
                {
                    var pts = new List<float>();

                    for (int i = 0; i < pointsList.Count; i += 2)
                    {
                        // Points are moved so the box's minimum corner sits at the tap point, then
                        // shifted back by half the target size, which centres the signature on the
                        // tap.
                        float adjustedX = tappedPoint.X + ((pointsList[i] - sourceMinimumX) * horizontalScaleFactor);
                        float adjustedY = tappedPoint.Y + ((pointsList[i + 1] - sourceMinimumY) * verticalScaleFactor);

                        // Adjusting the points so the signature is located in the center of the given point
                        // instead of the left bottom corner of the signature
                        adjustedX -= (float)targetWidth / 2;
                        adjustedY -= (float)targetHeight / 2;

                        pts.Add(adjustedX);
                        pts.Add(adjustedY);
                    }

                    points.Add(pts);
                }
            }

            return points;
        }
        #endregion Handling Signature

        #region Custom Annotations

        /// <summary>
        /// Updates the annotation loader based on the annotation state.
        /// </summary>
        /// <param name="annotation">The annotation.</param>
        internal void OnAnnotationAdded(Annotation annotation)
        {
            annotation.PropertyChanging += Annotation_PropertyChanging;
            annotation.PropertyChanged += Annotation_PropertyChanged;
            if (annotation is InkAnnotation ink && Settings != null)
            {
                // Inks are kept as unconfirmed only when stroke aggregation is on, so that
                // EndInkSession can merge them.
                if (Settings.Ink.AggregateInkStrokes)
                {
                    UnconfirmedInks?.Add(ink);
                }
            }

            if (Settings != null && !string.IsNullOrEmpty(Settings.Author))
                annotation.Author = Settings.Author;
            //Time stamp for the saved annotation
            if (!annotation.isModifiedDateExplicitlySet)  // Only sets the Date if its not already explicitly specified.
                annotation.SetModifiedDate(DateTime.Now);
            this.Annotations?.Add(annotation);
            this.AddToAnnotationsList(annotation);
            // This method updates the comments panel annotation collection whenever an annotation is added.
            this.UpdateCommentsPanelAnnotationsCollection(annotation, true);
            this.CommentsPanel?.InsertAnnotation(annotation);
            AnnotationEventArgs eventArg = new AnnotationEventArgs(annotation);
            this.AnnotationAdded?.Invoke(this, eventArg);
        }

        /// <summary>
        /// Fires when annotation's property is about to change.
        /// </summary>
        /// <param name="sender">The annotation.</param>
        /// <param name="e">arguments</param>
        private void Annotation_PropertyChanging(object? sender, AnnotationPropertyChangingEventArgs e)
        {
            this.AnnotationPropertyChanging?.Invoke(sender, e);
        }

        #endregion

        #region Ink Annotations

        /// <summary>
        /// Gets or sets a value indicating whether polyline or polygon has started.
        /// </summary>
        internal bool IsPolylineOrPolygonStarted { get; set; } = false;

        #endregion Ink Annotations

        #region Text Markup Annotation

        /// <summary>
        /// Gets or sets the current annotation mode.
        /// </summary>
        internal AnnotationMode AnnotationMode
        {
            get
            {
                return this.annotationMode;
            }

            set
            {
                if (this.annotationMode != value)
                {
                    AnnotationMode oldValue = this.annotationMode;
                    this.annotationMode = value;
                    // Leaving Ink mode ends the ink session before listeners are told about the
                    // new mode.
                    if (oldValue == AnnotationMode.Ink)
                        EndInkSession();
                    this.OnPropertyChanged(nameof(this.AnnotationMode));
                }
            }
        }

        /// <summary>
        /// Gets or sets the current page layout mode.
        /// </summary>
        internal PageLayoutMode PageLayoutMode
        {
            get
            {
                return this.pageLayoutMode;
            }

            set
            {
                if (this.pageLayoutMode != value)
                {
                    this.pageLayoutMode = value;
                    this.OnPropertyChanged(nameof(this.PageLayoutMode));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether indicates whether a text markup annotation is being added.
        /// </summary>
        internal bool IsTextMarkupAnnotationMode
        {
            get { return this.annotationMode == AnnotationMode.Highlight || this.annotationMode == AnnotationMode.StrikeOut || this.annotationMode == AnnotationMode.Underline || this.annotationMode == AnnotationMode.Squiggly; }
        }

        #endregion Text Markup Annotation

        #region Ink Annotation

        internal bool IsInkModeWithStylus
        {
            get
            {
                return this.Settings != null && this.AnnotationMode == AnnotationMode.Ink && this.Settings.Ink.TouchScreenInputMode == TouchScreenInputMode.Stylus;
            }
        }

        /// <summary>
        /// Only Ink mode have UnconfirmedInks
        /// For Eraser, when erase is finished
        /// Also for Ink, when the annotation mode is changed and when the selection started for other annotations.
        /// pageNumberToSkip gives the page number whose PageView shouldn't be reset
        /// </summary>
        internal void EndInkSession(int pageNumberToSkip = -1)
        {
            // The event fires even when the list is empty. pageNumberToSkip set to -1 means no
            // page is skipped.
            if (this.UnconfirmedInks != null)
            {
                InkSessionEndedEventArgs eventArgs = new InkSessionEndedEventArgs(UnconfirmedInks, pageNumberToSkip);
                InkSessionEnded?.Invoke(this, eventArgs);
            }
        }

        /// <summary>
        /// Occurs when the property is changed.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion Ink Annotation
    }
}
