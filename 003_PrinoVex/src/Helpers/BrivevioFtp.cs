/*
 * Makes end-of-day backups of the local database and of today's log, zips each one, and uploads
 * the zips to the FTP server described by FtpSettings. SaveDbToFTP runs the database step and then
 * the log step on a background task, then clears the busy text and raises OnCompleted. Each step
 * checks the FTP settings, builds a name from the device role, zips through FileHelper.QuickZip
 * and passes the zip path to UploadToFtpServer. Progress text goes to the current page when that
 * page implements IContentPageBusyIndicator.
 */
#nullable enable
using FluentFTP;
using Microsoft.Extensions.Logging;
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Helpers.Models;
using PrinoVex.Models;
using PrinoVex.Interfaces;
using Microsoft.Maui.Controls;

namespace PrinoVex.Helpers
{
    internal class BrivevioFtp
    {
        public delegate void CompletedHandler(BrivevioFtp source, BrivevioFtpArguments args);
        /// <summary>
        /// Raised only by the continuation in SaveDbToFTP, which does not run when the backup chain
        /// faults or is cancelled.
        /// </summary>
        public event CompletedHandler? OnCompleted;
        private readonly ILogger<BrivevioFtp> _Log = App.Engine.LogFactory.CreateLogger<BrivevioFtp>();
        /// <summary>
        /// Holds the backup-and-notify chain started by SaveDbToFTP and is replaced on each call.
        /// </summary>
        private Task? _FtpTask;
        /// <summary>
        /// Handed back to OnCompleted handlers exactly as given to the constructor.
        /// </summary>
        private readonly BrivevioFtpArguments _BrivevioFtpArguments;
        private FtpSettings _FtpSettings;

        public BrivevioFtp(BrivevioFtpArguments args)
        {
            _BrivevioFtpArguments = args;
            // Created once per instance, so every step of one run reads the same settings object.
            _FtpSettings = new FtpSettings(App.Engine.LogFactory.CreateLogger<FtpSettings>());
        }

        /// <summary>
        /// Backup van database en log uploaden, daarna event Completed raisen.
        /// </summary>
        public void SaveDbToFTP()
        {
            // The log backup starts only after the database backup has finished, whatever its
            // result. The booleans from both steps are discarded, so OnCompleted fires even when
            // neither upload succeeded.
            _FtpTask = Task.Run(async () =>
            {
                await StartDbBackup();
                await StartLogBackup();
            }).ContinueWith(_ =>
            {
                var page = (App.Page as NavigationPage)?.CurrentPage as IContentPageBusyIndicator;
                // An empty message clears the busy text on the current page, if that page supports
                // it.
                page?.ShutDownMessages(string.Empty);
                OnCompleted?.Invoke(this, _BrivevioFtpArguments);
            }, TaskContinuationOptions.RunContinuationsAsynchronously | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled);
        }

        /// <summary>
        /// Backup van de database maken en uploaden.
        /// </summary>
        public async Task<bool> StartDbBackup()
        {
            // Invalid FTP settings end the step before the database is stopped or any file is
            // written.
            if (!await _FtpSettings.IsValidForBackup())
                return false;

            var backupName = string.Empty;
            // Only the first matching role in this order names the backup, and the
            // payment-processor suffix is appended on its own. A gun cage that also processes
            // payments gives Gun_Cage_Payment_Processor, and a device with only the payment role
            // gives _Payment_Processor.
            if (App.Engine.IsAttendanceKiosk)
                backupName = "Attendance_Kiosk";
            else if (App.Engine.IsGunCage)
                backupName = "Gun_Cage";
            else if (App.Engine.IsCanteen)
                backupName = "Canteen";
            else if (App.Engine.IsWorkstation)
                backupName = "Workstation";
            else if (App.Engine.IsGunCageDisplay)
                backupName = "Gun_Cage_Display";
            if (App.Engine.IsPaymentProcessor)
                backupName += "_Payment_Processor";

            var page = (App.Page as NavigationPage)?.CurrentPage as IContentPageBusyIndicator;
            page?.ShutDownMessages("Backup gestart...");

            // With role "Canteen" the zip becomes BrivevioAdmin_EOD_Canteen.zip in the backup
            // folder, and the same name is reused every day, overwriting the previous remote copy.
            var result = await BackupDb("EOD_" + backupName);
            // A failed zip is logged and not uploaded. Otherwise the upload result becomes the
            // step's result.
            if (!result.Success)
            {
                _Log.LogError("Error during end of day backup: {message}", result.ErrorMessage);
                return false;
            }
            return await UploadToFtpServer(result.BackupDbPath);
        }

