using PrinoVex.Communication.Contants;
using PrinoVex.Communication.Enums;
using PrinoVex.Communication.Models;
using PrinoVex.Communication.Models.Sync;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using System.Collections.Concurrent;

namespace PrinoVex.Communication;

#pragma warning disable IDE1006 // Naming styles

internal partial class DeltaSyncClient : SyncClient, IClient
{
    // Differential sync: Rewrote complete class to make use of differential syncing / delta packages.

    public async Task SendUpdatedRecordsToServerAsync()
    {


        #region [  Update on client side 'Date modified'  ]

        #region [  Enrich member context before date-modified check  ]

        // Stamp missing CaseManagerMemberId best-effort before computing modified dates.
        MembersService.EnrichAllMembersCaseManagerContext();

        #endregion [  Enrich member context before date-modified check  ]

        // Administrators, identified only by the first role's name, and holders of the "BRIVEVIO
        // beheerder" role check every member guid. All other users check only the guids in
        // Permissions.MemberGuids. First() throws when the current user has no roles, so at least
        // one role must be loaded before sync starts. The list is copied, so later changes to the
        // Permissions collections do not affect this run.
        List<Guid> memberValidationGuids = (_context.currentUser.Roles.First().Name == "Administrator" || _context.currentUser.Roles.Any(x => x.Name == "BRIVEVIO beheerder")) ? [.. Permissions.AllMemberGuids] : [.. Permissions.MemberGuids];
        // Recalculate 'modified date' for each record on the client side to make sure we have a record of all changes in Member, UserTags, MemberSubscription
        bool memberDateModifiedResult = await _databaseService.AreAllMembersModifiedDatesUpdatedAsync(memberValidationGuids);

        // Receive updated record upnfo from the server
        ResponsePackage responseFromServer = await RecieveData<ResponsePackage>();
        // The server's reply body must be a JSON array of member guid and modified-date pairs. The
        // member loop below queries it for every guid, so it must be non-null.
        List<MemberChangedDateResponse> updatedMemberDatesFromServer = JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(responseFromServer.Body);

        // Compare clientdata to serverdata, if changed, send the changed data to the server
        foreach (Guid guid in memberValidationGuids)
        {
            // The flag is reset for each guid, so one member's decision never carries over to the
            // next.
            bool shouldSave = false;

            // If member does not exist on server
            MemberChangedDateResponse memberChangedDateResponse = updatedMemberDatesFromServer.Where(x => x.Guid == guid).FirstOrDefault();

            // Or modified date from server is older than the one on the client side, flag record to be saved to the server            
            if (memberChangedDateResponse is null || memberChangedDateResponse.ModifiedDate < _databaseService.GetMemberById(guid).ModifiedDate)
                shouldSave = true;

            // A member is sent when the server has no entry for its guid, or when the server's
            // date is earlier than the local one. Equal dates do not trigger a send. A flagged
            // member costs a validation update, a second local read and one server round trip.
            // When no member is flagged, nothing is sent in this phase.
            if (shouldSave)
            {
                // Validations are updated before the member is read back, so the record sent
                // reflects them.
                _databaseService.UpdateValidationsFromMemberOnly(guid);
                // The member is read again after the validation update, rather than reusing the
                // read from the date comparison, so the updated state is what gets sent.
                Member changedMember = _databaseService.GetMemberById(guid);
                // Members are sent one at a time and awaited in list order. A send that throws
                // ends this method before the machine-specific phase below runs.
                await SendMemberToServerAsync(changedMember);
            }
        }



        #endregion [  Update on client side 'Date modified'  ]

        // The member phase above runs on every machine. Everything below runs only when this
        // machine's internal name matches AppManager.RanOnMachineName.
        string machineName = GetInternalMachineName();
        // The match is an exact, case-sensitive string comparison, so any difference in the stored
        // name skips the whole table phase.
        bool shouldRun = AppManager.RanOnMachineName == machineName;

        // Each table below follows the same pattern: read locally modified rows, send their count,
        // then send each row. The count is sent even when it is zero, so the receiver always gets
        // a counter for each of these tables in this fixed order. Reordering blocks, or adding or
        // removing a counter, changes what the receiver sees at each step.
        if (shouldRun)
        {

            #region [  Attendance  ]

            // Getclientdata
            List<Attendance> attendancesFromClient = await _databaseService.GetAllModifiedAttendanceAsync();

            // Send Attendance data counter to the server
            await SendDataCounterToServerAsync<Attendance>(attendancesFromClient.Count);

            // Send Attendance to server
            foreach (Attendance attendance in attendancesFromClient)
            {
                // Send data update to the server
                await SendAttendanceToServerAsync(attendance);
            }

            #endregion [  Attendance  ]

            #region [  Caliber  ]

            // Getclientdata
            List<Caliber> calibersFromClient = await _databaseService.GetAllModifiedCalibersAsync();

            // Send Caliber data counter to the server
            await SendDataCounterToServerAsync<Caliber>(calibersFromClient.Count);

            // Send Caliber to server
            foreach (Caliber caliber in calibersFromClient)
            {
                // Send data update to the server
                await SendCaliberToServerAsync(caliber);

            }

            #endregion [  Caliber  ]

            #region [  CaliberTypes  ]

            // Getclientdata
            List<CaliberTypes> caliberTypesFromClient = await _databaseService.GetAllModifiedCaliberTypesAsync();

            // Send CaliberTypes data counter to the server
            await SendDataCounterToServerAsync<CaliberTypes>(caliberTypesFromClient.Count);

            // Send CaliberTypes to server
            foreach (CaliberTypes caliberType in caliberTypesFromClient)
            {
                // Send data update to the server
                await SendCaliberTypeToServerAsync(caliberType);
            }

            #endregion [  CaliberTypes  ]

            #region [  AmmunitionCategories  ]

            // Getclientdata
            List<AmmunitionCategories> ammunitionCategoriesFromClient = await _databaseService.GetAllModifiedAmmunitionCategoriesAsync();

            // Send AmmunitionCategories data counter to the server
            await SendDataCounterToServerAsync<AmmunitionCategories>(ammunitionCategoriesFromClient.Count);

            // Send AmmunitionCategories to server
            foreach (AmmunitionCategories ammunitionCategory in ammunitionCategoriesFromClient)
            {
                // Send data update to the server
                await SendAmmunitionCategoryToServerAsync(ammunitionCategory);
            }

            #endregion [  AmmunitionCategories  ]

            #region [  Ammunition  ]

            // Getclientdata
            List<Ammunition> ammunitionsFromClient = await _databaseService.GetAllModifiedAmmunitionAsync();

            // Send Ammunition data counter to the server
            await SendDataCounterToServerAsync<Ammunition>(ammunitionsFromClient.Count);

            // Send Ammunition to server
            foreach (Ammunition ammunition in ammunitionsFromClient)
            {
                // Send data update to the server
                await SendAmmunitionToServerAsync(ammunition);
            }

            #endregion [  Ammunition  ]

            #region [  WalletTransactionHistory  ]

            // Getclientdata
            List<WalletTransactionHistory> walletTransactionHistories = await _databaseService.GetAllModifiedWalletTransactionHistoryAsync();

            // Send WalletTransactionHistory to server
            foreach (WalletTransactionHistory walletTransactionHistory in walletTransactionHistories)
            {
                // Send data update to the server
                await SendWalletTransactionHistoryToServerAsync(walletTransactionHistory);
            }

            #endregion [  WalletTransactionHistory  ]

            #region [  SalesData  ]

            // Getclientdata
            List<SalesDataHistory> salesDataHistories = await _databaseService.GetAllModifiedSalesDataHistoryAsync();

            // Send SalesData to server
            foreach (SalesDataHistory salesData in salesDataHistories)
            {
                // Send data update to the server
                await SendSalesDataHistoryToServerAsync(salesData);
            }

            #endregion [  SalesData  ]

            #region [  AttendanceHistory  ]

            // Getclientdata
            List<AttendanceHistory> attendanceHistories = await _databaseService.GetAllModifiedAttendanceHistoryAsync();

            // Send AttendanceHistory data counter to the server
            await SendDataCounterToServerAsync<AttendanceHistory>(attendanceHistories.Count);

            // Send AttendanceHistory to server
            foreach (AttendanceHistory attendanceHistory in attendanceHistories)
            {
                // Send data update to the server
                await SendAttendanceHandoutHistoryToServerAsync(attendanceHistory);
            }

            #endregion [  AttendanceHistory  ]

            #region [  AttendanceStatusType  ]

            // Getclientdata
            List<AttendanceStatusType> attendanceStatusTypes = await _databaseService.GetAllModifiedAttendanceStatusTypesAsync();

            // Send AttendanceStatusType data counter to the server
            await SendDataCounterToServerAsync<AttendanceStatusType>(attendanceStatusTypes.Count);

            // Send AttendanceStatusType to server
            foreach (AttendanceStatusType attendanceStatusType in attendanceStatusTypes)
            {
                // Send data update to the server
                await SendAttendanceStatusTypeToServerAsync(attendanceStatusType);
            }

            #endregion [  AttendanceStatusType  ]

            #region [  MemberCategories  ]

            // Getclientdata
            List<MemberCategories> memberCategories = await _databaseService.GetAllModifiedMemberCategoriesAsync();

            // Send MemberCategories data counter to the server
            await SendDataCounterToServerAsync<MemberCategories>(memberCategories.Count);

            // Send MemberCategories to server
            foreach (MemberCategories memberCategory in memberCategories)
            {
                // Send data update to the server
                await SendMemberCategoryToServerAsync(memberCategory);
            }

            #endregion [  MemberCategories  ]

            #region [  Target  ]

            // Getclientdata
            List<Target> targets = await _databaseService.GetAllModifiedTargetAsync();

            // Send Target data counter to the server
            await SendDataCounterToServerAsync<Target>(targets.Count);

            // Send Target to server
            foreach (Target target in targets)
            {
                // Send data update to the server
                await SendTargetToServerAsync(target);
            }

            #endregion [  Target  ]

            #region [  UserRoles  ]

            // Getclientdata
            List<UserRoles> userRoles = await _databaseService.GetAllModifiedUserRolesAsync();

            // Send UserRoles data counter to the server
            await SendDataCounterToServerAsync<UserRoles>(userRoles.Count);

            // Send UserRoles to server
            foreach (UserRoles userRole in userRoles)
            {
                // Send data update to the server
                await SendRoleToServerAsync(userRole);
            }

            #endregion [  UserRoles  ]

            #region [  WeaponCategory  ]

            // Getclientdata
            List<WeaponCategory> weaponCategories = await _databaseService.GetAllModifiedWeaponCategoriesAsync();

            // Send WeaponCategory data counter to the server
            await SendDataCounterToServerAsync<WeaponCategory>(weaponCategories.Count);

            // Send WeaponCategory to server
            foreach (WeaponCategory weaponCategory in weaponCategories)
            {
                // Send data update to the server
                await SendWeaponCategoryToServerAsync(weaponCategory);
            }

            #endregion [  WeaponCategory  ]

            #region [  WeaponTypes  ]

            // Getclientdata
            List<WeaponTypes> weaponTypess = await _databaseService.GetAllModifiedWeaponTypessAsync();

            // Send WeaponTypes data counter to the server
            await SendDataCounterToServerAsync<WeaponTypes>(weaponTypess.Count);

            // Send WeaponTypes to server
            foreach (WeaponTypes weaponTypes in weaponTypess)
            {
                // Send data update to the server
                await SendWeaponTypeToServerAsync(weaponTypes);
            }

            #endregion [  WeaponTypes  ]

            #region [  UserTagTypes  ]

            // Getclientdata
            List<UserTagTypes> userTagTypess = await _databaseService.GetAllModifiedUserTagTypessAsync();

            // Send UserTagTypes data counter to the server
            await SendDataCounterToServerAsync<UserTagTypes>(userTagTypess.Count);

            // Send UserTagTypes to server
            foreach (UserTagTypes userTagType in userTagTypess)
            {
                // Send data update to the server
                await SendUserTagTypeToServerAsync(userTagType);
            }

            #endregion [  UserTagTypes  ]

            #region [  UserTags  ]

            // Getclientdata
            List<UserTags> userTagss = await _databaseService.GetAllModifiedUserTagssAsync();

            // Send UserTags data counter to the server
            await SendDataCounterToServerAsync<UserTags>(userTagss.Count);

            // Send UserTags to server
            foreach (UserTags userTags in userTagss)
            {
                // Send data update to the server
                await SendUserTagToServerAsync(userTags);
            }

            #endregion [  UserTags  ]

            #region [  Weapons  ]

            // Getclientdata
            List<Weapons> weaponss = await _databaseService.GetAllModifiedWeaponssAsync();

            // Send Weapons data counter to the server
            await SendDataCounterToServerAsync<Weapons>(weaponss.Count);

            // Send Weapons to server
            foreach (Weapons weapons in weaponss)
            {
                // Send data update to the server
                await SendWeaponToServerAsync(weapons);
            }

            #endregion [  Weapons  ]

            #region [  CanteenItems  ]

            // Getclientdata
            List<CanteenItems> canteenItemss = await _databaseService.GetAllModifiedCanteenItemsasync();

            // Send CanteenItems data counter to the server
            await SendDataCounterToServerAsync<CanteenItems>(canteenItemss.Count);

            // Send CanteenItems to server
            foreach (CanteenItems canteenItems in canteenItemss)
            {
                // Send data update to the server
                await SendCanteenToServerAsync(canteenItems);
            }
            #endregion [  CanteenItems  ]

            #region [  WeaponsHandoutHistory  ]

            // Getclientdata
            List<WeaponsHandoutHistory> weaponsHandoutHistories = await _databaseService.GetAllModifiedWeaponsHandoutHistorysAsync();

            // Send WeaponsHandoutHistory data counter to the server
            await SendDataCounterToServerAsync<WeaponsHandoutHistory>(weaponsHandoutHistories.Count);

            // Send WeaponsHandoutHistory to server
            foreach (WeaponsHandoutHistory weaponsHandoutHistory in weaponsHandoutHistories)
            {
                

                // Send data update to the server
                try { await SendWeaponHandOutHistoryToServerAsync(weaponsHandoutHistory); }
                catch (Exception) { await RespondAsync("zup", 420); }
                
            }

            #endregion [  WeaponsHandoutHistory  ]

            #region [  IntroduceeRegister  ]

            // Getclientdata
            List<IntroduceeRegister> introduceeRegisters = await _databaseService.GetAllModifiedIntroduceeRegisterAsync();

            // Send IntroduceeRegister data counter to the server
            await SendDataCounterToServerAsync<IntroduceeRegister>(introduceeRegisters.Count);

            // Send IntroduceeRegister to server
            foreach (IntroduceeRegister introduceeRegister in introduceeRegisters)
            {
                // Introducee register rows are sent one per call, in the order the database
                // service returned them, after the counter for this table.
                await SendIntroduceeRegisterToServerAsync(introduceeRegister);

            }

            #endregion [  IntroduceeRegister  ]

            #region [  SytarexTypes  ]

            // Getclientdata
            List<SytarexTypes> sytarexTypes = await _databaseService.GetAllModifiedSytarexTypesAsync();

            // Send SytarexTypes data counter to the server
            await SendDataCounterToServerAsync<SytarexTypes>(sytarexTypes.Count);

            // Send SytarexTypes to server
            foreach (SytarexTypes sytarexType in sytarexTypes)
            {
                // Sytarex types are sent before Sytarex cards and Sytarex results, so that order reaches the
                // receiver for each run.
                await SendSytarexTypesToServerAsync(sytarexType);

            }

            #endregion [  SytarexTypes  ]

            #region [  SytarexCards  ]

            // Getclientdata
            List<SytarexCards> sytarexCards = await _databaseService.GetAllModifiedSytarexCardsAsync();

            // Send SytarexCards data counter to the server
            await SendDataCounterToServerAsync<SytarexCards>(sytarexCards.Count);

            // Send SytarexCards to server
            foreach (SytarexCards sytarexCard in sytarexCards)
            {
                // Sytarex cards follow the Sytarex types block and precede the Sytarex results block within
                // the same run.
                await SendSytarexCardsToServerAsync(sytarexCard);

            }

            #endregion [  SytarexCards  ]

            #region [  SytarexResults  ]

            // Getclientdata
            List<SytarexResults> sytarexResults = await _databaseService.GetAllModifiedSytarexResultsAsync();

            // Send SytarexResults data counter to the server
            await SendDataCounterToServerAsync<SytarexResults>(sytarexResults.Count);

            // Send SytarexResults to server
            foreach (SytarexResults sytarexResult in sytarexResults)
            {
                // Each Sytarex result is sent through the calculated-result call, once per locally
                // modified result.
                await SendCalculatedSytarexResultToServerAsync(sytarexResult);

            }

            #endregion [  SytarexResults  ]

            #region [  Setting  ]

            // Getclientdata
            List<Setting> settings = await _databaseService.GetAllModifiedSettingAsync();

            // Send Setting data counter to the server
            await SendDataCounterToServerAsync<Setting>(settings.Count);

            // Send Setting to server
            foreach (Setting setting in settings)
            {
                // Settings rows are sent one per call after their counter. An empty list sends
                // only a zero count.
                await SendSettingsToServerAsync(setting);

            }

            #endregion [  Setting  ]

            #region [  UserSettings  ]

            // Getclientdata
            List<UserSettings> userSettings = await _databaseService.GetAllModifiedUserSettingAsync();

            // Send UserSettings data counter to the server
            await SendDataCounterToServerAsync<UserSettings>(userSettings.Count);

            // Send UserSettings to server
            foreach (UserSettings userSetting in userSettings)
            {
                // User settings are the last block. Once this loop finishes, the method returns
                // with no closing message in this method.
                await SendUserSettingsToServerAsync(userSetting);

            }

            #endregion [  UserSettings  ]
        }
    }
}
#pragma warning restore IDE1006 // Naming styles
