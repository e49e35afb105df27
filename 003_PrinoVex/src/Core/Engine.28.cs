/*
 * Builds stock-alert and canteen-duty notification messages. OrderMunition reads ammunition and
 * the ammunition managers from the database and composes an alert for each item whose stock has
 * fallen to one unit or less. UpdateDutyBooking loads all shooters and, for each canteen item,
 * sends a change notice through EASendMail to the shooter whose key matches the item's type.
 */
using EASendMail;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Send;
using System.Diagnostics;

namespace PrinoVex.Core;

partial class Engine
{
    public async Task OrderMunition()
    {
        List<Ammunition> ammunitions = await App.Engine.Database.GetAmmunitionForSale(false);
        // Managers are loaded once, before the loop, so every alert shares the same recipient
        // list.
        List<ShooterDataModel> ammoManagers = await App.Engine.Database.GetAmmunitionManagers();
        foreach(Ammunition ammo in ammunitions)
        {
            // Stock is compared in units rather than pieces; for example, Amount 10 with
            // AmountPerUnit 10 gives 1, which triggers the alert.
            if(ammo.Amount / ammo.AmountPerUnit <= 1)
            {                
                BrivevioEmailMessage email = new BrivevioEmailMessage();
                email.Subject = "Voorraadmelding munitie: " + ammo.Description;
                email.Body = "De voorraad van munitie: " + ammo.Description + " is onder de minimale voorraad gekomen. \r\n\r\n" +
                    "Huidige voorraad: " + ammo.Amount + " stuks.<br/><br/>" +
                    "Gelieve tijdig nieuwe munitie te bestellen / aan te vullen.<br/><br/>";

                // Every manager's address becomes a recipient of this alert.
                email.To = ammoManagers.Select(u => u.EmailAddress).ToList();
            }
        }
    }

    public async Task UpdateDutyBooking(DateTime date)
    {
        List<CanteenItems> delete = new();
        List<ShooterDataModel> members = await App.Engine.Database.GetShooters();

        foreach (CanteenItems item in delete)
        {
            EASendMail.SmtpMail oMail = new EASendMail.SmtpMail("YOUR-EASENDMAIL-LICENSE-KEY");

            oMail.From = App.Engine.Credentials[0].EmailAddress;
            // Single throws unless exactly one shooter's KeyId equals the item's Type.
            oMail.To = members.Single(u => u.KeyId == item.Type).EmailAddress;

            //Set subject
            oMail.Subject = "Kantinedienst " + item.Type + " " + date.ToString("dd-MM-yyyy") + " gewijzigd";
            oMail.Body = "Beste kantinedienstdraaier,<br/><br/>" +

                         "Je bevriep een aantal kantinedienst berichten via SMS. De volgende informatie is via E-mail bekend geworden.<br/><br/>" +

                         "Kantinedienst:  " + item.Type + "<br/>" +
                         "Datum:          " + date.ToString("dd-MM-yyyy") + "<br/>" +
                         "<br/>" +

                         "Met vriendelijke groet,<br/><br/>" +
                         "Kantinecommissie BRIVEVIO Basis";

            var oSmtp = new EASendMail.SmtpClient();
            // A failed send is only written to debug output, so the loop continues with the
            // remaining items.
            try
            {
                oSmtp.SendMail(oMail);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Kon het bericht niet verzenden: " + ex.Message);
            }
        }
    }
}
