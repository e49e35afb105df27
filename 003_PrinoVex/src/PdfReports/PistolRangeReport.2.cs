using Azure;
using PrinoVex.Database.Models;
using PrinoVex.Files;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Tables;
using Windows.Networking.Vpn;
using Color = Syncfusion.Drawing.Color;
using PointF = Syncfusion.Drawing.PointF;
using SizeF = Syncfusion.Drawing.SizeF;

namespace PrinoVex.PdfReports
{
    internal partial class PistolRangeReport
    {
        /// <summary>
        /// Offset van de tabel in de PDF
        /// </summary>
        private float _TablePistolRange_YOffset { get; set; } = 0f;

        /// <summary>
        /// Offset van de tabel in de PDF
        /// </summary>
        private float _TableRiffleRange_YOffset { get; set; } = 0f;

        /// <summary>
        /// Steps run in a fixed order. GenerateReportElements sets _TableRiffleRange_YOffset and
        /// _TablePistolRange_YOffset for each shooter line it writes; the rifle table moves
        /// _TablePistolRange_YOffset below its grid. The rifle and pistol tables read those fields,
        /// so they must run after the header. The offsets they return are overwritten by the next
        /// call, and only GenerateTablePistolRange's result feeds GenerateTimeTable.
        /// </summary>
        public async Task<PdfPage> PdfShootingReportMuntkast(PdfDocument document, DateTime date)
        {
            // Any exception from the steps is caught here and logged. It is not passed on to the
            // caller, who always gets a PdfPage back.
            try
            {
                // Zet de pagina oriëntatie horizontaal
                document.PageSettings.Orientation = PdfPageOrientation.Landscape;

                // Voeg een nieuwe pagina toe aan het document
                PdfPage page = document.Pages.Add();

                // zet de yOffset op 0
                float yOffset = 0f;

                // Genereer de kopregels
                yOffset = await GenerateReportElements(page, yOffset, date);

                // Tel alle lid- en junior schutters op bij elkaar en vul de tabel met lange geweren
                yOffset = await GenerateTableRiffleRange(page, _TableRiffleRange_YOffset, date);

                // Tel alle lid- en junior schutters op bij elkaar en vul de tabel met korte vuurwapens
                yOffset = await GenerateTablePistolRange(page, _TablePistolRange_YOffset, date);

                // Genereer de tijdvolg tabel met de aantekeningen
                yOffset = await GenerateTimeTable(page, yOffset, date);

                // Genereer de rest van de blanco velden
                yOffset = await GenerateRemainderRight(page, yOffset, date);

                // return de pagina waar we tot op dit moment op gebruiken
                return page;
            }
            catch (Exception ex)
            {
                // The check skips building the log entry when Error logging is switched off.
                if (_Log.IsEnabled(LogLevel.Error))
                {
                    _Log.LogError(ex, "");
                }
            }

            // This is only reached after an exception. The page returned is a new PdfPage and not
            // the one added to the document.
            return new PdfPage();
        }

