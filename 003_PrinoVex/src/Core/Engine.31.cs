using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Interfaces;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace PrinoVex.Core;

internal partial class Engine
{
	/// <summary>
	/// Ends the app, first backing up the database to FTP when a valid backup location is set;
	/// otherwise runs the final tasks directly with the same arguments.
	/// </summary>
	private async Task ShutdownApp(bool UserRequested = true, bool runFromTimer = false, bool onlyCloseApp = true)
	{
		IContentPageBusyIndicator busyIndicator = App.Engine.CurrentPage as IContentPageBusyIndicator;
		// Set before any await, so the shutdown is flagged while popups close and the backup runs.
		this._ShutdownInitiated = true;
		await MainThread.InvokeOnMainThreadAsync(delegate
		{
			// Loops because one popup can sit on another; one hide call may leave a modal showing.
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
		await this.MessageQueue.TerminateAllConnections();
		this.SyncClientStatusUpdate("Afsluiten...");
		App.ShutdownApplication();
		// Passes runFromTimer true with onlyCloseApp false, after message queue connections are
		// closed.
		await this.ShutdownApp(false, true, false);
	}

	private async Task ShutdownClient()
	{
		ILogger<Engine> logger = this._Log;
		if (logger != null)
		{
			LoggerExtensions.LogInformation(logger, "ShutdownClient requested through the message bus...");
		}
		// Stores DateTime.MinValue ticks as the last startup date before any display type is
		// handled.
		await App.Engine.Database.SaveSetting(new Setting
		{
			Key = "LastStartupDate",
			Value = DateTime.MinValue.Ticks.ToString()
		}, false);
		if (this.IsCanteen)
		{
			ILogger<Engine> logger3 = this._Log;
			if (logger3 != null)
			{
				LoggerExtensions.LogInformation(logger3, "Remote shutdown requested, canteen display will shutdown for power save mode...");
			}
			await this.ShutdownApp(false, false, false);
		}
		if (this.IsGunCageDisplay || this.IsAttendanceKiosk)
		{
			ILogger<Engine> logger2 = this._Log;
			if (logger2 != null)
			{
				LoggerExtensions.LogInformation(logger2, "Remote shutdown requested for:{displaytype}, powering down...", new object[]
				{
					(this.IsAttendanceKiosk ? "AttendanceKiosk" : "") + (this.IsGunCageDisplay ? "GunCageDisplay" : "")
				});
			}
			await this.ShutdownApp(false, false, false);
		}
		// The checks are not exclusive: a station flagged as canteen and payment processor still
		// has ShutdownApp called first.
		if (this.IsPaymentProcessor)
		{
			ILogger<Engine> logger3 = this._Log;
			if (logger3 != null)
			{
				LoggerExtensions.LogInformation(logger3, "Remote shutdown requested, payment processors are never to be shutdown from remote.");
			}
			return;
		}

		if (this.LoggedOnUser.CanteenManager)
		{
			ILogger<Engine> logger3 = this._Log;
			if (logger3 != null)
			{
				LoggerExtensions.LogInformation(logger3, "Remote shutdown requested, though the workstation will remain operational.");
			}
		}
	}
}
