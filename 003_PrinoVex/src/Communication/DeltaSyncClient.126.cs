/*
 * Pulls server-side changes into the local store in two stages. It first reads each member's
 * latest change date and then runs a delta-table sync. Only if that sync reports success does it
 * walk the members, asking the server whether each one is newer. For each changed member it
 * fetches and saves that member's records, one kind after another. Afterwards the collected delta
 * changes are applied once. The _SyncInProgress flag brackets the whole run, and any exception
 * turns the result into false instead of reaching the caller.
 */
using System.Diagnostics;
using PrinoVex.Communication.Events;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Database.Repositories;
using PrinoVex.Database.Services;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using String = System.String;

namespace PrinoVex.Communication;

class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Returns true only when the delta-table sync succeeded and nothing threw. Failed weapon saves
    /// are shown to the user but leave the result true. The options value is handed straight to the
    /// delta-table sync.
    /// </summary>
    public async Task<bool> SyncData(SyncOptions options = SyncOptions.None, bool overwriteLocalData = true)
    {
        // Set before any repository call and cleared in the finally block, so it is reset whether
        // the run succeeds, returns false or throws.
        _SyncInProgress = true;
        // Overwritten by the delta-table sync result, so the initial true only survives if that
        // call succeeds.
        bool result = true;

        try
        {
            // The member change list is read before SyncDeltaTablesAsync runs, and the loop below
            // iterates this earlier list. With an empty list the code goes straight to
            // ApplyDeltaChanges.
            List<MemberChangedDateResponse> latestChanges =
                await _SyncRepository.GetLatestMemberChangesAsync();

            result = await _SyncRepository.SyncDeltaTablesAsync(options);
            // When the delta-table sync returns false, no member records are fetched,
            // ApplyDeltaChanges is not called and the method returns false.
            if (result)
            {
                // Each member is handled completely before the next one. Record kinds follow a
                // fixed sequence, each as one awaited fetch by member id followed by awaited
                // saves, one record at a time.
                foreach (MemberChangedDateResponse latestChange in latestChanges)
                {
                    IsNewerRecordResponse isNewer =
                        await _SyncRepository.IsNewerRecordServerSide(latestChange);

                    // A member is skipped only when the server check succeeded and reported no
                    // change. If the check itself failed, the member is synced anyway. For
                    // example, RequestSuccess=false with IsChanged=false still falls through to
                    // the fetches below.
                    if (isNewer.RequestSuccess && !isNewer.IsChanged)
                        continue;

                    // Attendance
                    List<Attendance> attendances = await _SyncRepository.GetMemberAttendanceAsync(latestChange.Id);
                    // Records are saved in the order the repository returns them; an empty list
                    // simply saves nothing for that kind.
                    foreach (Attendance attendance in attendances)
                        await _SyncRepository.InsertAttendanceAsync(attendance);

                    // Caliber
                    List<Caliber> calibers = await _SyncRepository.GetMemberCaliberAsync(latestChange.Id);
                    foreach (Caliber caliber in calibers)
                        await _SyncRepository.InsertCaliberAsync(caliber);
                    
                    // CaliberTypes
                    List<CaliberTypes> caliberTeypes = await _SyncRepository.GetCaliberTypesAsync(latestChange.Id);
                    foreach (CaliberTypes caliberTeype in caliberTeypes)
                        await _SyncRepository.InsertCaliberTypesAsync(caliberTeype);

                    // AmmunitionCategories
                    List<AmmunitionCategories> ammunitionCategories = 
                        await _SyncRepository.GetAmmunitionCategories(latestChange.Id);
                    foreach (AmmunitionCategories ammunitionCategory in ammunitionCategories)
                        await _SyncRepository.SaveAmmunitionCategoryAsync(ammunitionCategory);
                   
                    // Ammunition
                    List<Ammunition> ammunition = await _SyncRepository.GetAmmunition(latestChange.Id);
                    foreach (Ammunition ammunitionItem in ammunition)
                        await _SyncRepository.SaveAmmunitionAsync(ammunitionItem);

                    // WalletTransaction
                    List<WalletTransactionHistory> transactions = 
                        await _SyncRepository.GetMemberWalletTransactionsAsync(latestChange.Id);
                    foreach (WalletTransactionHistory walletTransaction in transactions)
                        await _SyncRepository.SaveWalletTransactionHistoryAsync(walletTransaction);
                    
                    // SalesData
                    List<SalesDataHistory> salesData = await _SyncRepository.GetMemberSaleDataAsync(latestChange.Id);
                    foreach (SalesDataHistory salesDataHistory in salesData)
                        await _SyncRepository.SaveSalesDataHistoryAsync(salesDataHistory);

                    // Attendance history
                    List<AttendanceHistory> attendanceHistories =
                        await _SyncRepository.GetMemberAttendanceHistoryAsync(latestChange.Id);
                    foreach (AttendanceHistory attendanceHistory in attendanceHistories)
                        await _SyncRepository.SaveAttendanceHistoryAsync(attendanceHistory);
                    
                    // AttendanceStatusTypes
                    List<AttendanceStatusType> attendanceStatusTypes = 
                        await _SyncRepository.GetAttendanceStatusTypesAsync(latestChange.Id);
                    foreach (AttendanceStatusType attendanceStatusType in attendanceStatusTypes)
                        await _SyncRepository.SaveAttendanceStatusTypeAsync(attendanceStatusType);

                    // Member categories
                    List<MemberCategories> memberCategories =
                        await _SyncRepository.GetMemberCategories(latestChange.Id);
                    foreach (MemberCategories memberCategory in memberCategories)
                        await _SyncRepository.SaveMemberCategoriesAsync(memberCategory);
                    
                    // Target
                    List<Target> targets = await _SyncRepository.GetTargetAsync(latestChange.Id);
                    foreach (Target target in targets)
                        await _SyncRepository.SaveTargetAsync(target);
                    
                    // User Roles
                    List<UserRoles> userRoles = await _SyncRepository.GetUserRolesAsync(latestChange.Id);
                    foreach (UserRoles userRole in userRoles)
                        await _SyncRepository.SaveUserRoleAsync(userRole);
                    
                    // Weapon Category
                    List<WeaponCategory> weaponCategories =  await _SyncRepository.GetWeaponCategoriesAsync(latestChange.Id);
                    foreach (WeaponCategory weaponCategory in weaponCategories)
                        await _SyncRepository.SaveWeaponCategoryAsync(weaponCategory);

                    // Weapon types
                    List<WeaponTypes> weaponTypes = await _SyncRepository.GetWeaponTypesAsync(latestChange.Id);
                    foreach (WeaponTypes weaponType in weaponTypes)
                        await _SyncRepository.SaveWeaponTypeAsync( weaponType );
                    
                    // UserTagTypes
                    List<UserTagTypes> userTagTypes = await _SyncRepository.GetUserTagTypes(latestChange.Id);
                    foreach (UserTagTypes userTagType in userTagTypes)
                        await _SyncRepository.SaveUserTagTypeAsync(userTagType);
                    
                    // UserTags
                    List<UserTags> userTags = await _SyncRepository.GetUserTagsAsync(latestChange.Id);
                    foreach (UserTags userTag in userTags)
                        await _SyncRepository.SaveUserTagAsync(userTag);
                    
                    // Weapons
                    List<Weapons> weapons = await _SyncRepository.GetMemberWeaponsAsync(latestChange.Id);
                    foreach (Weapons weapon in weapons)
                    {
                        // Unlike most kinds, the weapon save result is inspected. A failed save
                        // neither stops the loop nor changes the method's result; it only raises a
                        // user-visible message.
                        SaveWeaponResponse ret = await _SyncRepository.SaveUserWeaponAsync(weapon);

                        if (!ret.RequestSuccess)
                        {
                            // The title is built by inserting the response's CleanComment into the
                            // localised title format, and the snack is marked as an error.
                            Snack snack = new Snack(
                                String.Format(Resources.Strings.Messages.syncCustomMessageTitle, ret.CleanComment),
                                Resources.Strings.Messages.syncCustomMessageDirty, 5000, SnackType.ERROR);

                            // Published through MessagingCenter under the sync system message key
                            // with this client as sender, so subscribers to that key can show it.
                            // One message goes out per failed weapon.
                            MessagingCenter.Instance.Send(this, CommunicationEventMessages.SYNC_SYSTEM_MESSAGE,
                                new Packet<Snack>(snack));
                        }
                    }
                    
                    // CantineItems
                    List<CanteenItems> canteenItems = await _SyncRepository.GetMemberCantineItemsAsync(latestChange.Id);
                    foreach (CanteenItems canteenItem in canteenItems)
                        await _SyncRepository.SaveCanteenItemsAsync(canteenItem);
                    
                    // WeaponHandouts
                    List<WeaponsHandoutHistory> weaponsHandoutHistories = 
                        await _SyncRepository.GetMemberWeaponsHandoutHistoryAsync(latestChange.Id);
                    
                    foreach (WeaponsHandoutHistory weaponsHandoutHistory in weaponsHandoutHistories)
                    {
                        SaveWeaponHandoutHistoryResponse ret = 
                            await _SyncRepository.SaveWeaponHandoutHistoryAsync(weaponsHandoutHistory);
                    }

                     
                    
                    // Introduction's
                    List<IntroduceeRegister> introduceeRegisters = 
                        await _SyncRepository.GetIntroduceeRegisterAsync(latestChange.Id);
                    
                    foreach (IntroduceeRegister introduceeRegister in introduceeRegisters)
                        await _SyncRepository.SaveIntroduceeRegisterAsync(introduceeRegister);
                    
                    // Sytarex Types
                    List<SytarexTypes> sytarexTypes = await _SyncRepository.GetSytarexTypesAsync();
                    
                    // Sytarex types are fetched without a member id but inside the member loop. They
                    // are therefore saved again for every changed member, so the save must
                    // tolerate records that already exist.
                    foreach (SytarexTypes sytarexType in sytarexTypes)
                        await _SyncRepository.SaveSytarexTypeAsync(sytarexType);

                    // Sytarex Cards
                    List<SytarexCards> sytarexCards = await _SyncRepository.GetSytarexCardsAsync(latestChange.Id);
                    
                    // Cards and results are fetched by member id, unlike the Sytarex types saved
                    // just before.
                    foreach (SytarexCards sytarexCard in sytarexCards)
                        await _SyncRepository.SaveSytarexCardAsync(sytarexCard);
                    
                    // Sytarex Results
                    List<SytarexResults> sytarexResults = await _SyncRepository.GetSytarexResultsAsync(latestChange.Id);

                    foreach (SytarexResults sytarexResult in sytarexResults)
                        await _SyncRepository.SaveSytarexResultAsync(sytarexResult);
                    
                    // Settings
                    List<Setting> settings = await _SyncRepository.GetSettingsAsync();
                    
                    // Global settings are also re-fetched and re-saved once per changed member,
                    // like the Sytarex types.
                    foreach (Setting  setting in settings)
                        await _SyncRepository.SaveSettingAsync(setting);
                    
                    // User settings
                    List<UserSettings> userSettings = await _SyncRepository.GetUserSettingsAsync(latestChange.Id);
                    
                    // User settings are per member, in contrast to the global settings saved just
                    // before.
                    foreach (UserSettings userSetting in userSettings)
                        await _SyncRepository.SaveUserSettingAsync(userSetting);

                    // Written only when Debug logging is enabled. Name and change date are joined
                    // into one combined argument for the message format.
                    if (_Log.IsEnabled(LogLevel.Debug)) _Log.WriteLine(LogLevel.Debug, Resources.Strings.Messages.debugServerChangesMemberNewerThenUs,
                        $"{latestChange.FirstName } {latestChange.LastName} ({latestChange.ChangedDate})");

                    // The same message format also goes to the console, regardless of log level,
                    // this time with first name, last name and date as three separate arguments.
                    Console.WriteLine(Resources.Strings.Messages.debugServerChangesMemberNewerThenUs,
                        latestChange.FirstName, latestChange.LastName, latestChange.ChangedDate);
                }

                // Runs once, after every changed member has been fetched and saved, and only on
                // the branch where the delta-table sync succeeded. The method's result is not
                // taken from it.
                await _SyncRepository.ApplyDeltaChanges();
            }
        }
        catch (Exception ex)
        {
            // Only the exception message goes to debug output. An exception from any fetch or save
            // ends the member loop at that point, so later members and ApplyDeltaChanges are not
            // reached.
            Debug.WriteLine(ex.Message);
            result = false;
        }
        finally
        {
            // Runs on every exit path from the try block, including after a caught exception.
            _SyncInProgress = false;
        }

        return result;
    }
}
