/*
 * Answers a client's dataset request with a response that carries the request's name, kind and
 * GUID, adds JSON data for a known kind, and sends it tagged with that kind.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Communication.Utils;
using PrinoVex.Database.Database;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using Syncfusion.Maui.Core;
using System.Net.Mail;
using System.Net.NetworkInformation;
using SettingParameters = PrinoVex.Database.Models.SettingParameters;

namespace PrinoVex.Communication;

/// <summary>
/// Huvuddelen av servern som hämtar och skickar ut ändringar från databasen.
/// </summary>
internal partial class DeltaSyncServer
{
	private async Task ReceiveClientDataset(ClientServerRequest request)
	{
		var response = new ClientServerRequestResponse
		{
			Name = request.Name,
			Request = request.Request,
			RestRequestGuid = request.RestRequestGuid
		};

		// Any other request string matches no case, so no reply is sent.
		switch (request.Request)
		{
			case "Weapontypes":
				// The list becomes a JSON string inside the response, which is serialized again
				// when sent.
				response.Data = JsonConvert.SerializeObject(
					await databaseService.GetWeaponTypesAsync()
				);
			
				// The tag repeats the request kind, for example "Response_Weapontypes".
				Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
				response = null;
				break;
		}
	}
}
