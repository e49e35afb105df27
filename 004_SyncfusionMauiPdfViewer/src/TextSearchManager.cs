using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>The colours of search matches.</summary>
    public class TextSearchSettings
    {
        public Color CurrentMatchHighlightColor { get; set; } = Color.FromRgba(255, 176, 0, 120);
        public Color OtherMatchesHighlightColor { get; set; } = Color.FromRgba(255, 255, 0, 100);
    }

    /// <summary>The colour of selected text.</summary>
    public class TextSelectionSettings
    {
        public Color HighlightColor { get; set; } = Color.FromRgba(0, 120, 215, 80);
    }

    /// <summary>The matches of a search and which one is current; moving between them shows each in the viewer.</summary>
    public class TextSearchResult
    {
        private readonly TextSearchManager manager;

        internal TextSearchResult(TextSearchManager manager) => this.manager = manager;

        public int TotalMatchesCount => manager.Matches.Count;

        /// <summary>The current match (1-based), or 0 when there is none.</summary>
        public int CurrentMatchIndex => manager.CurrentIndex + 1;

        public bool IsSearchCompleted { get; internal set; }

        internal int CurrentParsedPageIndex { get; set; }

        public void GoToNextMatch() => manager.MoveTo(manager.CurrentIndex + 1);

        public void GoToPreviousMatch() => manager.MoveTo(manager.CurrentIndex - 1);

        /// <summary>Ends the search and removes the match highlights.</summary>
        public void Clear() => manager.Clear();
    }

    /// <summary>
    /// Finds a text on every page, starting at the page in view and going round. The matches are
    /// kept per page (0-based) as rectangles in the page's screen units, in page order.
    /// </summary>
    internal class TextSearchManager
    {
        private PdfDocumentManager? documentManager;

        internal event EventHandler<TextSearchProgressEventArgs>? SearchProgress;
        internal event EventHandler<EventArgs>? SearchStarted;
        internal event EventHandler<EventArgs>? SearchEnded;
        internal event EventHandler<EventArgs>? CurrentMatchChanged;

        internal TextSearchManager() => SearchResults = new TextSearchResult(this);

        internal TextSearchSettings Settings { get; set; } = new();

        internal int StartingPageIndex { get; set; }

        internal TextSearchResult SearchResults { get; }

        internal Dictionary<int, List<Rect>> MatchCollection { get; } = [];

        /// <summary>Every match in reading order from the starting page: its page and its place in that page's list.</summary>
        internal List<(int Page, int Item)> Matches { get; } = [];

        internal int CurrentIndex { get; private set; } = -1;

        internal int CurrentInstancePageIndex { get; private set; }

        internal int CurrentInstanceItemIndex { get; private set; }

        internal int PreviousInstancePageIndex { get; private set; }

        internal int PreviousInstanceItemIndex { get; private set; }

        internal bool IsSearchProgressing { get; private set; }

        internal void AssignDocumentManager(PdfDocumentManager? manager) => documentManager = manager;

        internal void SearchText(string text, CancellationTokenSource cancellationTokenSource, TextSearchOptions options)
        {
            Clear();
            PdfLoadedDocument? document = documentManager?.LoadedDocument;
            if (document is null || string.IsNullOrEmpty(text))
                return;
            CancellationToken token = cancellationTokenSource.Token;
            int count = document.Pages.Count;
            double multiplier = documentManager!.PageSizeMultiplier;
            StringComparison comparison = options.HasFlag(TextSearchOptions.CaseSensitive) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            IsSearchProgressing = true;
            for (int n = 0; n < count && !token.IsCancellationRequested; n++)
            {
                int page = (Math.Clamp(StartingPageIndex, 0, count - 1) + n) % count;
                TextLineCollection lines = new();
                lock (document)
                    document.Pages[page].ExtractText(ref lines);
                List<Rect> found = [];
                foreach (TextLine line in lines.TextLine)
                    found.AddRange(FindInLine(line, text, comparison, options.HasFlag(TextSearchOptions.WholeWords)).Select(r => new Rect(r.X * multiplier, r.Y * multiplier, r.Width * multiplier, r.Height * multiplier)));
                SearchResults.CurrentParsedPageIndex = page;
                MatchCollection[page] = found;
                if (found.Count > 0)
                {
                    for (int i = 0; i < found.Count; i++)
                        Matches.Add((page, i));
                    if (CurrentIndex < 0)
                    {
                        SetCurrent(0);
                        SearchStarted?.Invoke(this, EventArgs.Empty);
                    }
                }
                SearchProgress?.Invoke(this, new TextSearchProgressEventArgs(page + 1, Matches.Count, false));
            }
            IsSearchProgressing = false;
            SearchResults.IsSearchCompleted = !token.IsCancellationRequested;
            SearchProgress?.Invoke(this, new TextSearchProgressEventArgs(SearchResults.CurrentParsedPageIndex + 1, Matches.Count, true));
        }

        /// <summary>The rectangles (page points) of every place the text stands in a line; words are joined by one space.</summary>
        private static IEnumerable<Rect> FindInLine(TextLine line, string text, StringComparison comparison, bool wholeWords)
        {
            List<Syncfusion.Drawing.RectangleF?> chars = [];
            foreach (TextWord word in line.WordCollection)
            {
                if (chars.Count > 0)
                    chars.Add(null);
                for (int i = 0; i < word.Text.Length; i++)
                    chars.Add(i < word.Glyphs.Count ? word.Glyphs[i].Bounds : word.Bounds);
            }
            string lineText = string.Join(" ", line.WordCollection.Select(w => w.Text));
            for (int at = lineText.IndexOf(text, comparison); at >= 0; at = lineText.IndexOf(text, at + 1, comparison))
            {
                if (wholeWords && ((at > 0 && char.IsLetterOrDigit(lineText[at - 1])) || (at + text.Length < lineText.Length && char.IsLetterOrDigit(lineText[at + text.Length]))))
                    continue;
                var boxes = chars.Skip(at).Take(text.Length).OfType<Syncfusion.Drawing.RectangleF>().ToList();
                if (boxes.Count == 0)
                    continue;
                float left = boxes.Min(b => b.X), top = boxes.Min(b => b.Y);
                yield return new Rect(left, top, boxes.Max(b => b.Right) - left, boxes.Max(b => b.Bottom) - top);
            }
        }

        /// <summary>Makes another match current (going round at either end) and shows it.</summary>
        internal void MoveTo(int index)
        {
            if (Matches.Count == 0)
                return;
            SetCurrent(((index % Matches.Count) + Matches.Count) % Matches.Count);
        }

        private void SetCurrent(int index)
        {
            PreviousInstancePageIndex = CurrentInstancePageIndex;
            PreviousInstanceItemIndex = CurrentInstanceItemIndex;
            CurrentIndex = index;
            (CurrentInstancePageIndex, CurrentInstanceItemIndex) = Matches[index];
            CurrentMatchChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void Clear()
        {
            bool hadMatches = Matches.Count > 0;
            MatchCollection.Clear();
            Matches.Clear();
            CurrentIndex = -1;
            CurrentInstancePageIndex = CurrentInstanceItemIndex = PreviousInstancePageIndex = PreviousInstanceItemIndex = 0;
            SearchResults.IsSearchCompleted = false;
            if (hadMatches)
                SearchEnded?.Invoke(this, EventArgs.Empty);
        }
    }
}
