// Stand-in for Syncfusion.Maui.Core.Internals (not served here): helpers the PDF viewer calls.
namespace Syncfusion.Maui.Core.Internals
{
    /// <summary>Where a toast message shows.</summary>
    public enum ToastPosition
    {
        Top,
        Center,
        Bottom,
    }

    /// <summary>Selection helpers; the viewer imports its members statically and calls none here.</summary>
    public static class SelectionManager
    {
    }

    public class ZoomEventArgs : EventArgs
    {
        public ZoomEventArgs(double zoomFactor) => ZoomFactor = zoomFactor;

        public double ZoomFactor { get; }
    }

    public static class BindingHelper
    {
        /// <summary>A binding on a path of the binding context (or of the source given); the getter and setter name the same path in typed form.</summary>
        public static BindingBase CreateBinding<TSource, TProperty>(string path, Func<TSource, TProperty> getter, Action<TSource, TProperty>? setter = null,
            BindingMode mode = BindingMode.Default, IValueConverter? converter = null, object? converterParameter = null, object? source = null)
            => new Binding(path, mode, converter, converterParameter, source: source);
    }
}
