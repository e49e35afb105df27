/*
 * Builds a yearly PDF results report by stacking one section per sytarex type and caliber onto the
 * last page of a growing document, then merging a loaded template into that document after each
 * section. GenerateReportForSytarexType turns database results into SytarexRow objects by looking
 * up a member and a club for each result. It draws a header and a paginating grid, then returns
 * the y where the grid ended, or -1 when there were no rows. Generatereport feeds that y back in
 * as the next section's starting height. SortSytarexTypesByTableLength renders sections into
 * throwaway documents only to measure them and orders types by that measurement. Every catch logs
 * through _Log; only the sorting method keeps going after an error.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.PdfReports.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using System.Diagnostics;
using SizeF = Syncfusion.Drawing.SizeF;

namespace PrinoVex.PdfReports;

internal partial class SytarexReport
{
    /// <summary>
    /// Logger written to by every catch block shown here.
    /// </summary>
    private readonly ILogger _Log;

    /// <summary>
    /// Throws when the year has no types; any failure in a section aborts the whole report instead
    /// of skipping that section.
    /// </summary>
    public async Task<PdfDocument> Generatereport(int sytarexYear)
    {
      var pdfDocument = new PdfDocument();
      // The template path is reopened for every section, so the file must stay readable until the
      // loop ends.
      var templatePath = await PdfHelper.GetTempFileFromResourceAsync("PdfTemplate.pdf");

      var totalPages = await GetTotalPagesAsync(templatePath);
      var sytarexTypes = await ReportHelper.GetAllSytarexTypesPerYear(sytarexYear, App.Engine.Database);
      // An empty list stops the report before any page is created.
      if (sytarexTypes.Count == 0)
         throw new Exception($"Er zijn geen gegevens gevonden voor SYTAREX South Afrika {sytarexYear}");

      // Set starting rowOffSet
      var sizeF = new SizeF((float)MainPage.PdfOffSettings["SytarexReport"]["X"], (float)MainPage.PdfOffSettings["SytarexReport"]["Y"]);


      // sizeF.Height is the running y position shared across all sections; X is loaded but never
      // read here.
      foreach (var sytarexType in sytarexTypes)
      {
         var calibers = await App.Engine.Database.GetCalibersForSytarexType(sytarexType.RowGuid, sytarexYear);
         foreach (var caliber in calibers)
         {
            try
            {
               // A fresh template instance is loaded per section, and the using declaration
               // disposes it at the end of this iteration, after the merge.
               using var pdfTemplateDocument = new PdfLoadedDocument(templatePath);

               // Only the first section creates a page; later sections continue on the current
               // last page, so sections stack vertically.
               var pdfPage = pdfDocument.Pages.Count == 0 ? pdfDocument.Pages.Add() : pdfDocument.Pages[pdfDocument.Pages.Count - 1];
               var yOffSet = await GenerateReportForSytarexType(pdfPage, sizeF.Height, sytarexType, caliber, sytarexYear);

               // The merged result replaces pdfDocument, so the next iteration picks its last page
               // from the merged document.
               pdfDocument = PdfReport.MergePdf(pdfTemplateDocument, pdfDocument);

               // If a grid ends at y 480, the next section starts at 490; a -1 (no rows) keeps the
               // previous start so empty calibers leave no gap.
               sizeF.Height = yOffSet < 0 ? sizeF.Height : yOffSet + 10;
            }
            catch (Exception ex)
            {
               // The pause only happens under an attached debugger; the error is then logged and
               // rethrown wrapped.
               if (Debugger.IsAttached)
                  Debugger.Break();
               _Log.LogError(ex, "");
               throw new Exception("Fout bij het genereren van het SYTAREX-rapport.", ex);
            }
         }
      }

      return pdfDocument;
   }

   /// <summary>
   /// Orders types by a key built from each rendered caliber's end y, so a type appears once per
   /// caliber that rendered. The pdfPage parameter is not used.
   /// </summary>
   private async Task<List<SytarexTypes>> SortSytarexTypesByTableLength(PdfPage pdfPage, List<SytarexTypes> sytarexTypes, int sytarexYear, float yOffSet)
   {
      var sortedSytarexTypesByTableLengths = new SortedList<string, SytarexTypes>();
      foreach (var sytarexType in sytarexTypes)
      {
         var sytarexCards = await App.Engine.Database.GetCalibersForSytarexType(sytarexType.RowGuid, sytarexYear);
         foreach (var sytarexCard in sytarexCards)
         {
            try
            {
               // Each measurement uses its own single-page document, so nothing is drawn into the
               // real report.
               var pdfDocument = new PdfDocument();
               var page = pdfDocument.Pages.Add();
               var tableLength = await GenerateReportForSytarexType(page, yOffSet, sytarexType, sytarexCard, sytarexYear);
               pdfDocument.Close();

               // An end y of 312.5 for type "A" gives the key "312.5_A". A second caliber of the
               // same type with the same end y repeats that key, so Add throws; the catch below
               // logs it and skips that entry.
               sortedSytarexTypesByTableLengths.Add(tableLength.ToString() + "_" + sytarexType.Name, sytarexType);
            }
            catch (Exception ex)
            {
               Debugger.Break();
               _Log.LogError(ex, "Error sorting SYTAREX types by table length");
            }
         }
      }

      // Values come back in the SortedList's key order.
      return [.. sortedSytarexTypesByTableLengths.Values];
   }

   /// <summary>
   /// Renders one type and caliber section onto pdfPage starting at yOffSet. It returns the bottom
   /// of the grid on the page where it finished, or -1 when there are no results.
   /// </summary>
   private async Task<float> GenerateReportForSytarexType(PdfPage pdfPage, float yOffSet, SytarexTypes sytarexType, SytarexCards caliber, int sytarexYear)
   {
      var pdfDocument = new PdfDocument();
      var styles = new PdfGridStyle();
      // Paginate lets the grid continue onto following pages once it overflows the bounds given to
      // Draw.
      var layoutFormat = new PdfLayoutFormat()
      {
         Layout = PdfLayoutType.Paginate,
      };
      var pdfStringFormat = new PdfStringFormat()
      {
         LineAlignment = PdfVerticalAlignment.Top,
         Alignment = PdfTextAlignment.Left,
         WordWrap = PdfWordWrapType.Word
      };

      try
      {
         var rows = new List<SytarexRow>();
         var results = await App.Engine.Database.GetResultsForSytarexCard(sytarexType.RowGuid, caliber.RowGuid, sytarexYear);

         foreach (var result in results)
         {
            // Each result costs two extra queries: the member by number, then that member's club.
            var member = await App.Engine.Database.GetMemberByMemberNum(result.MemberID);
            var memberData = MemberData.From(member);
            var club = await App.Engine.Database.GetClubById(member.ClubGuid);

            var row = new SytarexRow
            {
               Gemiddeld = result.Average.ToString(),
               KlubNaam = club.ClubName,
               KlubKorteNaam = club.ShortClubName,
               Koplading = result.Leading.ToString(),
               Kwalifisering = result.Placement,
               Naam = memberData.FirstName + " " + memberData.LastName,
               Naam1 = memberData.FirstNameInitials + " " + memberData.LastNameInitials,
               Nommer = result.MemberID,
               Punt = result.Total.ToString(),
               Reeks = result.Series.ToString(),
            };
            rows.Add(row);
         }

         // Returning before any drawing means an empty caliber adds neither a header nor a grid.
         if(rows.Count == 0)
            return -1;

         // Columns bind to SytarexRow in order, and the widths add up to 635 points.
         // AllowRowBreakAcrossPages lets a tall row split over a page break.
         var pdfGrid = new PdfGrid()
         {
            DataSource = rows,
            AllowRowBreakAcrossPages = true,
            Columns =
         {
           new PdfGridTextColumn()
           {
             // The first four columns share the single pdfStringFormat instance and use 8pt header
             // fonts. The last six use clones with 10pt headers, so editing pdfStringFormat after
             // this point would reach only those four.
             Padding = new PdfPaddings(4,4,4,4),
             HeaderStyle = new PdfGridStyle()
             {
               Font = await PdfHelper.GetBarlowSemiCondensedFont(8f,PdfFontStyle.Bold),
             },
             Format = pdfStringFormat,
             Header = "Nommer",
             Width = 45,
           },
           new PdfGridTextColumn()
           {
             Padding = new PdfPaddings(4,4,4,4),
             HeaderStyle = new PdfGridStyle()
             {
               Font = await PdfHelper.GetBarlowSemiCondensedFont(8f,PdfFontStyle.Bold),
             },
             Format = pdfStringFormat,
             Header = "Naam & Van",
             Width = 80,
           },
           new PdfGridTextColumn()
           {
             Padding = new PdfPaddings(4,4,4,4),
             HeaderStyle = new PdfGridStyle()
             {
               Font = await PdfHelper.GetBarlowSemiCondensedFont(8f,PdfFontStyle.Bold),
             },
             Format = pdfStringFormat,
             Header = "Naam & Van(I)",
             Width = 80,
           },
           new PdfGridTextColumn()
           {
             Padding = new PdfPaddings(4,4,4,4),
             HeaderStyle = new PdfGridStyle()
             {
               Font = await PdfHelper.GetBarlowSemiCondensedFont(8f,PdfFontStyle.Bold),
             },
             Format = pdfStringFormat,
             Header = "Kwalifiseer",
             Width = 60,
           },
           new PdfGridTextColumn()
           {
             Padding = new PdfPaddings(4,4,4,4),
             HeaderStyle = new PdfGridStyle()
             {
               Font = await PdfHelper.GetBarlowSemiCondensedFont(10f,PdfFontStyle.Bold),
             },
             Format = pdfStringFormat.Clone() as PdfStringFormat,
             Header = "Kort Naam Klub",
             Width = 60,
           },
           new PdfGridTextColumn()
           {
             Padding = new PdfPaddings(4,4,4,4),
             HeaderStyle = new PdfGridStyle()
             {
               Font = await PdfHelper.GetBarlowSemiCondensedFont(10f,PdfFontStyle.Bold),
             },
             Format = pdfStringFormat.Clone() as PdfStringFormat,
             Header = "Volle Naam Klub",
             Width = 100,
           },
           new PdfGridTextColumn()
           {
             Padding = new PdfPaddings(4,4,4,4),
             HeaderStyle = new PdfGridStyle()
             {
               Font = await PdfHelper.GetBarlowSemiCondensedFont(10f,PdfFontStyle.Bold),
             },
             Format = pdfStringFormat.Clone() as PdfStringFormat,
             Header = "Reeks",
             Width = 50,
           },
           new PdfGridTextColumn()
           {
             Padding = new PdfPaddings(4,4,4,4),
             HeaderStyle = new PdfGridStyle()
             {
               Font = await PdfHelper.GetBarlowSemiCondensedFont(10f,PdfFontStyle.Bold),
             },
             Format = pdfStringFormat.Clone() as PdfStringFormat,
             Header = "Gemiddeld",
             Width = 60,
           },
           new PdfGridTextColumn()
           {
             Padding = new PdfPaddings(4,4,4,4),
             HeaderStyle = new PdfGridStyle()
             {
               Font = await PdfHelper.GetBarlowSemiCondensedFont(10f,PdfFontStyle.Bold),
             },
             Format = pdfStringFormat.Clone() as PdfStringFormat,
             Header = "Punt",
             Width = 50,
           },
           new PdfGridTextColumn()
           {
             Padding = new PdfPaddings(4,4,4,4),
             HeaderStyle = new PdfGridStyle()
             {
               Font = await PdfHelper.GetBarlowSemiCondensedFont(10f,PdfFontStyle.Bold),
             },
             Format = pdfStringFormat.Clone() as PdfStringFormat,
             Header = "Kopplaas",
             Width = 50,
           },
         }
         };

         var reportTitle = $"SYTAREX SUID AFRIKA {sytarexType.Name} {caliber.Name} {sytarexYear}";
         var pdfGraphics = pdfPage.Graphics;
         // The returned y lies below the drawn header and becomes the top of the grid.
         var yOffset = await PdfHelper.DrawSectionHeaderAsync(pdfGraphics, reportTitle, pdfPage.GetClientSize().Width, yOffSet);

         // The grid gets the full client width and a height 100 points short of the client area;
         // rows beyond that paginate.
         var gridResult = pdfGrid.Draw(pdfPage, new RectangleF(0, yOffset, pdfPage.Graphics.ClientSize.Width, pdfPage.Graphics.ClientSize.Height - 100), layoutFormat);
         // With bounds Y 40 and Height 300 on the final page, the section ends at 340.
         var lastPageYOffset = gridResult.Bounds.Height + gridResult.Bounds.Y;

         return lastPageYOffset;
      }
      catch (Exception ex)
      {
         // The wrapped exception reaches Generatereport, whose own catch wraps it again.
         _Log.LogError(ex, "");
         throw new Exception("Fout bij het genereren van het SYTAREX-rapport.", ex);
      }
   }

   /// <summary>
   /// Opens the template only to read its page count, returned as a float. There is no await, so it
   /// finishes synchronously, and any load failure is rethrown wrapped.
   /// </summary>
   private async Task<float> GetTotalPagesAsync(string templatePath)
   {
      try
      {
         using var pdfTemplateDocument = new PdfLoadedDocument(templatePath);
         return pdfTemplateDocument.Pages.Count;
      }
      catch (Exception ex)
      {
         throw new Exception("Fout bij het ophalen van het aantal pagina's.", ex);
      }
   }
}
