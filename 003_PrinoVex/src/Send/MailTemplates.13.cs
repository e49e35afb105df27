/*
 * Builds an HTML purchase receipt for the current member and sends it by email through the
 * engine's RPC layer. Member data is fetched by RPC first, each receipt line adds a table row and
 * its total, and the remaining credit is derived from the starting credit. The member data is
 * disposed only after the send has been awaited.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Net.Mail;
using Syncfusion.Pdf.Parsing;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using PrinoVex.Converters;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Send;

internal partial class MailTemplates
{
	public async Task SendPurchaseNotification(EnumPaymentType paymentType, ObservableCollection<ReceiptItem> receiptDataList, Double startCredit)
	{
		MemberData memberData =
			await App.Engine.RPC<MemberDataReadyRPC, MemberData>(null)!;

		string name = memberData.Roepnaam + " " + memberData.Tussenvoegsel + " " + memberData.Naam;
		string body = $"Geachte {name},<br><br><p>U heeft de volgende producten aangeschaft via {EnumToStringConverter.ConvertPaymentType(paymentType)}.</p><div><table>";

		double totaalPrijs = 0;

		foreach (var item in receiptDataList)
		{
			// The "C" format uses the current culture's currency symbol and separators.
			body += "<tr><td>" + item.LineItemName + "</td><td>" + item.Quantity + "</td><td>" + item.PricePerItem.ToString("C") + "</td><td>" + item.TotalPrice.ToString("C") + "</td></tr>";
			totaalPrijs += item.TotalPrice;
		}

		// For example, a start credit of 20.00 and line totals of 5.00 and 2.50 give 12.50; the
		// result goes negative when purchases exceed credit.
		double creditOver = startCredit - totaalPrijs;
		body += "<tr><td></td><td></td><td></td><td>" + totaalPrijs.ToString("C") + "</td></tr>";

		body += "</table></div>";

		body += "<p>U heeft een tegoed van " + startCredit.ToString("C") + " <br>Na uw aankoop is het tegoed: <b>" + creditOver.ToString("C") + "</b></p><br>";

		body += "<br>Met vriendelijk groet, <br>" + await App.Engine.GetTreasurerName() + "<br>Penningmeester Schietvereniging Voorbeeld";
		

		var email = new BrivevioEmailMessage
		{
			Subject = $"Melding: Aankoop bij Schietvereniging Voorbeeld op {DateTime.Now.ToString("dd-MM-yyyy")}",
			Body = body,
			To = [memberData.E_Mail],
			BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.Html
		};

		var settingsBCC = App.SettingsBCC;

		if (settingsBCC.MailTo != "")
			email.Bcc = [settingsBCC.MailTo];

		// A non-empty checked list replaces the MailTo BCC rather than adding to it.
		List<string> list = (from b in settingsBCC.All
			where b.Checked == true
			select b.EmailAdress).ToList();
		if (list.Count > 0)
			email.Bcc = list;

		await App.Engine.RPC<EmailSendRPC, bool>(email, default);

		memberData.Dispose();
	}
}
