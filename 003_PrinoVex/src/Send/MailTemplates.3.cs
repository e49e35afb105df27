/*
 * Builds and queues a Dutch HTML notice reporting that an amount of ammunition of one caliber was
 * moved between stock entries. SendMailAsync gathers BCC recipients from an optional BCC setting
 * and the treasurer addresses. It loads the ammunition and caliber records, writes the old and new
 * stock counts and the current and first logged-on users into the body, and collects the To list
 * from three recipient lists. Rather than sending directly, it serializes the message to JSON and
 * stores it as a mailbox queue row.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Send.Models;
using Newtonsoft.Json;
using System.Diagnostics;

namespace PrinoVex.Send
{
    partial class MailTemplates
    {
        public static async Task SendMailAsync(Guid AmmunitionSourceRowGuid, uint amount)
        {
            var Bcc = new List<string>();
            Setting bccMailServices = await App.Engine.GetSetting(SettingValues.BccMailServicesSettings);
            BccMailServicesSettings bccMailServicesSettingsValues = new BccMailServicesSettings();

            // An empty RowGuid means no stored BCC setting, so only then is the configured address
            // parsed and added; otherwise BCC holds just the treasurer addresses.
            if (bccMailServices.RowGuid != Guid.Empty)
            {
                bccMailServicesSettingsValues.Load(bccMailServices.Value);
                Bcc.Add(bccMailServicesSettingsValues.BccAddress);
            }
            Bcc.AddRange(await App.Engine.GetTreasurerEmailAddresses());

            Ammunition oldAmmunition = await App.Engine.Database.GetAmmunitionByGuid(AmmunitionSourceRowGuid);
            Ammunition newAmmunition = await App.Engine.Database.GetAmmunitionByGuid(AmmunitionSourceRowGuid);
            // The caliber is resolved from the first loaded record's CaliberRowGuid, and only its
            // name is used in the body.
            Caliber caliber = await App.Engine.Database.GetCaliberByRowGuid(oldAmmunition.CaliberRowGuid);

            // The "is nu" figures are computed rather than read back, so they assume the stored
            // Amount values precede the move: for example 50 moved from 200 to 10 prints 150 and
            // 60.
            string body = "Geachte CW&M,<br><br><p>De munitievoorraad is aangepast. De aantallen van dit kaliber zijn gewijzigd: " +
                         caliber.Name + " </p>" +
                                        "Er zijn " + amount + " eenheden verplaatst van '" + oldAmmunition.Description + "' naar '" + newAmmunition.Description + "'.</p>" +
                                        "<p>De voorraad van '" + oldAmmunition.Description + "' was " + $"{oldAmmunition.Amount}" + " is nu " + ((uint)(oldAmmunition.Amount - amount)) + " eenheden.<br />" +
                                        "De voorraad van '" + newAmmunition.Description + "' was " + $"{newAmmunition.Amount}" + " is nu " + ((uint)(newAmmunition.Amount + amount)) + " eenheden.</p>" +
                                        "<p>Deze correctie is uitgevoerd door: </p>" +
                                        App.Engine.LoggedOnUser.ShortName + "<br />" +
                                        App.Engine.LoggedOnUser.Mobiel + "<br />" +
                                        "<p>Deze correctie is gecontroleerd door: </p>" +
                                        App.Engine.FirstLoggedOnUser.ShortName + "<br />" +
                                        App.Engine.FirstLoggedOnUser.Mobiel + "<br />";
            body = body + "<br>Met vriendelijk groet, <br>Basis administratie systeem 'Kustlijn' Noordhaven";

            // Recipient lists are concatenated as returned, so an address on more than one list
            // appears more than once.
            var To = new List<string>();
            To.AddRange(await App.Engine.GetCWandMEmailAddresses());
            To.AddRange(await App.Engine.GetBoardEmailAddresses());
            To.AddRange(await App.Engine.GetFaouAuthList());

            BrivevioEmailMessage email = new BrivevioEmailMessage();
            email.To = To;
            email.Bcc = Bcc;
            DateTime compareDate = new DateTime(2025, 11, 13);
            email.Subject = $"{ App.Engine.LoggedOnUser.ShortName} { DateTime.Now.ToShortDateString() } {  DateTime.Now.ToShortTimeString()} correctie voorraad munitie";
            if (DateTime.Now < compareDate)
            {
                email.Subject = $"{ App.Engine.LoggedOnUser.Name} { DateTime.Now.ToShortDateString() } {  DateTime.Now.ToShortTimeString()} correctie voorraad munitie";

            }
            email.Subject = "Munitie correctie";
            email.Body = body;
            // Debug.WriteLine only writes in builds with DEBUG defined, so these traces vanish in
            // release builds.
            Debug.WriteLine($"Sending email! with subject: {email.Subject}");
            Debug.WriteLine($"To; {JsonConvert.SerializeObject(To)}");
            // Only To, Subject, Body and Bcc are copied into the queue model, so any other field
            // set on the message object is not carried into the queued JSON.
            var dsvmail = JsonConvert.SerializeObject(new QueueEmailMessageModel() { To = email.To, Subject = email.Subject, Body = email.Body, Bcc = email.Bcc });
            // The serialized JSON is stored in the Data column of a new MailboxQueue row for later
            // delivery.
            await App.Engine.Database.AddToQueue(new PrinoVex.Database.Models.MailboxQueue() { Data = dsvmail });
            Debug.WriteLine($"Email queued {dsvmail}");
        }
    }
}
