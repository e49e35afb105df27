/*
 * Builds an HTML notice about an ammunition difference, addressed to the member email of each
 * shooter, with Bcc addresses read from stored settings. It then queues the notice as JSON in the
 * database mailbox queue rather than sending it directly. Nothing is queued when any recipient
 * address is blank.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Send.Models;
using Microsoft.Maui.ApplicationModel.Communication;
using Newtonsoft.Json;

namespace PrinoVex.Send;

partial class MailTemplates
{
    public async Task SendWeaponShortage(string message)
    {
        List<ShooterDataModel> shooters = await App.Engine.Database.GetShootersAsync();
        List<string> bcc = new List<string>();
        Setting? settings = await App.Engine.Database.GetSettingAsync();
        // Bcc comes from settings only when a setting exists and its RowGuid is non-empty;
        // otherwise the list stays empty.
        if (settings?.RowGuid != null && settings.RowGuid != Guid.Empty)
        {
            PrinoVex.Models.BccMailServicesSettings? bccSettings = PrinoVex.Models.BccMailServicesSettings.LoadFromJson(settings.Notification);
            if (bccSettings != null)
            {
                // A null recipient list from the parsed settings becomes an empty list, so Bcc is
                // never null.
                bcc = bccSettings.BccRecipientMail != null ? bccSettings.BccRecipientMail : new List<string>();
            }
        }

        string body = "Geachte munitie beheerder,<br><br><p>Tijdens de start van de dag is er geconstateerd dat er een munitie verschil is opgetreden.</p>";
        // Newlines become <br> because the body is sent as HTML.
        body += message.Replace("\n", "<br>");
        body += "<br>Met vriendelijk groet, <br>Basis administratie systeem 'Zeemeeuw' Voorbeeldstad";

        List<string> to = new List<string>();

        foreach (var item in shooters)
        {
            MemberData member = await App.Engine.Database.GetMemberAsync(item.MemberId);
            to.Add(member.Email);
        }

        BrivevioEmailMessage mail = new BrivevioEmailMessage
        {
            Subject = $"Melding: munitieverschil bij SV 'Zeemeeuw' Voorbeeldstad op {DateTime.Now.ToString("dd-MM-yyyy")}",
            Body = body,
            To = to,
            BodyFormat = EmailBodyFormat.Html,
            Bcc = bcc
        };

        bool SMTP = true;
        // One blank address blocks the whole message, while an empty To list leaves the flag true.
        foreach (var address in mail.To)
        {
            if (String.IsNullOrWhiteSpace(address))
            {
                SMTP = false;
            }
        }

        if (SMTP)
        {
            // The queued JSON holds recipients, subject and body only; BodyFormat is not part of
            // it.
            string data = JsonConvert.SerializeObject(new PrinoVex.Send.Models.QueueEmailMessageModel() { To = mail.To, Body = mail.Body, Subject = mail.Subject, Bcc = mail.Bcc });
            await App.Engine.Database.AddToQueue(new MailboxQueue() { Data = data });
        }
    }
}
