using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Syncfusion.Maui.Core.Internals;
using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;

namespace PrinoVex.Tests;

/// <summary>
/// The platform's part for control tests: a dispatcher that runs work at once, a handler without
/// a platform view (attaching it builds a control's layout) whose animations end at once, and
/// touches handed to a view.
/// </summary>
internal static class UiTestPlatform
{
    public static void UseImmediateDispatcher()
    {
        if (Dispatcher.GetForCurrentThread() == null)
            DispatcherProvider.SetCurrent(new ImmediateDispatcherProvider());
    }

    public static void Attach(VisualElement view)
    {
        UseImmediateDispatcher();
        var services = new ServiceCollection().AddSingleton<IAnimationManager>(new AnimationManager(new StoppedTicker()));
        var handler = new BareHandler();
        handler.SetMauiContext(new MauiContext(services.BuildServiceProvider()));
        view.Handler = handler;
    }

    public static void Layout(View view, double width, double height)
    {
        view.Measure(width, height);
        view.Arrange(new Rect(0, 0, width, height));
    }

    /// <summary>Presses and releases at a point of the view that listens.</summary>
    public static void Tap(IView listeningView, Point point)
    {
        listeningView.RaiseTouch(new PointerEventArgs(1, PointerActions.Pressed, PointerDeviceType.Touch, point));
        listeningView.RaiseTouch(new PointerEventArgs(1, PointerActions.Released, PointerDeviceType.Touch, point));
    }

    /// <summary>Taps a view that has tap gesture recognizers, as the platform's gesture handling raises them.</summary>
    public static void TapGestures(View view)
    {
        foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
            typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(tap, [view, null]);
    }

    private sealed class BareHandler() : ViewHandler<IView, object>(ViewMapper)
    {
        protected override object CreatePlatformView() => new();
    }

    // With the system's animations off, every animation jumps to its end.
    private sealed class StoppedTicker : ITicker
    {
        public bool IsRunning => false;

        public bool SystemEnabled => false;

        public int MaxFps { get; set; } = 60;

        public Action Fire { get; set; } = () => { };

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }

    private sealed class ImmediateDispatcherProvider : IDispatcherProvider
    {
        private readonly ImmediateDispatcher dispatcher = new();

        public IDispatcher GetForCurrentThread() => dispatcher;
    }

    private sealed class ImmediateDispatcher : IDispatcher
    {
        public bool IsDispatchRequired => false;

        public bool Dispatch(Action action)
        {
            action();
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action) => false;

        public IDispatcherTimer CreateTimer() => new IdleTimer();
    }

    // Timers never fire here: delayed work (animations, tooltip hiding) is not awaited by the tests.
    private sealed class IdleTimer : IDispatcherTimer
    {
        public TimeSpan Interval { get; set; }

        public bool IsRepeating { get; set; }

        public bool IsRunning { get; private set; }

        public event EventHandler? Tick
        {
            add { }
            remove { }
        }

        public void Start() => IsRunning = true;

        public void Stop() => IsRunning = false;
    }
}
