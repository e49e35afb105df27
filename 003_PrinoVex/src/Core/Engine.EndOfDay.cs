using Microsoft.Extensions.Logging;
using PrinoVex.Database.Models;
using PrinoVex.Send;
using Syncfusion.Pdf;

namespace PrinoVex.Core;

/// <summary>
/// Closing the day (Engine.Init.cs and Engine.DaySecEnd.cs, the one-minute cycle): the role's closing routine, the day's
/// data, the reports of the day in one file.
/// </summary>
internal partial class Engine
{
    private async Task CheckForEndOfDayAsync()
    {
        try
        {
            // The 60-second cycle is cancelled during the check and always re-armed in the finally
            // block, even when the check throws.
            _60SecondCycle.Cancel();
            _StartupTime = await ValidateStartupTime(_StartupTime);

            var lastStartupSetting = await App.Engine.Database.LoadSetting("LastStartupDate");
            // An empty RowGuid means the setting has never been stored; only the startup date is
            // recorded on first run.
            if (Guid.Empty == lastStartupSetting.RowGuid)
            {
                await App.Engine.Database.SaveSetting(new Setting { Key = "LastStartupDate", Value = _StartupTime.Ticks.ToString() }, false);
                return;
            }

            // The stored value holds ticks since DateTime.MinValue, so it is rebuilt onto a
            // default DateTime.
            var lastStartupDate = new DateTime().AddTicks(long.Parse(lastStartupSetting.Value));
            // End-of-day runs only when a real earlier date differs from today; on that path
            // ProcessEndOfDayAsync rewrites the stored date.
            if (lastStartupDate.Date != DateTime.MinValue.Date && lastStartupDate.Date != DateTime.Now.Date)
            {
                await ProcessEndOfDayAsync();
            }
            else
            {
                await App.Engine.Database.SaveSetting(new Setting { Key = "LastStartupDate", Value = _StartupTime.Ticks.ToString() }, false);
            }
        }
        catch (Exception ex)
        {
            _Log?.LogError(ex, "Error checking for end of day.");
        }
        finally
        {
            _60SecondCycle.SetDelay(60000);
        }
    }

    /// <summary>
    /// A start time that was never set (the engine made without one) is the time of this check.
    /// </summary>
    private Task<DateTime> ValidateStartupTime(DateTime startupTime) =>
        Task.FromResult(startupTime == DateTime.MinValue ? DateTime.Now : startupTime);

    /// <summary>
    /// The day of the last start has passed: today becomes the last start (so the day is closed
    /// once), then that day is closed as the timer closes it.
    /// </summary>
    private async Task ProcessEndOfDayAsync()
    {
        DateTime reportingDate = new DateTime().AddTicks(long.Parse((await Database.LoadSetting("LastStartupDate")).Value));
        await Database.SaveSetting(new Setting { Key = "LastStartupDate", Value = DateTime.Now.Ticks.ToString() }, false);
        await EndOfDay(reportingDate, true, false);
    }

    /// <summary>
    /// The canteen closes its day (its reports are printed before: Canteen MenuControl) and the
    /// station ends.
    /// </summary>
    private async Task EndOfDayCanteenAsync(DateTime startupTime, bool fromTimer, bool fromNetMQ)
    {
        await EndOfDayActions(IsGunCage, IsCanteen, fromNetMQ, startupTime);
        await ShutdownApp(fromTimer, false, false);
    }

    private Task EndOfDayGunCageAsync(DateTime startupTime, bool fromTimer, bool fromNetMQ) => DaySecEnd(fromTimer, startupTime, fromNetMQ);

    /// <summary>
    /// Removes the day's attendance (after this the register of the day can no longer be
    /// printed: DaySecEnd); a day closed here is passed on to the other stations, one received
    /// from them is not sent back.
    /// </summary>
    public async Task EndOfDayActions(bool isGunCage, bool isCanteen, bool fromNetMQ, DateTime reportingDate)
    {
        await Database.ClearAttendance();
        if (!fromNetMQ)
            MessageQueue.EndOfDay();
    }

    /// <summary>
    /// Signs out the members still signed in, with a reminder to each (Engine.Start.cs).
    /// </summary>
    public Task SignoutAllAttendees() => CheckEndOfDayAtAppStart();

    /// <summary>
    /// The gun cage's reports of the day in one file, the canteen's reports after them
    /// (Engine.LandscapeReports); its path.
    /// </summary>
    public Task<string> GenerateGunCagereportsAsync(DateTime reportingDate) => GenerateLandscapeCanteenReportsAsync(reportingDate);

    /// <summary>
    /// The ammunition stock at the end of the day, mailed through the mail queue to the weapons
    /// and ammunition commissioners (CW&amp;M).
    /// </summary>
    private async Task SendGunCageStockReport()
    {
        string rows = string.Concat((await Database.GetAllAmmunition()).Select(a => "<tr><td>" + a.Description + "</td><td>" + a.Amount + "</td></tr>"));
        await SendEmailAsync(new BrivevioEmailMessage
        {
            Subject = "Voorraad munitie einde dag " + DateTime.Now.ToString("dd-MM-yyyy"),
            Body = "<table><tr><th>Munitie</th><th>Voorraad</th></tr>" + rows + "</table>",
            To = [.. await GetCWandMEmailAddresses()],
            Bcc = [],
            BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.Html
        });
    }

    private void SetDatabasePassword(string password) => _DatabasePassword = password;

    private void SetCommunicationsPassword(string password) => _CommunicationsPassword = password;

    /// <summary>
    /// The canteen reports the canteen stations sent for the day, added after the gun cage's.
    /// </summary>
    public List<string> CanteenReports { get; } = [];

    /// <summary>
    /// A copy of the file with every page turned a quarter (the landscape reports between the
    /// portrait ones), in Pdf/name.pdf; its path.
    /// </summary>
    public string RotatePages(string file, string name)
    {
        using Syncfusion.Pdf.Parsing.PdfLoadedDocument document = new(file);
        foreach (PdfPageBase page in document.Pages)
            page.Rotation = PdfPageRotateAngle.RotateAngle90;
        string outputPath = Path.Combine(GetPdfPath, name + ".pdf");
        document.Save(outputPath);
        return outputPath;
    }

    /// <summary>
    /// The pages of both files, the first file's first, in Pdf/name_yyyyMMdd.pdf; empty when the
    /// merge fails.
    /// </summary>
    public string MergePdfDocuments(string firstFile, string secondFile, string name, DateTime date)
    {
        try
        {
            using PdfDocument document = new();
            using (FileStream firstStream = File.OpenRead(firstFile))
            using (FileStream secondStream = File.OpenRead(secondFile))
                PdfDocumentBase.Merge(document, new object[] { firstStream, secondStream });
            string outputPath = Path.Combine(GetPdfPath, name + "_" + date.ToString("yyyyMMdd") + ".pdf");
            using FileStream outputStream = File.Create(outputPath);
            document.Save(outputStream);
            return outputPath;
        }
        catch (Exception ex)
        {
            _Log?.LogError(ex, "Error merging '{First}' and '{Second}'.", firstFile, secondFile);
            return string.Empty;
        }
    }
}
