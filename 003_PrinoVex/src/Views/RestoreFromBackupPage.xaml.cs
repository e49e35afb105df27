/*
 * Restores the database from a backup file that the user picks, decrypts with two passwords and a
 * check value, then reports the result to whoever subscribed. The file browse button stores the
 * picked file in a shared field, and the restore button reads it later, so a file has to be picked
 * before a restore can run. A restore stops the database, decrypts the backup into the engine's
 * backup path and restarts the database. Only a completed restore raises the completion event,
 * which carries the user's stand-alone, gun cage and attendance kiosk choices.
 */
using PrinoVex.Database.Helpers;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Settings.Controls;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Views;

public partial class RestoreFromBackupPage : ContentPage
{
    public delegate void RestoreCompleted(RestoreFromBackupPage source, RestoreResultsArgs args);

    private readonly ILogger<RestoreFromBackupPage> _Log = App.Logger.CreateLogger<RestoreFromBackupPage>();
    private FileResult? _fileResult;
    /// <summary>
    /// Multicast list of completion handlers; it is null while nothing is subscribed.
    /// </summary>
    private RestoreCompleted? _restoreCompleted;

    readonly RestoreFromBackupPageViewModel pageViewModel;

    public RestoreFromBackupPage()
    {
        InitializeComponent();

        pageViewModel = new RestoreFromBackupPageViewModel();

        // The Shell back button is hidden and disabled, so leaving the page goes through the back
        // button handler, which pops to the root.
        BackButtonBehavior backButtonBehavior = new()
        {
            IsVisible = false,
            IsEnabled = false
        };

        Shell.SetBackButtonBehavior(this, backButtonBehavior);

        this.BindingContext = pageViewModel;
    }

    /// <summary>
    /// Delegate.Combine appends the handler, so handlers run in the order they were added, and a
    /// handler added twice runs twice.
    /// </summary>
    public void AddRestoreCompletedEvent(RestoreCompleted e) =>
        _restoreCompleted = (RestoreCompleted)Delegate.Combine(_restoreCompleted, e);

    /// <summary>
    /// Delegate.Remove drops the last matching entry and returns null once the list is empty.
    /// </summary>
    public void RemoveRestoreCompletedEvent(RestoreCompleted e) =>
        _restoreCompleted = (RestoreCompleted?)Delegate.Remove(_restoreCompleted, e);

    /// <summary>
    /// Both += and the public methods change the same list.
    /// </summary>
    public event RestoreCompleted OnRestoreCompleted
    {
        add => AddRestoreCompletedEvent(value);
        remove => RemoveRestoreCompletedEvent(value);
    }

    private async void ButtonFileBrowser_Clicked(object sender, EventArgs e)
    {
        try
        {
            var options = new PickOptions
            {
                PickerTitle = "Selecteer het BRIVEVIO backup bestand."
            };

            _fileResult = await PickAndShow(options);

            if (_fileResult != null)
            {
                pageViewModel.FileName = _fileResult.FileName;
            }
            else
            {
                // A cancelled or rejected pick leaves a non-null placeholder result, replacing any
                // file picked before.
                _fileResult = new FileResult(string.Empty);
            }
        }
        catch (Exception ex)
        {
            _Log.LogInformation("Error picking a file: " + ex.Message);
        }
    }

    private async void ButtonRestoreFile_Clicked(object sender, EventArgs e)
    {
        // This also covers a restore pressed before any pick, while the field is still null.
        if (string.IsNullOrWhiteSpace(_fileResult?.FileName))
        {
            await DisplayAlertAsync("Geen bestand geselecteerd", "Selecteer eerst het backup bestand door op de knop 'Selecteer backup bestand' te klikken.", "Okay");

            return;
        }

        // A blank password or check value ends the handler without a restore or a message.
        if (string.IsNullOrWhiteSpace(pageViewModel.Password1))
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(pageViewModel.Password2))
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(pageViewModel.Crc))
        {
            return;
        }

        // Trimming runs after the blank checks, so whitespace-only input has already been turned
        // away; the trimmed values are written back to the view model.
        pageViewModel.Password1 = pageViewModel.Password1.Trim();
        pageViewModel.Password2 = pageViewModel.Password2.Trim();
        pageViewModel.Crc = pageViewModel.Crc.Trim();

        try
        {
            // The database is stopped before decrypting so the backup can be written over its
            // files; it is restarted whether or not decryption completes.
            await App.Engine.StopDatabase(true);

            var response = await FileHelper.DecryptZip(_fileResult!.FullPath, Core.Engine.GetBackupPath, pageViewModel.Password1, pageViewModel.Password2, pageViewModel.Crc);
            await App.Engine.RestartDatabase();

            // Any error should have been through the dialogue box.
            if (!response.Completed)
            {
                // The alert is only queued on the main thread and the handler returns at once; the
                // log line is written after the alert is dismissed.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Restore failed", "Unable to restore the backup of the database. Error: " + response.ErrorMessage, "Okay");

                    _Log.LogInformation("Unable to restore the backup of the database. Error: " + response.ErrorMessage);
                });

                return;
            }
        }
        catch (Exception ex)
        {
            // A failure while stopping the database also lands here, and the file name is cleared,
            // so a new file must be picked before retrying.
            await App.Engine.RestartDatabase();
            _fileResult!.FileName = string.Empty;
            pageViewModel.FileName = _fileResult.FileName;

            await DisplayAlertAsync("Restore failed", "Unable to restore the backup of the database. Error: " + ex.Message, "Okay");

            return;
        }

        if (_restoreCompleted == null)
        {
            return;
        }

        // Each subscribed handler is called in turn with the same arguments.
        _restoreCompleted?.Invoke(source: this, args: new RestoreResultsArgs
        {
           Completed = true,
           IsStandAlone = pageViewModel.IsStandAlone, // Send the user's choice to the previous page to be saved to the databse.
           IsGunCage = pageViewModel.IsGunCage,
           IsAttendanceKiosk = pageViewModel.IsAttendanceKiosk
        });
    }

    private async void ButtonBack_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopToRootAsync();
    }

    /// <summary>
    /// Returns null for a cancelled pick, for a file whose name doesn't end in "brivevio", and
    /// after any exception, which is logged.
    /// </summary>
    public async Task<FileResult?> PickAndShow(PickOptions options)
    {
        try
        {
            var result = await FilePicker.PickAsync(options);

            if (result != null)
            {
                _Log.LogInformation("File Name: {file_name}", result.FileName);

                // Only files ending in "brivevio", in any letter case, are accepted; any other file
                // returns null, the same as a cancelled pick.
                if (!result.FileName.EndsWith("brivevio", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
        }

       return null;
    }

}
