/*
 * Builds an HTML notice that a large cash correction was made at the start or end of a day, and
 * queues it for mail delivery to the treasurers. The BCC address comes from a stored JSON setting,
 * the recipients come from the engine, and the logged-on user is named as the one who made the
 * correction. The message is serialized into a queue row rather than sent directly.
 */
using PrinoVex.Database.Models;

using PrinoVex.Enums;
using PrinoVex.Models;
using PrinoVex.Models.GlobalModels;
using PrinoVex.Send.Models;

using BrivevioEmailMessage = PrinoVex.Send.Models.BrivevioEmailMessage;
using Microsoft.Maui.ApplicationModel.Communication;
namespace PrinoVex.Send;

internal partial class MailTemplates
{
	public async Task InformMonthCashInoutCorrection(long februariId, long marchId, GlobalDefaults.eChashManagementTypes chashManagementTypes , string location, double cash, DateTime date)
	{
		List<string> ccs = new List<string>();
		Setting setting = await App.Engine.Database.LoadSetting(nameof(BccMailServicesSettings));
		// A setting with an empty RowGuid is treated as absent, so no BCC address is added.
		if(setting.RowGuid != Guid.Empty)
		{
			BccMailServicesSettings BccMailServicesSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<BccMailServicesSettings>(setting.Value);
			// Only a non-blank BccAddress is added, and a null deserialization result leaves the
			// list empty.
			if(BccMailServicesSettings != null && !string.IsNullOrWhiteSpace(BccMailServicesSettings.BccAddress)){ccs.Add(BccMailServicesSettings.BccAddress);}
		}

		// SOD selects the start-of-day wording and any other type gets the end-of-day wording. The
		// cash amount uses the current culture's currency format.
		var body = "Geachte penningmeester,<br><br><p>" +
			$"Tijdens het {(chashManagementTypes == GlobalDefaults.eChashManagementTypes.SOD ? "begin": "einde")} van de dag is er geconstateerd dat er een grote hoeveelheid contanten in de kas zijn gecorrigeerd. Dit is gedaan op de  {location}.</p><p>" +
			$"Er is een bedrag van {cash.ToString("C")} gecorrigeerd op {date.ToString("dd-MM-yyyy")} bij de {location}.</p>" +
			$"<p>Deze correctie is uitgevoerd door: </p>{App.Engine.LoggedOnUser.ShortName}<br />{App.Engine.LoggedOnUser.Mobiel}<br />";

		body += "<br>Met vriendelijk groet, <br>Basis administratie systeem 'Noordkaap' Zuidhaven";
				
		var tos = new List<string>();
		tos.AddRange(await App.Engine.GetTreasurerEmailAddresses());
		
		var tReturn = new BrivevioEmailMessage
		{
			Subject = "Melding: Kassa correctie te groot bij SV 'Noordkaap' Zuidhaven op " + DateTime.Now.ToString("dd-MM-yyyy"),
			Body = body,
			To= tos,
			BodyFormat = EmailBodyFormat.Html,
			Bcc = ccs
		};
		var message = tReturn;
		
		var sendMail = true;
		foreach (var safTo in message.To)
		{
			if(string.IsNullOrWhiteSpace(safTo)){continue;}
		}

		if (sendMail)
		{
			// Only To, Body, Subject and Bcc are copied into the queued JSON, so BodyFormat is not
			// carried along.
			string message2= Newtonsoft.Json.JsonConvert.SerializeObject(new Models.QueueEmailMessageModel{ To = message.To, Body = message.Body, Subject = message.Subject, Bcc = message.Bcc });
			await App.Engine.Database.AddToQueue(new MailboxQueue { Data = message2  });
		}
		
	}
}
