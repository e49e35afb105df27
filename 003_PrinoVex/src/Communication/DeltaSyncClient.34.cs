/*
 * Pulls a server-side list of changed records into the local database, one table after another, as
 * one step of a delta sync. The single static method gets one list per table. For each entry it
 * looks the record up locally by Id, then calls that table's download helper inherited from
 * SyncClient and writes a log line. Members are the one case where the local lookup changes what
 * happens. Wallet and sales history are fetched in bulk when their lists are non-empty. Calls run
 * one at a time in the order written, so a thrown exception stops every later table.
 */
using System.Text.Json;
using Newtonsoft.Json;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;


namespace PrinoVex.Communication
{
    /// <summary>
    /// Inherits its download helpers, Log and access to DatabaseSync from SyncClient; this part
    /// adds only the step that applies a set of change lists.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Goes through the lists in parameter order, members first and user settings last, and
        /// awaits each download before the next starts. Most lists only supply Id values. For
        /// members the Deleted flag also counts, and for wallet transactions and sales history only
        /// Count matters. An empty list skips its section. An Id that appears twice is downloaded
        /// twice.
        /// </summary>
        private static async Task SyncChangedRecords(
            List<MemberChangedDateResponse> memberUpdates,
            List<Attendance> attendances,
            List<Caliber> calibers,
            List<CaliberTypes> caliberTypes,
            List<AmmunitionCategories> ammunitionSpecifications,
            List<Ammunition> ammunitions,
            List<WalletTransactionHistory> walletTransactionHistorys,
            List<SalesDataHistory> salesDataHistorys,
            List<AttendanceHistory> attendanceHistoryTraining,
            List<AttendanceStatusType> attendanceStatusType,
            List<MemberCategories> memberCategories,
            List<Target> targets,
            List<UserRoles> userRoles,
            List<WeaponCategory> weaponCategories,
            List<WeaponTypes> weaponTypes,
            List<UserTagTypes> userTagTypes,
            List<UserTags> userTags,
            List<Weapons> weapons,
            List<CanteenItems> canteenItems,
            List<WeaponsHandoutHistory> weaponsHandoutHistory,
            List<IntroduceeRegister> introduceeRegisters,
            List<SytarexTypes> sytarexTypes,
            List<SytarexCards> sytarexCards,
            List<SytarexResults> sytarexResults,
            List<Setting> settings,
            List<UserSettings> userSettings
        )
        {
            // Sync Member Changes
            foreach (MemberChangedDateResponse memberUpdate in memberUpdates)
            {
                // Checks whether this member already exists locally. The member branch is the only
                // one whose path depends on the result.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<Member>(Models.Table.Member, memberUpdate.Id);
                // A member unknown to the local database is first fetched as a plain record
                // through the generic single-record download, before the fuller member download
                // runs.
                if (databaseMember == null)
                {
                    await DownloadSingle<Member>(memberUpdate.Id, Models.Table.Member);
                    // Reads the just-stored row back so the deleted state comes from the
                    // downloaded record, not from the change entry.
                    var member = await DatabaseSync.ReadSingleRecord<Member>(Models.Table.Member, memberUpdate.Id);

                    // The null-forgiving operator assumes DownloadSingle stored the row. If the
                    // read still returns null, reading Deleted throws NullReferenceException and
                    // the remaining sync is not run. For example, if the change entry says Deleted
                    // = false but the stored record has Deleted = true, DownloadMember is called
                    // with isDeleted: true.
                    if (member!.Deleted)
                        await DownloadMember(memberUpdate.Id, isDeleted: true);
                    else
                        await DownloadMember(memberUpdate.Id, isDeleted: false);

                    Log($"Download and SyncChangedRecords: Member {memberUpdate.Id}");
                    // Skips the branch below, so a new member is downloaded once through
                    // DownloadMember and not a second time.
                    continue;
                }

                // For a member that already exists locally, the deleted state is taken from the
                // change entry itself, not from the local row.
                if (memberUpdate.Deleted)
                {
                    await DownloadMember(memberUpdate.Id, isDeleted: true);
                    Log($"Download and SyncChangedRecords: Member Deleted {memberUpdate.Id}");
                }
                else
                {
                    await DownloadMember(memberUpdate.Id, isDeleted: false);
                    Log($"Download and SyncChangedRecords: Member {memberUpdate.Id}");
                }
            }

            // Sync Attendance
            foreach (var attendance in attendances)
            {
                // The lookup result does not change the outcome for attendance: both branches call
                // DownloadAttendance with the same Id and log the same text. The same holds for
                // every later per-record table in this method.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<Attendance>(Models.Table.Attendance, attendance.Id);

                if (databaseMember == null)
                {
                    await DownloadAttendance(attendance.Id);
                    Log($"Download and SyncChangedRecords: Attendance {attendance.Id}");
                }
                else
                {
                    await DownloadAttendance(attendance.Id);
                    Log($"Download and SyncChangedRecords: Attendance {attendance.Id}");
                }
            }

            // Sync Calibers
            foreach (var caliber in calibers)
            {
                // Calibers are read from the Caliber table by Id, and each one is downloaded again
                // whether or not it is stored locally.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<Caliber>(Models.Table.Caliber, caliber.Id);

                if (databaseMember == null)
                {
                    await DownloadCaliber(caliber.Id);
                    Log($"Download and SyncChangedRecords: Caliber {caliber.Id}");
                }
                else
                {
                    await DownloadCaliber(caliber.Id);
                    Log($"Download and SyncChangedRecords: Caliber {caliber.Id}");
                }
            }

            // Sync Caliber Types
            foreach (var caliberType in caliberTypes)
            {
                // Caliber types are handled after calibers, in the order the parameters are
                // listed.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<CaliberTypes>(Models.Table.CaliberTypes, caliberType.Id);

                if (databaseMember == null)
                {
                    await DownloadCaliberTypes(caliberType.Id);
                    Log($"Download and SyncChangedRecords: Caliber Types {caliberType.Id}");
                }
                else
                {
                    await DownloadCaliberTypes(caliberType.Id);
                    Log($"Download and SyncChangedRecords: Caliber Types {caliberType.Id}");
                }
            }

            // Sync Ammunition Specifications
            foreach (var ammunitionSpecification in ammunitionSpecifications)
            {
                // The ammunitionSpecifications list is checked against the AmmunitionCategories
                // table and downloaded through DownloadAmmunitionCategory. The parameter name and
                // the table name differ, but both refer to the same records.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<AmmunitionCategories>(
                        Models.Table.AmmunitionCategories,
                        ammunitionSpecification.Id
                    );

                if (databaseMember == null)
                {
                    await DownloadAmmunitionCategory(ammunitionSpecification.Id);
                    Log(
                        $"Download and SyncChangedRecords: AmmunationSpecification {ammunitionSpecification.Id}"
                    );
                }
                else
                {
                    await DownloadAmmunitionCategory(ammunitionSpecification.Id);
                    Log(
                        $"Download and SyncChangedRecords: AmmunationSpecification {ammunitionSpecification.Id}"
                    );
                }
            }

