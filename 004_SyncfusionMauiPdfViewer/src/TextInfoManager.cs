/*
 * Maps pointer positions on PDF pages to line, word and character indices, and keeps the resulting
 * text selection: its indices, its text and its per-line highlight rectangles. Page text is
 * extracted in the background by StoreTextAsync and cached per 1-based page number in pageText,
 * under pageTextLock. SelectWord and SelectText read that cache only after extraction has stored
 * it, and write the six index properties. When any index really changes, HandleSelectionChanged
 * rebuilds SelectionBounds, SelectedTextLineBoundsInPixels and SelectedText from the cached lines,
 * then raises SelectionInfoChanged. A PdfDocumentManager must be attached through
 * AssignDocumentManager before any lookup does anything.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;
using SizeF = Syncfusion.Drawing.SizeF;

namespace Syncfusion.Maui.PdfViewer
{
    internal class TextInfoManager
    {
        #region Fields

        /// <summary>
        /// Indicates whether the selection of text is done by using bubble.
        /// </summary>
        /// <value><c>true</c> if the selection of text is done by using the bubble; otherwise, <c>false</c>.</value>
        internal bool IsSelectionBubbleBased { get; set; }

        /// <summary>
        /// Back-reference to the owning document manager; while it is null, or its LoadedDocument
        /// is null, every hit test and extraction returns without effect.
        /// </summary>
        PdfDocumentManager? documentManager;

        /// <summary>
        /// Selection indices are -1 when nothing is selected; ClearSelectionInfo writes these
        /// backing fields directly, so resetting them does not raise the change flag.
        /// </summary>
        int _currentStartCharacterIndex = -1;

        int _currentEndCharacterIndex = -1;

        int _currentStartLineIndex = -1;

        int _currentEndLineIndex = -1;

        int _currentStartWordIndex = -1;

        int _currentEndWordIndex = -1;

        /// <summary>
        /// Extracted text per 1-based page number. A key holding null means StoreTextAsync has
        /// claimed that page, but its extraction result has not been stored yet.
        /// </summary>
        Dictionary<int, TextLineCollection?> pageText = new Dictionary<int, TextLineCollection?>();

        /// <summary>
        /// Guards every access to pageText, which the extraction task also writes.
        /// </summary>
        readonly object pageTextLock = new object();

        /// <summary>
        /// Set by the index setters whenever a value actually changes, and checked before
        /// HandleSelectionChanged is run.
        /// </summary>
        bool isSelectionChanged = false;

        /// <summary>
        /// Only compared against null here. When set, and the page is a single column, SelectText
        /// widens each line's hit box to the full page width.
        /// </summary>
        internal Rect? StartCharacterBounds { get; set; }

        /// <summary>
        /// Result of the last CheckMoreThanOneColumns call; when true, SelectText keeps each line's
        /// own horizontal extent for hit testing.
        /// </summary>
        bool isMoreThanOneColumns = false;

        internal TextSelectionSettings? Settings { get; set; }

        /// <summary>
        /// Which selection handle was moved last; starts as Both so the first Start or End passed
        /// to SwapSelectionInfo always copies indices.
        /// </summary>
        SelectionEnd previousSelectionEnd = SelectionEnd.Both;

        internal bool EnableTextSelection { get; set; }

        #endregion Fields

        #region Properties

        /// <summary>
        /// Per-line highlight rectangles in page units; SelectedTextLineBoundsInPixels holds the
        /// same rectangles after GetFactoredRect scaling, in the same order.
        /// </summary>
        internal List<RectF> SelectionBounds { get; set; } = new();

        /// <summary>
        /// One entry per selected line that has at least one glyph with non-zero bounds, filled by
        /// GetSelectedTextBounds.
        /// </summary>
        internal List<Rect> SelectedTextLineBoundsInPixels { get; set; } = new();

        /// <summary>
        /// Defines the current selection page number.
        /// </summary>
        internal int CurrentSelectionPageNumber { get; set; } = 0;

        internal StringBuilder SelectedText { get; set; } = new StringBuilder();

        /// <summary>
        /// Background extraction tasks keyed by page number with their cancellation sources. Only
        /// the first task started for a page is recorded, and CancelExtractTextProcess removes it.
        /// </summary>
        internal Dictionary<int, (Task,CancellationTokenSource?)> TextExtractionTasks = new Dictionary<int, (Task,CancellationTokenSource?)>();

        internal FlowDirection? Direction { get; set; }

        /// <summary>
        /// Each index setter flags a selection change only when the new value differs, so writing
        /// the same index again costs no rebuild.
        /// </summary>
        int CurrentStartCharacterIndex
        {
            get
            {
                return _currentStartCharacterIndex;
            }
            set
            {
                if (_currentStartCharacterIndex != value)
                {
                    _currentStartCharacterIndex = value;
                    SetSelectionChanged(true);
                }
            }
        }

        int CurrentEndCharacterIndex
        {
            get
            {
                return _currentEndCharacterIndex;
            }
            set
            {
                if (_currentEndCharacterIndex != value)
                {
                    _currentEndCharacterIndex = value;
                    SetSelectionChanged(true);
                }
            }
        }

        int CurrentStartLineIndex
        {
            get
            {
                return _currentStartLineIndex;
            }
            set
            {
                if (_currentStartLineIndex != value)
                {
                    _currentStartLineIndex = value;
                    SetSelectionChanged(true);
                }
            }
        }

        int CurrentEndLineIndex
        {
            get
            {
                return _currentEndLineIndex;
            }
            set
            {
                if (_currentEndLineIndex != value)
                {
                    _currentEndLineIndex = value;
                    SetSelectionChanged(true);
                }
            }
        }

        int CurrentStartWordIndex
        {
            get
            {
                return _currentStartWordIndex;
            }
            set
            {
                if (_currentStartWordIndex != value)
                {
                    _currentStartWordIndex = value;
                    SetSelectionChanged(true);
                }
            }
        }

        int CurrentEndWordIndex
        {
            get
            {
                return _currentEndWordIndex;
            }
            set
            {
                if (_currentEndWordIndex != value)
                {
                    _currentEndWordIndex = value;
                    SetSelectionChanged(true);
                }
            }
        }

        #endregion Properties

        #region Events
        internal event EventHandler? SelectionInfoChanged;

        internal event EventHandler? SelectionStarted;

        internal event EventHandler? ContextMenuNeeded;

        internal event EventHandler? WordSelected;

        internal event EventHandler<TextMarkupRequestedEventArgs>? TextMarkupRequested;

        internal event EventHandler? SelectionChanged;

        internal event EventHandler? SelectionClearRequested;

        #endregion Events
        #region Internal Methods
        /// <summary>
        /// Releases per-document state: clears the highlight lists and the page text cache,
        /// detaches markup subscribers, and drops Settings and the document manager. SelectWord and
        /// SelectText do nothing until AssignDocumentManager is called again.
        /// </summary>
        internal void Unload()
        {
            this.SelectedTextLineBoundsInPixels.Clear();
            this.SelectionBounds.Clear();
            this.TextMarkupRequested = null;
            lock (this.pageTextLock)
            {
                this.pageText.Clear();
            }
            if(this.Settings is not null)
            {
                this.Settings = null;
            }
            if(this.documentManager is not null)
            {
                this.documentManager = null;
            }
        }

        internal void UpdateDirection(FlowDirection direction)
        {
            this.Direction = direction;
        }

        /// <summary>
        /// Returns the union of all selected line rectangles in pixels. For example, (10,20,30,5)
        /// and (5,30,20,5) give left 5, top 20, right 40 and bottom 35, which is Rect(5,20,35,15).
        /// With no selection it returns Rect.Zero.
        /// </summary>
        internal Rect GetBoundingBox()
        {
            if (this.SelectedTextLineBoundsInPixels.Count > 0)
            {
                double left = this.SelectedTextLineBoundsInPixels[0].X;
                double top = this.SelectedTextLineBoundsInPixels[0].Y;
                double right = this.SelectedTextLineBoundsInPixels[0].Right;
                double bottom = this.SelectedTextLineBoundsInPixels[0].Bottom;
                for (int i = 1; i < this.SelectedTextLineBoundsInPixels.Count; i++)
                {
                    left = Math.Min(this.SelectedTextLineBoundsInPixels[i].X, left);
                    top = Math.Min(this.SelectedTextLineBoundsInPixels[i].Y, top);
                    right = Math.Max(this.SelectedTextLineBoundsInPixels[i].Right, right);
                    bottom = Math.Max(this.SelectedTextLineBoundsInPixels[i].Bottom, bottom);
                }
                return new Rect(left, top, right - left, bottom - top);
            }
            else
            {
                return Rect.Zero;
            }
        }

        internal void InformSelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Forwards the markup type string to TextMarkupRequested subscribers; with no subscriber
        /// it does nothing.
        /// </summary>
        internal void RequestTextMarkup(string textMarkupType)
        {
            if (TextMarkupRequested != null)
            {
                TextMarkupRequested?.Invoke(this, new TextMarkupRequestedEventArgs(textMarkupType));
            }
        }

        /// <summary>
        /// Selects the word based on user selection.
        /// </summary>
        /// <param name="pageNumber">Defines page number.</param>
        /// <param name="positionInPixels">Defines pixel position.</param>
        internal void SelectWord(int pageNumber, Point positionInPixels)
        {
            // Acts only once the page's text is cached. A page that is still being extracted has a
            // null entry, which the next check turns into an early return.
            if (this.documentManager != null && this.documentManager.LoadedDocument is not null && this.ContainsPageText(pageNumber))
            {
                TextLineCollection? textLineCollection = this.GetPageText(pageNumber);
                if(textLineCollection is null)
                    return;
                for (int lineIndex = 0; lineIndex < textLineCollection.TextLine.Count; lineIndex++)
                {
                    TextLine line = textLineCollection.TextLine[lineIndex];
                    //Remove the trail version string
                    if (line.Text == "Created with a trial version of Syncfusion PDF library.")
                    {
                        continue;
                    }
                    // Trims trailing space words and recomputes the line bounds before the hit
                    // test, so blank tail words do not widen the line.
                    this.RepairTextLine(line);
                    RectangleF bounds = line.Bounds;
                    // The line's page-unit bounds are scaled with PageSizeMultiplier so they can
                    // be compared with the pixel position.
                    if (this.documentManager.GetFactoredRect(new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height), this.documentManager.PageSizeMultiplier).Contains(positionInPixels))
                    {
                        for (int wordIndex = 0; wordIndex < line.WordCollection.Count; wordIndex++)
                        {
                            TextWord word = line.WordCollection[wordIndex];
                            RectangleF wordBounds = word.Bounds;
                            if (this.documentManager.GetFactoredRect(new Rect(wordBounds.X, wordBounds.Y, wordBounds.Width, wordBounds.Height), this.documentManager.PageSizeMultiplier).Contains(positionInPixels))
                            {
                                UpdateTextSelectionPageNumber(pageNumber);
                                // Selects the whole word on one line: character 0 through the last
                                // character of the word text. The selection's page is set first,
                                // because the later rebuild reads that page's text.
                                this.UpdateStartAndEndIndex(lineIndex, lineIndex, wordIndex, wordIndex, 0, word.Text.Length -1);
                                if (this.isSelectionChanged)
                                {
                                    HandleSelectionChanged();
                                }
                                WordSelected?.Invoke(this, EventArgs.Empty);
                                break;
                            }
                        }
                        // Stops at the first line containing the point, whether or not a word
                        // inside it was hit.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds SelectedText from the cached lines of the selection page. Whole middle lines
        /// are appended as line text. The start and end lines are cut at the word and character
        /// indices and joined without separators, and each line ends with a newline. Precondition:
        /// the selection page is a key in pageText, or GetPageText throws.
        /// </summary>
        void UpdateSelectedText()
        {
            this.SelectedText.Clear();
            // GetPageText uses the dictionary indexer, so a missing page throws rather than
            // returning null; only a stored null returns here.
            TextLineCollection? textLineCollection = this.GetPageText(this.CurrentSelectionPageNumber);
            if(textLineCollection is null)
                return;
            for (int lineIndex = this.CurrentStartLineIndex; lineIndex <= this.CurrentEndLineIndex; lineIndex++)
            {
                string lineText = textLineCollection.TextLine[lineIndex].Text;
                if (lineText == "Created with a trial version of Syncfusion PDF library.")
                {
                    continue;
                }

                int startWordIndex, endWordIndex, startCharacterIndex, endCharacterIndex;

                if (lineIndex == this.CurrentStartLineIndex)
                {
                    startWordIndex = this.CurrentStartWordIndex;
                    startCharacterIndex = this.CurrentStartCharacterIndex;
                }
                else
                {
                    startWordIndex = 0;
                    startCharacterIndex = 0;
                }
                int wordCollectionCount = textLineCollection.TextLine[lineIndex].WordCollection.Count;
                int textLineCount = textLineCollection.TextLine.Count;
                if (lineIndex == this.CurrentEndLineIndex)
                {
                    endWordIndex = this.CurrentEndWordIndex;
                    endCharacterIndex = this.CurrentEndCharacterIndex;
                }
                else
                {
                    endWordIndex = wordCollectionCount - 1;
                    // A non-end line with no words has no last character to reach, so it is
                    // skipped entirely and adds no newline.
                    if (wordCollectionCount > 0 && lineIndex >= 0 && lineIndex < textLineCount)
                    {
                        endCharacterIndex = textLineCollection.TextLine[lineIndex].WordCollection[endWordIndex].Text.Length - 1;
                    }
                    else
                    {
                        continue;
                    }

                }
                // True when the range on this line runs from the first character of the first word
                // to the last character of the last word. In that case the line's own Text is used
                // instead of joining the words.
                bool isSelectionAcrossLines = startWordIndex == 0 && endWordIndex == wordCollectionCount - 1 && startCharacterIndex == 0 && endCharacterIndex == textLineCollection.TextLine[lineIndex].WordCollection[endWordIndex].Text.Length - 1;
                if (lineIndex == this.CurrentStartLineIndex || lineIndex == this.CurrentEndLineIndex)
                {
                    if (isSelectionAcrossLines)
                    {
                        this.SelectedText.Append(textLineCollection.TextLine[lineIndex].Text);
                    }
                    else
                    {
                        for (int wordIndex = startWordIndex; wordIndex <= endWordIndex; wordIndex++)
                        {
                            if (wordIndex == startWordIndex)
                            {
                                string wordText = textLineCollection.TextLine[lineIndex].WordCollection[wordIndex].Text;
                                if (startWordIndex == endWordIndex)
                                {
                                    // Selection inside one word. For example, "hello" with start 1
                                    // and end 3 takes min(3, 4) = 3 characters, giving "ell".
                                    // Indices that fall outside the word fall back to appending
                                    // the whole word.
                                    int endIndexInWord = Math.Min(endCharacterIndex - startCharacterIndex + 1, wordText.Length - startCharacterIndex);
                                    if (endIndexInWord > 0 && startCharacterIndex < wordText.Length)
                                    {
                                        this.SelectedText.Append(wordText.Substring(startCharacterIndex, endIndexInWord));
                                    }
                                    else
                                    {
                                        this.SelectedText.Append(wordText);
                                    }
                                }
                                else
                                {
                                    // First word of a range that spans several words: from the
                                    // start character to the end of the word.
                                    this.SelectedText.Append(wordText.Substring(startCharacterIndex));
                                }

                            }
                            else if (wordIndex == endWordIndex)
                            {
                                string wordText = textLineCollection.TextLine[lineIndex].WordCollection[wordIndex].Text;
                                // Last word of the range, cut after the end character; an end
                                // index past the word's length appends the whole word.
                                if (endCharacterIndex < wordText.Length)
                                {
                                    this.SelectedText.Append(wordText.Substring(0, endCharacterIndex + 1));
                                }
                                else
                                {
                                    this.SelectedText.Append(wordText);
                                }
                            }
                            else
                            {
                                this.SelectedText.Append(textLineCollection.TextLine[lineIndex].WordCollection[wordIndex].Text);
                            }
                        }
                    }
                    this.SelectedText.AppendLine();
                }
                else
                {
                    // Lines strictly between the start and end lines are always copied in full.
                    this.SelectedText.Append(textLineCollection.TextLine[lineIndex].Text);
                    this.SelectedText.AppendLine();
                }
            }
        }

        private void SetSelectionChanged(bool selectionChanged)
        {
            isSelectionChanged = selectionChanged;
        }

        /// <summary>
        /// Both cache accessors take pageTextLock because the extraction task writes pageText from
        /// another thread.
        /// </summary>
        private bool ContainsPageText(int pageNumber)
        {
            lock (this.pageTextLock)
            {
                return this.pageText.ContainsKey(pageNumber);
            }
        }

        private TextLineCollection? GetPageText(int pageNumber)
        {
            lock (this.pageTextLock)
            {
                return this.pageText[pageNumber];
            }
        }

        /// <summary>
        /// The method that assigns document manager.
        /// </summary>
        /// <param name="pdfDocumentManager"> Defines pdf document manager.</param>
        internal void AssignDocumentManager(PdfDocumentManager? pdfDocumentManager)
        {
            // Links the two managers both ways, so the document manager can reach this instance
            // through its TextInfoManager property.
            this.documentManager = pdfDocumentManager;
            if (pdfDocumentManager != null)
                pdfDocumentManager.TextInfoManager = this;
        }

        /// <summary>
        /// The perform text parsing for the texts present in the current page viewport.
        /// </summary>
        internal async void StoreTextAsync(int pageNumber)
        {
            // Skipped while a search is running, when the page is already cached or claimed, or
            // when no document is loaded.
            if ((documentManager is not null && documentManager.annotationsLoader is not null && documentManager.annotationsLoader.IsSearchStarted) || this.ContainsPageText(pageNumber) || this.documentManager?.LoadedDocument is null)
                return;
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            // Extraction runs on the thread pool. If the token is cancelled before the delegate
            // starts, Task.Run does not run it at all.
            var task = Task.Run((() =>
            {
                if (this.documentManager != null)
                {
                    // The check is repeated inside the task because another call may have claimed
                    // the page after the outer check.
                    if (!this.ContainsPageText(pageNumber))
                    {
                        TextLineCollection? textLineCollection = null;
                        if (cancellationTokenSource.IsCancellationRequested)
                        {
                            cancellationTokenSource.Dispose();
                            return;
                        }
                        PdfLoadedDocument? document = this.documentManager.LoadedDocument;
                        lock (this.pageTextLock)
                        {
                            // Claims the page by inserting a null placeholder under the lock. A
                            // concurrent call for the same page fails TryAdd and returns, so each
                            // page is extracted at most once at a time.
                            if (!this.pageText.TryAdd(pageNumber, textLineCollection))
                                return;
                        }
                        if (cancellationTokenSource.IsCancellationRequested)
                        {
                            cancellationTokenSource.Dispose();
                            return;
                        }
                        // Pages are indexed from 0, so page number 1 maps to Pages[0]. Extraction
                        // runs outside the lock so readers are not blocked while a page is parsed.
                        document?.Pages[pageNumber - 1].ExtractText(ref textLineCollection);
                        //The following 'if' check is used to cancel the text extraction process if required..
                        if (cancellationTokenSource.IsCancellationRequested)
                        {
                            cancellationTokenSource.Dispose();
                            return;
                        }
                        lock (this.pageTextLock)
                        {
                            // Replaces the placeholder with the extracted lines. From this point
                            // SelectWord and SelectText can hit test the page.
                            this.pageText[pageNumber] = textLineCollection;
                        }
                
                    }
                }
            }),cancellationTokenSource.Token);
            // Records the task so CancelExtractTextProcess can find it; a second call for the same
            // page does not replace the first entry.
            if(!TextExtractionTasks.ContainsKey(pageNumber))
                TextExtractionTasks.Add(pageNumber, (task,cancellationTokenSource));
            // The continuation disposes the task once it has finished, whatever its outcome.
            await task.ContinueWith(t =>
            {
                if (t.IsCanceled || t.IsFaulted || t.IsCompleted)
                {
                    task.Dispose();
                }
            });
        }

        /// <summary>
        /// Requests cancellation for the page's extraction task. The task and its token source are
        /// disposed here only if the task has already finished, and the entry is then removed from
        /// TextExtractionTasks.
        /// </summary>
        internal void CancelExtractTextProcess(int pageNumber)
        {
            foreach(var taskDictionary in TextExtractionTasks)
            {
                if (taskDictionary.Key == pageNumber)
                {
                    var pageTask = taskDictionary.Value.Item1;
                    var cancellationToken = taskDictionary.Value.Item2;
                    if (pageTask != null && cancellationToken != null)
                    {
                        cancellationToken.Cancel();
                        if (pageTask.IsCanceled || pageTask.IsFaulted || pageTask.IsCompleted)
                        {
                            pageTask.Dispose();
                            cancellationToken.Dispose();
                        }
                        this.TextExtractionTasks.Remove(taskDictionary.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the PageTextInfo depending on the mouse position.
        /// </summary>
        /// <param name="pageNumber">Defines page index.</param>
        /// <param name="positionInPixels">Defines positionIn element.</param>
        internal void SelectText(int pageNumber, Point positionInPixels, SelectionEnd selectionEnd)
        {
            // Null check added before accessing loaded document 
            if (this.documentManager != null && this.documentManager.LoadedDocument is not null && this.ContainsPageText(pageNumber))
            {
                TextLineCollection? textLineCollection = this.GetPageText(pageNumber);
                if (textLineCollection is null)
                    return;
                for (int lineIndex = 0; lineIndex < textLineCollection.TextLine.Count; lineIndex++)
                {
                    TextLine line = textLineCollection.TextLine[lineIndex];
                    //Remove the trail version string
                    if (line.Text == "Created with a trial version of Syncfusion PDF library.")
                    {
                        continue;
                    }
                    this.RepairTextLine(line);
                    RectangleF bounds = line.Bounds;

                    // Full-width matching applies only once StartCharacterBounds is set and the
                    // page is not detected as multi-column. Widening the line to X=0 and the page
                    // width lets a pointer in the side margin still select that line.
                    if (StartCharacterBounds != null && !isMoreThanOneColumns && documentManager.LoadedDocument != null)
                    {
                        // Cast of the page rotation enum, where 0 means no rotation and 2 means
                        // 180 degrees, as the checks below use.
                        int pageRotation = (int)documentManager.LoadedDocument.Pages[pageNumber - 1].Rotation;

                        // Apply full-width matching only when text orientation is Normal (0°)
                        if (pageRotation == 0)
                        {
                            bounds.X = 0;
                            bounds.Width = documentManager.LoadedDocument.Pages[pageNumber - 1].Size.Width;
                        }
                    }
                    var lineRect = this.documentManager.GetFactoredRect(new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height), this.documentManager.PageSizeMultiplier);
                    if (lineRect.Contains(positionInPixels))
                    {
                        int pageRotation = 0;
                        if (this.documentManager?.LoadedDocument != null)
                            pageRotation = (int)this.documentManager.LoadedDocument.Pages[pageNumber - 1].Rotation;
                        // page is rotated by 180 then need to reverse the loop
                        if (pageRotation == 2)
                        {
                            // On a page turned 180 degrees, words and glyphs are scanned from last
                            // to first. The free-space adjustments are mirrored through isReverse.
                            for (int wordIndex = line.WordCollection.Count - 1; wordIndex >= 0; wordIndex--)
                            {
                                TextWord word = line.WordCollection[wordIndex];
                                RectangleF wordBounds = word.Bounds;
                                var adjustedWordRect = AdjustWordRectForFreeSpace(wordIndex, wordBounds, line.WordCollection.Count - 1, pageNumber, true);
                                if (adjustedWordRect.Contains(positionInPixels))
                                {
                                    for (int characterIndex = word.Glyphs.Count - 1; characterIndex >= 0; characterIndex--)
                                    {
                                        TextGlyph textGlyph = word.Glyphs[characterIndex];
                                        RectangleF characterBounds = textGlyph.Bounds;
                                        var adjustCharacterRect = this.AdjustCharacterRectForFreeSpace(wordIndex, characterIndex, pageNumber, characterBounds, line, true);
                                        if (adjustCharacterRect.Contains(positionInPixels))
                                        {
                                            // While a handle is dragged, a move that would cross
                                            // the other end is ignored. The break still ends the
                                            // search at this glyph.
                                            if (TextSelectionCrossingRestriction(lineIndex, wordIndex, characterIndex, selectionEnd))
                                                this.UpdateSelectionInfo(selectionEnd, pageNumber, lineIndex, wordIndex, characterIndex);
                                            break;
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Unrotated and other rotations: the first and last words, and their
                            // first and last glyphs, have their hit boxes stretched to the page
                            // edges. This lets a point beside the text still resolve to a
                            // character.
                            for (int wordIndex = 0; wordIndex < line.WordCollection.Count; wordIndex++)
                            {
                                TextWord word = line.WordCollection[wordIndex];
                                RectangleF wordBounds = word.Bounds;
                                var adjustedWordRect = AdjustWordRectForFreeSpace(wordIndex, wordBounds, line.WordCollection.Count - 1, pageNumber);
                                if (adjustedWordRect.Contains(positionInPixels))
                                {
                                    for (int characterIndex = 0; characterIndex < word.Glyphs.Count; characterIndex++)
                                    {
                                        TextGlyph textGlyph = word.Glyphs[characterIndex];
                                        RectangleF characterBounds = textGlyph.Bounds;
                                        var adjustCharacterRect = this.AdjustCharacterRectForFreeSpace(wordIndex, characterIndex, pageNumber, characterBounds, line);
                                        if (adjustCharacterRect.Contains(positionInPixels))
                                        {
                                            if (TextSelectionCrossingRestriction(lineIndex, wordIndex, characterIndex, selectionEnd))
                                                this.UpdateSelectionInfo(selectionEnd, pageNumber, lineIndex, wordIndex, characterIndex);
                                            break;
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        // Returns after the first line containing the point, even if no word or
                        // glyph inside it matched.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes isMoreThanOneColumns for the pointer position; it does nothing if the page's
        /// text is not yet stored.
        /// </summary>
        internal void AsssignPageColumnsInfo(Point positionInPixels, int pageNumber)
        {
            // Null check added before accessing loaded document 
            if (this.documentManager != null && this.documentManager.LoadedDocument is not null && this.ContainsPageText(pageNumber))
            {
                TextLineCollection? textLineCollection = this.GetPageText(pageNumber);
                if (textLineCollection is null)
                    return;
                this.isMoreThanOneColumns = CheckMoreThanOneColumns(textLineCollection, positionInPixels, pageNumber - 1);
            }
        }

        /// <summary>
        /// Stretches each line to the page width while keeping its own X, and counts the lines
        /// whose stretched box contains the point. For example, lines starting at X=50 and X=320 on
        /// the same row, with the pointer past X=320 and inside both boxes, count 2, so the page is
        /// treated as multi-column.
        /// </summary>
        private bool CheckMoreThanOneColumns(TextLineCollection textLineCollection, Point positionInPixels, int pageIndex)
        {
            if (documentManager?.LoadedDocument == null)
                return false;

            int count = 0;
            float width = documentManager.LoadedDocument.Pages[pageIndex].Size.Width;

            foreach (TextLine line in textLineCollection.TextLine)
            {
                if (line.Text == "Created with a trial version of Syncfusion PDF library.")
                {
                    continue;
                }
                RectangleF bounds = line.Bounds;
                bounds.Width = width;
                var lineRect = documentManager.GetFactoredRect(
                    new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height),
                    documentManager.PageSizeMultiplier
                    );
                if (lineRect.Contains(positionInPixels) && ++count > 1)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Widens a word's hit box to the page edges when it is the first or last word of its line;
        /// other words keep their own bounds. For example, on a 600-wide page, a first word at
        /// X=50, width 40 becomes X=0, width 90. A last word ending at 500 gains 100 of width.
        /// wordCollectionCount is the last word index, not the count.
        /// </summary>
        private Rect AdjustWordRectForFreeSpace(int wordIndex, RectangleF wordBounds, int wordCollectionCount, int pageNumber, bool isReverse = false)
        {
            Rect factoredRect = new Rect();
            if (this.documentManager != null && this.documentManager.LoadedDocument is not null)
            {
                SizeF pageSize = this.documentManager.LoadedDocument.Pages[pageNumber - 1].Size;
                // Get the width after excluding the X-value.
                if (isReverse)
                {
                    // Reversed order mirrors the rules: the last word reaches the left edge and
                    // the first word reaches the right edge.
                    if (wordIndex == wordCollectionCount)
                    {
                        wordBounds.Width += wordBounds.X;
                        wordBounds.X = 0;
                    }
                    if (wordIndex == 0)
                    {
                        float freeSpace = pageSize.Width - wordBounds.Right;
                        if (freeSpace > 0)
                        {
                            wordBounds.Width += freeSpace;
                        }
                    }
                }
                else
                {
                    if (wordIndex == 0)
                    {
                        wordBounds.Width += wordBounds.X;
                        wordBounds.X = 0;
                    }
                    if (wordIndex == wordCollectionCount)
                    {
                        float freeSpace = pageSize.Width - wordBounds.Right;
                        if (freeSpace > 0)
                        {
                            wordBounds.Width += freeSpace;
                        }
                    }
                }
                // Without a loaded document the result stays an empty Rect, which no point is
                // inside.
                factoredRect = this.documentManager.GetFactoredRect(new Rect(wordBounds.X, wordBounds.Y, wordBounds.Width, wordBounds.Height), this.documentManager.PageSizeMultiplier);
            }
            return factoredRect;
        }

        /// <summary>
        /// Same edge stretching as AdjustWordRectForFreeSpace, but only for the first glyph of the
        /// first word and the last glyph of the last word. All other glyphs keep their exact
        /// bounds.
        /// </summary>
        private Rect AdjustCharacterRectForFreeSpace(int wordIndex, int characterIndex, int pageNumber, RectangleF characterBounds, TextLine textLine, bool isReverse = false)
        {
            Rect factoredRect = new();
            var word = textLine.WordCollection[wordIndex];
            if (this.documentManager != null && this.documentManager.LoadedDocument is not null)
            {
                SizeF pageSize = this.documentManager.LoadedDocument.Pages[pageNumber - 1].Size;
                if (isReverse)
                {
                    if (wordIndex == textLine.WordCollection.Count - 1 && characterIndex == word.Glyphs.Count - 1)
                    {
                        characterBounds.Width += characterBounds.X;
                        characterBounds.X = 0;
                    }
                    if (wordIndex == 0 && characterIndex == 0)
                    {
                        float freeSpace = pageSize.Width - characterBounds.Right;
                        if (freeSpace > 0)
                        {
                            characterBounds.Width += freeSpace;
                        }
                    }
                }
                else
                {
                    if (wordIndex == 0 && characterIndex == 0)
                    {
                        characterBounds.Width += characterBounds.X;
                        characterBounds.X = 0;
                    }
                    if (wordIndex == textLine.WordCollection.Count - 1 && characterIndex == word.Glyphs.Count - 1)
                    {
                        float freeSpace = pageSize.Width - characterBounds.Right;
                        if (freeSpace > 0)
                        {
                            characterBounds.Width += freeSpace;
                        }
                    }
                }
                factoredRect = this.documentManager.GetFactoredRect(new Rect(characterBounds.X, characterBounds.Y, characterBounds.Width, characterBounds.Height), this.documentManager.PageSizeMultiplier);
            }
            return factoredRect;
        }

        /// <summary>
        /// Mutates the cached line in place. It removes trailing words whose text is a single
        /// space, then resets the line bounds to the union of the remaining word bounds. A line
        /// with no words keeps its original bounds.
        /// </summary>
        void RepairTextLine(TextLine textLine)
        {
            if (textLine.WordCollection.Count > 0)
            {
                while (textLine.WordCollection.Count > 0)
                {
                    if (textLine.WordCollection[textLine.WordCollection.Count - 1].Text == " ")
                    {
                        textLine.WordCollection.RemoveAt(textLine.WordCollection.Count - 1);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            if (textLine.WordCollection.Count > 0)
            {
                float x = float.MaxValue;
                float y = float.MaxValue;
                float right = float.MinValue;
                float bottom = float.MinValue;
                foreach (TextWord word in textLine.WordCollection)
                {
                    x = Math.Min(x, word.Bounds.X);
                    y = Math.Min(y, word.Bounds.Y);
                    right = Math.Max(right, word.Bounds.Right);
                    bottom = Math.Max(bottom, word.Bounds.Bottom);
                }

                // For example, words spanning X 10 to 40 and 50 to 90 at heights 100 to 112 give
                // RectangleF(10, 100, 80, 12).
                textLine.Bounds = new RectangleF(x, y, right - x, bottom - y);
            }
        }

        /// <summary>
        /// Compares (line, word, character) positions in that order. A start handle may move only
        /// up to the current end, and an end handle only down to the current start. For example,
        /// with the end at (3,2,4), moving the start to (3,2,5) is refused. Without bubble
        /// selection, and for Both, every move is allowed.
        /// </summary>
        private bool TextSelectionCrossingRestriction(int i, int j, int k, SelectionEnd selectionEnd)
        {
            //Avoid selection crossing.. When moving selection bubble.
            if (!IsSelectionBubbleBased)
                return true;
            if (selectionEnd == SelectionEnd.Start)
            {
                if (i < CurrentEndLineIndex)
                    return true;
                else if (i == CurrentEndLineIndex)
                {
                    if (j < CurrentEndWordIndex)
                        return true;
                    else if (j == CurrentEndWordIndex)
                    {
                        if (k <= CurrentEndCharacterIndex)
                            return true;
                    }
                }
                return false;
            }
            else if (selectionEnd == SelectionEnd.End)
            {
                if (i > CurrentStartLineIndex)
                    return true;
                else if (i == CurrentStartLineIndex)
                {
                    if (j > CurrentStartWordIndex)
                        return true;
                    else if (j == CurrentStartWordIndex)
                    {
                        if (k >= CurrentStartCharacterIndex)
                            return true;
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs only when the dragged handle changes from the previous call. Switching to Start
        /// copies the start position onto the end, and switching to End copies the end onto the
        /// start. Either way the selection collapses to one position.
        /// </summary>
        internal void SwapSelectionInfo(SelectionEnd selectionEnd)
        {
            if (previousSelectionEnd == selectionEnd)
            {
                return;
            }
            previousSelectionEnd = selectionEnd;
            if (selectionEnd == SelectionEnd.Start)
            {
                CurrentEndLineIndex = CurrentStartLineIndex;
                CurrentEndWordIndex = CurrentStartWordIndex;
                CurrentEndCharacterIndex = CurrentStartCharacterIndex;
            }
            else if (selectionEnd == SelectionEnd.End)
            {
                CurrentStartLineIndex = CurrentEndLineIndex;
                CurrentStartWordIndex = CurrentEndWordIndex;
                CurrentStartCharacterIndex = CurrentEndCharacterIndex;
            }
        }

        /// <summary>
        /// Start or End moves only that end. Any other value begins a new one-character selection
        /// on the given page, which also raises SelectionStarted and ContextMenuNeeded.
        /// </summary>
        void UpdateSelectionInfo(SelectionEnd selectionEnd, int pageNumber, int lineIndex, int wordIndex, int characterIndex)
        {
            if (selectionEnd == SelectionEnd.Start)
            {
                CurrentStartLineIndex = lineIndex;
                CurrentStartWordIndex = wordIndex;
                CurrentStartCharacterIndex = characterIndex;
            }
            else if (selectionEnd == SelectionEnd.End)
            {
                CurrentEndLineIndex = lineIndex;
                CurrentEndWordIndex = wordIndex;
                CurrentEndCharacterIndex = characterIndex;
            }
            else
            {
                UpdateTextSelectionPageNumber(pageNumber);
                UpdateStartAndEndIndex(lineIndex, lineIndex, wordIndex, wordIndex, characterIndex, characterIndex);
            }

            if (this.isSelectionChanged)
            {
                HandleSelectionChanged();
            }
        }

        /// <summary>
        /// Writes all six indices, then raises SelectionStarted and ContextMenuNeeded; the indices
        /// are already in place when handlers run.
        /// </summary>
        void UpdateStartAndEndIndex(int startLineIndex, int endLineIndex, int startWordIndex, int endWordIndex, int startCharacterIndex, int endCharacterIndex)
        {
            this.CurrentStartLineIndex = startLineIndex;
            this.CurrentEndLineIndex = endLineIndex;
            this.CurrentStartWordIndex = startWordIndex;
            this.CurrentEndWordIndex = endWordIndex;
            this.CurrentStartCharacterIndex = startCharacterIndex;
            this.CurrentEndCharacterIndex = endCharacterIndex;
            SelectionStarted?.Invoke(this, EventArgs.Empty);
            ContextMenuNeeded?.Invoke(this, EventArgs.Empty);
        }

        void UpdateTextSelectionPageNumber(int pageNumber)
        {
            CurrentSelectionPageNumber = pageNumber;
        }

        /// <summary>
        /// Updates the information when the text selection is changed.
        /// </summary>
        void HandleSelectionChanged()
        {
            // Bounds and text are rebuilt before SelectionInfoChanged is raised, so handlers see a
            // consistent selection. Both rebuilds need the selection page to be in pageText.
            UpdateSelectedTextBounds();
            UpdateSelectedText();
            SelectionInfoChanged?.Invoke(this, EventArgs.Empty);
            SetSelectionChanged(true);
        }

        void UpdateSelectedTextBounds()
        {
            this.SelectedTextLineBoundsInPixels.Clear();
            this.SelectionBounds.Clear();
            TextLineCollection? textLineCollection = this.GetPageText(this.CurrentSelectionPageNumber);
            if(textLineCollection is null)
                return;

            GetSelectedTextBounds(textLineCollection);
        }

        /// <summary>
        /// For each selected line, takes the union of the selected glyphs' bounds. It adds one
        /// rectangle in page units to SelectionBounds and its scaled copy to
        /// SelectedTextLineBoundsInPixels.
        /// </summary>
        private void GetSelectedTextBounds(TextLineCollection textLineCollection)
        {
            for (int lineIndex = this.CurrentStartLineIndex; lineIndex <= this.CurrentEndLineIndex; lineIndex++)
            {
                // Lines whose text is empty or whitespace get no highlight rectangle.
                if (string.IsNullOrEmpty(textLineCollection.TextLine[lineIndex].Text.Trim()))
                    continue;

                TextLine line = textLineCollection.TextLine[lineIndex];
                if (line.Text == "Created with a trial version of Syncfusion PDF library.")
                {
                    continue;
                }

                float left = float.MaxValue, top = float.MaxValue, right = float.MinValue, bottom = float.MinValue;
                int pageRotation = 0;
                if (this.documentManager?.LoadedDocument != null)
                    pageRotation = (int)this.documentManager.LoadedDocument.Pages[CurrentSelectionPageNumber - 1].Rotation;
                int startWordIndex = lineIndex == this.CurrentStartLineIndex ? this.CurrentStartWordIndex : 0;
                int endWordIndex = lineIndex == this.CurrentEndLineIndex ? this.CurrentEndWordIndex : line.WordCollection.Count - 1;
                // Handle reversed word indices for rotated pages (180 degrees)
                bool wordIndicesReversed = pageRotation == 2 && startWordIndex > endWordIndex;
                // On a 180-degree page, reverse scanning can leave the start word after the end
                // word, so the pair is swapped to keep the loop ascending. Character indices are
                // swapped in the same way below.
                if (wordIndicesReversed)
                {
                    // Swap word indices when page is rotated 180 degrees and reversed iteration
                    int temp = startWordIndex;
                    startWordIndex = endWordIndex;
                    endWordIndex = temp;
                }
                for (int wordIndex = startWordIndex; wordIndex <= endWordIndex; wordIndex++)
                {
                    // Guards against an end index beyond the word list, for example after
                    // RepairTextLine removed trailing space words.
                    if (wordIndex >= line.WordCollection.Count)
                    {
                        break;
                    }

                    TextWord word = line.WordCollection[wordIndex];
                    int startCharacterIndex = lineIndex == this.CurrentStartLineIndex && wordIndex == this.CurrentStartWordIndex ? this.CurrentStartCharacterIndex : 0;
                    int endCharacterIndex = lineIndex == this.CurrentEndLineIndex && wordIndex == this.CurrentEndWordIndex ? this.CurrentEndCharacterIndex : word.Glyphs.Count - 1;
                    // Handle reversed character indices for rotated pages (180 degrees)
                    bool charIndicesReversed = wordIndicesReversed && startCharacterIndex > endCharacterIndex;
                    if (charIndicesReversed)
                    {
                        // Swap character indices when page is rotated 180 degrees and reversed iteration
                        int temp = startCharacterIndex;
                        startCharacterIndex = endCharacterIndex;
                        endCharacterIndex = temp;
                    }
                    for (int characterIndex = startCharacterIndex; characterIndex <= endCharacterIndex && characterIndex < word.Glyphs.Count; characterIndex++)
                    {
                        RectangleF characterBounds = word.Glyphs[characterIndex].Bounds;
                        // Glyphs with a zero X, Y, width or height are left out of the union.
                        if (characterBounds.X == 0 || characterBounds.Y == 0 || characterBounds.Width == 0 || characterBounds.Height == 0)
                        {
                            continue;
                        }
                        left = Math.Min(left, characterBounds.X);
                        top = Math.Min(top, characterBounds.Y);
                        right = Math.Max(right, characterBounds.Right);
                        bottom = Math.Max(bottom, characterBounds.Bottom);
                    }
                }
                // A line where every glyph was skipped leaves left at float.MaxValue and adds no
                // rectangle.
                if (left != float.MaxValue && this.documentManager != null)
                {
                    float x = left;
                    float y = top;
                    float width = right - left;
                    float height = bottom - top;
                    this.SelectionBounds.Add(new RectF(x, y, width, height));
                    Rect boundsInPixels = this.documentManager.GetFactoredRect(new RectF(x, y, width, height), this.documentManager.PageSizeMultiplier);
                    this.SelectedTextLineBoundsInPixels.Add(boundsInPixels);
                }
            }
        }

        internal void ClearSelectionInfo()
        {
            // Page 0 means nothing is selected, so clearing is skipped and SelectionClearRequested
            // is not raised twice. The reset also returns the handle state to Both.
            if (CurrentSelectionPageNumber != 0)
            {
                SelectionClearRequested?.Invoke(this, EventArgs.Empty);
                CurrentSelectionPageNumber = 0;
                this._currentStartCharacterIndex = -1;
                this._currentEndCharacterIndex = -1;
                this._currentStartLineIndex = -1;
                this._currentEndLineIndex = -1;
                this._currentStartWordIndex = -1;
                this._currentEndWordIndex = -1;
                this.StartCharacterBounds = null;
                previousSelectionEnd = SelectionEnd.Both;
                this.SelectedTextLineBoundsInPixels.Clear();
                this.SelectionBounds.Clear();
                this.SelectedText.Clear();
            }
        }

        /// <summary>
        /// Empties the word and line lists of every stored page, then the cache itself. Claimed
        /// pages with a null placeholder are skipped, but their keys are removed.
        /// </summary>
        internal void ClearTextInfo()
        {
            lock (this.pageTextLock)
            {
                foreach (TextLineCollection? textLineCollection in pageText.Values)
                {
                    if (textLineCollection == null)
                    {
                        continue;
                    }
                    foreach (TextLine textLine in textLineCollection.TextLine)
                    {
                        textLine.WordCollection.Clear();
                    }
                    textLineCollection.TextLine.Clear();
                }
                this.pageText.Clear();
            }
        }

        /// <summary>
        /// Drops one page from the cache so that the next StoreTextAsync call for it extracts
        /// again.
        /// </summary>
        internal void ClearTextCache(int pageNumber)
        {
            lock (this.pageTextLock)
            {
                if (this.pageText.ContainsKey(pageNumber))
                {
                    this.pageText.Remove(pageNumber);
                }
            }
        }
        #endregion Internal Methods
    }
}
