/*
 * Builds today's one-page attendance PDF for the pistol range. It reads today's attendance history
 * and splits it by three range ids. It sums the amounts per class id or per caliber into report
 * rows and pads the rows to a fixed count. It then draws a title, the date, a grid and two
 * sign-off lines, saves the file under the local folder, and returns a vertical position read from
 * the page graphics.
 */
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.PdfReports.Models;
using Color = Syncfusion.Drawing.Color;
using PointF = Syncfusion.Drawing.PointF;
using SizeF = Syncfusion.Drawing.SizeF;
using ReportData = PrinoVex.PdfReports.Models.PistolRangeReport.ReportData;

namespace PrinoVex.PdfReports;

internal partial class PistolRangeReport
{
    public async Task<float> Genereer()
    {
        List<CaliberTypes> allCalibers = await App.Engine.Database.GetCaliberTypes();

        PdfDocument doc = new();
        PdfPage page1 = doc.Pages.Add();

        SizeF pageSize = page1.GetClientSize();

        RectangleF titleBounds = new(0, 0, page1.Graphics.ClientSize.Width, 50);
        page1.Graphics.DrawString("Kogelvangbezoeker Pistoolbaan KOG 1117", new PdfStandardFont(PdfFontFamily.Helvetica, 17, PdfFontStyle.Bold), new PdfSolidBrush(Color.Black), titleBounds);
        float pY = titleBounds.Bottom;
        page1.Graphics.DrawString($"{DateTime.Now.ToNlString()}", new PdfStandardFont(PdfFontFamily.Helvetica, 10), new PdfSolidBrush(Color.Black), 5, pY);

        // First() throws if a lookup returns no weapon type, so all three fixed ids must exist in
        // the database before a report can be made.
        WeaponTypes oudDoel = (await App.Engine.Database.GetWeaponType(new System.Guid("3F254BDE-5207-468C-9337-20AF704F7324"))).First();
        WeaponTypes digitaalDoel = (await App.Engine.Database.GetWeaponType(new System.Guid("7F2C2EF1-49AA-40F4-BA8D-53A907CC4E2B"))).First();
        WeaponTypes dynamisch = (await App.Engine.Database.GetWeaponType(new System.Guid("FDC46A3A-A48B-44AD-8CA1-833E4FE3FA4C"))).First();
        
        // The order of these ids and of the range values below must stay aligned: range[0] is
        // filtered against class ids, and range[1] and range[2] against calibers.
        List<System.Guid> classTypes = [oudDoel.Id, digitaalDoel.Id, dynamisch.Id];

        List<EnumRangeType> range = [EnumRangeType.OudeStandirjser2, EnumRangeType.PistoolDigitaal1, EnumRangeType.PistoolDynamisch1];

        List<AttendanceHistory> attendanceHistory = await App.Engine.Database.GetAttendanceHistoryOnDate(DateTime.Now);

        List<AttendanceHistory> oudeStandirjserHistory = [.. attendanceHistory.Where(a => a.RangeId == (int)range[0])];
        List<AttendanceHistory> digitaalHistory = [.. attendanceHistory.Where(a => a.RangeId == (int)range[1])];
        List<AttendanceHistory> dynamischHistory = [.. attendanceHistory.Where(a => a.RangeId == (int)range[2])];

        List<ReportData> reportData = [];

        // Guid.ToString() yields lowercase hyphenated text. The comparison below is
        // case-sensitive, so stored class ids match only if written the same way.
        foreach (string c in classTypes.Select(g => g.ToString()))
        {
            // Rows with a zero sum are skipped here, as in the dynamic-range loop.
            int quantity = oudeStandirjserHistory.Where(a => a.AttendanceClassId == c).Sum(a => a.Amount);
            
            if (quantity > 0)
            {
                    reportData.Add(new ReportData
                    {
                        Caliber = c,
                        Quantity = quantity,
                        WeapontType = 3
                });
            }
        }

        // Each caliber name is reduced to its last space-separated word in lowercase; for example,
        // "Pistool 9MM" becomes "9mm" and matches a class id of "9MM" after its own ToLower.
        // Unlike the other two loops, every caliber gets a row, even with quantity 0.
        foreach (string caliber in allCalibers.Select(c => c.Name.Split(" ").Last().ToLower()))
        {
            int quantity = digitaalHistory.Where(a => a.AttendanceClassId.ToLower() == caliber).Sum(a => a.Amount);
            
            reportData.Add(new ReportData
            {
                Caliber = caliber,
                Quantity = quantity,
                WeapontType = 3
            });
        }

        foreach (string caliber in allCalibers.Select(c => c.Name.Split(" ").Last().ToLower()))
        {
            int quantity = dynamischHistory.Where(a => a.AttendanceClassId.ToLower() == caliber).Sum(a => a.Amount);
            
            if (quantity > 0)
            {
                reportData.Add(new ReportData
                {
                    Caliber = caliber,
                    Quantity = quantity,
                    WeapontType = 1
                });
            }
        }

        // This pads the table to 19 rows; for example, 7 data rows get 12 blank rows. With 19 or
        // more rows, emptyRows is zero or negative and the loop adds nothing.
        int emptyRows = 19 - reportData.Count;
        for (int i = 0; i < emptyRows; i++)
        {
            reportData.Add(new ReportData()
            {
                Caliber = "",
                Quantity = 0,
                WeapontType = 0
            });
        }

        float startyPos = pY + 35;

        if (reportData.Count == 0)
        {
            page1.Graphics.DrawString("Geen inschrijvingen gevonden voor vandaag.", new PdfStandardFont(PdfFontFamily.Helvetica, 14), new PdfSolidBrush(Color.Black), 0, startyPos);
        }
        else
        {
            // The grid takes its columns and cells from the ReportData items in list order.
            PdfGrid grid = new()
            {
                DataSource = reportData
            };

            PdfGridStyle gridStyle = new()
            {
                CellPadding = new PdfPaddings(2, 2, 2, 2),
                Font = new PdfStandardFont(PdfFontFamily.Helvetica, 10)
            };
            grid.ApplyStyle(gridStyle);

            grid.Draw(page1, new PointF(0, startyPos));
        }

        // The sign-off lines are placed from the page's bottom edge, not below the grid, so a long
        // grid could reach them.
        page1.Graphics.DrawString("Door ____________________________", new PdfStandardFont(PdfFontFamily.Helvetica, 9), new PdfSolidBrush(Color.Black), 5, pageSize.Height - 130);
        page1.Graphics.DrawString("Ingestuurd? _________________________", new PdfStandardFont(PdfFontFamily.Helvetica, 9), new PdfSolidBrush(Color.Black), 5, pageSize.Height - 110);

        // The name holds only the day, so each run on the same date writes to the same path.
        doc.Save($"{App.Engine.Database.LocalFolderPath}/pdf/Kogelvangbezoekers - {DateTime.Now:dd-MM-yyyy}.pdf");
        doc.Close();

        // This gives the caller a vertical position taken from page1's graphics bounds after
        // drawing.
        return page1.Graphics.GetBounds().Bottom;
    }
}
