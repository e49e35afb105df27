using PrinoVex.Helpers;
using PrinoVex.Helpers.Models;

namespace PrinoVex.Core;

/// <summary>
/// The backup folders, and closing and reopening the database around a backup or a restore
/// (BrivevioFtp, BackupHelper, RestoreFromBackupPage); the end of the FTP backup at shutdown.
/// </summary>
internal partial class Engine
{
    public static string GetBackupPath => Directory.CreateDirectory(Path.Combine(GetBrivevioPath, "Backup")).FullName;

    public static string GetBrivevioLogPath => Directory.CreateDirectory(Path.Combine(GetBrivevioPath, "Logging")).FullName;

    /// <summary>
    /// Closes the database so its file can be copied or replaced. With lockoutForBackup the
    /// lock stays held (other callers get the temp database) until RestartDatabase.
    /// </summary>
    public async Task StopDatabase(bool lockoutForBackup)
    {
        if (lockoutForBackup)
        {
            await LockDbForBackup();
            return;
        }
        await LockDb();
        try
        {
            _Database?.Dispose();
            _Database = null;
        }
        finally
        {
            UnlockDb();
        }
    }

    /// <summary>
    /// Lifts the backup lockout and opens the database file again (a restored file may be of an
    /// older version: its start brings the tables up to date).
    /// </summary>
    public async Task RestartDatabase()
    {
        if (LockoutDbForBackup)
            ReleaseDbForBackup();
        InstantiateNew();
        if (_Database != null)
            await _Database.StartDatabase();
    }

    /// <summary>
    /// The FTP backup started at shutdown has ended: the shutdown goes on with its arguments.
    /// </summary>
    private async void BrivevioFtp_OnCompleted(BrivevioFtp source, BrivevioFtpArguments args) => await FinalTasks(args);

    private Task FinalTasks(BrivevioFtpArguments args) => ShutdownApp(args);
}

internal partial class Engine
{
    /// <summary>
    /// The page the main window shows (its navigation's top page).
    /// </summary>
    public Page? CurrentPage => (App.Page as NavigationPage)?.CurrentPage;
}

/// <summary>
/// The modal pages over the main window, which the shutdown closes before it backs up.
/// </summary>
internal static class ApplicationModalExtensions
{
    public static bool HasModalPopup(this Application application) =>
        application.Windows.Count > 0 && application.Windows[0].Page?.Navigation.ModalStack.Count > 0;

    public static void HideModalPopup(this Application application) =>
        application.Windows[0].Page!.Navigation.PopModalAsync(false).Forget();
}
