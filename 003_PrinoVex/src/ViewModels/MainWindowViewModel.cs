/*
 * Holds the main window's title-bar state as toolkit-generated observable properties, plus a
 * static ShowToast that other view models pass as their message callback. ShowToast logs a cleaned
 * copy of the message right away, then shows the toast in a background task.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Core;
using Microsoft.Maui.Controls;
using System.Diagnostics;

namespace PrinoVex.ViewModels;

/// <summary>
/// ViewModel for the MainWindow.
/// </summary>
internal partial class MainWindowViewModel : ObservableObject
{
    #region IVariables
    [ObservableProperty]
    public bool showTitleBar;

    [ObservableProperty]
    public string title;

    [ObservableProperty]
    public string subtitle;
    #endregion IVariables

    #region Methods

    /// <summary>
    /// Displays a transient notification toast.
    /// </summary>
    public static async Task ShowToast(string message, ToastDuration? duration = null)
    {
        // Line-break and italic tags are stripped only for the logged copy; the toast below keeps
        // italic tags and converts only line breaks.
        string printMessage = message.Replace("<br />", Environment.NewLine).Replace("<br>", Environment.NewLine).Replace("<i>", "").Replace("</i>", "");
        NewRelic.MAUI.Api.RecordCustomEvent($"Information toast: {printMessage}");
        Engine.WriteLog(printMessage);
        // The toast is not awaited, so the returned task completes before the toast appears, and
        // toast failures are only logged.
        _ = Task.Run(async () =>
        {
            try
            {
                // Length counts any tags: 15 characters gives Short, 150 gives Long, 250 gives
                // VeryLong.
                ToastDuration actualDuration = duration ?? (message.Length switch
                {
                    < 20 => ToastDuration.Short,
                    < 200 => ToastDuration.Long,
                    _ => ToastDuration.VeryLong
                });
                CancellationTokenSource cancellationTokenSource = new();
                await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    Engine.WriteLog($"Print Toast");
                    await Toast.Make(message.Replace("<br />", Environment.NewLine).Replace("<br>", Environment.NewLine), actualDuration).Show(cancellationTokenSource.Token);
                });
                cancellationTokenSource.Dispose();
            }
            catch (Exception ex)
            {
                // Handle any exceptions that may occur while showing the toast
                Engine.WriteLog($"Service could not be started 2: {ex.Message}");
                Debug.WriteLine($"Service could not be started 2: {ex.Message}");
            }
        });
    }
    #endregion Methods
}
