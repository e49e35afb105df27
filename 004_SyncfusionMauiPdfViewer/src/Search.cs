// Text search from the toolbars: the desktop search dialog under the primary toolbar and the
// mobile search toolbar. Both run the viewer's SearchTextAsync when Enter is pressed, show
// "current of total" and step through the matches.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Toolbar;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>Runs a search on the viewer and keeps its result (shared by the dialog and the toolbar).</summary>
    internal sealed class SearchSession
    {
        private readonly Func<SfPdfViewer?> viewer;
        private CancellationTokenSource? cancellation;

        internal SearchSession(Func<SfPdfViewer?> viewer) => this.viewer = viewer;

        internal TextSearchResult? Result { get; private set; }

        internal string Text { get; private set; } = string.Empty;

        internal string CountText => Result is { TotalMatchesCount: > 0 } r ? $"{r.CurrentMatchIndex}/{r.TotalMatchesCount}" : Result is null ? string.Empty : "0/0";

        /// <summary>Searches for the text (a new text starts again, the same text goes to the next match).</summary>
        internal async Task<bool> SearchAsync(string text, bool matchCase)
        {
            SfPdfViewer? pdfViewer = viewer();
            if (pdfViewer is null || string.IsNullOrEmpty(text))
                return false;
            if (text == Text && Result is { TotalMatchesCount: > 0 })
            {
                Result.GoToNextMatch();
                return true;
            }
            cancellation?.Cancel();
            cancellation = new CancellationTokenSource();
            Text = text;
            Result = await pdfViewer.SearchTextAsync(text, matchCase ? TextSearchOptions.CaseSensitive : TextSearchOptions.None, cancellation);
            return Result is { TotalMatchesCount: > 0 };
        }

        internal void Clear()
        {
            cancellation?.Cancel();
            Result?.Clear();
            Result = null;
            Text = string.Empty;
        }
    }

    /// <summary>The desktop search dialog: a search box, the match count, previous, next and close.</summary>
    internal class SearchDialog : ContentView
    {
        private readonly SearchSession session;
        private readonly Border frame;
        private readonly Label noMatches;

        internal SearchDialog()
        {
            session = new SearchSession(() => SearchHelper);
            SearchView = new Entry { Placeholder = SfPdfViewerResources.GetLocalizedString("Search"), WidthRequest = 180, VerticalOptions = LayoutOptions.Center };
            SearchView.Completed += async (_, _) => await SearchAsync();
            SearchView.TextChanged += (_, e) => { if (string.IsNullOrEmpty(e.NewTextValue)) ClearSearch(); };
            SearchCount = new Label { VerticalTextAlignment = TextAlignment.Center, MinimumWidthRequest = 48 };
            noMatches = new Label { Text = SfPdfViewerResources.GetLocalizedString("NoMatchesFound"), IsVisible = false, FontSize = 12, TextColor = Colors.DarkRed };
            var previous = Button(ToolbarMaterialFontName.PreviousPage, () => session.Result?.GoToPreviousMatch());
            var next = Button(ToolbarMaterialFontName.NextPage, () => session.Result?.GoToNextMatch());
            var close = Button(ToolbarMaterialFontName.Close, Close);
            frame = new Border
            {
                BackgroundColor = Color.FromArgb("#F7F2FB"),
                Stroke = Color.FromArgb("#CAC4D0"),
                StrokeShape = new RoundRectangle { CornerRadius = 8 },
                Padding = new Thickness(8, 4),
                Content = new VerticalStackLayout
                {
                    Children =
                    {
                        new HorizontalStackLayout { Spacing = 4, Children = { SearchView, SearchCount, previous, next, close } },
                        noMatches,
                    },
                },
            };
            Content = frame;
            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Start;
            WidthRequest = ToolbarConstants.SearchDialogWidth;
            ZIndex = 2;
        }

        internal event EventHandler? NoMatchesFound;

        /// <summary>The viewer searched.</summary>
        internal SfPdfViewer? SearchHelper { get; set; }

        internal Entry SearchView { get; }

        internal Label SearchCount { get; }

        internal async Task SearchAsync()
        {
            noMatches.IsVisible = false;
            bool found = await session.SearchAsync(SearchView.Text ?? string.Empty, matchCase: false);
            SearchCount.Text = session.CountText;
            if (!found && !string.IsNullOrEmpty(SearchView.Text))
                NoMatchesFound?.Invoke(this, EventArgs.Empty);
        }

        internal void NotifyNoMatchesFound() => noMatches.IsVisible = true;

        /// <summary>Hides the dialog and clears the search.</summary>
        internal void Close()
        {
            ClearSearch();
            SearchView.Text = string.Empty;
            IsVisible = false;
        }

        internal void SetLiquidGlassEffect(bool isEffectEnabled) => frame.Opacity = isEffectEnabled ? 0.92 : 1;

        private void ClearSearch()
        {
            session.Clear();
            SearchCount.Text = string.Empty;
            noMatches.IsVisible = false;
        }

        private View Button(string icon, Action action)
        {
            var button = new ToolbarButtonIcon(icon) { WidthRequest = 32, HeightRequest = 32 };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (_, _) =>
            {
                action();
                SearchCount.Text = session.CountText;
            };
            button.GestureRecognizers.Add(tap);
            return button;
        }
    }

    /// <summary>The mobile search toolbar: back, a search box, the match count, previous and next.</summary>
    internal class SearchToolbar : Toolbar, INotifyPropertyChanged
    {
        private readonly SfPdfViewer pdfViewer;
        private readonly SearchSession session;
        private readonly Entry entry;
        private readonly Label count;
        private bool isMatchCase;

        internal SearchToolbar(SfPdfViewer pdfViewer)
        {
            this.pdfViewer = pdfViewer;
            Name = "SearchToolbar";
            Items = new ToolbarItemCollection(this);
            session = new SearchSession(() => this.pdfViewer);
            entry = new Entry { Placeholder = SfPdfViewerResources.GetLocalizedString("Search"), VerticalOptions = LayoutOptions.Center, WidthRequest = 200 };
            entry.Completed += async (_, _) => await SearchAsync();
            count = new Label { VerticalTextAlignment = TextAlignment.Center, TextColor = pdfViewer.MobileToolbarTextColor };
            Add("SearchBackIcon", new ToolbarButtonIcon(ToolbarMaterialFontName.BackIcon), ToolbarItemAlignment.Start);
            Add("SearchEntry", entry, ToolbarItemAlignment.Start);
            Add("SearchCount", count, ToolbarItemAlignment.End);
            Add("SearchPrevious", new ToolbarButtonIcon(ToolbarMaterialFontName.PreviousPage), ToolbarItemAlignment.End);
            Add("SearchNext", new ToolbarButtonIcon(ToolbarMaterialFontName.NextPage), ToolbarItemAlignment.End);
            if (ScrollableToolbar is not null)
            {
                ScrollableToolbar.AutomationId = Name;
                ScrollableToolbar.Background = pdfViewer.MobileToolbarBackgroundColor;
                ScrollableToolbar.Tapped += Toolbar_Tapped;
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>Search with the letters' case as typed.</summary>
        internal bool IsMatchCase
        {
            get => isMatchCase;
            set
            {
                if (isMatchCase == value)
                    return;
                isMatchCase = value;
                OnPropertyChanged();
            }
        }

        internal void FocusEntry() => entry.Focus();

        internal void UnfocusEntry() => entry.Unfocus();

        internal async Task SearchAsync()
        {
            bool found = await session.SearchAsync(entry.Text ?? string.Empty, IsMatchCase);
            count.Text = session.CountText;
            if (!found && !string.IsNullOrEmpty(entry.Text))
                count.Text = SfPdfViewerResources.GetLocalizedString("NoMatchesFound");
        }

        private void Add(string name, View view, ToolbarItemAlignment alignment)
        {
            view.AutomationId = Name + name;
            ScrollableToolbar?.Items?.Add(new SfToolbarItem { View = view, Name = name, Alignment = alignment });
            Items?.AddExistingItem(new ToolbarItem(view, name));
        }

        private void Toolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            switch (e.NewToolbarItem?.Name)
            {
                case "SearchBackIcon":
                    session.Clear();
                    entry.Text = string.Empty;
                    count.Text = string.Empty;
                    UnfocusEntry();
                    if (ScrollableToolbar is not null)
                        ScrollableToolbar.IsVisible = false;
                    if (pdfViewer.TopToolbarMobile?.ScrollableToolbar is { } top)
                        top.IsVisible = true;
                    break;
                case "SearchPrevious":
                    session.Result?.GoToPreviousMatch();
                    count.Text = session.CountText;
                    break;
                case "SearchNext":
                    session.Result?.GoToNextMatch();
                    count.Text = session.CountText;
                    break;
            }
        }

        private void OnPropertyChanged([CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
