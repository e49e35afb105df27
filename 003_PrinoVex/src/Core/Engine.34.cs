/*
 * Starts and stops the engine's database and label printing. DatabaseOpen loads printer settings,
 * builds the label queue, starts queue processing and leaves key and Mollie setup to a background
 * task. DatabaseClose stops the timers, services, queue and printer before stopping the database.
 * BuildTempDatabase shuts down and releases the open database, then deletes the temporary database
 * file while the backup lockout flag is raised. The startup message handler drains the shared
 * _messageQueue; on StartScreenInitialized it opens the database, starts background services and
 * timers, then raises OnEngineStarted.
 */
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
				// Five seconds gives 5000 ms, the same interval passed to Processing below.
				int clock = (int)TimeSpan.FromSeconds(5).TotalMilliseconds;
				// Each call to DatabaseOpen replaces the queue, which DatabaseClose and the
				// startup handler also use.
				_messageQueue = new LabelPrintQueue(true, clock);
				// The handler is registered before Processing starts, so the first cycle already
				// has it.
				_LabelPrinter.AddProcessingMethod(ProcessLabelQueueNext);
				_LabelPrinter.Processing(5000);
                // Not awaited: DatabaseOpen returns before the key and Mollie settings are ready,
                // and exceptions in this task do not reach the catch below.
                _ = Task.Run(async () =>
				{
                    //Als de key er niet is dan hier aanmaken en tevens de Mollie settings laden
                    await InitializeLabelPrinter();
					// A value of -1 means no key is held yet, so GetKey is only called then.
					if (GetEncryptionKey == -1)
						GetEncryptionKey = await GetKey();
					await LoadMollieSettings();
				});
			}
			catch(Exception ex)
			{
				_Log.LogError(ex, "fout");
				// Rethrown after logging so the caller still sees the failure.
				throw;
			}
		}
		public async Task DatabaseClose()
		{
			// Periodic work and the email service are cancelled first so they stop before the
			// database does.
			_60SecondCycle.Cancel();
			_CtsEmailService.Cancel();
			_InternetCheck?.Dispose();
			// The queue is suspended only when not standalone and a queue exists.
			if (!IsStandAlone && _messageQueue != null)
				await _messageQueue.Suspend(true);
			_LabelPrinter?.Stop();
			// The database stops last, after everything that uses it has stopped.
			await StopDatabase(false);
		}
		public async Task<bool> BuildTempDatabase()
		{
			if (Database == null)
				await LockDb();

			// The previous lockout value is kept so it can be restored, and so the finally unlocks
			// only when no lockout was already in place.
			bool lockoutDbForBackup = LockoutDbForBackup;
			LockoutDbForBackup = true;

			try
			{
				try
				{
					await _Database.ShutDown();

					_Database?.Dispose();
					_Database = null;
					// Forcing collection and finalization lets disposed objects release their file
					// handles before the delete.
					System.GC.Collect();
					System.GC.WaitForPendingFinalizers();

					string filePathName = Path.Combine(GetBrivevioPath, "BrivevioAdmin_temp.db3");
					try
					{
						// A failed delete is logged and does not stop the method.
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
				// When the flag was already true on entry, the lock is left for the outer holder
				// to release.
				if (!lockoutDbForBackup)
					UnlockDb();
			}

			// Returns true whatever happened inside.
			return true;
		}

		/// <summary>
		/// Method to process incoming messages from our message queue.
		/// This will trigger our start up methods to coordinate
		/// event handling.
		/// </summary>
		private void ProcessStartupQueueOnMessageReceived()
		{
		    // Handles messages one after another until the queue reports empty or a read fails,
		    // then returns.
		    while (true)
		    {
		        Message message = null;

		        try
		        {
		            message = _messageQueue.GetMessage();
		            _Log.LogInformation("startup method call receieved. info: function: '{method}' | success: '{sucess}'", message.Method, message.ProcessResult == ProcessResult.Success);
		        }
		        catch (Exception ex)
		        {
		            // The "queue_is_empty" message is the normal end of the queue; any other read
		            // error is logged first.
		            if (!ex.Message.Equals("queue_is_empty"))
		            {
		                _Log.LogError($"unable to retrieve startup message. error: '{ex.Message}'");
		                return;
		            }
		            else
		            {
		                return;
		            }
		        }

		        // Only StartScreenInitialized has a case; other methods are read and ignored.
		        switch (message.Method)
		        {
		            case MethodCall.StartScreenInitialized:
		                {
		                    // Verify required file/folder exists
		                    VerifyPdfLogExportFolderExist();

		                    // Verify backup folder exists
		                    VerifyBackupFolderExist();

		                    // Verify MIDI file got deployed to take client care of.
		                    VerifyMidiFileDeployed();

		                    string dbFileName = this._DbSecurity.GetDbUserFile();

		                    try
		                    {
		                        // The database engine is created and its status event is forwarded
		                        // while the database lock is held.
		                        using (_SemaphoreSlim_DbLock.Lock())
		                        {
		                            this._Database = new DatabaseEngine(dbFileName, this.DatabasePassword);
		                            this._Database.StatusMessageChanged += (sender, e)
		                                => OnDbStatusMessageChanged?.Invoke(sender, e);
		                        }

		                        this._Log.LogInformation($"database connected. info: file: '{dbFileName}'");
		                        _Log.LogInformation($"database time: '{this._Database.GetUtc().ToLocalTime()}'");

		                    }
		                    catch (Exception ex)
		                    {
		                        // On a failed connection OnEngineStarted is still raised, and the
		                        // rest of the startup steps are skipped.
		                        this._Log.LogColor(ex, $"database connection is FAIL. error: '{ex.Message}'");
		                        this.OnEngineStarted.Invoke(this, new EventArgs());
		                        return;
		                    }

		                    // Table checks and duplicate cleanup run in the background; their
		                    // errors are only logged.
		                    Task.Run(async () =>
		                    {
		                        try
		                        {
		                            await VerifyDatabaseTransactionTablesAsync();

		                            await this._Database.RemoveDuplicateCompletedVariableCostRecordAsync();
		                        }
		                        catch (Exception ex)
		                        {
		                            this._Log.LogColor(ex, ex);
		                        }
		                    }).ConfigureAwait(false);

		                    // Attendance kiosks start neither the printer manager nor the email
		                    // service.
		                    if (this._isAttendanceKiosk == false)
		                    {
		                        try
		                        {
		                            Task.Run(async () =>
		                            {
		                                await InitializePrinterManagerAsync().ConfigureAwait(false);

		                                await StartEmailServiceAsync().ConfigureAwait(false);
		                            }).ConfigureAwait(false);

		                        }
		                        catch (Exception ex)
		                        {
		                            this._Log.LogError(ex.Message);
		                        }
		                    }

		                    if (this._IsPaymentProcessor == true)
		                    {
		                        try
		                        {
		                            this._Log.LogInformation("attempting to initialize mollie switchboard...");

		                            // The Mollie setup passes only when the configured sender
		                            // address contains this domain; otherwise the exception is
		                            // logged.
		                            if (!this._emailService.Sender_Email.Contains("club-mail.example"))
		                            {
		                                throw new Exception($"Mollie Switchboard initialization FAIL. error: 'Settings failed profile check.'");
		                            }
		                        }
		                        catch (Exception ex)
		                        {
		                            this._Log.LogError($"mollie switchboard initialized FAIL. error: '{ex.Message}'");
		                        }
		                    }
		                    else
		                    {
		                        this._Log.LogInformation("mollie switchboard initialized SKIPPED. info: 'This is not a payment processor client'");
		                    }

		                    try
		                    {
		                        this.VerifyInternetConnectivity();
		                    }
		                    catch (Exception ex)
		                    {

		                    }

		                    // Start our periodic timers:
		                    StartHeartbeatTimer();
		                    // Timers start only after the database is connected, and
		                    // OnEngineStarted is raised after them.
		                    Start60SecondTimer();

		                    // Going
		                    this.OnEngineStarted.Invoke(this, new EventArgs());

		                    // Leaves the switch only, so the loop goes on to the next message.
		                    break;
		                }
		        }
		    }
		}
	}
}
