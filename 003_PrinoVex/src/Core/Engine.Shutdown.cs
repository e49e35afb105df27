/*
 * Shuts the engine and app down, either on request or remotely, and purges old report and backup
 * files. The flag-based ShutdownApp marks shutdown as started and closes any open modal popups. It
 * then either starts a database upload to FTP, whose completion is handled by
 * BrivevioFtp_OnCompleted, or goes straight to FinalTasks. The overload that takes
 * BrivevioFtpArguments picks a notification, may start an operating-system shutdown, and then
 * stops the engine.
 */
using PrinoVex.Helpers.Models;
using System.Diagnostics;
using Microsoft.Maui.Devices;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Interfaces;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace PrinoVex.Core;

internal partial class Engine
{
	private async Task ShutdownApp(bool UserRequested = true, bool runFromTimer = false, bool onlyCloseApp = true)
	{
		IContentPageBusyIndicator busyIndicator = App.Engine.CurrentPage as IContentPageBusyIndicator;
		this._ShutdownInitiated = true;
		// Popups are dismissed on the main thread, and the loop repeats until HasModalPopup
		// reports none left, so stacked popups are all closed.
		await MainThread.InvokeOnMainThreadAsync(delegate
		{
			while (Microsoft.Maui.Controls.Application.Current.HasModalPopup())
			{
				Microsoft.Maui.Controls.Application.Current.HideModalPopup();
			}
		});
		busyIndicator?.ShutDownMessages("Backup locatie ophalen...");
		BrivevioFtpArguments args = new BrivevioFtpArguments
		{
			UserRequested = UserRequested,
			RunFromTimer = runFromTimer,
			OnlyCloseApp = onlyCloseApp
		};
		// Only a valid database-backup FTP location leads to the upload path. Otherwise the same
		// arguments go directly to FinalTasks.
		if (await FtpSettings.IsValid(eFtpUploadLocation.DatabaseBackup))
		{
			busyIndicator?.ShutDownMessages("Start db backup...");
			BrivevioFtp brivevio_ftp = new BrivevioFtp(args);
			brivevio_ftp.OnCompleted += this.BrivevioFtp_OnCompleted;
			brivevio_ftp.SaveDbToFTP();
			// Returns without FinalTasks; the upload continues and BrivevioFtp_OnCompleted receives
			// the arguments.
			return;
		}
		await this.FinalTasks(args);
	}

	private async Task CloseApplication()
	{
		// Message-queue connections are ended before App.ShutDown is called. ShutdownApp is then
		// run as not user requested, run from timer, and not only closing the app.
		await this.MessageQueue.TerminateAllConnections();
		this.SyncClientStatusUpdate("Afsluiten...");
		App.ShutDown();
		await this.ShutdownApp(false, true, false);
	}

	private async Task ShutdownClient()
	{
		this._Log?.LogInformation("ShutdownClient requested through the message bus...");
		// Payment processors return here, before the LastStartupDate setting is written.
		if (this.IsPaymentProcessor)
		{
			this._Log?.LogInformation("Remote shutdown requested, payment processors are never to be shutdown from remote.");
			return;
		}
		// Stores DateTime.MinValue ticks as the last startup date before the other display types
		// are handled.
		await App.Engine.Database.SaveSetting(new Setting
		{
			Key = "LastStartupDate",
			Value = DateTime.MinValue.Ticks.ToString()
		}, false);
		if (this.IsCanteen)
		{
			this._Log?.LogInformation("Remote shutdown requested, canteen display will shutdown for power save mode...");
			await this.ShutdownApp(false, false, false);
		}
		else if (this.IsGunCageDisplay || this.IsAttendanceKiosk)
		{
			this._Log?.LogInformation("Remote shutdown requested for:{displaytype}, powering down...", new object[]
			{
				(this.IsAttendanceKiosk ? "AttendanceKiosk" : "") + (this.IsGunCageDisplay ? "GunCageDisplay" : "")
			});
			await this.ShutdownApp(false, false, false);
		}
		// This check runs after either shutdown branch above, whatever the display type.
		if (this.LoggedOnUser.CanteenManager)
		{
			this._Log?.LogInformation("Remote shutdown requested, though the workstation will remain operational.");
		}
	}
}

internal partial class Engine
{
    private async Task DeleteBackups()
    {
        // The message queue is suspended, followed by a half-second pause, before any file is
        // touched.
        await MessageQueue.Suspend(true);
        await Task.Delay(500);
        string PdfReportDirectory = Path.Combine(GetBrivevioPath, "PdfReports");
        FileInfo[] PdfReportFiles = Directory.CreateDirectory(PdfReportDirectory).GetFiles();

        for (int i = 0; i < PdfReportFiles.Length; i++)
        {
            FileInfo PdfReportFile = PdfReportFiles[i];

            try
            {
                // The cutoff is measured from StartupTime, not from the current clock. A file
                // created 181 days before startup is deleted, while one created 179 days before is
                // kept.
                if (PdfReportFile.CreationTime < App.Engine.StartupTime.AddDays(-180))
                {
                    PdfReportFile.Delete();
                }
            }
            catch (Exception ex)
            {
                _Log?.LogError(ex, $"Error deleting backup file during purge.");
            }
        }

        // This second pass covers every immediate subdirectory, including PdfReports again. It
        // reads only each directory's top-level files. The nested try blocks let one failing file
        // or directory be logged without stopping the rest.
        DirectoryInfo[] items = new DirectoryInfo(GetBrivevioPath).GetDirectories();
        for (int i = 0; i < items.Length; i++)
        {
            DirectoryInfo item = items[i];
            try
            {
                foreach (FileInfo file in item.GetFiles().Where(_ => _.CreationTime < App.Engine.StartupTime.AddDays(-180)))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception ex)
                    {
                        _Log?.LogError(ex, $"Error deleting backup file during purge.");
                    }
                }
            }
            catch (Exception ex)
            {
                _Log?.LogError(ex, $"Error deleting backup file during purge.");
            }
        }

        await ShutdownApp(false, false, false);
    }
}

internal partial class Engine
{
    public async Task ShutdownApp(BrivevioFtpArguments args)
    {
        // A workstation that gets a shutdown which is neither user requested nor only-close resets
        // _StartupTime and keeps running.
        if (App.Engine.IsWorkstation && !args.UserRequested && !args.OnlyCloseApp)
        {
            _StartupTime = DateTime.Now;
            return;
        }

        if (args.RunFromTimer)
        {
            MainThread.BeginInvokeOnMainThread(() => _ = App.ShowNotification("Rebooting for daily updates..."));
        }
        else
        {
            MainThread.BeginInvokeOnMainThread(() => _ = App.ShowNotification("Okay to stop..."));
        }

        // An operating-system shutdown using _ShutdownArguments is started only on Windows and
        // only when more than the app should close. It is launched before Stop and App.ShutDown
        // run.
        if (DeviceInfo.Platform == DevicePlatform.WinUI && !args.OnlyCloseApp)
        {
            Process.Start(new ProcessStartInfo("shutdown", _ShutdownArguments) { CreateNoWindow = true, UseShellExecute = false });
        }

        await Stop();
        App.ShutDown();
    }
}
