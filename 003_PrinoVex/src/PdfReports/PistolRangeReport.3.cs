/*
 * Writes the opening block of a pistol range PDF report. It first loads the shooter by the range
 * record's shooter id and prints the full name. It then prints two numbered notes and a legend of
 * four weapon types. Each helper call receives yOffset by reference and may move it down the page.
 * The method returns the final offset so the caller can keep drawing below this block. Any failure
 * is wrapped by ReportException and rethrown.
 */
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Helper;
using PrinoVex.Models;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using System;
using SizeF = Syncfusion.Drawing.SizeF;
using static PrinoVex.PdfReports.PdfHelper;

namespace PrinoVex.PdfReports;

partial class PistolRangeReport {
	async Task<float> WritePdfReport(PdfPage page, float yOffset) {
		try {
			ShooterDataModel? shooterDataModel = await DaoShooter.GetById(this._PistolRange.ShooterId);

			MemberData member = await MemberData.Convert(shooterDataModel);

			SizeF sizeF = this._PdfHelper.NormalTextRow(page, ref yOffset, this.verFontSize * 2, member.FullName, true, false, 10);

			// Only FullName is needed, so the member is disposed right after the name has been
			// drawn.
			member.Dispose();

			sizeF = this._PdfHelper.NormalTextRow(page, ref yOffset, this.verFontSize * 3, "1) Indien schieten niet doorgaat, deze lijst wel invullen en bij bijzonderheden vermelden met redenen", verDataStringSize: 8, bold: true);

			sizeF = this._PdfHelper.NormalTextRow(page, ref yOffset, this.verFontSize * 3, "2) Tijden conform schriftelijke afspraken", verDataStringSize: 8, bold: true);

			// Stores the position below the two notes in a field, so it remains available after
			// this method returns.
			this._TableRiffleRange_YOffset = yOffset;

			sizeF = this._PdfHelper.EmptyRow(page, ref yOffset, 10);

			//Titel
			sizeF = this._PdfHelper.NormalTextRow(page, ref yOffset, this.verFontSize * 4, "Wapentype", bold: true, verDataStringSize: 10, pdfBrush: PdfBrushes.Red);

			// Each legend entry starts a new running width from its red number. The next piece is
			// drawn at verFontSize * 4 plus that width, with 2 units of gap after the number and
			// after the abbreviation. For example, with verFontSize 10, a "1" 6 wide and "KKP: "
			// 25 wide, the abbreviation starts at 48 and the description at 75.
			sizeF = this._PdfHelper.NormalTextRow(page, ref yOffset, this.verFontSize * 4, "1", verDataStringSize: 10, pdfBrush: PdfBrushes.Red);
			sizeF.Width += 2;
			sizeF.Width += this._PdfHelper.NormalTextRow(page, ref yOffset, this.verFontSize * 4 + sizeF.Width, "KKP: ", verDataStringSize: 10).Width + 2;
			sizeF.Width += this._PdfHelper.NormalTextRow(page, ref yOffset, this.verFontSize * 4 + sizeF.Width, "klein kaliber pistool (tot en met .22 / 5.6mm)", true, false, 10).Width;

			// Reassigning sizeF discards the previous entry's accumulated width, so this row
			// measures from its own number.
			sizeF = this._PdfHelper.NormalTextRow(page, ref yOffset, this.verFontSize * 4, "2", verDataStringSize: 10, pdfBrush: PdfBrushes.Red);
			sizeF.Width += 2;
			sizeF.Width += this._PdfHelper.NormalTextRow(page, ref yOffset, this.verFontSize * 4 + sizeF.Width, "KKG:", verDataStringSize: 10).Width + 2;
			sizeF.Width += this._PdfHelper.NormalTextRow(page, ref yOffset, this.verFontSize * 4 + sizeF.Width, "klein kaliber geweer (tot en met .22 / 5.6mm)", true, false, 10).Width;

			sizeF = this._PdfHelper.NormalTextRow(page, ref yOffset, this.verFontSize * 4, "3", verDataStringSize: 10, pdfBrush: PdfBrushes.Red);
			sizeF.Width += 2;
			sizeF.Width += this._PdfHelper.NormalTextRow(page, ref yOffset, this.verFontSize * 4 + sizeF.Width, "GKP:", verDataStringSize: 10).Width + 2;
			sizeF.Width += this._PdfHelper.NormalTextRow(page, ref yOffset, this.verFontSize * 4 + sizeF.Width, "groot kaliber pistool (groter dan .22 / 5.6mm)", true, false, 10).Width;

			sizeF = this._PdfHelper.NormalTextRow(page, ref yOffset, this.verFontSize * 4, "4", verDataStringSize: 10, pdfBrush: PdfBrushes.Red);
			sizeF.Width += 2;
			sizeF.Width += this._PdfHelper.NormalTextRow(page, ref yOffset, this.verFontSize * 4 + sizeF.Width, "GKG:", verDataStringSize: 10).Width + 2;
			sizeF.Width += this._PdfHelper.NormalTextRow(page, ref yOffset, this.verFontSize * 4 + sizeF.Width, "groot kaliber geweer (groter dan .22 / 5.6mm)", true, false, 10).Width;

			sizeF = this._PdfHelper.EmptyRow(page, ref yOffset, 10);

			// This offset includes the trailing empty row.
			float yOffsetAfter = yOffset;

			return yOffsetAfter;
		} catch (Exception ex) {
			throw ReportException(ex);
		}
	}
}
