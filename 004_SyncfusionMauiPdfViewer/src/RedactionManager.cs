/*
 * Keeps the redaction marks for a loaded PDF, raises events as marks are added, removed, selected
 * or deselected, and burns the marks into the document. Marks arrive through OnRedactionMarkAdded,
 * which skips duplicates. AttachDocumentManager must be called first, or ApplyRedactionAsync has
 * no document to work on. ApplyRedactionAsync turns each mark into one or more page redactions
 * with optional overlay text, calls Redact once for the whole document, and raises
 * RedactionApplied with the results.
 */
using System.Collections.ObjectModel;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Redaction;
using Syncfusion.Drawing;
using System.Threading;
using PointF = Syncfusion.Drawing.PointF;
using SizeF = Syncfusion.Drawing.SizeF;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Manager to handle redaction operation.
    /// </summary>
    internal class RedactionManager
    {
        /// <summary>
        /// Starts as None; changes made through the RedactionMode property raise
        /// RedactionModeChanged.
        /// </summary>
        private RedactionMode redactionMode = RedactionMode.None;

        internal ObservableCollection<RedactionMark> RedactionMarks { get; set; } = new ObservableCollection<RedactionMark>();

        /// <summary>
        /// Source of LoadedDocument for applying redactions; null until AttachDocumentManager is
        /// called.
        /// </summary>
        internal PdfDocumentManager? m_documentManager;

        #region Properties
        internal RedactionSettings RedactionSettings = new RedactionSettings();

        internal RedactionMode RedactionMode
        {
            get
            {
                return this.redactionMode;
            }

            set
            {
                // Setting the current mode again raises no event.
                if (value == this.redactionMode)
                    return;
                this.redactionMode = value;
                this.RedactionModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Events

        internal event EventHandler? RedactionModeChanged;

        internal event EventHandler<RedactionEventArgs>? RedactionMarkAdded;

        internal event EventHandler<RedactionEventArgs>? RedactionMarkRemoved;

        internal event EventHandler<RedactionEventArgs>? RedactionMarkSelected;

        internal event EventHandler<RedactionEventArgs>? RedactionMarkDeselected;

        internal event EventHandler<RedactionAppliedEventArgs>? RedactionApplied;

        #endregion

        #region Methods

        // Called when a redaction mark is added to the PDF document.
        internal void OnRedactionMarkAdded(RedactionEventArgs e)
        {
            if (RedactionMarks == null || e.RedactionMark == null)
                return;
            var isMarkUpdated = false;
            for (int i = 0; i < RedactionMarks.Count; i++)
            {
                // A mark counts as present if an existing one is on the same page with equal
                // bounds, or compares equal to it; for example two marks on page 2 with bounds
                // (10, 10, 50, 20) leave one entry.
                if ((RedactionMarks[i].PageNumber == e.RedactionMark.PageNumber &&
                    RedactionMarks[i].Bounds == e.RedactionMark.Bounds) || (RedactionMarks[i] == e.RedactionMark))
                    isMarkUpdated = true;
            }

            if (!isMarkUpdated)
                RedactionMarks.Add(e.RedactionMark);

            // Raised even when the mark was already present and was not added again.
            RedactionMarkAdded?.Invoke(this, e);
        }

        // Called when a redaction mark is removed from the PDF document.
        internal void OnRedactionMarkRemoved(RedactionEventArgs e)
        {

            if (RedactionMarks == null || e.RedactionMark == null)
                return;

            // Raises RedactionMarkRemoved without changing RedactionMarks.
            RedactionMarkRemoved?.Invoke(this, e);
        }

        // Called when a redaction mark is deselected in the PDF document.
        internal void OnRedactionMarkDeselected(RedactionEventArgs e)
        {
            RedactionMarkDeselected?.Invoke(this, e);
        }

        // Called when a redaction mark is selected in the PDF document.
        internal void OnRedactionMarkSelected(RedactionEventArgs e)
        {
            RedactionMarkSelected?.Invoke(this, e);
        }

        /// <summary>
        /// Attaches the current instance to the specified PDF document manager.
        /// </summary>
        /// <param name="manager"></param>
        internal void AttachDocumentManager(PdfDocumentManager manager)
        {
            this.m_documentManager = manager;
        }

        /// <summary>
        /// Tiles the text over the area row by row from (0, 0), stepping across by the measured
        /// width plus horizontalGap and down by the text height; for example, text 40 wide with the
        /// default gap 6 in an area 100 wide is drawn at x = 0, 46 and 92.
        /// </summary>
        private void DrawRepeatedOverlayText(
                PdfGraphics graphics,
                string text,
                PdfFont font,
                PdfBrush brush,
                float areaWidth,
                float areaHeight,
                float horizontalGap = 6)
        {
            if (string.IsNullOrEmpty(text) || graphics == null || font == null || brush == null)
                return;

            SizeF textSize = font.MeasureString(text);
            float textWidth = (float)textSize.Width;
            float textHeight = (float)textSize.Height;

            float stepX = textWidth + horizontalGap;
            float stepY = textHeight;

            for (float y = 0; y < areaHeight; y += stepY)
            {
                for (float x = 0; x < areaWidth; x += stepX)
                {
                    graphics.DrawString(text, font, brush, new PointF(x, y));
                }
            }
        }

        internal void ApplyRedactionAsync(CancellationToken cancellationToken)
        {
            // Does nothing when there are no marks or no attached manager or loaded document.
            if (RedactionMarks.Count == 0 || this.m_documentManager == null)
                return;

            if (m_documentManager?.LoadedDocument == null)
                return;

            PdfLoadedDocument document = m_documentManager.LoadedDocument;

            foreach (var redactionMark in RedactionMarks)
            {
                // Cancellation is checked before each mark, in collection order; a cancel returns
                // without calling Redact or raising RedactionApplied.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // PageNumber is 1-based, so page 1 maps to Pages[0].
                int pageIndex = redactionMark.PageNumber - 1;
                if (document.Pages[pageIndex] is PdfLoadedPage loadedPage)
                {
                    PdfRedaction redaction;
                    PdfFont? font = null;
                    PdfBrush? brush = null;
                    // Font and brush are made only when overlay text is on and non-empty; the
                    // brush uses FontColor at full opacity, and one pair serves every redaction
                    // made for this mark.
                    if (redactionMark.IsOverlay && !string.IsNullOrEmpty(redactionMark.OverlayText))
                    {
                        brush = new PdfSolidBrush((PdfColor)ConversionUtil.ToSfColor(redactionMark.FontColor, 1d));
                        font = new PdfStandardFont(redactionMark.PdfFontFamily, (float)redactionMark.FontSize);
                    }
                    // A mark with text bounds redacts each non-empty text rectangle on its own;
                    // otherwise the mark's whole Bounds becomes a single redaction.
                    if (redactionMark.TextBoundsCollection != null && redactionMark.TextBoundsCollection.Count > 0)
                    {
                        foreach (var textBound in redactionMark.TextBoundsCollection)
                        {
                            if (textBound.IsEmpty)
                                continue;

                            var bounds = new RectangleF(textBound.X, textBound.Y, textBound.Width, textBound.Height);
                            redaction = new PdfRedaction(bounds);
                            redaction.FillColor = ConversionUtil.ToSfColor(redactionMark.FillColor, 1d);
                            // Overlay text goes into the redaction's appearance, tiled when
                            // IsRepeat is set, otherwise drawn once from the top-left point.
                            if (redactionMark.IsOverlay && font != null && brush != null && !string.IsNullOrEmpty(redactionMark.OverlayText))
                            {
                                if (redactionMark.IsRepeat)
                                    DrawRepeatedOverlayText(redaction.Appearance.Graphics, redactionMark.OverlayText, font, brush, bounds.Width, bounds.Height);
                                else
                                    redaction.Appearance.Graphics.DrawString(redactionMark.OverlayText, font, brush, new PointF(0, 0));
                            }
                            loadedPage.AddRedaction(redaction);
                        }
                    }
                    else
                    {
                        var bounds = new RectangleF(redactionMark.Bounds.X, redactionMark.Bounds.Y, redactionMark.Bounds.Width, redactionMark.Bounds.Height);
                        redaction = new PdfRedaction(bounds);
                        redaction.FillColor = ConversionUtil.ToSfColor(redactionMark.FillColor, 1d);
                        // Here a single overlay is drawn into a rectangle the size of the bounds
                        // rather than at a point.
                        if (redactionMark.IsOverlay && font != null && brush != null && !string.IsNullOrEmpty(redactionMark.OverlayText))
                        {
                            if (redactionMark.IsRepeat)
                                DrawRepeatedOverlayText(redaction.Appearance.Graphics, redactionMark.OverlayText, font, brush, bounds.Width, bounds.Height);
                            else
                                redaction.Appearance.Graphics.DrawString(redactionMark.OverlayText, font, brush, new RectangleF(0, 0, bounds.Width, bounds.Height));
                        }
                        loadedPage.AddRedaction(redaction);
                    }
                    redaction = null!;
                    font = null;
                    brush = null;
                }
            }

            // All redactions queued on the pages are applied in one Redact call, and its results
            // are passed out in RedactionApplied.
            List<PdfRedactionResult> results = document.Redact();
            RedactionApplied?.Invoke(this, new RedactionAppliedEventArgs(results));
        }
        #endregion
    }
}
