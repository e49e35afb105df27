/*
 * Builds per-caliber quantity totals for the report by loading the weapon types, filtering
 * attendance by caliber, weapon type and two rifle range types, then summing quantities for each
 * caliber.
 */
using PrinoVex.Communication;
using PrinoVex.Database.Models;
using PrinoVex.Database.WebApi;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using PrinoVex.Views;
using Microsoft.Maui.Graphics;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using ReportData = PrinoVex.PdfReports.Models.PistolRangeReport.ReportData;

namespace PrinoVex.PdfReports
{
    partial class PistolRangeReport
    {
        public async Task<float> GetReport(CaliberTypes caliberTypesFilter, CaliberTypes caliberTypesFilterSecond)
        {
            var allWeaponTypes = await localDb.GetWeaponTypesAsync();
            // If no weapon type carries the flag, a default-constructed instance is used, so the
            // filters below take its RowGuid instead of failing on null.
            var roundWeapons = allWeaponTypes.FirstOrDefault(at => at.IsRoundWeapons) ?? new ();
            var weapons = allWeaponTypes.FirstOrDefault(at => at.IsWeapons) ?? new ();
            var halfAutoWeapons = allWeaponTypes.FirstOrDefault(at => at.IsHalfAutoWeapons) ?? new ();

            // Round and half-automatic weapons are grouped so one query covers both, while plain
            // weapons are queried separately.
            List<Guid> forWeapons = [];
            forWeapons.Add(roundWeapons.RowGuid);
            forWeapons.Add(halfAutoWeapons.RowGuid);

            List<EnumRangeType> rangeTypes = [];
            rangeTypes.Add(EnumRangeType.Rifle);
            rangeTypes.Add(EnumRangeType.Rifle25Mtr);
            // Each caliber is queried twice, once for the grouped types and once for plain
            // weapons.
            var firstCaliberOnly = GetFilteredAttendance(caliberTypesFilter.RowGuid, forWeapons, rangeTypes);
            var firstCaliberOnlyWeapon = GetFilteredAttendance(caliberTypesFilter.RowGuid, [weapons.RowGuid], rangeTypes);
            var secondCaliberOnly = GetFilteredAttendance(caliberTypesFilterSecond.RowGuid, forWeapons, rangeTypes);
            var secondCaliberOnlyWeapon = GetFilteredAttendance(caliberTypesFilterSecond.RowGuid, [weapons.RowGuid], rangeTypes);

            List<ReportData> data = [];

            // Distinct gives one entry per caliber; records with quantities 3 and 5 for one
            // caliber become a single entry with Quantity 8.
            foreach (var caliber in firstCaliberOnly.Select(at => at.Caliber).Distinct())
            {
                var count = firstCaliberOnly.Where(at => at.Caliber == caliber).Sum(at => at.Quantity);
                // WeapontType 1 tags totals drawn from the round and half-automatic group.
                data.Add(new ()
                {
                    Caliber = caliber,
                    Quantity = count,
                    WeapontType = 1
                });
            }

            return 0;
        }
    }
}
