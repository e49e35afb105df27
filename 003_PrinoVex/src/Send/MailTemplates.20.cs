/*
 * Builds and sends the HTML warning mail about an ammunition difference found at the start of the
 * day. Ammunition managers are looked up and each one's mail address is collected, an optional
 * copy address is read from a stored JSON setting, and both feed one message that also goes to two
 * fixed addresses. The message is queued, the first recipient is logged and the error light
 * flashes. Failures while building or queuing are logged with the collected addresses rather than
 * thrown.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using System.Net.Mail;
using Setting = PrinoVex.Database.Models.Setting;

namespace PrinoVex.Send
{
    internal partial class MailTemplates
    {
        public static async Task AvsError(string message)
        {
            // The managers and the setting are loaded before the try, so a failure here reaches
            // the caller rather than the log.
            var shooters = await App.Engine.Database.GetAmmunitionManagers();

            List<string> mailingsList = new List<string>();
            var setting = await App.Engine.Database.LoadSetting("BccMailServicesSettings");
            var bccMailServicesSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.BccMailServicesSettings>(setting.Value);
            // The null-conditional covers a setting whose JSON deserializes to null, which leaves
            // the copy list empty.
            if (!String.IsNullOrWhiteSpace(bccMailServicesSettings?.BccAddress)) { 
                mailingsList.Add(bccMailServicesSettings.BccAddress);
            }

            var messageBody = "Geachte munitie beheerder,<br><br><p>Tijdens de start van de dag is er geconstateerd dat er een munitie verschil is opgetreden.</p>";

            // Newlines become br tags so the caller's line breaks survive in the HTML body.
            messageBody += message.Replace("\n", "<br>");

            messageBody += "<br>Met vriendelijk groet, <br>Basis administratie systeem 'Kustvereniging' Havenstad";
            List<string> mailingsAdressList = new List<string>();
            foreach (var shooter in shooters)
            {

                var shooterData = await MemberData.Convert(shooter);
                var tempData = ContactDetailsViewModel.Convert(shooterData.ContactDetails);
                // Only one address per manager is used: primary if non-blank, otherwise secondary,
                // e.g. primary "" and secondary set gives secondary; neither adds nothing.
                if (tempData != null)
                {
                    if (!String.IsNullOrWhiteSpace(tempData.PrimaryMailadress))
                    {
                        mailingsAdressList.Add(tempData.PrimaryMailadress);
                    }
                    else if (!String.IsNullOrWhiteSpace(tempData.SecondaryMailadress))
                    {
                        mailingsAdressList.Add(tempData.SecondaryMailadress);
                    }
                }
            }
            var result = false;
            try
            {
                var mailSettings = await GetMailSettingsAsync();
                var emailMessage = BuildMessage(mailSettings);

                // The copy address list holds at most one entry; every collected manager address
                // is addressed.
                if (mailingsList.Any())
                    emailMessage.Cc.Add(new MailAddress(mailingsList.First()));
                foreach (var address in mailingsAdressList)
                    emailMessage.To.Add(new MailAddress(address));
                emailMessage.To.Add(new MailAddress("beheer@vereniging.example"));
                emailMessage.To.Add(new MailAddress("toezicht@vereniging.example"));

                emailMessage.Body = messageBody;
                emailMessage.Subject = "Munitie controle";
                result = await QueMessageProtected(emailMessage);
                // Logs only the first To entry, a manager when any were found, otherwise the first
                // fixed address.
                App.Engine.Database.SaveLog($"E-mail verstuurd, bestemming {emailMessage.To.First().Address}");
                App.Engine.GPIO.FlashErrorLight();
                
            }
            catch (Exception ex)
            {
                // A malformed address makes MailAddress throw and lands here, skipping the error
                // light; nothing is rethrown.
                App.Engine.Database.SaveLog($"Mogelijke fout E-mail bericht, aan {string.Join(", ", mailingsAdressList)}");
            }
        }
    }
}
