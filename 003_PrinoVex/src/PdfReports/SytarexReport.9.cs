/*
 * Builds the report's main table for every card that has results in the _from to _to range. Member
 * ids, cards and results come from the _context queries and become one SytarexRow per card. Each
 * row is then turned into an anonymous object, and these objects are bound as the DataSource of a
 * paginated Syncfusion grid drawn at yOffset. The order of the properties in that anonymous object
 * fixes the column indexes that the formatting code later refers to by number. The method returns
 * the bottom of the drawn grid, or the unchanged yOffset when no row qualifies.
 */
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using PointF = Syncfusion.Drawing.PointF;
using SytarexRow = PrinoVex.PdfReports.Models.SytarexReport.SytarexRow;

namespace PrinoVex.PdfReports;

internal partial class SytarexReport
{
    protected async Task<float> GenerateContentAsync(PdfPage page, float yOffset)
    {
        // Holds anonymous-type objects, so it is typed as object and the grid reads their public
        // properties as columns.
        List<object> data = new List<object>();
        List<SytarexRow> rows = new List<SytarexRow>();

        // Get the members that have SYTAREX cards in the date range
        List<Guid> memberIds = await _context.GetMemberIdsWithCardsAsync(_from, _to);

        // Members are visited in the order the query returns them, and each member's cards in
        // their query order, which sets the row numbering.
        foreach (Guid memberId in memberIds)
        {
            // Get the SYTAREX cards of this member (cards with workYear overlapping the date range)
            List<SytarexCards> cards = await _context.GetCardsByDateAsync(memberId, _from, _to);

            // Process each card
            foreach (SytarexCards card in cards)
            {
                // Get results for this specific card only (not by member, as a member may have multiple cards in the date range)
                List<SytarexResults> results = await _context.GetResultsByCardIdAsync(card.Id);

                // Get member details
                MemberData member = await _context.GetMemberDataAsync(await _context.Members.GetItemAsync(card.MemberId));
                Caliber caliber = await _context.Calibers.GetItemAsync(member.CaliberId);

                // A card with three results fills Score1 to Score3 and leaves Score4 to Score10 at
                // -1.
                SytarexRow row = new SytarexRow
                {
                    MemberID = member.MemberID,
                    FirstName = member.FirstName,
                    MiddleName = member.MiddleName,
                    LastName = member.LastName,
                    // Initialize all scores to -1 to indicate "not a score yet" (empty cell)
                    // This prevents empty cells from being calculated as 0 in average calculation
                    Score1 = -1,
                    Score2 = -1,
                    Score3 = -1,
                    Score4 = -1,
                    Score5 = -1,
                    Score6 = -1,
                    Score7 = -1,
                    Score8 = -1,
                    Score9 = -1,
                    Score10 = -1
                };

                // Results are already ordered by date in the database query
                int data_idx = 0;
                // Results map to score slots by position: the first result goes to Score1, the
                // second to Score2, and so on.
                foreach (SytarexResults result in results)
                {
                    data_idx++;
                    // data_idx is incremented before the switch, so it runs from 1 to match the
                    // case labels.
                    switch (data_idx)
                    {
                        case 1:
                            row.Score1 = (int)result.Score;
                            break;
                        case 2:
                            row.Score2 = (int)result.Score;
                            break;
                        case 3:
                            row.Score3 = (int)result.Score;
                            break;
                        case 4:
                            row.Score4 = (int)result.Score;
                            break;
                        case 5:
                            row.Score5 = (int)result.Score;
                            break;
                        case 6:
                            row.Score6 = (int)result.Score;
                            break;
                        case 7:
                            row.Score7 = (int)result.Score;
                            break;
                        case 8:
                            row.Score8 = (int)result.Score;
                            break;
                        case 9:
                            row.Score9 = (int)result.Score;
                            break;
                        case 10:
                            row.Score10 = (int)result.Score;
                            break;
                        // An eleventh or later result lands here and is not shown in the row.
                        default:
                            break;
                    }
                }

                // Add row only if it has at least one result from this card
                if (row.NumResults > 0)
                {
                    rows.Add(row);
                }
            }
        }

        // Numbering runs over the kept rows only, across all members, so two cards of one member
        // get consecutive numbers such as 4 and 5.
        int rowNumber = 0;
        foreach (SytarexRow sytarexRow in rows)
        {
            rowNumber++;
            // Property order gives columns 0 Nr, 1 MemberID, 2 FirstName, 3 MiddleName, 4
            // LastName, 5 to 14 Score1 to Score10, 15 Remarks and 16 Average.
            data.Add(new
            {
                Nr = rowNumber,
                sytarexRow.MemberID,
                sytarexRow.FirstName,
                sytarexRow.MiddleName,
                sytarexRow.LastName,
                sytarexRow.Score1,
                sytarexRow.Score2,
                sytarexRow.Score3,
                sytarexRow.Score4,
                sytarexRow.Score5,
                sytarexRow.Score6,
                sytarexRow.Score7,
                sytarexRow.Score8,
                sytarexRow.Score9,
                sytarexRow.Score10,
                Remarks = "",
                Average = sytarexRow.Average.ToString("F2", CultureInfo.InvariantCulture)
            });
        }

        // Returning here skips building and drawing a grid, so the caller keeps its current
        // vertical position.
        if (data.Count == 0)
        {
            return yOffset;
        }

        // Create the grid
        PdfGrid grid = new PdfGrid();
        // The handler is attached before drawing so it runs for cells as the grid lays them out.
        grid.BeginCellLayout += Grid_BeginCellLayout;

        // Columns are generated from the bound objects, so the Columns indexes below exist only
        // after this assignment.
        grid.DataSource = data;

        grid.Style = new PdfGridStyle
        {
            Font = this._PdfHelper.GetFont(7, PdfFontStyle.Regular),
            CellPadding = new PdfPaddings { Left = 2, Right = 2, Top = 2, Bottom = 2 }
        };

        grid.Columns[0].Format = new PdfStringFormat { Alignment = PdfTextAlignment.Left, LineAlignment = PdfVerticalAlignment.Middle };

        // One format instance is shared by every column that gets it, so changing it affects all
        // of those columns.
        PdfStringFormat cellFormat = new PdfStringFormat { Alignment = PdfTextAlignment.Right, LineAlignment = PdfVerticalAlignment.Middle };
        grid.Columns[0].Format = cellFormat;
        grid.Columns[0].Width = 40;

        grid.Columns[1].Format = cellFormat;
        grid.Columns[1].Width = 30;

        // FirstName and LastName, columns 2 and 4, are the only columns left without a fixed
        // width.
        grid.Columns[2].Format = cellFormat;

        grid.Columns[3].Format = cellFormat;
        grid.Columns[3].Width = 40;

        grid.Columns[4].Format = cellFormat;

        // Columns 5 to 14 hold the ten score slots and are each 20 points wide.
        grid.Columns[5].Format = cellFormat;
        grid.Columns[5].Width = 20;

        grid.Columns[6].Format = cellFormat;
        grid.Columns[6].Width = 20;

        grid.Columns[7].Format = cellFormat;
        grid.Columns[7].Width = 20;

        grid.Columns[8].Format = cellFormat;
        grid.Columns[8].Width = 20;

        grid.Columns[9].Format = cellFormat;
        grid.Columns[9].Width = 20;

        grid.Columns[10].Format = cellFormat;
        grid.Columns[10].Width = 20;

        grid.Columns[11].Format = cellFormat;
        grid.Columns[11].Width = 20;

        grid.Columns[12].Format = cellFormat;
        grid.Columns[12].Width = 20;

        grid.Columns[13].Format = cellFormat;
        grid.Columns[13].Width = 20;

        grid.Columns[14].Format = cellFormat;
        grid.Columns[14].Width = 20;

        // Columns 15 and 16 are the Remarks text and the Average string, which is formatted with
        // two decimals and a dot, for example 8.5 becomes "8.50" whatever the machine culture.
        grid.Columns[15].Format = cellFormat;
        grid.Columns[15].Width = 40;

        grid.Columns[16].Format = cellFormat;
        grid.Columns[16].Width = 40;

        // Header row height
        grid.Headers[0].Height = 40;

        // Paginate the grid over pages
        PdfLayoutFormat paginateOptions = new PdfLayoutFormat
        {
            Layout = PdfLayoutType.Paginate,
            Break = PdfLayoutBreakType.FitPage
        };

        // Draw the grid - Syncfusion will handle pagination if content is too long
        RectangleF bounds = grid.Draw(page, new PointF(10, yOffset), paginateOptions).Bounds;

        // With Paginate layout the grid can run onto further pages, and the returned Bounds
        // describe where the layout ended, so the caller continues below that bottom edge.
        return bounds.Bottom;
    }
}
