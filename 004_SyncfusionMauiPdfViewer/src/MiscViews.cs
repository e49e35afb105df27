// Smaller parts of the viewer: the outline pane (the document's bookmarks and the custom ones),
// the page count label, the desktop file menu, keyboard shortcuts, the zoom percentage shown in
// the toolbar, the base view of free text annotations, and the toolbar-loaded event's data.
using System.Globalization;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Core.Annotations;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Pdf;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>The toolbars were built; Toolbar is the view that holds them.</summary>
    public class ToolbarLoadedEventArgs : EventArgs
    {
        internal ToolbarLoadedEventArgs(View toolbar) => Toolbar = toolbar;

        public View Toolbar { get; }
    }

    /// <summary>The view of a free text annotation: its first child is the bordered box holding the text (or its editor).</summary>
    internal class FreeTextView : InteractiveGraphicsView
    {
    }

    /// <summary>The outline pane at the side of the viewer: the document's bookmarks (indented by level) and the custom bookmarks; a tap goes there.</summary>
    internal class OutlineView : ContentView
    {
        private readonly SfPdfViewer pdfViewer;
        private readonly VerticalStackLayout documentItems = new();
        private readonly VerticalStackLayout customItems = new();
        private readonly Border frame;
        private int currentPage;

        internal OutlineView(SfPdfViewer pdfViewer)
        {
            this.pdfViewer = pdfViewer;
            var close = new Button { Text = ToolbarMaterialFontName.Close, BackgroundColor = Colors.Transparent, TextColor = Colors.Black, HorizontalOptions = LayoutOptions.End };
            close.Clicked += (_, _) => pdfViewer.IsOutlineViewVisible = false;
            frame = new Border
            {
                BackgroundColor = pdfViewer.PageSizeListViewBackgroundColor,
                StrokeThickness = 0,
                Content = new Grid
                {
                    RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) },
                    Children =
                    {
                        new Grid { Padding = new Thickness(12, 4), Children = { new Label { Text = SfPdfViewerResources.GetLocalizedString("Bookmarks"), FontSize = 18, VerticalTextAlignment = TextAlignment.Center }, close } },
                    },
                },
            };
            var lists = new ScrollView { Content = new VerticalStackLayout { Children = { documentItems, new BoxView { HeightRequest = 1, Color = Colors.LightGray, Margin = new Thickness(0, 8) }, customItems } } };
            Grid.SetRow(lists, 1);
            ((Grid)frame.Content).Add(lists);
            Content = frame;
            HorizontalOptions = LayoutOptions.Start;
            WidthRequest = 280;
            ZIndex = 2;
        }

        /// <summary>Lists the document's bookmarks (their children indented under them).</summary>
        internal void PopulateInitialBookmarks(PdfBookmarkBase? bookmarks)
        {
            documentItems.Children.Clear();
            if (bookmarks is not null)
                for (int i = 0; i < bookmarks.Count; i++)
                    Add(new OutlineElement((PdfBookmark)bookmarks[i]), 0);
        }

        /// <summary>Lists the custom bookmarks the user added.</summary>
        internal void PopulateCustomBookmarks()
        {
            customItems.Children.Clear();
            foreach (Bookmark bookmark in pdfViewer.CustomBookmarks)
                customItems.Add(Row(bookmark.Name, 0, bookmark.PageNumber, () => pdfViewer.GoToPage(bookmark.PageNumber)));
        }

        /// <summary>Marks the entries that go to the page shown.</summary>
        internal void UpdateOutlineViewPageNumber(int pageNumber)
        {
            currentPage = pageNumber;
            foreach (var row in documentItems.Children.Concat(customItems.Children).OfType<Label>())
                row.FontAttributes = row.ClassId == pageNumber.ToString(CultureInfo.InvariantCulture) ? FontAttributes.Bold : FontAttributes.None;
        }

        /// <summary>Takes the pane off the viewer.</summary>
        internal void Close()
        {
            pdfViewer.CloseDialog(this);
            if (pdfViewer.IsOutlineViewVisible)
                pdfViewer.IsOutlineViewVisible = false;
        }

        internal void SetLiquidGlassEffect(bool isEffectEnabled) => frame.Opacity = isEffectEnabled ? 0.92 : 1;

        internal void DisposeItem()
        {
            documentItems.Children.Clear();
            customItems.Children.Clear();
        }

        private void Add(OutlineElement element, int level)
        {
            documentItems.Add(Row(element.Title, level, element.PageNumber, () =>
            {
                if (element.PageNumber > 0)
                    pdfViewer.ScrollToLocation(element.PageNumber - 1, new PointF((float)element.Location.X, (float)element.Location.Y));
            }));
            foreach (OutlineElement child in element.Children)
                Add(child, level + 1);
        }

        private Label Row(string text, int level, int pageNumber, Action go)
        {
            var label = new Label
            {
                Text = text,
                ClassId = pageNumber.ToString(CultureInfo.InvariantCulture),
                Padding = new Thickness(12 + 16 * level, 8, 12, 8),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = pageNumber == currentPage ? FontAttributes.Bold : FontAttributes.None,
            };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (_, _) => go();
            label.GestureRecognizers.Add(tap);
            return label;
        }
    }

    /// <summary>The "page of pages" label shown while the pages are scrolled.</summary>
    internal class PageCountLabelView : ContentView
    {
        private readonly Label label = new() { TextColor = Colors.White, FontSize = 14, HorizontalTextAlignment = TextAlignment.Center };
        private readonly SfPdfViewer pdfViewer;

        internal PageCountLabelView(SfPdfViewer pdfViewer)
        {
            this.pdfViewer = pdfViewer;
            Content = new Border { BackgroundColor = Color.FromArgb("#99000000"), StrokeShape = new RoundRectangle { CornerRadius = 12 }, Padding = new Thickness(12, 4), Content = label };
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.End;
            Margin = new Thickness(0, 0, 0, 24);
            InputTransparent = true;
        }

        internal void SetPageNumberLabelText(int pageNumber) => label.Text = $"{pageNumber} / {pdfViewer.PageCount}";
    }

    /// <summary>The desktop file menu: save (raising SaveClicked, or saving over the loaded file) and print.</summary>
    internal class FileOperationListView : ContentView
    {
        internal FileOperationListView(SfPdfViewer pdfViewer)
        {
            var save = Item(SfPdfViewerResources.GetLocalizedString("Save"), () => pdfViewer.RequestSave());
            var print = Item(SfPdfViewerResources.GetLocalizedString("Print"), pdfViewer.PrintDocument);
            Content = new Border
            {
                BackgroundColor = pdfViewer.PageSizeListViewBackgroundColor,
                StrokeShape = new RoundRectangle { CornerRadius = 4 },
                Content = new VerticalStackLayout { Children = { save, print } },
            };
            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Start;
            WidthRequest = ToolbarConstants.ListViewWidthDesktop;
            ZIndex = 2;

            View Item(string text, Action action)
            {
                var label = new Label { Text = text, Padding = new Thickness(16, 10) };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (_, _) =>
                {
                    IsVisible = false;
                    action();
                };
                label.GestureRecognizers.Add(tap);
                return label;
            }
        }
    }

    /// <summary>
    /// The viewer's keyboard shortcuts: Ctrl (or Command) with Z undo, Y redo, F search, + and -
    /// zoom; Delete removes the selected annotation; Page Up/Down, Home and End move through the
    /// pages. The platform hands key presses in through OnKeyDown and OnKeyUp.
    /// </summary>
    internal class KeyboardGestureManager
    {
        private readonly SfPdfViewer pdfViewer;
        private bool modifierDown;

        internal KeyboardGestureManager(SfPdfViewer pdfViewer) => this.pdfViewer = pdfViewer;

        /// <summary>Handles a key press; returns whether it was a shortcut.</summary>
        internal bool OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case KeyboardKey.Control or KeyboardKey.CommandSquareImage:
                    modifierDown = true;
                    return false;
                case KeyboardKey.Z when modifierDown:
                    pdfViewer.Undo();
                    break;
                case KeyboardKey.Y when modifierDown:
                    pdfViewer.Redo();
                    break;
                case KeyboardKey.F when modifierDown:
                    if (pdfViewer.SearchDialog is null)
                        pdfViewer.CreateSearchDialog();
                    pdfViewer.ShowSearchDialog();
                    break;
                case KeyboardKey.Add when modifierDown:
                    pdfViewer.ZoomFactor = Math.Min(pdfViewer.MaxZoomFactor, pdfViewer.ZoomFactor + 0.25);
                    break;
                case KeyboardKey.Subtract when modifierDown:
                    pdfViewer.ZoomFactor = Math.Max(pdfViewer.MinZoomFactor, pdfViewer.ZoomFactor - 0.25);
                    break;
                case KeyboardKey.Delete when pdfViewer.SelectedAnnotation is { } selected:
                    pdfViewer.RemoveAnnotation(selected);
                    break;
                case KeyboardKey.PageDown:
                    pdfViewer.GoToNextPage();
                    break;
                case KeyboardKey.PageUp:
                    pdfViewer.GoToPreviousPage();
                    break;
                case KeyboardKey.Home:
                    pdfViewer.GoToFirstPage();
                    break;
                case KeyboardKey.End:
                    pdfViewer.GoToLastPage();
                    break;
                default:
                    return false;
            }
            e.Handled = true;
            return true;
        }

        internal void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key is KeyboardKey.Control or KeyboardKey.CommandSquareImage)
                modifierDown = false;
        }
    }

    /// <summary>Shows a zoom factor as a percentage ("125%").</summary>
    internal class ZoomFactorPercentageConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is double zoom ? $"{Math.Round(zoom * 100)}%" : string.Empty;

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is string text && double.TryParse(text.TrimEnd('%', ' '), NumberStyles.Float, culture, out double percent) ? percent / 100 : null;
    }
}
