/*
 * Pulls server-side changes over one TCP connection and writes them into the local data stores,
 * reporting progress along the way. DeltaSyncAsync first asks for changed members and compares
 * each server modify date with the local last-modified date; it fetches only the newer members
 * and, where the stored record turns out newer, their activity logs. It then requests a fixed
 * sequence of named tables, saves each through the matching store, saves several of the returned
 * lists a second time item by item, and sends ALL_OK. Progress is shared through
 * MainApp.SyncProgressPctg and MainApp.MinorSyncProgress and pushed to the optional parent
 * observer. Every write is followed by exactly the reads the server answers with, so adding,
 * removing or reordering a step desynchronises the stream.
 */
using System.Text;
using System.Net.Sockets;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

/// <summary>
/// The Delta Sync client. Call DeltaSyncAsync to fetch all new info from the server.
/// </summary>
class DeltaSyncClient(SyncObservable? parentObj) : SyncClient(parentObj), IClient
{
    /// <summary>
    /// addTextToUI gates the step-by-step messages sent to the parent observer, the final success
    /// notification, and which error text each catch block shows. The handout-history messages near
    /// the end are posted even when it is false. The method returns no result: success leaves
    /// MainApp.LastServerSync updated, and failure sets MainApp.CommunicationError.
    /// </summary>
    public async Task DeltaSyncAsync(bool addTextToUI = true)
    {
        // The three catch blocks below differ only in their log and notification texts; each one
        // sets CommunicationError, clears IsDeltaSyncing, calls updateError and returns. The
        // finally block runs on every exit, including the early returns inside this try.
        try
        {
            using TcpClient socket = new();
            try
            {
                // A connect failure is handled here rather than by the outer catches, so it only
                // reports to the UI, calls updateError and returns. It leaves
                // MainApp.CommunicationError and IsDeltaSyncing untouched.
                await socket.ConnectAsync(dbSettings.ServerIpAddress, Constants.BRIVEVIO_SHARE_PORT);
            }
            catch (Exception)
            {
                if (addTextToUI)
                    parentObj?.addTextToUI("Delta sync is aangebrooken. Forceer de server om opnieuw te syncen.");

                parentObj?.updateError();
                return;
            }

            NetworkStream stream = socket.GetStream();
            // The first exchange doubles as the authentication check. A null reply makes the
            // client call sendAuthenticationMessage and return without setting any error flag.
            string lastRequest = "GET_CHANGED_USERS";
            await writeStringAsync(stream, lastRequest);
            string? authenticationResult = await readStringAsync(stream);
            if (authenticationResult == null)
            {
                sendAuthenticationMessage();
                return;
            }
            // The same command is written again; the reply to this second write is the JSON list
            // of changed members.
            await writeStringAsync(stream, "GET_CHANGED_USERS");

            string itemsRead = await readStringAsync(stream, 0);
            // A null deserialisation result becomes an empty list, so the member loop is skipped
            // and the sync moves straight on to the tables.
            List<MemberChangedDateResponse> membersChanged = JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(itemsRead) ?? [];

            if (addTextToUI)
                parentObj?.addTextToUI($"{membersChanged.Count} wijzigingen");
            foreach (MemberChangedDateResponse m in membersChanged)
            {

                if (addTextToUI)
                    parentObj?.addTextToUI($"Wijziging in member {m.MemberNumber}");

                // A member that is missing locally gets DateTime.MinValue, so CompareTo returns a
                // negative number for any real server date and the record is fetched. An equal
                // local date returns 0 and the member is skipped, with no GET_USER sent for it.
                bool memberExists = await userData.DoesMemberExistAsync(m.MemberNumber);
                DateTime dbDate = memberExists ? await userData.getMemberLastModifiedAsync(m.MemberNumber) : DateTime.MinValue;
                if (dbDate.CompareTo(m.ModifyDate) < 0)
                {
                    // GET_USER is followed by the member number as a string. The server answers
                    // with two strings: the first is read and discarded, and the second is the
                    // member JSON.
                    await writeStringAsync(stream, "GET_USER");
                    lastRequest = "GET_USER";
                    await writeStringAsync(stream, m.MemberNumber.ToString());

                    if (addTextToUI)
                        parentObj?.addTextToUI($"Wijziging daadwerkelijk opgehaald voor member {m.MemberNumber}");

                    await readStringAsync(stream, 0);
                    itemsRead = await readStringAsync(stream, 0);
                    // A null member throws here. The general catch then aborts the whole sync,
                    // including every table step that follows.
                    MemberResponse memberResponse = JsonConvert.DeserializeObject<MemberResponse>(itemsRead) ?? throw new Exception("Deserialized to NULL ! [EU4WYHRNVYWY]");
                    if (addTextToUI)
                        parentObj?.addTextToUI($"Deserialized.");

                    // The value is set to 30 and then raised by 15 for each fetched member, so it
                    // shows 45 after each member rather than accumulating. Two fetched members
                    // give 30, 45, 30, 45, and the value is overwritten with 65 after the loop.
                    MainApp.SyncProgressPctg = 30;

                    // Activity logs are requested only when AddOrChangeMemberAsync reports the
                    // record as newer. Otherwise the loop goes to the next member without any
                    // further exchange for this one.
                    IsNewerRecordResponse isNewerRecordResponse = await userData.AddOrChangeMemberAsync(memberResponse);

                    if (isNewerRecordResponse.IsNewerRecord)
                    {
                        // The command goes out without a member number, right after the member
                        // reply. As with GET_USER, one string is read and discarded before the
                        // JSON list.
                        await writeStringAsync(stream, "GET_USER_ACTIVITY_LOGS");

                        if (addTextToUI)
                            parentObj?.addTextToUI($"Daadwerkelijk activity logs opgehaald voor member {m.MemberNumber}");

                        await readStringAsync(stream, 0);
                        itemsRead = await readStringAsync(stream, 0);
                        List<Attendance> memberAttendances = JsonConvert.DeserializeObject<List<Attendance>>(itemsRead) ?? throw new Exception("Deserialized to NULL 2");

                        if (addTextToUI)
                            parentObj?.addTextToUI($"Deserialized activity logs.");

                        // Each log is replayed with isCommingFromServer set. Any result other than
                        // SUCCESS throws and ends the sync through the general catch, so a single
                        // bad entry stops all later members and tables.
                        foreach (Attendance a in memberAttendances)
                        {
                            if (a.LogIn)
                            {
                                var loginResult = await userData.LogMemberInAsync(m.MemberNumber, null, isCommingFromServer: true, loginDateTime: a.LogInDateTime);
                                if (loginResult != LoginResult.SUCCESS)
                                    throw new Exception("[BrivevioShareClient] UNEXPECTED Error signing in during sync" + a.LogInDateTime);
                            }
                            else
                            {
                                // The logout passes the entry's LogInDateTime as logoutDateTime,
                                // together with the entry's ClubId.
                                var logoutResult = await userData.LogMemberOutAsync(m.MemberNumber, isCommingFromServer: true, logoutDateTime: a.LogInDateTime, clubId: a.ClubId);
                                if (logoutResult != LogoutResult.SUCCESS)
                                    throw new Exception("[BrivevioShareClient] UNEXPECTED Error signing out during sync" + a.LogInDateTime);
                            }

                            if (addTextToUI)
                                parentObj?.addTextToUI($"Logged in or out {m.MemberNumber}");
                        }
                    }

                    MainApp.SyncProgressPctg += 15;
                }
            }
            // The member phase is over: minor progress restarts at 0, and the major bar is pinned
            // at 65 regardless of how many members were processed.
            MainApp.MinorSyncProgress = 0;
            MainApp.SyncProgressPctg = 65;
            parentObj?.updateProgress();

            // This command is framed by hand as a 4-byte length followed by the ASCII bytes, with
            // the length from BitConverter in the platform's byte order. For this 18-character
            // command the prefix encodes 18.
            byte[] bytes = Encoding.ASCII.GetBytes("GET_CHANGED_TABLES");
            await stream.WriteAsync(BitConverter.GetBytes((uint)bytes.Length));
            await stream.WriteAsync(bytes);
            lastRequest = "GET_CHANGED_TABLES";

            itemsRead = await readStringAsync(stream);
            // The deserialised result serves as a container; the lists saved below are copied into
            // its properties before the second save pass.
            ChangedTableResult tableResultData = JsonConvert.DeserializeObject<ChangedTableResult>(itemsRead) ?? throw new Exception("Deserialized to null [WQRVRWQVRQQ]");

            MainApp.MinorSyncProgress = 0;
            MainApp.SyncProgressPctg = 67;
            parentObj?.updateProgress();

            // When throwExceptionIfAsked is set and throwOnWhichCommand equals this label, an
            // exception is thrown at this point to drive the general catch. The later checks with
            // other labels do the same at their own positions in the sequence.
            if (throwExceptionIfAsked && throwOnWhichCommand == "requestStart2")
            {
                if (addTextToUI)
                    parentObj?.addTextToUI("Error thrown!");
                throw new Exception("EXCEPTION IN COMMUNICATION");
            }

            // Each table step has the same shape: GET_CHANGED_TABLE, then the table name, then one
            // read of JSON. Null JSON is replaced with an empty list before the store saves it,
            // and the store's returned list may be null.
            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "UserRoles");
            itemsRead = await readStringAsync(stream);
            List<UserRoles>? userRoles = await userData.SaveUserRolesAsync(JsonConvert.DeserializeObject<List<UserRoles>>(itemsRead) ?? [], addTextToUI);
            MainApp.MinorSyncProgress = 10;
            parentObj?.updateProgress();

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "Target");
            itemsRead = await readStringAsync(stream);
            List<Target>? targethits = await rangeData.SaveTargetsAsync(JsonConvert.DeserializeObject<List<Target>>(itemsRead) ?? [], addTextToUI);
            MainApp.MinorSyncProgress = 20;
            parentObj?.updateProgress();

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "MemberCategories");
            itemsRead = await readStringAsync(stream);
            List<MemberCategories>? memberCategories = await calibersData.SaveMemberCategoriesAsync(JsonConvert.DeserializeObject<List<MemberCategories>>(itemsRead) ?? [], addTextToUI);
            MainApp.MinorSyncProgress = 25;
            parentObj?.updateProgress();

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "Attendance");
            itemsRead = await readStringAsync(stream);
            List<AttendanceHistory>? attendances = await calibersData.SaveAttendancesAsync(JsonConvert.DeserializeObject<List<AttendanceHistory>>(itemsRead) ?? [], addTextToUI);
            // Only a non-null save result clears attendance from the clubs and replays every
            // record as a login or logout. Unlike the member loop, the replay results are not
            // checked, so failures here do not stop the sync.
            if (attendances != null)
            {
                await breakdownData.RemoveAllAttendanceFromClubsAsync();
                foreach (AttendanceHistory a in attendances)
                {
                    if (a.LogIn)
                        await userData.LogMemberInAsync(a.MemberNumber, null, isCommingFromServer: true, loginDateTime: a.LogInDateTime);
                    else
                        await userData.LogMemberOutAsync(a.MemberNumber, isCommingFromServer: true, logoutDateTime: a.LogInDateTime, clubId: a.ClubId);
                }
            }

            MainApp.MinorSyncProgress = 30;
            parentObj?.updateProgress();

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "AttendanceStatusTypes");
            itemsRead = await readStringAsync(stream);
            List<AttendanceStatusType>? attendanceStatusTypes = await calibersData.SaveAttendanceStatusTypesAsync(JsonConvert.DeserializeObject<List<AttendanceStatusType>>(itemsRead) ?? [], addTextToUI);
            MainApp.MinorSyncProgress = 35;
            parentObj?.updateProgress();

            if (throwExceptionIfAsked && throwOnWhichCommand == "requestEndData3")
            {
                if (addTextToUI)
                    parentObj?.addTextToUI("Error thrown!");
                throw new Exception("EXCEPTION IN COMMUNICATION");
            }

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "Caliber");
            itemsRead = await readStringAsync(stream);


            // No MinorSyncProgress update follows the Caliber step; the value moves from 35 to 40
            // only after CaliberTypes.
            List<Caliber>? calibers = await calibersData.SaveCalibersAsync(JsonConvert.DeserializeObject<List<Caliber>>(itemsRead) ?? [], addTextToUI);

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "CaliberTypes");
            itemsRead = await readStringAsync(stream);
            List<CaliberTypes>? caliberTypes = await calibersData.SaveCaliberTypesAsync(JsonConvert.DeserializeObject<List<CaliberTypes>>(itemsRead) ?? [], addTextToUI);
            MainApp.MinorSyncProgress = 40;
            parentObj?.updateProgress();

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "AmmunitionCategories");
            itemsRead = await readStringAsync(stream);
            List<AmmunitionCategories>? ammunitionCategories = await calibersData.SaveAmmunitionCategoriesAsync(JsonConvert.DeserializeObject<List<AmmunitionCategories>>(itemsRead) ?? [], addTextToUI);
            MainApp.MinorSyncProgress = 50;
            parentObj?.updateProgress();

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "WeaponCategory");
            itemsRead = await readStringAsync(stream);
            List<WeaponCategory>? weaponCategories = await weaponStore.SaveWeaponCategoriesAsync(JsonConvert.DeserializeObject<List<WeaponCategory>>(itemsRead) ?? [], addTextToUI);
            MainApp.MinorSyncProgress = 55;
            parentObj?.updateProgress();

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "WeaponTypes");
            itemsRead = await readStringAsync(stream);
            List<WeaponTypes>? weaponTypes = await weaponStore.SaveWeaponTypesAsync(JsonConvert.DeserializeObject<List<WeaponTypes>>(itemsRead) ?? [], addTextToUI);
            MainApp.MinorSyncProgress = 60;
            parentObj?.updateProgress();

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "UserTagTypes");
            itemsRead = await readStringAsync(stream);
            // The user tag types and user tags are saved without the addTextToUI argument, and
            // their results are used directly as non-nullable lists.
            List<UserTagTypes> userTagTypes = await userData.SaveUserTagTypesAsync(JsonConvert.DeserializeObject<List<UserTagTypes>>(itemsRead) ?? []);
            MainApp.MinorSyncProgress = 65;
            parentObj?.updateProgress();

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "UserTags");
            itemsRead = await readStringAsync(stream);
            List<UserTags> userTags = await userData.SaveUserTagsAsync(JsonConvert.DeserializeObject<List<UserTags>>(itemsRead) ?? []);
            MainApp.MinorSyncProgress = 70;
            parentObj?.updateProgress();

            if (throwExceptionIfAsked && throwOnWhichCommand == "requestEndData4")
            {
                if (addTextToUI)
                    parentObj?.addTextToUI("Error thrown!");
                throw new Exception("EXCEPTION IN COMMUNICATION");
            }

            // Weapons are requested with their own command and no table name. A failed save is
            // logged and waited on, then the loop continues with the next weapon, so one bad
            // weapon does not abort the sync.
            await writeStringAsync(stream, "GET_CHANGED_WEAPONS");
            lastRequest = "GET_CHANGED_WEAPONS";
            itemsRead = await readStringAsync(stream);
            List<Weapons> weapons = JsonConvert.DeserializeObject<List<Weapons>>(itemsRead) ?? [];
            foreach (Weapons weapon in weapons)
            {
                // The save here passes true as its second argument; the later pass over the same
                // weapons calls SaveWeaponAsync without it.
                SaveWeaponResponse response = await weaponStore.SaveWeaponAsync(weapon, true);
                if (response.Result != DbCrudResult.SUCCESS)
                    MainApp.LogExceptionAsync(new Exception("Failed to insert weapon: " + response.ResultString + ";in sync." + weapon.SaveToJson() + ";")).Wait();
                if (addTextToUI)
                    parentObj?.addTextToUI("Save weapon" + weapon.Id);
            }

            MainApp.MinorSyncProgress = 75;
            parentObj?.updateProgress();

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "CanteenItem");
            itemsRead = await readStringAsync(stream);
            List<CanteenItems>? canteenItems = await breakdownData.SaveCanteenItemsAsync(JsonConvert.DeserializeObject<List<CanteenItems>>(itemsRead) ?? [], addTextToUI);
            MainApp.MinorSyncProgress = 80;
            parentObj?.updateProgress();

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "WalletHistory");
            itemsRead = await readStringAsync(stream);
            List<WalletTransactionHistory>? walletHistory = await userData.SaveWalletHistoriesAsync(JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(itemsRead) ?? [], addTextToUI);
            MainApp.MinorSyncProgress = 85;
            parentObj?.updateProgress();

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "SalesData");
            itemsRead = await readStringAsync(stream);
            List<SalesDataHistory>? salesData = await breakdownData.SaveSalesDataAsync(JsonConvert.DeserializeObject<List<SalesDataHistory>>(itemsRead) ?? [], addTextToUI);
            MainApp.MinorSyncProgress = 90;
            parentObj?.updateProgress();

            if (throwExceptionIfAsked && throwOnWhichCommand == "requestEndData5")
            {
                if (addTextToUI)
                    parentObj?.addTextToUI("Error thrown!");
                throw new Exception("EXCEPTION IN COMMUNICATION");
            }

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "WeaponsHandoutHistories");
            itemsRead = await readStringAsync(stream);
            // Handout histories are not passed through a bulk save. Each one is created
            // individually and announced to the observer regardless of addTextToUI.
            List<WeaponsHandoutHistory> weaponsHandoutHistories = JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>(itemsRead) ?? [];
            foreach (WeaponsHandoutHistory weaponHandoutHistory in weaponsHandoutHistories)
            {
                await weaponStore.CreateWeaponHandoutHistoryFromDataAsync(weaponHandoutHistory);
                parentObj?.addTextToUI($"Wapenuitgifte sync'd: {weaponHandoutHistory.Id}");
            }
            MainApp.MinorSyncProgress = 95;
            parentObj?.updateProgress();

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "IntroduceeRegisters");
            itemsRead = await readStringAsync(stream);
            List<IntroduceeRegister> introduceeRegister = await userData.SaveIntroduceeRegistersAsync(JsonConvert.DeserializeObject<List<IntroduceeRegister>>(itemsRead) ?? [], addTextToUI);
            // After reaching 100 here, MinorSyncProgress starts again at 5 for the remaining
            // tables and ends at 30, the last value it is given.
            MainApp.MinorSyncProgress = 100;
            parentObj?.updateProgress();

            if (throwExceptionIfAsked && throwOnWhichCommand == "requestEndData6")
            {
                if (addTextToUI)
                    parentObj?.addTextToUI("Error thrown!");
                throw new Exception("EXCEPTION IN COMMUNICATION");
            }

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "SytarexTypes");
            itemsRead = await readStringAsync(stream);
            List<SytarexTypes>? sytarexTypes = await calibersData.SaveSytarexTypesAsync(JsonConvert.DeserializeObject<List<SytarexTypes>>(itemsRead) ?? [], addTextToUI);
            MainApp.MinorSyncProgress = 5;
            parentObj?.updateProgress();

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "SytarexCards");
            itemsRead = await readStringAsync(stream);
            List<SytarexCards>? sytarexCards = await calibersData.SaveSytarexCardsAsync(JsonConvert.DeserializeObject<List<SytarexCards>>(itemsRead) ?? [], addTextToUI);
            MainApp.MinorSyncProgress = 10;
            parentObj?.updateProgress();

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "SytarexResults");
            itemsRead = await readStringAsync(stream);
            List<SytarexResults>? sytarexResults = await calibersData.SaveSytarexResultsAsync(JsonConvert.DeserializeObject<List<SytarexResults>>(itemsRead) ?? [], addTextToUI);
            MainApp.MinorSyncProgress = 15;
            parentObj?.updateProgress();

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "Settings");
            itemsRead = await readStringAsync(stream);
            // Settings and user settings are saved through MainApp.UserDataAsync rather than the
            // userData store used elsewhere.
            List<Setting>? settings = await MainApp.UserDataAsync.SaveSettingsAsync(JsonConvert.DeserializeObject<List<Setting>>(itemsRead) ?? [], addTextToUI);
            MainApp.MinorSyncProgress = 20;
            parentObj?.updateProgress();

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "UserSettings");
            itemsRead = await readStringAsync(stream);
            List<UserSettings>? userSettings = await MainApp.UserDataAsync.SaveUserSettingsAsync(JsonConvert.DeserializeObject<List<UserSettings>>(itemsRead) ?? [], addTextToUI);
            MainApp.MinorSyncProgress = 30;
            parentObj?.updateProgress();

            if (throwExceptionIfAsked && throwOnWhichCommand == "requestEndData7")
            {
                if (addTextToUI)
                    parentObj?.addTextToUI("Error thrown!");
                throw new Exception("EXCEPTION IN COMMUNICATION");
            }

            await writeStringAsync(stream, "GET_CHANGED_TABLE");
            lastRequest = "GET_CHANGED_TABLE";
            await writeStringAsync(stream, "Ammunition");
            itemsRead = await readStringAsync(stream);
            List<Ammunition>? ammunitions = await calibersData.SaveAmmunitionAsync(JsonConvert.DeserializeObject<List<Ammunition>>(itemsRead) ?? [], addTextToUI);

            // The container's lists are filled from the save results, with null results turned
            // into empty lists. Weapons and handout histories come from the deserialised lists
            // themselves, because their per-item saves return no list.
            tableResultData.UserRoles = userRoles ?? [];
            tableResultData.Targets = targethits ?? [];
            tableResultData.MemberCategories = memberCategories ?? [];
            tableResultData.Attendances = attendances ?? [];
            tableResultData.AttendanceStatusTypes = attendanceStatusTypes ?? [];
            tableResultData.Calibers = calibers ?? [];
            tableResultData.CaliberTypes = caliberTypes ?? [];
            tableResultData.AmmunitionCategories = ammunitionCategories ?? []; ;
            tableResultData.WeaponCategories = weaponCategories ?? [];
            tableResultData.WeaponTypes = weaponTypes ?? [];
            tableResultData.UserTagTypes = userTagTypes ?? [];
            tableResultData.UserTag = userTags ?? [];
            tableResultData.Weapons = weapons;
            tableResultData.CanteenItems = canteenItems ?? []; ;
            tableResultData.WalletHistory = walletHistory ?? [];
            tableResultData.SalesData = salesData ?? [];
            tableResultData.WeaponsHandoutHistory = weaponsHandoutHistories;
            tableResultData.IntroduceeRegisters = introduceeRegister ?? [];
            tableResultData.SytarexTypes = sytarexTypes ?? [];
            tableResultData.SytarexCards = sytarexCards ?? [];
            tableResultData.SytarexResults = sytarexResults ?? [];
            tableResultData.Settings = settings ?? [];
            tableResultData.UserSettings = userSettings ?? [];
            tableResultData.Ammunitions = ammunitions ?? [];

            List<PrinoVex.Database.Models.Attendance> attendance = await userData.GetAttendancesAsync();

            // Second pass: each item of several lists is saved again one at a time through the
            // singular save methods, in this order: canteen items, roles, calibers, caliber types,
            // ammunition, ammunition categories, weapon categories, wallet history, weapons,
            // member categories and targets. The other tables are not written again.
            foreach (CanteenItems canteenItem in tableResultData.CanteenItems)
            {
                await breakdownData.SaveCanteenItemAsync(canteenItem);   
            }

            foreach (UserRoles userRole in tableResultData.UserRoles)
                await userData.SaveUserRoleAsync(userRole);
            foreach (Database.Models.Caliber caliber in tableResultData.Calibers)
                await calibersData.SaveCaliberAsync(caliber);
            foreach (CaliberTypes caliberType in tableResultData.CaliberTypes)
                await calibersData.SaveCaliberTypeAsync(caliberType);
            foreach (Database.Models.Ammunition ammunition in tableResultData.Ammunitions)
                await calibersData.SaveAmmunitionAsync(ammunition);
            foreach (AmmunitionCategories ammoCategory in tableResultData.AmmunitionCategories)
                await calibersData.SaveAmmunitionCategoryAsync(ammoCategory);
            foreach (WeaponCategory weaponCategory in tableResultData.WeaponCategories)
                await weaponStore.SaveWeaponCategoryAsync(weaponCategory);
            foreach (WalletTransactionHistory walletHistory1 in tableResultData.WalletHistory)
                await userData.SaveWalletHistoryAsync(walletHistory1);            
            foreach (Weapons weapon in tableResultData.Weapons)
            {
                // A failure in this pass is logged and waited on, like the first weapon save, and
                // the loop carries on with the next weapon.
                SaveWeaponResponse resultship = await weaponStore.SaveWeaponAsync(weapon);
                if (resultship.Result != DbCrudResult.SUCCESS)
                    MainApp.LogExceptionAsync(new Exception("Failed to insert weapon to 2: " + resultship.ResultString)).Wait();
            }
            foreach (MemberCategories memberCategory in tableResultData.MemberCategories)
                await calibersData.SaveMemberCategoryAsync(memberCategory);
            foreach (Target weaponRange in tableResultData.Targets)
                await rangeData.SaveTargetAsync(weaponRange);

            // The last-sync time is the local clock, taken before ALL_OK is sent, so a failure
            // after this point still leaves it updated.
            MainApp.LastServerSync = DateTime.Now;
            MainApp.SyncProgressPctg = 100;

            if (throwExceptionIfAsked && throwOnWhichCommand == "requestEndData8")
            {
                if (addTextToUI)
                    parentObj?.addTextToUI("Error thrown!");
                throw new Exception("EXCEPTION IN COMMUNICATION");
            }

            // ALL_OK is the client's final message, and nothing is read back after it.
            string clientReturnValue1 = "ALL_OK";
            await writeStringAsync(stream, clientReturnValue1);
            lastRequest = clientReturnValue1;

            parentObj?.updateProgress();
            // The success notification appears only for runs with addTextToUI; runs without it
            // finish silently.
            if (addTextToUI)
                await Notifications.ShowNotificationAsync("Synchroniseren met de server voltooid.");

            // This check fires after ALL_OK has already gone out, so the server has seen a
            // completed sync while the client still takes the general error path.
            if (throwExceptionIfAsked && throwOnWhichCommand == "requestEndData9")
            {
                if (addTextToUI)
                    parentObj?.addTextToUI("Real error. This is expected.");
                throw new Exception("Error sent to server by server");
            }

            // The socket is closed explicitly on success; the using declaration also disposes it
            // when the try block exits.
            socket.Close();
        }
        catch (ObjectDisposedException ex)
        {
            // The original exception is logged, then a wrapping exception is logged and the
            // logger's return value is written to the console. The notification text depends on
            // whether the run showed UI text.
            await MainApp.LogExceptionAsync(ex);
            Console.WriteLine(await MainApp.LogExceptionAsync(new Exception("FORCED Prinergy Sync FAILED TO CONNECT..." + ex.Message)));

            if (addTextToUI)
                await Notifications.ShowOrUpdateErrorNotificationAsync(true, "Forced synchroniseren met de server AFGEBROKEN.");
            else
                await Notifications.ShowOrUpdateErrorNotificationAsync(true, "Automatisch bijwerken met de server AFGEBROKEN.");

            MainApp.CommunicationError = true;
            MainApp.IsDeltaSyncing = false;
            parentObj?.updateError();
            return;
        }
        catch (IOException ex)
        {
            // IOException takes the same steps as the ObjectDisposedException catch, and its
            // automatic-run message adds that the server could not be reached.
            await MainApp.LogExceptionAsync(ex);
            Console.WriteLine(await MainApp.LogExceptionAsync(new Exception("FORCED Prinergy Sync FAILED TO CONNECT..." + ex.Message)));
            if (addTextToUI)
                await Notifications.ShowOrUpdateErrorNotificationAsync(true, "Forced synchroniseren met de server AFGEBROKEN.");
            else
                await Notifications.ShowOrUpdateErrorNotificationAsync(true, "Automatisch bijwerken met de server AFGEBROKEN. We failden om contact te leggen met de server.");
            MainApp.CommunicationError = true;
            MainApp.IsDeltaSyncing = false;
            parentObj?.updateError();
            return;
        }
        catch (Exception ex1)
        {
            // Any other exception ends up here, including the deserialisation failures, the
            // attendance replay errors and the test-hook throws above.
            await MainApp.LogExceptionAsync(ex1);
            Console.WriteLine(await MainApp.LogExceptionAsync(new Exception("BrivevioShare Sync CAN'T CONNECT..." + ex1.Message)));
            if (addTextToUI)
                await Notifications.ShowOrUpdateErrorNotificationAsync(true, "Forced syncen met de server AFGEBROKEN.");
            else
                await Notifications.ShowOrUpdateErrorNotificationAsync(true, "Automatisch bijwerken met de server AFGEBROKEN. We kunnen er niet opkomen.");
            MainApp.CommunicationError = true;
            MainApp.IsDeltaSyncing = false;
            parentObj?.updateError();
            return;
        }
        finally
        {
            // This call, with false and null, runs on every exit: after success, after the early
            // returns, and right after a catch block has shown its error notification.
            await Notifications.ShowOrUpdateErrorNotificationAsync(false, null);
        }

        // This line is reached only after a successful run, because every catch block and both
        // early returns leave the method first. IsDeltaSyncing is not reset on this path.
        parentObj?.updateError();
    }
}
