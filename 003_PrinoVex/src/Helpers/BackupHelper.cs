/*
 * Zips the database file from the user's Documents folder into an encrypted backup and hands it to
 * the mail engine as an attachment. The user gets an alert on the main thread for success or
 * failure, and the backup file is removed if sending fails.
 */
using PrinoVex.Core;
using PrinoVex.Send;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Helpers
{
    internal class BackupHelper
    {
        public static async Task SendBackup()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Path.Combine("Brivevio", "BrivevioAdmin.db3"));

            // Named as the restore page accepts it.
            string fileName = Path.Combine(Engine.GetBackupPath, "backup.brivevio");

            // Create a backup of our database
            FileEncryptionResponse response = await FileHelper.EncryptedZip(new[] { path }, fileName);

            // If our backup was created - Send it to the client
            if (response.Completed)
            {
                DbBackupHtmlMessage message = new();
                // The null-conditional call means that if the message has no attachment list, the
                // zip is not attached and no error is raised.
                message.Attachments?.Add(new Microsoft.Maui.ApplicationModel.Communication.EmailAttachment(response.FileName));
                message.Add(response);
                message.Subject = "Database backup";

                // A false result means the send failed, so the unsent backup is deleted rather
                // than left in the backup folder.
                if (!await new MailEngine().SendMessage(message, "", "Default mail client"))
                {
                    // UI calls must run on the main thread, and after the awaits above this code
                    // may be running on another thread.
                    MainThread.BeginInvokeOnMainThread(async () => await App.Page.DisplayAlertAsync("Error", $"De backup is NIET verstuurd naar uw e-mail...", "Probeer opnieuw"));

                    if (File.Exists(fileName))
                        File.Delete(fileName);
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () => await App.Page.DisplayAlertAsync("Backup verstuurd", $"De backup is verstuurd naar uw e-mail...", "Okay"));
                }
            }
            else
            {
                // Removes any partial output left behind by the failed encryption before logging.
                if (File.Exists(fileName))
                    File.Delete(fileName);
                App.Engine.Logger.LogInformation("Unable to create a backup of the database.");
            }
        }
    }
}
