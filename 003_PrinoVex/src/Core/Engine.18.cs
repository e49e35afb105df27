using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.PdfReports;

namespace PrinoVex.Core;

[COMImport, Guid("CB812964-39D4-4E28-8088-3515D10D7B74")]
public class BPAC
{
    [return: MarshalAs(UnmanagedType.Bool)]
    public extern Boolean Open([MarshalAs(UnmanagedType.BStr)] String filename);
    public extern void GetPrinter([MarshalAs(UnmanagedType.BStr)] out String pVal);
    public extern void SetPrinter([MarshalAs(UnmanagedType.BStr)] String newVal);
    public extern void GetPrinterApeature([MarshalAs(UnmanagedType.BStr)] out String pVal);
    public extern void SetPrinterApeature([MarshalAs(UnmanagedType.BStr)] String newVal);
    public extern void GetStartPos(out Int16 pVal);
    public extern void SetStartPos(Int16 newVal);
    public extern void GetNbrPages(out Int16 pVal);
    public extern void SetNbrPages(Int16 newVal);
    public extern void GetNbrCopies(out Int16 pVal);
    public extern void SetNbrCopies(Int16 newVal);
    [return: MarshalAs(UnmanagedType.Bool)]
    public extern Boolean Close();
    [return: MarshalAs(UnmanagedType.Bool)]
    public extern Boolean StartPrint([MarshalAs(UnmanagedType.BStr)] String filename, Int16 flag);
    [return: MarshalAs(UnmanagedType.Bool)]
    public extern Boolean EndPrint();
    [return: MarshalAs(UnmanagedType.Bool)]
    public extern Boolean GetCutMode();
    public extern void SetCutMode(Boolean newVal);
    public extern void SetTextData(String Index, String Text);
    public extern String GetTextData(Int16 Index);
    public extern void SetCustomDrawData(Int16 Index,object[] DataBuffer, Int16 BufferSize);
    public extern void GetCustomDrawData(Int16 Index, out Object[] DataBuffer, ref Int16 BufferSize);
}

[SupportedOSPlatform("windows7.0")]
internal partial class Engine
{

    public async Task<bool> PrintBalanceReport(DateTime date)
    {
        var doc = new MultiPageReport(Syncfusion.Pdf.PdfPageOrientation.Landscape);
        await doc.AddPage(new GunCageReport().Generate(doc.Document, date, false, false));
        var gunCageReport = await doc.SaveDocument("GunCageSalesReportLandscape", date);


        // Print document
        var paff =
            await this.App.MainPage.DisplayPromptAsync("Printer", "Naam van de printer", "Afdrukken", "Annuleren");
        if (!string.IsNullOrEmpty(paff))
        {
            var printer = new PdfPrinter(paff);
            printer.Print(gunCageReport.FileFolderPath);
        }
        return true;
    }

    public async Task<string> GenerateGunCageReportsAsync(DateTime reportingDate)
    {
        var doc = new MultiPageReport(Syncfusion.Pdf.PdfPageOrientation.Portrait);
        await doc.AddPage(new PistolSalesReport().Generate(doc.Document, reportingDate, reportingDate));
        await doc.AddPage(new ShotgunSalesReport().Generate(doc.Document, reportingDate, reportingDate));
        await doc.AddPage(new RifleSalesReport().Generate(doc.Document, reportingDate, reportingDate));
        await doc.AddPage(new RevolverSalesReport().Generate(doc.Document, reportingDate, reportingDate));
        await doc.AddPage(new Rifle22SalesReport().Generate(doc.Document, reportingDate, reportingDate));
        await doc.AddPage(new Rifle308SalesReport().Generate(doc.Document, reportingDate, reportingDate));
        await doc.AddPage(new Rifle6MM_05SalesReport().Generate(doc.Document, reportingDate, reportingDate));
        await doc.AddPage(new AmmunitionSalesReport().Generate(doc.Document, reportingDate));

        var gunCagePortait = await doc.SaveDocument("GunCagePortait", reportingDate);
        var result = await GenerateLandscapeGunCageReportsAsync(reportingDate);

        var res = this.MergePdfDocuments(gunCagePortait.FileFolderPath, result, "GunCageSalesReport", reportingDate);

        foreach (var canteenReport in CanteenReports)
        {
            var orientation = FigureOrientation(canteenReport);
            var fileName = new CanteenReport().Generate(reportingDate, canteenReport, orientation);
            if (!string.IsNullOrEmpty(fileName))
            {
                res = this.MergePdfDocuments(res, fileName, "GunCageSalesReport", reportingDate);
            }
        }

        if (File.Exists(res))
        {
#if MACCATALYST
            // Platform not support
#elif ANDROID
            // Platform not support
#elif IOS
            // Platform not support
#elif WINDOWS
            await Launcher.Default.OpenAsync(new OpenFileRequest
            {
                File = new ReadOnlyFile(res)
            });
#else
#endif
        }
        return res;
    }

    public async Task<string> GeneratePistolRangeReportsAsync(DateTime date)
    {

        string res = null;
        // Generate portait report,
        var doc = new MultiPageReport(Syncfusion.Pdf.PdfPageOrientation.Portrait);
        await doc.AddPage(new PistolRangeReport(DateTime.Now.Date).GenerateFromForm(doc.Document, date.Date));
        var pistolRangePortrait = await doc.SaveDocument("PistolRangePortrait", date);

        if (App.Engine.ReportRangeUsage)
        {
            var pistolRangeLandscape = this.RotatePages(pistolRangePortrait.FileFolderPath, "PistolRangeSalesReportRotated");

            res = this.MergePdfDocuments(pistolRangePortrait.FileFolderPath, pistolRangeLandscape, "PistolRangeSalesReport", date);
            foreach (var rangeReport in RangeReports)
            {
                var orientation = FigureOrientation(rangeReport.Key);
                var fileName = new PistolRangeReport(DateTime.Now.Date).Generate(rangeReport.Value, date, orientation);
                if (!string.IsNullOrEmpty(fileName))
                {
                    res = this.MergePdfDocuments(res, fileName, "PistolRangeSalesReport", date);
                }
            }
        }
        else
        {
            res = this.MergePdfDocuments(pistolRangePortrait.FileFolderPath, pistolRangePortrait.FileFolderPath, "PistolRangeSalesReport", date);
        }

        if (File.Exists(res))
        {
#if MACCATALYST
            // Platform not support
#elif ANDROID
            // Platform not support
#elif IOS
            // Platform not support
#elif WINDOWS
            await Launcher.Default.OpenAsync(new OpenFileRequest
            {
                File = new ReadOnlyFile(res)
            });
#else
#endif
        }
        return res;
    }

    public async Task<string[]> PrintEmailReport()
    {
        var addresses = new List<string>();

        // Get the setting for the default email
        var setting = await App.Engine.Database.LoadSetting("BoardDefaultEmailEnabled");
        if ("1" == setting.Value)
        {
            var defaultAddresses = await Database.LoadSetting(SettingConstants.BoardDefaultEmailAddress);
            addresses.Add(defaultAddresses.Value);
        }
        return addresses.ToArray();
    }
}
