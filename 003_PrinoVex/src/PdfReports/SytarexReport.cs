/*
 * Builds a yearly PDF report section that lists SYTAREX contract types in styled grids and closes
 * with totals of SYTAREX units and leave hours. CreateSytarexReport drives it: it checks settings,
 * adds a section after the front page, writes the title, draws a one-row customer grid, draws the
 * contract grids and their totals, and finally numbers the pages. A running vertical offset goes
 * from step to step so each block is placed below the previous one. The shared PdfHelper supplies
 * fonts, grids, text boxes and the copying of overflowing grid parts into new sections.
 * graph_BeginCellLayout is hooked to each contract grid and replaces the default drawing of its
 * cells.
 */
using PrinoVex.Classes;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.DevelopmentMaster;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using Color = Syncfusion.Drawing.Color;

namespace PrinoVex.PdfReports;

internal partial class SytarexReport
{
    private readonly ILogger<SytarexReport> _Log = PrinoVex.Helpers.LogHelper.CreateLogger<SytarexReport>();
    /// <summary>
    /// One helper instance serves every method here, so fonts, grid building, text boxes and page
    /// numbering all go through the same object.
    /// </summary>
    private PdfHelper _PdfHelper = new();

    /// <summary>
    /// Sets e.Skip on every cell so the grid draws nothing itself and this handler paints each
    /// cell. Indices below 16 are styled text cells, and 16 and above are numeric cells.
    /// </summary>
    private void graph_BeginCellLayout(object sender,
        PdfGridBeginCellLayoutEventArgs e)
    {
        string value = e.Value;
        if (e.CellIndex < 16)
        {
            e.Skip = true;
            e.Graphics.Save();
            PdfStringFormat format;
            RectangleF rectangle;
            // Cell 0 gets no fill or border. The origin is moved to the cell's corner and its text
            // is laid out against an empty rectangle.
            if (e.CellIndex == 0)
            {
                e.Graphics.TranslateTransform(e.Bounds.X, e.Bounds.Y);
                e.Graphics.RotateTransform(0);
                format = new PdfStringFormat();
                format.Alignment = PdfTextAlignment.Center;
                format.LineAlignment = PdfVerticalAlignment.Middle;
                rectangle = new RectangleF();
            }
            else
            {
                // Cells 1 to 9 get a green fill and cell 15 a blue fill, while 10 to 14 stay
                // unfilled. Every cell from 1 to 15 then gets a 1 pt black border.
                if (e.CellIndex < 10)
                {
                    e.Graphics.DrawRectangle(new PdfSolidBrush(Color.FromArgb(196, 215, 154)), e.Bounds);
                }
                else if (15 == e.CellIndex)
                {
                    e.Graphics.DrawRectangle(new PdfSolidBrush(Color.FromArgb(79, 129, 188)), e.Bounds);
                }

                var borderPen = new PdfPen(PdfBrushes.Black, 1);
                e.Graphics.DrawRectangle(borderPen, e.Bounds);
                format = new PdfStringFormat();
                format.Alignment = PdfTextAlignment.Center;
                format.LineAlignment = PdfVerticalAlignment.Middle;
                rectangle = e.Bounds;
            }

            // Style by index: above 4 is bold 9 pt white, 4 is 7 pt black, 3 is bold 9 pt navy,
            // and 0 to 2 are 7 pt black. For example, index 7 gets a green fill with white bold
            // text.
            if (e.CellIndex > 4)
            {
                e.Graphics.DrawString(
                    value,
                    _PdfHelper.GetFont(9, PdfFontStyle.Bold),
                    PdfBrushes.White,
                    rectangle,
                    format);
            }
            else
            {
                if (e.CellIndex == 4)
                {
                    e.Graphics.DrawString(
                        value,
                        _PdfHelper.GetFont(7),
                        PdfBrushes.Black,
                        rectangle, format);
                }
                else
                {
                    if (e.CellIndex == 3)
                    {
                        e.Graphics.DrawString(
                            value,
                            _PdfHelper.GetFont(9, PdfFontStyle.Bold),
                            PdfBrushes.Navy,
                            rectangle,
                            format);
                    }
                    else
                    {
                        e.Graphics.DrawString(
                            value,
                            _PdfHelper.GetFont(7),
                            PdfBrushes.Black,
                            rectangle,
                            format);
                    }
                }
            }

            format = null;
            // Pairs with the Save above, so the translation used for cell 0 does not carry over to
            // later cells.
            e.Graphics.Restore();
        }
        else
        {
            e.Skip = true;
            e.Graphics.Save();
            try
            {
                if (16 == e.CellIndex)
                {
                    // Only cell 16 gets a yellow fill and a border. Cells after it draw their
                    // number without a frame.
                    e.Graphics.DrawRectangle(PdfBrushes.Yellow, e.Bounds);
                    var borderPen = new PdfPen(PdfBrushes.Black, 1);
                    e.Graphics.DrawRectangle(borderPen, e.Bounds);
                }

                // A value that is empty or not an integer throws here and lands in the catch.
                // Because Skip is already set, such a cell stays blank.
                int iValue = int.Parse(e.Value);
                var fmt = new PdfStringFormat();
                fmt.Alignment = PdfTextAlignment.Center;
                fmt.LineAlignment = PdfVerticalAlignment.Middle;
                RectangleF rectangle = e.Bounds;
                // Values below 1000 are drawn in bold 8 pt and larger ones in plain 7 pt. For
                // example, 950 is bold and 1200 is plain.
                if (iValue < 1000)
                {
                    e.Graphics.DrawString(
                        iValue.ToString(),
                        _PdfHelper.GetFont(8, PdfFontStyle.Bold),
                        PdfBrushes.Black,
                        rectangle, fmt);
                }
                else
                {
                    e.Graphics.DrawString(
                        iValue.ToString(),
                        _PdfHelper.GetFont(7),
                        PdfBrushes.Black,
                        rectangle, fmt);
                }
            }
            catch (Exception)
            {
            }

            // Sits outside the try, so the graphics state is restored even when parsing failed.
            e.Graphics.Restore();
        }
    }

