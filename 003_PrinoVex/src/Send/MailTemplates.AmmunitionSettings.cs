/*
 * Builds an HTML notice comparing an ammunition record before and after an edit made through the
 * settings screen, and queues it as an email instead of sending it directly. The To list comes
 * from App.Engine.GetCWandMEmailAddresses and the Bcc list from the board addresses. The message
 * is serialized to JSON and stored as a mailbox queue row, and the method finishes once that row
 * has been added.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Maui.ApplicationModel.Communication;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrinoVex.Send
{
    internal partial class MailTemplates
    {


        /// <summary>
        /// Both models must be non-null, because their properties are read without checks.
        /// App.Engine.LoggedOnUser must also be set, since its name and mobile number are added to
        /// the body.
        /// </summary>
        public static async Task SendAmmunitionSettingsChangeAsync(AmmunitionModel oldAmmunition, AmmunitionModel newAmmunition)
        {

            List<string> bcc = new List<string>();

            Setting stgs = await App.Engine.Database.LoadSetting("BccMailServicesSettings");
            // An empty RowGuid means no stored setting was found for the key, so deserialization
            // runs only when a row exists.
            if (Guid.Empty != stgs.RowGuid)
            {
                BccMailServicesSettings? bccSetting = JsonConvert.DeserializeObject<BccMailServicesSettings>(stgs.Value);
            }

            // The board addresses are added to the Bcc list, so they are not visible to the To
            // recipients.
            bcc.AddRange(await App.Engine.GetBoardEmailAddresses());

            // The body is a two-cell table, with old values on the left and new values on the
            // right. Price uses the "C" format, so its currency symbol follows the current thread
            // culture.
            string Body = "Geachte CW&M,<br><br><p>De munitievoorraad is aangepast via de settings. Deze aanpassing is ongebruikelijk en verijst wat extra aandacht om zeker te zijn dat er geen fouten worden gemaakt in de munitie administratie. De volgende wijzigingen zijn doorgevoerd:</p><table>" +
                "<tr><td><p><b>Oude instellingen:</b><br />Leverancier: " + oldAmmunition.Vendor + "<br />Beschrijving: " + oldAmmunition.Description + "<br />Kaliber:  " + oldAmmunition.Caliber + " <br />Munitie categorie: " + oldAmmunition.AmmunitionCategory + "<br />Barcode: " + oldAmmunition.Barcode + "<br />Kogelgewicht (Grain): " + oldAmmunition.Grain + "<br />Aantal: " + oldAmmunition.Amount + "<br />Kaliber: " + oldAmmunition.Caliber + "<br />Aantal per eenheid: " + oldAmmunition.AmountPerUnit + "<br />Aantal eenheden: " + oldAmmunition.Units + "<br />Prijs: " + oldAmmunition.Price.ToString("C") + "<br /></p></td>" +
                "<td><p><b>Nieuwe instellingen:</b><br />Leverancier: " + newAmmunition.Vendor + "<br />Beschrijving: " + newAmmunition.Description + "<br />Kaliber:  " + newAmmunition.Caliber + " <br />Munitie categorie: " + newAmmunition.AmmunitionCategory + "<br />Barcode: " + newAmmunition.Barcode + "<br />Kogelgewicht (Grain): " + newAmmunition.Grain + "<br />Aantal: " + newAmmunition.Amount + "<br />Kaliber: " + newAmmunition.Caliber + "<br />Aantal per eenheid: " + newAmmunition.AmountPerUnit + "<br />Aantal eenheden: " + newAmmunition.Units + "<br />Prijs: " + newAmmunition.Price.ToString("C") + "<br /></p></td></tr>" +
                "</table>" +
                "<p>Deze correctie is uitgevoerd door: </p>" + App.Engine.LoggedOnUser.ShortName + "<br />" + App.Engine.LoggedOnUser.Mobiel + "<br />";
                Body += "<br>Met vriendelijk groet, <br>Basis administratie systeem Schietvereniging Voorbeeldstad";
            List<string> filteredToAddresses = new(); ;
            filteredToAddresses.AddRange(await App.Engine.GetCWandMEmailAddresses());

            BrivevioEmailMessage mailMessage = new BrivevioEmailMessage();
            // The subject carries today's local date in day-month-year form.
            mailMessage.Subject = "Melding: Uitzonderlijke munitie wijzigingen bij Schietvereniging Voorbeeldstad op " + DateTime.Now.ToString("dd-MM-yyyy");
            mailMessage.Body = Body;
            mailMessage.To = filteredToAddresses;
            mailMessage.Bcc = bcc;
            mailMessage.BodyFormat = EmailBodyFormat.Html;

            bool isServerOnline = true;
            if (isServerOnline)
            {
                // Only To, Body, Subject and Bcc are copied into the queued model, so BodyFormat
                // is not stored with the queued message.
                await App.Engine.Database.AddToQueue(new PrinoVex.Database.Models.MailboxQueue { Data = JsonConvert.SerializeObject(new PrinoVex.Send.Models.QueueEmailMessageModel() { To = mailMessage.To, Body = mailMessage.Body, Subject = mailMessage.Subject, Bcc = mailMessage.Bcc }) });

            }
        }
    }
}
