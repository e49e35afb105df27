using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.PdfReports;
using PrinoVex.Views;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using System.Diagnostics;

namespace PrinoVex.Core;

internal partial class Engine
{
    private async Task DeleteBackups()
    {
        await MessageQueue.Suspend(true);
        await Task.Delay(500);
        string PdfReportDirectory = Path.Combine(GetBrivevioPath, "PdfReports");
        FileInfo[] PdfReportFiles = Directory.CreateDirectory(PdfReportDirectory).GetFiles();

        for (int i = 0; i < PdfReportFiles.Length; i++)
        {
            FileInfo PdfReportFile = PdfReportFiles[i];

            // A file that can't be deleted is logged and skipped, so one locked report doesn't
            // stop the rest of the purge.
            try
            {
                // Files created before the cutoff, 180 days before StartupTime, are deleted; for
                // example, a StartupTime of 1 July gives a cutoff around 2 January, whatever the
                // time of the purge.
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

        // Only files directly inside each subfolder are checked; nested folders and files at the
        // top level are left alone.
        DirectoryInfo[] items = new DirectoryInfo(GetBrivevioPath).GetDirectories();
        for (int i = 0; i < items.Length; i++)
        {
            DirectoryInfo item = items[i];
            // The outer catch covers a subfolder whose listing fails, and the purge moves on to
            // the next folder.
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
        // On a workstation, an automatic shutdown that doesn't ask to only close the app is
        // skipped. Resetting the startup time moves the purge cutoff and restarts the daily cycle.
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

        // Only WinUI runs the OS shutdown command, and only when the app isn't just closing; other
        // platforms only close the app.
        if (DeviceInfo.Platform == DevicePlatform.WinUI && !args.OnlyCloseApp)
        {
            Process.Start(new ProcessStartInfo("shutdown", _ShutdownArguments) { CreateNoWindow = true, UseShellExecute = false });
        }

        await Stop();
        App.ShutDown();
    }
}

internal partial class Engine
{
    #region Settings Manager
    private bool _settingsChanged;

    public async Task<PdfResult> RequestCanteenReport(DateTime reportingDate, List<bool> opt)
    {
        try
        {
            // Get tax report for kitchen & canteen separately...
            var reportResult = await GenerateCanteenChecklist(reportingDate, opt);

            return new PdfResult
            {
                PdfReport = reportResult.PdfReport
            };
        }

        catch (Exception ex)
        {
            throw ex;
        }
    }
    #endregion

    public static async Task<PdfResult> GenerateCanteenChecklist(DateTime reportingDate, List<bool> checklistItems)
    {
        using MultiPageReport report = new();

        await new CanteenChecklistReport().GenerateFromForm(report.Document, reportingDate);
        // The sales report gets the date without its time part, while the checklist gets the full
        // value.
        await new CanteenSalesReport().GenerateFromForm(report.Document, reportingDate.Date);

        PdfResult result = await report.SaveDocument("CanteenChecklist", reportingDate);
        return result;
    }
}