    /// <summary>
    /// Each step returns a PdfResult, and the first failure is returned at once. Later steps rely
    /// on earlier ones, for example on the section and page created before drawing.
    /// </summary>
    public async Task<PdfResult> CreateSytarexReport(int sytarexYear)
    {

        PdfResult PdfResult = await SoftwareSettingsHelper.CheckSettingsAsync();
        if (!PdfResult.Succes)
        {
            return PdfResult;
        }


        // The document comes from this result, and Sections[1] is taken to be the section placed
        // after the front page.
        PdfResult = await _PdfHelper.PlaceNewDocumentSectionAfterFrontPageAsync();
        if (!PdfResult.Succes)
        {
            return PdfResult;
        }

        var pdfDocument = PdfResult.Document;

        PdfSection pdfSection = pdfDocument.Sections[1];
        // Adds the page that every later draw addresses as Pages[0].
        pdfSection.Pages.Add();
        float YOffSet = 0;

        PdfResult = await _PdfHelper.PlaceText(pdfSection, 0, 450, $"Overzicht SYTAREX contracten en SYTAREX urencriteria verslag {sytarexYear}",
            _PdfHelper.TitelFont, PdfBrushes.Black);
        if (!PdfResult.Succes)
        {
            return PdfResult;
        }

        // The title appears a second time here as a 595-wide text box at y 470, below the text
        // placed at y 450.
        _PdfHelper.CreateTextBox(pdfDocument, pdfSection, 0, 470, 595, 23,
            $"Overzicht SYTAREX contracten en SYTAREX urencriteria verslag {sytarexYear}", PdfBrushes.Black, _PdfHelper.TitelFont);

        // The customer grid's row height is added to the offset so the contract grids begin
        // beneath it.
        PdfResult<float> PdfResultFloat = await CreateNameOfCustomerAsync(pdfDocument, pdfSection, YOffSet);
        if (!PdfResultFloat.Succes)
        {
            // Copies the failure from the float-typed result onto PdfResult, so the caller always
            // receives the same result type.
            PdfResult.SetStatus(PdfResultFloat);
            return PdfResult;
        }
        YOffSet += PdfResultFloat.Result;

        PdfResultFloat = await CreateListOfContractsAsync(pdfDocument, pdfSection, YOffSet, sytarexYear);

        if (!PdfResultFloat.Succes)
        {
            PdfResult.SetStatus(PdfResultFloat);
            return PdfResult;
        }
        YOffSet += PdfResultFloat.Result;


        // Page numbers are placed last, once all content pages exist.
        PdfResult = await _PdfHelper.PlaceNewPageNumber();
        if (!PdfResult.Succes)
        {
            return PdfResult;
        }
        return PdfResult;
    }


