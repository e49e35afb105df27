/*
 * Builds an A4 portrait PDF letter billing a guest member for next year's contribution, saves it
 * in the app's PDF folder and returns a result with a success flag and the file path. Generate
 * creates and protects the document, prints the club header, then passes one vertical offset `y`
 * by reference through each PdfHelper row call so every line lands below the previous one. Two
 * awaited engine calls supply the admin email list and the treasurer's name partway through the
 * layout. After the footer, the file name is cleaned by ValidateFileName, any old file is deleted,
 * and the document is saved and closed. Any exception is logged and reported as Success = false.
 */
using PrinoVex.Core;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace PrinoVex.PdfReports
{
    internal class ContributionGuests
    {
        /// <summary>
        /// Success is set before the file is written, so a failure while saving still ends in the
        /// catch block and returns false. FileFolderPath may already hold the intended path in that
        /// case.
        /// </summary>
        public static async Task<PdfResult> Generate(MemberData data, string s_Lid)
        {
            PdfResult result = new PdfResult();

            try
            {
                PdfDocument doc = new PdfDocument();
                doc.Compression = PdfCompressionLevel.BestSpeed;
                PdfHelper mtp = new PdfHelper();

                doc.PageSettings.Margins.Top = 0;
                doc.PageSettings.Margins.Left = 20;
                doc.PageSettings.Margins.Right = 20;
                doc.PageSettings.Margins.Bottom = 0;
                PdfSection section = doc.Sections.Add();
                section.PageSettings.Orientation = PdfPageOrientation.Portrait;
                section.PageSettings.Size = PdfPageSize.A4;
                PdfPage page = section.Pages.Add();
                PdfGraphics g = page.Graphics;

                mtp.ProtectDocument(doc);
                PdfFont bold = new PdfStandardFont(PdfFontFamily.Helvetica, 20);
                PdfFont headerBoldUnderline = new PdfStandardFont(PdfFontFamily.Helvetica, 30, PdfFontStyle.Bold | PdfFontStyle.Underline);
                PdfFont headerBold = new PdfStandardFont(PdfFontFamily.Helvetica, 30, PdfFontStyle.Bold);

                // Running vertical position on the page, starting at the top edge. Each row helper
                // draws at `y` and advances it, so the order of the calls below is the order of
                // the lines in the letter.
                float y = 0;

                PdfHelper.PrintContributionHeader(doc, section, ref y);
                // Builds the gap between first name and surname. With Tussenv "van" it becomes "
                // van ", giving "Jan van Berg". Without it, a single space gives "Jan Berg".
                string initial = string.Empty;
                if (!string.IsNullOrWhiteSpace(data.Tussenv))
                {
                    initial = initial + " " + data.Tussenv + " ";
                }
                else
                {
                    initial = " ";
                }
                mtp.NormalTextRow(page, ref y, data.Roepnaam + initial + data.Naam, true, false);
                mtp.NormalTextRow(page, ref y, data.Adres, true, false);
                mtp.NormalTextRow(page, ref y, data.PC + " " + data.Woonplaats, true, false);
                mtp.EmptyRow(page, ref y);
                // Today's date as day-month-four-digit-year, after the place name.
                mtp.RightTextRow(page, ref y, "Den Helder, " + DateTime.Now.ToString("dd-MM-yyyy"));
                mtp.EmptyRow(page, ref y);
                // The subject and the invoice sentence name next year (Year + 1). The payment
                // deadline and the cancellation deadline below use the current year, because the
                // letter is produced in the year before the contribution year.
                mtp.UnderlineTextRow(page, ref y, "Onderwerp: Contributie BRIVEVIO “Marine” Den Helder " + (DateTime.Now.Year + 1).ToString(), true, false);
                mtp.EmptyRow(page, ref y);
                mtp.NormalTextRow(page, ref y, "Geachte " + data.Roepnaam + initial + data.Naam + ",", true, false);
                mtp.EmptyRow(page, ref y);
                mtp.NormalTextRow(page, ref y, "Hierbij ontvangt u de factuur voor de contributie van de schietvereniging voor " + (DateTime.Now.Year + 1).ToString() + ". Wij verzoeken u vriendelijk om de onderstaande informatie goed door te nemen.", true, false);
                mtp.EmptyRow(page, ref y);
                mtp.NormalTextRow(page, ref y, "Contributiebetaling", true, true);
                // The tab runs in the values roughly align the columns after labels of different
                // lengths. The amount is printed as stored, without formatting.
                mtp.LabelTextRow(page, ref y, "\t•\tBedrag:", "\t\t\t\t\t " + data.Contributie);
                mtp.LabelTextRow(page, ref y, "\t•\tBetalen vóór:", "\t\t\t1 december " + DateTime.Now.Year.ToString());
                mtp.LabelTextRow(page, ref y, "\t•\tRekeningnummer:", "\t" + App.Engine.ClubSettings.BankAccountNumber + " t.n.v. " + App.Engine.ClubSettings.BankAccountName);
                mtp.EmptyRow(page, ref y);
                mtp.NormalTextRow(page, ref y, "Verplichting t.b.v. van uw gastlidmaatschap", true, true);
                mtp.NormalTextRow(page, ref y, "Volgens het vernieuwde Huishoudelijk Reglement (artikel 1.13) moet u minimaal vijf keer per jaar bij ons komen schieten om uw gastlidmaatschap te behouden. Heeft u bijzondere omstandigheden waarbij u niet aan deze verplichting kan voldoen, laat het ons dan weten.", true, false);
                mtp.EmptyRow(page, ref y);
                mtp.NormalTextRow(page, ref y, "Verzoek", true, true);
                mtp.NormalTextRow(page, ref y, "Als u twijfelt over uw gastlidmaatschap bij BRIVEVIO, overweeg dan om iemand van de wachtlijst blij te maken door uw plek vrij te geven. Deelname aan wedstrijden is mogelijk zonder gastlidmaatschap. Besluit u later toch lid te blijven, dan wordt u onderaan de wachtlijst geplaatst.", true, false);
                mtp.EmptyRow(page, ref y);
                mtp.NormalTextRow(page, ref y, "Lidmaatschap opzeggen?", true, true);

                // Awaited here, before the row that embeds the joined address list in the
                // cancellation sentence.
                var emailslist = await App.Engine.GetMembersAdminEmailAddresses();
                mtp.NormalTextRow(page, ref y, "Wilt u uw lidmaatschap beëindigen? Zorg er dan voor dat wij uw opzegging schriftelijk of per e-mail (" + EmailHelper.ConvertEmailListToString(emailslist.ToList()) + ") ontvangen vóór 15 november " + (DateTime.Now.Year).ToString() + ". Bij te late opzegging wordt uw lidmaatschap automatisch doorgezet naar het volgende jaar (cf. HHR punt 23.10). U dient dan alsnog de contributie te voldoen.  ", true, false);
                mtp.EmptyRow(page, ref y);
                mtp.NormalTextRow(page, ref y, "Met vriendelijke groet,", true, false);
                mtp.EmptyRow(page, ref y);
                mtp.EmptyRow(page, ref y);
                mtp.NormalTextRow(page, ref y, await App.Engine.GetTreasurerName(), true, false);
                mtp.NormalTextRow(page, ref y, "Penningmeester BRIVEVIO “Marine” Den Helder", true, false);
                mtp.EmptyRow(page, ref y);
                mtp.EmptyRow(page, ref y);
                mtp.EmptyRow(page, ref y);
                mtp.NormalTextRow(page, ref y, "Deze brief is in een geautomatiseerd proces aangemaakt en wordt derhalve niet ondertekend.", true, false);


                // The footer helper returns the final vertical position.
                y = await mtp.PrintFooter(doc, y);
                result.Success = true;
                section = null;
                page = null;

                // Only the name part passes through ValidateFileName. For example, s_Lid "12",
                // Voornamen "Jan" and R_Naam "de/Berg" give "Contributiebrief_12_Jan_de_Berg_"
                // plus the year and ".pdf".
                result.FileFolderPath = Path.Combine(Engine.GetPdfPath, "Contributiebrief_" + s_Lid + "_" + ValidateFileName(data.Voornamen + "_" + data.R_Naam) + "_" + DateTime.Now.Year.ToString() + ".pdf");

                // The old file is deleted first because FileMode.OpenOrCreate does not truncate.
                // Saving a shorter document over a longer existing file would otherwise leave
                // stale trailing bytes.
                if (File.Exists(result.FileFolderPath))
                {
                    File.Delete(result.FileFolderPath);
                }

                using (FileStream fileStream = File.Open(result.FileFolderPath, FileMode.OpenOrCreate))
                {
                    doc.Save(fileStream);
                }
                // Called after the stream is disposed, so the saved bytes are already flushed
                // before the document's resources are released.
                doc.Close(true);
            }
            catch (Exception ex)
            {
                App.Engine.Logger.LogError(ex, "");
                result.Success = false;
            }
            return result;
        }

        /// <summary>
        /// Replaces only forward and back slashes with underscores, so "a/b\c" becomes "a_b_c".
        /// Other characters pass through unchanged, and a null name throws.
        /// </summary>
        public static string ValidateFileName(string name)
        {
            string oldName = name;
            string newName = oldName.Replace('/', '_').Replace('\\', '_');

            return newName;
        }

    }
}
