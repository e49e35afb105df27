/*
 * Pulls changed records from a remote peer over TCP and writes them into the local database
 * models. StartSync refreshes user tag data, then sends "IsNewerRecord" to learn which data groups
 * have newer records. For each flagged group it queues requests with AddToQueue, reads each reply
 * with ReceiveStringMessageFromTcpClient, parses the JSON into model lists and hands them to the
 * matching Dm* class. Wallet transactions and sales history are fetched on every run. It ends by
 * storing the time captured at the start as OT_UpdateAt in both settings objects and saving them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Communication.Models;


namespace PrinoVex.Communication
{
    /// <summary>
    /// AddToQueue, ReceiveStringMessageFromTcpClient, _RemoteIP and _LocalIP are not declared in
    /// this class. Every request carries App.Engine.CommunicationsPassword together with the two
    /// addresses.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Declared async void, so a caller cannot await it or catch its exceptions. Only the four
        /// settings writes at the end are guarded by try/catch.
        /// </summary>
        private async void StartSync()
        {
            // Yields first so the caller gets control back before any database or network work
            // starts.
            await Task.Yield();

            // Integer division rounds down: MaxDataPointRecords 9999 gives 4999 and 12000 gives
            // 6000. A value of 0 or less, or a null App.Engine, gives 5000.
            int MaxCount = App.Engine != null && App.Engine.MaxDataPointRecords > 0 ? App.Engine.MaxDataPointRecords / 2 : 5000;
            int MinCount = 1;
            int Count = 1;
            bool SyncAllMembers = false;
            bool isOnline = false;
            DateTime MemberDateTime = App.ApplicationLoadedUTC;
            // Captured before any data is fetched. The local time of the start, not the end, is
            // what gets stored as OT_UpdateAt.
            DateTime ServerDateTime = DateTime.Now;
            int MemberOffsetMultiplier = 12;
            int MemberOffset = 0;      

            // Runs before the first request is queued, so the user tag data is refreshed even when
            // the server reports no changes.
            var UserTagSyncResult = await DmUserTag.SyncUserTagData();

            await Task.Delay(250);

            if (SyncAllMembers == true)
            {
                // Requests and replies are paired by order. Each request is queued and its reply
                // is read straight away, so the next read must belong to the request just queued.
                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "GetMemberlastChangedDate", Data = string.Empty, StatusMessage = "Leden overzicht..." });

                // The reply is handed to DmMember and then wallet data is refreshed. Member dates
                // are updated before the wallet step runs.
                List<MemberChangedDateResponse> members = Json.CheckForJson<List<MemberChangedDateResponse>>(await ReceiveStringMessageFromTcpClient());
                await DmMember.UpdateMemberSyncResponseData(members);
                await Task.Delay(250);
                await DmWallet.UpdateWalletTransactionDataChanged();
            }

            // The reply's boolean flags decide which of the following blocks run. A group whose
            // flag is false is skipped entirely for this run.
            AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "IsNewerRecord", Data = string.Empty, StatusMessage = "Controleer gegevens ophalen..." });
            var CheckData = Json.CheckForJson<IsNewerRecordResponse>( await ReceiveStringMessageFromTcpClient());

            await Task.Delay(500);

            // Attendance rows are saved first, then the attendance history refresh runs, then the
            // status types are fetched.
            if (CheckData.Attendance)
            {
                // Every "All:0:" request asks for up to MaxCount rows: half of MaxDataPointRecords,
                // or 5000 when that is not set. After this block Count holds the number of
                // attendance rows received.
                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetAttendance", Data = "All:0:" + MaxCount, StatusMessage = "Aanwezigheid..." });
                List<Attendance> attendance = Json.CheckForJson<List<Attendance>>( await ReceiveStringMessageFromTcpClient());
                // After this line Count equals the number of attendance rows received, so a full
                // page equals MaxCount.
                Count = attendance.Count;
                await DmAttendance.UpdateAttendanceFromList(attendance);
                await DmAttendanceHistory.UpdateAttendanceHistoryDataChanged();

                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetAttendanceStatusTypes", Data = string.Empty, StatusMessage = "Aanwezigheid status..." });
                List<AttendanceStatusType> statustypes = Json.CheckForJson<List<AttendanceStatusType>>( await ReceiveStringMessageFromTcpClient());
                await DmAttendanceStatusType.UpdateAttendanceStatusTypeFromList(statustypes);                
            }

            // Caliber records are fetched and saved before their categories.
            if (CheckData.Caliber)
            {
                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetCaliber", Data = "All:0:" + MaxCount, StatusMessage = "Kaliber..." });
                List<Caliber> caliberList = Json.CheckForJson<List<Caliber>>( await ReceiveStringMessageFromTcpClient());
                await DmCaliber.UpdateCaliberFromList(caliberList);

                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetCaliberCategories", Data = string.Empty, StatusMessage = "Kaliber categorie..." });
                List<CaliberTypes> CaliberCategories = Json.CheckForJson<List<CaliberTypes>>( await ReceiveStringMessageFromTcpClient());            
                await DmCaliberType.UpdateCaliberTypeFromList(CaliberCategories);
            }

            // Here categories come first: ammunition categories are saved before the ammunition
            // records.
            if (CheckData.Ammunition)
            {
                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetAmmunitionCategories", Data = string.Empty, StatusMessage = "Munitie categorie..." });
                List<AmmunitionCategories> AmmunitionCategories = Json.CheckForJson<List<AmmunitionCategories>>( await ReceiveStringMessageFromTcpClient());
                await DmAmmunitionCategories.UpdateAmmunitionCategoryFromList(AmmunitionCategories);

                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetAmmunition", Data = "All:0:" + MaxCount, StatusMessage = "Munitie..." });
                List<Ammunition> AmmunitionList = Json.CheckForJson<List<Ammunition>>( await ReceiveStringMessageFromTcpClient());
              
                await DmAmmunition.UpdateAmmunitionFromList(AmmunitionList);

                
            }

            // Fixed 300 ms pauses separate the next groups and are taken whether or not a group
            // ran.
            await Task.Delay(300);

            if (CheckData.MemberCategories)
            {
                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetMemberCategories", Data = string.Empty, StatusMessage = "Lid categorie..." });
                List<MemberCategories> MemberCategories = Json.CheckForJson<List<MemberCategories>>( await ReceiveStringMessageFromTcpClient()); 
                await DmMemberCategory.UpdateMemberCategoryFromList(MemberCategories);
            }

            await Task.Delay(300);

            if (CheckData.Targets)
            {
                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetTargets", Data = "All:0:" + MaxCount, StatusMessage = "Schietschijf..." });
                List<Target> TargetList = Json.CheckForJson<List<Target>>( await ReceiveStringMessageFromTcpClient()); 
                await DmTarget.UpdateTargetFromList(TargetList);
            }

            await Task.Delay(300);

            // When UserRoles is set, no request is sent; only an extra 300 ms pause is added.
            if (CheckData.UserRoles)
            {
                await Task.Delay(300);
            }

            // Besides weapons, this flag also drives user tag types, user tags, canteen items and
            // weapon handout history. None of them sync unless Weapons is set.
            if (CheckData.Weapons)
            {
                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetWeaponCategories", Data = string.Empty, StatusMessage = "Wapen categorie..." });
                List<WeaponCategory> WeaponCategories = Json.CheckForJson<List<WeaponCategory>>( await ReceiveStringMessageFromTcpClient());                
                await DmWeaponCategory.UpdateWeaponCategoryFromList(WeaponCategories);

                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetWeaponTypes", Data = string.Empty, StatusMessage = "Wapen type..." });
                List<WeaponTypes> WeaponTypes = Json.CheckForJson<List<WeaponTypes>>( await ReceiveStringMessageFromTcpClient());
                await DmWeaponType.UpdateWeaponTypeFromList(WeaponTypes);

                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetUserTagTypes", Data = string.Empty, StatusMessage = "Studie type..." });
                List<UserTagTypes> TagTypes = Json.CheckForJson<List<UserTagTypes>>( await ReceiveStringMessageFromTcpClient());
                await DmUserTagType.UpdateUserTagTypeFromList(TagTypes);

                // User tag types are saved before the tags themselves, and both before the
                // weapons.
                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetUserTags", Data = "All:0:" + MaxCount, StatusMessage = "Studie..." });
                List<UserTags> Tags = Json.CheckForJson<List<UserTags>>( await ReceiveStringMessageFromTcpClient());
                await DmUserTag.UpdateUserTagFromList(Tags);

                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetWeapon", Data = "All:0:" + MaxCount, StatusMessage = "Wapen..." });
                List<Weapons> Weapons = Json.CheckForJson<List<Weapons>>( await ReceiveStringMessageFromTcpClient());
                // Weapons are saved one at a time because each result decides the next step.
                foreach (var weapon in Weapons)
                {
                    var update = await DmWeapon.UpdateWeaponFromEntry(weapon);
                    // Three cases follow. Succeeded with a Picture longer than 100 characters does
                    // nothing more, and Identical does nothing. Any other result adds a new
                    // record, including Succeeded with an empty Picture or one of 100 characters
                    // or fewer.
                    if (update == SaveWeaponResponse.Succeeded && !string.IsNullOrEmpty(weapon.Picture) && weapon.Picture.Length > 100) 
                    {
                    }
                    else if (update == SaveWeaponResponse.Identical)
                    {
                    }
                    else
                    {
                        await DmWeapon.AddWeaponRecordFromEntry(weapon);
                        
                    }
                }

                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetCanteenItems", Data = "All:0:" + MaxCount, StatusMessage = "Kantine artikellen..." });
                List<CanteenItems> CanteenItems = Json.CheckForJson<List<CanteenItems>>( await ReceiveStringMessageFromTcpClient());
                await DmCanteenItem.UpdateCanteenItemFromList(CanteenItems);

                // This request sends "true" as Data instead of a row limit.
                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetWeaponHandoutDataChanged", Data = "true", StatusMessage = "Wapen uitgifte..." });
                // The reply is read off the connection before the next request. The refresh call
                // that follows takes no arguments.
                List<WeaponsHandoutHistory> _WeaponsHandoutHistory = Json.CheckForJson<List<WeaponsHandoutHistory>>( await ReceiveStringMessageFromTcpClient());
                await DmWeaponHandoutHistory.UpdateWeaponHandoutHistoryDataChanged();
            }

            // Introducee register rows are limited by the same MaxCount as the other "All:0:"
            // requests, for example "All:0:6000".
            if (CheckData.IntroducteeRegister)
            {
                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetIntroduceeRegister", Data = "All:0:" + MaxCount, StatusMessage = "Introducees status..." });
                List<IntroduceeRegister> IntroducteeRegister = Json.CheckForJson<List<IntroduceeRegister>>( await ReceiveStringMessageFromTcpClient());
                await DmIntroduceeRegister.UpdateIntroduceeRegisterFromList(IntroducteeRegister);
            }

            // Card types are saved before the cards, in the same category-then-items order used
            // elsewhere.
            if (CheckData.SytarexCards)
            {
                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetSytarexCardTypes", Data = string.Empty, StatusMessage = "Wedstrijdkaart type..." });
                List<SytarexTypes> SytarexCardTypes = Json.CheckForJson<List<SytarexTypes>>( await ReceiveStringMessageFromTcpClient());
                await DmSytarexCardType.UpdateSytarexCardTypeFromList(SytarexCardTypes);

                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetSytarexCards", Data = "All:0:" + MaxCount, StatusMessage = "Wedstrijdkaart..." });
                List<SytarexCards> SytarexCards = Json.CheckForJson<List<SytarexCards>>( await ReceiveStringMessageFromTcpClient());
                await DmSytarexCard.UpdateSytarexCardFromList(SytarexCards);
            }

            if(CheckData.SytarexResults)
            {
                AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetSytarexResults", Data = "All:0:" + MaxCount, StatusMessage = "Wedstrijd score..." });
                List<SytarexResults> SytarexResults = Json.CheckForJson<List<SytarexResults>>( await ReceiveStringMessageFromTcpClient());
                await DmSytarexResult.UpdateSytarexResultFromList(SytarexResults);
            }

            // No flag guards this request, and its Data is empty, so no row limit is sent.
            AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetWalletTransactionHistory", Data = string.Empty, StatusMessage = "Wallet..." });            
            List<WalletTransactionHistory> WalletTransactionHistory = Json.CheckForJson<List<WalletTransactionHistory>>( await ReceiveStringMessageFromTcpClient());
            // Each transaction is saved with its own awaited call, in the order the server
            // returned them.
            foreach(WalletTransactionHistory w in WalletTransactionHistory)
            {
                await DmWallet.UpdateWalletTransactionFromEntry(w);
            }
            
            
            // No flag guards this request either; sales history is fetched and saved one entry at
            // a time on every run.
            AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "Response_GetSalesDataHistory", Data = string.Empty, StatusMessage = "Historie..." });            
            List<SalesDataHistory> SalesDataHistory = Json.CheckForJson<List<SalesDataHistory>>( await ReceiveStringMessageFromTcpClient());
            foreach( SalesDataHistory s in SalesDataHistory)
            {
                await DmSalesDataHistory.UpdateSalesDataHistoryFromEntry(s);
            }
 

            // The four settings steps sit in separate try blocks, so a failure in one is logged
            // and the rest still run. The timestamp is set before each save so the saved settings
            // carry it.
            try { App.Communication.Settings.OT_UpdateAt = ServerDateTime; } catch (Exception SET133) { Debug.PrintToLog("Exception", "DeltaSyncClient.StartSync.505", SET133.GetType().Name + ": " + SET133.Message, DateTime.Now); }
            // The communication settings are saved through OT_SetSetting, with App._usersettings
            // passed as the argument.
            try { await App.Communication.Settings.OT_SetSetting(App._usersettings); } catch (Exception SET134) { Debug.PrintToLog("Exception", "DeltaSyncClient.StartSync.506", SET134.GetType().Name + ": " + SET134.Message, DateTime.Now); }
            // The same start time is copied into App._usersettings, so both settings objects hold
            // one value.
            try { App._usersettings.OT_UpdateAt = ServerDateTime; } catch (Exception SET135) { Debug.PrintToLog("Exception", "DeltaSyncClient.StartSync.505", SET135.GetType().Name + ": " + SET135.Message, DateTime.Now); }
            // A failure here is logged with the exception type and message under the same location
            // tag as the other save.
            try {await App._usersettings.OT_SetSetting(App._usersettings); } catch (Exception SET136) { Debug.PrintToLog("Exception", "DeltaSyncClient.StartSync.506", SET136.GetType().Name + ": " + SET136.Message, DateTime.Now); }
        }
    }
}
