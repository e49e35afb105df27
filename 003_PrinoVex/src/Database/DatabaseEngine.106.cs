/*
 * Decides whether an incoming weapon, weapon handout history, user settings or SYTAREX card record
 * is newer than the stored copy. Each method loads the stored row by the incoming RowGuid. A
 * result with an empty RowGuid counts as absent, so the incoming record is reported as new.
 * Otherwise the record is newer only when the stored LastChangeDate is strictly earlier.
 */
using PrinoVex.Database.Models;
namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    #region Logistics

    #region Weapons
    public async Task<IsNewerRecordResponse?> IsNewerWeaponRecord(Weapons weapon, bool fromNetMQ = false)
    {
        Weapons dbItem = await GetWeaponByGuid(weapon.RowGuid);

        // An empty RowGuid on the loaded object is the "not stored" marker. A missing record is
        // reported as newer, so the caller can insert it.
        if (dbItem.RowGuid == Guid.Empty)
        {
            return new IsNewerRecordResponse
            {
                RecordExists = false,
                IsNewerRecord = true
            };
        }

        // DateTime.Compare compares ticks only, ignoring Kind. For a stored time of 10:00 and an
        // incoming 10:05, it returns a negative value, so the result is true. Equal times give 0,
        // so the result is false and ties keep the stored row.
        var isNewerRecord = DateTime.Compare(dbItem.LastChangeDate, weapon.LastChangeDate) < 0;

        return new IsNewerRecordResponse
        {
            RecordExists = true,
            IsNewerRecord = isNewerRecord
        };
    }

    #region HandoutHistory
    #region Receiving
    public async Task<IsNewerRecordResponse?> IsNewerWeaponHandoutHistoryRecord(WeaponsHandoutHistory weaponHandoutHistory, bool fromNetMQ = false)
    {
        WeaponsHandoutHistory dbItem = await GetWeaponHandoutHistoryByGuid(weaponHandoutHistory.RowGuid);

        // As with weapons, the absent case reports RecordExists false with IsNewerRecord true.
        if (dbItem.RowGuid == Guid.Empty)
        {
            return new IsNewerRecordResponse
            {
                RecordExists = false,
                IsNewerRecord = true
            };
        }

        // Strict less-than means an identical handout timestamp is not treated as newer.
        var isNewerRecord = DateTime.Compare(dbItem.LastChangeDate, weaponHandoutHistory.LastChangeDate) < 0;

        return new IsNewerRecordResponse
        {
            RecordExists = true,
            IsNewerRecord = isNewerRecord
        };
    }
    #endregion
    #endregion

    #endregion

    #endregion

    #region - UserSettings -
    public async Task<IsNewerRecordResponse?> IsNewerUserSettingsRecord(UserSettings userSetting, bool fromNetMQ = false)
    {
        UserSettings dbItem = await GetUserSettingByRowGuid(userSetting.RowGuid);

        // Settings are matched by RowGuid, not by any user key.
        if (dbItem.RowGuid == Guid.Empty)
        {
            return new IsNewerRecordResponse
            {
                RecordExists = false,
                IsNewerRecord = true
            };
        }

        // Only a strictly later incoming change date counts as newer.
        var isNewerRecord = DateTime.Compare(dbItem.LastChangeDate, userSetting.LastChangeDate) < 0;

        return new IsNewerRecordResponse
        {
            RecordExists = true,
            IsNewerRecord = isNewerRecord
        };
    }
    #endregion

    #region - SytarexCards -
    /// <summary>
    /// Same newer-record rule for SYTAREX cards, matched by RowGuid.
    /// </summary>
    public async Task<IsNewerRecordResponse?> IsNewerSytarexCardRecord(SytarexCards sytarexCard, bool fromNetMQ = false)
    {
        var dbItem = await GetSytarexCardByRowGuid(sytarexCard.RowGuid);

        // The same empty-RowGuid check marks an unknown card.
        if(dbItem.RowGuid == Guid.Empty)
        {
            return new IsNewerRecordResponse
            {
                RecordExists = false,
                IsNewerRecord = true
            };
        }

        // Equal dates yield false here as well.
        var isNewerRecord = System.DateTime.Compare(dbItem.LastChangeDate, sytarexCard.LastChangeDate) < 0;

        return new IsNewerRecordResponse
        {
            RecordExists = true,
            IsNewerRecord = isNewerRecord
        };
    }
    #endregion
}
