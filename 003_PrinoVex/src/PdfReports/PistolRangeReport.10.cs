/*
 * Produces the pistol-range section of a PDF report. It loads finished, non-removed reservations
 * in the date window whose range list includes the pistol range. For each one it tallies
 * attendance into a per-discipline counter, using either fetched attendance records or the
 * reservation's stored attendance count. Trial pistol reservations may instead credit linked
 * sports-shooting reservations, and club reservations feed per-caliber counters. After tallying,
 * it rebuilds the shared _TotalQuantityRifleRange field from the caliber counters, resets
 * _HeaderCount, and draws a three-column grid at the given offset.
 */
using PrinoVex.Database.Models;
using PrinoVex.PdfReports.Models;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PointF = Syncfusion.Drawing.PointF;
using SizeF = Syncfusion.Drawing.SizeF;
using ReportData = PrinoVex.PdfReports.Models.PistolRangeReport.ReportData;

namespace PrinoVex.PdfReports
{
    internal partial class PistolRangeReport
    {
        /// <summary>
        /// Returns the vertical position just below the drawn grid, which is its height plus
        /// yOffset. Database calls are awaited one after another: one for the reservations, one for
        /// attendances per reservation, and one per linked reservation id.
        /// </summary>
        public async Task<float> GetPistolRangeReport(PdfPage page, float yOffset, DateTime startDate, DateTime endDate)
        {
            // Each counter here feeds exactly one of the fixed rows built after the loop, whether
            // or not it ends up zero.
            int trainingCount = 0;
            int disciplineCount = 0;
            int sportCount = 0;
            int jubileCount = 0;
            int startImageCount = 0;
            int startTestCount = 0;
            int competitionCount = 0;
            int workingGroupCount = 0;
            int guardDobyCount = 0;
            int additionalTestCount = 0;
            int otherPistoolCount = 0;
            int trialShootingCount = 0;

            // Filled only by SportsShooting and AdultImageShooting reservations, from
            // HandledShowLessThanOneYear attendances.
            int socialClearedCount = 0;

            // Both lookups load every type unfiltered. Later code matches them by SortingOrder 1
            // to 3 and by whether a reservation's free text contains the type's Name.
            var caliberTypes = await _MainDBService.CaliberTypesService.GetListAsync(null);
            var weaponTypes = await _MainDBService.WeaponTypesService.GetListAsync(null);

            // There are four caliber groups, each with an own counter, a club-ammunition counter
            // and a trial-shooting counter. The own and club counters become separate rows, and
            // the club and trial counters are summed into one row.
            int _4_5mmRifleCount = 0;
            int _4_5mmRifleVerenigingCount = 0;
            int _4_5mmRifleTrialShootingCount = 0;

            int _4_5mm_22RifleCount = 0;
            int _4_5mm_22RifleVerenigingCount = 0;
            int _4_5mm_22RifleTrialShootingCount = 0;

            int _6_35mmRifleCount = 0;
            int _6_35mmRifleVerenigingCount = 0;
            int _6_35mmRifleTrialShootingCount = 0;

            int _9mmRifleCount = 0;
            int _9mmRifleVerenigingCount = 0;
            int _9mmRifleTrialShootingCount = 0;

            List<PrinoVex.Models.EnumRangeType> type = new List<PrinoVex.Models.EnumRangeType>();

            List<Guid> allUserIds = new List<Guid>();

            // These cutoffs split Recruitment reservations into three periods by FromTime. The
            // period decides which counters they feed.
            DateTime introductionAdultShootingStartdate = new DateTime(2026, 02, 01);
            DateTime hunterExaminationStartdate = new DateTime(2026, 05, 01);

            // The filter is a text expression with both dates formatted as yyyy-MM-dd and compared
            // inclusively. The pistol range is matched as a substring of the comma-separated range
            // list, and results are ordered by Date ascending.
            var finishedReservationsOfPistolRangeInPeriod = await _MainDBService.ReservationService.GetListAsync(null, $"Date >= '{startDate:yyyy-MM-dd}' and Date <= '{endDate:yyyy-MM-dd}' and ReservationStatusTypeId = {(int)ReservationStatusType.Finished} and IsRemoved == false and RangeTypesCommaSeparated.Contains('{(int)PrinoVex.Models.EnumRangeType.Pistol}')", sortingCommaSeparated: "Date", asc: true);
            foreach (var item in finishedReservationsOfPistolRangeInPeriod)
            {
                // Attendances are loaded per reservation and exclude removed records. Only the
                // attendance-based cases below use them.
                var attendances = await _MainDBService.AttendanceHistoryService.GetListAsync(null, $"ReservationId = {item.Id} and IsRemoved == false");

                // temp is reused across filters within a case. Each FindAll replaces it, so counts
                // never carry over.
                List<AttendanceHistory> temp = null;

                switch (item.ReservationDisciplineTypeId)
                {
                    // The common filter requires a confirmed reservation, one of five admitted or
                    // handled statuses, and a user absent from allUserIds. Unspecified
                    // reservations go to additionalTestCount when AdditionalInformation contains
                    // "Schietbus" (case-sensitive), otherwise to trainingCount.
                    case (int)ReservationDisciplineType.Unspecified:
                        temp = attendances.FindAll(x => x.IsReservationConfirmed && (x.StatusType == ReservationReportStatusType.AdmittedToAttendance || x.StatusType == ReservationReportStatusType.HandledNoIdentification || x.StatusType == ReservationReportStatusType.AttendedNoRangeAccess || x.StatusType == ReservationReportStatusType.GuestAdmittedToAttendance || x.StatusType == ReservationReportStatusType.GuestHandledNoIdentification) && allUserIds.Contains(x.UserId) == false);
                        if (temp.Count > 0)
                        {
                            if (item.AdditionalInformation != null && item.AdditionalInformation.Contains("Schietbus"))
                                additionalTestCount += temp.Count;
                            else
                                trainingCount += temp.Count;
                        }
                        break;

                    // Same common filter as above, counted under training.
                    case (int)ReservationDisciplineType.Training:
                        temp = attendances.FindAll(x => x.IsReservationConfirmed && (x.StatusType == ReservationReportStatusType.AdmittedToAttendance || x.StatusType == ReservationReportStatusType.HandledNoIdentification || x.StatusType == ReservationReportStatusType.AttendedNoRangeAccess || x.StatusType == ReservationReportStatusType.GuestAdmittedToAttendance || x.StatusType == ReservationReportStatusType.GuestHandledNoIdentification) && allUserIds.Contains(x.UserId) == false);
                        if (temp.Count > 0)
                            trainingCount += temp.Count;
                        break;

                    // Same common filter, counted under discipline.
                    case (int)ReservationDisciplineType.TrainingDiscipline:
                        temp = attendances.FindAll(x => x.IsReservationConfirmed && (x.StatusType == ReservationReportStatusType.AdmittedToAttendance || x.StatusType == ReservationReportStatusType.HandledNoIdentification || x.StatusType == ReservationReportStatusType.AttendedNoRangeAccess || x.StatusType == ReservationReportStatusType.GuestAdmittedToAttendance || x.StatusType == ReservationReportStatusType.GuestHandledNoIdentification) && allUserIds.Contains(x.UserId) == false);
                        if (temp.Count > 0)
                            disciplineCount += temp.Count;
                        break;

                    // The braces scope this case's statements. The reservation can add to both
                    // sportCount and socialClearedCount, because the two filters select different
                    // statuses.
                    case (int)ReservationDisciplineType.SportsShooting:
                        {
                            temp = attendances.FindAll(x => x.IsReservationConfirmed && (x.StatusType == ReservationReportStatusType.AdmittedToAttendance || x.StatusType == ReservationReportStatusType.HandledNoIdentification || x.StatusType == ReservationReportStatusType.AttendedNoRangeAccess || x.StatusType == ReservationReportStatusType.GuestAdmittedToAttendance || x.StatusType == ReservationReportStatusType.GuestHandledNoIdentification) && allUserIds.Contains(x.UserId) == false);
                            if (temp.Count > 0)
                                sportCount += temp.Count;

                            // This second filter omits the allUserIds check and looks only for the
                            // HandledShowLessThanOneYear status.
                            temp = attendances.FindAll(x => x.IsReservationConfirmed && x.StatusType == ReservationReportStatusType.HandledShowLessThanOneYear);
                            if (temp.Count > 0)
                                socialClearedCount += temp.Count;
                        }
                        break;

                    // Linked reservations are examined only when at least one attendance passes
                    // the common filter. Otherwise the reservation adds nothing.
                    case (int)ReservationDisciplineType.TrialPistolShooting:
                        {
                            temp = attendances.FindAll(x => x.IsReservationConfirmed && (x.StatusType == ReservationReportStatusType.AdmittedToAttendance || x.StatusType == ReservationReportStatusType.HandledNoIdentification || x.StatusType == ReservationReportStatusType.AttendedNoRangeAccess || x.StatusType == ReservationReportStatusType.GuestAdmittedToAttendance || x.StatusType == ReservationReportStatusType.GuestHandledNoIdentification) && allUserIds.Contains(x.UserId) == false);
                            if (temp.Count > 0)
                            {
                                bool admittedToAttendanceInSportShootingReservation = false;
                                // AdditionalInformation must contain both marker texts. Without
                                // them, the attendance count goes straight to trialShootingCount
                                // below.
                                if (item.AdditionalInformation != null &&  item.AdditionalInformation.Contains("additional reservation") && item.AdditionalInformation.Contains("SportsShooting"))
                                {
                                    // Splitting must give exactly two parts, so a text with a
                                    // second ':' is ignored entirely. For example,
                                    // "...SportsShooting:id1,id2" yields two candidate ids.
                                    var tempSplit = item.AdditionalInformation.Split(':');
                                    if (tempSplit.Length == 2)
                                    {
                                        var reservationSplit = tempSplit[1].Split(',');
                                        for (int i = 0; i < reservationSplit.Length; i++)
                                        {
                                            // Pieces that do not parse as a Guid are skipped
                                            // silently.
                                            if (Guid.TryParse(reservationSplit[i], out Guid outputGuid))
                                            {
                                                // Each linked reservation is fetched individually.
                                                // It counts only if it exists, is Finished and is
                                                // not a group activity.
                                                var sportsShootingReservation = await _MainDBService.ReservationService.GetItemAsync(outputGuid);
                                                if (sportsShootingReservation != null && sportsShootingReservation.ReservationStatusTypeId == (int)ReservationStatusType.Finished && sportsShootingReservation.IsGroupActivity == false)
                                                {
                                                    // A linked reservation on the rifle range adds 7 to
                                                    // the caliber own counter picked from its Note,
                                                    // trying SortingOrder 1, 2 and 3 in turn and
                                                    // otherwise the 9mm counter, plus 7 to
                                                    // trialShootingCount. Any other range adds 7 to
                                                    // trialShootingCount alone. The fixed 7 is added per
                                                    // matched link, independent of temp.Count.
                                                    if (sportsShootingReservation.RangeTypesCommaSeparated.Contains($"{(int)PrinoVex.Models.EnumRangeType.Rifle}"))
                                                    {
                                                        if (caliberTypes.Exists(x => x.SortingOrder == 1 && sportsShootingReservation.Note != null && sportsShootingReservation.Note.Contains(x.Name)))
                                                            _4_5mmRifleCount += 7;
                                                        else if (caliberTypes.Exists(x => x.SortingOrder == 2 && sportsShootingReservation.Note != null && sportsShootingReservation.Note.Contains(x.Name)))
                                                            _4_5mm_22RifleCount += 7;
                                                        else if (caliberTypes.Exists(x => x.SortingOrder == 3 && sportsShootingReservation.Note != null && sportsShootingReservation.Note.Contains(x.Name)))
                                                            _6_35mmRifleCount += 7;
                                                        else
                                                            _9mmRifleCount += 7;

                                                        trialShootingCount += 7;
                                                    }
                                                    else
                                                    {
                                                        trialShootingCount += 7;
                                                    }                              
                                                    // A single qualifying link is enough to stop the
                                                    // attendance count being added below. For example,
                                                    // two valid links add 14 to trialShootingCount no
                                                    // matter how many attendances matched.
                                                    admittedToAttendanceInSportShootingReservation = true;
                                                }
                                            }
                                        }
                                    }
                                }

                                // When no linked reservation qualified, the attendances from the
                                // common filter are counted instead.
                                if (admittedToAttendanceInSportShootingReservation == false)
                                {
                                    trialShootingCount += temp.Count;
                                }
                            }
                        }
                        break;

                    // Like SportsShooting, this case feeds two counters from two status filters.
                    case (int)ReservationDisciplineType.AdultImageShooting:
                        temp = attendances.FindAll(x => x.IsReservationConfirmed && (x.StatusType == ReservationReportStatusType.AdmittedToAttendance || x.StatusType == ReservationReportStatusType.HandledNoIdentification || x.StatusType == ReservationReportStatusType.AttendedNoRangeAccess || x.StatusType == ReservationReportStatusType.GuestAdmittedToAttendance || x.StatusType == ReservationReportStatusType.GuestHandledNoIdentification) && allUserIds.Contains(x.UserId) == false);
                        if (temp.Count > 0)
                            startImageCount += temp.Count;

                        temp = attendances.FindAll(x => x.IsReservationConfirmed && x.StatusType == ReservationReportStatusType.HandledShowLessThanOneYear);
                        if (temp.Count > 0)
                            socialClearedCount += temp.Count;

                        break;

                    // StartTest and Instruction use a narrower filter than the other cases,
                    // accepting only AdmittedToAttendance.
                    case (int)ReservationDisciplineType.StartTest:
                        temp = attendances.FindAll(x => x.IsReservationConfirmed && x.StatusType == ReservationReportStatusType.AdmittedToAttendance && allUserIds.Contains(x.UserId) == false);
                        if (temp.Count > 0)
                            startTestCount += temp.Count;
                        break;

                    case (int)ReservationDisciplineType.Instruction:
                        temp = attendances.FindAll(x => x.IsReservationConfirmed && x.StatusType == ReservationReportStatusType.AdmittedToAttendance && allUserIds.Contains(x.UserId) == false);
                        if (temp.Count > 0)
                            guardDobyCount += temp.Count;
                        break;

                    // Recruitment uses the stored AttendanceHistoryCount rather than the fetched
                    // attendances.
                    case (int)ReservationDisciplineType.Recruitment:

                        // Before the first cutoff with a note, the checks run in order: "jeugd"
                        // (case-insensitive), then "ehbo", then Gender 1, then Gender 2 or 3, and
                        // anything else goes to jubileCount. A pre-cutoff reservation with no note
                        // falls through to the final else.
                        if (item.FromTime < introductionAdultShootingStartdate && item.Note != null)
                        {
                            if (item.Note.ToLower().Contains("jeugd"))
                                startTestCount += item.AttendanceHistoryCount;
                            else if (item.Note.ToLower().Contains("ehbo"))
                                workingGroupCount += item.AttendanceHistoryCount;
                            else if (item.Gender == 1)
                                jubileCount += item.AttendanceHistoryCount;
                            else if (item.Gender == 2 || item.Gender == 3)
                                startTestCount += item.AttendanceHistoryCount;
                            else
                                jubileCount += item.AttendanceHistoryCount;
                        }
                        else if (item.FromTime > hunterExaminationStartdate)
                        {
                            // After the second cutoff, a missing or zero
                            // HunterExaminationDisciplineSize counts as working group, and any
                            // other size counts as sport.
                            if (item.HunterExaminationDisciplineSize == null || item.HunterExaminationDisciplineSize == 0)
                                workingGroupCount += item.AttendanceHistoryCount;
                            else 
                                sportCount += item.AttendanceHistoryCount;
                        }
                        else
                            workingGroupCount += item.AttendanceHistoryCount;

                        break;

                    // Youth and Competition both use the stored attendance count with no status
                    // filtering.
                    case (int)ReservationDisciplineType.Youth:
                        sportCount += item.AttendanceHistoryCount;
                        break;

                    case (int)ReservationDisciplineType.Competition:
                        competitionCount += item.AttendanceHistoryCount;
                        break;

                    // The number of pistols comes from ClubPistols. A weapon type with
                    // SortingOrder 1 gives 1, SortingOrder 2 gives 2, and no match gives 0, in
                    // which case the reservation contributes nothing.
                    case (int)ReservationDisciplineType.Club:

                        int countPistolsLast = 0;

                        if (item.ClubPistols != null)
                        {
                            if (weaponTypes.Exists(x => x.SortingOrder == 1 && item.ClubPistols.Contains(x.Name)))
                                countPistolsLast += 1;
                            else if (weaponTypes.Exists(x => x.SortingOrder == 2 && item.ClubPistols.Contains(x.Name)))
                                countPistolsLast += 2;
                        }

                        if (countPistolsLast > 0)
                        {
                            // When the Note contains "Verenigingmunitie", the count goes to
                            // club-ammunition caliber counters. Otherwise it goes to
                            // otherPistoolCount.
                            if (item.Note != null && item.Note.Contains("Verenigingmunitie"))
                            {
                                // The weapon type named in the Note picks the branch. Inside each
                                // branch, the caliber is found by SortingOrder 1, 2 and 3 in turn,
                                // with the 9mm counter as the fallback.
                                if (weaponTypes.Exists(x => x.SortingOrder == 1 && item.Note.Contains(x.Name)))
                                {
                                    if (caliberTypes.Exists(x => x.SortingOrder == 1 && item.Note.Contains(x.Name)))
                                        _4_5mmRifleVerenigingCount += countPistolsLast;
                                    else if (caliberTypes.Exists(x => x.SortingOrder == 2 && item.Note.Contains(x.Name)))
                                        _4_5mm_22RifleVerenigingCount += countPistolsLast;
                                    else if (caliberTypes.Exists(x => x.SortingOrder == 3 && item.Note.Contains(x.Name)))
                                        _6_35mmRifleVerenigingCount += countPistolsLast;
                                    else
                                        _9mmRifleVerenigingCount += countPistolsLast;
                                }
                                else if (weaponTypes.Exists(x => x.SortingOrder == 2 && item.Note.Contains(x.Name)))
                                {
                                    if (caliberTypes.Exists(x => x.SortingOrder == 1 && item.Note.Contains(x.Name)))
                                        _4_5mmRifleVerenigingCount += countPistolsLast;
                                    else if (caliberTypes.Exists(x => x.SortingOrder == 2 && item.Note.Contains(x.Name)))
                                        _4_5mm_22RifleVerenigingCount += countPistolsLast;
                                    else if (caliberTypes.Exists(x => x.SortingOrder == 3 && item.Note.Contains(x.Name)))
                                        _6_35mmRifleVerenigingCount += countPistolsLast;
                                    else
                                        _9mmRifleVerenigingCount += countPistolsLast;

                                    // In this branch the count is also added to the .177/.22 club
                                    // counter. For example, with 2 pistols and a .22 LR note, both
                                    // the .22 LR and the .177/.22 club counters rise by 2.
                                    _4_5mm_22RifleVerenigingCount += countPistolsLast;
                                }
                                else
                                    _9mmRifleVerenigingCount += countPistolsLast;
                            }
                            else
                                otherPistoolCount += countPistolsLast;
                        }
                        break;

                    // Discipline types not listed above are left out of every counter.
                    default:
                        break;
                }
            }

            // These twelve rows are always present, even at zero, in this order. Caliber rows are
            // appended after them.
            List<ReportData> reportData = new()
            {
                new ReportData { Description = "Training (vm)", Quantity = trainingCount },
                new ReportData { Description = "Discipline", Quantity = disciplineCount },
                new ReportData { Description = "Sport", Quantity = sportCount },
                new ReportData { Description = "Jubileumbeklag", Quantity = jubileCount },
                new ReportData { Description = "Starter Beelden", Quantity = startImageCount },
                new ReportData { Description = "Starter Nauwkeurigheid", Quantity = startTestCount },
                new ReportData { Description = "Extra Nauwkeurigheid", Quantity = additionalTestCount },
                new ReportData { Description = "Wedstrijd", Quantity = competitionCount },
                new ReportData { Description = "Werkgroep", Quantity = workingGroupCount },
                new ReportData { Description = "Schiet- en Hanteerinstructie", Quantity = guardDobyCount },
                new ReportData { Description = "Proefschieten", Quantity = trialShootingCount },
                new ReportData { Description = "Omzien/niksen door socialen", Quantity = socialClearedCount },
            };

            // Each caliber row is added only when its total is above zero. The quantity for a club
            // row sums the club and trial counters.
            if ((_4_5mmRifleVerenigingCount + _4_5mmRifleTrialShootingCount) > 0)
                reportData.Add(new ReportData { Description = $"Geweer .177 (Veiligheidsgeringman)", Quantity = _4_5mmRifleVerenigingCount + _4_5mmRifleTrialShootingCount });

            // Label strings are matched verbatim, including their leading spaces, by the totalling
            // loop below. Any label change must be mirrored there.
            if (_4_5mmRifleCount > 0)
                reportData.Add(new ReportData { Description = "Geweer .177 (eigen)", Quantity = _4_5mmRifleCount });

            if ((_4_5mm_22RifleVerenigingCount + _4_5mm_22RifleTrialShootingCount) > 0)
                reportData.Add(new ReportData { Description = $" .177/.22 (Veiligheidsgeringman)", Quantity = _4_5mm_22RifleVerenigingCount + _4_5mm_22RifleTrialShootingCount });

            if (_4_5mm_22RifleCount > 0)
                reportData.Add(new ReportData { Description = "Geweer .177/.22 (eigen)", Quantity = _4_5mm_22RifleCount });

            if ((_6_35mmRifleVerenigingCount + _6_35mmRifleTrialShootingCount) > 0)
                reportData.Add(new ReportData { Description = $" .22 LR (Veiligheidsgeringman)", Quantity = _6_35mmRifleVerenigingCount + _6_35mmRifleTrialShootingCount });

            if (_6_35mmRifleCount > 0)
                reportData.Add(new ReportData { Description = "Geweer .22 LR (eigen)", Quantity = _6_35mmRifleCount });

            if ((_9mmRifleVerenigingCount + _9mmRifleTrialShootingCount) > 0)
                reportData.Add(new ReportData { Description = $" .38 Spl/9mm (Veiligheidsgeringman)", Quantity = _9mmRifleVerenigingCount + _9mmRifleTrialShootingCount });

            if (_9mmRifleCount > 0)
                reportData.Add(new ReportData { Description = "Geweer .38 Spl/9mm (eigen)", Quantity = _9mmRifleCount });

            if (otherPistoolCount > 0)
                reportData.Add(new ReportData { Description = "Pistool - [AANTAL] schoten (eigen)", Quantity = otherPistoolCount });

            // Resetting first keeps repeated calls on the same instance from accumulating into the
            // shared field.
            _TotalQuantityRifleRange = 0;

            // The enumerator is driven by hand and disposed explicitly after the loop.
            var allData = reportData.GetEnumerator();
            while (allData.MoveNext())
            {
                var rifleRange = allData.Current;

                // When any caliber counter is nonzero, only "Veiligheidsgeringman" rows add to the
                // total, and every row skips the switch. For example, with 2 club and 7 own 9mm,
                // the 9mm club row is present and adds 9.
                if (_9mmRifleVerenigingCount > 0 || _9mmRifleVerenigingCount > 0 || _6_35mmRifleVerenigingCount > 0 || _4_5mm_22RifleVerenigingCount > 0 || _4_5mmRifleVerenigingCount > 0 || _9mmRifleTrialShootingCount > 0 || _6_35mmRifleTrialShootingCount > 0 || _4_5mm_22RifleTrialShootingCount > 0 || _4_5mmRifleTrialShootingCount > 0 || _9mmRifleCount > 0 || _6_35mmRifleCount > 0 || _4_5mm_22RifleCount > 0 || _4_5mmRifleCount > 0)
                {
                    if (rifleRange.Description.Contains("Veiligheidsgeringman"))
                    {
                        // The order of the checks matters because the labels share fragments. ".22
                        // LR" is tested before ".177/.22", and anything left over is treated as
                        // .177.
                        if (rifleRange.Description.Contains(".38 Spl/9mm"))
                        {
                            _TotalQuantityRifleRange += (_9mmRifleCount + _9mmRifleVerenigingCount + _9mmRifleTrialShootingCount);
                        }
                        else if (rifleRange.Description.Contains(".22 LR"))
                        {
                            _TotalQuantityRifleRange += (_6_35mmRifleCount + _6_35mmRifleVerenigingCount + _6_35mmRifleTrialShootingCount);
                        }
                        else if (rifleRange.Description.Contains(".177/.22"))
                        {
                            _TotalQuantityRifleRange += (_4_5mm_22RifleVerenigingCount + _4_5mm_22RifleTrialShootingCount + _4_5mm_22RifleCount);
                        }
                        else
                        {
                            _TotalQuantityRifleRange += (_4_5mmRifleVerenigingCount + _4_5mmRifleTrialShootingCount + _4_5mmRifleCount);
                        }
                    }
                    continue;
                }

                // The switch is reached only when the condition above is false. Each case matches
                // a label exactly and adds the row quantity plus that caliber's trial counter, and
                // own rows also add the club counter.
                switch (rifleRange.Description)
                {
                    case "Geweer .177 (Veiligheidsgeringman)":
                        _TotalQuantityRifleRange += rifleRange.Quantity + _4_5mmRifleTrialShootingCount;
                        break;

                    case "Geweer .177 (eigen)":
                        _TotalQuantityRifleRange += rifleRange.Quantity + _4_5mmRifleTrialShootingCount + _4_5mmRifleVerenigingCount;
                        break;

                    case " .177/.22 (Veiligheidsgeringman)":
                        _TotalQuantityRifleRange += rifleRange.Quantity + _4_5mm_22RifleTrialShootingCount;
                        break;

                    case "Geweer .177/.22 (eigen)":
                        _TotalQuantityRifleRange += rifleRange.Quantity + _4_5mm_22RifleTrialShootingCount + _4_5mm_22RifleVerenigingCount;
                        break;

                    case " .22 LR (Veiligheidsgeringman)":
                        _TotalQuantityRifleRange += rifleRange.Quantity + _6_35mmRifleTrialShootingCount;
                        break;

                    case "Geweer .22 LR (eigen)":
                        _TotalQuantityRifleRange += rifleRange.Quantity + _6_35mmRifleTrialShootingCount + _6_35mmRifleVerenigingCount;
                        break;

                    case " .38 Spl/9mm (Veiligheidsgeringman)":
                        _TotalQuantityRifleRange += rifleRange.Quantity + _9mmRifleTrialShootingCount;
                        break;

                    case "Geweer .38 Spl/9mm (eigen)":
                        _TotalQuantityRifleRange += rifleRange.Quantity + _9mmRifleTrialShootingCount + _9mmRifleVerenigingCount;
                        break;

                    default:
                        break;
                }
            }
            // Explicit disposal stands in for the cleanup a foreach would have done.
            allData.Dispose();

            // This resets shared header state before drawing the section.
            _HeaderCount = 0;
            SizeF headerSize = page.Graphics.ClientSize;
            float columnWidth = headerSize.Width / 9.0F;
            // The grid is drawn from the left edge of the page's client area.
            float leftAlignOffset = 0;
            PdfGrid grid = new();
            // Every cell uses a 10-point font from _PdfHelper with 2 points of padding on each
            // side.
            PdfGridStyle gridStyle = new()
            {
                Font = _PdfHelper.GetFont(10f),
                CellPadding = new PdfPaddings(2, 2, 2, 2)
            };

            grid.Style = gridStyle;
            // The three columns hold the description, the quantity and twice the quantity.
            grid.Columns.Add(3);

            var columnEnumerator = grid.Columns.GetEnumerator();

            // Rows appear in reportData order: the fixed rows first, then whichever caliber rows
            // were added.
            for (int i = 0; i < reportData.Count; i++)
            {
                var item = reportData[i];

                PdfGridRow gridRow = grid.Rows.Add();
                gridRow.Cells[0].Value = item.Description;
                // The interpolated string is already the number, so string.Format returns it
                // unchanged. For example, a Quantity of 7 gives "7" here and "14" in the next
                // cell.
                gridRow.Cells[1].Value = string.Format($"{item.Quantity}");
                gridRow.Cells[2].Value = string.Format($"{item.Quantity * 2}");
            }

            // The grid is placed at the caller's yOffset. Adding the laid-out height gives the y
            // coordinate where the next section can start.
            PdfLayoutResult layoutResult = grid.Draw(page, new PointF(leftAlignOffset, yOffset));
            return layoutResult.Bounds.Height + yOffset;
        }
    }
}
