// Parts laid over a page view: the two bubbles that drag the ends of a text selection (touch),
// the context menu shown over a selection (copy, highlight, underline, strikeout, squiggly), the
// views of links, and the contract of annotation views.
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Pdf;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>A view that shows an annotation.</summary>
    internal interface IAnnotationView
    {
        Annotation Annotation { get; }
    }

    /// <summary>The bubbles at the start and end of a text selection, dragged to change it.</summary>
    internal class SelectionEndHelper
    {
        private const double BubbleSize = 20;
        private TextInfoManager? textInfoManager;
        private double scale = 1;

        internal SelectionEndHelper()
        {
            StartSelectionBubble = CreateBubble();
            EndSelectionBubble = CreateBubble();
        }

        internal View StartSelectionBubble { get; }

        internal View EndSelectionBubble { get; }

        /// <summary>The bubbles are children of a page view.</summary>
        internal bool IsSelectionBubblesAdded { get; set; }

        /// <summary>The bubble's size in the page view's units (kept the same on screen whatever the zoom).</summary>
        internal double PathSize => BubbleSize * scale;

        /// <summary>The page's rotation in degrees (0, 90, 180, 270).</summary>
        internal int Rotation { get; private set; }

        internal void AssignTextInfoManager(TextInfoManager manager) => textInfoManager = manager;

        internal void SetRotateAndScale(PdfPageRotateAngle rotation, double zoomFactor)
        {
            Rotation = (int)rotation * 90;
            scale = zoomFactor > 0 ? 1 / zoomFactor : 1;
        }

        /// <summary>Puts the start bubble under the first selected line's start and the end bubble under the last line's end.</summary>
        internal void SetSelectionEndPosition(List<Rect> selectedLines)
        {
            if (selectedLines.Count == 0)
            {
                StartSelectionBubble.IsVisible = EndSelectionBubble.IsVisible = false;
                return;
            }
            Rect first = selectedLines[0];
            Rect last = selectedLines[^1];
            double size = PathSize;
            AbsoluteLayout.SetLayoutBounds(StartSelectionBubble, Place(first, atEnd: false, size));
            AbsoluteLayout.SetLayoutBounds(EndSelectionBubble, Place(last, atEnd: true, size));
            StartSelectionBubble.IsVisible = EndSelectionBubble.IsVisible = true;
        }

        /// <summary>Whether the point is on the start (isEnd false) or end bubble.</summary>
        internal bool IsPathSelected(Point point, bool isEnd)
        {
            View bubble = isEnd ? EndSelectionBubble : StartSelectionBubble;
            return IsSelectionBubblesAdded && bubble.IsVisible && AbsoluteLayout.GetLayoutBounds(bubble).Inflate(PathSize / 2, PathSize / 2).Contains(point);
        }

        /// <summary>Takes the bubbles off their page.</summary>
        internal void Reset()
        {
            foreach (View bubble in new[] { StartSelectionBubble, EndSelectionBubble })
                if (bubble.Parent is Layout layout)
                    layout.Children.Remove(bubble);
                else if (bubble.Parent is Syncfusion.Maui.Core.SfView view)
                    view.Children.Remove(bubble);
            IsSelectionBubblesAdded = false;
        }

        /// <summary>The bubble hangs below the line (turned with the page): at its start or its end.</summary>
        private Rect Place(Rect line, bool atEnd, double size) => Rotation switch
        {
            90 => new Rect(line.Left - size, atEnd ? line.Bottom - size / 2 : line.Top - size / 2, size, size),
            180 => new Rect(atEnd ? line.Left - size / 2 : line.Right - size / 2, line.Top - size, size, size),
            270 => new Rect(line.Right, atEnd ? line.Top - size / 2 : line.Bottom - size / 2, size, size),
            _ => new Rect(atEnd ? line.Right - size / 2 : line.Left - size / 2, line.Bottom, size, size),
        };

        private static View CreateBubble() => new Ellipse
        {
            Fill = new SolidColorBrush(Color.FromArgb("#6750A4")),
            IsVisible = false,
            InputTransparent = true,
        };
    }

    /// <summary>The menu over a text selection; a tap on an item raises ItemTapped with the item's text.</summary>
    internal class TextSelectionContextMenu : ContentView
    {
        private readonly VerticalStackLayout items = new() { Spacing = 0 };

        internal TextSelectionContextMenu()
        {
            Content = new Grid
            {
                Children =
                {
                    new Border
                    {
                        BackgroundColor = Color.FromArgb("#EEE8F4"),
                        StrokeThickness = 0,
                        StrokeShape = new RoundRectangle { CornerRadius = 4 },
                        Content = items,
                    },
                },
            };
        }

        internal event EventHandler<ItemTappedEventArgs>? ItemTapped;

        internal void AddItems(IEnumerable<string> texts)
        {
            int index = 0;
            foreach (string text in texts)
            {
                int itemIndex = index++;
                var label = new Label
                {
                    Text = text,
                    HeightRequest = 40,
                    Padding = new Thickness(12, 0),
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.FromArgb("#1C1B1F"),
                    FontSize = 14,
                };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (_, _) => ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, text, itemIndex));
                label.GestureRecognizers.Add(tap);
                items.Children.Add(label);
            }
        }

        /// <summary>Takes the items and handlers away.</summary>
        internal void Clear()
        {
            items.Children.Clear();
            ItemTapped = null;
        }
    }

    /// <summary>The view over a link on a page: it leads to a page (and a point on it) or to a web address.</summary>
    internal class LinkView : BoxView
    {
        /// <summary>The page the link is on (1-based).</summary>
        internal int PageNumber { get; set; }

        /// <summary>The link's bounds in page points, before zoom and the page size multiplier.</summary>
        internal Rect UnscaledBounds { get; set; }

        /// <summary>The page the link leads to (1-based; 0: none).</summary>
        internal int DestinationPageNumber { get; set; }

        /// <summary>The point on the destination page, in page points.</summary>
        internal Point? Destination { get; set; }

        internal string? Uri { get; set; }
    }
}