        /// <summary>
        /// Maakt de kop voor het formulier aan
        /// </summary>
        private async Task<float> GenerateReportElements(PdfPage page, float yOffset, DateTime date)
        {
            // Entry and exit are logged at Information level, so the header's progress shows up in
            // the log.
            _Log.LogInformation("--> GenerateReportElements");

            #region partij informatie

            // Voeg de kopregel toe
            _PdfHelper.PrintData(page, ref yOffset, Appconstants.Partijlokaalsluitproces, 0f, 15, null, false, true);

            // Haal de BRIVEVIO logo op
            byte[] brivevioLogo = await FileHandling.GetDataFromAssets(Appconstants.BrivevioBmpPath);

            // Vertaal de geladen informatie naar een afbeelding
            Stream brivevioLogoStream = new MemoryStream(brivevioLogo);

            // Voeg het logo van BRIVEVIO toe aan het formulier
            PdfBitmap image = new (brivevioLogoStream);

            // Zet de afbeelding op de juiste plaats
            page.Graphics.DrawImage(image, new RectangleF(PdfHelper.BrivevioLogo_X, yOffset, PdfHelper.BrivevioLogo_Width, PdfHelper.BrivevioLogo_Height));

            // Maak een rij met de schutter en partij informatie
                _PdfHelper.NormalTextRow
                (
                    page,
                    ref yOffset,
                    0,
                    $"\t\tDatum: {date:dd-MM-yyyy}\t\t\t\tPartij #{GlobalData.Settings.ShootingRangeInfo.CompetitionGroup}\t\t\t\tFunctie: {GlobalData.Settings.ConfirmationUser.Function}",
                    false,
                    false,
                    13
                );

            // Onderstreep de kopregel en geef het formulier nog wat ruimte
                yOffset = _PdfHelper.UnderlinedHeaderRow(page, yOffset, 130, 0);

            #endregion

            #region schutter informatie

            // Loop door alle aanwezige schutters heen
            foreach (AttendanceHistory shooter in _AttendanceList)
            {
                // Haalt specifieke schutter gegevens op uit het database model
                ShooterDataModel? shooterData = await _Database.GetShooterAsync(shooter.LidNr);

                // Als de schutter niet bestaat, hoeven we ook niets te doen
                if (shooterData == null)
                {
                    // A shooter missing from the database gets no line, no crosses and no extra 5
                    // units of space, so the next shooter moves up.
                    continue;
                }

                // Haalt de lid gegevens op uit de ledenlijst
                MemberData? memberData = _Database.AllMembers.Find(x => x.LidNr == shooter.LidNr);

                // Maak een lijst met alle 
                List<string> shooterInformationList =
                    [
                        "", // Controle alle schoten punten (laat blanco)
                        "", // Controle lid punten (laat blanco)
                        shooterData.ClubMembership
                    ];

                // Als de schutter een lid is
                if (shooterData.ClubMembership == Appconstants.Lid)
                {
                    // Als het lidnr begint met een 0 dan halen we die eerste 0 weg voordat we het nummer laten zien
                    if (shooterData.LidNr.StartsWith("0"))
                    {
                        // Only one leading zero is removed. For example, "007" is shown as "07"
                        // and "0123" as "123".
                        shooterInformationList.Add(shooterData.LidNr.Remove(0, 1));
                    }
                    // Voeg het lidnummer aan de lijst 
                    else
                    {
                        // A member number without a leading zero is shown as it is stored.
                        shooterInformationList.Add(shooterData.LidNr);
                    }
                }
                // Als de schutter een jeugdlid is
                else if (shooterData.ClubMembership == Appconstants.Junior && memberData != null)
                {
                    // Voeg het lidnummer aan de lijst 
                    shooterInformationList.Add(memberData.OldLidNr);
                }
                // Zonder lidnummer blijft het nummerveld leeg
                else
                {
                    shooterInformationList.Add("");
                }

                // haalt rest van de schuttergegevens op
                List<string> shooterInformationList2 =
                    [
                        shooterData.Achternaam,
                        shooterData.Voorvoegsel,
                        shooterData.Voornaam,
                        shooterData.ControleOMS ?? "",
                        "", // Hfd, Rijksler (laat blanco)
                        "", // Stand per (laat blanco)
                        "" // Stand per (laat blanco)
                    ];

                // Voegt de schutterinformatie toe aan de rest van de informatie
                shooterInformationList.AddRange(shooterInformationList2);

                // Maakt een regel met alle opgehaalde informatie 
                _TableRiffleRange_YOffset = _TablePistolRange_YOffset = _PdfHelper.NormalTextRow
                (
                    page,
                    ref yOffset,
                    0,
                    $"\t\t ____________     ____________     {shooterInformationList[2]} ___ {shooterInformationList[3]}     ____________      ____________      {shooterInformationList[5]} - {shooterInformationList[4]} - {shooterInformationList[6]}       _______     _______     _______",
                    false,
                    false,
                    13
                );

                #region voeg kruisjes (BRIVEVIO lidkaart/Democraat) toe

                // Als het een democraat is die is aangemeld dan tekenen we ook meteen kruisjes achter de regel
                if (shooterData.ClubMembership == Appconstants.Democraat)
                {
                    // Hoogteverschil in de tekst voor de eerste 2 kolommen met punten
                    float yOffsetDots = _TablePistolRange_YOffset - (PdfHelper.NormalTextHeight / 2);

                    // Hoogteverschil in de tekst voor de derde kolom (rechtsuitgelijnd)
                    float yOffsetBrivevio = yOffsetDots + PdfHelper.NormalTextHeight;

                    // Pen voor het tekenen van de kruisjes
                        PdfPen whitePen = new (new PdfColor(0, 0, 0));

                    // Voeg een kruisje toe aan de schiet kolom van de democraat
                    page.Graphics.DrawLine(whitePen, PdfHelper.EightRows_Cell_7_2_X, yOffsetDots, PdfHelper.EightRows_Cell_7_2_X + PdfHelper.NormalTextHeight, yOffsetDots + 8);
                    // The second diagonal runs from the bottom left to the top right. Together
                    // with the line above it forms an X, NormalTextHeight wide and 8 units high.
                    page.Graphics.DrawLine(whitePen, PdfHelper.EightRows_Cell_7_2_X, yOffsetDots + 8, PdfHelper.EightRows_Cell_7_2_X + PdfHelper.NormalTextHeight, yOffsetDots);

                    // Teken kruisje in de controle kolom
                    page.Graphics.DrawLine(whitePen, PdfHelper.EightRows_Cell_8_2_X, yOffsetDots, PdfHelper.EightRows_Cell_8_2_X + PdfHelper.NormalTextHeight, yOffsetDots + 8);
                    // This X sits in the column at EightRows_Cell_8_2_X, at the same height as the
                    // one before.
                    page.Graphics.DrawLine(whitePen, PdfHelper.EightRows_Cell_8_2_X, yOffsetDots + 8, PdfHelper.EightRows_Cell_8_2_X + PdfHelper.NormalTextHeight, yOffsetDots);

                    // Teken kruisje in de BRIVEVIO lidkaart kolom
                    page.Graphics.DrawLine(whitePen, PdfHelper.EightRows_Cell_8_2_X, yOffsetBrivevio, PdfHelper.EightRows_Cell_8_2_X + PdfHelper.NormalTextHeight, yOffsetBrivevio + 8);
                    // This X is one NormalTextHeight lower than the two above, at yOffsetBrivevio.
                    page.Graphics.DrawLine(whitePen, PdfHelper.EightRows_Cell_8_2_X, yOffsetBrivevio + 8, PdfHelper.EightRows_Cell_8_2_X + PdfHelper.NormalTextHeight, yOffsetBrivevio);
                }
                // Als het een lid of jeugdlid betreft dan tekenen we ook meteen kruisjes achter de regel
                else if (shooterData.ClubMembership == Appconstants.Lid || shooterData.ClubMembership == Appconstants.Junior)
                {
                    // Hoogteverschil in de tekst voor de eerste 2 kolommen met punten
                    float yOffsetDots = _TablePistolRange_YOffset - (PdfHelper.NormalTextHeight / 2);

                    // Hoogteverschil in de tekst voor de derde kolom (rechtsuitgelijnd)
                    float yOffsetBrivevio = yOffsetDots + PdfHelper.NormalTextHeight;

                    // Pen voor het tekenen van de kruisjes
                        PdfPen whitePen = new (new PdfColor(0, 0, 0));

                    // Teken kruisje in de controle kolom
                    page.Graphics.DrawLine(whitePen, PdfHelper.EightRows_Cell_8_2_X, yOffsetDots, PdfHelper.EightRows_Cell_8_2_X + PdfHelper.NormalTextHeight, yOffsetDots + 8);
                    // Members and juniors get no X in the shooting column, only in the control
                    // column and the one below it.
                    page.Graphics.DrawLine(whitePen, PdfHelper.EightRows_Cell_8_2_X, yOffsetDots + 8, PdfHelper.EightRows_Cell_8_2_X + PdfHelper.NormalTextHeight, yOffsetDots);

                    // Teken kruisje in de BRIVEVIO lidkaart kolom
                    page.Graphics.DrawLine(whitePen, PdfHelper.EightRows_Cell_8_2_X, yOffsetBrivevio, PdfHelper.EightRows_Cell_8_2_X + PdfHelper.NormalTextHeight, yOffsetBrivevio + 8);
                    page.Graphics.DrawLine(whitePen, PdfHelper.EightRows_Cell_8_2_X, yOffsetBrivevio + 8, PdfHelper.EightRows_Cell_8_2_X + PdfHelper.NormalTextHeight, yOffsetBrivevio);
                }

                #endregion

                // Voeg kleine ruimte toe aan de tabel om een duidelijker overzicht te krijgen
                yOffset += 5;
            }

            #endregion

            // By this point yOffset lies below the last shooter line, plus 5 units of space for
            // every shooter that was written.
            _Log.LogInformation("<-- GenerateReportElements");

            // The caller does not use this return value for the tables. They start from
            // _TableRiffleRange_YOffset and _TablePistolRange_YOffset.
            return yOffset;
        }