            // Sync Ammunitions
            foreach (Ammunition ammunition in ammunitions)
            {
                // Ammunition is processed after calibers, caliber types and ammunition categories
                // have been downloaded in this pass.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<Ammunition>(Models.Table.Ammunition, ammunition.Id);

                if (databaseMember == null)
                {
                    await DownloadAmmunition(ammunition.Id);
                    Log($"Download and SyncChangedRecords: Ammunition {ammunition.Id}");
                }
                else
                {
                    await DownloadAmmunition(ammunition.Id);
                    Log($"Download and SyncChangedRecords: Ammunition {ammunition.Id}");
                }
            }

            // Sync Wallet Transactions
            if (walletTransactionHistorys.Count > 0)
                await DownloadWalletHistorys(0, 0, true);

            // Sync Sales Data History
            if (salesDataHistorys.Count > 0)
                await DownloadSalesDataHistorys();

            // Sync Attendance Datas
            foreach (AttendanceHistory attendanceHistory in attendanceHistoryTraining)
            {
                // Attendance history entries, from the parameter named attendanceHistoryTraining,
                // are looked up in the AttendanceHistory table and downloaded one Id at a time.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<AttendanceHistory>(Models.Table.AttendanceHistory, attendanceHistory.Id);

                if (databaseMember == null)
                {
                    await DownloadAttendanceHistory(attendanceHistory.Id);
                    Log(
                        $"Download and SyncChangedRecords: AttendanceHistory {attendanceHistory.Id}"
                    );
                }
                else
                {
                    await DownloadAttendanceHistory(attendanceHistory.Id);
                    Log(
                        $"Download and SyncChangedRecords: AttendanceHistory {attendanceHistory.Id}"
                    );
                }
            }

