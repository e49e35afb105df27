/*
 * Collects data for a delta sync between two optional dates, mostly through `_MrSyncMessage` and
 * partly through `_MrMessage`. Changed members are split in two: new members are returned to the
 * caller, and existing ones have their normal data saved at once. Most other methods await a query
 * and copy its result into a new list. Some queries take the output of an earlier one, so calibers
 * come before targets, ammunition categories before ammunition, weapon categories before weapon
 * types and weapons, and Sytarex types before cards and results.
 */
using PrinoVex.Common.Extensions;
using PrinoVex.Communication.Enums;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Repositories;
using PrinoVex.Models;
using Models = PrinoVex.Communication.Models;
using DbModels = PrinoVex.Database.Models;
using DbEnums = PrinoVex.Database.Enums;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Microsoft.Maui;

namespace PrinoVex.Communication;

internal class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Returns only the changed members that do not exist yet, leaving them for the caller to sync
    /// in full; existing members are saved here as a side effect. For example, if three ids come
    /// back and one is unknown, the result holds that one member and the other two go through
    /// `SaveMemberNormalData`.
    /// </summary>
    private async Task<List<MemberChangedDateResponse>> SyncMemberAndMemberAssociation(DateTime? fromDate, DateTime? tillDate)
    {
        List<MemberChangedDateResponse> result = new();
        List<MemberChangedDateResponse> changedMemberIds = await _MrSyncMessage.GetChangedMemberIds(fromDate, tillDate);

        foreach (var changedMember in changedMemberIds)
        {
            #region Lid toevoegen
            if (await _MrSyncMessage.MemberDoesNotExists((int)changedMember.Lid_NR))
            {
                _Log.LogInformation("({remote_ip}) New member found: {member}", _RemoteIP, changedMember.Lid_NR);
                // The new member is only recorded here; nothing is saved for it in this method.
                result.Add(changedMember);
            }
            #endregion
            #region Lid wijzigingen
            else
            {
                DbModels.SaveMemberResult saveMemberResult =
                    await _MrSyncMessage.SaveMemberNormalData(changedMember);

                // The save result is only logged, and only when `IsChanged` is set; unchanged
                // members leave no trace.
                if (saveMemberResult.IsChanged)
                {
                    _Log.LogInformation("({remote_ip}) Updated user {user_id} with new password", _RemoteIP, saveMemberResult.Member.Lid_NR);
                }
            }
            #endregion            
        }
        return result;
    }
    /// <summary>
    /// Passes on the list from `_MrMessage` as it comes, without copying it into a new list.
    /// </summary>
    private async Task<List<DbModels.Attendance>> GetAttendanceAsync(int memberId, DateTime? fromDate, DateTime? tillDate)
    {
        return await _MrMessage.AttendanceActions(memberId, fromDate, tillDate);
    }
    /// <summary>
    /// Adds the calibers of every new member without checking, then adds each changed member's
    /// calibers unless the Id of that member's first caliber is already in the result. If that
    /// first Id is present, the member's whole caliber list is skipped. A member with no calibers
    /// adds an empty range, so it adds nothing.
    /// </summary>
    private async Task<List<DbModels.Caliber>> GetCaliber(List<MemberChangedDateResponse> newMembersToSync, DateTime? fromDate, DateTime? tillDate)
    {
        var result = new List<DbModels.Caliber>();
        // Changed member ids are fetched again for the same date range. If the new members are
        // part of that set, the duplicate check below keeps their calibers from being added a
        // second time.
        var changedmembers = await _MrSyncMessage.GetChangedMemberIds(fromDate, tillDate);

        foreach (var member in newMembersToSync)
            result.AddRange(await _MrSyncMessage.GetCaliberById((int)member.Lid_NR));

        foreach (var member in changedmembers)
        {
            var caliber = await _MrSyncMessage.GetCaliberById((int)member.Lid_NR);
            if (!result.Any(x => x.Id == caliber.FirstOrDefault()?.Id))
                result.AddRange(caliber);
        }

        return result;
    }
    /// <summary>
    /// Starts from the types for the given ids, then adds the type of each changed member's first
    /// caliber when that type's Id is not listed yet.
    /// </summary>
    private async Task<List<DbModels.CaliberTypes>> GetCaliberType(List<int> caliberTypeIds, DateTime? fromDate, DateTime? tillDate)
    {
        var result = new List<DbModels.CaliberTypes>(await _MrSyncMessage.GetCaliberTypesById(caliberTypeIds));

        var changedmembers = await _MrSyncMessage.GetChangedMemberIds(fromDate, tillDate);

        foreach (var member in changedmembers)
        {
            var canliber = (await _MrSyncMessage.GetCaliberById((int)member.Lid_NR)).FirstOrDefault();

            // Members without a caliber have no type to look up and are skipped.
            if (canliber == null)
                continue;

            // The lookup uses the caliber's type id and keeps only the first match.
            var caliberType = (await _MrSyncMessage.GetCaliberTypesById(canliber.CaliberType)).FirstOrDefault();
            // The null check keeps a type lookup that found nothing out of the result. The Id
            // check keeps one entry per type Id.
            if (!result.Any(x => x.Id == caliberType?.Id) && caliberType != null)
                result.Add(caliberType);
        }

        return result;
    }

    private async Task<List<DbModels.AmmunitionCategories>> GetAmmunitionCategory(List<int> ammunitionCategoryIds)
    {
        return new List<DbModels.AmmunitionCategories>(await _MrSyncMessage.GetAmmunitionCategoryById(ammunitionCategoryIds));
    }
    /// <summary>
    /// Ammunition is looked up by category, so the categories must be fetched first.
    /// </summary>
    private async Task<List<DbModels.Ammunition>> GetAmmunition(List<DbModels.AmmunitionCategories> ammunitionCategories)
    {
        return new List<DbModels.Ammunition>(await _MrSyncMessage.GetAmmunitionById(ammunitionCategories));
    }
    private async Task<List<DbModels.WalletTransactionHistory>> GetWalletTransactionHistoryAsync(int memberId, DateTime? fromDate, DateTime? tillDate)
    {
        return new List<DbModels.WalletTransactionHistory>(await _MrMessage.GetWalletTransactionHistoryAsync(memberId, fromDate, tillDate));
    }

    private async Task<List<DbModels.SalesDataHistory>> GetSalesDataHistoryAsync(int memberId, DateTime? fromDate, DateTime? tillDate)
    {
        return new List<DbModels.SalesDataHistory>(await _MrMessage.GetSalesDataHistoryAsync(memberId, fromDate, tillDate));
    }

    /// <summary>
    /// Copies each history entry into a new list one by one; when the query finds no entries, the
    /// list is empty.
    /// </summary>
    private async Task<List<DbModels.AttendanceHistory>> GetAttendanceHistoryAsync(int memberId, DateTime? fromDate, DateTime? tillDate)
    {
        List<DbModels.AttendanceHistory> result = new();
        var attendances = await _MrSyncMessage.GetAttendanceHistoryAsync(memberId, fromDate, tillDate);

        foreach (var attendance in attendances)
            result.Add(attendance);

        return result;
    }

    private async Task<List<DbModels.AttendanceStatusType>> GetAttendanceStatusTypes()
    {
        return new List<DbModels.AttendanceStatusType>(await _MrSyncMessage.GetAttendanceStatusTypes());
    }
    private async Task<List<DbModels.MemberCategories>> GetMemberCategories()
    {
        return new List<DbModels.MemberCategories>(await _MrSyncMessage.GetMemberCategories());
    }
    /// <summary>
    /// Targets are found from a list of calibers, such as the one `GetCaliber` returns.
    /// </summary>
    private async Task<List<DbModels.Target>> GetTargets(List<DbModels.Caliber> calibers)
    {
        return new List<DbModels.Target>(await _MrSyncMessage.GetTargetsAsync(calibers));
    }

    private async Task<List<DbModels.UserRoles>> GetUserRoles()
    {
        return new List<DbModels.UserRoles>(await _MrSyncMessage.GetUserRoles());
    }
    private async Task<List<DbModels.WeaponCategory>> GetWeaponCategory(List<int> weaponCategoryIds)
    {
        return new List<DbModels.WeaponCategory>(await _MrSyncMessage.GetWeaponCategoryById(weaponCategoryIds));
    }
    /// <summary>
    /// Weapon types are looked up from the weapon categories, and `GetWeaponsAsync` then takes
    /// these types as its input.
    /// </summary>
    private async Task<List<DbModels.WeaponTypes>> GetWeaponTypes(List<DbModels.WeaponCategory> weaponCategories)
    {
        return new List<DbModels.WeaponTypes>(await _MrSyncMessage.GetWeaponTypesById(weaponCategories));
    }

    private async Task<List<DbModels.UserTagTypes>> GetUserTagTypesAsync()
    {
        return new List<DbModels.UserTagTypes>(await _MrSyncMessage.GetUserTagTypesAsync());
    }
    private async Task<List<DbModels.UserTags>> GetUserTagsAsync()
    {
        return new List<DbModels.UserTags>(await _MrSyncMessage.GetUserTagsAsync());
    }
    private async Task<List<DbModels.Weapons>> GetWeaponsAsync(List<DbModels.WeaponTypes> weaponTypes)
    {
        return new List<DbModels.Weapons>(await _MrSyncMessage.GetWeaponsAsync(weaponTypes));
    }
    private async Task<List<DbModels.CanteenItems>> GetCanteenItems()
    {
        return new List<DbModels.CanteenItems>(await _MrSyncMessage.GetCanteenItemsAsync());
    }
    private async Task<List<DbModels.WeaponsHandoutHistory>> GetWeaponHandoutHistoryAsync(List<DbModels.Weapons> weapons, DateTime? fromDate, DateTime? tillDate)
    {
        return new List<DbModels.WeaponsHandoutHistory>(await _MrSyncMessage.GetWeaponHandoutHistoryAsync());
    }

    private async Task<List<DbModels.IntroduceeRegister>> GetIntroduceeRegister()
    {
        return new List<DbModels.IntroduceeRegister>(await _MrSyncMessage.GetIntroduceeRegister());
    }

    private async Task<List<DbModels.SytarexTypes>> GetSytarexTypes()
    {
        return new List<DbModels.SytarexTypes>(await _MrSyncMessage.GetSytarexTypes());
    }

    /// <summary>
    /// Cards are looked up from the Sytarex types, and `GetSytarexResults` takes these cards
    /// together with the date range.
    /// </summary>
    private async Task<List<DbModels.SytarexCards>> GetSytarexCards(List<DbModels.SytarexTypes> sytarexTypes)
    {
        return new List<DbModels.SytarexCards>(await _MrSyncMessage.GetSytarexCards(sytarexTypes));
    }

    /// <summary>
    /// Of the three Sytarex queries, only this one is limited by the date range; types and cards
    /// are fetched without dates.
    /// </summary>
    private async Task<List<DbModels.SytarexResults>> GetSytarexResults(List<DbModels.SytarexCards> sytarexCards, DateTime? fromDate, DateTime? tillDate)
    {
        return new List<DbModels.SytarexResults>(await _MrSyncMessage.GetSytarexResults(sytarexCards, fromDate, tillDate));
    }

    /// <summary>
    /// Settings are fetched without a member or date filter, as are user settings below.
    /// </summary>
    private async Task<List<DbModels.Setting>> GetSettings()
    {
        return new List<DbModels.Setting>(await _MrSyncMessage.GetSettings());
    }

    private async Task<List<DbModels.UserSettings>> GetUserSettings()
    {
        return new List<DbModels.UserSettings>(await _MrSyncMessage.GetUserSettings());
    }
}
