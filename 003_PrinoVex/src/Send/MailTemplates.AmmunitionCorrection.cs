/*
 * Builds and sends an HTML notice that units of one caliber were moved between two ammunition
 * stock entries. The method loads both entries from the database, plus the source entry's caliber.
 * It then writes a body with the before and after counts and the acting and checking users taken
 * from the engine. Next it gathers To and Bcc address lists, and passes the message to the
 * engine's mail sender only if no To entry is blank.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Maui.ApplicationModel.Communication;
using Newtonsoft.Json;
namespace PrinoVex.Send;

internal partial class MailTemplates
{
	public static async Task SendAmmunitionCorrection(Guid AmmunitionSourceRowGuid, Guid AmmunitionDestinationRowGuid, uint amount)
	{
		Ammunition source = await App.Engine.Database.GetAmmunitionByGuid(AmmunitionSourceRowGuid);
		Ammunition destination = await App.Engine.Database.GetAmmunitionByGuid(AmmunitionDestinationRowGuid);
		// Only the source entry's caliber is read, and the body names it for both entries.
		Caliber caliber = await App.Engine.Database.GetCaliberByRowGuid(source.CaliberRowGuid);

		// The "now" counts are worked out from the stored amounts, not read back: a source of 50
		// with amount 10 shows 50 then 40, and a destination of 5 shows 5 then 15.
		string body = "Geachte CW&M,<br><br><p>De munitievoorraad is aangepast. De aantallen van dit kaliber zijn gewijzigd: " + caliber.Name
			+ " </p>Er zijn " + amount.ToString() + " eenheden verplaatst van '" + source.Description + "' naar '" + destination.Description
			+ "'.</p><p>De voorraad van '" + source.Description + "' was " + source.Amount.ToString() + " is nu " + (source.Amount - amount).ToString()
			+ " eenheden.<br />De voorraad van '" + destination.Description + "' was " + destination.Amount.ToString() + " is nu " + (destination.Amount + amount).ToString()
			+ " eenheden.</p><p>Deze correctie is uitgevoerd door: </p>" + App.Engine.LoggedOnUser.ShortName + "<br />" + App.Engine.LoggedOnUser.Mobiel
			+ "<br /><p>Deze correctie is gecontroleerd door: </p>" + App.Engine.FirstLoggedOnUser.ShortName + "<br />" + App.Engine.FirstLoggedOnUser.Mobiel + "<br />";
		body = body + "<br>Met vriendelijk groet, <br>Basis administratie systeem 'Voorbeeld' Dorpstad";

		var toAddresses = new List<string>();
		toAddresses.AddRange(await App.Engine.GetCWandMEmailAddresses());

		var emailAddresses = new List<string>();
		Setting bccSetting = await App.Engine.GetBccMailSettingsAsync();
		// A null or empty setting value deserializes to null, so no Bcc address from settings is
		// added, but treasurer and board addresses still go into Bcc.
		var bccMailSettings = JsonConvert.DeserializeObject<BccMailServicesSettings>(bccSetting.Value ?? string.Empty);
		if (bccMailSettings != null)
		{
			emailAddresses.Add(bccMailSettings.BccAddress);
		}
		var treasurerEmailAddresses = await App.Engine.GetTreasurerEmailAddresses();
		emailAddresses.AddRange(treasurerEmailAddresses);
		emailAddresses.AddRange(await App.Engine.GetBoardEmailAddresses());

		BrivevioEmailMessage brivevioEmailMessage = new BrivevioEmailMessage
		{
			Subject = "Melding: Munitie voorraad wijzigingen bij BRIVEVIO 'Voorbeeld' Dorpstad op " + DateTime.Now.ToString("dd-MM-yyyy"),
			Body = body,
			To = toAddresses,
			Bcc = emailAddresses,
			BodyFormat = EmailBodyFormat.Html
		};

		// Only To is checked. One blank address stops the send without an error, while an empty To
		// list passes.
		bool allRecipientsValid = true;
		foreach (string recipient in brivevioEmailMessage.To)
		{
			if (string.IsNullOrWhiteSpace(recipient))
			{
				allRecipientsValid = false;
			}
		}
		if (allRecipientsValid)
		{
			await App.Engine.SendEmailAsync(brivevioEmailMessage);
		}
	}
}
