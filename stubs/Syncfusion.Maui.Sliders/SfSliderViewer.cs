// Members of the slider stand-in that the PDF viewer's palettes call: the radius of the ring shown
// round a pressed thumb (kept; MAUI's Slider draws no such ring) and Clear, which lets go of the
// handlers of ValueChangeEnd when a palette is disposed.
namespace Syncfusion.Maui.Sliders;

public partial class SliderThumbOverlayStyle
{
    public double Radius { get; set; }
}

public partial class SfSlider
{
    /// <summary>Lets go of the handlers of ValueChangeEnd.</summary>
    public void Clear() => ValueChangeEnd = null;
}
