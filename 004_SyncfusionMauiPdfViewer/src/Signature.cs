// Signatures: the signature view (draw with the pointer, or type a name), the signature made
// there (the item the next tap on a page places, or that goes onto a signature field), and its
// view model.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Shapes;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>A signature made in the signature view; Annotation is the one the viewer's handlers agreed on.</summary>
    internal abstract class SignatureItem
    {
        internal Annotation? Annotation { get; set; }
    }

    /// <summary>A drawn signature: its strokes (x, y pairs in the pad's units) and colour.</summary>
    internal class DrawSignatureItem : SignatureItem
    {
        internal List<List<float>> InkPoints { get; set; } = new();

        internal Color Color { get; set; } = Colors.Black;
    }

    /// <summary>A typed signature: the name, its font and colour.</summary>
    internal class TypeSignatureItem : SignatureItem
    {
        internal string? Text { get; set; }

        internal string? FontFamily { get; set; }

        internal Color TextColor { get; set; } = Colors.Black;
    }

    /// <summary>A signature from a picture: its data (PNG or JPEG) and size on the page.</summary>
    internal class ImageSignatureItem : SignatureItem
    {
        internal Stream? ImageStream { get; set; }

        internal Size ImageSize { get; set; }
    }

    /// <summary>The signature waiting to be placed by a tap on a page.</summary>
    internal static class SignatureHelper
    {
        internal static SignatureItem? CurrentSignatureItem { get; set; }
    }

    internal class SignatureViewModel : INotifyPropertyChanged
    {
        private bool showSaveSignature = true;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>Whether the "save signature" choice is shown.</summary>
        public bool ShowSaveSignature
        {
            get => showSaveSignature;
            set
            {
                if (showSaveSignature == value)
                    return;
                showSaveSignature = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// The signature view over the viewer: a pad to draw on (or a box to type the name in), Clear
    /// and Create. Create raises SignatureCreated with the signature annotation; the viewer then
    /// puts it on the field, or waits for a tap on a page to place it.
    /// </summary>
    internal class SignatureViewOverlay : ContentView
    {
        private const float PadWidth = 360;
        private const float PadHeight = 160;
        private readonly SignaturePad pad = new();
        private readonly GraphicsView padView;
        private readonly Entry typedName;
        private readonly Border frame;
        private bool typing;

        /// <param name="showToolbars">The viewer shows its toolbars; the view then keeps clear of the top toolbar.</param>
        internal SignatureViewOverlay(bool showToolbars = true)
        {
            BindingContext = new SignatureViewModel();
            padView = new GraphicsView { Drawable = pad, WidthRequest = PadWidth, HeightRequest = PadHeight, BackgroundColor = Colors.White };
            padView.StartInteraction += (_, e) => { pad.Begin(e.Touches[0]); padView.Invalidate(); };
            padView.DragInteraction += (_, e) => { pad.Add(e.Touches[0]); padView.Invalidate(); };
            typedName = new Entry { Placeholder = SfPdfViewerResources.GetLocalizedString("TypeSignature"), FontSize = 28, FontFamily = "Cursive", IsVisible = false, WidthRequest = PadWidth };
            var draw = new Button { Text = SfPdfViewerResources.GetLocalizedString("Draw") };
            var type = new Button { Text = SfPdfViewerResources.GetLocalizedString("Type") };
            var clear = new Button { Text = SfPdfViewerResources.GetLocalizedString("Clear") };
            var create = new Button { Text = SfPdfViewerResources.GetLocalizedString("Create") };
            var close = new Button { Text = ToolbarMaterialFontName.Close, BackgroundColor = Colors.Transparent, TextColor = Colors.Black };
            draw.Clicked += (_, _) => SetTyping(false);
            type.Clicked += (_, _) => SetTyping(true);
            clear.Clicked += (_, _) => Clear();
            create.Clicked += (_, _) => Create();
            close.Clicked += (_, _) => CloseRequested?.Invoke(this, EventArgs.Empty);
            frame = new Border
            {
                BackgroundColor = Color.FromArgb("#F7F2FB"),
                StrokeShape = new RoundRectangle { CornerRadius = 12 },
                Padding = new Thickness(16),
                Content = new VerticalStackLayout
                {
                    Spacing = 12,
                    Children =
                    {
                        new Grid { Children = { new Label { Text = SfPdfViewerResources.GetLocalizedString("Signature"), FontSize = 18, VerticalTextAlignment = TextAlignment.Center }, new HorizontalStackLayout { HorizontalOptions = LayoutOptions.End, Children = { close } } } },
                        new HorizontalStackLayout { Spacing = 8, Children = { draw, type } },
                        new Border { Stroke = Colors.Gray, Content = new Grid { Children = { padView, typedName } } },
                        new HorizontalStackLayout { Spacing = 8, HorizontalOptions = LayoutOptions.End, Children = { clear, create } },
                    },
                },
            };
            Content = frame;
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            Margin = new Thickness(0, showToolbars ? ToolbarConstants.TopToolbarDesktopHeight : 0, 0, 0);
            ZIndex = 3;
            PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(IsVisible) && IsVisible)
                    IntegratedSignatureViewAppearning?.Invoke(this, new FormFieldModalViewAppearingEventArgs(AssociatedField));
            };
        }

        internal event EventHandler<SignatureCreatedEventArgs>? SignatureCreated;

        internal event EventHandler? CloseRequested;

        internal event EventHandler<FormFieldModalViewAppearingEventArgs>? IntegratedSignatureViewAppearning;

        /// <summary>The signature field being signed (null: the signature is placed by a tap).</summary>
        internal FormField? AssociatedField { get; set; }

        internal void SetLiquidGlassEffect(bool isEffectEnabled) => frame.Opacity = isEffectEnabled ? 0.92 : 1;

        internal void DisposeItem()
        {
            SignatureCreated = null;
            CloseRequested = null;
            IntegratedSignatureViewAppearning = null;
        }

        private void SetTyping(bool value)
        {
            typing = value;
            typedName.IsVisible = value;
            padView.IsVisible = !value;
        }

        private void Clear()
        {
            pad.Strokes.Clear();
            padView.Invalidate();
            typedName.Text = string.Empty;
        }

        /// <summary>Makes the signature annotation (an ink for a drawing, a stamp for a typed name) and hands it on.</summary>
        private void Create()
        {
            SignatureItem item;
            Annotation annotation;
            if (typing)
            {
                if (string.IsNullOrWhiteSpace(typedName.Text))
                    return;
                var typed = new TypeSignatureItem { Text = typedName.Text, FontFamily = typedName.FontFamily, TextColor = Colors.Black };
                annotation = new StampAnnotation(1, Point.Zero, typed.Text, typed.FontFamily ?? "Helvetica", typed.TextColor, AssociatedField is not null);
                item = typed;
            }
            else
            {
                if (pad.Strokes.Count == 0)
                    return;
                var drawn = new DrawSignatureItem { InkPoints = pad.Strokes.Select(s => new List<float>(s)).ToList() };
                annotation = new InkAnnotation(drawn.InkPoints.Select(s => new List<float>(s)).ToList(), 1)
                {
                    IsSignature = true,
                    Color = drawn.Color,
                    BorderWidth = AnnotationConstants.SignatureInkStrokeSize,
                };
                item = drawn;
            }
            var args = new SignatureCreatedEventArgs(annotation);
            SignatureCreated?.Invoke(this, args);
            if (!args.Cancel)
            {
                item.Annotation = AssociatedField is null && args.Signature != annotation ? args.Signature : null;
                SignatureHelper.CurrentSignatureItem = AssociatedField is null ? item : null;
            }
            Clear();
        }

        /// <summary>The strokes drawn on the pad, each a list of x, y pairs.</summary>
        private sealed class SignaturePad : IDrawable
        {
            internal List<List<float>> Strokes { get; } = new();

            internal void Begin(PointF point) => Strokes.Add(new List<float> { point.X, point.Y });

            internal void Add(PointF point)
            {
                if (Strokes.Count == 0)
                    Begin(point);
                else
                    Strokes[^1].AddRange(new[] { point.X, point.Y });
            }

            public void Draw(ICanvas canvas, RectF dirtyRect)
            {
                canvas.StrokeColor = Colors.Black;
                canvas.StrokeSize = 2;
                canvas.StrokeLineCap = LineCap.Round;
                ViewUtils.DrawStrokes(canvas, Strokes);
            }
        }
    }
}
