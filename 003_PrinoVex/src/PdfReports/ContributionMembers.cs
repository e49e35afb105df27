/*
 * Builds a Dutch contribution invoice letter as an A4 portrait PDF for one member and writes it to
 * the PDF folder. The letter is drawn row by row through PdfHelper calls that share a vertical
 * cursor passed by reference, so the order of the calls is the order on the page. The admin e-mail
 * addresses and the treasurer name are awaited from the engine partway through drawing. The result
 * reports the saved path and success, and any exception is logged and turned into a failed result.
 */
using System;
using Microsoft.Extensions.Logging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Core;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Views;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;

namespace PrinoVex.PdfReports
{
  internal class ContributionMembers
  {
    /// <summary>
    /// Returns a PdfResult whose FileFolderPath is set only after all rows and the footer are
    /// drawn, so a failure before saving leaves it unset with Success false.
    /// </summary>
    public static async Task<PdfResult> Generate(MemberData data, string s_Lid)
    {
      var _pdfResult = new PdfResult();
      PdfDocument document = new PdfDocument();
      document.Compression = PdfCompressionLevel.BestSpeed;
      PdfHelper pdfHelper = new PdfHelper();

      PdfSection section = null;
      PdfPage pdfPage = null;
      // Vertical drawing cursor that each helper advances; resetting it mid-page would make rows
      // overlap.
      float y = 0;

      try
      {
        //initial setup
        document.PageSettings.Margins.Top = 0f;
        document.PageSettings.Margins.Left = 20f;
        document.PageSettings.Margins.Right = 20f;
        document.PageSettings.Margins.Bottom = 0f;

        section = document.Sections.Add();
        section.PageSettings.Orientation = Syncfusion.Pdf.PdfPageOrientation.Portrait;
        section.PageSettings.Size = PdfPageSize.A4;
        pdfPage = section.Pages.Add();

        var graphics = pdfPage.Graphics;
        pdfHelper.ProtectDocument(document);

        PdfFont normalFont = new PdfStandardFont(PdfFontFamily.Helvetica, 20f);
        PdfFont underlinedFont = new PdfStandardFont(PdfFontFamily.Helvetica, 30f, PdfFontStyle.Bold | PdfFontStyle.Underline);
        PdfFont titleFont = new PdfStandardFont(PdfFontFamily.Helvetica, 30f, PdfFontStyle.Bold);

        //pdf header
        y = 0;
        PdfHelper.PrintContributionHeader(document, section, ref y);

        string fullname = string.Empty;

        // Builds the middle of the name: Roepnaam "Jan", Tussenv "van der" and Naam "Berg" give
        // "Jan van der Berg", and an empty Tussenv gives "Jan Berg".
        if (!string.IsNullOrWhiteSpace(data.Tussenv))
        {
          fullname = " " + data.Tussenv + " ";
        }
        else
        {
          fullname = " ";
        }

        pdfHelper.NormalTextRow(pdfPage, ref y, data.Roepnaam + fullname + data.Naam);
        pdfHelper.NormalTextRow(pdfPage, ref y, data.Adres);
        pdfHelper.NormalTextRow(pdfPage, ref y, data.PC + " " + data.Woonplaats);
        pdfHelper.EmptyRow(pdfPage, ref y);
        pdfHelper.RightTextRow(pdfPage, ref y, "Voorstad, " + DateTime.Now.ToString("dd-MM-yyyy"));
        pdfHelper.EmptyRow(pdfPage, ref y);

        // Subject and intro name the next year (2025 when run in 2024), while the payment date and
        // cancellation deadline below use the current year.
        pdfHelper.UnderlineTextRow(pdfPage, ref y, "Onderwerp: Contributie SV “Voorbeeld” Voorstad " + (DateTime.Now.Year + 1));
        pdfHelper.EmptyRow(pdfPage, ref y);
        pdfHelper.NormalTextRow(pdfPage, ref y, "Geachte " + data.Roepnaam + fullname + data.Naam + ",");
        pdfHelper.EmptyRow(pdfPage, ref y);
        pdfHelper.NormalTextRow(pdfPage, ref y, "Hierbij ontvangt u de factuur voor de contributie van de schietvereniging voor " + (DateTime.Now.Year + 1) + ". Wij verzoeken u vriendelijk om de onderstaande informatie goed door te nemen.");
        pdfHelper.EmptyRow(pdfPage, ref y);
        pdfHelper.NormalTextRow(pdfPage, ref y, "Contributiebetaling", true, true, 10);
        // Tab characters line the values up in one column after labels of different lengths.
        pdfHelper.LabelTextRow(pdfPage, ref y, "\t•\tBedrag:", "\t\t\t\t\t " + data.Contributie);
        pdfHelper.LabelTextRow(pdfPage, ref y, "\t•\tBetalen vóór:", "\t\t\t1 december " + DateTime.Now.Year);
        pdfHelper.LabelTextRow(pdfPage, ref y, "\t•\tRekeningnummer:", "\t" + App.Engine.ClubSettings.BankAccountNumber + " t.n.v. " + App.Engine.ClubSettings.BankAccountName);

        pdfHelper.EmptyRow(pdfPage, ref y);

        pdfHelper.NormalTextRow(pdfPage, ref y, "Lidmaatschap opzeggen?", true, true, 10);

        // The address list is awaited while drawing, so a slow or failing lookup delays or aborts
        // the whole letter through the catch below.
        var membersAdminEmails = await App.Engine.GetMembersAdminEmailAddresses();
        pdfHelper.NormalTextRow(pdfPage, ref y, "Wilt u uw lidmaatschap beëindigen? Zorg er dan voor dat wij uw opzegging schriftelijk of per e-mail (" +
                                                EmailHelper.ConvertEmailListToString(membersAdminEmails.ToList()) + ") ontvangen vóór 15 november " + DateTime.Now.Year +
                                                ". Bij te late opzegging wordt uw lidmaatschap automatisch doorgezet naar het volgende jaar (cf. HHR punt 23.10). U dient dan alsnog de contributie te voldoen.  ");

        pdfHelper.EmptyRow(pdfPage, ref y);

        pdfHelper.NormalTextRow(pdfPage, ref y, "Te laat met betalen?", true, true, 10);
        pdfHelper.NormalTextRow(pdfPage, ref y, "Indien de betaling niet op tijd is ontvangen, zijn wij genoodzaakt uw KNSA - lidmaatschap op te zeggen.U kunt zich na betaling opnieuw inschrijven, maar hier zijn extra kosten aan verbonden.");
        pdfHelper.EmptyRow(pdfPage, ref y);

        pdfHelper.NormalTextRow(pdfPage, ref y, "Met vriendelijke groet,");
        pdfHelper.EmptyRow(pdfPage, ref y);
        pdfHelper.EmptyRow(pdfPage, ref y);

        var treasurerName = await App.Engine.GetTreasurerName();
        pdfHelper.NormalTextRow(pdfPage, ref y, treasurerName);
        pdfHelper.NormalTextRow(pdfPage, ref y, "Penningmeester SV “Voorbeeld” Voorstad");
        pdfHelper.EmptyRow(pdfPage, ref y);
        pdfHelper.EmptyRow(pdfPage, ref y);
        pdfHelper.EmptyRow(pdfPage, ref y);
        pdfHelper.NormalTextRow(pdfPage, ref y, "Deze brief is in een geautomatiseerd proces aangemaakt en wordt derhalve niet ondertekend.");
        // The footer call returns the updated cursor instead of taking it by reference.
        y = await pdfHelper.PrintFooter(document, y);

        // The file name uses Voornamen and R_Naam rather than the names printed in the letter;
        // s_Lid "12", "Jan" and "A/B" give Contributiebrief_12_Jan_A_B_2024.pdf.
        _pdfResult.FileFolderPath = Path.Combine(Engine.GetPdfPath, "Contributiebrief_" + s_Lid + "_" + ValidateFileName(data.Voornamen + "_" + data.R_Naam) + "_" + DateTime.Now.Year + ".pdf");

        // FileMode.OpenOrCreate does not truncate an existing file, so deleting first keeps a
        // shorter new PDF from ending in leftover bytes.
        if (File.Exists(_pdfResult.FileFolderPath))
        {
          File.Delete(_pdfResult.FileFolderPath);
        }

        using (FileStream fileStream = File.Open(_pdfResult.FileFolderPath, FileMode.OpenOrCreate))
        {
          // Save PDF fil   
          document.Save(fileStream);
        }
        // Closes the document only after the stream is disposed, so the file is fully written
        // first.
        document.Close(true);

        _pdfResult.Success = true;
      }
      catch (Exception ex)
      {
        App.Engine.Logger.LogError(ex, "");
        _pdfResult.Success = false;
      }

      return _pdfResult;
    }

    /// <summary>
    /// Replaces only forward and back slashes with underscores, so a name cannot add directory
    /// levels to the combined path; other characters pass through unchanged.
    /// </summary>
    private static string ValidateFileName(string fileName)
    {
      return fileName.Replace('/', '_').Replace('\\', '_');
    }
  }
}
