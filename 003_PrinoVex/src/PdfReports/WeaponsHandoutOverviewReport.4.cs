/*
 * Builds the weapon hand-out sections of a PDF report from the hand-out history. Each public
 * method does the same three things in order: it draws a report header, it draws a row of column
 * headings, and it reads the full hand-out history. It then keeps only some records: those still
 * out, those still out and handed out this month, every record, or those returned. For each kept
 * record it looks up the shooter, then the member, then the weapon, and draws one bordered
 * six-column grid row at x = 10 per record. Every method takes a y offset and returns the new one,
 * so a caller can chain sections on a page. Header and data grids share the width fields below, so
 * they line up.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Services;
using Microsoft.Maui.ApplicationModel;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using Color = Syncfusion.Drawing.Color;
using PointF = Syncfusion.Drawing.PointF;

namespace PrinoVex.PdfReports
{
    // De verstrekking staat onder 2 "vorm" bijeen te vinden in de tabellen WeaponsHandout en WeaponsHandoutHistory"
    // De WeaponsHandout waarabij geldt EndTimeStamp = null dat zijn de wapens die op dit moment buiten de kamer zijn verstrekt.
    // De WeaponsHandoutHistory geeft een overzicht van alle verstrekkingen die zijn gemaakt, inclusief die waarbij EndTimeStamp != null
    // en dus zijn geretourneerde wapens.
    partial class WeaponsHandoutOverviewReport
    {
        /// <summary>
        /// Supplies the bold font of size 7 for every grid style in these methods. Each method uses
        /// it without a null check, so it has to be assigned before any of them runs.
        /// </summary>
        private PdfHelper? _PdfHelper;

        // Begin Standaard Breedte( en hoogte) kolommen
        private float _Lid_Nr_Width = 60.0f;                // Lid nummer
        /// <summary>
        /// These fixed widths are used by every heading grid and data grid here, so the cells of a
        /// heading row and of the rows drawn beneath it line up. The six widths add up to 60 + 125
        /// + 280 + 80 + 80 + 80 = 705 points, so a row drawn from x = 10 ends at x = 715.
        /// </summary>
        private float _Naam_Width = 125.0f;                 // Naam
        /// <summary>
        /// This is the widest column, because it holds the owner and the type joined together.
        /// </summary>
        private float _WapenOmschrijvingEnType_Width = 280; // Wapen omschrijving en type
        private float _Nummer_Width = 80.0f;                // Nummer
        /// <summary>
        /// Datum uit and Datum in are both 80. Assigning them to columns 4 and 5 in either order
        /// therefore gives the same layout, and the methods below do both.
        /// </summary>
        private float _DatumUit_Width = 80.0f;              // Datum uit
        private float _DatumIn_Width = 80.0f;               // Datum in
        // Eind Standaard Breedte( en hoogte) kolommen

        bool _UpdateStandardColumsWidth;

        // *****************************************************************
        // Algemeen overzicht van de huidige verstrekkingen
        public async Task<float> CreateHandoutOverview(PdfPage page, float yOffset)
        {
            // Eerst een koptekst report "Overzicht verstrekte wapens met ingang van datum"
            DateTime date = DateTime.Now;
            // Each drawing step returns the y just past what it drew, and the next step starts
            // there. The header, the column headings and the rows are therefore drawn top to
            // bottom in this order.
            yOffset = CreateReportHeader1(page, yOffset, date);

            // Lijst met verstrekkings overzicht koppen (z.o.z.)
            yOffset = CreateHandoutOverviewHeaderText(page, yOffset);

            // Nu alle verstrekte wapens in lijst doorlopen en van elk wapen de info op het report zetten
            List<WeaponsHandoutHistory>? WeaponHandoutList = await App.Engine.Database.GetWeaponHandoutHistory();
            // The whole history is fetched and filtered in memory below. With a null or empty list
            // no rows are drawn, and the method returns the y below the column headings.
            if ((WeaponHandoutList != null) && (WeaponHandoutList.Count > 0))
            {
                // Each record goes through three lookups: the shooter by row GUID, the member by
                // the shooter's MemberID, and the weapon by row GUID. A null at any step drops
                // that record with no row and no message, so missing reference data just makes the
                // list shorter.
                foreach (WeaponsHandoutHistory weaponhandout in WeaponHandoutList)
                {
                    // Alleen de nog actieve records. Retourstempel = null
                    if (weaponhandout.ReturnTimeStamp == null)
                    {
                        // Info nog schutter ophalen 
                        ShooterDataModel? shooter = await App.Engine.Database.GetShooterDataByRowGuid(weaponhandout.ShooterRowGuid);
                        if (shooter != null)
                        {
                            // en naam uit lid data ophalen 
                            MemberData? member = MemberDataOnline.GetMemberDataForMemberId(shooter.MemberID);
                            // The member lookup is a plain synchronous call, unlike the two
                            // awaited database lookups around it.
                            if (member != null)
                            {
                                // met lid nummer en naam
                                Weapons? weapon = await App.Engine.Database.GetWeaponByGuid(weaponhandout.WeaponsRowGuid);
                                // When the weapon has no TypeString, a fixed placeholder is
                                // written into the weapon object returned by the lookup. This way
                                // the description cell never shows the owner alone.
                                if (weapon != null)
                                {
                                    //tijdelijke voorziening, wapen heeft geen passend type
                                    if (string.IsNullOrEmpty(weapon.TypeString))
                                        weapon.TypeString = "~Oeps, type...";

                                    // Every record gets its own fresh one-row grid with the same
                                    // style, format and widths. Drawn one after another, these
                                    // grids stack into what reads as a single table under the
                                    // column headings.
                                    PdfGridStyle gridStyle = new PdfGridStyle()
                                    {
                                        Font = _PdfHelper.GetFontBold(7.0f),
                                        CellPadding = new PdfPaddings(2, 2, 2, 2)
                                    };

                                    PdfGrid grid = new PdfGrid();

                                    grid.Style = gridStyle;
                                    // The six columns are: member number, name, weapon owner plus
                                    // type, weapon number, hand-out date and return date.
                                    grid.Columns.Add(6);

                                    // A single format object is shared by all six columns: left
                                    // aligned horizontally and centred vertically.
                                    PdfStringFormat stringFormat = new PdfStringFormat()
                                    {
                                        Alignment = PdfTextAlignment.Left,
                                        LineAlignment = PdfVerticalAlignment.Middle
                                    };
                                    grid.Columns[0].Format = stringFormat;
                                    grid.Columns[0].Width = _Lid_Nr_Width;
                                    grid.Columns[1].Format = stringFormat;
                                    grid.Columns[1].Width = _Naam_Width;
                                    grid.Columns[2].Format = stringFormat;
                                    grid.Columns[2].Width = _WapenOmschrijvingEnType_Width;
                                    grid.Columns[3].Format = stringFormat;
                                    grid.Columns[3].Width = _Nummer_Width;
                                    grid.Columns[4].Format = stringFormat;
                                    // Column 4 takes the Datum uit width and column 5 the Datum in
                                    // width, matching the hand-out and return values filled in
                                    // below.
                                    grid.Columns[4].Width = _DatumUit_Width;
                                    grid.Columns[5].Format = stringFormat;
                                    grid.Columns[5].Width = _DatumIn_Width;

                                    PdfGridRow row = grid.Rows.Add();

                                    // Each of the six cells gets its own black border pen of width
                                    // 2. The cells are therefore drawn as boxed cells rather than
                                    // relying on a grid-wide border.
                                    row.Cells[0].Value = member.MemberId;
                                    row.Cells[0].Style.Borders.All = new PdfPen(Color.Black, 2);
                                    row.Cells[1].Value = member.NvtAfkNaam;
                                    row.Cells[1].Style.Borders.All = new PdfPen(Color.Black, 2);
                                    // Owner and type are joined by a single space. For example,
                                    // owner "A" and type "B" give the cell text "A B".
                                    row.Cells[2].Value = weapon.Owner + " " + weapon.TypeString;
                                    row.Cells[2].Style.Borders.All = new PdfPen(Color.Black, 2);
                                    row.Cells[3].Value = weapon.Nummer;
                                    row.Cells[3].Style.Borders.All = new PdfPen(Color.Black, 2);
                                    // Records that are still out show date and time. The format is
                                    // two-digit day, month and year, then the weekday abbreviation
                                    // from the current culture, then the 24-hour hour and minute.
                                    row.Cells[4].Value = weaponhandout.HandOutTimeStamp.ToString("dd-MM-yy ddd HH:mm");
                                    row.Cells[4].Style.Borders.All = new PdfPen(Color.Black, 2);
                                    // The return cell stays empty because this loop only reaches
                                    // records without a return stamp.
                                    row.Cells[5].Value = "";
                                    row.Cells[5].Style.Borders.All = new PdfPen(Color.Black, 2);

                                    // The grid is drawn at a fixed x of 10. The next row starts
                                    // directly below its bounds, on the page where it ended.
                                    PdfGridLayoutResult result = grid.Draw(page, new PointF(10, yOffset));
                                    // Only this loop takes the page from the layout result. The
                                    // other three row loops keep drawing on the page object they
                                    // were passed.
                                    page = result.Page;
                                    RectangleF rect2 = result.Bounds;

                                    // Beweeg yOffset na de betreffende object omlaag/omhoog
                                    yOffset = rect2.Bottom;
                                }
                            }
                        }
                    }
                }
            }
            // The returned offset belongs to the page on which the last row ended. That page
            // itself is not returned to the caller, only the offset.
            return yOffset;
        }

        // *****************************************************************
        // Maand overzicht van de verstrekkingen
        public async Task<float> CreateMonthHandOutOverview(PdfPage page, float yOffset)
        {
            // Eerst een koptekst report "Overzicht verstrekte wapens met ingang van .."
            DateTime date = DateTime.Now;

            // Datum is van de begin van de huidge maand
            date = new DateTime(date.Year, date.Month, 1);
            // The date is midnight at the start of the current month. For example, when called on
            // the 17th at 10:00, the date becomes the 1st at 00:00, and that value goes to
            // CreateReportHeader2.
            yOffset = CreateReportHeader2(page, yOffset, date);

            // Lijst met verstrekkings overzicht koppen (z.o.z.)
            yOffset = CreateHandoutOverviewHeaderText(page, yOffset);

            // Nu alle verstrekte wapens in lijst doorlopen en van elk wapen de info op het report zetten
            List<WeaponsHandoutHistory>? WeaponHandoutList = await App.Engine.Database.GetWeaponHandoutHistory();
            // The full history is filtered in memory as in the open overview, with one extra test
            // on the hand-out date.
            if ((WeaponHandoutList != null) && (WeaponHandoutList.Count > 0))
            {
                foreach (WeaponsHandoutHistory weaponhandout in WeaponHandoutList)
                {
                    // Only records still out are considered. A weapon handed out and already
                    // returned within this month therefore does not appear in this list.
                    if (weaponhandout.ReturnTimeStamp == null)
                    {
                        DateTime InDate = weaponhandout.HandOutTimeStamp;
                        // The test is strictly later than the month start. With the date at the
                        // 1st 00:00, a hand-out at 09:30 on the 1st is listed, and one on the last
                        // day of the previous month is not. A record stamped exactly 00:00:00 on
                        // the 1st is also left out.
                        if (InDate > date)
                        {
                            // This is the same shooter, member and weapon chain as the other
                            // loops; a null at any step skips the record.
                            ShooterDataModel? shooter = await App.Engine.Database.GetShooterDataByRowGuid(weaponhandout.ShooterRowGuid);
                            if (shooter != null)
                            {
                                MemberData? member = MemberDataOnline.GetMemberDataForMemberId(shooter.MemberID);
                                if (member != null)
                                {
                                    Weapons? weapon = await App.Engine.Database.GetWeaponByGuid(weaponhandout.WeaponsRowGuid);
                                    if (weapon != null)
                                    {
                                        // Tijdelijk voor data kwaliteit cleaning/vullen gemist type
                                        // Komt later niet meer voor wanneer data goed zou zijn
                                        if (string.IsNullOrEmpty(weapon.TypeString) == true)
                                        {
                                            // Here the placeholder also carries the weapon's
                                            // TypeId, separated by a space. A TypeId of 12, for
                                            // example, makes the text end in " 12", which shows
                                            // which type id has no text.
                                            weapon.TypeString = "~Oeps, type... " + weapon.TypeId.ToString();
                                        }

                                        // Vul regel gegevens

                                        PdfGridStyle gridStyle = new PdfGridStyle()
                                        {
                                            Font = _PdfHelper.GetFontBold(7.0f),
                                            CellPadding = new PdfPaddings(2, 2, 2, 2)
                                        };

                                        PdfGrid grid = new PdfGrid();

                                        grid.Style = gridStyle;
                                        grid.Columns.Add(6);

                                        PdfStringFormat stringFormat = new PdfStringFormat()
                                        {
                                            Alignment = PdfTextAlignment.Left,
                                            LineAlignment = PdfVerticalAlignment.Middle
                                        };
                                        grid.Columns[0].Format = stringFormat;
                                        grid.Columns[0].Width = _Lid_Nr_Width;
                                        grid.Columns[1].Format = stringFormat;
                                        grid.Columns[1].Width = _Naam_Width;
                                        grid.Columns[2].Format = stringFormat;
                                        grid.Columns[2].Width = _WapenOmschrijvingEnType_Width;
                                        grid.Columns[3].Format = stringFormat;
                                        grid.Columns[3].Width = _Nummer_Width;
                                        grid.Columns[4].Format = stringFormat;
                                        // Columns 4 and 5 take the two date widths in the reverse
                                        // order of the other row loops. Both widths are 80, so the
                                        // drawn columns are the same.
                                        grid.Columns[4].Width = _DatumIn_Width;
                                        grid.Columns[5].Format = stringFormat;
                                        grid.Columns[5].Width = _DatumUit_Width;

                                        PdfGridRow row = grid.Rows.Add();

                                        row.Cells[0].Value = member.MemberId;
                                        row.Cells[0].Style.Borders.All = new PdfPen(Color.Black, 2);
                                        row.Cells[1].Value = member.NvtAfkNaam;
                                        row.Cells[1].Style.Borders.All = new PdfPen(Color.Black, 2);
                                        row.Cells[2].Value = weapon.Owner + " " + weapon.TypeString;
                                        row.Cells[2].Style.Borders.All = new PdfPen(Color.Black, 2);
                                        row.Cells[3].Value = weapon.Nummer;
                                        row.Cells[3].Style.Borders.All = new PdfPen(Color.Black, 2);
                                        DateTime tmp = weaponhandout.HandOutTimeStamp;
                                        // Only the date is shown here, as dd-MM-yyyy with a
                                        // four-digit year. The open overview adds the weekday and
                                        // time instead.
                                        row.Cells[4].Value = tmp.ToString("dd-MM-yyyy");
                                        row.Cells[4].Style.Borders.All = new PdfPen(Color.Black, 2);
                                        // The return cell is empty because the filter above admits
                                        // only records without a return stamp.
                                        row.Cells[5].Value = "";
                                        row.Cells[5].Style.Borders.All = new PdfPen(Color.Black, 2);

                                        // Only the bounds of the layout result are used; its page
                                        // is not taken. The next row is therefore drawn on the
                                        // same page object at the advanced y.
                                        RectangleF rect = grid.Draw(page, new PointF(10, yOffset)).Bounds;

                                        // Beweeg yOffset na de betreffende object omlaag/omhoog
                                        yOffset = rect.Height + yOffset;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The offset grows by the height of each grid drawn. For example, starting at 120 with
            // three rows 14 high each, the method returns 162.
            return yOffset;
        }

        // *****************************************************************
        // Algemeen overzicht van de verstrekkingen
        public async Task<float> CreateFullHandOutOverview(PdfPage page, float yOffset)
        {
            // Eerst een koptekst report "Overzicht verstrekte wapens alle"
            DateTime date = DateTime.Now;
            // This section is dated with the current moment. The rows that follow are not filtered
            // on the return stamp at all.
            yOffset = CreateReportHeader3(page, yOffset, date);

            // Lijst met verstrekkings overzicht koppen (z.o.z.)
            yOffset = CreateHandoutOverviewHeaderText(page, yOffset);

            // Nu alle verstrekte wapens in lijst doorlopen en van elk wapen de info op het report zetten
            List<WeaponsHandoutHistory>? WeaponHandoutList = await App.Engine.Database.GetWeaponHandoutHistory();
            if ((WeaponHandoutList != null) && (WeaponHandoutList.Count > 0))
            {
                // Every history record is a candidate, open or returned. Only the three lookups
                // below can leave a record out.
                foreach (WeaponsHandoutHistory weaponhandout in WeaponHandoutList)
                {
                    ShooterDataModel? shooter = await App.Engine.Database.GetShooterDataByRowGuid(weaponhandout.ShooterRowGuid);
                    if (shooter != null)
                    {
                        MemberData? member = MemberDataOnline.GetMemberDataForMemberId(shooter.MemberID);
                        if (member != null)
                        {
                            Weapons? weapon = await App.Engine.Database.GetWeaponByGuid(weaponhandout.WeaponsRowGuid);
                            if (weapon != null)
                            {
                                //tijdelijke voorziening, wapen heeft geen passend type
                                if (string.IsNullOrEmpty(weapon.TypeString))
                                    weapon.TypeString = "~Oeps, type...";

                                PdfGridStyle gridStyle = new PdfGridStyle()
                                {
                                    Font = _PdfHelper.GetFontBold(7.0f),
                                    CellPadding = new PdfPaddings(2, 2, 2, 2)
                                };

                                PdfGrid grid = new PdfGrid();

                                grid.Style = gridStyle;
                                grid.Columns.Add(6);

                                PdfStringFormat stringFormat = new PdfStringFormat()
                                {
                                    Alignment = PdfTextAlignment.Left,
                                    LineAlignment = PdfVerticalAlignment.Middle
                                };
                                grid.Columns[0].Format = stringFormat;
                                grid.Columns[0].Width = _Lid_Nr_Width;
                                grid.Columns[1].Format = stringFormat;
                                grid.Columns[1].Width = _Naam_Width;
                                grid.Columns[2].Format = stringFormat;
                                grid.Columns[2].Width = _WapenOmschrijvingEnType_Width;
                                grid.Columns[3].Format = stringFormat;
                                grid.Columns[3].Width = _Nummer_Width;
                                grid.Columns[4].Format = stringFormat;
                                grid.Columns[4].Width = _DatumUit_Width;
                                grid.Columns[5].Format = stringFormat;
                                grid.Columns[5].Width = _DatumIn_Width;

                                PdfGridRow row = grid.Rows.Add();

                                row.Cells[0].Value = member.MemberId;
                                row.Cells[0].Style.Borders.All = new PdfPen(Color.Black, 2);
                                row.Cells[1].Value = member.NvtAfkNaam;
                                row.Cells[1].Style.Borders.All = new PdfPen(Color.Black, 2);
                                row.Cells[2].Value = weapon.Owner + " " + weapon.TypeString;
                                row.Cells[2].Style.Borders.All = new PdfPen(Color.Black, 2);
                                row.Cells[3].Value = weapon.Nummer;
                                row.Cells[3].Style.Borders.All = new PdfPen(Color.Black, 2);
                                // Both dates in this list use the dd-MM-yyyy format, so open and
                                // returned records share one column layout.
                                row.Cells[4].Value = weaponhandout.HandOutTimeStamp.ToString("dd-MM-yyyy");
                                row.Cells[4].Style.Borders.All = new PdfPen(Color.Black, 2);
                                // The ?. operator gives null instead of a formatted date for
                                // records still out. Open hand-outs therefore get a return cell
                                // without a date, and the call does not throw on the missing
                                // stamp.
                                row.Cells[5].Value = weaponhandout.ReturnTimeStamp?.ToString("dd-MM-yyyy");
                                row.Cells[5].Style.Borders.All = new PdfPen(Color.Black, 2);

                                // Only the bounds are read, so rows keep going onto the page that
                                // was passed in, as in the month overview.
                                RectangleF rect2 = grid.Draw(page, new PointF(10, yOffset)).Bounds;

                                // Beweeg yOffset na de betreffende object omlaag/omhoog
                                yOffset = rect2.Height + yOffset;
                            }
                        }
                    }
                }
            }
            // The returned value is the starting y plus the headings and the height of every row
            // drawn.
            return yOffset;
        }

        // *****************************************************************
        // Wapens verstrekking overzicht van de recent geretourneerde wapens
        public async Task<float> CreateWeaponsReturnedOverview(PdfPage page, float yOffset, bool UpdateStandardColumsWidth)
        {
            // The caller's flag is stored in the shared field before the header or any row is
            // drawn.
            _UpdateStandardColumsWidth = UpdateStandardColumsWidth;
            // Headers afdrukken
            DateTime date = DateTime.Now;
            // This section is dated with the current moment. Its column headings come from
            // CreateWeaponsReturnedOverviewHeaderText1 rather than the heading method used by the
            // other three sections.
            yOffset = CreateReportHeader4(page, yOffset, date);

            // find koptekst voor het wapen verbeuik overzicht van verstrekte/geretourneerde wapens Begin datum
            yOffset = CreateWeaponsReturnedOverviewHeaderText1(page, yOffset);

            // Nu alle verstrekte wapens in lijst doorlopen en van elk wapen de info op het report zetten
            List<WeaponsHandoutHistory>? WeaponHandoutList = await App.Engine.Database.GetWeaponHandoutHistory();
            // A null or empty history leaves only the header and the headings, and the method
            // returns the y below them.
            if ((WeaponHandoutList != null) && (WeaponHandoutList.Count > 0))
            {
                foreach (WeaponsHandoutHistory weaponhandout in WeaponHandoutList)
                {
                    // Only records that carry a return stamp pass, whatever their age. No date
                    // window is applied, so every returned hand-out in the history is listed.
                    if (weaponhandout.ReturnTimeStamp != null)
                    {
                        // Info nog schutter ophalen 
                        ShooterDataModel? shooter = await App.Engine.Database.GetShooterDataByRowGuid(weaponhandout.ShooterRowGuid);
                        if (shooter != null)
                        {
                            // en naam uit lid data ophalen 
                            MemberData? member = MemberDataOnline.GetMemberDataForMemberId(shooter.MemberID);
                            if (member != null)
                            {
                                // met lid nummer en naam
                                Weapons? weapon = await App.Engine.Database.GetWeaponByGuid(weaponhandout.WeaponsRowGuid);
                                // A missing type gets the fixed placeholder on the in-memory
                                // weapon object before the row is filled.
                                if (weapon != null)
                                {
                                    //tijdelijke voorziening, wapen heeft geen passend type
                                    if (string.IsNullOrEmpty(weapon.TypeString))
                                        weapon.TypeString = "~Oeps, type...";

                                    PdfGridStyle gridStyle = new PdfGridStyle()
                                    {
                                        Font = _PdfHelper.GetFontBold(7.0f),
                                        CellPadding = new PdfPaddings(2, 2, 2, 2)
                                    };

                                    PdfGrid grid = new PdfGrid();

                                    grid.Style = gridStyle;
                                    grid.Columns.Add(6);

                                    PdfStringFormat stringFormat = new PdfStringFormat()
                                    {
                                        Alignment = PdfTextAlignment.Left,
                                        LineAlignment = PdfVerticalAlignment.Middle
                                    };
                                    grid.Columns[0].Format = stringFormat;
                                    grid.Columns[0].Width = _Lid_Nr_Width;
                                    grid.Columns[1].Format = stringFormat;
                                    grid.Columns[1].Width = _Naam_Width;
                                    grid.Columns[2].Format = stringFormat;
                                    grid.Columns[2].Width = _WapenOmschrijvingEnType_Width;
                                    grid.Columns[3].Format = stringFormat;
                                    grid.Columns[3].Width = _Nummer_Width;
                                    grid.Columns[4].Format = stringFormat;
                                    grid.Columns[4].Width = _DatumUit_Width;
                                    grid.Columns[5].Format = stringFormat;
                                    grid.Columns[5].Width = _DatumIn_Width;

                                    PdfGridRow row = grid.Rows.Add();

                                    row.Cells[0].Value = member.MemberId;
                                    row.Cells[0].Style.Borders.All = new PdfPen(Color.Black, 2);
                                    row.Cells[1].Value = member.NvtAfkNaam;
                                    row.Cells[1].Style.Borders.All = new PdfPen(Color.Black, 2);
                                    row.Cells[2].Value = weapon.Owner + " " + weapon.TypeString;
                                    row.Cells[2].Style.Borders.All = new PdfPen(Color.Black, 2);
                                    row.Cells[3].Value = weapon.Nummer;
                                    row.Cells[3].Style.Borders.All = new PdfPen(Color.Black, 2);
                                    // The hand-out date goes in column 4 under the Datum uit
                                    // width, in dd-MM-yyyy form.
                                    row.Cells[4].Value = weaponhandout.HandOutTimeStamp.ToString("dd-MM-yyyy");
                                    row.Cells[4].Style.Borders.All = new PdfPen(Color.Black, 2);
                                    // The check above means the stamp is set for records that
                                    // reach here, so ?. yields a formatted return date in this
                                    // loop.
                                    row.Cells[5].Value = weaponhandout.ReturnTimeStamp?.ToString("dd-MM-yyyy");
                                    row.Cells[5].Style.Borders.All = new PdfPen(Color.Black, 2);

                                    // The row is drawn at x = 10 on the page that was passed in,
                                    // and its bounds give the height used to move down.
                                    RectangleF rect2 = grid.Draw(page, new PointF(10, yOffset)).Bounds;

                                    // Beweeg yOffset na de betreffende object omlaag/omhoog
                                    yOffset = rect2.Height + yOffset;
                                }
                            }
                        }
                    }
                }
            }
            // Klaar
            return yOffset;
        }

        // Koptekst met de onderhoudsdatum
        private async Task<float> CreateMaintenanceReportHeader(DateTime date, PdfPage page, float yOffset)
        {
            // The grid has a single column with no width set, holding one bordered cell with a
            // label and the given date.
            PdfGrid grid = new PdfGrid();

            // The same bold size-7 font and padding of 2 on each side are used as in the
            // six-column grids, so this line matches them in look.
            PdfGridStyle gridStyle = new PdfGridStyle()
            {
                Font = _PdfHelper.GetFontBold(7.0f),
                CellPadding = new PdfPaddings(2, 2, 2, 2)
            };

            grid.Style = gridStyle;
            grid.Columns.Add(1);

            // The row is added before the format exists. That is fine here, because the format is
            // assigned to the cell afterwards rather than to the column.
            PdfGridRow gridrow0 = grid.Rows.Add();

            PdfStringFormat stringFormat = new PdfStringFormat()
            {
                Alignment = PdfTextAlignment.Left
            };

            // The date is printed as dd-MM-yyyy after a fixed label; any time part of the date is
            // dropped.
            gridrow0.Cells[0].Value = "(Onderhoud) Datum: " + date.ToString("dd-MM-yyyy");
            // Unlike the six-column grids, the format goes on the cell rather than on the column,
            // and only horizontal alignment is given.
            gridrow0.Cells[0].StringFormat = stringFormat;
            gridrow0.Cells[0].Style.Borders.All = new PdfPen(Color.Black, 2);

            // It is drawn at the same x = 10 as every other grid, so its left edge lines up with
            // the tables.
            RectangleF rect = grid.Draw(page, new PointF(10, yOffset)).Bounds;

            // Beweeg yOffset na de betreffende object omlaag/omhoog
            yOffset = rect.Height + yOffset;
            // The method is declared async but awaits nothing. It therefore runs to the end
            // synchronously and hands back an already completed task holding the new y.
            return yOffset;
        }

        /// <summary>
        /// Draws a single heading row with the six labels, using the same widths and format as the
        /// data rows, so each label sits above its column. It awaits nothing, so it finishes
        /// synchronously.
        /// </summary>
        private async Task<float> Create_Div_Verstrekte_Wapens_Overzicht_Header_text(PdfPage page, float yOffset)
        {
            PdfGridStyle gridStyle = new PdfGridStyle()
            {
                Font = _PdfHelper.GetFontBold(7.0f),
                CellPadding = new PdfPaddings(2, 2, 2, 2)
            };

            PdfGrid grid = new PdfGrid();

            grid.Style = gridStyle;
            // Six columns are needed to match the data rows; any other count would misalign the
            // labels against the cells below.
            grid.Columns.Add(6);

            PdfStringFormat stringFormat = new PdfStringFormat()
            {
                Alignment = PdfTextAlignment.Left,
                LineAlignment = PdfVerticalAlignment.Middle
            };
            grid.Columns[0].Format = stringFormat;
            grid.Columns[0].Width = _Lid_Nr_Width;
            grid.Columns[1].Format = stringFormat;
            grid.Columns[1].Width = _Naam_Width;
            grid.Columns[2].Format = stringFormat;
            grid.Columns[2].Width = _WapenOmschrijvingEnType_Width;
            grid.Columns[3].Format = stringFormat;
            grid.Columns[3].Width = _Nummer_Width;
            grid.Columns[4].Format = stringFormat;
            grid.Columns[4].Width = _DatumIn_Width;
            grid.Columns[5].Format = stringFormat;
            // Datum in and Datum uit are assigned here in the same order as in the month overview
            // rows; both are 80.
            grid.Columns[5].Width = _DatumUit_Width;

            PdfGridRow gridrow0 = grid.Rows.Add();

            // Every label cell gets its own width-2 black border, like the data cells, so the
            // heading row joins the boxes drawn under it.
            gridrow0.Cells[0].Value = "Lid Nr.";
            gridrow0.Cells[0].Style.Borders.All = new PdfPen(Color.Black, 2);
            gridrow0.Cells[1].Value = "Naam";
            gridrow0.Cells[1].Style.Borders.All = new PdfPen(Color.Black, 2);
            gridrow0.Cells[2].Value = "Wapen omschrijving en type";
            gridrow0.Cells[2].Style.Borders.All = new PdfPen(Color.Black, 2);
            gridrow0.Cells[3].Value = "Nummer";
            gridrow0.Cells[3].Style.Borders.All = new PdfPen(Color.Black, 2);
            // "Datum uit" sits over column 4, where the data rows put the hand-out date, and
            // "Datum in" over column 5, where they put the return date.
            gridrow0.Cells[4].Value = "Datum uit";
            gridrow0.Cells[4].Style.Borders.All = new PdfPen(Color.Black, 2);
            gridrow0.Cells[5].Value = "Datum in";
            gridrow0.Cells[5].Style.Borders.All = new PdfPen(Color.Black, 2);

            // The returned bounds give the heading height, and the method adds it to the starting
            // y to get its result.
            RectangleF rect = grid.Draw(page, new PointF(10, yOffset)).Bounds;

            // Beweeg yOffset na de betreffende object omlaag/omhoog
            yOffset = rect.Height + yOffset;
            return yOffset;
        }
        /// <summary>
        /// Produces the same heading row as the method above, label for label and width for width,
        /// and likewise completes synchronously.
        /// </summary>
        private async Task<float> Create_Div_Verstrekte_Wapens_Overzicht_Header_text1(PdfPage page, float yOffset)
        {
            PdfGridStyle gridStyle = new PdfGridStyle()
            {
                Font = _PdfHelper.GetFontBold(7.0f),
                CellPadding = new PdfPaddings(2, 2, 2, 2)
            };

            PdfGrid grid = new PdfGrid();

            grid.Style = gridStyle;
            // Again six columns, with the same widths, so the headings align with any of the
            // six-column data grids.
            grid.Columns.Add(6);

            PdfStringFormat stringFormat = new PdfStringFormat()
            {
                Alignment = PdfTextAlignment.Left,
                LineAlignment = PdfVerticalAlignment.Middle
            };
            grid.Columns[0].Format = stringFormat;
            grid.Columns[0].Width = _Lid_Nr_Width;
            grid.Columns[1].Format = stringFormat;
            grid.Columns[1].Width = _Naam_Width;
            grid.Columns[2].Format = stringFormat;
            grid.Columns[2].Width = _WapenOmschrijvingEnType_Width;
            grid.Columns[3].Format = stringFormat;
            grid.Columns[3].Width = _Nummer_Width;
            grid.Columns[4].Format = stringFormat;
            grid.Columns[4].Width = _DatumIn_Width;
            grid.Columns[5].Format = stringFormat;
            grid.Columns[5].Width = _DatumUit_Width;

            PdfGridRow gridrow0 = grid.Rows.Add();

            // The labels and borders match the method above exactly.
            gridrow0.Cells[0].Value = "Lid Nr.";
            gridrow0.Cells[0].Style.Borders.All = new PdfPen(Color.Black, 2);
            gridrow0.Cells[1].Value = "Naam";
            gridrow0.Cells[1].Style.Borders.All = new PdfPen(Color.Black, 2);
            gridrow0.Cells[2].Value = "Wapen omschrijving en type";
            gridrow0.Cells[2].Style.Borders.All = new PdfPen(Color.Black, 2);
            gridrow0.Cells[3].Value = "Nummer";
            gridrow0.Cells[3].Style.Borders.All = new PdfPen(Color.Black, 2);
            gridrow0.Cells[4].Value = "Datum uit";
            gridrow0.Cells[4].Style.Borders.All = new PdfPen(Color.Black, 2);
            gridrow0.Cells[5].Value = "Datum in";
            gridrow0.Cells[5].Style.Borders.All = new PdfPen(Color.Black, 2);

            // It is drawn at x = 10 like the data rows; only the bounds height is used to advance
            // the offset.
            RectangleF rect = grid.Draw(page, new PointF(10, yOffset)).Bounds;

            // Beweeg yOffset na de betreffende object omlaag/omhoog
            yOffset = rect.Height + yOffset;
            return yOffset;
        }
        // Wapens verbuik overzicht van de recent geretourneerde wapens
        private async Task<float> Create_Div_Wapens_Return_Overzicht_Header_text(PdfPage page, float yOffset)
        {
            // A third copy of the same heading row, with identical style, widths, labels and
            // borders as the two methods above.
            PdfGridStyle gridStyle = new PdfGridStyle()
            {
                Font = _PdfHelper.GetFontBold(7.0f),
                CellPadding = new PdfPaddings(2, 2, 2, 2)
            };

            PdfGrid grid = new PdfGrid();

            grid.Style = gridStyle;
            // Six columns with the shared widths keep this heading aligned with the
            // returned-weapons rows, which use the same widths.
            grid.Columns.Add(6);

            PdfStringFormat stringFormat = new PdfStringFormat()
            {
                Alignment = PdfTextAlignment.Left,
                LineAlignment = PdfVerticalAlignment.Middle
            };
            grid.Columns[0].Format = stringFormat;
            grid.Columns[0].Width = _Lid_Nr_Width;
            grid.Columns[1].Format = stringFormat;
            grid.Columns[1].Width = _Naam_Width;
            grid.Columns[2].Format = stringFormat;
            grid.Columns[2].Width = _WapenOmschrijvingEnType_Width;
            grid.Columns[3].Format = stringFormat;
            grid.Columns[3].Width = _Nummer_Width;
            grid.Columns[4].Format = stringFormat;
            grid.Columns[4].Width = _DatumIn_Width;
            grid.Columns[5].Format = stringFormat;
            grid.Columns[5].Width = _DatumUit_Width;

            PdfGridRow gridrow0 = grid.Rows.Add();

            gridrow0.Cells[0].Value = "Lid Nr.";
            gridrow0.Cells[0].Style.Borders.All = new PdfPen(Color.Black, 2);
            gridrow0.Cells[1].Value = "Naam";
            gridrow0.Cells[1].Style.Borders.All = new PdfPen(Color.Black, 2);
            gridrow0.Cells[2].Value = "Wapen omschrijving en type";
            gridrow0.Cells[2].Style.Borders.All = new PdfPen(Color.Black, 2);
            gridrow0.Cells[3].Value = "Nummer";
            gridrow0.Cells[3].Style.Borders.All = new PdfPen(Color.Black, 2);
            // Column 4 is labelled as the hand-out date and column 5 as the return date. This
            // matches the order in which the returned overview fills its cells.
            gridrow0.Cells[4].Value = "Datum uit";
            gridrow0.Cells[4].Style.Borders.All = new PdfPen(Color.Black, 2);
            gridrow0.Cells[5].Value = "Datum in";
            gridrow0.Cells[5].Style.Borders.All = new PdfPen(Color.Black, 2);

            // Only the height of the drawn bounds is used, so the heading stays on the page it was
            // given.
            RectangleF rect = grid.Draw(page, new PointF(10, yOffset)).Bounds;

            // Beweeg yOffset na de betreffende object omlaag/omhoog
            yOffset = rect.Height + yOffset;
            // Returns the starting y plus the heading height, which is the y where the first data
            // row of the section should begin.
            return yOffset;
        }
    }
}
