using Microsoft.Maui.Handlers;

namespace PrinoVex.Tests;

/// <summary>
/// Handlers for the views inside a control under test (attached with UiTestPlatform.Attach): a
/// layout or content view measures and arranges its children as a platform's layout would, other
/// views take no room.
/// </summary>
internal static class TreeLayout
{
    /// <summary>Gives every view inside the control, which has its handler, a handler in the control's context.</summary>
    public static void AttachTree(View control)
    {
        IMauiContext context = control.Handler?.MauiContext ?? throw new InvalidOperationException("attach the control first");
        Attach(control, context);
    }

    private static void Attach(IView view, IMauiContext context)
    {
        if (view.Handler is null && view is VisualElement element)
        {
            var handler = new TreeHandler();
            handler.SetMauiContext(context);
            element.Handler = handler;
        }
        if (view is Microsoft.Maui.ILayout layout)
            foreach (IView child in layout)
                Attach(child, context);
        else if (view is IContentView content && content.PresentedContent is { } presented)
            Attach(presented, context);
    }

    private sealed class TreeHandler() : ViewHandler<IView, object>(ViewMapper)
    {
        protected override object CreatePlatformView() => new();

        public override Size GetDesiredSize(double widthConstraint, double heightConstraint) =>
            VirtualView is ICrossPlatformLayout layout ? layout.CrossPlatformMeasure(widthConstraint, heightConstraint) : Size.Zero;

        public override void PlatformArrange(Rect frame)
        {
            if (VirtualView is ICrossPlatformLayout layout)
                layout.CrossPlatformArrange(new Rect(Point.Zero, frame.Size));
        }
    }
}

