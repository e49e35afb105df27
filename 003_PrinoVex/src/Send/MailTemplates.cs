/*
 * Builds Dutch-language HTML notification e-mails for an ammunition stock transfer and for a large
 * amount of cash in a till. Both methods first read the "BccMailServicesSettings" setting and add
 * its Bcc address when the setting row exists and the address isn't blank, then gather recipients
 * from the engine. The ammunition method loads both ammunition records and their calibers to
 * describe the move in a BrivevioEmailMessage. The cash alert serializes its message to JSON and
 * adds it to the mailbox queue through the database.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using PrinoVex.Send.Models;
using Newtonsoft.Json;

namespace PrinoVex.Send;

internal partial class MailTemplates
{
    /// <summary>
    /// Each instance gets its logger from the application engine's shared log factory.
    /// </summary>
    private readonly ILogger<MailTemplates> _Log = App.Engine.LogFactory.CreateLogger<MailTemplates>();

    public async Task DoransactionNotificationWeaponLogging(
        Guid AmmunitionSourceRowGuid,
        Guid AmmunitionDestinationRowGuid,
        uint amount)
    {
        var BccAddresses = new List<string>();

        var BccMailServicesSettings_ = await App.Engine.Database.LoadSetting("BccMailServicesSettings");

        // A setting with an empty RowGuid is treated as not stored, so no configured Bcc address
        // is added.
        if (Guid.Empty != BccMailServicesSettings_.RowGuid)
        {
            if (!string.IsNullOrWhiteSpace(BccMailServicesSettings_.BccMailServicesSettings.BccAddress))
            {
                BccAddresses.Add(BccMailServicesSettings_.BccMailServicesSettings.BccAddress);
            }
        }

        var ToAddresses = new List<string>();
        ToAddresses.AddRange(await App.Engine.GetBoardEmailAddresses());

        // The board list is fetched again and appended after any configured Bcc address.
        var Arr = await App.Engine.GetBoardEmailAddresses();
        BccAddresses.AddRange(Arr);

        var SourceAmmunition = await App.Engine.Database.GetAmmunitionByGuid(AmmunitionSourceRowGuid);
        var DestinationAmmunition = await App.Engine.Database.GetAmmunitionByGuid(AmmunitionDestinationRowGuid);
        // Each caliber lookup needs the CaliberRowGuid of the ammunition loaded above, so these
        // awaits must stay in this order.
        var SourceCaliber = await App.Engine.Database.GetCaliberByRowGuid(SourceAmmunition.CaliberRowGuid);
        var DestinationCaliber = await App.Engine.Database.GetCaliberByRowGuid(DestinationAmmunition.CaliberRowGuid);
        // The amount uses N0 in the current culture, so 1500 shows as 1,500 or 1.500 with no
        // decimals, and both timestamps use local time.
        var message = new BrivevioEmailMessage
        {
            Subject = "Melding: Munitie voorraad wijzigingen bij BRIVEVIO 'Voorbeeld' Voorbeeldstad op " + DateTime.Now.ToString("dd-MM-yyyy"),
            Body = $"Het volgende bericht dient ter informatie aan de PrinoVex:{Environment.NewLine}{SourceAmmunition.Description} ({SourceCaliber.Name}){Environment.NewLine}Is verplaatst naar: {DestinationAmmunition.Description} ({DestinationCaliber.Name}){Environment.NewLine}Het Aantal Patronen: {amount:N0}{Environment.NewLine}{DateTime.Now:dd-MM-yyyy HH:mm:ss}",
            To = ToAddresses,
            Bcc = BccAddresses,
            BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.Html
        };
    }

    public static async Task SendCashAlertEmail(string location, double cash, DateTime date)
    {
        List<string> bcc = new List<string>();
        var setting = await App.Engine.Database.LoadSetting("BccMailServicesSettings");
        
        if (Guid.Empty != setting.RowGuid)
        {
            // Here the loaded setting is cast to BccMailServicesSettings rather than reading a
            // nested property as the method above does.
            BccMailServicesSettings settings = (BccMailServicesSettings)setting;

            if (!string.IsNullOrWhiteSpace(settings.BccAddress) )   
            {
                bcc.Add(settings.BccAddress);
            }
        }
      
        // The cash amount uses the current culture's currency format, and location is inserted
        // into the HTML as given, twice.
        string text = "Geachte penningmeester,<br><br><p>Tijdens het einde van de dag is er geconstateerd dat er een grote hoeveelheid contanten in de kas zitten van de " + location + ".</p><p>Er is een bedrag van " + cash.ToString("C") + " geteld op " + date.ToString("dd-MM-yyyy") + " bij de " + location + ".</p>";
        text += "<br>Met vriendelijk groet, <br>Basis administratie systeem 'Voorbeeld' Zeestad";

        List<string> recipiants = new List<string>();
        // With no treasurer addresses the loop below runs zero times and nothing is queued.
        recipiants.AddRange(await App.Engine.GetTreasurerEmailAddresses());

        BrivevioEmailMessage message = new()
        {
            Subject = "Melding: Kassa dient afgeroomd te worden bij Vereniging 'Voorbeeld' Zeestad op " + DateTime.Now.ToString("dd-MM-yyyy"),
            Body = text,
            To = recipiants,
            BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.Html,
            Bcc = bcc
        };
        foreach (var target in message.To)
        {
            // Only To, Body, Subject and Bcc go into the queued row's Data, so BodyFormat is not
            // carried over.
            var mailboxQueue = new MailboxQueue
            {
                Data = JsonConvert.SerializeObject(new QueueEmailMessageModel
                {
                    To = message.To,
                    Body = message.Body,
                    Subject = message.Subject,
                    Bcc = message.Bcc
                })
            };
           // Rows are added one at a time, each awaited before the next.
           await App.Engine.Database.AddToQueue(mailboxQueue);
        }
    }
}
