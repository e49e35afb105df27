using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using SQLite;
using System.Security.Cryptography;
using System.Text.Json;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// Controleert of de database engine operationeel is door het uitvoeren
        /// van enkele verificatie handelingen, waaronder een nachtelijk snapshot
        /// van de database en het cleanen van oude logbestanden
        /// </summary>
        private async Task<bool> SanityCheck()
        {
            try
            {
                // Acts only when today's date is later than the date of LastBackupDate, so at most
                // once per new calendar day, and never when LogForUnitTest is set.
                async Task RollOverNewDay()
                {
                    if (DateTime.Now.Date > ShooterDatabaseManager.LastBackupDate.Date &&
                        AppSettings.Instance.LogForUnitTest == false)
                    {
                        await DatabaseRestore.RemoveBackupsForCurrentDay();
                        var copyResult = await DatabaseRestore.CreateLazyDailyBackups();
                        if (copyResult == false)
                        {
                            _ = new Syncfusion.Maui.Popup.SfPopup().ShowMessageBox("Backup", Lng.Astr("backupFailed"));
                        }
                        else
                        {
                            // LastBackupDate advances only on a successful backup, so a failed
                            // backup is tried again on the next check, while the cleanup below
                            // still runs either way.
                            ShooterDatabaseManager.LastBackupDate = DateTime.Now;
                        }
                        // Each history directory is pruned with its own retention period from
                        // AppSettings.
                        FileCleaner.DeleteOldFiles(DirectoryManager.HistoryLogDir, AppSettings.Instance.HistoryLogRetentionPeriod);
                        FileCleaner.DeleteOldFiles(DirectoryManager.ShooterHistoryDir, AppSettings.Instance.ShooterHistoryRetentionPeriod);
                        FileCleaner.DeleteOldFiles(DirectoryManager.SalesHistoryDir, AppSettings.Instance.SalesHistoryRetentionPeriod);
                        FileCleaner.DeleteOldFiles(DirectoryManager.EmailHistoryDir, AppSettings.Instance.EmailHistoryRetentionPeriod);
                        FileCleaner.DeleteOldFiles(DirectoryManager.FileSyncDir, AppSettings.Instance.FileSyncRetentionPeriod);
                        FileCleaner.DeleteOldFiles(DirectoryManager.ClosingHistoryDir, AppSettings.Instance.ClosingHistoryRetentionPeriod);
                        FileCleaner.DeleteOldFiles(DirectoryManager.MagazineHistoryDir, AppSettings.Instance.MagazineHistoryRetentionPeriod);
                    }
                }
                // Maintenance mode passes the check without any version or daily work.
                if (ShooterDatabaseManager.MaintenanceMode == true) return true;

                if (await IsCurrentVersion() == false)
                {
                    // Returning false after the upgrade makes Initialize stop before file sync and
                    // shooter history processing.
                    await HandleVersionUpgrade();
                    return false;
                }
                await RollOverNewDay();
                return true;

            }
            catch (Exception ex)
            {
                // Any exception is shown in full and counts as a failed check.
                _=new Syncfusion.Maui.Popup.SfPopup().ShowMessageBox("Sanity check exception", ex.ToString());
                return false;
            }
        }

        public async Task Initialize()
        {
            if (await CanConnect() == false)
            {
                // An early LastBackupDate makes the next daily roll-over treat the day after a
                // restore as new.
                ShooterDatabaseManager.LastBackupDate = new DateTime(2021, 1, 1);
                if (await DatabaseRestore.RestoreFromAutoBackup() == false)
                {
                    _ = new Syncfusion.Maui.Popup.SfPopup().ShowMessageBox("Backup", Lng.Astr("noBackupFound"));
                    ShooterDatabaseManager.TerminateApp();
                }
            }

            // Checked again because the restore may have run and the database may still not open.
            if (await CanConnect() == false)
            {
                _=new Syncfusion.Maui.Popup.SfPopup().ShowMessageBox("Error", "CannotConnectToDatabase");
                ShooterDatabaseManager.TerminateApp();
                return;
            }

            lock (transactionLock)
            {
                Db.Execute("PRAGMA kdf_iter = 128000;");
            }
            if (AppSettings.Instance.LogForUnitTest == false)
            {
                RegisterEventHandlers();
            }
            


            if (await SanityCheck() == false)
            {
                return;
            }


            ProcessFileSyncRecords();

            ShooterHistory.InstanceNull.Initialize();
        }
        void RegisterEventHandlers()
        {
            CurrentCard.CurrentSytarexCardChanged += this.CurrentCard_CurrentSytarexCardChanged;
            ShooterHistory.ShooterNameAtTimeOfSaleChanged += this.ShooterHistory_ShooterNameAtTimeOfSaleChanged;
            LogginService.Instance.LogHmacVerificationFailed += Instance_LogHmacVerificationFailed;
        }
    }
}
