using Microsoft.Maui.Handlers;

namespace PrinoVex.Tests;

/// <summary>
/// Handlers for the views inside a control under test (attached with UiTestPlatform.Attach, or
/// shown in the host's window): a layout or content view measures and arranges its children as a
/// platform's layout would, a label takes the room of its text (at the Syncfusion.Maui.Core
/// stand-in's glyph metrics: 0.55 em by 1.2 em), other views take no room.
/// </summary>
internal static class TreeLayout
{
    /// <summary>
    /// Gives every view inside the control, which has its handler, a handler in the control's
    /// context (in place of the handlers the host gives the views a window shows, which lay nothing out).
    /// </summary>
    public static void AttachTree(View control)
    {
        IMauiContext context = control.Handler?.MauiContext ?? throw new InvalidOperationException("attach the control first");
        Attach(control, context, control);
    }

    private static void Attach(IView view, IMauiContext context, IView control)
    {
        if (view != control && view.Handler is not TreeHandler && view is VisualElement element)
        {
            var handler = new TreeHandler();
            handler.SetMauiContext(context);
            element.Handler = handler;
        }
        if (view is Microsoft.Maui.ILayout layout)
            foreach (IView child in layout)
                Attach(child, context, control);
        else if (view is IContentView content && content.PresentedContent is { } presented)
            Attach(presented, context, control);
    }

    private sealed class TreeHandler() : ViewHandler<IView, object>(ViewMapper)
    {
        protected override object CreatePlatformView() => new();

        public override Size GetDesiredSize(double widthConstraint, double heightConstraint) => VirtualView switch
        {
            ICrossPlatformLayout layout => layout.CrossPlatformMeasure(widthConstraint, heightConstraint),
            Label { Text.Length: > 0 } label => new Size(label.Text.Length * label.FontSize * 0.55, label.FontSize * 1.2),
            _ => Size.Zero,
        };

        public override void PlatformArrange(Rect frame)
        {
            if (VirtualView is ICrossPlatformLayout layout)
                layout.CrossPlatformArrange(new Rect(Point.Zero, frame.Size));
        }
    }
}

