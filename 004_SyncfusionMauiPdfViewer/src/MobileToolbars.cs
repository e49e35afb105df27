// The mobile editing toolbars of each annotation kind (the shared SecondaryAnnotationToolbarView
// picks its icons by the kind), and the slider bar that sets thickness, opacity and text size.
using Syncfusion.Maui.Sliders;

namespace Syncfusion.Maui.PdfViewer
{
    internal class ArrowSecondaryAnnotationToolbarView : SecondaryAnnotationToolbarView
    {
        internal ArrowSecondaryAnnotationToolbarView(SfPdfViewer pdfViewer) : base(pdfViewer, "ArrowAnnotationToolbar") { }
    }

    internal class CircleSecondaryAnnotationToolbarView : SecondaryAnnotationToolbarView
    {
        internal CircleSecondaryAnnotationToolbarView(SfPdfViewer pdfViewer) : base(pdfViewer, "CircleAnnotationToolbar") { }
    }

    internal class EraserSecondaryAnnotationToolbarView : SecondaryAnnotationToolbarView
    {
        internal EraserSecondaryAnnotationToolbarView(SfPdfViewer pdfViewer) : base(pdfViewer, "EraserAnnotationToolbar") { }
    }

    internal class FreeTextSecondaryAnnotationToolbarView : SecondaryAnnotationToolbarView
    {
        internal FreeTextSecondaryAnnotationToolbarView(SfPdfViewer pdfViewer) : base(pdfViewer, "FreeTextAnnotationToolbar") { }
    }

    internal class HighlightAnnotationToolbarView : SecondaryAnnotationToolbarView
    {
        internal HighlightAnnotationToolbarView(SfPdfViewer pdfViewer) : base(pdfViewer, "HighlightAnnotationToolbar") { }
    }

    internal class InkSecondaryAnnotationToolbarView : SecondaryAnnotationToolbarView
    {
        internal InkSecondaryAnnotationToolbarView(SfPdfViewer pdfViewer) : base(pdfViewer, "InkAnnotationToolbar") { }
    }

    internal class LineSecondaryAnnotationToolbarView : SecondaryAnnotationToolbarView
    {
        internal LineSecondaryAnnotationToolbarView(SfPdfViewer pdfViewer) : base(pdfViewer, "LineAnnotationToolbar") { }
    }

    internal class PolygonSecondaryAnnotationToolbarView : SecondaryAnnotationToolbarView
    {
        internal PolygonSecondaryAnnotationToolbarView(SfPdfViewer pdfViewer) : base(pdfViewer, "PolygonAnnotationToolbar") { }
    }

    internal class PolylineSecondaryAnnotationToolbarView : SecondaryAnnotationToolbarView
    {
        internal PolylineSecondaryAnnotationToolbarView(SfPdfViewer pdfViewer) : base(pdfViewer, "PolylineAnnotationToolbar") { }
    }

    internal class RectangleSecondaryAnnotationToolbarView : SecondaryAnnotationToolbarView
    {
        internal RectangleSecondaryAnnotationToolbarView(SfPdfViewer pdfViewer) : base(pdfViewer, "RectangleAnnotationToolbar") { }
    }

    internal class SquigglyAnnotationToolbarView : SecondaryAnnotationToolbarView
    {
        internal SquigglyAnnotationToolbarView(SfPdfViewer pdfViewer) : base(pdfViewer, "SquigglyAnnotationToolbar") { }
    }

    internal class StampSecondaryAnnotationToolbarView : SecondaryAnnotationToolbarView
    {
        internal StampSecondaryAnnotationToolbarView(SfPdfViewer pdfViewer) : base(pdfViewer, "StampAnnotationToolbar") { }
    }

    internal class StickyNoteSecondaryAnnotationToolbarView : SecondaryAnnotationToolbarView
    {
        internal StickyNoteSecondaryAnnotationToolbarView(SfPdfViewer pdfViewer) : base(pdfViewer, "StickyNoteAnnotationToolbar") { }
    }

    internal class StrikeOutAnnotationToolbarView : SecondaryAnnotationToolbarView
    {
        internal StrikeOutAnnotationToolbarView(SfPdfViewer pdfViewer) : base(pdfViewer, "StrikeOutAnnotationToolbar") { }
    }

    internal class UnderlineAnnotationToolbarView : SecondaryAnnotationToolbarView
    {
        internal UnderlineAnnotationToolbarView(SfPdfViewer pdfViewer) : base(pdfViewer, "UnderlineAnnotationToolbar") { }
    }

