/*
 * Records weapon checkouts and returns, stamps a rebuilt database with the expected version and
 * clears attendance data. For a checkout or return, a handout history record is stored first, and
 * its row guid is then copied onto the weapon before the weapon is saved, so the weapon links to
 * its newest handout.
 */
using System.Net.Sockets;
using Font = Microsoft.Maui.Graphics.Font;
using SQLite;
using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        #region Weapons


        public async Task<SaveWeaponResponse> InitiateCheckOut(System.Guid rowGuid, System.Guid memberRowGuid, bool checkedOut)
        {
            var weapon = await GetWeapon(rowGuid);

            // Only one date is filled: the checkout time when checkedOut is true, the arrival time
            // otherwise.
            var storeResult = await SaveWeaponHandoutHistory(new()
            {
                WeaponHandout = new()
                {
                    InventoryNumber = weapon.InventoryNumber,
                    ArrivalDate = checkedOut ? null : DateTime.Now,
                    CheckOutDate = checkedOut ? DateTime.Now : null,
                    MemberGuid = memberRowGuid,
                },
            });

            weapon.Available = !checkedOut;
            weapon.IsCheckedOut = checkedOut;
            // This is set on returns too, so a returned weapon keeps the member guid that was
            // passed in.
            weapon.MemberRowGuid = memberRowGuid;
            weapon.Status = checkedOut ? "Uitgeleend" : "Beschikbaar";
            weapon.WeaponsHandoutHistoryRowGuid = storeResult.WeaponHandout.RowGuid;

            return await SaveWeapon(weapon);
        }


        #endregion


        #region Database upgrades


        public async Task RebuildDatabase(SQLiteAsyncConnection dbToRebuild)
        {
            // Only the version row is inserted here.
            await dbToRebuild.InsertAsync(GetExpectedDbVersion());
        }

        #endregion


        #region Attendance


        #region Delete

        public async Task DeleteAttendance()
        {
            // Only attendance rows with an empty member guid are removed, whereas every history
            // row below is deleted.
            var items = await _database.Table<Attendance>().Where(i => i.MemberRowGuid == Guid.Empty).ToListAsync();

            foreach (var item in items)
                await _database.DeleteAsync(item);

            var historyItems = await _database.Table<AttendanceHistory>().ToListAsync();

            foreach (var item in historyItems)
                await _database.DeleteAsync(item);
        }

        #endregion

        #endregion

    }
}
