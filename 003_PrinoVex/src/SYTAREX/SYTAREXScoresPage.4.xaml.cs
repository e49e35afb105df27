/*
 * Registers a shooter's attendance for today and publishes the yearly report as a PDF. Submit
 * checks for a record on the current date, saves a new one under a status type looked up by name,
 * and shows an alert on any failure. Print generates the current year's report, uploads it, keeps
 * a dated local copy, then raises OnClosePage and leaves the page.
 */
using System.IO;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.PdfReports;
using Microsoft.Extensions.Logging;

namespace PrinoVex.SYTAREX;

public partial class SytarexScoresPage : ContentPage, IDisposable
{
    public async Task OnSubmitButtonClicked(ShooterDataModel shooterDataModel)
    {
        try
        {
            var isRegistered = await App.Engine.Database.IsAttendanceRegistered(shooterDataModel.RowGuid, DateTime.Now.Date);

            // A record already saved for today ends the call, so a repeated submit on one day adds
            // nothing.
            if (isRegistered == true)
            {
                return;
            }

            var attendanceStatusType = await App.Engine.Database.GetAttendanceStatusTypeByName("Aanwezig");

            var attendance = new Attendance
            {
                EventDay = DateTime.Now.Date,
                ShooterRowGuid = shooterDataModel.RowGuid,
                StatusTypeRowGuid = attendanceStatusType.RowGuid,
            };

            var result = await App.Engine.Database.SaveAttendance(attendance, isClosingExistingAttendance: false);

            // A default ID means the save failed; it falls through to the throw, which leads to
            // the alert below.
            if (result.ID != default)
            {
                return;
            }

            throw new Exception("Attendance registration failed");
        }
        catch (Exception)
        {
            await DisplayAlertAsync(
                "Schutter niet aangemeld.",
                "Neem contact op met het bestuur of de beheerder; er is iets fout gegaan bij het aanmelden",
                "Okay");
        }
    }

    private async void OnPrintClicked(object? sender, EventArgs e)
    {
        try
        {
            var sytarexReport = new SytarexReport();
        
            var result = await sytarexReport.Generate(DateTime.Now.Year);

            _PageViewModel.BusyIndicatorTitle = "SYTAREX PDF uploaden";

            await UploadToFtpServer(result.FileFolderPath);

            // The copy overwrites a file of the same date, so a second print on one day replaces
            // the earlier PDF.
            File.Copy(result.FileFolderPath, Path.Combine(Core.Engine.GetPdfPath, "SYTAREX_" + DateTime.Now.Date.ToString("dd-MM-yyyy") + ".pdf"), true);
        
            OnClosePage?.Invoke(this, EventArgs.Empty);
        
            await Navigation.PopAsync();            
        }
        catch (Exception ex)
        {
            // Failures in generating, uploading or copying are only logged, and the page stays
            // open without an alert.
            _Log.LogError(ex, "SYTAREX report upload failed");
        }
    }
}