        /// <summary>
        /// Backup van het log bestand maken en uploaden.
        /// </summary>
        public async Task<bool> StartLogBackup()
        {
            if (!await _FtpSettings.IsValidForBackup())
                return false;

            // Uses the same role naming as StartDbBackup, so a device's database zip and log zip
            // carry the same suffix.
            var backupName = string.Empty;
            if (App.Engine.IsAttendanceKiosk)
                backupName = "Attendance_Kiosk";
            else if (App.Engine.IsGunCage)
                backupName = "Gun_Cage";
            else if (App.Engine.IsCanteen)
                backupName = "Canteen";
            else if (App.Engine.IsWorkstation)
                backupName = "Workstation";
            else if (App.Engine.IsGunCageDisplay)
                backupName = "Gun_Cage_Display";
            if (App.Engine.IsPaymentProcessor)
                backupName += "_Payment_Processor";

            var page = (App.Page as NavigationPage)?.CurrentPage as IContentPageBusyIndicator;
            page?.ShutDownMessages("Log backup gestart...");

            var result = await BackupLog("EOD_" + backupName);
            if (!result.Success)
            {
                _Log.LogError("Error during end of day log backup: {message}", result.ErrorMessage);
                return false;
            }

            var uploaded = await UploadToFtpServer(result.LogFilePath);
            // The local zip is deleted whether or not the upload succeeded. A failed delete makes
            // the step return false even after a successful upload.
            try
            {
                File.Delete(result.LogFilePath);
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "Error deleting local log backup file after FTP upload: {message}", result.LogFilePath);
                uploaded = false;
            }
            return uploaded;
        }

        /// <summary>
        /// Stop database, zip de database en herstart de database.
        /// </summary>
        private async Task<BackupDbResult> BackupDb(string backupName)
        {
            var result = new BackupDbResult();
            try
            {
                var page = (App.Page as NavigationPage)?.CurrentPage as IContentPageBusyIndicator;
                page?.ShutDownMessages("Stop database...");
                // The database is stopped so its file is not being written while it is zipped. The
                // finally block restarts it on every exit, including the early returns. Exceptions
                // outside the inner try, such as one from StopDatabase, reach the caller after the
                // restart.
                await App.Engine.StopDatabase(true);

                string BrivevioDatabasePath = Path.Combine(PrinoVex.Core.Engine.GetBrivevioPath, "BrivevioAdmin.db3");
                var fileName = Path.GetFileName(BrivevioDatabasePath);
                var dbFolder = Path.GetDirectoryName(BrivevioDatabasePath) ?? string.Empty;
                // An empty folder yields a failure with no error message, which StartDbBackup then
                // logs with an empty message.
                if (string.IsNullOrEmpty(dbFolder))
                    return new BackupDbResult()
                    {
                        Success = false
                    };

                try
                {
                    var backupFolder = PrinoVex.Core.Engine.GetBackupPath;
                    string[] databaseFiles = [BrivevioDatabasePath];
                    result.BackupDbPath = string.Empty;
                    // A missing database file returns with an empty path and without setting
                    // Success.
                    if (!File.Exists(BrivevioDatabasePath))
                        return result;

                    // The .db3 extension is replaced by an underscore, the backup name and .zip,
                    // and the zip is placed in the backup folder. A Workstation payment processor
                    // gets BrivevioAdmin_EOD_Workstation_Payment_Processor.zip.
                    result.BackupDbPath = Path.Combine(backupFolder, fileName.Replace(".db3", "_" + backupName + ".zip"));
                    page?.ShutDownMessages("ZIP database...");
                    result.Success = await FileHelper.QuickZip(databaseFiles, result.BackupDbPath);
                }
                catch (Exception ex)
                {
                    // Only zip failures are caught here. The message is copied to the result and
                    // the path is cleared.
                    _Log.LogError(ex, "");
                    result.ErrorMessage = ex.Message;
                    result.BackupDbPath = string.Empty;
                }
            }
            finally
            {
                await App.Engine.RestartDatabase();
            }
            return result;
        }

