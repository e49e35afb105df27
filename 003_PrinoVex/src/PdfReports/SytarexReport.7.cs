/*
 * Builds the SYTAREX competition PDF for one competition type. Member IDs for the type lead to
 * their cards, and each card becomes a SytarexRow from the member's name, the caliber's
 * localization key, a maximum score picked by card tier and a score computed from that card's
 * results. The rows are the data source of a paginated PdfGrid, which CreateDocument creates and
 * draws on the first page below the area from GetGridTitleSize, with two header rows from
 * CreateHeader. The document is then saved under a file name chosen by the type.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.PdfReports.Models;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Tables;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.PdfReports
{
    internal partial class SytarexReport
    {
        /// <summary>
        /// Creates an SYTAREX competition report PDF for the specified record type.
        /// </summary>
        /// <param name="sytarexType">Determines whether the report uses regular SYTAREX Basis data or Shotgun SYTAREX data.</param>
        /// <returns>Returns the total calculated sum.</returns>
        public async Task<float> CreateSytarex(SytarexTypes sytarexType)
        {
            /*  Determine the full title of the comptition: e.g. 'SYTAREX Regular 2026 9mm' or 'SYTAREX Regular 2025 .22 Sport'.
             *  Discipline will remain empty for SYTAREXBasis.
             */
            string discipline = string.Empty;
            // The rows are copied into this object list later because CreateDocument takes a
            // List<object> as the grid's data source.
            List<object> gridRecords = new List<object>();
            List<SytarexRow> sytarexRows = new List<SytarexRow>();

            // All cards for the type's members are loaded in one query, but results, the member
            // and the caliber are then fetched per card, so each card costs several database
            // calls.
            List<Guid> sytarexMembers = await App.Engine.Database.GetSytarexMembers(sytarexType);
            List<SytarexCards> sytarexCards = await App.Engine.Database.GetSytarexCardsByMembers(sytarexMembers);

            foreach (SytarexCards sytarex_card in sytarexCards)
            {
                // Results are looked up by the card's RowGuid. This call sits outside the try
                // block, so a null RowGuid or a failing query ends the whole report instead of
                // skipping the card.
                List<SytarexResults> sytarexResults = await App.Engine.Database.GetSytarexResultsByMember(sytarex_card.RowGuid!.Value);
                MemberData? found_member = null;

                try
                {
                    // If no member comes back, the found_member! dereference below throws a
                    // NullReferenceException, which the catch handles by skipping this card.
                    found_member = await App.Engine.Database.GetMemberFromShortName(sytarex_card.ShortName);
                    {
                        // A missing caliber gives an empty caliber column rather than an error.
                        Caliber? row_caliber = await App.Engine.Database.GetCaliberByRowGuid(sytarex_card.CaliberRowGuid);

                        // maxScore is chosen by card tier, with the same values for both types.
                        // For example, a Silver card in a Basis report gives 190. Any other tier
                        // or type gives 0.
                        sytarexRows.Add(new SytarexRow()
                        {
                            shortName = Helpers.LastnameComma(found_member!.LastName, found_member!.FirstName),
                            caliber = row_caliber == null ? string.Empty : row_caliber.LocalizationKey,
                            maxScore = sytarex_card.CardType switch
                            {
                                SytarexCardTypes.Gold => sytarexType switch
                                {
                                    SytarexTypes.Basis => 195,
                                    SytarexTypes.Shotgun => 195,
                                    _ => 0
                                },
                                SytarexCardTypes.Silver => sytarexType switch
                                {
                                    SytarexTypes.Basis => 190,
                                    SytarexTypes.Shotgun => 190,
                                    _ => 0
                                },
                                SytarexCardTypes.Bronze => sytarexType switch
                                {
                                    SytarexTypes.Basis => 185,
                                    SytarexTypes.Shotgun => 185,
                                    _ => 0
                                },
                                _ => 0
                            },
                            sytarexType = sytarexType,
                            score = CalculatedScore(sytarexResults)
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged. The card gets no row and the loop continues, so
                    // the caller is not told that a card was dropped.
                    Debug.WriteLine($"SytarexReport.CreateSytarex() Exception: {ex.Message}");
                }
            }
            // The document is built even when no card produced a row. The grid layout below is
            // driven by gridRecords, which is filled from sytarexRows.
            PdfDocument pdfDocument = new PdfDocument();
            // CreateDocument draws the grid on Pages[0], which is this page. Further pages come
            // only from grid pagination.
            PdfPage pdfPage = pdfDocument.Pages.Add();
            PdfGraphics g = pdfPage.Graphics;
            
            try
            {

                /*  Build up a Grid, table, from the relevant record data.
                 */

                PdfGridStyle gridStyle = new PdfGridStyle()
                {
                    BackgroundImage = new PdfBitmap(Helpers.AdjustImageLocation("PrinoVex.Resources.Raw.BrivevioLogoSytarex.png")),
                };

                // This empty-rectangle result is only a starting value and is replaced by the
                // result of CreateDocument.
                PdfLayoutResult layoutResult = new PdfLayoutResult(pdfPage, new RectangleF());
                
                // discipline is still empty here, so the title area is measured without a
                // discipline.
                RectangleF titleBounds = GetGridTitleSize(g, discipline);
                const float space = 10;

                PdfGrid pdfGrid = null;
                // The grid starts 10 points below the title and shares its X and width. For
                // example, title bounds (0, 0, 500, 20) give grid bounds (0, 30, 500, 20).
                RectangleF pdfGridBounds = new RectangleF(titleBounds.X, titleBounds.Y + titleBounds.Height + space,
                                                          titleBounds.Width, titleBounds.Height);

                // The grid is passed by ref because CreateDocument creates it, and the caller
                // keeps that same instance.
                gridRecords.AddRange(sytarexRows);
                layoutResult = CreateDocument(pdfDocument, ref pdfGrid, gridRecords, gridStyle, pdfGridBounds);

                PdfStringFormat format = new PdfStringFormat()
                {
                    LineAlignment = PdfVerticalAlignment.Middle,
                    Alignment = PdfTextAlignment.Center,
                };

                // Debug.Assert only fires in debug builds. In a release build a null result passes
                // on silently.
                Debug.Assert(layoutResult != null, $"CreateDocument() returned a null PdfLayoutResult");

                PdfLayoutFormat layoutFormat = new PdfLayoutFormat()
                {
                    Layout = PdfLayoutType.Paginate,
                    Break = PdfLayoutBreakType.FitPage
                };
                // The grid is already drawn by CreateDocument, so it is not drawn again here.

                layoutFormat = new PdfLayoutFormat()
                {
                    Layout = PdfLayoutType.Paginate,
                    Break = PdfLayoutBreakType.FitPage
                };

                // The file name follows the competition type, and a new report overwrites a
                // previous report of the same type.
                pdfDocument.Save(sytarexType == SytarexTypes.Shotgun ? "SytarexShotgun.pdf" : "SytarexBasis.pdf");
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"SytarexReport.CreateSytarex() Exception: {ex.Message}");
                // A bare throw keeps the original stack trace, and it also skips the return below.
                throw;
            }
            // Failures are rethrown; success returns 0, so the return value itself does not
            // tell the caller whether a file was written.
            return 0.0f;
        }
        #region Create Grid and Cells

        /// <summary>
        /// Creates the grid through the ref parameter, adds the header rows, binds the records as
        /// the data source and draws everything in one step. It returns the layout result of that
        /// draw.
        /// </summary>
        PdfLayoutResult CreateDocument(PdfDocument pdfDocument, ref PdfGrid pdfgrid,
                                      List<object>? gridRecords, PdfGridStyle pdfGridStyle,
                                      RectangleF pdfGridBounds)
        {
            // The null check only holds in debug builds. DataSource is then set with the
            // null-forgiving operator.
            Debug.Assert(gridRecords != null);

            // Create empty grid for SYTAREX report.
            pdfgrid = new PdfGrid()
            {
                ApplyOuterBorder = true,
                Style = pdfGridStyle,
                
                // Enables splitting of cells at page.
                RepeatHeader = true,
                AllowRowBreakingAcrossPages = true,
                DataSource = gridRecords!
            };

            // Headers are added before Draw so that they are part of the layout. With RepeatHeader
            // set, they are repeated on each page the grid spans.
            CreateHeader(pdfgrid, pdfDocument);

            // Paginate with FitPage lets the grid continue on newly added pages when the rows do
            // not fit. The returned result describes where the drawing ended.
            return pdfgrid.Draw(pdfDocument.Pages[0], pdfGridBounds, new PdfGridLayoutFormat()
            {
                Break = PdfLayoutBreakType.FitPage,
                Layout = PdfLayoutType.Paginate
            });
        }

        void CreateHeader(PdfGrid pdfGrid, PdfDocument pdfDocument)
        {
            // The first header row is a single empty cell spanning the five columns, which gives a
            // blank band above the column captions.
            PdfGridRow row0 = new PdfGridRow(pdfGrid);
            row0.IsSupportGrouping = false;
            row0.Cells.Add(new PdfGridCell(pdfGrid)
            {
                ColumnSpan = 5
            });

            // The order matters: this blank row is added first, so it sits above the caption row.
            pdfGrid.Headers.Add(row0);

            // The caption row has exactly five cells, matching the ColumnSpan of the band above.
            PdfGridRow row1 = new PdfGridRow(pdfGrid)
            {
                IsHeaderRow = true
            };

            // The name column is left-aligned. The other captions are centered.
            row1.Cells.Add(new PdfGridCell(pdfGrid)
            {
                Value = "#NAME",
                StringFormat = new PdfStringFormat(PdfTextAlignment.Left, PdfVerticalAlignment.Middle),
                
            }); ;
            row1.Cells.Add(new PdfGridCell(pdfGrid)
            {
                Value = "CAL.",
                StringFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Middle),
            });
            row1.Cells.Add(new PdfGridCell(pdfGrid)
            {
                Value = "TRIGG.",
                StringFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Middle),
            });
            row1.Cells.Add(new PdfGridCell(pdfGrid)
            {
                Value = "ATTEMPTS (80)",
                StringFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Middle),
            });
            row1.Cells.Add(new PdfGridCell(pdfGrid)
            {
                Value = "TOTAL",
                StringFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Middle),
            });

            foreach (PdfGridCell cell in row1.Cells)
            {
                // The background is the current system Highlight color, converted to ARGB, so its
                // shade follows the machine's color settings.
                cell.Style.BackgroundBrush = new PdfSolidBrush(System.Drawing.SystemColors.Highlight.ToArgb());
            }
            // The caption row is added second, so it sits below the blank band.
            pdfGrid.Headers.Add(row1);
        }
        #endregion
    }
}
