// Stand-in for CommunityToolkit.Maui's toasts and snackbars: this machine shows no native
// notification, so a shown alert is written to the trace log.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Alerts;

public interface IToast
{
    string Text { get; }
    Task Show(CancellationToken token = default);
}

public class Toast : IToast
{
    public string Text { get; init; } = "";
    public ToastDuration Duration { get; init; }
    public double TextSize { get; init; }

    public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14)
        => new Toast { Text = message, Duration = duration, TextSize = textSize };

    public Task Show(CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        System.Diagnostics.Trace.WriteLine($"{GetType().Name}: {Text}");
        return Task.CompletedTask;
    }
}

public class Snackbar : Toast
{
    public static IToast Make(string message) => new Snackbar { Text = message };
}
