/*
 * Builds an Excel workbook listing every member from the database and passes it to SaveService to
 * save and open. One worksheet gets a packaged image at the top-left, headers in row 1, then one
 * row per member. The surname comes from a MemberData conversion, while the other fields come from
 * the member record. The workbook goes to a rewound memory stream and is saved under a dated name
 * in Engine.GetPdfPath.
 */
using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Services;
using Microsoft.Maui.Storage;
using Syncfusion.XlsIO;
using IApplication = Syncfusion.XlsIO.IApplication;

namespace PrinoVex.XlsReports;

internal partial class SytarexReport
{
    /// <summary>
    /// Returns an XlsxResult whose FileFolderPath names the saved file; Success is set once
    /// SaveAndView has been called.
    /// </summary>
    public static async Task<XlsxResult> Generate()
    {
        var xlsxResult = new XlsxResult();

        var memberList = await App.Engine.Database.GetAllMembers();
        using ExcelEngine excelEngine = new ExcelEngine();

        IApplication application = excelEngine.Excel;
        // Xlsx output matches the .xlsx extension and MIME type used when saving.
        application.DefaultVersion = ExcelVersion.Xlsx;

        //Create a workbook
        IWorkbook workbook = application.Workbooks.Create(1);
        IWorksheet worksheet = workbook.Worksheets[0];

        var stream = await FileSystem.OpenAppPackageFileAsync("raw_brivevio_marine_ar15.png");

        worksheet.Pictures.AddPicture(1, 1, stream, 20, 20);

        worksheet.IsGridLinesVisible = false;

        worksheet.Range["A1"].Text = "Lidnr";
        worksheet.Range["B1"].Text = "Achternaam";
        worksheet.Range["C1"].Text = "Tussenvoegsel";
        worksheet.Range["D1"].Text = "Roepnaam";
        worksheet.Range["E1"].Text = "E-mail";
        worksheet.Range["F1"].Text = "Deelnemer SYTAREX/Wedstrijd";
        worksheet.Range["G1"].Text = "Verlofnummer";
        worksheet.Range["H1"].Text = "Hoofdlid bij";
        worksheet.Range["I1"].Text = "Club nummer";
        worksheet.Range["J1"].Text = "Opmerkingen";

        // Row 1 holds the headers, so member data starts at row 2; with three members, rows 2 to 4
        // are filled.
        var current_row = 2;

        foreach (var member in memberList)
        {
            // Each member is converted to get the Naam shown under Achternaam; the converted
            // object is disposed once its row is written.
            var memberData = await MemberData.Convert(member);
            worksheet.Range["A" + current_row.ToString()].Number = member.Lid_NR;
            worksheet.Range["B" + current_row.ToString()].Text = memberData.Naam;
            worksheet.Range["C" + current_row.ToString()].Text = member.Tussenvoegsel;
            worksheet.Range["D" + current_row.ToString()].Text = member.Roepnaam;
            worksheet.Range["E" + current_row.ToString()].Text = member.E_Mail;
            // The boolean is written as the text "Ja" or "Nee" rather than as a cell value.
            // The member page's SYTAREX box writes Registered_For_SYTAREX.
            worksheet.Range["F" + current_row.ToString()].Text = (member.Registered_For_SYTAREX) ? "Ja" : "Nee";
            worksheet.Range["G" + current_row.ToString()].Text = member.Verlof_NR;
            worksheet.Range["H" + current_row.ToString()].Text = member.Hoofdlid_KNSA_bij;
            worksheet.Range["I" + current_row.ToString()].Text = member.Club_Nr;
            current_row++;

            memberData.Dispose();
        }

        //Save as stream
        MemoryStream stream1 = new MemoryStream();
        workbook.SaveAs(stream1);

        // SaveAs leaves the position at the end of the written data; rewinding lets SaveAndView
        // read the workbook from its start.
        stream1.Position = 0;

        // The name carries only the day, so two reports made on one day get the same path.
        xlsxResult.FileFolderPath = Path.Combine(Engine.GetPdfPath, "SytarexReport_" + DateTime.Now.ToString("yyyyMMdd") + ".xlsx");

        var saveService = new SaveService();
        saveService.SaveAndView(xlsxResult.FileFolderPath, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", stream1);
        xlsxResult.Success = true;

        return xlsxResult;
    }
}
