/*
 * Purges before start by awaiting three clearing steps in order and then shutting the database
 * down; backup files are deleted one by one, so a failure is logged and skipped.
 */
using Microsoft.Extensions.Logging;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        private async Task PurgeBeforeStart()
        {
            await ClearBackupDirectory();
            await ClearPrintTemplatesDirectory();
            await ClearWorkDirectory();

            await Database.ShutDown();
        }

        private async Task ClearBackupDirectory()
        {
            string filePath = System.IO.Path.Combine(GetBrivevioPath, "Backup");
            // CreateDirectory makes the folder if it is missing, so GetFiles returns an empty
            // array instead of throwing; only top-level files are listed.
            var files = Directory.CreateDirectory(filePath).GetFiles();
            for (int index = 0; index < files.Length; index++)
            {
                try
                {
                    var file = files[index];
                    file.Delete();
                }
                catch (System.Exception ex)
                {
                    _Log?.LogError(ex, "Error deleting backup file during purge.");
                }
            }
        }
    }
}