        /// <summary>
        /// Genereert een leeg formulier met 10 regels
        /// </summary>
        private async Task<float> GenerateTableRiffleRange(PdfPage page, float yOffset, DateTime date)
        {
            // The rifle table is only drawn when at least one attendee has HasWeaponRiffle set to
            // true. Otherwise only these log lines appear.
            _Log.LogInformation("-->GenerateTableRiffleRange");
            // Failures while building or drawing the grid are logged. The method then returns the
            // yOffset it received, so the page goes on without this table.
            try
            {
                // Alleen als er schutters met een geweer aanwezig zijn
                if (_AttendanceList.Find(x => x.HasWeaponRiffle == true) != null)
                {
                    // Haal de grootte op van het canvas
                    SizeF clientSize = page.Graphics.ClientSize;

                    // The padding is 1 on every side. The grid gets 11 columns, matching header
                    // cells 0 to 10 below.
                    PdfGrid grid = new()
                    {
                        Style =
                        {
                            CellPadding = new PdfPaddings(1, 1, 1, 1)
                        }
                    };

                    // Maak een nieuw grid met 11 kolommen
                    grid.Columns.Add(11);

                    // Krijg headers voor de lijst
                    grid.Headers.Add(1);

                    // Style voor de header cellen in de tabel
                    PdfGridCellStyle cellHeaderStyle = new()
                    {
                            Font = GlobalData.Settings.Sizes.RA_13_Size
                    };

                    // Style voor de rijen in de tabel
                    PdfGridStyle rowStyle = new()
                    {
                            Font = GlobalData.Settings.Sizes.RA_10_Size
                    };

                    // Grijze border rondom elke cel, dikte 0.5
                    rowStyle.Borders.All = new PdfPen(new PdfColor(60, 60, 60), 0.5f);

                    // Toekennen van deze opmaak aan de grid
                    grid.Style = rowStyle;

                    // Toekennen van de opmaak aan de headerregels
                    grid.Headers[0].Style = cellHeaderStyle;

                    // Kop van de tabel
                    PdfGridRow row = grid.Headers[0];
                    {
                        // Centreer de tekst in de grid cell
                        PdfStringFormat format = new()
                        {
                            Alignment = PdfTextAlignment.Center
                        };

                        // Columns 0 to 3 get the centred format both on the cell and on its style.
                        // Columns 4 to 10 get it only on the style.
                        row.Cells[0].StringFormat = format;
                        row.Cells[0].Value = "Lid";
                        row.Cells[0].Style.StringFormat = format;

                        row.Cells[1].StringFormat = format;
                        row.Cells[1].Value = "Jun";
                        row.Cells[1].Style.StringFormat = format;

                        row.Cells[2].StringFormat = format;
                        row.Cells[2].Value = "LN";
                        row.Cells[2].Style.StringFormat = format;

                        row.Cells[3].StringFormat = format;
                        row.Cells[3].Value = "Achternaam";
                        row.Cells[3].Style.StringFormat = format;

                        row.Cells[4].Value = "tu";
                        row.Cells[4].Style.StringFormat = format;

                        row.Cells[5].Value = "vz";
                        row.Cells[5].Style.StringFormat = format;

                        row.Cells[6].Value = "voornaam";
                        row.Cells[6].Style.StringFormat = format;

                        row.Cells[7].Value = "Hfd";
                        row.Cells[7].Style.StringFormat = format;

                        row.Cells[8].Value = "kw";
                        row.Cells[8].Style.StringFormat = format;

                        row.Cells[9].Value = "stp";
                        row.Cells[9].Style.StringFormat = format;

                        row.Cells[10].Value = "ster";
                        row.Cells[10].Style.StringFormat = format;
                    }

                    // Het aantal toe te voegen regels
                    int BlankRowCount = 10;

                    // Toekennen van de style aan de regels
                    if (BlankRowCount > 0)
                    {
                        // Row numbering starts at 1.
                        int StandCount = 1;

                        // loop alle regels heen
                        while (--BlankRowCount >= 0)
                        {
                            // Krijg de huidige regel in de grid
                            row = grid.Rows.Add();
                            for (int c = 0; c < 10; c++)
                            {
                                // Cell met "Stand #"
                                row.Cells[0].Value = StandCount.ToString();

                                // Rest wordt leeg gelaten
                                row.Cells[1].Value = "";
                                row.Cells[2].Value = "";
                                row.Cells[3].Value = "";
                                row.Cells[4].Value = "";
                                row.Cells[5].Value = "";
                                row.Cells[6].Value = "";
                                row.Cells[7].Value = "";
                                row.Cells[8].Value = "";
                                row.Cells[9].Value = "";
                                row.Cells[10].Value = "";
                            }
                            StandCount++;
                        }
                    }

                    // Tekent de grid met formulier op de bovenste helft van de pagina
                    _TablePistolRange_YOffset = grid.Draw(page, new PointF(0, yOffset)).Bounds.Bottom;

                    // Pak de helft van de paginabreedte
                    float widthHalf = clientSize.Width / 2;

                    // Verplaats de Y-as een klein beetje omlaag
                    yOffset += 25f;

                    // Teken een lijn zodat we weten wanneer het volgende formulier begint 
                    page.Graphics.DrawLine(new PdfPen(Color.Black, 1), widthHalf, yOffset, widthHalf, clientSize.Height);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with an empty message, so only the exception itself
                // identifies what failed.
                _Log.LogError(ex, "");
            }

            _Log.LogInformation("<--GenerateTableRiffleRange");

            // The returned offset is the incoming value plus 25 when the table was drawn, and
            // unchanged otherwise. The height of the grid is not added.
            return yOffset;
        }

        /// <summary>
        /// Genereert een leeg formulier met 10 regels
        /// </summary>
        private async Task<float> GenerateTablePistolRange(PdfPage page, float yOffset, DateTime date)
        {
            // The pistol table follows the same pattern as the rifle table. It is only drawn when
            // at least one attendee has HasWeaponHandgun set to true.
            _Log.LogInformation("-->GenerateTablePistolRange");
            // Failures here are logged and the incoming yOffset is returned unchanged, so the rest
            // of the page is still drawn.
            try
            {
                // Alleen als er schutters met een kort vuurwapen aanwezig zijn
                if (_AttendanceList.Find(x => x.HasWeaponHandgun == true) != null)
                {
                    // Haalt het aantal standplaatsen uit een externe database
                    List<string> shootinglaneCountList = GlobalData.Settings.ShootingRangeInfo.ShootingLaneCount;

                    // Haal de grootte op van het canvas
                    SizeF clientSize = page.Graphics.ClientSize;

                    // Creeer een nieuwe lijst (grid) om de informatie weer te geven
                    PdfGrid grid = new()
                    {
                        Style =
                        {
                            CellPadding = new PdfPaddings(1, 1, 1, 1)
                        }
                    };

                    // Het aantal kolommen in de grid
                    grid.Columns.Add(11);

                    // Het aantal headers rijen in de grid (1)
                    grid.Headers.Add(1);

                    // De style van de headerregels (lettertype, grootte)
                    PdfGridCellStyle cellHeaderStyle = new()
                    {
                            Font = GlobalData.Settings.Sizes.RA_13_Size
                    };

                    // De style van de regels (vooral interessant voor de opmaak per cell)
                    PdfGridStyle rowStyle = new()
                    {
                            Font = GlobalData.Settings.Sizes.RA_10_Size,
                    };

                    // Grijze border rondom elke cel, dikte 0.5
                    rowStyle.Borders.All = new PdfPen(new PdfColor(60, 60, 60), 0.5f);

                    // Toekennen van deze opmaak aan de grid
                    grid.Style = rowStyle;

                    // Toekennen van de opmaak aan de headerregels
                    grid.Headers[0].Style = cellHeaderStyle;

                    // Kop van de tabel
                    PdfGridRow row = grid.Headers[0];
                    {
                        // Centreer de tekst in de grid cell
                        PdfStringFormat format = new()
                        {
                            Alignment = PdfTextAlignment.Center
                        };

                        // Like the rifle table, columns 0 to 3 set the format twice and the other
                        // columns only on the style.
                        row.Cells[0].StringFormat = format;
                        row.Cells[0].Value = "lid";
                        row.Cells[0].Style.StringFormat = format;

                        row.Cells[1].StringFormat = format;
                        row.Cells[1].Value = "jun";
                        row.Cells[1].Style.StringFormat = format;

                        row.Cells[2].StringFormat = format;
                        row.Cells[2].Value = "LN.";
                        row.Cells[2].Style.StringFormat = format;

                        row.Cells[3].StringFormat = format;
                        row.Cells[3].Value = "Achternaam";
                        row.Cells[3].Style.StringFormat = format;

                        row.Cells[4].Value = "tu";
                        row.Cells[4].Style.StringFormat = format;

                        row.Cells[5].Value = "vz";
                        row.Cells[5].Style.StringFormat = format;

                        row.Cells[6].Value = "voornaam";
                        row.Cells[6].Style.StringFormat = format;

                        row.Cells[7].Value = "DOS.";
                        row.Cells[7].Style.StringFormat = format;

                        row.Cells[8].Value = "Taak";
                        row.Cells[8].Style.StringFormat = format;

                        // This header comes from the third entry of ShootingLaneCount, so that
                        // list needs at least three entries. With fewer entries an
                        // ArgumentOutOfRangeException lands in the catch below, and the table and
                        // divider line are not drawn.
                        row.Cells[9].Value = shootinglaneCountList[2];
                        row.Cells[9].Style.StringFormat = format;

                        row.Cells[10].Value = "Ster";
                        row.Cells[10].Style.StringFormat = format;
                    }

                    // Het aantal extra regels die toegevoegd worden aan het formulier
                    int BlankRowCount = 10;

                    // Als het aantal regels groter is dan 0 doen we wat
                    if (BlankRowCount > 0)
                    {
                        // De nummering van de regels
                        int StandCount = 1;

                        // Zolang het aantal rijen te vullen groter is dan de aantal al toegevoegde regels doen we het volgende
                        while (--BlankRowCount >= 0)
                        {
                            // Krijg de huidige regel in de grid
                            row = grid.Rows.Add();

                            // Vul de cellen van de regel
                            for (int c = 0; c < 10; c++)
                            {
                                // Hou bij hoeveel cellen we aan de regel hebben toegevoegd
                                row.Cells[0].Value = StandCount.ToString();

                                // De rest van de cells blijft leeg
                                row.Cells[1].Value = "";
                                row.Cells[2].Value = "";
                                row.Cells[3].Value = "";
                                row.Cells[4].Value = "";
                                row.Cells[5].Value = "";
                                row.Cells[6].Value = "";
                                row.Cells[7].Value = "";
                                row.Cells[8].Value = "";
                                row.Cells[9].Value = "";
                                row.Cells[10].Value = "";
                            }
                            StandCount++;
                        }
                    }

                    // Tekent de grid met formulier op de bovenste helft van de pagina
                    PdfLayoutResult gridResult = grid.Draw(page, new PointF(0, yOffset));

                    // Pak de helft van de paginabreedte
                    float widthHalf = clientSize.Width / 2;

                    // Verplaats de Y-as richting het einde van de pagina
                    yOffset += 25f;

                    // Teken een lijn zodat we weten wanneer het volgende formulier begint 
                    page.Graphics.DrawLine(new PdfPen(System.Drawing.Color.Black, 1), widthHalf, yOffset, widthHalf, clientSize.Height);

                    // Ga verder onder de getekende grid
                    yOffset = gridResult.Bounds.Bottom;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged without a message of their own.
                _Log.LogError(ex, "");
            }

            _Log.LogInformation("<--GenerateTablePistolRange");

            // Returns the bottom of the drawn grid when the table was drawn. This is also the
            // yOffset that GenerateTimeTable starts from.
            return yOffset;
        }
        /// <summary>
        /// maakt een lege tabel aan met extra kolommen per schutter
        /// </summary>
        private async Task<float> GenerateTimeTable(PdfPage page, float yOffset, DateTime date)
        {
            // The time table is always drawn, whoever is present.
            _Log.LogInformation("-->GenerateTimeTable");

            // If something fails, the exception is logged and the yOffset reached so far is
            // returned. Notes lines that were already drawn stay on the page.
            try
            {
                #region lege tabel

                // De hoeveelheid toegestane ruimte voordat we een nieuwe pagina openen
                float availableSpace = page.Graphics.ClientSize.Height - yOffset;

                // Pak de gehele paginagrootte in de breedte
                float clientWidth = page.Graphics.ClientSize.Width;

                // Maak een nieuw formulier aan
                PdfGrid grid = new()
                {
                    Style =
                    {
                        CellPadding = new PdfPaddings(1, 1, 1, 1),
                        Font = GlobalData.Settings.Sizes.RA_13_Size
                    }
                };

                // Maak twee kolommen aan
                grid.Columns.Add(2);

                // Voeg 1 header toe aan het formulier
                grid.Headers.Add(1);

                // Grote van de header font in het formulier
                PdfGridCellStyle cellHeaderStyle = new()
                {
                        Font = GlobalData.Settings.Sizes.RA_13_Size,
                        TextBrush = PdfBrushes.Red,
                };

                // Rij/cel style van het formulier
                PdfGridStyle rowStyle = new()
                {
                        Font = GlobalData.Settings.Sizes.RA_16_Size,
                };

                // From here on the grid uses rowStyle as its style, with font RA_16_Size.
                grid.Style = rowStyle;

                // The header row has its own style: red text in RA_13_Size.
                grid.Headers[0].Style = cellHeaderStyle;

                // De kop van de tabel
                PdfGridRow row = grid.Headers[0];
                {
                    // Lijn de tekst links uit
                    PdfStringFormat format = new ()
                    {
                        Alignment = PdfTextAlignment.Left
                    };

                    // De eerste kolom van het formulier
                    row.Cells[0].StringFormat = format;
                    // The header text is left-aligned, both on the cell and on its style.
                    row.Cells[0].Value = "Tijdvolg";
                    row.Cells[0].Style.StringFormat = format;

                    // De 2e kolom van het formulier
                    row.Cells[1].StringFormat = format;
                    row.Cells[1].Value = "mv";
                    row.Cells[1].Style.StringFormat = format;
                }

                // The table always gets 12 empty rows, whatever space is left on the page.
                int BlankRowCount = 12;

                // Als er ruimte is op de bladspiegel voeg dan een regel toe
                if (BlankRowCount > 0)
                {
                    // Zolang het aantal te vullen rijen kleiner is dan het aantal toegevoegde rijen gaan we hier mee door
                    while (--BlankRowCount >= 0)
                    {
                        // Voeg een regel toe
                        row = grid.Rows.Add();

                        // Laat de regel leeg
                        row.Cells[0].Value = "";
                        row.Cells[1].Value = "";
                    }
                }

                // Bepaal het formaat van het grid
                PdfLayoutFormat layoutFormat = new ()
                {
                    Break = PdfLayoutBreakType.FitColumnsToPage,
                    Layout = PdfLayoutType.Paginate,
                };

                // Teken de grid op de pagina
                PdfLayoutResult firstCellResult = grid.Draw(page, new PointF(0, yOffset), layoutFormat);

                // Voeg wat witruimte toe
                yOffset = firstCellResult.Bounds.Bottom + 5f;

                #endregion

                #region teken lijntjes

                // Er is nog genoeg ruimte in het formulier dus we openen dezelfde pagina 
                if (availableSpace > 400)
                {
                    // Voeg de aantekeningen toe
                    _PdfHelper.PrintData(firstCellResult.Page, ref yOffset, "Aantekeningen:", 0f, 10, null, false, true);

                    // Maak de horizontale lijntjes voor de aantekeningen
                    yOffset -= 5f;
                    // There are 15 lines, 25 units apart, from yOffset to yOffset + 350. The
                    // threshold of 400 leaves room for them and the heading.
                    firstCellResult.Page.Graphics.DrawLine(new PdfPen(System.Drawing.Color.Black, 1), 0, yOffset, clientWidth, yOffset);
                    firstCellResult.Page.Graphics.DrawLine(new PdfPen(System.Drawing.Color.Black, 1), 0, yOffset + 25, clientWidth, yOffset + 25);
                    firstCellResult.Page.Graphics.DrawLine(new PdfPen(System.Drawing.Color.Black, 1), 0, yOffset + 50, clientWidth, yOffset + 50);
                    firstCellResult.Page.Graphics.DrawLine(new PdfPen(System.Drawing.Color.Black, 1), 0, yOffset + 75, clientWidth, yOffset + 75);
                    firstCellResult.Page.Graphics.DrawLine(new PdfPen(System.Drawing.Color.Black, 1), 0, yOffset + 100, clientWidth, yOffset + 100);
                    firstCellResult.Page.Graphics.DrawLine(new PdfPen(System.Drawing.Color.Black, 1), 0, yOffset + 125, clientWidth, yOffset + 125);
                    firstCellResult.Page.Graphics.DrawLine(new PdfPen(System.Drawing.Color.Black, 1), 0, yOffset + 150, clientWidth, yOffset + 150);
                    firstCellResult.Page.Graphics.DrawLine(new PdfPen(System.Drawing.Color.Black, 1), 0, yOffset + 175, clientWidth, yOffset + 175);
                    firstCellResult.Page.Graphics.DrawLine(new PdfPen(System.Drawing.Color.Black, 1), 0, yOffset + 200, clientWidth, yOffset + 200);
                    firstCellResult.Page.Graphics.DrawLine(new PdfPen(System.Drawing.Color.Black, 1), 0, yOffset + 225, clientWidth, yOffset + 225);
                    firstCellResult.Page.Graphics.DrawLine(new PdfPen(System.Drawing.Color.Black, 1), 0, yOffset + 250, clientWidth, yOffset + 250);
                    firstCellResult.Page.Graphics.DrawLine(new PdfPen(System.Drawing.Color.Black, 1), 0, yOffset + 275, clientWidth, yOffset + 275);
                    firstCellResult.Page.Graphics.DrawLine(new PdfPen(System.Drawing.Color.Black, 1), 0, yOffset + 300, clientWidth, yOffset + 300);
                    firstCellResult.Page.Graphics.DrawLine(new PdfPen(System.Drawing.Color.Black, 1), 0, yOffset + 325, clientWidth, yOffset + 325);
                    firstCellResult.Page.Graphics.DrawLine(new PdfPen(System.Drawing.Color.Black, 1), 0, yOffset + 350, clientWidth, yOffset + 350);
                }
                // Anders opent hij een nieuwe pagina
                else
                {
                    // Voeg haalt de hoogte van de pagina op en gaat 30% omlaag
                    float heightPercentage = PdfHelper.StandardPaper_Height / 100;
                    // The offset moves down 30% of StandardPaper_Height. For a height of 842, this
                    // is 8.42 × 30 = 252.6 units.
                    yOffset += heightPercentage * 30;

                    // Voeg de aantekeningen toe
                    _PdfHelper.PrintData(firstCellResult.Page, ref yOffset, "Aantekeningen:", 0f, 10, null, false, true);
                }

                #endregion
            }
            catch (Exception ex)
            {
                // A failing time table only leaves a log entry. The caller still goes on to
                // GenerateRemainderRight.
                _Log.LogError(ex, "");
            }

            _Log.LogInformation("<-- GenerateTimeTable");

            // The returned offset lies below the drawn grid, plus the additions in this method.
            return yOffset;
        }

        /// <summary>
        /// Meest rechtse textregels
        /// </summary>
        private async Task<float> GenerateRemainderRight(PdfPage page, float yOffset, DateTime date)
        {
            // Maak de witruimte tussen het polygonenveld en de tabel
            _PdfHelper.EmptyRow(page, ref yOffset, 10);

            // Haal de grootte op van het loopboek
            SizeF clientSize = page.Graphics.ClientSize;

            // Kijk hoe groot 1 negende van de paginabreedte is
            float width = clientSize.Width / 9;

            // Maak de kopregel van de tabel
            _PdfHelper.PrintData(page, ref yOffset, "Bijzonderheden:", (width * 4), 10, null, false, true);
            // The width is split into ninths. "Bijzonderheden" and the writing lines start at 4/9
            // and "Handtekening" at 8/9. For a width of 900 that is x = 400 and x = 800.
            _PdfHelper.PrintData(page, ref yOffset, "Handtekening:", (width * 8), 10, null, true, true);
            _PdfHelper.PrintData(page, ref yOffset, "____________________________________________________________", (width * 4), 10, null, true, true);
            _PdfHelper.PrintData(page, ref yOffset, "____________________________________________________________", (width * 4), 10, null, true, true);
            _PdfHelper.PrintData(page, ref yOffset, "____________________________________________________________", (width * 4), 10, null, true, true);
            _PdfHelper.PrintData(page, ref yOffset, "____________________________________________________________", (width * 4), 10, null, true, true);
            _PdfHelper.PrintData(page, ref yOffset, "____________________________________________________________", (width * 4), 10, null, true, true);

            // Sla de gebruikte formulierruimte op in een globale variabele
            _TablePistolRange_YOffset = yOffset;

            // _TablePistolRange_YOffset now holds the end of the form. The shooter lines overwrite
            // it again on the next call to PdfShootingReportMuntkast on the same instance.
            return yOffset;
        }   
    }
}
