/*
 * Records weapon state changes: one overload moves a weapon into or out of maintenance under the
 * weapons manager, and the other checks it out to or back from a member. Both load the weapon by
 * row guid, set its availability flags and status text, save it, and log a handout history entry
 * stamped with the logged-on user and the current time.
 */
using System;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;


namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {

        #region Weapons communication methods
        public async Task<SaveWeaponResponse> SetWeaponsCheckoutStatusAsync(Guid rowGuid, bool isCheckedOut, bool maintenanceEnabled, ushort maintenanceType, int maintenanceMaxDays, string maintenanceComment, Nullable<Guid> memberRowGuid = null)
        {
            Log($"SetWeaponsCheckoutStatusAsync called for weapon(RowGuid) '{rowGuid}' -> checkedOut: {isCheckedOut}");

            Weapons weapon = await GetWeaponByGuid(rowGuid);

            weapon.MaintenanceEnabled = maintenanceEnabled; // Gebruikmaken van de extra parameter maintenanceEnabled
            // Availability depends only on maintenance here, while IsCheckedOut is taken straight
            // from the argument.
            weapon.Available = !maintenanceEnabled;
            weapon.IsCheckedOut = isCheckedOut;
            weapon.Status = maintenanceEnabled ? "In onderhoud" : "Beschikbaar";
            Guid weaponsManagerGuid = await GetWeaponsManager();
            // The weapons manager's guid goes into WeaponsStatus and is reused below as the
            // history entry's member.
            weapon.WeaponsStatus = weaponsManagerGuid;

            SaveWeaponResponse saveWeaponResponse = await SaveWeapon(weapon, false);

            await SaveWeaponsHandoutHistory(new WeaponsHandoutHistory
            {
                WeaponsRowGuid = weapon.RowGuid,
                MemberRowGuid = weaponsManagerGuid,
                HandoutLoggedOnUser = App.Engine.LoggedOnUser.RowGuid,
                HandoutDate = DateTime.Now
            }, false);

            return saveWeaponResponse;
        }
        public async Task<SaveWeaponResponse> SetWeaponsCheckoutStatusAsync(Guid rowGuid, bool checkedOut, bool maintenanceEnabled, Guid memberRowGuid = default)
        {
            Log($"SetWeaponsIsCheckedOutStatusAsync called for weapon(RowGuid) '{rowGuid}' -> checkedOut: {checkedOut}, memberRowGuid: {memberRowGuid}");

            Weapons weapon = await GetWeaponByGuid(rowGuid);

            // A checked-out weapon is never available. A return (checkedOut false) makes it
            // available again, and the member guid defaults to Guid.Empty.
            weapon.Available = !checkedOut;
            weapon.IsCheckedOut = checkedOut;
            weapon.MemberRowGuid = memberRowGuid;
            weapon.Status = checkedOut ? "Uitgeleend" : "Beschikbaar";

            // En de Guid dus. Als dit de Guid is van een lid.
            SaveWeaponHandoutHistoryResponse handoutResponse = await SaveWeaponsHandoutHistory(new WeaponsHandoutHistory
            {
                WeaponsRowGuid = weapon.RowGuid,
                MemberRowGuid = memberRowGuid,
                HandoutLoggedOnUser = App.Engine.LoggedOnUser.RowGuid,
                HandoutDate = DateTime.Now
            }, false);

            // The weapon points at the history row just written, so the history must be saved
            // before the weapon.
            weapon.WeaponsHandoutHistoryRowGuid = handoutResponse.WeaponHandout.RowGuid;

            SaveWeaponResponse saveWeaponResponse = await SaveWeapon(weapon, false);

            return saveWeaponResponse;
        }
        #endregion
    }
}
