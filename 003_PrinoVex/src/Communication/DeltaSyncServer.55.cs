/*
 * Answers a client's connect request by reading attendees from the database, serializing them to
 * JSON, and sending them back tagged with the request name.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

partial class DeltaSyncServer
{
	private async Task HandleRequest2(ClientServerRequest request)
	{
		ClientServerRequestResponse response = new();
		// Any other request name sends no reply.
		switch (request.Request)
		{
			case "Request_DSC_Connect":
				List<Attendance> attendees = await DatabaseFunctions.GetInstance.GetAttendees(true);
				response.Data = JsonConvert.SerializeObject(attendees);
				// Data already holds JSON text, so the sent envelope nests it as a string, and the
				// tag becomes "Response_Request_DSC_Connect".
				Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
				break;
		}
	}
}
