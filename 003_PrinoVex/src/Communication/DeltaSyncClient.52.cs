/*
 * Pulls server changes into the local database in one fixed, sequential pass. delta checks
 * connectivity and sends a device identifier and the app version to the server. DatabaseService
 * turns the reply into a list of member/date pairs, and the member record is then updated or
 * inserted. That list goes to each table method in turn, each awaited before the next.
 * Member-scoped tables send the pairs back as their request, and the rest are fetched with no
 * arguments; every table overwrites a local row only when DatabaseService reports the server
 * record as newer.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using PrinoVex.Services;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Every method here builds its HTTP client from Conn through RestService.For and checks
    /// Connectivity.NewConnectionGet itself. Any one of them can run on its own without depending
    /// on state left by another call.
    /// </summary>
    class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Runs the whole pass in two phases. The first phase sets m and writes the member record.
        /// The second feeds m to every table sync. The second phase sits outside the try block, so
        /// it runs even when the first phase throws. It does not run when the connectivity check
        /// returns early.
        /// </summary>
        async Task delta()
        {
            // m starts as an empty list, not null. If anything in the try block throws before the
            // assignment below, the table methods still get a usable, empty list. If the throw
            // comes after the assignment, they get the list DatabaseService returned.
            var m = new List<MemberChangedDateResponse>();
            try
            {

                // Returning here leaves delta entirely, so with no connection neither the member
                // record nor any table is touched in this pass.
                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                // This client is used only for the delta call. Each table method below builds its
                // own client from the same Conn instead of receiving this one.
                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);
                // The identifier is the manufacturer string followed directly by the model string,
                // with no separator. Devices of the same make and model therefore send an
                // identical value.
                string deviceUUID = DeviceInfo.Current.Manufacturer + DeviceInfo.Current.Model;
                // Dots are stripped from the version string. For example, 1.4.2 is sent as 142.
                string appversion = AppInfo.Current.VersionString.Replace(".", "");


                // This reply is the single input for both the member/date list and the member
                // record write that follow.
                var response = await httpClient.delta(deviceUUID, appversion);

                // DatabaseService compares the reply with local data and returns the member/date
                // pairs. Every table method below receives these pairs, and the member-scoped ones
                // forward them to the server.
                m = await DatabaseService.CheckForOldMemberChangedDates(response);


                // Only the first pair's MemberID is looked up. If m is empty, m[0] throws
                // ArgumentOutOfRangeException. That jumps to the catch, skips the member write,
                // and the table syncs then run with the empty list.
                var a = await DatabaseService.Member_GetMember(m[0].MemberID);

                // A member already stored locally is updated from the reply together with the
                // loaded record. Otherwise the reply is inserted as a new member.
                if (a != null)
                {
                    await DatabaseService.MemberRecordUpdate(response,a);
                }
                else
                {
                    await DatabaseService.MemberRecordInsert(response);
                }




            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so control continues to the table
                // syncs below.
                await ex.LogEx();
            }

            // The calls run strictly in this order, each finishing before the next starts. Each
            // method catches and logs its own exceptions, so one failing table does not stop the
            // later ones. All of them receive m, but only Attendance, AttendanceHistory,
            // WalletTransactionHistory, UserTags, Weapons, CanteenItems, WeaponsHandoutHistory,
            // SalesDataHistory and IntroduceeRegister send it to the server.
            await Attendance(m);
            await Caliber(m);
            await CaliberTypes(m);
            await Ammunition(m);
            await AmmunitionCategories(m);
            await WalletTransactionHistory(m);
            await AttendanceHistory(m);
            await AttendanceStatusType(m);
            await MemberCategories(m);
            await Target(m);
            await UserRoles(m);
            await WeaponCategory(m);
            await WeaponTypes(m);
            await UserTagTypes(m);
            await  UserTags(m);
            await Weapons(m);
            await CanteenItems(m);
            await WeaponsHandoutHistory(m);
            await SalesDataHistory(m);
            await IntroduceeRegister(m);
            await SytarexTypes(m);
            await SytarexCards(m);
            await SytarexResults(m);
            await Setting(m);
            await UserSettings(m);

        }
        /// <summary>
        /// Fetches every setting with no member filter and matches each on SettingID alone.
        /// </summary>
        private protected async Task Setting(List<MemberChangedDateResponse> m)
        {
            try
            {

                // Each table repeats the connectivity check. If the connection drops partway
                // through the pass, the remaining tables return quietly one by one rather than
                // failing.
                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);

                var response = await httpClient.Setting();



                foreach (var record in response)
                {
                    // CheckForNewerRecord takes the server record and the name of its key column.
                    // The returned object's IsNewerRecord decides whether the local row is
                    // overwritten.
                    var a = await DatabaseService.CheckForNewerRecord<Setting>(record,nameof(Database.Models.Setting.SettingID));

             

                    // Records that are not newer are skipped silently here. Most of the later
                    // tables log them to debug output instead.
                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<Setting>(record, nameof(Database.Models.Setting.SettingID));
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }
      

        /// <summary>
        /// Fetches every user setting without a member filter. Rows are matched on SettingID
        /// together with UserID, so the pair of columns identifies a row rather than either column
        /// alone.
        /// </summary>
        private protected async Task UserSettings(List<MemberChangedDateResponse> m)
        {
            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);

                var response = await httpClient.UserSettings();



                foreach (var record in response)
                {
                    // The same two key names, in the same order, go to UpdateLocalRecord below.
                    // This keeps the row that was checked and the row that is written the same.
                    var a = await DatabaseService.CheckForNewerRecord<UserSettings>(record,nameof(Database.Models.UserSettings.SettingID), nameof(Database.Models.UserSettings.UserID));

                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<UserSettings>(record, nameof(Database.Models.UserSettings.SettingID), nameof(Database.Models.UserSettings.UserID));
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }

        /// <summary>
        /// Fetched whole without the member list and matched on the ID column.
        /// </summary>
        private protected async Task SytarexResults(List<MemberChangedDateResponse> m)
        {
            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);

                var response = await httpClient.SytarexResults();



                foreach (var record in response)
                {
                    // A record that is not newer falls through with no action and no log line.
                    var a = await DatabaseService.CheckForNewerRecord<SytarexResults>(record,nameof(Database.Models.SytarexResults.ID));
              

                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<SytarexResults>(record, nameof(Database.Models.SytarexResults.ID));
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }
        /// <summary>
        /// Fetched whole and matched on SytarexCardID. Records that are not newer are skipped
        /// without logging.
        /// </summary>
        private protected async Task SytarexCards(List<MemberChangedDateResponse> m)
        {
            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);

                var response = await httpClient.SytarexCards();



                foreach (var record in response)
                {
                    // The key column name is passed with nameof, so renaming the model property
                    // keeps the string in step.
                    var a = await DatabaseService.CheckForNewerRecord<SytarexCards>(record,nameof(Database.Models.SytarexCards.SytarexCardID));
              

                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<SytarexCards>(record, nameof(Database.Models.SytarexCards.SytarexCardID));
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }

        /// <summary>
        /// Fetched whole and matched on the Id column. Only records reported as newer are written.
        /// </summary>
        private protected async Task SytarexTypes(List<MemberChangedDateResponse> m)
        {
            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);

                var response = await httpClient.SytarexTypes();



                foreach (var record in response)
                {
                    var a = await DatabaseService.CheckForNewerRecord<SytarexTypes>(record,nameof(Database.Models.SytarexTypes.Id));
              

                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<SytarexTypes>(record, nameof(Database.Models.SytarexTypes.Id));
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }


        /// <summary>
        /// A member-scoped table: the request is built from m. Returned rows are matched on
        /// IntroduceeID together with MemberID.
        /// </summary>
        private protected async Task IntroduceeRegister(List<MemberChangedDateResponse> m)
        {
            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);

                // Each pair is copied into a new object carrying only MemberID and Date. Any other
                // properties of the entries in m are left at their defaults in the request.
                var request = new List<MemberChangedDateResponse>();
                foreach (var member in m)
                {
                    request.Add(new MemberChangedDateResponse { MemberID = member.MemberID, Date = member.Date });
                }


                // An empty m still produces a call, with an empty list as the request body.
                var response = await httpClient.IntroduceeRegister(request);



                foreach (var record in response)
                {
                    // Two key columns are passed here, as in UserSettings. UpdateLocalRecord below
                    // receives the same two.
                    var a = await DatabaseService.CheckForNewerRecord<IntroduceeRegister>(record,nameof(Database.Models.IntroduceeRegister.IntroduceeID),nameof(Database.Models.IntroduceeRegister.MemberID));
             



                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<IntroduceeRegister>(record, nameof(Database.Models.IntroduceeRegister.IntroduceeID), nameof(Database.Models.IntroduceeRegister.MemberID));
                    }
                    else
                    {
                        // Rows not reported as newer are only written to debug output, tagged with
                        // their MemberID.
                        System.Diagnostics.Debug.WriteLine($"Not newer Member {record.MemberID}");
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }
        /// <summary>
        /// Sends the member/date pairs but matches returned rows on CanteenItemID alone, without
        /// MemberID.
        /// </summary>
        private protected async Task CanteenItems(List<MemberChangedDateResponse> m)
        {
            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);

                // Same copy of MemberID and Date from m as in the other member-scoped tables.
                var request = new List<MemberChangedDateResponse>();
                foreach (var member in m)
                {
                    request.Add(new MemberChangedDateResponse { MemberID = member.MemberID, Date = member.Date });
                }


                var response = await httpClient.CanteenItems(request);



                foreach (var record in response)
                {
					// Writes each record's Date to debug output before the newer-record check.
					System.Diagnostics.Debug.WriteLine($"{record.Date}");

					var a = await DatabaseService.CheckForNewerRecord<CanteenItems>(record,nameof(Database.Models.CanteenItems.CanteenItemID));
              
					

                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<CanteenItems>(record, nameof(Database.Models.CanteenItems.CanteenItemID));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Not newer Member {record.MemberID}");
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }
        /// <summary>
        /// Member-scoped and matched on SalesDataHistoryID. Debug lines mark the start and end of
        /// the step.
        /// </summary>
        private protected async Task SalesDataHistory(List<MemberChangedDateResponse> m)
        {
            // This start marker is written even when the connectivity check then returns early.
            System.Diagnostics.Debug.WriteLine("SalesDataHistory checken");
      
            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

				// Writes the current Conn value to debug output before the client is built.
				System.Diagnostics.Debug.WriteLine($"BANAAN {Conn}");

				var httpClient = RestService.For<IAPTowerHttpClient>(Conn);
                // The request carries only MemberID and Date for each entry of m.
                var request = new List<MemberChangedDateResponse>();
                foreach (var member in m)
                {
                    request.Add(new MemberChangedDateResponse { MemberID = member.MemberID, Date = member.Date });
                }


                var response = await httpClient.SalesDataHistory(request);


                foreach (var record in response)
                {
                    // Matches on SalesDataHistoryID only. Any MemberID in the record plays no part
                    // in the match.
                    var a = await DatabaseService.CheckForNewerRecord<SalesDataHistory>(record,nameof(Database.Models.SalesDataHistory.SalesDataHistoryID));
            

                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<SalesDataHistory>(record, nameof(Database.Models.SalesDataHistory.SalesDataHistoryID));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Not newer Member {record.MemberID}");
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
            // Reached after success and after a caught exception. The early return on no
            // connection skips it.
            System.Diagnostics.Debug.WriteLine("SalesDataHistory checken completed");
        }
        /// <summary>
        /// Member-scoped table matched on WeaponsHandoutHistoryID. It runs after Weapons in delta's
        /// order.
        /// </summary>
        private protected async Task WeaponsHandoutHistory(List<MemberChangedDateResponse> m)
        {
            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);
                // The pairs from m are copied field by field into a new request list.
                var request = new List<MemberChangedDateResponse>();
                foreach (var member in m)
                {
                    request.Add(new MemberChangedDateResponse { MemberID = member.MemberID, Date = member.Date });
                }


                var response = await httpClient.WeaponsHandoutHistory(request);



                foreach (var record in response)
                {
                    // Only the history ID is used as key. Rows from different members are told
                    // apart by that ID alone.
                    var a = await DatabaseService.CheckForNewerRecord<WeaponsHandoutHistory>(record,nameof(Database.Models.WeaponsHandoutHistory.WeaponsHandoutHistoryID));
             

                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<WeaponsHandoutHistory>(record, nameof(Database.Models.WeaponsHandoutHistory.WeaponsHandoutHistoryID));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Not newer Member {record.MemberID}");
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }



        /// <summary>
        /// Member-scoped table matched on WeaponID. delta runs it after WeaponCategory and
        /// WeaponTypes.
        /// </summary>
        private protected async Task Weapons(List<MemberChangedDateResponse> m)
        {
            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);

                // The request list holds one entry per element of m, in the same order.
                var request = new List<MemberChangedDateResponse>();
                foreach (var member in m)
                {
                    request.Add(new MemberChangedDateResponse { MemberID = member.MemberID, Date = member.Date });
                }


                var response = await httpClient.Weapons(request);



                foreach (var record in response)
                {
                    // A newer server record replaces the local Weapons row with the same WeaponID.
                    var a = await DatabaseService.CheckForNewerRecord<Weapons>(record,nameof(Database.Models.Weapons.WeaponID));
                 

                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<Weapons>(record, nameof(Database.Models.Weapons.WeaponID));
                        
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Not newer Member {record.MemberID}");
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }
        /// <summary>
        /// Member-scoped table matched on UserTagID. delta runs it directly after UserTagTypes.
        /// </summary>
        private protected async Task UserTags(List<MemberChangedDateResponse> m)
        {
            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);

                // Only MemberID and Date are carried into the request.
                var request = new List<MemberChangedDateResponse>();
                foreach (var member in m)
                {
                    request.Add(new MemberChangedDateResponse { MemberID = member.MemberID, Date = member.Date });
                }


                var response = await httpClient.UserTags(request);



                foreach (var record in response)
                {
                    // Records that are not newer are logged with their MemberID in the else
                    // branch.
                    var a = await DatabaseService.CheckForNewerRecord<UserTags>(record, nameof(Database.Models.UserTags.UserTagID));
                

                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<UserTags>(record, nameof(Database.Models.UserTags.UserTagID));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Not newer Member {record.MemberID}");
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }
        /// <summary>
        /// Fetched whole without the member list and matched on UserTagTypeID.
        /// </summary>
        private protected async Task UserTagTypes(List<MemberChangedDateResponse> m)
        {
            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);

                var response = await httpClient.UserTagTypes();



                foreach (var record in response)
                {
                    // Records that are not newer go to debug output with the record's MemberID,
                    // the same message the member-scoped tables use.
                    var a = await DatabaseService.CheckForNewerRecord<UserTagTypes>(record,nameof(Database.Models.UserTagTypes.UserTagTypeID));
            

                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<UserTagTypes>(record, nameof(Database.Models.UserTagTypes.UserTagTypeID));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Not newer Member {record.MemberID}");
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }

        /// <summary>
        /// Fetched whole and matched on WeaponTypeID. The m argument is not used.
        /// </summary>
        private protected async Task WeaponTypes(List<MemberChangedDateResponse> m)
        {
            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);

                var response = await httpClient.WeaponTypes();



                foreach (var record in response)
                {
                    // Only records reported as newer are written.
                    var a = await DatabaseService.CheckForNewerRecord<WeaponTypes>(record,nameof(Database.Models.WeaponTypes.WeaponTypeID));
                

                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<WeaponTypes>(record, nameof(Database.Models.WeaponTypes.WeaponTypeID));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Not newer Member {record.MemberID}");
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }
        /// <summary>
        /// Fetched whole and matched on WeaponCategoryID. The m argument is not used.
        /// </summary>
        private protected async Task WeaponCategory(List<MemberChangedDateResponse> m)
        {
            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);


                var response = await httpClient.WeaponCategory();



                foreach (var record in response)
                {
                    // Each record is checked and written one at a time. An exception partway
                    // through leaves earlier rows written and later ones untouched.
                    var a = await DatabaseService.CheckForNewerRecord<WeaponCategory>(record,nameof(Database.Models.WeaponCategory.WeaponCategoryID));
               

                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<WeaponCategory>(record, nameof(Database.Models.WeaponCategory.WeaponCategoryID));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Not newer Member {record.MemberID}");
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }
        /// <summary>
        /// Fetched whole and matched on UserRoleID. The m argument is not used.
        /// </summary>
        private protected async Task UserRoles(List<MemberChangedDateResponse> m)
        {
            try
            {
                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);


                var response = await httpClient.UserRoles();



                foreach (var record in response)
                {
                    // The result's IsNewerRecord alone decides between the update and the debug
                    // log.
                    var a = await DatabaseService.CheckForNewerRecord<UserRoles>(record,nameof(Database.Models.UserRoles.UserRoleID));


                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<UserRoles>(record, nameof(Database.Models.UserRoles.UserRoleID));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Not newer Member {record.MemberID}");
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }
        /// <summary>
        /// Fetched whole and matched on TargetID. The m argument is not used.
        /// </summary>
        private protected async Task Target(List<MemberChangedDateResponse> m)
        {
            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);


                var response = await httpClient.Target();



                foreach (var record in response)
                {
                    // Records that are not newer are logged, not written.
                    var a = await DatabaseService.CheckForNewerRecord<Target>(record,nameof(Database.Models.Target.TargetID));


                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<Target>(record,nameof(Database.Models.Target.TargetID));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Not newer Member {record.MemberID}");
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }
        /// <summary>
        /// Fetched whole and matched on MemberCategoryID, with no member filter despite the name.
        /// </summary>
        private protected async Task MemberCategories(List<MemberChangedDateResponse> m)
        {

            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);


                var response = await httpClient.MemberCategories();



                foreach (var record in response)
                {
                    // A newer server record overwrites the local row with the same
                    // MemberCategoryID.
                    var a = await DatabaseService.CheckForNewerRecord<MemberCategories>(record,nameof(Database.Models.MemberCategories.MemberCategoryID));
           

                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<MemberCategories>(record, nameof(Database.Models.MemberCategories.MemberCategoryID));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Not newer Member {record.MemberID}");
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }
        /// <summary>
        /// Fetched whole and matched on AttendanceStatusTypeID. delta runs it after
        /// AttendanceHistory.
        /// </summary>
        private protected async Task AttendanceStatusType(List<MemberChangedDateResponse> m)
        {

            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);


                var response = await httpClient.AttendanceStatusType();



                foreach (var record in response)
                {
                    // The key column name comes from nameof, so it follows the model property.
                    var a = await DatabaseService.CheckForNewerRecord<AttendanceStatusType>(record,nameof( Database.Models.AttendanceStatusType.AttendanceStatusTypeID));
             

                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<AttendanceStatusType>(record, nameof( Database.Models.AttendanceStatusType.AttendanceStatusTypeID));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Not newer Member {record.MemberID}");
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }

        /// <summary>
        /// Member-scoped table matched on AttendanceHistoryID. The loop variable is named member,
        /// but it holds history records.
        /// </summary>
        private protected async Task AttendanceHistory(List<MemberChangedDateResponse> m)
        {

            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);
                
                // Copies MemberID and Date from each entry of m into the request.
                var request = new List<MemberChangedDateResponse>();
                foreach (var member in m)
                {
                    request.Add(new MemberChangedDateResponse { MemberID = member.MemberID, Date = member.Date });
                }


                var response = await httpClient.AttendanceHistory(request);



                foreach (var member in response)
                {
                    // Matching uses only AttendanceHistoryID. MemberID is used only in the debug
                    // message below.
                    var a = await DatabaseService.CheckForNewerRecord<AttendanceHistory>(member,nameof(Database.Models.AttendanceHistory.AttendanceHistoryID));

                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<AttendanceHistory>(member, nameof(Database.Models.AttendanceHistory.AttendanceHistoryID));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Not newer Member {member.MemberID}");
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }

        /// <summary>
        /// Member-scoped table matched on WalletTransactionHistoryID.
        /// </summary>
        private protected async Task WalletTransactionHistory(List<MemberChangedDateResponse> m)
        {

            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);

                // Builds the request from m in the same way as the other member-scoped tables.
                var request = new List<MemberChangedDateResponse>();
                foreach (var member in m)
                {
                    request.Add(new MemberChangedDateResponse { MemberID = member.MemberID, Date = member.Date });
                }


                var response = await httpClient.WalletTransactionHistory(request);



                foreach (var member in response)
                {
                    // Only records reported as newer overwrite the local wallet history row.
                    var a = await DatabaseService.CheckForNewerRecord<WalletTransactionHistory>(member,nameof(Database.Models.WalletTransactionHistory.WalletTransactionHistoryID));
                 

                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<WalletTransactionHistory>(member, nameof(Database.Models.WalletTransactionHistory.WalletTransactionHistoryID));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Not newer Member {member.MemberID}");
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }
        /// <summary>
        /// Fetched whole and matched on AmmunitionID. The m argument is not used.
        /// </summary>
        private protected async Task Ammunition(List<MemberChangedDateResponse> m)
        {

            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);

                var response = await httpClient.Ammunition();



                foreach (var member in response)
                {
                    // A newer record replaces the local row; otherwise only a debug line is
                    // written.
                    var a = await DatabaseService.CheckForNewerRecord<Ammunition>(member,nameof(Database.Models.Ammunition.AmmunitionID));
              

                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<Ammunition>(member, nameof(Database.Models.Ammunition.AmmunitionID));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Not newer Member {member.MemberID}");
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }
        /// <summary>
        /// Fetched whole and matched on AmmunitionCategoryID. The m argument is not used.
        /// </summary>
        private protected async Task AmmunitionCategories(List<MemberChangedDateResponse> m)
        {

            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);

                var response = await httpClient.AmmunitionCategories();



                foreach (var member in response)
                {
                    // The check and the update below share the same single key name.
                    var a = await DatabaseService.CheckForNewerRecord<AmmunitionCategories>(member, nameof(Database.Models.AmmunitionCategories.AmmunitionCategoryID));

                 

                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<AmmunitionCategories>(member, nameof(Database.Models.AmmunitionCategories.AmmunitionCategoryID));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Not newer Member {member.MemberID}");
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }
        /// <summary>
        /// Fetched whole and matched on CaliberTypeID. delta runs it right after Caliber.
        /// </summary>
        private protected async Task CaliberTypes(List<MemberChangedDateResponse> m)
        {

            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);

                var response = await httpClient.CaliberTypes();



                foreach (var member in response)
                {
                    // Records that are not newer produce only a debug line.
                    var a = await DatabaseService.CheckForNewerRecord<CaliberTypes>(member, nameof(Database.Models.CaliberTypes.CaliberTypeID));
                 
                    
                    if (a.IsNewerRecord)
                    {
                        await DatabaseService.UpdateLocalRecord<CaliberTypes>(member, nameof(Database.Models.CaliberTypes.CaliberTypeID));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Not newer Member {member.MemberID}");
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }
        /// <summary>
        /// Unlike the other tables, the reply is not a list of records. Its Data member holds a
        /// JSON string that is deserialized here into Caliber records before the usual newer-record
        /// check.
        /// </summary>
        private protected async Task Caliber(List<MemberChangedDateResponse> m)
        {

            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);

                var response = await httpClient.Caliber();

                // Writes the raw JSON text to debug output before parsing.
                System.Diagnostics.Debug.WriteLine($"Caliber{response.Data}");


                // Newtonsoft.Json returns null for a JSON null literal, which the check below
                // turns into no work. Malformed JSON throws and is logged by the catch.
                var x = JsonConvert.DeserializeObject<List<Caliber>>(response.Data);

                if (x != null)
                {
                    foreach (var member in x)
                    {
						// Writes each record's CaliberID, CreationDate and MutationDate to debug
						// output before the check.
						System.Diagnostics.Debug.WriteLine($"ITEMID: {member.CaliberID}");
						System.Diagnostics.Debug.WriteLine($"CDATE: {member.CreationDate}");
						System.Diagnostics.Debug.WriteLine($"MUTATIE: {member.MutationDate}");
						// Matches on CaliberID. The write below uses the same key.
						var a = await DatabaseService.CheckForNewerRecord<Caliber>(member, nameof(Database.Models.Caliber.CaliberID));
                        
                        if (a.IsNewerRecord)
                        {
                            await DatabaseService.UpdateLocalRecord<Caliber>(member, nameof(Database.Models.Caliber.CaliberID));
                        }
                        else
                        {
                            System.Diagnostics.Debug.WriteLine($"Not newer Member {member.MemberID}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }


        /// <summary>
        /// Member-scoped table matched on AttendanceID. It is the first table delta syncs.
        /// </summary>
        private protected async Task Attendance(List<MemberChangedDateResponse> m)
        {

            try
            {

                if (await Connectivity.NewConnectionGet() == false)
                {
                    return;
                }

                var httpClient = RestService.For<IAPTowerHttpClient>(Conn);

                // The request holds one MemberID/Date copy per entry of m.
                var request = new List<MemberChangedDateResponse>();
                foreach (var member in m)
                {
                    request.Add(new MemberChangedDateResponse { MemberID = member.MemberID, Date = member.Date });
                }
            
                var response = await httpClient.Attendance(request);



                // A null response writes nothing and ends the method normally. Of the table
                // methods, only this one and Caliber guard against null before looping.
                if (response != null)
                {
                    foreach (var member in response)
                    {
                        // Each returned record is checked against the local row with the same
                        // AttendanceID.
                        var a = await DatabaseService.CheckForNewerRecord<Attendance>(member,nameof(Database.Models.Attendance.AttendanceID));
                   

                        if (a.IsNewerRecord)
                        {
                            await DatabaseService.UpdateLocalRecord<Attendance>(member,nameof( Database.Models.Attendance.AttendanceID));
                        }
                        else
                        {
                            System.Diagnostics.Debug.WriteLine($"Not newer Member {member.MemberID}");
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                await ex.LogEx();
            }
        }
    }
}
