/*
 * Replaces every caliber-type row with two fixed entries, small and large caliber, and keeps the
 * saved results in _SmallCaliber and _LargeCaliber for later use by the engine.
 */
using PrinoVex.Database.Models;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        #region Reset

        public async Task ResetCaliberTypes()
        {
            // Clears the table first, so repeated resets end with just these two caliber types
            // rather than adding more rows.
            await _database.DeleteAllAsync<CaliberTypes>();

            // Each entry gets a fresh RowGuid, so the GUIDs differ from one reset to the next.
            _SmallCaliber = await SaveCaliberType(new CaliberTypes()
            {
                Name = "Klein kaliber",
                Description = "Klein kaliber zijn alle kalibers onder dan .22 / .223'.",
                CaliberTypeEnum = PrinoVex.Models.EnumCaliberType.small_caliber,
                RowGuid = Guid.NewGuid()
            }, true);

            _LargeCaliber = await SaveCaliberType(new CaliberTypes()
            {
                Name = "Groot kaliber",
                Description = "Groot kaliber zijn alle kalibers groter dan .22 / .223'.",
                CaliberTypeEnum = PrinoVex.Models.EnumCaliberType.large_caliber,
                RowGuid = Guid.NewGuid()
            }, true);
        }
        #endregion
    }
}
