/*
 * Builds a one-day gun cage sales section for training ammunition in the class's shared PDF
 * document. CreateGunCageSalesReport first makes one record for each ammunition with a positive
 * sold amount on the date, holding its credit and cash totals. It then groups those records by
 * ammunition key and draws one grid per group below a dated heading. Each grid queries the
 * database again for names, amounts and totals. The method returns 0 in every case and adds no
 * pages when nothing sold.
 */
using PrinoVex.Database.Models;
using PrinoVex.Managers;
using PrinoVex.Models;
using PrinoVex.PdfReports.Models;
using Microsoft.Maui.Controls;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SizeF = Syncfusion.Drawing.SizeF;
using static PrinoVex.PdfReports.CorrectieReport;

namespace PrinoVex.PdfReports
{
    internal partial class GunCageSalesReport
    {
        public async Task<float> CreateGunCageSalesReport(DateTime date)
        {
            List<object> items = new List<object>();
            List<Models.GunCageSalesReport.ReportData> datas = new List<Models.GunCageSalesReport.ReportData>();

            List<Caliber> calibers;
            calibers = await App.Engine.Database.GetCalibers();
            foreach (Ammunition ammunition in await App.Engine.Database.GetAmmunition())
            {
                Caliber caliber;
                // Linear search for the caliber whose RowGuid matches the ammunition's
                // CaliberRowGuid; caliber ends as null when no caliber matches.
                using (List<Caliber>.Enumerator enumerator2 = calibers.GetEnumerator())
                {
                    do
                    {
                        if (!enumerator2.MoveNext())
                        {
                            caliber = null!;
                            break;
                        }
                        caliber = enumerator2.Current;
                    }
                    while (!(caliber.RowGuid == ammunition.CaliberRowGuid));
                }
                // A record is made only when GetAmountSold, queried with the "TrainingAmmunition"
                // key, reports more than zero for the date.
                uint nSold = await GetAmountSold(ammunition.RowGuid, date, "TrainingAmmunition");
                if (nSold > 0)
                {
                    // The record's iDeal field takes the credit payment total, while the grid's
                    // i-Deal column below is read separately with EnumPaymentType.ideal.
                    double iDeal = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(ammunition.RowGuid, date, EnumPaymentType.credit);
                    Models.GunCageSalesReport.ReportData reportDatas;
                    Models.GunCageSalesReport.ReportData reportData = (reportDatas = new Models.GunCageSalesReport.ReportData()
                    {
                        dataKey = ammunition.RowGuid,
                        iDeal = iDeal
                    });
                    // Contant is the cash total of the ammunition.
                    double contant = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(ammunition.RowGuid, date, EnumPaymentType.cash);
                    reportDatas.Contant = contant;
                    datas.Add(reportData);
                }
            }
            foreach (Models.GunCageSalesReport.ReportData data in datas)
            {
                items.Add(data);
            }
            // Returning here, before any page is added, leaves the document unchanged when nothing
            // was sold on the date.
            if (items.Count <= 0)
            {
                return 0f;
            }
            // The width of this freshly added page sets the grid width; the heading and grids are
            // drawn on the page added next.
            float num = document.Pages.Add().Graphics.ClientSize.Width;
            SizeF size = new SizeF(num, 0f);
            IEnumerable<object> groups;
            PdfGridStyle pdfGridStyle = new PdfGridStyle();
            PdfStringFormat pdfStringFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Top);
            PdfPage pdfPage = document.Pages.Add();
            float num1 = 0f;
            PdfStandardFont pdfStandardFont = new PdfStandardFont(PdfFontFamily.Helvetica, 11f, PdfFontStyle.Bold);
            if (App.Engine.Settings.DrawLogoOnGunCageSalesReport)
            {
                DrawLogo(pdfPage);
            }
            num1 += pdfStandardFont.Height + 20f;
            pdfPage.Graphics.DrawString("Verkoop soorten voor: " + date.ToString("dd/MM/yyyy"), pdfStandardFont, PdfBrushes.Black, new RectangleF(0f, num1 - 20f, pdfPage.Graphics.ClientSize.Width, pdfStandardFont.Height), pdfStringFormat);
            // num1 is the running vertical position: 80 points below the heading sits the gray
            // VertrekAmmo box, and 180 points further down the first grid starts.
            num1 = num1 + 80f;
            pdfPage.Graphics.DrawRectangle(PdfPens.Black, PdfBrushes.LightGray, new RectangleF(0f, num1, 200f, 60f));
            pdfPage.Graphics.DrawString("VertrekAmmo", pdfStandardFont, PdfBrushes.Black, 100f, num1 + 20f, pdfStringFormat);
            num1 = num1 + 180f;
            // Records are grouped by their ammunition RowGuid, and each group yields one grid.
            groups =
                from o in items
                group o by ((Models.GunCageSalesReport.ReportData)o).dataKey;
            foreach (IGrouping<Guid?, object> group in groups)
            {
                List<Ammunition> ammunition = await App.Engine.Database.GetAmmunition();
                // Single throws when no ammunition or more than one has the group's key; the
                // ammunition list is fetched again for every group.
                Ammunition ammunition1 = ammunition.Single<Ammunition>((Ammunition o) => o.RowGuid == group.Key.Value);
                Caliber caliber = await App.Engine.Database.GetCaliberByRowGuid(ammunition1.CaliberRowGuid);
                Guid? key = group.Key;
                string str = key.HasValue ? key.GetValueOrDefault().ToString() : null;
                PrinoVex.Models.PdfGrid pdfGrid = new PrinoVex.Models.PdfGrid(pdfPage, size, new List<string>()
                {
                    (await App.Engine.Database.GetAmmunitionTypeByRowGuid(ammunition1.AmmunitionTypeRowGuid)).Name + " " +
                    caliber.Name + " " +
                    ammunition1.Comments + " " +
                    str,
                    "Aantal",
                    "Eenheden",
                    "i-Deal",
                    "Contant",
                    "Totaal",
                    "Totaal uren",
                    "Opmerkingen"
                }, group.Count<object>(), pdfGridStyle);
                uint u = await GetAmountSold(ammunition1.RowGuid, date, "TrainingAmmunition");
                uint num2 = u;
                uint num3 = u;
                PdfGridRowCollection rows = pdfGrid.Rows;
                // Values go into the group's last row, and num4 is that row's index, which also
                // selects the group element whose Contant is shown.
                PdfGridRow item = rows[group.Count<object>() - 1];
                int num4 = rows.IndexOf(item);
                string str2 = num3.ToString();
                // Eeneenhied is shown as a number when, after the replacements, it is a plain
                // unsigned integer, and as text otherwise; a null Eeneenhied throws.
                string str3 = caliber.Eeneenhied.Replace("\"", "\'\'").Replace(",", ".").Replace("//", string.Concat(num2, "//"));
                if (uint.TryParse(str3, out uint eenheden))
                {
                    str3 = eenheden.ToString();
                }
                double num5 = await App.Engine.Database.GetSoldTotalByMetaDataRowGuid(ammunition1.RowGuid, date, EnumPaymentType.ideal);
                // Totaal is the unit Price times the amount sold, so a price of 0.5 with 200 sold
                // gives 100.
                item.SetValues(str, str2, str3, num5.ToString(), ((Models.GunCageSalesReport.ReportData)group.ElementAt<object>(num4)).Contant.ToString(), (ammunition1.Price * (double)u).ToString(), caliber.AantalUren.ToString(), "");
                // Draw returns the grid's bottom position, and a 20-point gap separates it from
                // the next grid.
                num1 = (float)pdfGrid.Draw(num1) + 20f;
            }
            // A trailing page is added after the last grid, so anything drawn later starts on a
            // fresh page.
            document.Pages.Add();
            return 0f;
        }
    }
}
