using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using PrinoVex.Database.Models;
using SQLite;
using System.IO.Hashing;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        #region Change Methods

        public async Task<bool> DeleteWeaponCategory(Guid rowGuid)
        {
            var category = await GetWeaponCategory(rowGuid);

            // A category that isn't found is expected to come back with an empty RowGuid rather
            // than null, so this check only guards against that case.
            if (Guid.Empty == category.RowGuid)
                return false;

            // Soft delete: the row is kept and only flagged, and the false is passed on as the
            // second argument to the save.
            category.IsDeleted = true;
            await SaveWeaponCategory(category, false);
            return true;
        }
        #endregion

        #region Misc Methods

        public async Task EndOfDay(DateTime reportingDate, bool isGunCage, bool isCanteen)
        {
            if (isGunCage)
                await EndOfDayGunCage(reportingDate);

            if (isCanteen)
                await EndOfDayCanteen(reportingDate);

            // Attendance is cleared on every call, even when neither book is closed.
            await ClearAttendance();
        }

        public async Task ProcessSalesData(DateTime reportingDate)
        {
            await CleanUpSalesData(reportingDate);
            // Stock is updated only after the clean-up has finished for the same date.
            await UpdateSODCanteenStock(reportingDate);
        }
        #endregion
    }
}
