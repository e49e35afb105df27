// Stand-in for Syncfusion.Maui.Core (not served here): touch and gesture listeners. A view keeps
// the listeners registered on it; the platform's part (or a test) hands pointer events to them
// through RaiseTouch, RaiseLongPress and RaiseDoubleTap.
using System.Runtime.CompilerServices;

namespace Syncfusion.Maui.Core.Internals
{
    public enum PointerActions
    {
        Pressed,
        Moved,
        Released,
        Cancelled,
        Entered,
        Exited,
    }

    public enum PointerDeviceType
    {
        Touch,
        Mouse,
        Stylus,
        Pen,
    }

    /// <summary>A pointer event at a point in the coordinates of the view that listens.</summary>
    public class PointerEventArgs
    {
        public PointerEventArgs(long pointerId, PointerActions action, PointerDeviceType deviceType, Point touchPoint)
        {
            PointerId = pointerId;
            Action = action;
            PointerDeviceType = deviceType;
            TouchPoint = touchPoint;
        }

        public long PointerId { get; }

        public PointerActions Action { get; }

        public PointerDeviceType PointerDeviceType { get; }

        public Point TouchPoint { get; }

        public bool Handled { get; set; }
    }

    public class LongPressEventArgs
    {
        public LongPressEventArgs(Point touchPoint) => TouchPoint = touchPoint;

        public Point TouchPoint { get; }
    }

    public class TapEventArgs
    {
        public TapEventArgs(Point tapPoint, int noOfTaps)
        {
            TapPoint = tapPoint;
            NoOfTaps = noOfTaps;
        }

        public Point TapPoint { get; }

        public int NoOfTaps { get; }
    }

    public enum KeyboardKey
    {
        None,
        Control,
        CommandSquareImage,
        Delete,
        PageUp,
        PageDown,
        Home,
        End,
        Add,
        Subtract,
        F,
        Y,
        Z,
    }

    public class KeyEventArgs
    {
        public KeyEventArgs(KeyboardKey key) => Key = key;

        public KeyboardKey Key { get; }

        public bool Handled { get; set; }
    }

    public interface ITouchListener
    {
        void OnTouch(PointerEventArgs e);
    }

    public interface IGestureListener
    {
    }

    public interface ILongPressGestureListener : IGestureListener
    {
        void OnLongPress(LongPressEventArgs e);
    }

    public interface IDoubleTapGestureListener : IGestureListener
    {
        void OnDoubleTap(TapEventArgs e);
    }

    public static class TouchListenerExtensions
    {
        private static readonly ConditionalWeakTable<IView, List<ITouchListener>> TouchListeners = new();
        private static readonly ConditionalWeakTable<IView, List<IGestureListener>> GestureListeners = new();

        public static void AddTouchListener(this IView view, ITouchListener listener)
        {
            var listeners = TouchListeners.GetOrCreateValue(view);
            if (!listeners.Contains(listener))
                listeners.Add(listener);
        }

        public static void RemoveTouchListener(this IView view, ITouchListener listener)
        {
            if (TouchListeners.TryGetValue(view, out var listeners))
                listeners.Remove(listener);
        }

        public static void ClearTouchListeners(this IView view)
        {
            if (TouchListeners.TryGetValue(view, out var listeners))
                listeners.Clear();
        }

        public static void AddGestureListener(this IView view, IGestureListener listener)
        {
            var listeners = GestureListeners.GetOrCreateValue(view);
            if (!listeners.Contains(listener))
                listeners.Add(listener);
        }

        public static void RemoveGestureListener(this IView view, IGestureListener listener)
        {
            if (GestureListeners.TryGetValue(view, out var listeners))
                listeners.Remove(listener);
        }

        /// <summary>The platform's part: hands a pointer event on the view to its touch listeners.</summary>
        public static void RaiseTouch(this IView view, PointerEventArgs e)
        {
            if (TouchListeners.TryGetValue(view, out var listeners))
                foreach (var listener in listeners.ToList())
                    listener.OnTouch(e);
        }

        /// <summary>The platform's part: hands a long press on the view to its long-press listeners.</summary>
        public static void RaiseLongPress(this IView view, LongPressEventArgs e)
        {
            if (GestureListeners.TryGetValue(view, out var listeners))
                foreach (var listener in listeners.OfType<ILongPressGestureListener>().ToList())
                    listener.OnLongPress(e);
        }

        /// <summary>The platform's part: hands a double tap on the view to its double-tap listeners.</summary>
        public static void RaiseDoubleTap(this IView view, TapEventArgs e)
        {
            if (GestureListeners.TryGetValue(view, out var listeners))
                foreach (var listener in listeners.OfType<IDoubleTapGestureListener>().ToList())
                    listener.OnDoubleTap(e);
        }
    }
}
