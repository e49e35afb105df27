// The desktop palettes that drop down under an editing toolbar's button: colours, stroke and
// fill colours, thickness and opacity. A value picked goes to the selected annotation, or else to
// the settings that annotations drawn in the current mode get.
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Sliders;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>Opens the palettes (made on first use) and hands the values picked (in a palette or a mobile slider) on.</summary>
    internal static class DesktopPalettes
    {
        internal enum Kind { Color, StrokeAndFill, FreeText, Thickness, Opacity }

        /// <summary>Shows the palette under the button at x (hiding the others), or hides it when it is open.</summary>
        internal static void Toggle(SfPdfViewer viewer, Kind kind, double x)
        {
            View palette = kind switch
            {
                Kind.StrokeAndFill => viewer.StrokeAndFillColorPalette ?? Create(viewer, viewer.CreateStrokeAndFillColorPalette, () => viewer.StrokeAndFillColorPalette!),
                Kind.FreeText => viewer.FreeTextColorPalette ?? Create(viewer, viewer.CreateFreeTextColorPalette, () => viewer.FreeTextColorPalette!),
                Kind.Thickness => viewer.ThicknessPalette ?? Create(viewer, viewer.CreateThicknessPalette, () => viewer.ThicknessPalette!),
                Kind.Opacity => viewer.OpacityPalette ?? Create(viewer, viewer.CreateOpacityPalette, () => viewer.OpacityPalette!),
                _ => viewer.ColorPalette ?? Create(viewer, viewer.CreateColorPalette, () => viewer.ColorPalette!),
            };
            bool show = !palette.IsVisible;
            foreach (View? other in new View?[] { viewer.ColorPalette, viewer.StrokeAndFillColorPalette, viewer.FreeTextColorPalette, viewer.ThicknessPalette, viewer.OpacityPalette })
                if (other is not null)
                    other.IsVisible = false;
            palette.HorizontalOptions = LayoutOptions.Start;
            palette.VerticalOptions = LayoutOptions.Start;
            palette.Margin = new Thickness(Math.Max(0, x), 2 * ToolbarConstants.TopToolbarDesktopHeight, 0, 0);
            palette.IsVisible = show;
            if (show && palette is AnnotationPalette annotationPalette)
                annotationPalette.ShowCurrentValues();
        }

        private static View Create(SfPdfViewer viewer, Action create, Func<View> created)
        {
            create();
            return created();
        }

        internal static void SetColor(SfPdfViewer viewer, Color color, bool fill)
        {
            Annotation? selected = viewer.SelectedAnnotation;
            if (selected is not null)
            {
                if (fill && selected is ShapeAnnotation shape)
                    shape.FillColor = color;
                else if (fill && selected is FreeTextAnnotation freeTextFill)
                    freeTextFill.FillColor = color;
                else if (selected is FreeTextAnnotation freeText)
                    freeText.BorderColor = color;
                else
                    selected.Color = color;
                return;
            }
            switch (viewer.AnnotationSettings.SettingsOf(viewer.AnnotationMode))
            {
                case ShapeAnnotationSettings shapeSettings when fill:
                    shapeSettings.FillColor = color;
                    break;
                case FreeTextAnnotationSettings freeTextSettings:
                    if (fill) freeTextSettings.FillColor = color; else freeTextSettings.BorderColor = color;
                    break;
                case { } settings:
                    settings.Color = color;
                    break;
            }
        }

        internal static float Thickness(SfPdfViewer viewer) => viewer.SelectedAnnotation switch
        {
            ShapeAnnotation shape => shape.BorderWidth,
            InkAnnotation ink => ink.BorderWidth,
            FreeTextAnnotation freeText => freeText.BorderWidth,
            _ => viewer.AnnotationMode == AnnotationMode.InkEraser ? viewer.AnnotationSettings.InkEraser.Thickness : viewer.AnnotationSettings.SettingsOf(viewer.AnnotationMode) switch
            {
                ShapeAnnotationSettings shape => shape.BorderWidth,
                InkAnnotationSettings ink => ink.BorderWidth,
                FreeTextAnnotationSettings freeText => freeText.BorderWidth,
                _ => 1f,
            },
        };

        internal static void SetThickness(SfPdfViewer viewer, float value)
        {
            switch (viewer.SelectedAnnotation)
            {
                case ShapeAnnotation shape: shape.BorderWidth = value; return;
                case InkAnnotation ink: ink.BorderWidth = value; return;
                case FreeTextAnnotation freeText: freeText.BorderWidth = value; return;
            }
            if (viewer.AnnotationMode == AnnotationMode.InkEraser)
                viewer.AnnotationSettings.InkEraser.Thickness = value;
            else if (viewer.AnnotationSettings.SettingsOf(viewer.AnnotationMode) is ShapeAnnotationSettings shapeSettings)
                shapeSettings.BorderWidth = value;
            else if (viewer.AnnotationSettings.SettingsOf(viewer.AnnotationMode) is InkAnnotationSettings inkSettings)
                inkSettings.BorderWidth = value;
            else if (viewer.AnnotationSettings.SettingsOf(viewer.AnnotationMode) is FreeTextAnnotationSettings freeTextSettings)
                freeTextSettings.BorderWidth = value;
        }

        internal static float Opacity(SfPdfViewer viewer) => viewer.SelectedAnnotation?.Opacity ?? viewer.AnnotationSettings.SettingsOf(viewer.AnnotationMode)?.Opacity ?? 1f;

        internal static void SetOpacity(SfPdfViewer viewer, float value)
        {
            if (viewer.SelectedAnnotation is { } selected)
                selected.Opacity = value;
            else if (viewer.AnnotationSettings.SettingsOf(viewer.AnnotationMode) is { } settings)
                settings.Opacity = value;
        }
    }

    /// <summary>A palette: a framed panel that follows the viewer's liquid glass look.</summary>
    internal abstract class AnnotationPalette : ContentView
    {
        private readonly Border frame;

        protected AnnotationPalette(SfPdfViewer viewer)
        {
            Viewer = viewer;
            frame = new Border
            {
                BackgroundColor = viewer.PageSizeListViewBackgroundColor,
                Stroke = viewer.ToolbarBorderColor,
                StrokeShape = new RoundRectangle { CornerRadius = 8 },
                Padding = new Thickness(8),
            };
            Content = frame;
            ZIndex = 2;
        }

        protected SfPdfViewer Viewer { get; }

        protected View Body { set => frame.Content = value; }

        /// <summary>Shows the values of the selected annotation or of the current mode's settings.</summary>
        internal virtual void ShowCurrentValues() { }

        internal void SetLiquidGlassEffect(bool isEffectEnabled) => frame.Opacity = isEffectEnabled ? 0.92 : 1;

        internal virtual void DisposeItem() { }

        protected static View Swatches(Action<Color> picked)
        {
            var grid = new Grid { ColumnSpacing = 4, RowSpacing = 4 };
            const int columns = 7;
            for (int c = 0; c < columns; c++)
                grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(28)));
            for (int r = 0; r < (ColorGrid.Swatches.Length + columns - 1) / columns; r++)
                grid.RowDefinitions.Add(new RowDefinition(new GridLength(28)));
            for (int i = 0; i < ColorGrid.Swatches.Length; i++)
            {
                Color color = ColorGrid.Swatches[i];
                var swatch = new Border { BackgroundColor = color, Stroke = Colors.Gray, StrokeShape = new RoundRectangle { CornerRadius = 14 } };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (_, _) => picked(color);
                swatch.GestureRecognizers.Add(tap);
                grid.Add(swatch, i % columns, i / columns);
            }
            return grid;
        }

        protected static (View View, SfSlider Slider) LabelledSlider(string title, double minimum, double maximum, Func<double, string> format, Action<double> changed)
        {
            var value = new Label { WidthRequest = 48, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Center };
            var slider = new SfSlider { Minimum = minimum, Maximum = maximum, WidthRequest = 160 };
            slider.ValueChanged += (_, e) =>
            {
                value.Text = format(e.NewValue);
                changed(e.NewValue);
            };
            var row = new HorizontalStackLayout
            {
                Spacing = 8,
                Children = { new Label { Text = title, VerticalTextAlignment = TextAlignment.Center }, slider, value },
            };
            return (row, slider);
        }
    }

    /// <summary>Colours for the stroke (text markups, ink, sticky notes, lines, stamps).</summary>
    internal class ColorPalette : AnnotationPalette
    {
        internal ColorPalette(SfPdfViewer viewer) : base(viewer)
            => Body = Swatches(color => DesktopPalettes.SetColor(Viewer, color, fill: false));
    }

    /// <summary>Colours for the stroke and, on a second tab, the fill of closed shapes.</summary>
    internal class StrokeAndFillColorPalette : AnnotationPalette
    {
        private bool fill;

        internal StrokeAndFillColorPalette(SfPdfViewer viewer) : base(viewer)
        {
            var stroke = new Button { Text = SfPdfViewerResources.GetLocalizedString("Stroke") };
            var fillButton = new Button { Text = SfPdfViewerResources.GetLocalizedString("Fill") };
            stroke.Clicked += (_, _) => fill = false;
            fillButton.Clicked += (_, _) => fill = true;
            Body = new VerticalStackLayout
            {
                Spacing = 8,
                Children =
                {
                    new HorizontalStackLayout { Spacing = 8, Children = { stroke, fillButton } },
                    Swatches(color => DesktopPalettes.SetColor(Viewer, color, fill)),
                },
            };
        }
    }

    internal class ThicknessPalette : AnnotationPalette
    {
        private readonly SfSlider slider;

        internal ThicknessPalette(SfPdfViewer viewer) : base(viewer)
        {
            (View row, slider) = LabelledSlider(SfPdfViewerResources.GetLocalizedString("Thickness"), 1, 20, v => $"{Math.Round(v)}pt", v => DesktopPalettes.SetThickness(Viewer, (float)Math.Round(v)));
            Body = row;
        }

        internal override void ShowCurrentValues() => slider.Value = DesktopPalettes.Thickness(Viewer);
    }

    internal class OpacityPalette : AnnotationPalette
    {
        private readonly SfSlider slider;

        internal OpacityPalette(SfPdfViewer viewer) : base(viewer)
        {
            (View row, slider) = LabelledSlider(SfPdfViewerResources.GetLocalizedString("Opacity"), 0, 100, v => $"{Math.Round(v)}%", v => DesktopPalettes.SetOpacity(Viewer, (float)(v / 100)));
            Body = row;
        }

        internal override void ShowCurrentValues() => slider.Value = DesktopPalettes.Opacity(Viewer) * 100;
    }
}
