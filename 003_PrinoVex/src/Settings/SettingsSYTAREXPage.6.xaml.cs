/*
 * Builds the SYTAREX PDF for the current year, uploads it, keeps a dated copy in the app's PDF
 * folder, then raises CloseEvent and leaves the page. The page view model's busy indicator is
 * shown while this runs. RegisterAttendance separately records a member as present for today at
 * most once.
 */
using Syncfusion.Maui.Inputs;
using Microsoft.Maui.Storage;
using FluentFTP;
using System.Text.Json;
using PrinoVex.Database.Models;
using PrinoVex.PdfReports;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Core;
using System.Threading.Tasks;
using System;
using Microsoft.Extensions.Logging;
using PrinoVex.Pages;
using System.IO;
using PrinoVex.SYTAREX;

namespace PrinoVex.Settings;

public partial class SettingsSYTAREXPage : ContentPage, IDisposable
{
	private async Task CreateSytarexFile(DateTime? filterDate, ShooterDataModel? shooterDataModel = null)
	{
		try
		{
			_PageViewModel.BusyIndicatorTitle = "SYTAREX PDF genereren";
			_PageViewModel.BusyIndicatorIsBusy = true;

			SytarexReport sytarexReport = new SytarexReport();
			PdfResult pdfResult = await sytarexReport.Generate(DateTime.Now.Year);

			_PageViewModel.BusyIndicatorTitle = "SYTAREX PDF uploaden";
			// The upload comes before the local copy, so a failed upload skips the copy, the close
			// event and the navigation.
			await UploadToFtpServer(pdfResult.FileFolderPath);
			var sourcePath = pdfResult.FileFolderPath;
			var targetFolder = Engine.GetPdfPath;
			// The date is formatted as zero-padded day-month-year. Because the copy below
			// overwrites, a second run on the same day replaces that day's file.
			var fileName = "SYTAREX_" + DateTime.Now.Date.ToString("dd-MM-yyyy") + ".pdf";
			var fullPath = System.IO.Path.Combine(targetFolder, fileName);
			File.Copy(sourcePath, fullPath, true);

			CloseEvent?.Invoke(this, EventArgs.Empty);

			await Navigation.PopAsync();
		}
		catch (Exception ex)
		{
			// Errors are only logged, and the page stays open.
			_Log.LogError(ex, "SYTAREX report upload failed");
		}
		finally
		{
			// This runs on success and on failure, so the busy indicator is always cleared.
			_PageViewModel.BusyIndicatorIsBusy = false;
		}
	}

	private async Task RegisterAttendance(ShooterDataModel shooterDataModel)
	{
		// Checking by member and today's date keeps attendance to one row per day.
		if (!await App.Engine.Database.IsAttendanceRegistered(shooterDataModel.RowGuid, DateTime.Now.Date))
		{
			await App.Engine.Database.SaveAttendance(new Attendance
			{
				MemberRowGuid = shooterDataModel.RowGuid,
				EntryDate = DateTime.Now,
				StatusTypeRowGuid = (await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld")).RowGuid
			}, false);
		}
	}
}
