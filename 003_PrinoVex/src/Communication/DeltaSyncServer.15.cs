/*
 * Answers two kinds of client request: read requests, which return member data or run a heartbeat
 * loop, and sync requests, which return one date's attendance plus many full database tables. Each
 * reply is a ClientServerRequestResponse built with the communications password. Its RequestID is
 * "Response_" plus the incoming request type, its Data is text from GetCsvFromModel, and it goes
 * out through App.Engine.Communication.SendData with the caller's connect request. Both methods
 * catch every exception and log it instead of passing it to their caller, so a failed step means
 * no reply is sent.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.ViewModels;
using Makaretu.Dns;
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace PrinoVex.Communication;
internal partial class DeltaSyncServer
{
    /// <summary>
    /// Dispatches on the request type, and any type without a case falls through and does nothing.
    /// For ObjectRequest, Data must hold an integer that names a RequestOf value. If it holds
    /// non-numeric text, int.Parse throws, the catch below logs it, and nothing is sent.
    /// </summary>
    private async Task ProcessReadRequest(RequestDeltaSyncClientConnect connectRequest, ClientServerRequest clientServerRequest)
    {
        try
        {
            switch (clientServerRequest.Request)
            {
                case RequestSyncType.ObjectRequest:
                    // Windows fetches a database table
                    switch ((RequestOf)int.Parse(clientServerRequest.Data))
                    {
                        case RequestOf.MemberList:
                            // Makes one database lookup per member. The reply therefore costs as
                            // many queries as there are members plus one, and an empty member list
                            // sends an empty CSV.
                            List<ShooterDataModel> lidmaatschap = await App.Engine.Database.GetAllMembers();
                            List<MemberChangedDateResponse> ret = new List<MemberChangedDateResponse>();
                            foreach (var nlidmaatschap in lidmaatschap)
                            {
                                // The date record fetched by SynchronizationID gets Sex, Njbnummer
                                // and Birthdate copied onto it from the member row. If the lookup
                                // ever returned null, the next line would throw, and the whole
                                // reply would be dropped through the catch.
                                MemberChangedDateResponse suggest = await App.Engine.Database.GetShooterDataMemberDateBySyncID(nlidmaatschap.SynchronizationID);
                                suggest.Sex = nlidmaatschap.Sex;
                                suggest.Njbnummer = nlidmaatschap.Njbnummer;
                                suggest.Birthdate = nlidmaatschap.Birthdate;
                                ret.Add(suggest);
                            }

                            // With a RequestSyncType value, the concatenation in the next line
                            // uses the enum member name, giving "Response_ObjectRequest".
                            ClientServerRequestResponse response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                            response.RequestID = "Response_" + clientServerRequest.Request;
                            response.Data = GetCsvFromModel(ret.ToArray());

                            await App.Engine.Communication.SendData(connectRequest, response);
                            break;
                        // Matches the request but sends no reply.
                        case RequestOf.AttendanceList:
                            // Never send attendance
                            break;
                    }
                    break;
                // The counter rises by 5 per round, and the loop exits once it passes 180: after
                // round n it equals 5n, and 5n > 180 first holds at n = 37. That makes 37
                // heartbeats, each followed by one interval. With a 5-second interval, the task
                // stays busy for about 185 seconds.
                case RequestSyncType.HearbeatTimeStamp:
                    int count =0; 
                    while (true)
                    {
                        // Send a heartbeat at the configured interval, for a limited number of rounds
                        await App.Engine.Communication.SendHeartbeat(connectRequest);
                        // HeartbeatInterval is in seconds and is multiplied to milliseconds. A
                        // value of 0 sends all 37 heartbeats back to back. A negative value other
                        // than -1 makes Task.Delay throw, which the catch below logs.
                        await Task.Delay(App.Engine.DataSyncSettings.HeartbeatInterval * 1000);
                        count += 5;
                        if (count > 180)
                            break;
                    }
                    break;

            }
        }
        catch (Exception e)
        {
            // Logs the full exception text, including the stack trace from ToString.
            App.Engine.Logging.ReceivedException($"Low level exception processing request in DeltaSyncServer\r\n {e.ToString()}");
        }
    }
    // Responds to a request for information that is fetched from the server to the client Windows
    private async Task ProcessSyncRequest(ClientServerRequest clientServerRequest, RequestDeltaSyncClientConnect requestParam)
    {
        try
        {
            // Data must match "yyyy-MM-dd" exactly; any other shape throws FormatException, which
            // is logged, and nothing is sent. The null provider means the current culture is used.
            DateTime dateToSync = DateTime.ParseExact(clientServerRequest.Data, "yyyy-MM-dd", null);
            Debug.WriteLine($"Processing sync date {clientServerRequest.Data}");
            ClientServerRequestResponse clientServerRequestResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
            clientServerRequestResponse.RequestID = "Response_" + clientServerRequest.Request;

            // Only this list is filtered by the requested date. The tables loaded below are read
            // in full.
            List<Attendance> attendances = await App.Engine.Database.GetAllAttendees(dateToSync);

            // The queries run one after another, each awaited before the next starts. Any query
            // that throws skips the send and goes straight to the catch.
            List<Caliber> caliber               =        await App.Engine.Database.GetAllCalibers();
            List<CaliberTypes>caliberTypes      =        await App.Engine.Database.GetAllCaliberTypes();

            List<AmmunitionCategories> ammunitionCategories =  await App.Engine.Database.GetAllAmmunitionCategories();

            List<Ammunition> ammunition =                   await App.Engine.Database.GetAllAmmunition();
            List<WalletTransactionHistory> wallets =              await App.Engine.Database.GetAllWalletTransactionHistory();
            List<SalesDataHistory> sales =                        await App.Engine.Database.GetAllSalesDataHistory();
            List<AttendanceHistory> attendanceHistory =               await App.Engine.Database.GetAllAttendanceHistory();
            List<Attendance> attendees = await App.Engine.Database.GetAllAttendees();
            int attedners = await App.Engine.Database.GetAllAttendanceCount();
            List<AttendanceStatusType> attendanceStatus =     await App.Engine.Database.GetAllAttendanceStatus();
            List<MemberCategories> mc =                       await App.Engine.Database.GetAllMemberCategories();
            List<Target> targets =                            await App.Engine.Database.GetAllTargets();
            List<UserRoles> userroles =                       await App.Engine.Database.GetAllUserRoles();
            List<WeaponCategory> wc =                         await App.Engine.Database.GetAllWeaponCategories();
            List<SytarexResults> iccr =                           await App.Engine.Database.GetAllSytarexResults();
            List<WeaponTypes> wt =                     await App.Engine.Database.GetAllWeaponTypes();
            List<UserTagTypes> utt =                           await  App.Engine.Database.GetAllUserTagTypes();
            List<UserTags> ut =                           await  App.Engine.Database.GetAllUserTags();
            List<Weapons >weapons =                     await App.Engine.Database.GetAllWeapons();
            List<CanteenItems> ci =                           await  App.Engine.Database.GetAllCanteenItems();
            List<IntroduceeRegister> intreg =                      await  App.Engine.Database.GetAllIntroRegister();
            List<WeaponsHandoutHistory> wt2 =                  await App.Engine.Database.GetAllWeaponsHandoutHistory();
            List<SytarexTypes> icct =                             await App.Engine.Database.GetAllSytarexTypes();
            List<SytarexCards> iccc =                             await App.Engine.Database.GetAllSytarexCards();
            List<Setting> settings =                          await App.Engine.Database.GetAllSettings();
            List<UserSettings> users =                        await App.Engine.Database.GetAllUserSettings();

            // Each section is a label, a comma and that table's CSV, and the whole string array is
            // passed through GetCsvFromModel again. The reply is therefore CSV whose entries
            // themselves hold CSV. The first label is the numeric value of
            // RequestOf.AttendanceList, so ToLower has no effect on it. The other 23 labels are
            // fixed words, which makes 24 sections in this order. Renaming, reordering or dropping
            // a section changes the text the client receives.
            clientServerRequestResponse.Data = GetCsvFromModel([$"{((int)RequestOf.AttendanceList).ToString().ToLower()}" +
                $", {GetCsvFromModel(attendances.ToArray())}",
                $"Sales, {GetCsvFromModel(sales.ToArray())}",
                $"AttendanceStatus, {GetCsvFromModel(attendanceStatus.ToArray())}",
                $"Caliber, {GetCsvFromModel(caliber.ToArray())}",
                $"CaliberTypes, {GetCsvFromModel(caliberTypes.ToArray())}",
                $"AmmunitionCategories, {GetCsvFromModel(ammunitionCategories.ToArray())}",
                $"Ammunition, {GetCsvFromModel(ammunition.ToArray())}",
                $"Wallets, {GetCsvFromModel(wallets.ToArray())}",
                $"MemberCategories, {GetCsvFromModel(mc.ToArray())}",
                $"Targets, {GetCsvFromModel(targets.ToArray())}",
                $"UserRoles, {GetCsvFromModel(userroles.ToArray())}",
                $"WeaponCategories, {GetCsvFromModel(wc.ToArray())}",
                $"SytarexResults, {GetCsvFromModel(iccr.ToArray())}",
                $"WeaponTypes, {GetCsvFromModel(wt.ToArray())}",
                $"UserTagTypes, {GetCsvFromModel(utt.ToArray())}",
                $"UserTags, {GetCsvFromModel(ut.ToArray())}",
                $"Weapons, {GetCsvFromModel(weapons.ToArray())}",
                $"CanteenItems, {GetCsvFromModel(ci.ToArray())}",
                $"IntroRegister, {GetCsvFromModel(intreg.ToArray())}",
                $"WeaponsHandoutHistory, {GetCsvFromModel(wt2.ToArray())}",
                $"SytarexTypes, {GetCsvFromModel(icct.ToArray())}",
                $"SytarexCards, {GetCsvFromModel(iccc.ToArray())}",
                $"Settings, {GetCsvFromModel(settings.ToArray())}",
                $"UserSettings, {GetCsvFromModel(users.ToArray())}",
            ]);
            // The payload is sent once, only after every query and every CSV conversion has
            // succeeded.
            await App.Engine.Communication.SendData(requestParam, clientServerRequestResponse);
        }
        catch (Exception e)
        {
            // The failure is reported twice, through write_to_log and through the engine's
            // exception log.
            write_to_log(e, "Low level exception processing request in DeltaSyncServer");
            App.Engine.Logging.ReceivedException($"Low level exception processing request in DeltaSyncServer\r\n {e.ToString()}");
        }
    }
}
