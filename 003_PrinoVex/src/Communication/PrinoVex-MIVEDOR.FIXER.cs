/*
 * Handles one incoming live-sync message. The raw bytes are decoded as UTF-8 JSON into a
 * ClientServerRequest, and its Request string is used as a command name to pick a local database
 * operation on App.Engine.DatabaseLocalController, or PDF generation through Reporting. Each
 * handled command writes the operation's result back into the same request object and sends the
 * whole object back as JSON, tagged "Response_" plus the command name. Any exception thrown inside
 * the dispatch is turned into a single "Failed" reply for that command, so a caller always gets a
 * response tagged with the name it sent. The only exception is a command name that matches no
 * case.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.Drawing.Imaging;
using Makaretu.Dns;
using Newtonsoft.Json;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using System.Net.NetworkInformation;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// Entry point for one received datagram or message. remoteEndpoint is not read here, so
        /// every reply goes out through Send with only a tag and no address. If the command name
        /// matches no case, the switch falls through and nothing is sent at all.
        /// </summary>
        public async Task HandleData(byte[] data, IPEndPoint remoteEndpoint)
        {
#pragma warning disable CA1416
            // Deserialization happens before the try, so malformed JSON or a null result is not
            // handled by the catch below. Each case then casts request.Data and
            // request.JSONAdditional straight to a concrete model type. A value of any other
            // runtime type throws InvalidCastException, and the catch reports that as "Failed".
            ClientServerRequest request = JsonConvert.DeserializeObject<ClientServerRequest>(Encoding.UTF8.GetString(data));
            try
            {
                // Command names are matched exactly and case-sensitively. For example,
                // "savecaliber" matches nothing and gets no reply.
                switch (request.Request)
                {
                    // This is the shared pattern for the simple cases: cast Data, await one
                    // controller call, put its return value into Data, and echo the request.
                    // RequestID and any other fields the caller set go back unchanged, so the
                    // caller can match the reply to its request.
                    case "EventScoreAddUpdate_Single":
                        request.Data = await App.Engine.DatabaseLocalController.EventScoreAddUpdate((EventScore)request.Data);
                        // The reply tag is built from the command name. A
                        // "EventScoreAddUpdate_Single" request is answered with the tag
                        // "Response_EventScoreAddUpdate_Single".
                        Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                        break;

                    case "GetShooterMedicalInfo":
                        request.Data = await App.Engine.DatabaseLocalController.GetShooterMedicalInfo((ShooterDataModel)request.Data);
                        Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                        break;

                    case "ShooterTargetsExist":
                        // This is the only simple case that also reads JSONAdditional. It expects
                        // an AttendanceModel there and uses only its ShootingDate.
                        request.Data = await App.Engine.DatabaseLocalController.ShooterTargetsExist((Attendance)request.Data, ((AttendanceModel)request.JSONAdditional).ShootingDate);
                        Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                        break;

                    // A removal replies with whatever the controller returns for the removed
                    // category. The request's own data is not echoed back.
                    case "RemoveWeaponCategory":
                        request.Data = await App.Engine.DatabaseLocalController.RemoveWeaponCategory((WeaponCategory)request.Data);
                        Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                        break;
                    // The Save cases from here on share one shape. They save the entity, put the
                    // stored copy (with its RowGuid and LastChangeDate) into Data, and, on a node
                    // that is not the hub processor, post a line to the log viewer.
                    case "SaveWeaponCategory":
                        {
                            WeaponCategory wc = await App.Engine.DatabaseLocalController.SaveWeaponCategory((WeaponCategory)request.Data);
                            // The log viewer is fed only when IsHubProcessor is false. The change
                            // date is formatted as a four-digit year, then a two-digit month, then
                            // a two-digit day, with no separators.
                            if (App.Engine.IsHubProcessor == false) App.Engine.NewDataComingInFromLocalHubForLogViewer = $"Succesfully updated / added: {wc.RowGuid} ( change date: {wc.LastChangeDate.ToString("yyyyMMdd")})";
                            request.Data = wc;
                            Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                            break;
                        }
                
                    case "SaveCaliber":
                        {
                            Caliber c = await App.Engine.DatabaseLocalController.SaveCaliber((Caliber)request.Data);
                            if (App.Engine.IsHubProcessor == false) App.Engine.NewDataComingInFromLocalHubForLogViewer = $"Succesfully updated / added: {c.RowGuid} ( change date: {c.LastChangeDate.ToString("yyyyMMdd")})";
                            request.Data = c;
                            Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                            break;
                        }
                        
                    case "SaveWeapon":
                        {
                            // SaveWeapon returns a SaveWeaponResponse wrapper rather than the
                            // entity. So the log line reads RowGuid and LastChangeDate from
                            // w.Weapon, and the whole wrapper is what gets sent back.
                            SaveWeaponResponse w = await App.Engine.DatabaseLocalController.SaveWeapon((Weapon)request.Data);
                            if (App.Engine.IsHubProcessor == false) App.Engine.NewDataComingInFromLocalHubForLogViewer = $"Succesfully updated / added: {w.Weapon.RowGuid} ( change date: {w.Weapon.LastChangeDate.ToString("yyyyMMdd")})";
                            request.Data = w;
                            Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                            break;
                        }
                        
                    case "RemoveAmmunitionCategory":
                        request.Data = await App.Engine.DatabaseLocalController.RemoveAmmunitionCategory((AmmunitionCategories)request.Data);
                        Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                        break;
                    case "SaveAmmunitionCategory":
                        {
                            AmmunitionCategories ac = await App.Engine.DatabaseLocalController.SaveAmmunitionCategory((AmmunitionCategories)request.Data);
                            if (App.Engine.IsHubProcessor == false) App.Engine.NewDataComingInFromLocalHubForLogViewer = $"Succesfully updated / added: {ac.RowGuid} ( change date: {ac.LastChangeDate.ToString("yyyyMMdd")})";
                            request.Data = ac;
                            Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                            break;
                        }
                        
                    case "SaveAmmunition":
                        {
                            Ammunition a = await App.Engine.DatabaseLocalController.SaveAmmunition((Ammunition)request.Data);
                            if (App.Engine.IsHubProcessor == false) App.Engine.NewDataComingInFromLocalHubForLogViewer = $"Succesfully updated / added: {a.RowGuid} ( change date: {a.LastChangeDate.ToString("yyyyMMdd")})";
                            request.Data = a;
                            Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                            break;
                        }

                    case "SaveTarget":
                        {
                            Target t = await App.Engine.DatabaseLocalController.SaveTarget((Target)request.Data);
                            if (App.Engine.IsHubProcessor == false) App.Engine.NewDataComingInFromLocalHubForLogViewer = $"Succesfully updated / added: {t.RowGuid} ( change date: {t.LastChangeDate.ToString("yyyyMMdd")})";
                            request.Data = t;
                            Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                            break;
                        }
                        
                    // The cast expects Data to hold a List<WalletTransactionHistory> and
                    // JSONAdditional to hold a SalesDataHistoryEntry. A null list throws inside
                    // the foreach and is reported as "Failed".
                    case "StoreTransactions":
                        List<WalletTransactionHistory> wth = (List<WalletTransactionHistory>)request.Data;
                        // Transactions are awaited one at a time, in list order, so each is stored
                        // before the next starts. An empty list stores nothing but still goes on
                        // to the sales history step. If one store throws partway through, the
                        // earlier ones have already been written, and the reply is "Failed".
                        foreach (WalletTransactionHistory th in wth) await App.Engine.DatabaseLocalController.StoreTransaction(th); 
                        // The sales history entry is stored only after every transaction has been
                        // stored. Its result replaces the transaction list in the reply.
                        SalesDataHistory sh = await App.Engine.DatabaseLocalController.StoreSaleDataHistory((SalesDataHistoryEntry)request.JSONAdditional);
                        request.Data = sh;
                        Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                        break;

                    case "StoreAttendanceHistory":
                        AttendanceHistory attendanceHistory = await App.Engine.DatabaseLocalController.StoreAttendanceHistoryEntry((AttendanceHistory)request.Data);
                        request.Data = attendanceHistory;
                        Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                        break;

                    
                    case "SaveCaliberType":
                        {
                            CaliberTypes caliberType = await App.Engine.DatabaseLocalController.SaveCaliberType((CaliberTypes)request.Data);
                            if (App.Engine.IsHubProcessor == false) App.Engine.NewDataComingInFromLocalHubForLogViewer = $"Succesfully updated / added: {caliberType.RowGuid} ( change date: {caliberType.LastChangeDate.ToString("yyyyMMdd")})";
                            request.Data = caliberType;
                            Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                            break;
                        }

                    case "SaveWeaponType":
                        {
                            WeaponTypes weaponType = await App.Engine.DatabaseLocalController.SaveWeaponType((WeaponTypes)request.Data);
                            if (App.Engine.IsHubProcessor == false) App.Engine.NewDataComingInFromLocalHubForLogViewer = $"Succesfully updated / added: {weaponType.RowGuid} ( change date: {weaponType.LastChangeDate.ToString("yyyyMMdd")})";
                            request.Data = weaponType;
                            Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                            break;
                        }

                    case "SaveAttendanceStatus":
                        {
                            AttendanceStatusType statusType = await App.Engine.DatabaseLocalController.SaveAttendanceStatus((AttendanceStatusType)request.Data);
                            if (App.Engine.IsHubProcessor == false) App.Engine.NewDataComingInFromLocalHubForLogViewer = $"Succesfully updated / added: {statusType.RowGuid} ( change date: {statusType.LastChangeDate.ToString("yyyyMMdd")})";
                            request.Data = statusType;
                            Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                            break;
                        }

                    case "SaveBillingStatus":
                        {
                            MemberCategories memberCategory = await App.Engine.DatabaseLocalController.SaveBillingStatus((MemberCategories)request.Data);
                            if (App.Engine.IsHubProcessor == false) App.Engine.NewDataComingInFromLocalHubForLogViewer = $"Succesfully updated / added: {memberCategory.RowGuid} ( change date: {memberCategory.LastChangeDate.ToString("yyyyMMdd")})";
                            request.Data = memberCategory;
                            Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                            break;
                        }

                    case "SaveAdministrationRole":
                        {
                            UserRoles administrationRole = await App.Engine.DatabaseLocalController.SaveAdministrationRole((UserRoles)request.Data);
                            if (App.Engine.IsHubProcessor == false) App.Engine.NewDataComingInFromLocalHubForLogViewer = $"Succesfully updated / added: {administrationRole.RowGuid} ( change date: {administrationRole.LastChangeDate.ToString("yyyyMMdd")})";
                            request.Data = administrationRole;
                            Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                            break;
                        }

                    case "SaveStockItem":
                        {
                            CanteenItems stockItem = await App.Engine.DatabaseLocalController.SaveCanteenItem((CanteenItems)request.Data);
                            if (App.Engine.IsHubProcessor == false) App.Engine.NewDataComingInFromLocalHubForLogViewer = $"Succesfully updated / added: {stockItem.RowGuid} ( change date: {stockItem.LastChangeDate.ToString("yyyyMMdd")})";
                            request.Data = stockItem;
                            Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                            break;
                        }

                    // This stores the handout and returns a SaveWeaponHandoutHistoryResponse for
                    // the caller. The sibling command StoreWeaponHandoutHistory below only reports
                    // success or failure.
                    case "StoreWeaponHandout":
                        SaveWeaponHandoutHistoryResponse result = await App.Engine.DatabaseLocalController.StoreWeaponHandout((SaveWeaponHandoutHistoryData)request.Data);
                        request.Data = result;
                        Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                        break;

                    case "StoreWeaponHandoutHistory":
                        // A false return is turned into an exception on purpose, so the catch
                        // sends the standard "Failed" reply instead of a success.
                        if (await App.Engine.DatabaseLocalController.StoreWeaponHandoutHistory((SaveWeaponHandoutHistoryData)request.Data) == false) throw new Exception();
                        // On success, the request is echoed unchanged, because nothing was written
                        // into Data.
                        Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                        break;

                    
                    // SaveMemberSytarex and UpdateMemberFields below run identical steps: look up
                    // the Sytarex types, then save the card.
                    case "SaveMemberSytarex":
                        {
                            // The Setting in JSONAdditional must be read before the next line
                            // overwrites JSONAdditional. Swapping these two lines would make the
                            // cast fail on the anonymous object.
                            List<SytarexTypes> sytarexTypes = await App.Engine.DatabaseLocalController.GetSytarexTypes(((Setting)request.JSONAdditional).Type);
                            // JSONAdditional is replaced with an anonymous object. It serializes
                            // as a JSON object with a single SytarexTypes property holding the
                            // list.
                            request.JSONAdditional = new { SytarexTypes = sytarexTypes };
                            SytarexResults saveMemberSytarexResult = await App.Engine.DatabaseLocalController.SaveMemberSYTAREX((SytarexCards)request.Data);
                            request.Data = saveMemberSytarexResult;
                            Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                            break;
                        }

                    // This is handled exactly like SaveMemberSytarex, including reading the
                    // Setting's Type before JSONAdditional is replaced.
                    case "UpdateMemberFields":
                        {
                            List<SytarexTypes> sytarexTypes = await App.Engine.DatabaseLocalController.GetSytarexTypes(((Setting)request.JSONAdditional).Type);
                            request.JSONAdditional = new { SytarexTypes = sytarexTypes };
                            SytarexResults saveMemberSytarexResult = await App.Engine.DatabaseLocalController.SaveMemberSYTAREX((SytarexCards)request.Data);
                            request.Data = saveMemberSytarexResult;
                            Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                            break;
                        }

                    // The tag type list is fetched first and does not depend on the request. The
                    // tags for the shooter described by the UserTags in Data are fetched second.
                    case "GetShooterUserTags":
                        List<UserTagTypes> userTagTypes = await App.Engine.DatabaseLocalController.GetUserTagTypes();
                        request.Data = await App.Engine.DatabaseLocalController.GetShooterUserTags((UserTags)request.Data);
                        // This replaces whatever the caller put in JSONAdditional with the tag
                        // type list. It serializes as an object with a UserTagTypes property.
                        request.JSONAdditional = new { UserTagTypes = userTagTypes };
                        Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                        break;

                    case "DeleteMemberUserTag":
                        request.Data = await App.Engine.DatabaseLocalController.DeleteMemberUserTag((UserTags)request.Data);
                        Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                        break;
                    
                    // The Setting from JSONAdditional is captured into a local before anything
                    // else runs. That is why JSONAdditional can safely be overwritten later in
                    // this case.
                    case "SaveMemberUserTag":
                        Setting setting = (Setting)request.JSONAdditional;
                        List<UserSettings> userSettings = await App.Engine.DatabaseLocalController.GetUserSettings(setting.Type);
                        // Reporting.SettingInfo is only called when settings were returned. A null
                        // list skips it and still continues to save the tag.
                        if (userSettings != null) Reporting.SettingInfo(userSettings, "");
                        UserTags savedMemberUserTag = await App.Engine.DatabaseLocalController.SaveMemberUserTag((UserTags)request.Data);
                        request.Data = savedMemberUserTag;
                        // The reply carries the settings under a UserSettings property. When the
                        // lookup returned null, that property is null.
                        request.JSONAdditional = new { UserSettings = userSettings };
                        Send(JsonConvert.SerializeObject(request), "Response_" + request.Request);
                        break;
                    // PDF generation goes through Reporting rather than the database controller.
                    // The PdfResult replaces the PdfData in the reply.
                    case "GetPdf":
                    {
                        PdfResult pdfResult = await Reporting.GeneratePdf((PdfData)request.Data);
                        request.Data = pdfResult;
                        // The tag is written as a literal here. It has the same value as
                        // "Response_" + request.Request for this case.
                        Send(JsonConvert.SerializeObject(request), "Response_GetPdf");
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null) ex = ex.InnerException;
                // This error reply is a new ClientServerRequestResponse, built with the engine's
                // CommunicationsPassword. It is not the original request, so fields the caller set
                // other than the command name are not returned. RequestID carries the command name
                // and Data is the fixed string "Failed". The innermost exception found by the loop
                // above is not included in the message.
                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), "Response_" + request.Request);
            }
#pragma warning restore CA1416 // Validate platform compatibility
        }
    }
}