    /// <summary>
    /// Builds a single-cell grid labelled with the customer. The label comes from the enum-derived
    /// list, not from stored data.
    /// </summary>
    public async Task<PdfResult<float>> CreateNameOfCustomerAsync(
          PdfDocument pdfDocument,
          PdfSection pdfSection,
          float YOffSet)
    {
        PdfResult<float> PdfResultFloat = new();
        // The SortedList orders the enum names by key, so First() is the alphabetically smallest
        // name.
        SortedList<string, SytarexTypes> types = new(EnumFanctions.LoadDictionaryOfEnum<SytarexTypes>());
        var first = types.First();
        types.Clear();

        // Takes the second space-separated word of that key. For example, "A B C" gives "B" and
        // the cell text "Klant; B". A key without a space throws IndexOutOfRangeException.
        string str = first.Key.Split(' ')[1];
        string cellValue = $"Klant; {str}";
        // The list is reused to hold just this label, paired with a default SytarexTypes value.
        types.Add(cellValue, new SytarexTypes());

        PdfResult<PrinoVex.Models.MultiGridTable> PdfResultMultiTable = _PdfHelper.PlaceMultiItemGridTable(types, false);
        if (!PdfResultMultiTable.Succes)
        {
            PdfResultFloat.SetStatus(PdfResultMultiTable);
            return PdfResultFloat;
        }


        PdfGrid mainTable = PdfResultMultiTable.Result.Grid;

        mainTable.AllowHorizontalOverflow = true;

        PdfBorders borders = new()
        {
            All = new PdfPen(Color.FromArgb(79, 129, 188), 1.5f)
        };
        mainTable.Style.Borders = borders;
        var bounds = new RectangleF(0, 0, pdfSection.Pages[0].GetClientSize().Width, pdfSection.Pages[0].GetClientSize().Height);
        // Draws at the top of the first page across the full client area. Parts that do not fit
        // are moved to a new section on the next line.
        var result = mainTable.Draw(pdfSection.Pages[0], bounds);
        await _PdfHelper.CopyRemainingResultChunksToNewSection(pdfDocument, pdfSection, bounds, result);

        // Returns the first row's height, which the caller adds to its offset.
        PdfResultFloat.Result = Convert.ToSingle(mainTable.Rows[0].Height);
        return PdfResultFloat;
    }




    private async Task<PdfResult<float>> CreateListOfContractsAsync(PdfDocument pdfDocument,
        PdfSection pdfSection,
        float YOffSet, int sytarexYear)
    {

        PdfResult<float> result = new();

        PdfResult<SortedList<string, SytarexTypes>> resultSorted = _PdfHelper.CreateSytarexTypes(sytarexYear);

        if (!resultSorted.Succes)
        {
            result.SetStatus(resultSorted);
            return result;
        }

        SortedList<string, SytarexTypes> types = resultSorted.Result;

        // Computed before the grids are drawn and used only in the last text box.
        float fVerlofUrenMaand = _PdfHelper.CalculateVerlofUrenPerMaand(sytarexYear);
        int iCountTypes = types.Count;
        // Ceiling division gives the number of grids of up to 11 types. For example, 25 types give
        // 2 + 1 = 3 grids of 11, 11 and 3.
        int index = iCountTypes / 11 + (iCountTypes % 11 > 0 ? 1 : 0);
        for (int i = 0; i < index; i++)
        {
            SortedList<string, SytarexTypes> row = new();
            // Copies one slice of up to 11 entries. The break ends the last, partial slice.
            for (int j = i * 11; j < (i + 1) * 11; j++)
            {
                if (j >= types.Count)
                {
                    break;
                }

                string s = types.Keys[j];
                SytarexTypes sytarexType = types.Values[j];

                row.Add(s, sytarexType);
            }

            PdfResult<MultiGridTable> PdfResultMultiTable = _PdfHelper.PlaceMultiItemGridTable(row);
            if (!PdfResultMultiTable.Succes)
            {
                result.SetStatus(PdfResultMultiTable);
                return result;
            }
            PdfGrid mainTable = PdfResultMultiTable.Result.Grid;
            mainTable.AllowHorizontalOverflow = false;
            // Attaches the custom cell painter, so these grids use the colours and fonts chosen by
            // cell index.
            mainTable.BeginCellLayout += new PdfGridBeginCellLayoutEventHandler(graph_BeginCellLayout);
            // Starts at the current offset and shrinks the height by it, so the grid only uses the
            // space left on the page.
            var bounds = new RectangleF(0, YOffSet, pdfSection.Pages[0].GetClientSize().Width, pdfSection.Pages[0].GetClientSize().Height - YOffSet);
            var pageresult = mainTable.Draw(pdfSection.Pages[0], bounds);
            await _PdfHelper.CopyRemainingResultChunksToNewSection(pdfDocument, pdfSection, bounds, pageresult);
            // The next grid starts where this one ended.
            YOffSet = pageresult.Bounds.Bottom;

        }
        float fAantalSytarex = 0;
        float fVerlofUren = 0;
        // Types with ContractType at most 1 count as SYTAREX units of 36 weekly hours each, so one
        // 36-hour contract adds 1. All other types add their weekly hours to the leave total.
        foreach (SytarexTypes type in types.Values)
        {
            if (type.ContractType <= 1)
            {
                fAantalSytarex += type.WeeklyHours / 36;
            }
            else
            {
                fVerlofUren += type.WeeklyHours;
            }
        }

        // The format gives three decimals with digit grouping. For example, 1234.5 becomes
        // "1,234.500" in a culture that uses comma grouping.
        var PdfResultTextBox2 = _PdfHelper.CreateTextBox(
            pdfDocument,
            pdfSection, 0, YOffSet + 20, 200, 50,
            $"Aantal SYTAREX;{fAantalSytarex:#,###,##0.000}", PdfBrushes.Black, _PdfHelper.TitelFont);

        YOffSet += PdfResultTextBox2.Result;

        var PdfResultTextBox = _PdfHelper.CreateTextBox(
            pdfDocument,
            pdfSection, 0, YOffSet + 20, 200, 50,
            $"Verlofuren;{fVerlofUren:#,###,##0.000}", PdfBrushes.Black, _PdfHelper.TitelFont);
        YOffSet += PdfResultTextBox.Result;

        // Adds the box height again plus 20, which leaves a larger gap before the monthly line.
        YOffSet += PdfResultTextBox.Result + 20;

        PdfResultTextBox = _PdfHelper.CreateTextBox(
            pdfDocument,
            pdfSection, 0, YOffSet + 20, 200, 50,
            $"Verlofuren per maand;{fVerlofUrenMaand:#,###,##0.000}", PdfBrushes.Black, _PdfHelper.TitelFont);
        YOffSet += PdfResultTextBox.Result;

        // Returns the offset as it stands after the last text box.
        result.Result = YOffSet;

        return result;
    }