    /// <summary>
    /// The slider bar above the mobile toolbars: it sets the thickness, the opacity (of the stroke
    /// or the fill) or the free text's size of the selected annotation, or else of the settings
    /// that annotations drawn in the current mode get.
    /// </summary>
    internal class SliderToolbarView : Toolbar
    {
        private readonly SfPdfViewer pdfViewer;
        private readonly SfSlider slider;
        private readonly Label valueLabel;
        private readonly Label titleLabel;
        private bool settingValues;

        internal SliderToolbarView(SfPdfViewer pdfViewer)
        {
            this.pdfViewer = pdfViewer;
            Name = "SliderToolbar";
            Items = new ToolbarItemCollection(this);
            titleLabel = new Label { VerticalTextAlignment = TextAlignment.Center, TextColor = pdfViewer.MobileToolbarTextColor, Margin = new Thickness(12, 0) };
            valueLabel = new Label { VerticalTextAlignment = TextAlignment.Center, TextColor = pdfViewer.MobileToolbarTextColor, WidthRequest = 56, HorizontalTextAlignment = TextAlignment.End, Margin = new Thickness(0, 0, 12, 0) };
            slider = new SfSlider { VerticalOptions = LayoutOptions.Center };
            slider.ValueChanged += Slider_ValueChanged;
            var grid = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
                Background = pdfViewer.MobileToolbarBackgroundColor,
                IsVisible = true,
            };
            grid.Add(titleLabel, 0);
            grid.Add(slider, 1);
            grid.Add(valueLabel, 2);
            FixedToolbarView = grid;
        }

        internal bool IsThicknessToolbarVisible { get; set; }

        internal bool IsTextSizeToolbarVisible { get; set; }

        /// <summary>Opacity of the fill (set when the fill colour palette was open).</summary>
        internal bool IsFillOpacityToolbarVisible { get; set; }

        /// <summary>Opacity of the stroke (set when the stroke colour palette was open).</summary>
        internal bool IsStrokeOpacityToolbarVisible { get; set; }

        internal bool IsFreeTextFontColorPalatteVisible { get; set; }

        internal bool IsFreetextFillColorChanging { get; set; }

        private SliderTarget Target => IsThicknessToolbarVisible ? SliderTarget.Thickness : IsTextSizeToolbarVisible ? SliderTarget.TextSize : SliderTarget.Opacity;

        /// <summary>Shows the value the slider changes, read from the selected annotation or the mode's settings.</summary>
        internal void SetSliderValues()
        {
            settingValues = true;
            switch (Target)
            {
                case SliderTarget.Thickness:
                    titleLabel.Text = SfPdfViewerResources.GetLocalizedString("Thickness");
                    slider.Minimum = 1;
                    slider.Maximum = 12;
                    slider.Value = Thickness;
                    break;
                case SliderTarget.TextSize:
                    titleLabel.Text = SfPdfViewerResources.GetLocalizedString("TextSize");
                    slider.Minimum = 6;
                    slider.Maximum = 72;
                    slider.Value = TextSize;
                    break;
                default:
                    titleLabel.Text = SfPdfViewerResources.GetLocalizedString("Opacity");
                    slider.Minimum = 0;
                    slider.Maximum = 100;
                    slider.Value = Opacity * 100;
                    break;
            }
            settingValues = false;
            ShowValue();
        }

        internal void DisposeItem() => slider.ValueChanged -= Slider_ValueChanged;

        private float Thickness => DesktopPalettes.Thickness(pdfViewer);

        private float TextSize => pdfViewer.SelectedAnnotation is FreeTextAnnotation freeText ? freeText.FontSize : pdfViewer.AnnotationSettings.FreeText.FontSize;

        private float Opacity => DesktopPalettes.Opacity(pdfViewer);

        private void Slider_ValueChanged(object? sender, ValueChangedEventArgs e)
        {
            ShowValue();
            if (settingValues)
                return;
            float value = (float)e.NewValue;
            switch (Target)
            {
                case SliderTarget.Thickness:
                    DesktopPalettes.SetThickness(pdfViewer, value);
                    break;
                case SliderTarget.TextSize:
                    if (pdfViewer.SelectedAnnotation is FreeTextAnnotation text) text.FontSize = value;
                    else pdfViewer.AnnotationSettings.FreeText.FontSize = value;
                    break;
                default:
                    DesktopPalettes.SetOpacity(pdfViewer, value / 100f);
                    break;
            }
        }

        private void ShowValue() => valueLabel.Text = Target switch
        {
            SliderTarget.Opacity => $"{Math.Round(slider.Value)}%",
            SliderTarget.TextSize => $"{Math.Round(slider.Value)}pt",
            _ => $"{Math.Round(slider.Value, 1)}pt",
        };

        private enum SliderTarget { Thickness, Opacity, TextSize }
    }
}
