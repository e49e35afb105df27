/*
 * Clears leftover files from three working folders under GetBrivevioPath before start, and takes
 * the database out of use for a backup. The purge creates each folder if absent, then deletes its
 * files one at a time, logging and skipping any that fail. LockDbForBackup is undone by
 * ReleaseDbForBackup, which clears the lockout flag and calls UnlockDb.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading.Tasks;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        /// <summary>
        /// Contains no await, so it runs synchronously and returns an already completed task.
        /// </summary>
        public async Task PurgeBeforeStart()
        {
            try
            {
                // CreateDirectory returns the existing folder when present, so these folders
                // always exist after this point, even if empty.
                DirectoryInfo _imagesDir = Directory.CreateDirectory(Path.Combine(GetBrivevioPath, "images"));
                DirectoryInfo _tempDir = Directory.CreateDirectory(Path.Combine(GetBrivevioPath, "temp"));
                DirectoryInfo _loggingDir = Directory.CreateDirectory(Path.Combine(GetBrivevioPath, "Logging"));

                FileInfo[] imageFiles = _imagesDir.GetFiles();
                for (int i = 0; i < imageFiles.Length; i++)
                {
                    FileInfo img = imageFiles[i];
                    // Each deletion has its own try, so one locked file does not stop the rest of
                    // the loop.
                    try
                    {
                        img.Delete();
                        continue;
                    }
                    catch (Exception ex)
                    {
                        _Log?.LogError(ex, "Error deleting image file during purge.", Array.Empty<object>());
                        continue;
                    }
                }
                FileInfo[] tempFiles = _tempDir.GetFiles();
                for (int i = 0; i < tempFiles.Length; i++)
                {
                    FileInfo temp = tempFiles[i];
                    try
                    {
                        temp.Delete();
                        continue;
                    }
                    catch (Exception ex)
                    {
                        _Log?.LogError(ex, "Error deleting temp file during purge.", Array.Empty<object>());
                        continue;
                    }
                }
                // Only .zip files in Logging are removed; any other log files stay.
                FileInfo[] logFiles = _loggingDir.GetFiles("*.zip");
                for (int i = 0; i < logFiles.Length; i++)
                {
                    FileInfo log = logFiles[i];
                    try
                    {
                        log.Delete();
                        continue;
                    }
                    catch (Exception ex)
                    {
                        _Log?.LogError(ex, "Error deleting logging file during purge.", Array.Empty<object>());
                        continue;
                    }
                }
                _Log?.LogInformation("Purge before start completed.", Array.Empty<object>());
            }
            catch (Exception ex)
            {
                _Log?.LogError(ex, "Error during purge before start.", Array.Empty<object>());
            }
        }
        public async Task LockDbForBackup()
        {
            await LockDb();
            // The flag is set only after LockDb has completed.
            LockoutDbForBackup = true;
            if (_Database != null)
            {
                _Database.Dispose();
                _Database = null;
                // Forcing collection and waiting for finalizers lets unreachable objects release
                // any handles they still hold before the backup proceeds.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        public void ReleaseDbForBackup()
        {
            // _Database stays null here; the flag is cleared before UnlockDb runs.
            LockoutDbForBackup = false;
            UnlockDb();
        }
    }
}