    /// <summary>
    /// Uses the same 11-per-grid chunking as the contract list, but skips blank keys, allows
    /// horizontal overflow and draws each grid from the page top.
    /// </summary>
    private async Task<PdfResult<float>> CreateListOfChartsAsync(
        PdfDocument pdfDocument,
        PdfSection pdfSection,
        float YOffSet, int sytarexYear)
    {
        PdfResult<float> result = new();
        PdfResult<SortedList<string, SytarexTypes>> resultSorted = _PdfHelper.CreateSytarexTypes(sytarexYear);
        if (!resultSorted.Succes)
        {
            result.SetStatus(resultSorted);
            return result;
        }

        SortedList<string, SytarexTypes> types = resultSorted.Result;

        float fVerlofUrenMaand = _PdfHelper.CalculateVerlofUrenPerMaand(sytarexYear);
        int iCountTypes = types.Count;
        int index = iCountTypes / 11 + (iCountTypes % 11 > 0 ? 1 : 0);
        for (int i = 0; i < index; i++)
        {
            SortedList<string, SytarexTypes> row = new();
            for (int j = i * 11; j < (i + 1) * 11; j++)
            {
                if (j >= types.Count)
                {
                    break;
                }

                string s = types.Keys[j];
                // Blank or whitespace keys are left out, so a slice can hold fewer than 11
                // entries.
                if (string.IsNullOrWhiteSpace(s))
                {
                    continue;
                }

                SytarexTypes paTmVerlof = types.Values[j];

                row.Add(s, paTmVerlof);
            }
            PdfResult<MultiGridTable> PdfResultMultiTable = _PdfHelper.PlaceMultiItemGridTable(row);
            if (!PdfResultMultiTable.Succes)
            {
                result.SetStatus(PdfResultMultiTable);
                return result;
            }
            PdfGrid mainTable = PdfResultMultiTable.Result.Grid;
            mainTable.AllowHorizontalOverflow = true;
            mainTable.BeginCellLayout += new PdfGridBeginCellLayoutEventHandler(graph_BeginCellLayout);

            // Every chunk is drawn from the origin of the first page over the full client area,
            // regardless of YOffSet.
            var bounds = new RectangleF(0, 0, pdfSection.Pages[0].GetClientSize().Width,
                    pdfSection.Pages[0].GetClientSize().Height);

            PdfLayoutResult htResult = mainTable.Draw(pdfSection.Pages[0], bounds, new PdfGridLayoutFormat());
            mainTable.RemoveAllPagesFromEnd(htResult);

            await _PdfHelper.CopyRemainingResultChunksToNewSection
                (pdfDocument, pdfSection, bounds, htResult);
        }

        // Only the monthly leave line is written. Its box height is added to the incoming offset,
        // and that sum is returned.
        var PdfResultTextBox = _PdfHelper.CreateTextBox(
                  pdfDocument,
                  pdfSection, 0, YOffSet + 20, 200, 50,
                  $"Verlofuren per maand;{fVerlofUrenMaand:#,###,##0.000}", PdfBrushes.Black, _PdfHelper.TitelFont);
        YOffSet += PdfResultTextBox.Result;
        result.Result = YOffSet;

        return result;

    }

}
