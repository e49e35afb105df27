/*
 * Consumes the server reply held in the class's shared response member. It first polls while the
 * status shows data is still arriving, then dispatches on the reply's Action string to deserialize
 * a JSON list and write it to the local database controllers. Most branches store a record only
 * when a newer-or-equal check reports it is not outdated. A few branches save every entry, and
 * some only deserialize. After each pass the status is read again: UPLOADING resets it to INITIAL
 * for another pass, and any other value ends the loop.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Interfaces;
using PrinoVex.Database.Management;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Newtonsoft.Json;
using Plugin.Maui.Audio;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Runs one consume cycle over response and returns on one of three events: the status
        /// leaves the three loop states, a breaking Action arrives, or a pass ends with any status
        /// other than UPLOADING. An exception thrown by JsonConvert or by a database call is not
        /// caught here, so it leaves both the loop and the method.
        /// </summary>
        private async Task ProcessServerData()
        {
            // The condition is re-read at the top of every pass, so a status that other code sets
            // during the awaits below decides whether another pass happens. A status outside these
            // three on entry skips all processing.
            while (response.Status == DeltaSyncStatus.INITIAL || response.Status == DeltaSyncStatus.ACKNOWLEDGED || response.Status == DeltaSyncStatus.UPLOADING)
            {
                // ACKNOWLEDGED and INITIAL both fall through to consume Data; they differ only in
                // the log line.
                if (response.Status == DeltaSyncStatus.ACKNOWLEDGED)
                {
                    Console.WriteLine("Request acknowledged. Processing.");
                }
                else if (response.Status == DeltaSyncStatus.INITIAL)
                {
                    // do nothing
                }
                else
                {
                    // While UPLOADING, the loop only polls every 500 ms. The continue skips both
                    // the Data dispatch and the status reset at the end. Nothing is consumed until
                    // something else moves the status away from UPLOADING, and this method puts no
                    // limit on that wait.
                    await Task.Delay(500);
                    Console.WriteLine("Data still being received.");
                    continue;
                }

                // Alright, we have the full response text now. Consume the response
                if (response.Data != null)
                {


                    // A response with this Action string is not consumed here; the loop ends on it.
                    if (response.Action == "Response_GetMemberCategories")
                    {
                        // This break leaves the while loop directly and bypasses the status
                        // handling at the end, so response.Status keeps whatever value it had.
                        break;
                    }


                    else if (response.Action == "Response_Clients_GetMemberChangedDate")
                    {
                        // JsonConvert returns null for a JSON null payload, and the ?? turns that
                        // into an empty list, so the foreach simply does nothing. Malformed JSON
                        // throws instead. Every branch below follows the same pattern.
                        List<MemberChangedDateResponse> memberChangedDateResponses = JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(response.Data) ?? new List<MemberChangedDateResponse>();


                        // These entries skip the newer-or-equal check used by most other branches.
                        // Each one is handed on as received and awaited one at a time, in list
                        // order.
                        foreach (MemberChangedDateResponse memberChangedDateResponse in memberChangedDateResponses)
                        {
                            bool updated = await Memberships_2_Database_Controller.UpdateMemberChangedDateAsync(memberChangedDateResponse);
                        }
                    }

                    else if (response.Action == "Response_Staff_GetApplicationUpdates")
                    {
                        // Same as the member categories case above: the loop ends on it.
                        break;
                    }

                    else if (response.Action == Library.NameOf(() => Response_Staff_AttendanceController.GetAttendances))
                    {
                        // Attendances are the first branch to use the guarded upsert pattern that
                        // most branches below repeat.
                        List<Attendance> attendances = JsonConvert.DeserializeObject<List<Attendance>>(response.Data) ?? new List<Attendance>();
                        // Collects the records as returned by SaveAttendanceAsync, not the
                        // incoming objects, so it holds only the entries that passed the check, in
                        // input order.
                        List<Attendance> upToDateAttendances = new List<Attendance>();
                        foreach (Attendance attendance in attendances)
                        {
                            // The local copy is compared first, and the incoming record is written
                            // only when IsOutdatedRecord is false. For example, with four incoming
                            // attendances where the check flags one as outdated, three saves run
                            // and upToDateAttendances ends with three entries.
                            IsNewerRecordResponse isNewerRecordResponse = await Database.Wallet_Controller.IsAttendance_NewerOrEqualAsync(attendance);
                            if (isNewerRecordResponse.IsOutdatedRecord == false)
                            {
                                Attendance savedAttendance = await Database.Wallet_Controller.SaveAttendanceAsync(attendance);
                                upToDateAttendances.Add(savedAttendance);
                            }
                        }
                    }

                    else if (response.Action == Library.NameOf(() => Response_Staff_CaliberController.GetCalibers))
                    {
                        List<Caliber> calibers = JsonConvert.DeserializeObject<List<Caliber>>(response.Data) ?? new List<Caliber>();
                        foreach (Caliber caliber in calibers)
                        {
                            // Same guard as the attendance branch: a caliber flagged as outdated
                            // is skipped and every other one is saved.
                            IsNewerRecordResponse isNewerRecordResponse = await Database.Wallet_Controller.IsCaliber_NewerOrEqualAsync(caliber);
                            if (isNewerRecordResponse.IsOutdatedRecord == false)
                            {
                                Caliber savedCaliber = await Database.Wallet_Controller.SaveCaliberAsync(caliber);
                            }
                        }
                    }
                    else if (response.Action == Library.NameOf(() => Response_Staff_CaliberController.GetCaliberTypes))
                    {
                        List<CaliberTypes> caliberTypes = JsonConvert.DeserializeObject<List<CaliberTypes>>(response.Data) ?? new List<CaliberTypes>();
                        foreach (CaliberTypes caliberType in caliberTypes)
                        {
                            // Caliber types use their own check and save pair. The guard logic is
                            // the same as for calibers.
                            IsNewerRecordResponse isNewerRecordResponse = await Database.Wallet_Controller.IsCaliberType_NewerOrEqualAsync(caliberType);
                            if (isNewerRecordResponse.IsOutdatedRecord == false)
                            {
                                CaliberTypes savedCaliberType = await Database.Wallet_Controller.SaveCaliberTypeAsync(caliberType);
                            }
                        }
                    }
                    else if (response.Action == Library.NameOf(() => Response_Staff_AmmunitionController.GetAmmunitionCategories))
                    {
                        List<AmmunitionCategories> ammoCategories = JsonConvert.DeserializeObject<List<AmmunitionCategories>>(response.Data) ?? new List<AmmunitionCategories>();
                        foreach (AmmunitionCategories ammoCategory in ammoCategories)
                        {
                            // Ammunition categories are compared and saved one at a time, so a
                            // save finishes before the next record is checked.
                            IsNewerRecordResponse isNewerRecordResponse = await Database.Wallet_Controller.IsAmmunitionCategory_NewerOrEqualAsync(ammoCategory);
                            if (isNewerRecordResponse.IsOutdatedRecord == false)
                            {
                                AmmunitionCategories savedAmmoCategory = await Database.Wallet_Controller.SaveAmmunitionCategoryAsync(ammoCategory);
                            }
                        }
                    }
                    else if (response.Action == Library.NameOf(() => Response_Staff_AmmunitionController.GetAmmunitions))
                    {
                        List<Ammunition> ammos = JsonConvert.DeserializeObject<List<Ammunition>>(response.Data) ?? new List<Ammunition>();
                        foreach (Ammunition ammo in ammos)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await Database.Wallet_Controller.IsAmmunition_NewerOrEqualAsync(ammo);
                            if (isNewerRecordResponse.IsOutdatedRecord == false)
                            {
                                Ammunition savedAmmo = await Database.Wallet_Controller.SaveAmmunitionAsync(ammo);
                            }
                        }
                    }
                    else if (response.Action == Library.NameOf(() => Response_Staff_AmmunitionController.GetWalletTransactions))
                    {
                        // The list is only held in a local. A malformed payload still throws here,
                        // before the status handling runs.
                        List<WalletTransactionHistory> walletTransactions = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(response.Data) ?? new List<WalletTransactionHistory>();
                    }
                    else if (response.Action == Library.NameOf(() => Response_Staff_AmmunitionController.GetSalesHistory))
                    {
                        // Sales history likewise ends at deserialization. An empty or null payload
                        // gives an empty list.
                        List<SalesDataHistory> salesHistories = JsonConvert.DeserializeObject<List<SalesDataHistory>>(response.Data) ?? new List<SalesDataHistory>();
                    }
                    else if (response.Action == Library.NameOf(() => Response_Staff_AttendanceController.GetSelfAttendanceHistory))
                    {
                        List<AttendanceHistory> attendanceHistories = JsonConvert.DeserializeObject<List<AttendanceHistory>>(response.Data) ?? new List<AttendanceHistory>();
                        foreach (AttendanceHistory attendanceHistory in attendanceHistories)
                        {
                            // History entries have no newer-or-equal check. Each entry is passed
                            // to SaveAttendanceHistoryAsync as received, so replaying the same
                            // payload calls the save again for every entry.
                            AttendanceHistory savedAttendanceHistory = await Database.Wallet_Controller.SaveAttendanceHistoryAsync(attendanceHistory);
                        }
                    }
                    else if (response.Action == Library.NameOf(() => Response_Staff_AttendanceController.GetAttendanceStatusTypes))
                    {
                        List<AttendanceStatusType> attendanceStatusTypes = JsonConvert.DeserializeObject<List<AttendanceStatusType>>(response.Data) ?? new List<AttendanceStatusType>();
                        foreach (AttendanceStatusType attendanceStatusType in attendanceStatusTypes)
                        {
                            // Attendance status types follow the guarded pattern; only entries not
                            // flagged as outdated reach the save.
                            IsNewerRecordResponse isNewerRecordResponse = await Database.Wallet_Controller.IsAttendanceStatusType_NewerOrEqualAsync(attendanceStatusType);
                            if (isNewerRecordResponse.IsOutdatedRecord == false)
                            {
                                AttendanceStatusType savedAttendanceStatusType = await Database.Wallet_Controller.SaveAttendanceStatusTypeAsync(attendanceStatusType);
                            }
                        }
                    }
                    else if (response.Action == Library.NameOf(() => Response_Staff_MemberController.GetMemberCategories))
                    {
                        List<MemberCategories> memberCategories = JsonConvert.DeserializeObject<List<MemberCategories>>(response.Data) ?? new List<MemberCategories>();
                        foreach (MemberCategories memberCategory in memberCategories)
                        {
                            // This guard applies only to the wallet store.
                            IsNewerRecordResponse isNewerRecordResponse = await Database.Wallet_Controller.IsMemberCategory_NewerOrEqualAsync(memberCategory);
                            if (isNewerRecordResponse.IsOutdatedRecord == false)
                            {
                                MemberCategories savedMemberCategory = await Database.Wallet_Controller.SaveMemberCategoryAsync(memberCategory);
                            }
                        }

                        // The full deserialized list, outdated entries included, is passed to the
                        // memberships store after the guarded saves. For example, with three
                        // categories where one is flagged as outdated, two wallet saves run and
                        // all three items are passed here.
                        await Memberships_2_Database_Controller.UpdateMemberCategoriesAsync(memberCategories);
                    }
                    else if (response.Action == Library.NameOf(() => Response_Staff_TargetController.GetTargets))
                    {
                        List<Target> targets = JsonConvert.DeserializeObject<List<Target>>(response.Data) ?? new List<Target>();
                        foreach (Target target in targets)
                        {
                            // Targets are checked and saved sequentially, in the order the server
                            // sent them.
                            IsNewerRecordResponse isNewerRecordResponse = await Database.Wallet_Controller.IsTarget_NewerOrEqualAsync(target);
                            if (isNewerRecordResponse.IsOutdatedRecord == false)
                            {
                                Target savedTarget = await Database.Wallet_Controller.SaveTargetAsync(target);
                            }
                        }
                    }
                    else if (response.Action == Library.NameOf(() => Response_Staff_UserController.GetUserRoles))
                    {
                        List<UserRoles> userRoles = JsonConvert.DeserializeObject<List<UserRoles>>(response.Data) ?? new List<UserRoles>();
                        foreach (UserRoles role in userRoles)
                        {
                            // User roles follow the same guard, so a role the check marks as
                            // outdated keeps its local version.
                            IsNewerRecordResponse isNewerRecordResponse = await Database.Wallet_Controller.IsUserRole_NewerOrEqualAsync(role);
                            if (isNewerRecordResponse.IsOutdatedRecord == false)
                            {
                                UserRoles savedRole = await Database.Wallet_Controller.SaveUserRoleAsync(role);
                            }
                        }
                    }
                    else if (response.Action == Library.NameOf(() => Response_Staff_WeaponController.GetWeaponCategories))
                    {
                        List<WeaponCategory> weaponCategories = JsonConvert.DeserializeObject<List<WeaponCategory>>(response.Data) ?? new List<WeaponCategory>();
                        foreach (WeaponCategory weaponCategory in weaponCategories)
                        {
                            // Weapon categories use the guarded upsert with their own check and
                            // save methods.
                            IsNewerRecordResponse isNewerRecordResponse = await Database.Wallet_Controller.IsWeaponCategory_NewerOrEqualAsync(weaponCategory);
                            if (isNewerRecordResponse.IsOutdatedRecord == false)
                            {
                                WeaponCategory savedWeaponCategory = await Database.Wallet_Controller.SaveWeaponCategoryAsync(weaponCategory);
                            }
                        }
                    }
                    else if (response.Action == Library.NameOf(() => Response_Staff_WeaponController.GetWeaponTypes))
                    {
                        List<WeaponTypes> weaponTypes = JsonConvert.DeserializeObject<List<WeaponTypes>>(response.Data) ?? new List<WeaponTypes>();
                        foreach (WeaponTypes weaponType in weaponTypes)
                        {
                            // Weapon types are guarded the same way. The saved entity is returned
                            // but does not change the flow.
                            IsNewerRecordResponse isNewerRecordResponse = await Database.Wallet_Controller.IsWeaponType_NewerOrEqualAsync(weaponType);
                            if (isNewerRecordResponse.IsOutdatedRecord == false)
                            {
                                WeaponTypes savedWeaponType = await Database.Wallet_Controller.SaveWeaponTypeAsync(weaponType);
                            }
                        }
                    }
                    else if (response.Action == Library.NameOf(() => Response_Staff_UserController.GetUserTags))
                    {
                        // Under this action the payload is read as UserTagTypes and checked with
                        // the tag-type methods. The next branch reads UserTags under the other
                        // action name.
                        List<UserTagTypes> userTagTypes = JsonConvert.DeserializeObject<List<UserTagTypes>>(response.Data) ?? new List<UserTagTypes>();
                        foreach (UserTagTypes userTagType in userTagTypes)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await Database.Wallet_Controller.IsUserTagType_NewerOrEqualAsync(userTagType);
                            if (isNewerRecordResponse.IsOutdatedRecord == false)
                            {
                                UserTagTypes savedUserTagType = await Database.Wallet_Controller.SaveUserTagTypeAsync(userTagType);
                            }
                        }
                    }
                    else if (response.Action == Library.NameOf(() => Response_Staff_UserController.GetUserTagTypes))
                    {
                        List<UserTags> userTags = JsonConvert.DeserializeObject<List<UserTags>>(response.Data) ?? new List<UserTags>();
                        foreach (UserTags userTag in userTags)
                        {
                            // UserTags entries pass through IsUserTag_NewerOrEqualAsync before
                            // SaveUserTagAsync.
                            IsNewerRecordResponse isNewerRecordResponse = await Database.Wallet_Controller.IsUserTag_NewerOrEqualAsync(userTag);
                            if (isNewerRecordResponse.IsOutdatedRecord == false)
                            {
                                UserTags savedUserTag = await Database.Wallet_Controller.SaveUserTagAsync(userTag);
                            }
                        }
                    }
                    else if (response.Action == Library.NameOf(() => Response_Staff_WeaponController.GetWeapons))
                    {
                        List<Weapons> weapons = JsonConvert.DeserializeObject<List<Weapons>>(response.Data) ?? new List<Weapons>();
                        foreach (Weapons weapon in weapons)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await Database.Wallet_Controller.IsWeapon_NewerOrEqualAsync(weapon);
                            if (isNewerRecordResponse.IsOutdatedRecord == false)
                            {
                                // Weapons go through SaveOrUpdateWeaponAsync. Unlike the other
                                // saves, it returns a SaveWeaponResponse rather than the stored
                                // entity.
                                SaveWeaponResponse saveWeaponResponse = await Database.Wallet_Controller.SaveOrUpdateWeaponAsync(weapon);
                            }
                        }
                    }
                    else if (response.Action == Library.NameOf(() => Response_Staff_CanteenController.GetCanteenItems))
                    {
                        List<CanteenItems> members = JsonConvert.DeserializeObject<List<CanteenItems>>(response.Data) ?? new List<CanteenItems>();
                        foreach (CanteenItems member in members)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await Database.Wallet_Controller.IsCanteenItem_NewerOrEqualAsync(member);
                        }
                    }
                    else if (response.Action == Library.NameOf(() => Response_Staff_WeaponController.GetWeaponsHandoutHistory))
                    {
                        // Handout history is deserialized as a list of WeaponsHandoutHistory
                        // records.
                        List<WeaponsHandoutHistory> histories = JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>(response.Data) ?? new List<WeaponsHandoutHistory>();
                        foreach (WeaponsHandoutHistory history in histories)
                        {
                            // No newer-or-equal check runs here; every handout history entry is
                            // handed to the save call as received.
                            SaveWeaponHandoutHistoryResponse saveHistoryResponse = await Database.Wallet_Controller.SaveWeaponHandoutHistoryAsync(history);
                        }
                    }
                    else if (response.Action == Library.NameOf(() => Response_Staff_IntroduceeRegisterController.GetIntroduceeRegisters))
                    {
                        // Introducee registers and the three Sytarex lists below are deserialized
                        // only; nothing is stored for them.
                        List<IntroduceeRegister> introduceeRegisters = JsonConvert.DeserializeObject<List<IntroduceeRegister>>(response.Data) ?? new List<IntroduceeRegister>();
                    }
                    else if (response.Action == Library.NameOf(() => Response_Clients_RFIDController.GetSytarexTypes))
                    {
                        // Sytarex types are read into a local; a null payload yields an empty
                        // list.
                        List<SytarexTypes> sytarexTypes = JsonConvert.DeserializeObject<List<SytarexTypes>>(response.Data) ?? new List<SytarexTypes>();
                    }
                    else if (response.Action == Library.NameOf(() => Response_Clients_RFIDController.GetSytarexCards))
                    {
                        List<SytarexCards> sytarexCards = JsonConvert.DeserializeObject<List<SytarexCards>>(response.Data) ?? new List<SytarexCards>();
                    }
                    else if (response.Action == Library.NameOf(() => Response_Clients_RFIDController.GetSytarexResultTypes))
                    {
                        List<SytarexResults> sytarexResults = JsonConvert.DeserializeObject<List<SytarexResults>>(response.Data) ?? new List<SytarexResults>();
                    }
                    else if (response.Action == Library.NameOf(() => Response_Clients_SettingController.GetSettings))
                    {
                        List<Setting> settings = JsonConvert.DeserializeObject<List<Setting>>(response.Data) ?? new List<Setting>();
                        foreach (Setting setting in settings)
                        {
                            // Settings follow the guarded pattern, so the local copy of a setting
                            // is replaced only when the check does not flag the incoming one as
                            // outdated.
                            IsNewerRecordResponse isNewerRecordResponse = await Database.Wallet_Controller.IsSetting_NewerOrEqualAsync(setting);
                            if (isNewerRecordResponse.IsOutdatedRecord == false)
                            {
                                Setting savedSetting = await Database.Wallet_Controller.SaveSettingAsync(setting);
                            }
                        }
                    }
                    else if (response.Action == Library.NameOf(() => Response_Clients_SettingController.GetSettingsForUser))
                    {
                        List<UserSettings> userSettings = JsonConvert.DeserializeObject<List<UserSettings>>(response.Data) ?? new List<UserSettings>();
                        foreach (UserSettings userSetting in userSettings)
                        {
                            // User settings use their own check and save pair, with the same guard
                            // as global settings.
                            IsNewerRecordResponse isNewerRecordResponse = await Database.Wallet_Controller.IsUserSetting_NewerOrEqualAsync(userSetting);
                            if (isNewerRecordResponse.IsOutdatedRecord == false)
                            {
                                UserSettings savedUserSetting = await Database.Wallet_Controller.SaveUserSettingAsync(userSetting);
                            }
                        }
                    }
                }
                else
                {
                    // A null Data still goes on to the status check below. An INITIAL or
                    // ACKNOWLEDGED pass with nothing in Data therefore ends the loop unless the
                    // status changed meanwhile.
                    Console.WriteLine("Nothing received.");
                }

                // Status is read again after all the awaits above, so only an UPLOADING value set
                // while this pass ran starts another pass. Resetting it to INITIAL makes the next
                // pass dispatch on whatever Action and Data then hold, instead of waiting in the
                // 500 ms poll.
                if (response.Status == DeltaSyncStatus.UPLOADING)
                {
                    // continue reading
                    response.Status = DeltaSyncStatus.INITIAL;
                }
                else
                {
                    // For example, if the status is ACKNOWLEDGED on entry, Data holds settings and
                    // nothing changes the status, the loop runs one pass, stores the settings,
                    // logs here and breaks.
                    Console.WriteLine("Request finished.");
                    // Leaving here keeps response.Status as it is. Unlike the UPLOADING case, it
                    // is not reset.
                    break;
                }
            }
        }
    }
}