        /// <summary>
        /// Kopie van het log bestand van vandaag zippen.
        /// </summary>
        private async Task<BackupDbResult> BackupLog(string backupName)
        {
            var result = new BackupDbResult();
            var logFile = string.Empty;
            var page = (App.Page as NavigationPage)?.CurrentPage as IContentPageBusyIndicator;
            try
            {
                page?.ShutDownMessages("Get log file...");
                // Only today's log is taken, named by the local date in yyyyMMdd form. If that
                // file does not exist, the step fails with no error message.
                var sourceLogFile = Path.Combine(PrinoVex.Core.Engine.GetBrivevioLogPath, "BrivevioLog" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                if (!File.Exists(sourceLogFile))
                    return new BackupDbResult()
                    {
                        Success = false
                    };

                logFile = Path.Combine(PrinoVex.Core.Engine.GetBackupPath, "BrivevioLogMidFlight_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                // The live log is copied and the copy is zipped, so the zip step never opens the
                // live log file. Overwrite is allowed, so a leftover copy from an earlier run on
                // the same day is replaced.
                File.Copy(sourceLogFile, logFile, true);
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "Error copying log file for backup: {message}", logFile);
                return new BackupDbResult()
                {
                    Success = false
                };
            }

            try
            {
                string[] LogBackups = [logFile];
                // Unlike the database zip, the log zip is written into the log folder and has no
                // date in its name, for example BrivevioLog_EOD_Canteen.zip.
                result.LogFilePath = Path.Combine(PrinoVex.Core.Engine.GetBrivevioLogPath, "BrivevioLog_" + backupName + ".zip");
                if (page != null)
                    page.ShutDownMessages("ZIP log file...");
                result.Success = await FileHelper.QuickZip(LogBackups, result.LogFilePath);
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "Error during log backup: {message}", "");
                result.ErrorMessage = ex.Message;
                result.LogFilePath = string.Empty;
            }

            try
            {
                // The temporary copy is removed whether or not zipping succeeded. A failed delete
                // is logged but does not change the result.
                File.Delete(logFile);
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "Error deleting local log backup file after FTP upload: {message}", logFile);
            }
            return result;
        }

        /// <summary>
        /// Uploaden van een bestand naar de backup server.
        /// </summary>
        public async Task<bool> UploadToFtpServer(string fileFolderPath)
        {
            var status = FtpStatus.Failed;
            try
            {
                var page = (App.Page as NavigationPage)?.CurrentPage as IContentPageBusyIndicator;
                page?.ShutDownMessages("Opslaan backup...");
                var fileName = string.Empty;
                // On mobile and Mac Catalyst, paths are split at '/'; other platforms use the
                // platform separator. If no separator is found, LastIndexOf gives -1, so the whole
                // path becomes the file name.
                if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.MacCatalyst
                    || Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS
                    || Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.Android)
                {
                    fileName = fileFolderPath.Substring(fileFolderPath.LastIndexOf('/') + 1);
                }
                else
                {
                    fileName = fileFolderPath.Substring(fileFolderPath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                }
                string remoteFilePath;
                // This is plain concatenation, so FtpBackupLocation must already end with a
                // separator. For example, /backups/ plus BrivevioLog_EOD_Canteen.zip gives
                // /backups/BrivevioLog_EOD_Canteen.zip.
                remoteFilePath = _FtpSettings.FtpBackupLocation + fileName;
                if (_Log.IsEnabled(LogLevel.Information))
                {
                    _Log.LogInformation("Uploading SYTAREX PDF to FTP server: {FilePath}", remoteFilePath);
                }

                page?.ShutDownMessages("PDF versturen...");
                page?.ShutDownMessages("Connect...");
                var ftpClient = new AsyncFtpClient(_FtpSettings.FtpServer, _FtpSettings.Username, _FtpSettings.Password);
                // A null profile skips the upload entirely, leaving the status at Failed.
                var profile = await ftpClient.AutoConnect();

                if (profile != null)
                {
                    int attempt = 1;
                    // At most three upload attempts are made, stopping at the first Success. A
                    // thrown exception ends the loop at once through the catch below.
                    while (status != FtpStatus.Success && attempt <= 3)
                    {
                        var progress = new Progress<FtpProgress>(ftpProgress =>
                        {
                            // Progress is shown with two decimals, so 42.5 percent appears as
                            // 42.50.
                            page?.ShutDownMessages(ftpProgress.Progress.ToString("F2") + "% verstuurd...");
                        });

                        // An existing remote file is overwritten. Missing remote folders are not
                        // created (the false argument), and the upload is not verified.
                        status = await ftpClient.UploadFile(fileFolderPath, remoteFilePath, FtpRemoteExists.Overwrite, false, FtpVerify.None, progress);
                        attempt++;
                    }
                    if (_Log.IsEnabled(LogLevel.Information))
                    {
                        _Log.LogInformation("FTP upload ended with status: {Status}", status);
                    }
                    // Disconnect runs only when a profile was found, after the retries finish.
                    await ftpClient.Disconnect();
                    page?.ShutDownMessages("Backup klaar...");
                }
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "Error uploading SYTAREX report to FTP server");
                return false;
            }

            // Any status other than Success logs the same connection error and returns false,
            // whether the connection failed or all three uploads failed.
            if (status == FtpStatus.Success)
            {
                return true;
            }
            else
            {
                _Log.LogError("FTP connection failed. Unable to connect to FTP server with the provided settings.");
                return false;
            }
        }
    }
}
