/*
 * Builds a one-page A4 weapon loan hand-out PDF. A header and footer are drawn first. Then three
 * underlined headings follow, each with a helper-drawn block: the issuer's member details, the
 * weapon details and the recipient's member details. One running vertical offset is passed through
 * every helper call, so each block starts where the previous one ended. The document is saved to a
 * timestamped file, reopened and compressed in place, and the outcome is reported through a
 * PdfResult.
 */
using PrinoVex.Helpers;
using PrinoVex.Models;

using Microsoft.Extensions.Logging;

using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports;

internal partial class WeaponLoanFlyer
{
	private readonly ILogger<WeaponLoanFlyer> _Log = App.Engine.LogFactory.CreateLogger<WeaponLoanFlyer>();
	private PdfHelper _PdfHelper = new();

	#region Weapons flyer collection report generation
	/// <summary>
	/// Success stays false if any step throws, because the exception is logged rather than
	/// rethrown; FileFolderPath may already be set when that happens.
	/// </summary>
	public async Task<PdfResult> Generate(WeaponsModel weapon, MemberData weaponsManager, MemberData memberdata)
	{
		PdfResult PdfResult = new();

		// Create new PDF document
		PdfDocument pdfDocument = new();
		using (pdfDocument)
		{
			// Set document compression
			pdfDocument.Compression = PdfCompressionLevel.BestSpeed;
			try
			{
				pdfDocument.PageSettings.Margins.Top = 0F;
				pdfDocument.PageSettings.Margins.Left = 20F;
				pdfDocument.PageSettings.Margins.Right = 20F;
				pdfDocument.PageSettings.Margins.Bottom = 0F;

				//Add new section
				PdfSection pdfSection = pdfDocument.Sections.Add();

				pdfSection.PageSettings.Orientation = PdfPageOrientation.Portrait;
				pdfSection.PageSettings.Size = PdfPageSize.A4;

				// Add page to the section
				PdfPage pdfPage = pdfSection.Pages.Add();

				// Graphics Initialization
				PdfGraphics pdfGraphics = pdfPage.Graphics;

				//Create the Front Page
				float yOffSet = 0.0F;
				// The offset returned after the header and footer are drawn is where the first
				// heading goes.
				yOffSet = await CreateDetailPage(pdfDocument, yOffSet, pdfSection);

				PdfFont PdfStandardFont = new Syncfusion.Pdf.Graphics.PdfStandardFont(PdfFontFamily.Helvetica, 20, PdfFontStyle.Bold | PdfFontStyle.Underline);
				pdfGraphics.DrawString("Uitgegeven door:", PdfStandardFont, PdfBrushes.Black, new PointF(10, yOffSet));

				// Each heading is followed by a fixed 30-point gap before its block starts.
				yOffSet += 30;
				yOffSet = await _PdfHelper.SignatureMemberDetails(pdfDocument, yOffSet, pdfSection, pdfPage, weaponsManager);

				pdfGraphics.DrawString("Wapendetails:", PdfStandardFont, PdfBrushes.Black, new PointF(10, yOffSet));

				yOffSet += 30;
				yOffSet = await _PdfHelper.WeaponDetails(pdfDocument, yOffSet, pdfSection, pdfPage, weapon);

				pdfGraphics.DrawString("Uitgegeven aan:", PdfStandardFont, PdfBrushes.Black, new PointF(10, yOffSet));
				yOffSet += 30;

				yOffSet = await _PdfHelper.SignatureMemberDetails(pdfDocument, yOffSet, pdfSection, pdfPage, memberdata);

				// The yyMMddHHmmss stamp has one-second resolution, so two flyers for the same
				// club number in the same second get the same path.
				PdfResult.FileFolderPath = Path.Combine(Core.Engine.GetPdfPath, $"WeaponsLoanHandOut_{weapon.WeaponClubNumber}_{DateTime.Now.ToString("yyMMddHHmmss")}.pdf");

				using (FileStream PdfFile = File.Open(PdfResult.FileFolderPath, FileMode.OpenOrCreate))
				{
					pdfDocument.Save(PdfFile);
				}

				// Reopening the saved file allows image compression; the argument-less Save writes
				// back to that same path.
				using (var pdfLoadedDocument = new PdfLoadedDocument(PdfResult.FileFolderPath))
				{
					// Initialize the PdfCompressionOptions
					PdfCompressionOptions compressionOptions = new()
					{
						// Compress the images also
						CompressImages = true
					};
					// Compress the document
					pdfLoadedDocument.Compress(compressionOptions);
					// Save the modified document. 
					pdfLoadedDocument.Save();
					// Close the Pdf documents
					pdfLoadedDocument.Close();
				}

				PdfResult.Success = true;
				pdfSection = null;
				pdfPage = null;
				pdfGraphics = null;
				PdfStandardFont = null;
			}
			catch (Exception ex)
			{
				_Log.LogError(ex, "Error generating SYTAREX report PDF");
			}

			pdfDocument = null;
			return PdfResult;
		}
	}
	#endregion

	/// <summary>
	/// The header advances yOffSet by ref, and the value PrintFooter returns is what the caller
	/// receives.
	/// </summary>
	private async Task<float> CreateDetailPage(PdfDocument pdfDocument, float yOffSet, PdfSection pdfSection)
	{
		// add header image
		PdfHelper.PrintContributionHeader(pdfDocument, pdfSection, ref yOffSet);

		yOffSet = await _PdfHelper.PrintFooter(pdfDocument, yOffSet);

		return yOffSet;
	}
}
