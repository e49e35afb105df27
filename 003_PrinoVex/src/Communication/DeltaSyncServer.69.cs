/*
 * Two request handlers reply to a client. One deletes attendance history rows for a date and
 * attendance ID, and the other returns the user roles list. Each reply has a RequestID of
 * "Response_" plus the incoming request name, and Send receives that same string.
 */
using System.Net.Sockets;
using Newtonsoft.Json;
using EASendMail;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        public async Task RequestAttendanceHistoryDelete(ClientServerRequest rq, AttendanceHistory rqo)
        {
            // The date goes into the SQL text with backslashes and single quotes doubled. The ID
            // is inserted as a number.
            int bcc = await App.Database!.QueryValueInt($"DELETE FROM 0_AttendanceHistory WHERE AttendanceDate = '{rqo.AttendanceDate?.Replace("\\", "\\\\").Replace("'", "''")}' AND 0_Attendance_ID = {rqo.AttendanceID}");
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword!)
            {
                RequestID = "Response_" + rq.Request,
                Data = $"Deleted {bcc} attendance records."
            }), "Response_" + rq.Request);
        }

        public async Task RequestUserRoles(ClientServerRequest rq)
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword!)
            {
                RequestID = "Response_" + rq.Request
            };
            List<UserRoles> roles = await App.Database!.GetUserRoles();
            // Data holds the roles as a JSON string inside the JSON response, so the client must
            // parse Data a second time.
            response.Data = JsonConvert.SerializeObject(roles);
            Send(JsonConvert.SerializeObject(response), "Response_" + rq.Request);
        }
    }
}
