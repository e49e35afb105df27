/*
 * Handles one client request at a time. A JSON envelope is parsed into a request name and a string
 * payload, the name picks a controller query, and the query result is serialized into the Data of
 * an "Ok" response. That response is serialized again and passed to Send with the command
 * "Response_" plus the request name, so the reply's Data is a JSON string nested inside JSON. A
 * new CustomController is made on every call, so no state carries over between requests. The
 * connect handshake only chooses between test and live mode from stored preferences.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Controllers;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Syncfusion.License;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    internal class DeltaSyncServer
    {
        /// <summary>
        /// Reads members and attendance history changed since request.LastSync, plus all
        /// attendances, through separate controllers, awaiting each query in turn.
        /// </summary>
        public async Task TestDb(RequestDeltaSyncClientConnect request) 
        {
            List<string> tables = new List<string>() { "ShooterDataModel", "Attendance", "WalletTransactionHistory", "WeaponHandoutHistory", "SalesDataHistory", "Setting" };
            MemberController memberController = new MemberController();
            List<MemberChangedDateResponse> members = await memberController.GetMembers(request.LastSync);
            AttendanceController attendanceController = new AttendanceController();
            List<AttendanceHistory> attendances = await attendanceController.GetAllHistoryByTimestamp(request.LastSync);
            List<Attendance> att = await attendanceController.GetAllAttendances();
        }
        public async Task DeltaSyncServ(string requestStr)
        {
            

            // cr.Data is itself a string, and each case reads it its own way: as JSON of a request
            // type, as plain text, or as a number.
            ClientServerRequest cr = JsonConvert.DeserializeObject<ClientServerRequest>(requestStr);
            ClientServerRequestResponse res = new ClientServerRequestResponse();
            ClientServerRequestResponse resDebug = new ClientServerRequestResponse();

            // Status is set before the switch and never changed, so every reply carries "Ok". A
            // request name with no matching case leaves the switch without sending anything.
            res.Status = "Ok";
            resDebug.Status = "Ok";

            var _customController = new CustomController();

            switch (cr.Request)
            {
                case "InitClientConnect":
                    // This deserialization sits outside the try, so a malformed payload throws out
                    // of the method rather than reaching the catch.
                    RequestDeltaSyncClientConnect request = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(cr.Data);
                    string masterKey = request.MasterKey;
                    string jsonstr = "";
                    string jsonstrDebug = "";
                    try
                    {
                        string result = "";
                        string resultDebug = "";

                        bool usingTest = false;

                        // The UseTest preference forces test mode. Otherwise the client's
                        // MasterKey must equal the stored one. When no MasterKey is stored, the
                        // default is a new random GUID on each call, so the comparison fails and
                        // test mode is chosen.
                        if (Preferences.Get("UseTest", false))
                        {
                            usingTest = true;
                        }
                        else
                        {
                            if (request.MasterKey == Preferences.Get("MasterKey", Guid.NewGuid().ToString()))
                                usingTest = false;
                            else
                                usingTest = true;
                        }



                    }
                    catch (Exception exc)
                    {

                    }
                    break;
                case "GetClubNames":


                    res.Data = Newtonsoft.Json.JsonConvert.SerializeObject((await _customController.GetClubNames()));


                    Send(JsonConvert.SerializeObject(res), "Response_" + cr.Request);
                    break;
                case "GetClubGallery":


                    res.Data = Newtonsoft.Json.JsonConvert.SerializeObject((await _customController.GetClubGallery()));


                    Send(JsonConvert.SerializeObject(res), "Response_" + cr.Request);
                    break;
                case "GetClubGalleryImages":


                    res.Data = Newtonsoft.Json.JsonConvert.SerializeObject((await _customController.GetClubGalleryImagesForClub()));


                    Send(JsonConvert.SerializeObject(res), "Response_" + cr.Request);
                    break;
                case "GetTarget":


                    // cr.Data is already a string, so serializing it again turns it into a JSON
                    // string literal: the payload abc becomes "abc" with quotes, which is then
                    // escaped once more inside the response.
                    res.Data = Newtonsoft.Json.JsonConvert.SerializeObject(cr.Data);


                    Send(JsonConvert.SerializeObject(res), "Response_" + cr.Request);
                    break;
                case "GetCurrentUser":


                    res.Data = Newtonsoft.Json.JsonConvert.SerializeObject((await _customController.GetCurrentUser()));


                    Send(JsonConvert.SerializeObject(res), "Response_" + cr.Request);
                    break;
                case "GetSetting":
                    

                    res.Data = Newtonsoft.Json.JsonConvert.SerializeObject((await _customController.GetSetting()));

                    
                    Send(JsonConvert.SerializeObject(res), "Response_" + cr.Request);
                    break;
                case "GetSettingInt":
                    

                    // The raw payload is passed on unparsed as the setting key.
                    res.Data = Newtonsoft.Json.JsonConvert.SerializeObject((await _customController.GetSettingInt64(cr.Data)));


                    Send(JsonConvert.SerializeObject(res), "Response_" + cr.Request);
                    break;
                case "GetShootersBySytarexTag":
                    res.Data = Newtonsoft.Json.JsonConvert.SerializeObject((await _customController.GetShootersBySytarexTag(cr.Data)));


                    Send(JsonConvert.SerializeObject(res), "Response_" + cr.Request);
                    break;
                case "GetMemberByPersonID":


                    res.Data = Newtonsoft.Json.JsonConvert.SerializeObject((await _customController.GetMemberByPersonID(cr.Data)));


                    Send(JsonConvert.SerializeObject(res), "Response_" + cr.Request);
                    break;

                case "CallMember":
                    CallMemberRequest cmrequest = new CallMemberRequest();
                    // The payload must be JSON for a CallMemberRequest; the result replaces the
                    // empty instance created just above.
                    cmrequest = Newtonsoft.Json.JsonConvert.DeserializeObject<CallMemberRequest>(cr.Data);

                    res.Data = Newtonsoft.Json.JsonConvert.SerializeObject((await _customController.CallMember(cmrequest)));


                    Send(JsonConvert.SerializeObject(res), "Response_" + cr.Request);
                    break;
                case "GetMemberByName":


                    res.Data = Newtonsoft.Json.JsonConvert.SerializeObject((await _customController.GetMemberByName(cr.Data)));


                    Send(JsonConvert.SerializeObject(res), "Response_" + cr.Request);
                    break;


                case "GetMemberById":


                    // Convert.ToInt64 throws FormatException for a non-numeric payload and returns
                    // 0 for null. No try surrounds this call, so the exception ends the task and
                    // no reply is sent.
                    res.Data = Newtonsoft.Json.JsonConvert.SerializeObject((await _customController.GetMemberById(Convert.ToInt64(cr.Data))));


                    Send(JsonConvert.SerializeObject(res), "Response_" + cr.Request);
                    break;
                case "GetRecentFeed":


                    res.Data = Newtonsoft.Json.JsonConvert.SerializeObject((await _customController.GetRecentFeed()));


                    Send(JsonConvert.SerializeObject(res), "Response_" + cr.Request);
                    break;


            }
        }
        /// <summary>
        /// command tells the receiver which request a reply answers, for example
        /// Response_GetSetting for a GetSetting request.
        /// </summary>
        public void Send(string data, string command)
        {
         
        }

        public void Send(int type, object objectToSend)
        {
      
        }
    }
}
