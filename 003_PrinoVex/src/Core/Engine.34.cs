using PrinoVex.Printers;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading.Tasks;
namespace PrinoVex.Core
{
	internal partial class Engine
	{
		// Runs at program start: loads printer settings, schedules label-queue
		// processing, and starts the background task that ensures an
		// encryption key exists and Mollie settings are loaded.
		public async Task DatabaseOpen()
		{
			try
			{
				await LoadPrinterSettings();
				// 5 seconds = 5000 ms.
				int clock = (int)TimeSpan.FromSeconds(5).TotalMilliseconds;
				_messageQueue = new LabelPrintQueue(true, clock);
				_LabelPrinter.AddProcessingMethod(ProcessLabelQueueNext);
				_LabelPrinter.Processing(5000);
                // Fire-and-forget: DatabaseOpen returns before the key and Mollie settings are
                // loaded, and exceptions in this task bypass the catch below.
                _ = Task.Run(async () =>
				{
                    //Als de key er niet is dan hier aanmaken en tevens de Mollie settings laden
                    await InitializeLabelPrinter();
					// -1 means no key has been loaded yet.
					if (GetEncryptionKey == -1)
						GetEncryptionKey = await GetKey();
					await LoadMollieSettings();
				});
			}
			catch(Exception ex)
			{
				_Log.LogError(ex, "fout");
				throw;
			}
		}
		public async Task DatabaseClose()
		{
			_60SecondCycle.Cancel();
			_CtsEmailService.Cancel();
			_InternetCheck?.Dispose();
			if (!IsStandAlone && _messageQueue != null)
				await _messageQueue.Suspend(true);
			_LabelPrinter?.Stop();
			await StopDatabase(false);
		}
		public async Task<bool> BuildTempDatabase()
		{
			if (Database == null)
				await LockDb();

			// Keeps the caller's lockout state: if a backup already held the lockout, it stays set
			// and the database is not unlocked here.
			bool lockoutDbForBackup = LockoutDbForBackup;
			LockoutDbForBackup = true;

			try
			{
				try
				{
					await _Database.ShutDown();

					_Database?.Dispose();
					_Database = null;
					// Forces finalizers of unreachable objects to run so any remaining file
					// handles are released before the temp file is deleted.
					System.GC.Collect();
					System.GC.WaitForPendingFinalizers();

					string filePathName = Path.Combine(GetBrivevioPath, "BrivevioAdmin_temp.db3");
					try
					{
						// A failed delete is only logged; the method still returns true.
						File.Delete(filePathName);
					}
					catch (Exception ex)
					{
						_Log?.LogError(ex, "Error deleting temporary database file");
					}

					LockoutDbForBackup = lockoutDbForBackup;
				}
				catch (Exception ex)
				{
					_Log?.LogError(ex, "");
				}
			}
			finally
			{
				if (!lockoutDbForBackup)
					UnlockDb();
			}

			return true;
		}
	}
}
