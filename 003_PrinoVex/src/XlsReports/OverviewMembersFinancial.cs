using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Services;
using Syncfusion.XlsIO;

namespace PrinoVex.XlsReports;

internal class OverviewMembersFinancial
{
    /// <summary>
    /// default creator
    /// </summary>
    public OverviewMembersFinancial() { }

    //add all financial member
    public static async Task<XlsxResult> Generate()
    {
        // The result is only marked successful at the end, after the file has been handed to the
        // save service.
        var xlsxResult = new XlsxResult();

        //get all members
        var members = await App.Engine.Database.GetAllMembers();

        //Create an instance of the ExcelEngine
        using var Engine = new ExcelEngine();
        var excelApp = Engine.Excel;
        // Set before creating the workbook so it is created in the Xlsx format that matches the
        // file extension.
        excelApp.DefaultVersion = ExcelVersion.Xlsx;

        //create excel workbook
        var xlsWorkbook = excelApp.Workbooks.Create(1);

        //get first sheet
        var xlsWorksheet = xlsWorkbook.Worksheets[0];

        //load the default logo
        var image = await FileSystem.OpenAppPackageFileAsync("raw_brivevio_marine_ar15.png");


        //add logo
        xlsWorksheet.Pictures.AddPicture(1, 1, image, 20, 20);

        //remove the gridketting
        xlsWorksheet.IsGridLinesVisible = false;

        //setheaders
        xlsWorksheet.Range[$"A1"].Text = "Lidnr";
        xlsWorksheet.Range[$"B1"].Text = "Naam";
        xlsWorksheet.Range[$"C1"].Text = "Bankrekening";
        xlsWorksheet.Range[$"D1"].Text = "Contributie";
        xlsWorksheet.Range[$"E1"].Text = "Telefoon_prive";
        xlsWorksheet.Range[$"F1"].Text = "Telefoon_mobiel";

        //set start row
        var row = 2;

        //write the members
        foreach (var shooter in members)
        {
            //get the member
            var member = await PrinoVex.Models.MemberData.Convert(shooter);

            //set data
            xlsWorksheet.Range[$"A{row}"].Number = shooter.Lid_NR;
            xlsWorksheet.Range[$"B{row}"].Text = member.FullName;
            xlsWorksheet.Range[$"C{row}"].Text = shooter.Bank_NR;
            xlsWorksheet.Range[$"D{row}"].Text = shooter.Contributie;
            xlsWorksheet.Range[$"E{row}"].Text = shooter.Tel_Prive;
            xlsWorksheet.Range[$"F{row}"].Text = shooter.Mobiel;
            // Each converted member is disposed as soon as its row is written.
            member.Dispose();
            //increment the row
            row++;
        }
        //save the file in memory
        var stream = new MemoryStream();
        xlsWorkbook.SaveAs(stream);
        // Rewind after SaveAs so the save service reads the workbook from the start instead of at
        // the end of the stream.
        stream.Position = 0;
        // The name carries only the day, so a second export on the same date produces the same
        // path.
        xlsxResult.FileFolderPath = Path.Combine(Core.Engine.GetPdfPath, $"FeesFinancialReport_{DateTime.Now:yyyyMMdd}.xlsx");
        new SaveService().SaveAndView(xlsxResult.FileFolderPath, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", stream);
        xlsxResult.Success = true;
        return xlsxResult;
    }
}