            // Sync Attendance Status Types
            foreach (AttendanceStatusType attendanceStatusTypes in attendanceStatusType)
            {
                // The loop variable is the single item and the plural-named parameter is the list.
                // Records are looked up in the AttendanceStatusTypes table.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<AttendanceStatusType>(
                        Models.Table.AttendanceStatusTypes,
                        attendanceStatusTypes.Id
                    );

                if (databaseMember == null)
                {
                    await DownloadAttendanceStatusType(attendanceStatusTypes.Id);
                    Log(
                        $"Download and SyncChangedRecords: AttendanceStatusTypes {attendanceStatusTypes.Id}"
                    );
                }
                else
                {
                    await DownloadAttendanceStatusType(attendanceStatusTypes.Id);
                    Log(
                        $"Download and SyncChangedRecords: AttendanceStatusTypes {attendanceStatusTypes.Id}"
                    );
                }
            }

            // Sync Member Categories
            foreach (MemberCategories memberCategory in memberCategories)
            {
                // Member categories are processed here, after the members themselves were handled
                // at the start of the method.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<MemberCategories>(
                        Models.Table.MemberCategories,
                        memberCategory.Id
                    );

                if (databaseMember == null)
                {
                    await DownloadMemberCategory(memberCategory.Id);
                    Log($"Download and SyncChangedRecords: MemberCategory {memberCategory.Id}");
                }
                else
                {
                    await DownloadMemberCategory(memberCategory.Id);
                    Log($"Download and SyncChangedRecords: MemberCategory {memberCategory.Id}");
                }
            }

            // Sync Targets
            foreach (Target target in targets)
            {
                // Targets are fetched one by one through DownloadTarget, and each download
                // finishes before the next lookup.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<Target>(Models.Table.Target, target.Id);

                if (databaseMember == null)
                {
                    await DownloadTarget(target.Id);
                    Log($"Download and SyncChangedRecords: Target {target.Id}");
                }
                else
                {
                    await DownloadTarget(target.Id);
                    Log($"Download and SyncChangedRecords: Target {target.Id}");
                }
            }

            // Sync Roles
            foreach (UserRoles userRole in userRoles)
            {
                // User roles are looked up in the UserRoles table and downloaded by Id in the same
                // way.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<UserRoles>(Models.Table.UserRoles, userRole.Id);

                if (databaseMember == null)
                {
                    await DownloadUserRole(userRole.Id);
                    Log($"Download and SyncChangedRecords: UserRole {userRole.Id}");
                }
                else
                {
                    await DownloadUserRole(userRole.Id);
                    Log($"Download and SyncChangedRecords: UserRole {userRole.Id}");
                }
            }

            // Sync Weapon Categories
            foreach (WeaponCategory weaponCategory in weaponCategories)
            {
                // Weapon categories are read from the WeaponCategories table, and each Id is
                // downloaded again regardless of the lookup.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<WeaponCategory>(
                        Models.Table.WeaponCategories,
                        weaponCategory.Id
                    );

                if (databaseMember == null)
                {
                    await DownloadWeaponCategory(weaponCategory.Id);
                    Log($"Download and SyncChangedRecords: WeaponCategory {weaponCategory.Id}");
                }
                else
                {
                    await DownloadWeaponCategory(weaponCategory.Id);
                    Log($"Download and SyncChangedRecords: WeaponCategory {weaponCategory.Id}");
                }
            }

            // Sync Weapon Types
            foreach (WeaponTypes weaponType in weaponTypes)
            {
                // Weapon types follow weapon categories, so in this pass the categories are
                // downloaded before the types.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<WeaponTypes>(
                        Models.Table.WeaponTypes,
                        weaponType.Id
                    );

                if (databaseMember == null)
                {
                    await DownloadWeaponType(weaponType.Id);
                    Log($"Download and SyncChangedRecords: WeaponType {weaponType.Id}");
                }
                else
                {
                    await DownloadWeaponType(weaponType.Id);
                    Log($"Download and SyncChangedRecords: WeaponType {weaponType.Id}");
                }
            }

            // Sync User Tag Types
            foreach (UserTagTypes userTagType in userTagTypes)
            {
                // User tag types are processed before user tags, so within one call the types are
                // downloaded first.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<UserTagTypes>(
                        Models.Table.UserTagType,
                        userTagType.Id
                    );

                if (databaseMember == null)
                {
                    await DownloadUserTagType(userTagType.Id);
                    Log($"Download and SyncChangedRecords: UserTagType {userTagType.Id}");
                }
                else
                {
                    await DownloadUserTagType(userTagType.Id);
                    Log($"Download and SyncChangedRecords: UserTagType {userTagType.Id}");
                }
            }

            // Sync User Tags
            foreach (UserTags userTag in userTags)
            {
                // User tags are looked up in the UserTags table and passed by Id to
                // DownloadUserTag.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<UserTags>(Models.Table.UserTags, userTag.Id);

                if (databaseMember == null)
                {
                    await DownloadUserTag(userTag.Id);
                    Log($"Download and SyncChangedRecords: UserTag {userTag.Id}");
                }
                else
                {
                    await DownloadUserTag(userTag.Id);
                    Log($"Download and SyncChangedRecords: UserTag {userTag.Id}");
                }
            }

            // Sync Weapons
            foreach (Weapons weapon in weapons)
            {
                // Weapons are processed after weapon categories and weapon types. The download
                // helper used here is DownloadWeaponAsync.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<Weapons>(Models.Table.Weapons, weapon.Id);

                if (databaseMember == null)
                {
                    await DownloadWeaponAsync(weapon.Id);
                    Log($"Download and SyncChangedRecords: Weapon {weapon.Id}");
                }
                else
                {
                    await DownloadWeaponAsync(weapon.Id);
                    Log($"Download and SyncChangedRecords: Weapon {weapon.Id}");
                }
            }

            // Sync Canteen Items
            foreach (CanteenItems canteenItem in canteenItems)
            {
                // Canteen items are looked up in the CanteenItems table and downloaded one Id at a
                // time.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<CanteenItems>(
                        Models.Table.CanteenItems,
                        canteenItem.Id
                    );

                if (databaseMember == null)
                {
                    await DownloadCanteenItem(canteenItem.Id);
                    Log($"Download and SyncChangedRecords: CanteenItem {canteenItem.Id}");
                }
                else
                {
                    await DownloadCanteenItem(canteenItem.Id);
                    Log($"Download and SyncChangedRecords: CanteenItem {canteenItem.Id}");
                }
            }

            // Sync Weapon Handout History
            foreach (WeaponsHandoutHistory weaponHandoutHistory in weaponsHandoutHistory)
            {
                // Weapon handout history runs after members and weapons have been processed in
                // this call.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<WeaponsHandoutHistory>(
                        Models.Table.WeaponsHandoutHistory,
                        weaponHandoutHistory.Id
                    );

                if (databaseMember == null)
                {
                    await DownloadWeaponHandoutHistoryAsync(weaponHandoutHistory.Id);
                    Log(
                        $"Download and SyncChangedRecords: WeaponHandoutHistory {weaponHandoutHistory.Id}"
                    );
                }
                else
                {
                    await DownloadWeaponHandoutHistoryAsync(weaponHandoutHistory.Id);
                    Log(
                        $"Download and SyncChangedRecords: WeaponHandoutHistory {weaponHandoutHistory.Id}"
                    );
                }
            }

            // Sync Introducee Registers
            foreach (IntroduceeRegister introduceeRegister in introduceeRegisters)
            {
                // Introducee register entries are looked up and downloaded by Id like the tables
                // above.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<IntroduceeRegister>(
                        Models.Table.IntroduceeRegister,
                        introduceeRegister.Id
                    );

                if (databaseMember == null)
                {
                    await DownloadIntroduceeRegister(introduceeRegister.Id);
                    Log(
                        $"Download and SyncChangedRecords: IntroduceeRegister {introduceeRegister.Id}"
                    );
                }
                else
                {
                    await DownloadIntroduceeRegister(introduceeRegister.Id);
                    Log(
                        $"Download and SyncChangedRecords: IntroduceeRegister {introduceeRegister.Id}"
                    );
                }
            }

            // Sync Sytarex Types
            foreach (SytarexTypes sytarexType in sytarexTypes)
            {
                // SYTAREX types, cards and results are synced in that order, so cards and results are
                // stored after the types they use.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<SytarexTypes>(Models.Table.SytarexType, sytarexType.Id);

                if (databaseMember == null)
                {
                    await DownloadSytarexType(sytarexType.Id);
                    Log($"Download and SyncChangedRecords: SytarexType {sytarexType.Id}");
                }
                else
                {
                    await DownloadSytarexType(sytarexType.Id);
                    Log($"Download and SyncChangedRecords: SytarexType {sytarexType.Id}");
                }
            }

            // Sync Sytarex Cards
            foreach (SytarexCards sytarexCard in sytarexCards)
            {
                // Cards are downloaded only after the loop over SYTAREX types above has finished.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<SytarexCards>(Models.Table.SytarexCard, sytarexCard.Id);

                if (databaseMember == null)
                {
                    await DownloadSytarexCard(sytarexCard.Id);
                    Log($"Download and SyncChangedRecords: SytarexCard {sytarexCard.Id}");
                }
                else
                {
                    await DownloadSytarexCard(sytarexCard.Id);
                    Log($"Download and SyncChangedRecords: SytarexCard {sytarexCard.Id}");
                }
            }

            // Sync Sytarex Results
            foreach (SytarexResults sytarexResult in sytarexResults)
            {
                // Results come last of the three SYTAREX groups and are read from the
                // SytarexResult table.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<SytarexResults>(
                        Models.Table.SytarexResult,
                        sytarexResult.Id
                    );

                if (databaseMember == null)
                {
                    await DownloadSytarexResult(sytarexResult.Id);
                    Log($"Download and SyncChangedRecords: SytarexResult {sytarexResult.Id}");
                }
                else
                {
                    await DownloadSytarexResult(sytarexResult.Id);
                    Log($"Download and SyncChangedRecords: SytarexResult {sytarexResult.Id}");
                }
            }

            // Sync Settings
            foreach (Setting setting in settings)
            {
                // Settings are matched by Id against the Setting table and downloaded through
                // DownloadSetting. The logged text is the same in both branches.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<Setting>(Models.Table.Setting, setting.Id);

                if (databaseMember == null)
                {
                    await DownloadSetting(setting.Id);
                    Log($"Download and SyncChangedRecords: IntroducIntroduceeRegister Setting {setting.Id}");
                }
                else
                {
                    await DownloadSetting(setting.Id);
                    Log($"Download and SyncChangedRecords: IntroducIntroduceeRegister Setting {setting.Id}");
                }
            }

            // Sync User Settings
            foreach (UserSettings userSetting in userSettings)
            {
                // User settings are the last table, and the method returns once this loop ends. If
                // any await above throws, this section and all others after the failing one are
                // skipped.
                var databaseMember =
                    await DatabaseSync.ReadSingleRecord<UserSettings>(Models.Table.UserSetting,
                        userSetting.Id);

                if (databaseMember == null)
                {
                    await DownloadUserSetting(userSetting.Id);
                    Log($"Download and SyncChangedRecords: UserSetting {userSetting.Id}");
                }
                else
                {
                    await DownloadUserSetting(userSetting.Id);
                    Log($"Download and SyncChangedRecords: UserSetting {userSetting.Id}");
                }
            }
        }
    }
}
