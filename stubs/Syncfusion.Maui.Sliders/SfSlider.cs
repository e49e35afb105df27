// Stand-in for the vendor's slider (Syncfusion.Maui.Sliders.SfSlider), written from the PDF
// viewer's callers: MAUI's own Slider with the vendor's track and thumb styles, whose colours are
// handed on to the Slider's own. ValueChangeEnd is raised when a drag ends.
namespace Syncfusion.Maui.Sliders;

public class SliderTrackStyle
{
    public Brush? ActiveFill { get; set; }
    public Brush? InactiveFill { get; set; }
}

public class SliderThumbStyle
{
    public Brush? Fill { get; set; }
}

public partial class SliderThumbOverlayStyle
{
    public Brush? Fill { get; set; }
}

public partial class SfSlider : Slider
{
    private SliderTrackStyle? _trackStyle;
    private SliderThumbStyle? _thumbStyle;

    public SfSlider()
    {
        DragCompleted += (_, e) => ValueChangeEnd?.Invoke(this, e);
    }

    public event EventHandler? ValueChangeEnd;

    public SliderTrackStyle? TrackStyle
    {
        get => _trackStyle;
        set
        {
            _trackStyle = value;
            MinimumTrackColor = (value?.ActiveFill as SolidColorBrush)?.Color;
            MaximumTrackColor = (value?.InactiveFill as SolidColorBrush)?.Color;
        }
    }

    public SliderThumbStyle? ThumbStyle
    {
        get => _thumbStyle;
        set
        {
            _thumbStyle = value;
            ThumbColor = (value?.Fill as SolidColorBrush)?.Color;
        }
    }

    public SliderThumbOverlayStyle? ThumbOverlayStyle { get; set; }
}
