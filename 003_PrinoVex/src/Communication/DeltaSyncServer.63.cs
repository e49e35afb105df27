#pragma warning disable CS8625

using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Microsoft.Maui.Animations;
using Newtonsoft.Json;
using Syncfusion.Maui.PdfViewer;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// Serves a connecting client with the full data set. Only the request name
        /// RequestDeltaSyncClientConnect is handled; any other request name falls through the
        /// switch and nothing is sent. Two messages go out, in order, under the same message type:
        /// first the attendance status types alone, then one large snapshot of every table, the
        /// device mappings and the user settings.
        /// </summary>
        public async Task onCommandReceived(string receivedMessage, string ID, string deviceName)
        {
            // The outer envelope carries only the request name used for dispatch; this method
            // reads no other field of it.
            ClientServerRequest clientServerRequest = JsonConvert.DeserializeObject<ClientServerRequest>(receivedMessage);

            switch (clientServerRequest.Request)
            {
                case "RequestDeltaSyncClientConnect":
                    // Both outgoing objects are built with the shared communications password, so
                    // the client must hold the same value to read either reply.
                    RequestDeltaSyncClientConnect requestDeltaSyncClientConnect = new RequestDeltaSyncClientConnect(App.Engine.CommunicationsPassword);
                    // The reply ID is the request name with a prefix; for example,
                    // RequestDeltaSyncClientConnect becomes
                    // Response_RequestDeltaSyncClientConnect. The same value is set again before
                    // sending and is also used as the Send message type.
                    requestDeltaSyncClientConnect.RequestID = "Response_" + clientServerRequest.Request;

                    ClientServerRequestResponse response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                    response.RequestID = "Response_" + clientServerRequest.Request;

                    // This is a second reference to the same response object, so filling Data
                    // through it fills the object that is serialized on the next lines.
                    ClientServerRequestResponse response_ClientServerRequestResponse = response;

                    // The first, small reply holds only the attendance status types. The same list
                    // is fetched again later for the snapshot, so the client receives it twice.
                    response_ClientServerRequestResponse.Data = JsonConvert.SerializeObject(await App.Engine.Database.GetAttendanceStatusTypeUnfiltered(this));
                    Send(JsonConvert.SerializeObject(response), "Response_" + clientServerRequest.Request);
                    // Only the alias is cleared. The serialized text has already been handed to
                    // Send, so this does not affect what went out.
                    response_ClientServerRequestResponse = null;

                    // The filtered member list is first given each member's change history, with
                    // one database query per member.
                    List<ShooterDataModel> members = await App.Engine.Database.GetMembersAsync(this);

                    foreach (var member in members)
                    {
                        List<MemberChangedDateResponse> memberChangedDateResponses = await App.Engine.Database.GetMemberChangesByIDAsync(this, member.ID);
                        member.MemberChanged = memberChangedDateResponses;
                    }

                    requestDeltaSyncClientConnect.ShooterDatas = members;
                    // Each member is then replaced by the record that GetMemberByIDAsync returns
                    // for its ID. The change list gathered above is copied onto the new object
                    // first, because otherwise the replacement would arrive without its
                    // MemberChanged history.
                    for (int index = 0; index < requestDeltaSyncClientConnect.ShooterDatas.Count; index++)
                    {
                        ShooterDataModel memberExtended = await App.Engine.Database.GetMemberByIDAsync(this, requestDeltaSyncClientConnect.ShooterDatas[index].ID);
                        memberExtended.MemberChanged = requestDeltaSyncClientConnect.ShooterDatas[index].MemberChanged;
                        requestDeltaSyncClientConnect.ShooterDatas[index] = memberExtended;
                    }

                    // The unfiltered member list goes through the same two passes: attach the
                    // change history, then swap in the by-ID record while keeping that history.
                    List<ShooterDataModel> members_Unfiltered = await App.Engine.Database.GetMembersUnfilteredAsync(this);

                    foreach (var member in members_Unfiltered)
                    {
                        List<MemberChangedDateResponse> memberChangedDateResponses = await App.Engine.Database.GetMemberChangesByIDAsync(this, member.ID);
                        member.MemberChanged = memberChangedDateResponses;
                    }

                    requestDeltaSyncClientConnect.ShooterDatasUnfiltered = members_Unfiltered;
                    for (int index = 0; index < requestDeltaSyncClientConnect.ShooterDatasUnfiltered.Count; index++)
                    {
                        ShooterDataModel memberExtended = await App.Engine.Database.GetMemberByIDAsync(this, requestDeltaSyncClientConnect.ShooterDatasUnfiltered[index].ID);
                        memberExtended.MemberChanged = requestDeltaSyncClientConnect.ShooterDatasUnfiltered[index].MemberChanged;
                        requestDeltaSyncClientConnect.ShooterDatasUnfiltered[index] = memberExtended;
                    }

                    List<Database.Models.Attendance> attendances = await App.Engine.Database.GetAttendances(this);
                    // SpecifyKind changes only the Kind flag and leaves the ticks as they are. A
                    // stored 14:00 stays 14:00 but is now labelled UTC, so Newtonsoft writes it
                    // with a UTC marker and not with this machine's offset.
                    for (int index = 0; index < attendances.Count; index++)
                    {
                        attendances[index].Date = DateTime.SpecifyKind(attendances[index].Date, DateTimeKind.Utc);
                    }
                    requestDeltaSyncClientConnect.Attendances = attendances;

                    // From here to the sytarex cards, each table is read with its Unfiltered query
                    // and assigned directly to the matching snapshot property, with no change to
                    // the records.
                    List<Database.Models.Caliber> calibers = await App.Engine.Database.GetCalibersUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.Calibers = calibers;

                    List<Database.Models.CaliberTypes> caliberTypes = await App.Engine.Database.GetCaliberTypeUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.CaliberTypes = caliberTypes;

                    List<Database.Models.AmmunitionCategories> ammunitionCategories = await App.Engine.Database.GetAmmunitionCategoriesUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.AmmunitionCategories = ammunitionCategories;

                    List<Database.Models.Ammunition> ammunitions = await App.Engine.Database.GetAmmunitionUnfilteredAsync(this);
                    // Ammunition dates get the same UTC relabelling as attendance dates before
                    // they are put into the snapshot.
                    for (int index = 0; index < ammunitions.Count; index++)
                    {
                        ammunitions[index].Date = DateTime.SpecifyKind(ammunitions[index].Date, DateTimeKind.Utc);
                    }
                    requestDeltaSyncClientConnect.Ammunitions = ammunitions;

                    List<Database.Models.WalletTransactionHistory> walletTransactionHistories = await App.Engine.Database.GetWalletTransactionHistoriesUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.WalletTransactionHistories = walletTransactionHistories;

                    List<Database.Models.SalesDataHistory> salesDataHistories = await App.Engine.Database.GetSalesDataHistoryUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.SalesDataHistories = salesDataHistories;

                    List<Database.Models.AttendanceHistory> attendanceHistories = await App.Engine.Database.GetAttendanceHistoryUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.AttendanceHistories = attendanceHistories;

                    List<Database.Models.Attendance> attendancesUnfiltered = await App.Engine.Database.GetAttendancesUnfilteredAsync(this);
                    // The unfiltered attendances are relabelled as UTC in the same way as the
                    // filtered list above.
                    for (int index = 0; index < attendancesUnfiltered.Count; index++)
                    {
                        attendancesUnfiltered[index].Date = DateTime.SpecifyKind(attendancesUnfiltered[index].Date, DateTimeKind.Utc);
                    }
                    requestDeltaSyncClientConnect.AttendancesUnfiltered = attendancesUnfiltered;

                    // send the sequence counter for data sync
                    int dataSyncSequence = await App.Engine.Database.GetAttendanceDataSyncSequenceUnfilteredAsync(this);
                    // The client receives this counter together with the rows, so the snapshot and
                    // its sequence value come from the same request.
                    requestDeltaSyncClientConnect.DataChangeSequence = dataSyncSequence;

                    List<Database.Models.AttendanceStatusType> attendanceStatusTypes = await App.Engine.Database.GetAttendanceStatusTypeUnfiltered(this);
                    requestDeltaSyncClientConnect.AttendanceStatusType = attendanceStatusTypes;

                    List<Database.Models.MemberCategories> memberCategories = await App.Engine.Database.GetMemberCategoriesUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.MemberCategories = memberCategories;

                    List<Database.Models.Target> target = await App.Engine.Database.GetTargetsUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.Target = target;

                    List<Database.Models.UserRoles> userRoles = await App.Engine.Database.GetUserRolesUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.UserRoles = userRoles;

                    List<Database.Models.WeaponCategory> weaponCategories = await App.Engine.Database.GetWeaponCategoriesUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.WeaponCategories = weaponCategories;

                    List<Database.Models.SytarexResults> sytarexResults = await App.Engine.Database.GetSytarexResultsUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.SytarexResults = sytarexResults;

                    List<Database.Models.WeaponTypes> weaponTypes = await App.Engine.Database.GetWeaponTypesUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.WeaponTypes = weaponTypes;

                    List<Database.Models.UserTagTypes> userTagTypes = await App.Engine.Database.GetUserTagTypesUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.UserTagTypes = userTagTypes;

                    List<Database.Models.UserTags> userTags = await App.Engine.Database.GetUserTagsUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.UserTags = userTags;

                    List<Database.Models.Weapons> weapons = await App.Engine.Database.GetWeaponsUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.Weapons = weapons;

                    List<Database.Models.CanteenItems> canteenItems = await App.Engine.Database.GetCanteenItemsUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.CanteenItems = canteenItems;

                    List<Database.Models.IntroduceeRegister> introduceeRegisters = await App.Engine.Database.GetIntroduceeRegistersUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.IntroduceeRegister = introduceeRegisters;

                    List<Database.Models.WeaponsHandoutHistory> weaponsHandoutHistories = await App.Engine.Database.GetWeaponsHandoutHistoriesUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.WeaponsHandoutHistories = weaponsHandoutHistories;

                    List<Database.Models.SytarexTypes> sytarexTypes = await App.Engine.Database.GetSytarexTypesUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.SytarexTypes = sytarexTypes;

                    List<Database.Models.SytarexCards> sytarexCards = await App.Engine.Database.GetSytarexCardsUnfilteredAsync(this);
                    requestDeltaSyncClientConnect.SytarexCards = sytarexCards;

                    List<Database.Models.Setting> settings = await App.Engine.Database.GetSettingsAsync(this, false);
                    requestDeltaSyncClientConnect.Settings = settings;

                    // Both values come from the same call with this device's own name, not with
                    // the requesting deviceName parameter.
                    requestDeltaSyncClientConnect.MessageDecryptionKey = App.Engine.GetCommunicationsKey(DeviceInfo.Current.Name);
                    requestDeltaSyncClientConnect.MessageDecryptionIV = App.Engine.GetCommunicationsKey(DeviceInfo.Current.Name);

                    requestDeltaSyncClientConnect.RequestID = "Response_" + clientServerRequest.Request;

                    // The hardware mappings are copied from the live Sytarex object at the moment
                    // of sending, not read from the database.
                    requestDeltaSyncClientConnect.HardwareConfigurationNameMapping = App.Engine.Sytarex.Name;
                    requestDeltaSyncClientConnect.DevicePortPatcherMapping = App.Engine.Sytarex.DevicePortPatcher;
                    requestDeltaSyncClientConnect.DevicePortVictoryMapping = App.Engine.Sytarex.DevicePortVictory;
                    requestDeltaSyncClientConnect.TargetMappingManagerMapping = App.Engine.Sytarex.TargetManager;

                    List<UserSettings> userSettings = await App.Engine.Database.GetUserSettingssAsync(this);
                    requestDeltaSyncClientConnect.UserSettings = userSettings;

                    // The complete snapshot is serialized as one JSON message and sent with the
                    // same message type as the first reply.
                    Send(JsonConvert.SerializeObject(requestDeltaSyncClientConnect), "Response_" + clientServerRequest.Request);
                    break;
            }
        }

        /// <summary>
        /// This flag is cleared in the finally of the handler below, so it returns to false even
        /// when that handler returns early or throws.
        /// </summary>
        public Boolean bLockAttendance = false;
        /// <summary>
        /// Applies attendance records pushed by another device. It merges the filtered and
        /// unfiltered lists for normalization, writes each list separately, and then refreshes the
        /// attendance page if it is open.
        /// </summary>
        public async Task onAttendanceReceived(string? receivedMessage, string ID, string deviceName)
        {
            try
            {
                // A null message exits at once; the finally still clears the lock flag.
                if (receivedMessage == null) return;

                var packet = JsonConvert.DeserializeObject<AttendanceSyncPacket>(receivedMessage);

                // Concat is lazy and walks both lists in turn, so the loop changes the very
                // objects that the two writes below store. A null list makes Concat throw before
                // any record is touched.
                var all = packet.Attendance.Concat(packet.AttendancesUnfiltered);

                foreach (var att in all)
                {
                    // The quarantine check runs before the volatile fields are overwritten, so it
                    // sees the record as it was received.
                    RemoteConflictResolution.FlagRemoteQuarantineIfNeeded(att);
                    RemoteConflictResolution.OverwriteVolatileFields(att);
                    // The sequence is forced to zero on every incoming record, after both helpers
                    // have run, whatever value the sender supplied.
                    att.DataChangeSequence = 0;
                }

                // The filtered list is written with true and the unfiltered list with false, the
                // same split used for members and NFC data in this class.
                await App.Engine.Database.WriteAttendance(this,packet.Attendance,true);
                await App.Engine.Database.WriteAttendance(this,packet.AttendancesUnfiltered,false);

                // The page refresh is queued on the UI thread and not awaited. The method, and its
                // finally, may therefore finish before the refresh runs.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (BaseAttendancePage.AttendancePage != null && BaseAttendancePage.AttendancePage.IsVisible)
                        await BaseAttendancePage.AttendancePage.RefreshLocalDataAsync();
                });
            }
            finally { bLockAttendance = false; }
        }


        /// <summary>
        /// This flag is cleared in the finally of the ammunition handler below.
        /// </summary>
        public Boolean bLockAmmunition = false;

        /// <summary>
        /// Despite its name, this handler reads an AttendanceSyncPacket and handles only its
        /// Attendance list. Each record goes through the standard normalization, is written as
        /// filtered data, and then the attendance page is refreshed.
        /// </summary>
        public async Task onAmmunitionReceived(string? receivedMessage, string ID, string deviceName) 
        {
            try
            {
                if (receivedMessage == null) return;

                var packetAmmunition = JsonConvert.DeserializeObject<AttendanceSyncPacket>(receivedMessage);

                // AttendancesUnfiltered in this packet is not read here; only Attendance is
                // normalized and written.
                foreach (var att in packetAmmunition.Attendance)
                {
                    RemoteConflictResolution.FlagRemoteQuarantineIfNeeded(att);
                    RemoteConflictResolution.OverwriteVolatileFields(att);
                    att.DataChangeSequence = 0;
                }

                await App.Engine.Database.WriteAttendance(this, packetAmmunition.Attendance, true);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (BaseAttendancePage.AttendancePage != null && BaseAttendancePage.AttendancePage.IsVisible)
                        await BaseAttendancePage.AttendancePage.RefreshLocalDataAsync();
                });
            }
            finally { bLockAmmunition = false; }
        }

        /// <summary>
        /// This flag is cleared in the finally of the member handler below.
        /// </summary>
        public Boolean bLockMember= false;

        /// <summary>
        /// Applies member records from another device. Each member and every attendance nested
        /// under its calibers is normalized, then both lists are inserted and the member management
        /// page is refreshed.
        /// </summary>
        public async Task onMemberReceived(string? receivedMessage, string ID, string deviceName) 
        {
            try
            {
                if (receivedMessage == null) return;

                var packetMember = JsonConvert.DeserializeObject<MemberSyncPacket>(receivedMessage);

                foreach (var mem in packetMember.ShooterDatas)
                {
                    RemoteConflictResolution.FlagRemoteQuarantineIfNeeded(mem);
                    RemoteConflictResolution.OverwriteVolatileFields(mem);
                    mem.DataChangeSequence = 0;
                    // Attendances nested under each caliber are normalized as well, because
                    // InsertMembers receives the whole member graph; a null Calibers or
                    // Attendances collection throws here.
                    foreach (var caliber in mem.Calibers)
                    {
                        foreach (var ammunition in caliber.Attendances)
                        {
                            RemoteConflictResolution.FlagRemoteQuarantineIfNeeded(ammunition);
                            RemoteConflictResolution.OverwriteVolatileFields(ammunition);
                            ammunition.DataChangeSequence = 0;
                        }
                    }
                }

                // The unfiltered members go through exactly the same per-member and nested
                // normalization as the filtered ones.
                foreach (var mem in packetMember.ShooterDatasUnfiltered)
                {
                    RemoteConflictResolution.FlagRemoteQuarantineIfNeeded(mem);
                    RemoteConflictResolution.OverwriteVolatileFields(mem);
                    mem.DataChangeSequence = 0;
                    foreach (var caliber in mem.Calibers)
                    {
                        foreach (var ammunition in caliber.Attendances)
                        {
                            RemoteConflictResolution.FlagRemoteQuarantineIfNeeded(ammunition);
                            RemoteConflictResolution.OverwriteVolatileFields(ammunition);
                            ammunition.DataChangeSequence = 0;
                        }
                    }
                }

                // Filtered members are inserted with true and unfiltered members with false, after
                // every object in both graphs has been normalized.
                await App.Engine.Database.InsertMembers(this, packetMember.ShooterDatas, true);
                await App.Engine.Database.InsertMembers(this, packetMember.ShooterDatasUnfiltered, false);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // CurrentContext is read on the UI thread at the time the callback runs, not
                    // when it was queued.
                    var page = IShooterManagementPage.CurrentContext;
                    if (page != null && page.IsVisible)
                        await page.RefreshLocalDataAsync();
                });
            }
            finally { bLockMember = false; }
        }

        /// <summary>
        /// This flag is cleared in the finally of the NFC login handler below.
        /// </summary>
        public Boolean bLockNFCSession_LoggingIN = false;
        /// <summary>
        /// Completes a login that another device confirmed by NFC. It sets the current user, shows
        /// a toast, and navigates back one page.
        /// </summary>
        public async Task onNFCSession_LoggingIN(string? receivedMessage, string ID, string deviceName) 
        {
            try
            {
                if (receivedMessage == null) return;
                ClientServerRequestResponse clientServerRequestResponse = JsonConvert.DeserializeObject<ClientServerRequestResponse>(receivedMessage);

                // Data is itself a JSON string holding a MemberSyncPacket, so it is deserialized a
                // second time. The first filtered member becomes the current user, and an empty
                // list leaves CurrentUser null.
                App.Engine.CurrentUser = JsonConvert.DeserializeObject<MemberSyncPacket>(clientServerRequestResponse.Data).ShooterDatas.FirstOrDefault();

                await App.Engine.sharedBGMethods.CreateToastMessageSuccessfull($"{App.Engine.CurrentUser.Firstname} {App.Engine.CurrentUser.Lastname} Ingelogd");

                // In Shell, ".." moves back one level; this is queued on the UI thread because
                // navigation has to run there.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // switch back to the main page
                    await Shell.Current.GoToAsync("..");
                });
            }
            finally { bLockNFCSession_LoggingIN = false; }
        }

        /// <summary>
        /// Logs this device out when a remote device requests it. If nobody is logged in, nothing
        /// happens. Otherwise it clears the user, shows a toast naming the sender, and restarts the
        /// login form if that form is showing.
        /// </summary>
        public async Task onReceiveLogout(string? receivedMessage, string ID, string deviceName) 
        {
            // if the user is logged inside on the device. Log that device out.
            if (App.Engine.CurrentUser != null)
            {
                // logout the device
                App.Engine.CurrentUser = null;

                await App.Engine.sharedBGMethods.CreateToastMessageSuccessfull($"Authenticatie via {deviceName}: Beveiligd Afsluiten.");

                // if the page is not null and its visable.
                if (logInOut.logInOut_Form_Singleton != null)
                {
                    // The form reset runs only when the singleton form exists and is visible;
                    // otherwise clearing the user and showing the toast are the whole effect.
                    if (logInOut.logInOut_Form_Singleton.IsVisible)
                    {
                        // reset the form to perform another login.
                        if (Device.IsInvokeRequired)
                        {
                            // The call is not awaited, so the handler returns before the form is
                            // reset. Both branches run the same steps: clear fields, wait one
                            // second, start beginOperation on the thread pool, and focus the IP
                            // entry.
                            Device.InvokeOnMainThreadAsync(async () =>
                            {
                                try
                                {
                                    logInOut.logInOut_Form_Singleton.ClearFields();
                                    await Task.Delay(1000);
                                    Task.Run(logInOut.logInOut_Form_Singleton.beginOperation);
                                    logInOut.logInOut_Form_Singleton.IPAdressEntry.Focus();
                                }
                                catch (Exception ex)
                                {
                                    // Any exception during the reset is written to the console and
                                    // swallowed, so it does not reach the caller.
                                    Console.WriteLine("ScanRouterServerClient : onConfigurationChanged error" + ex);
                                }
                            });
                        }
                        else
                        {
                            // This branch runs when the current thread needs no marshalling. It
                            // queues the same reset sequence on the thread pool without awaiting
                            // it.
                            Task.Run(async () =>
                            {
                                try
                                {
                                    logInOut.logInOut_Form_Singleton.ClearFields();
                                    await Task.Delay(1000);
                                    Task.Run(logInOut.logInOut_Form_Singleton.beginOperation);
                                    logInOut.logInOut_Form_Singleton.IPAdressEntry.Focus();
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("ScanRouterServerClient : onConfigurationChanged error" + ex);
                                }
                            });
                        }
                    }
                }
            }

            // The method always completes normally, whether or not a user was logged in.
            return;
        }

        /// <summary>
        /// Reloads the hidden-target blacklist and the device-to-weapon mappings from the internal
        /// database into the live Sytarex object. Only a null message stops the reload; the message
        /// content is not read.
        /// </summary>
        public async Task onII_DBConfigurationChanged(string? receivedMessage, string ID, string deviceName)
        {
            #region recieve configHeidelberg from the server

            if (receivedMessage == null) return;

            List<Sytarex_HiddenTargets> hiddenTargets = await App.Engine.Database.GetInternal_DB_SytarexHiddenTargetsAsync(this);

            foreach (Sytarex_HiddenTargets sytarexTarget in hiddenTargets)
            {
                // Each stored hidden target is added one at a time, with this server passed as the
                // caller.
                App.Engine.Sytarex.AddBlackListTarget(this, sytarexTarget);
            }

            Dictionary<string, string> deviceWeaponMappings = await App.Engine.Database.GetInternal_DB_WeaponMappingAsync(this);

            foreach (var KVPair in deviceWeaponMappings)
            {
                // Each stored key/value pair goes through the same UpdateWeaponMapping call that
                // IIHardwareConfigSend uses for fresh mappings.
                App.Engine.Sytarex.UpdateWeaponMapping(this, KVPair);
            }

            #endregion
        }

        /// <summary>
        /// Closes the application on remote request. How the message deserializes decides which
        /// reply is sent before shutdown starts.
        /// </summary>
        public async Task onIP_Connection_App_Close(string? receivedMessage, string ID, string deviceName)
        {
            #region recieve configHeidelberg from the server
            if (receivedMessage == null) return;

            // Some inputs deserialize to null rather than throwing, for example the text null or
            // an empty string; those inputs select the disconnect branch.
            ClientServerRequestResponse clientServerRequestResponse = JsonConvert.DeserializeObject<ClientServerRequestResponse>(receivedMessage);

            // connection server request response
            if (clientServerRequestResponse == null)
            {
                // The disconnect reply sends the current control server's own address and port and
                // identifies this side as a client.
                ClientServerErrorResponseDisconnect clientServerErrorResponseDisconnect = new ClientServerErrorResponseDisconnect(App.Engine.CommunicationsPassword);
                clientServerErrorResponseDisconnect.NewIPAdress = App.Engine.ControlServer.Ip_address;
                clientServerErrorResponseDisconnect.NewPort = App.Engine.ControlServer.Port;
                clientServerErrorResponseDisconnect.DeviceType = "client";
                // The hash of the sender's device name becomes the suffix of both the request ID
                // and the Send message type, so the reply can be matched to that device.
                string iv = clientServerErrorResponseDisconnect.ComputeMD5Hash(deviceName);
                clientServerErrorResponseDisconnect.RequestID = "ClientServerErrorResponseDisconnect" + "_" + iv;
                clientServerErrorResponseDisconnect.TargetDevice = "NA";
                Send(JsonConvert.SerializeObject(clientServerErrorResponseDisconnect), clientServerErrorResponseDisconnect.GetMessageType() + "_" + iv);

                // The close flag is set before shutdown is awaited, so code that checks it can see
                // the close in progress.
                App.Engine.ApplicationNeedsToClose = true;

                await ControlServerMessageProcesser.ShutdownApplication();
            }
            else
            {
                // The last underscore segment of the incoming ID is repeated twice. For example,
                // the ID Close_App_ab12 gives ab12_ab12, so the acknowledgement is sent as
                // Force_Close_ab12_ab12_ack.
                string lastID = ID.Split("_").Last() + "_" + ID.Split("_").Last();

                ClientServerRequestResponse response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                response.RequestID = "Force_Close_" + lastID;

                Send(JsonConvert.SerializeObject(response), "Force_Close_" + lastID + "_ack");

                App.Engine.ApplicationNeedsToClose = true;

                await ControlServerMessageProcesser.ShutdownApplication();
            }

            #endregion
        }

        /// <summary>
        /// This flag is cleared in the finally of the NFC ping handler below.
        /// </summary>
        public Boolean bLockNFCPing_Response = false;
        /// <summary>
        /// Stores a member's data after an NFC ping reply. If the reply's Message equals the ID the
        /// local NFC login is waiting for, the filtered Mem is stored; otherwise Mem_Unfiltered is
        /// stored with the false flag. The sender ID is then recorded.
        /// </summary>
        public async Task onNFCPing_Response(string? receivedMessage, string ID, string deviceName)
        {
            try
            {
                if (receivedMessage == null) return;
                var packetNFCPing = JsonConvert.DeserializeObject<ClientServerRequestResponse>(receivedMessage);

                if (App.Engine.NFCSession.LoggingInNFC.receiving_ID == packetNFCPing.Message)
                {
                    // Data is a second JSON layer holding an AttendanceSyncPacket; only its Mem
                    // member is used in this branch.
                    var mem = JsonConvert.DeserializeObject<AttendanceSyncPacket>(packetNFCPing.Data).Mem;

                    // The member's own attendances, and the ammunition under each one, are
                    // normalized and written first, before the member record itself.
                    foreach (var attendance in mem.Attendances)
                    {
                        RemoteConflictResolution.FlagRemoteQuarantineIfNeeded(attendance);
                        RemoteConflictResolution.OverwriteVolatileFields(attendance);
                        attendance.DataChangeSequence = 0;
                        foreach (var ammunition in attendance.Ammunitions)
                        {
                            RemoteConflictResolution.FlagRemoteQuarantineIfNeeded(ammunition);
                            RemoteConflictResolution.OverwriteVolatileFields(ammunition);
                            ammunition.DataChangeSequence = 0;
                        }
                    }

                    await App.Engine.Database.WriteAttendance(this, mem.Attendances, true);

                    // The member is normalized next, followed by every attendance and ammunition
                    // under its calibers, because InsertMembers stores that nested graph.
                    RemoteConflictResolution.FlagRemoteQuarantineIfNeeded(mem);
                    RemoteConflictResolution.OverwriteVolatileFields(mem);
                    mem.DataChangeSequence = 0;
                    foreach (var caliber in mem.Calibers)
                    {
                        foreach (var attendance in caliber.Attendances)
                        {
                            RemoteConflictResolution.FlagRemoteQuarantineIfNeeded(attendance);
                            RemoteConflictResolution.OverwriteVolatileFields(attendance);
                            attendance.DataChangeSequence = 0;
                            foreach (var ammunition in attendance.Ammunitions)
                            {
                                RemoteConflictResolution.FlagRemoteQuarantineIfNeeded(ammunition);
                                RemoteConflictResolution.OverwriteVolatileFields(ammunition);
                                ammunition.DataChangeSequence = 0;
                            }
                        }

                        // Ammunition attached directly to a caliber is handled separately from
                        // ammunition under that caliber's attendances, so both paths get
                        // normalized.
                        foreach (var ammunition in caliber.Ammunitions)
                        {
                            RemoteConflictResolution.FlagRemoteQuarantineIfNeeded(ammunition);
                            RemoteConflictResolution.OverwriteVolatileFields(ammunition);
                            ammunition.DataChangeSequence = 0;
                        }
                    }

                    // The single member is wrapped in a list because InsertMembers takes a list;
                    // true marks it as filtered data.
                    await App.Engine.Database.InsertMembers(this, new List<ShooterDataModel>() { mem }, true);
                }
                else
                {
                    // A reply that does not match the waiting NFC ID is stored through the
                    // unfiltered member, with false for both writes.
                    var mem = JsonConvert.DeserializeObject<AttendanceSyncPacket>(packetNFCPing.Data).Mem_Unfiltered;

                    foreach (var attendance in mem.Attendances)
                    {
                        RemoteConflictResolution.FlagRemoteQuarantineIfNeeded(attendance);
                        RemoteConflictResolution.OverwriteVolatileFields(attendance);
                        attendance.DataChangeSequence = 0;
                        foreach (var ammunition in attendance.Ammunitions)
                        {
                            RemoteConflictResolution.FlagRemoteQuarantineIfNeeded(ammunition);
                            RemoteConflictResolution.OverwriteVolatileFields(ammunition);
                            ammunition.DataChangeSequence = 0;
                        }
                    }

                    await App.Engine.Database.WriteAttendance(this, mem.Attendances, false);

                    RemoteConflictResolution.FlagRemoteQuarantineIfNeeded(mem);
                    RemoteConflictResolution.OverwriteVolatileFields(mem);
                    mem.DataChangeSequence = 0;
                    foreach (var caliber in mem.Calibers)
                    {
                        foreach (var attendance in caliber.Attendances)
                        {
                            RemoteConflictResolution.FlagRemoteQuarantineIfNeeded(attendance);
                            RemoteConflictResolution.OverwriteVolatileFields(attendance);
                            attendance.DataChangeSequence = 0;
                            foreach (var ammunition in attendance.Ammunitions)
                            {
                                RemoteConflictResolution.FlagRemoteQuarantineIfNeeded(ammunition);
                                RemoteConflictResolution.OverwriteVolatileFields(ammunition);
                                ammunition.DataChangeSequence = 0;
                            }
                        }

                        foreach (var ammunition in caliber.Ammunitions)
                        {
                            RemoteConflictResolution.FlagRemoteQuarantineIfNeeded(ammunition);
                            RemoteConflictResolution.OverwriteVolatileFields(ammunition);
                            ammunition.DataChangeSequence = 0;
                        }
                    }

                    await App.Engine.Database.InsertMembers(this, new List<ShooterDataModel>() { mem }, false);
                }

                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (BaseAttendancePage.AttendancePage != null && BaseAttendancePage.AttendancePage.IsVisible)
                    {
                        await BaseAttendancePage.AttendancePage.RefreshLocalDataAsync();
                    }
                });

                // The sender ID is recorded only after the writes succeeded; an exception earlier
                // skips this line, although the finally still runs.
                App.Engine.NFCSession.ReceivingDeviceID.Add(ID);
            }
            finally { bLockNFCPing_Response = false; }
        }

        /// <summary>
        /// This flag is cleared in the finally of the score-forwarding handler below.
        /// </summary>
        public Boolean bLockReceiveScoresToPatcher = false;
        /// <summary>
        /// Passes the request's Data string unchanged to Sytarex.Send_Shots and awaits it.
        /// </summary>
        public async Task ReceiveScoresToPatcher(string receivedMessage, string ID, string deviceName)
        {
            try
            {
                ClientServerRequest clientServerRequest = JsonConvert.DeserializeObject<ClientServerRequest>(receivedMessage);

                await App.Engine.Sytarex.Send_Shots(this, clientServerRequest.Data);
            }
            finally { bLockReceiveScoresToPatcher = false; }
        }

        /// <summary>
        /// This flag is cleared in the finally of the start-target handler below.
        /// </summary>
        public Boolean bLockClientServerStartTarget = false;
        /// <summary>
        /// Passes the request's Data string unchanged to Sytarex.StartTarget_Internal.
        /// </summary>
        public async Task ClientServerStartTarget(string receivedMessage, string ID, string deviceName)
        {
            try
            {
                ClientServerRequest clientServerRequest = JsonConvert.DeserializeObject<ClientServerRequest>(receivedMessage);

                await App.Engine.Sytarex.StartTarget_Internal(this, clientServerRequest.Data);
            }
            finally { bLockClientServerStartTarget = false; }
        }

        /// <summary>
        /// This flag is cleared in the finally of the remote start handler below.
        /// </summary>
        public Boolean bLockClientServerSytarexStart = false;
        /// <summary>
        /// Starts the target from a remote command. The scoring method is stored first so that it
        /// is already in place when StartTarget runs with the sender ID and the Remote Control
        /// label.
        /// </summary>
        public async Task ClientServerSytarexStart(string receivedMessage, string ID, string deviceName)
        {
            try
            {
                ClientServerRequest clientServerRequest = JsonConvert.DeserializeObject<ClientServerRequest>(receivedMessage);
                App.Engine.ScoringMethod = clientServerRequest.Data;
                App.Engine.Sytarex.StartTarget(this, ID, "Remote Control");
            }
            finally { bLockClientServerSytarexStart = false; }
        }

        /// <summary>
        /// This flag is cleared in the finally of the remote stop handler below.
        /// </summary>
        public Boolean bLockClientServerSytarexStop = false;
        /// <summary>
        /// Stops the target for the sender ID with the Remote Control label; the message body is
        /// not read.
        /// </summary>
        public async Task ClientServerSytarexStop(string receivedMessage, string ID, string deviceName)
        {
            try
            {
                App.Engine.Sytarex.StopTarget(this, ID, "Remote Control");
            }
            finally { bLockClientServerSytarexStop = false; }
        }

        /// <summary>
        /// This flag is cleared in the finally of the weapon position mapping handler below.
        /// </summary>
        public Boolean bLockIIWeaponPositionMapping = false;
        /// <summary>
        /// Data holds one serialized KeyValuePair of strings, in the form with Key and Value
        /// properties that Newtonsoft uses. The pair is applied with IInteractiveInterface_Instance
        /// as the caller, not this.
        /// </summary>
        public async Task IIWeaponPositionMapping(string receivedMessage, string ID, string deviceName)
        {
            try
            {
                ClientServerRequest clientServerRequest = JsonConvert.DeserializeObject<ClientServerRequest>(receivedMessage);

                KeyValuePair<string, string> KVPair = JsonConvert.DeserializeObject<KeyValuePair<string, string>>(clientServerRequest.Data);

                App.Engine.Sytarex.SetWeaponPositionMapping(IInteractiveInterface_Instance, KVPair);
            }
            finally { bLockIIWeaponPositionMapping = false; }
        }

        /// <summary>
        /// This flag is cleared in the finally of the blacklist removal handler below.
        /// </summary>
        public Boolean bLockIIRemoveBlacklisetScoringOjects = false;
        /// <summary>
        /// Data holds a KeyValuePair with an integer key and a string value; the key and value are
        /// passed, in that order, to ShowTargets_Client.
        /// </summary>
        public async Task IIRemoveBlacklisetScoringOjects(string receivedMessage, string ID, string deviceName)
        {
            try
            {
                ClientServerRequest clientServerRequest = JsonConvert.DeserializeObject<ClientServerRequest>(receivedMessage);

                KeyValuePair<int, string> hideObject = JsonConvert.DeserializeObject<KeyValuePair<int, string>>(clientServerRequest.Data);

                App.Engine.Sytarex.ShowTargets_Client(hideObject.Key, hideObject.Value);
            }
            finally { bLockIIRemoveBlacklisetScoringOjects = false; }
        }

        /// <summary>
        /// This flag is cleared in the finally of the blacklist add handler below.
        /// </summary>
        public Boolean bLockIIAddBlacklistScoringObjectWithExtendedBehaviur = false;
        /// <summary>
        /// Data is deserialized into one Sytarex_HiddenTargets object, which is added to the
        /// blacklist with IInteractiveInterface_Instance as the caller.
        /// </summary>
        public async Task IIAddBlacklistScoringObjectWithExtendedBehaviur(string receivedMessage, string ID, string deviceName)
        {
            try
            {
                ClientServerRequest clientServerRequest = JsonConvert.DeserializeObject<ClientServerRequest>(receivedMessage);

                Sytarex_HiddenTargets hideObject = JsonConvert.DeserializeObject<Sytarex_HiddenTargets>(clientServerRequest.Data);

                App.Engine.Sytarex.AddBlackListTarget(IInteractiveInterface_Instance, hideObject);
            }
            finally { bLockIIAddBlacklistScoringObjectWithExtendedBehaviur = false; }
        }

        /// <summary>
        /// IIHardwareConfigSend below does not change this flag.
        /// </summary>
        public Boolean bLockIIHardwareConfigSend = false;
        /// <summary>
        /// Replaces the stored weapon mappings with the received list and applies each one live. It
        /// then replies with this device's current position-to-weapon pairs. Unlike most handlers,
        /// the message itself is the bare list, not a ClientServerRequest.
        /// </summary>
        public async Task IIHardwareConfigSend(string receivedMessage, string ID, string deviceName)
        {
            // The port is set before the null check, so even a null message changes it.
            App.Engine.Sytarex.port = 8098;

            #region recieve configHeidelberg from the server

            if (receivedMessage == null) return;

            List<KeyValuePair<string, string>> configHeidelberg = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(receivedMessage);

            // The stored mappings are cleared before the new ones are written, so a mapping
            // missing from the list disappears. An empty list leaves no stored mappings at all.
            await App.Engine.Database.ClearInternal_DB_WeaponMappings(this);

            foreach (var KVPair in configHeidelberg)
            {
                await App.Engine.Database.SetInternal_DB_WeaponMapping(this, KVPair.Key, KVPair.Value);
                App.Engine.Sytarex.UpdateWeaponMapping(this, KVPair);
            }

            #endregion

            #region client config Heidelberg to the server

            // code 2
            List<KeyValuePair<string, string>> clientConfigHeidelberg = new List<KeyValuePair<string, string>>();

            // The reply is built from Positions after the live updates above, so it reflects what
            // was just applied. A position 1 holding weapon A becomes the pair (1, A).
            foreach (PositionData poss in App.Engine.Sytarex.Positions)
            {
                clientConfigHeidelberg.Add(new KeyValuePair<string, string>(poss.Position, poss.Weapon));
            }

            ClientServerRequest clientServerRequest = new ClientServerRequest(App.Engine.CommunicationsPassword);

            clientServerRequest.Request = $"{clientServerRequest.GetMessageType()}";

            clientServerRequest.Data = JsonConvert.SerializeObject(clientConfigHeidelberg);

            // The message type carries a hash of the list, so two replies with different contents
            // get different suffixes.
            Send(JsonConvert.SerializeObject(clientServerRequest), $"{clientServerRequest.GetMessageType()}_{clientConfigHeidelberg.Hash()}");

            #endregion
        }

        /// <summary>
        /// ClientServerHardwareConfigReset below does not change this flag.
        /// </summary>
        public Boolean bLockClientServerHardwareConfigReset = false;
        /// <summary>
        /// Tells the server the hardware configuration is being reset by sending the value true,
        /// then clears the local position list and the config timer. The send happens before the
        /// local state is cleared.
        /// </summary>
        public async Task ClientServerHardwareConfigReset(string receivedMessage, string ID, string deviceName)
        {
            #region client config Reset Heidelberg to the server

            // code 4
            bool b_ConfigResetRequest = true;

            ClientServerRequest clientServerRequest = new ClientServerRequest(App.Engine.CommunicationsPassword);

            clientServerRequest.Request = $"{clientServerRequest.GetMessageType()}";

            clientServerRequest.Data = JsonConvert.SerializeObject(b_ConfigResetRequest);

            Send(JsonConvert.SerializeObject(clientServerRequest), $"{clientServerRequest.GetMessageType()}_{b_ConfigResetRequest.Hash()}");

            #endregion

            // remove any remaining references to other devices
            App.Engine.Sytarex.Positions.Clear();

            // Remove time weapon mapping so it doesnt overwright
            App.Engine.Sytarex.configTimer = 0;
        }

        /// <summary>
        /// ClientServerShotRemoved below does not change this flag.
        /// </summary>
        public Boolean bLockClientServerShotRemoved = false;
        /// <summary>
        /// Data is a serialized string pair. ShotRemoved receives the Value first and the Key
        /// second.
        /// </summary>
        public async Task ClientServerShotRemoved(string receivedMessage, string ID, string deviceName)
        {
            ClientServerRequest clientServerRequest = JsonConvert.DeserializeObject<ClientServerRequest>(receivedMessage);

            KeyValuePair<string, string> weaponDescription = JsonConvert.DeserializeObject<KeyValuePair<string, string>>(clientServerRequest.Data);

            App.Engine.Sytarex.ShotRemoved(this, weaponDescription.Value, weaponDescription.Key);
        }

        /// <summary>
        /// ClientServerScoringObjectRemoved below does not change this flag.
        /// </summary>
        public Boolean bLockClientServerScoringObjectRemoved = false;
        /// <summary>
        /// Data is itself a JSON-encoded string, so it is deserialized again to drop the quotes;
        /// for example, "W1" in quotes becomes W1. The target is then shown for the sender ID with
        /// manual override set.
        /// </summary>
        public async Task ClientServerScoringObjectRemoved(string receivedMessage, string ID, string deviceName)
        {
            ClientServerRequest clientServerRequest = JsonConvert.DeserializeObject<ClientServerRequest>(receivedMessage);

            string receivedItem_Weapon = JsonConvert.DeserializeObject<string>(clientServerRequest.Data);

            await App.Engine.Sytarex.ShowTarget(ID, receivedItem_Weapon, bManualOverridePositionMappingCaller: true);
        }

        /// <summary>
        /// This flag is cleared in the finally of the position lookup handler below.
        /// </summary>
        public Boolean bLockClientServerGetMappedWeaponPosition = false;
        /// <summary>
        /// Finds the position mapped to the weapon named in Data and sends it back. It replies only
        /// when exactly one position matches; no match or several matches produce no message at
        /// all.
        /// </summary>
        public async Task ClientServerGetMappedWeaponPosition(string receivedMessage, string ID, string deviceName)
        {
            try
            {
                ClientServerRequest clientServerRequestResponse = JsonConvert.DeserializeObject<ClientServerRequest>(receivedMessage);

                List<PositionData> pos = App.Engine.Sytarex.Positions.Where(x => x.Weapon == clientServerRequestResponse.Data).ToList();

                if (pos.Count == 1)
                {
                    ClientServerRequestResponse response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                    response.RequestID = "Response_" + clientServerRequestResponse.Request;

                    ClientServerRequestResponse response_ClientServerRequestResponse = response;

                    response_ClientServerRequestResponse.Data = JsonConvert.SerializeObject(pos.FirstOrDefault());
                    // The Send message type adds the sender ID to the Response_ prefix, so the
                    // reply goes back to the device that asked.
                    Send(JsonConvert.SerializeObject(response), "Response_" + clientServerRequestResponse.Request + "_" + ID);
                    response_ClientServerRequestResponse = null;
                }
            }
            finally { bLockClientServerGetMappedWeaponPosition = false; }
        }

        /// <summary>
        /// This flag is cleared in the finally of the shot handler below.
        /// </summary>
        public Boolean bLockReceivedScoringObjectDatas = false;
        /// <summary>
        /// Adds one received shot to Sytarex.Shots before raising the Shot event and then the Hit
        /// event, so both handlers already see the new shot.
        /// </summary>
        public async Task ReceivedScoringObjectDatas(string? receivedMessage, string ID, string deviceName)
        {
            try
            {
                ClientServerRequest clientServerRequestResponse = JsonConvert.DeserializeObject<ClientServerRequest>(receivedMessage);
                App.Engine.Sytarex.Shots.Add(JsonConvert.DeserializeObject<VictoryShot>(clientServerRequestResponse.Data));

                await App.Engine.Sytarex.DataReceived(Interface.ICompetitionInput.SYTAREX, "Shot");
                await App.Engine.Sytarex.DataReceived(Interface.ICompetitionInput.SYTAREX, "Hit");
            }
            finally { bLockReceivedScoringObjectDatas = false; }
        }

        /// <summary>
        /// onDisconnect below does not change this flag.
        /// </summary>
        public Boolean bLockDisconnect = false;

        /// <summary>
        /// Resets the control server to READY and starts a reconnect, but only when Data is exactly
        /// DISCONNECT; the comparison is case-sensitive.
        /// </summary>
        public async Task onDisconnect(string receivedMessage, string ID, string deviceName)
        {
            #region recieve disconnect from remote device

            ClientServerRequest clientServerRequest = JsonConvert.DeserializeObject<ClientServerRequest>(receivedMessage);

            if (clientServerRequest.Data == "DISCONNECT")
            {

                // control server was ready
                App.Engine.ControlServer.controlServerState = ControlServerState.READY;

                // The one-millisecond delay yields once, and the reconnect is then started on the
                // thread pool without being awaited.
                await Task.Delay(1);
                Task.Run(APP_ReconnectBehaviour.TriggerReconnect);
            }
            #endregion
        }

        /// <summary>
        /// onClientServerErrorResponse_RedirectIP below does not change this flag.
        /// </summary>
        public Boolean bLockClientServerErrorResponseDisconnect = false;
        /// <summary>
        /// Switches to a different control server address sent by the remote side. It stores the
        /// new address and port, saves the address as a setting, restarts the connection page if it
        /// exists, and then triggers a reconnect.
        /// </summary>
        public async Task onClientServerErrorResponse_RedirectIP(string receivedMessage, string ID, string deviceName)
        {
            ClientServerErrorResponseDisconnect clientServerErrorResponseDisconnect = JsonConvert.DeserializeObject<ClientServerErrorResponseDisconnect>(receivedMessage);

            if (clientServerErrorResponseDisconnect != null)
            {
                // control server was not ready
                App.Engine.ControlServer.controlServerState = ControlServerState.REDIRECT;

                // The in-memory address and port change before the reconnect starts, so the
                // reconnect uses the new values.
                App.Engine.ControlServer.Ip_address = clientServerErrorResponseDisconnect.NewIPAdress;
                App.Engine.ControlServer.Port = clientServerErrorResponseDisconnect.NewPort;

                // The address is saved under SERVER_IP in the :ipc_cs: settings group.
                await App.Engine.Database.SetSetting(this, ":ipc_cs:", "SERVER_IP", clientServerErrorResponseDisconnect.NewIPAdress);

                // this makes it so the UI reflects the connection type and IP address
                if (IPConnection_gotoUrlPage.ipConnectionProcedure_Singleton != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        IPConnection_gotoUrlPage.ipConnectionProcedure_Singleton.hideLoad();
                        IPConnection_gotoUrlPage.ipConnectionProcedure_Singleton.beginOperation();
                    });
                }

                await Task.Delay(1);
                Task.Run(APP_ReconnectBehaviour.TriggerReconnect);
            }
        }

        public Boolean bLockClientServerRequest = false;

        /// <summary>
        /// The request is deserialized, but no state is changed and nothing is sent.
        /// </summary>
        public async Task onClientServerRequest(string receivedMessage, string ID, string deviceName)
        {
            ClientServerRequest clientServerRequest = JsonConvert.DeserializeObject<ClientServerRequest>(receivedMessage);
        }

        /// <summary>
        /// onClientServerRequestMessage below does not change this flag.
        /// </summary>
        public Boolean bLockClientServerRequestMessage = false;

        /// <summary>
        /// Delivers a text message. An awaitable message answers a pending request through the
        /// message system's DeviceModel. Any other message is added to the chat history, and the
        /// messages page is rebuilt if it is showing.
        /// </summary>
        public async Task onClientServerRequestMessage(string receivedMessage, string ID, string deviceName)
        {
            ClientServerRequest clientServerRequest = JsonConvert.DeserializeObject<ClientServerRequest>(receivedMessage);

            if (clientServerRequest.IsAwaitable)
            {
                // Responded is set before ResponseString in this order.
                App.Engine.MessageSystem.DeviceModel.Responded = true;
                App.Engine.MessageSystem.DeviceModel.ResponseString = clientServerRequest.Data;
            }
            else
            {
                App.Engine.MessageSystem.ChatMessages.Add(clientServerRequest.Data);

                if (MessagesPage.instance != null)
                {
                    if (MessagesPage.instance.IsVisible)
                    {
                        // A fresh source is built from the whole chat history rather than adding
                        // the one new item.
                        MessagesPage.instance.MessageHistory.Source = new MessageModelSource(App.Engine.MessageSystem.ChatMessages);
                    }
                }
            }
        }

        /// <summary>
        /// onACK below does not change this flag.
        /// </summary>
        public Boolean bLockACK = false;

        /// <summary>
        /// Records an acknowledgement under the sender ID. The first acknowledgement for an ID only
        /// goes into the dictionary. Every later one for the same ID replaces the dictionary entry
        /// and is also added to CurrentPacketResponses, so that list holds only the second and
        /// later acknowledgements.
        /// </summary>
        public async Task onACK(string receivedMessage, string ID, string deviceName)
        {
            ClientServerRequestResponse clientServerRequest = JsonConvert.DeserializeObject<ClientServerRequestResponse>(receivedMessage);

            if (App.Engine.CurrentPacketResponse.Any(x => x.Key == ID))
            {
                // store the client state...
                App.Engine.CurrentPacketResponse[ID] = clientServerRequest;
                App.Engine.CurrentPacketResponses.Add(clientServerRequest);
            }
            else
            {
                App.Engine.CurrentPacketResponse[ID] = clientServerRequest;
            }
        }

        /// <summary>
        /// onACKMessageSending below does not change this flag.
        /// </summary>
        public Boolean bLockACKMessageSending = false;

        /// <summary>
        /// Keeps only the latest acknowledgement for a sent message; each new one overwrites
        /// ResponsePacket.
        /// </summary>
        public async Task onACKMessageSending(string receivedMessage, string ID, string deviceName)
        {
            ClientServerRequestResponse clientServerRequest = JsonConvert.DeserializeObject<ClientServerRequestResponse>(receivedMessage);

            App.Engine.MessageSystem.DeviceModel.ResponsePacket = clientServerRequest;
        }

        /// <summary>
        /// Ignores the message body and shows the target for the sender ID under the REMOTE label,
        /// with manual override set.
        /// </summary>
        public async Task onScoreboardClear(string? receivedMessage, string ID, string deviceName) 
        {
            await App.Engine.Sytarex.ShowTarget(ID, "REMOTE", bManualOverridePositionMappingCaller: true);
        }
    }
}
