/*
 * Applies the record lists downloaded during a delta sync to the local database, with one private
 * handler per record type on the partial DeltaSyncClient, all working through the shared
 * databaseManager field. Every handler accepts a null list, processes items in list order, awaits
 * each write before starting the next, and returns true whatever the individual writes report.
 * Calibers, member categories, targets, user roles and settings are written only when
 * IsNewerRecord reports a valid request and a newer record. Most other types are upserted
 * unconditionally through AddOrUpdateAsync with false as the second argument, and weapons, handout
 * history and Sytarex results use dedicated save methods. The wallet and sales history handlers
 * also call MarkAsDeleted on a RestClient for saved rows whose sync state was Created or
 * HasChanged, and the attendance history handler writes an audit entry for each row that fails to
 * save.
 */
namespace PrinoVex.Communication
{
    using PrinoVex.Communication.Models;
    using PrinoVex.Database;
    using PrinoVex.Database.Models;
    using PrinoVex.Models;
    using PrinoVex.Utils.Enums;
    using System.Text;

    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// A caliber is written only when IsNewerRecord returns validRequest true and isNewer true;
        /// an invalid request or an older or equal record leaves the local row as it is, and a null
        /// or empty list returns true without any database call.
        /// </summary>
        private async Task<bool> handleCalibers(List<Caliber> calibers)
        {
            if (calibers != null)
            {
                foreach (var caliber in calibers)
                {
                    var res = await databaseManager.IsNewerRecord(caliber);

                    if (res.validRequest == false)
                    {
                        continue;
                    }

                    if (res.isNewer)
                    {
                        await databaseManager.AddOrUpdateAsync(caliber, false);
                        continue;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Attendances are upserted with no newer-record check, so each downloaded row overwrites
        /// its local copy; the bool returned by AddOrUpdateAsync is not inspected.
        /// </summary>
        private async Task<bool> handleAttendances(List<Attendance> attendances)
        {
            if (attendances != null)
            {
                foreach (var attendance in attendances)
                {
                    await databaseManager.AddOrUpdateAsync(attendance, false);
                }
            }
            return true;
        }

        /// <summary>
        /// Ammunition categories follow the same unconditional upsert, item by item in list order.
        /// </summary>
        private async Task<bool> handleAmmunitionCategories(List<AmmunitionCategories> ammunitionCategories)
        {
            if (ammunitionCategories != null)
            {
                foreach (var ammo in ammunitionCategories)
                {
                    await databaseManager.AddOrUpdateAsync(ammo, false);
                }
            }
            return true;
        }

        /// <summary>
        /// Unconditional upsert of each ammunition item; a failed write does not stop the loop or
        /// change the returned true.
        /// </summary>
        private async Task<bool> handleAmmunition(List<Ammunition> ammunition)
        {
            if (ammunition != null)
            {
                foreach (var item in ammunition)
                {
                    await databaseManager.AddOrUpdateAsync(item, false);
                }
            }
            return true;
        }

        private async Task<bool> handleWalletTransactionHistory(List<WalletTransactionHistory> walletTransactionHistory)
        {
            // One RestClient serves every MarkAsDeleted call in this loop, and it is created even
            // when the list is null.
            RestClient client = new();

            if (walletTransactionHistory != null)
            {
                foreach (WalletTransactionHistory tr in walletTransactionHistory)
                {
                    // Id and SyncState are captured before the save, so the condition below tests
                    // the values as they were downloaded rather than any value the save may set on
                    // the object.
                    long id = tr.Id;
                    int syncState = tr.SyncState;

                    // The return value is checked, so a row is only flagged on the server when
                    // the local save succeeded.
                    bool saved = await databaseManager.CreateWalletTransactionHistory(tr, false);

                    // Example: a row whose SyncState is Created and whose save returns true is
                    // passed to MarkAsDeleted; the same row with any other state, or with a failed
                    // save, is only stored locally.
                    if (saved && (syncState == (int)SyncStates.Created || syncState == (int)SyncStates.HasChanged))
                    {
                        await client.MarkAsDeleted(id, typeof(WalletTransactionHistory));
                    }
                }
            }
            return true;
        }

        private async Task<bool> handleTransactionHistory(List<SalesDataHistory> transactionHistory)
        {
            // A separate RestClient is created for the sales history rows, in the same way as in
            // the wallet handler.
            RestClient client = new();

            if (transactionHistory != null)
            {
                foreach (SalesDataHistory tr in transactionHistory)
                {
                    long id = tr.Id;
                    int syncState = tr.SyncState;

                    // The save result is checked here as well, so flagging on the server depends
                    // on the local write.
                    bool saved = await databaseManager.AddSalesDataHistory(tr, false);

                    // Same rule as for wallet rows: only a successful AddSalesDataHistory on a
                    // Created or HasChanged row leads to MarkAsDeleted with the SalesDataHistory
                    // type.
                    if (saved && (syncState == (int)SyncStates.Created || syncState == (int)SyncStates.HasChanged))
                    {
                        await client.MarkAsDeleted(id, typeof(SalesDataHistory));
                    }
                }
            }
            return true;
        }




        private async Task<bool> handleAttendanceHistory(List<AttendanceHistory> attendanceHistory)
        {
            if (attendanceHistory != null)
            {
                foreach (AttendanceHistory tr in attendanceHistory)
                {
                    // Every downloaded history row is written, whether or not its attendance
                    // already has local history; AddOrUpdateAsync updates a row already stored.
                    bool success = await databaseManager.AddOrUpdateAsync(tr, false);

                    // A failed write is recorded as an AttendanceHistoryDownload audit entry
                    // holding the row's Id, CreatedBy and its serialized bytes decoded with
                    // Encoding.Default, so the content is kept even though the row was not stored;
                    // the loop then continues with the next row.
                    if (success == false)
                    {
                        await databaseManager.AddAuditLog(new AuditLog
                        {
                            ItemId = tr.Id,
                            CreatedBy = tr.CreatedBy,
                            LogType = (int)AuditTypes.AttendanceHistoryDownload,
                            Changes = Encoding.Default.GetString(tr.Serialize())
                        });
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Incoming status types are matched to local ones by ExterneCode rather than by id.
        /// </summary>
        private async Task<bool> handleAttendanceStatusTypes(List<AttendanceStatusType> attendanceTypes)
        {
            if (attendanceTypes != null)
            {
                foreach (AttendanceStatusType curType in attendanceTypes)
                {
                    AttendanceStatusType retVal = await databaseManager.GetAttendanceStatusTypes(curType.ExterneCode);
                    // When no local match exists, the incoming object itself is saved as it is.
                    if (retVal == null)
                    {
                        retVal = curType;
                    }

                    // On a match, only Name is copied onto the local row, so its other stored
                    // fields survive the upsert; when retVal is curType, this assignment changes
                    // nothing.
                    retVal.Name = curType.Name;

                    await databaseManager.AddOrUpdateAsync(retVal, false);
                }
            }
            return true;
        }                

        /// <summary>
        /// Caliber types are upserted without the newer-record check that handleCalibers applies to
        /// calibers.
        /// </summary>
        private async Task<bool> handleCaliberTypes(List<CaliberTypes> calibers)
        {
            if (calibers != null)
            {
                foreach (var caliber in calibers)
                {
                    await databaseManager.AddOrUpdateAsync(caliber, false);
                }
            }
            return true;
        }

        /// <summary>
        /// Same newer-record gate as handleCalibers: a member category is written only for a valid
        /// request with isNewer true.
        /// </summary>
        private async Task<bool> handleMemberCategories(List<MemberCategories> categories)
        {
            if (categories != null)
            {
                foreach (var cat in categories)
                {
                    var res = await databaseManager.IsNewerRecord(cat);

                    if (res.validRequest == false)
                    {
                        continue;
                    }

                    if (res.isNewer)
                    {
                        await databaseManager.AddOrUpdateAsync(cat, false);
                        continue;
                    }
                    
                }
            }
            return true;
        }

        /// <summary>
        /// Targets use the same gate; a target that is not newer is skipped silently.
        /// </summary>
        private async Task<bool> handleTargets(List<Target> targets)
        {
            if (targets != null)
            {
                foreach (var target in targets)
                {
                    var res = await databaseManager.IsNewerRecord(target);

                    if (res.validRequest == false)
                    {
                        continue;
                    }

                    if (res.isNewer)
                    {
                        await databaseManager.AddOrUpdateAsync(target, false);
                        continue;
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// User roles use the same gate, so a stale role from the server never replaces the local
        /// one.
        /// </summary>
        private async Task<bool> handleUserRoles(List<UserRoles> roles)
        {
            if (roles != null)
            {
                foreach (var role in roles)
                {
                    var res = await databaseManager.IsNewerRecord(role);

                    if (res.validRequest == false)
                    {
                        continue;
                    }


                    if (res.isNewer)
                    {
                        await databaseManager.AddOrUpdateAsync(role, false);
                        continue;
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Weapon categories are upserted unconditionally.
        /// </summary>
        private async Task<bool> handleWeaponCategories(List<WeaponCategory> categories)
        {

            if (categories != null)
            {
                foreach (var category in categories)
                {
                    await databaseManager.AddOrUpdateAsync(category, false);
                }
            }
            return true;
        }

        /// <summary>
        /// Weapon types are upserted unconditionally.
        /// </summary>
        private async Task<bool> handleWeaponTypes(List<WeaponTypes> weapons)
        {
            if (weapons != null)
            {
                foreach (var weapon in weapons)
                {
                    await databaseManager.AddOrUpdateAsync(weapon, false);
                }
            }
            return true;
        }

        /// <summary>
        /// User tag types are upserted unconditionally, before and independent of handleUserTags.
        /// </summary>
        private async Task<bool> handleUserTagTypes(List<UserTagTypes> userTagTypes)
        {
            if (userTagTypes != null)
            {
                foreach (var userTagType in userTagTypes)
                {
                    await databaseManager.AddOrUpdateAsync(userTagType, false);
                }
            }
            return true;
        }

        /// <summary>
        /// User tags are upserted unconditionally.
        /// </summary>
        private async Task<bool> handleUserTags(List<UserTags> userTags)
        {
            if (userTags != null)
            {
                foreach (var userTag in userTags)
                {
                    await databaseManager.AddOrUpdateAsync(userTag, false);
                }
            }
            return true;
        }

        /// <summary>
        /// Weapons go through SaveWeapon with SaveWeaponSaveReason.Delta instead of the generic
        /// upsert, and any result it returns is ignored.
        /// </summary>
        private async Task<bool> handleWeapons(List<Weapons> weapons)
        {
            if (weapons != null)
            {
                foreach (var weapon in weapons)
                {
                    await databaseManager.SaveWeapon(weapon, SaveWeaponSaveReason.Delta);
                }
            }
            return true;
        }


        /// <summary>
        /// Canteen items are upserted unconditionally.
        /// </summary>
        private async Task<bool> handleCanteenItems(List<CanteenItems> items)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    await databaseManager.AddOrUpdateAsync(item, false);
                }
            }
            return true;
        }

        /// <summary>
        /// Each handout history entry is passed to SaveWeaponHandoutHistory, which takes no second
        /// flag argument, unlike the upsert calls.
        /// </summary>
        private async Task<bool> handleWeaponHandoutHistory(List<WeaponsHandoutHistory> weaponHandout)
        {
            if (weaponHandout != null)
            {
                foreach (var weaponTr in weaponHandout)
                {
                    await databaseManager.SaveWeaponHandoutHistory(weaponTr);                  
                }
            }
            return true;
        }

        /// <summary>
        /// Introducee registers are upserted unconditionally.
        /// </summary>
        private async Task<bool> handleIntroduceeRegister(List<IntroduceeRegister> introduceeRegisters)
        {
            if (introduceeRegisters != null)
            {
                foreach (var introduceeRegister in introduceeRegisters)
                {
                    await databaseManager.AddOrUpdateAsync(introduceeRegister, false);
                }
            }
            return true;
        }

        /// <summary>
        /// Sytarex types are upserted unconditionally.
        /// </summary>
        private async Task<bool> handleSytarexTypes(List<SytarexTypes> sytarexTypes)
        {
            if (sytarexTypes != null)
            {
                foreach (var sytarexType in sytarexTypes)
                {
                    await databaseManager.AddOrUpdateAsync(sytarexType, false);
                }
            }
            return true;
        }

        /// <summary>
        /// Sytarex cards are upserted unconditionally.
        /// </summary>
        private async Task<bool> handleSytarexCards(List<SytarexCards> sytarexCards)
        {
            if (sytarexCards != null)
            {
                foreach (var sytarexCard in sytarexCards)
                {
                    await databaseManager.AddOrUpdateAsync(sytarexCard, false);
                }
            }
            return true;
        }

        private async Task<bool> handleSytarexResults(List<SytarexResults> sytarexResults)
        {
            if (sytarexResults != null)
            {
                foreach (var sytarexResult in sytarexResults)
                {
                    // Results use SaveSytarexResult instead of the generic upsert.
                    await databaseManager.SaveSytarexResult(sytarexResult);
                }
            }
            return true;
        }

        /// <summary>
        /// Global settings use the newer-record gate, so a setting is written only when
        /// IsNewerRecord returns validRequest true and isNewer true.
        /// </summary>
        private async Task<bool> handleSettings(List<Setting> settings)
        {
            if (settings != null)
            {
                foreach (var setting in settings)
                {
                    IsNewerRecordResponse isNewer = await databaseManager.IsNewerRecord(setting);

                    if (isNewer.validRequest == false)
                    {
                        continue;
                    }

                    if (isNewer.isNewer)
                    {
                        await databaseManager.AddOrUpdateAsync(setting, false);
                        continue;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// User settings, unlike global settings, are upserted with no newer-record check, so every
        /// downloaded value replaces the local one.
        /// </summary>
        private async Task<bool> handleUserSettings(List<UserSettings> settings)
        {
            if (settings != null)
            {
                foreach (var setting in settings)
                {
                    await databaseManager.AddOrUpdateAsync(setting, false);
                }
            }
            return true;
        }

    }
}
