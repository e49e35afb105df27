/*
 * Builds a notification email about an attempt to issue a weapon for a competition to a member who
 * is not its holder, then places it in the mailbox queue instead of sending it directly.
 * Recipients come from a stored BCC setting, treasurer, board and CW&M address lists, with the
 * secretary setting as a fallback.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Notification;
using PrinoVex.Training.Steps;
using PrinoVex.Views.Utils;
using BrivevioEmailMessage = PrinoVex.Send.Models.BrivevioEmailMessage;
using EASendMail;
using static Microsoft.Maui.ApplicationModel.Permissions;
using PrinoVex.Send.Models;
using System.Net.NetworkInformation;
using System.Net.Http.Json;
using Syncfusion.Maui.Picker;
using Newtonsoft.Json;

namespace PrinoVex.Send
{
    partial class MailTemplates
    {
        /// <summary>
        /// Stuur een melding als er wordt geprobeerd een wapen mee te geven aan iemand voor een wedstrijd die geen beheerder is.
        /// </summary>
        /// <param name="memberRowGuid">Het lid</param>
        /// <param name="member">De lid gegegegevens</param>
        /// <param name="weapon">Het wapen</param>
        public static async Task MessageBlockedBecauseOfIncorrenctUitgifte(Guid memberRowGuid, MemberData member, Weapons weapon)
        {
            List<string> board = new List<string>();
            Setting emailsetting = await App.Engine.Database.LoadSetting("BccMailServicesSettings");
            // The configured BCC address is added only when the stored setting deserializes to an
            // object.
            BccMailServicesSettings BccMailSettings = JsonConvert.DeserializeObject<BccMailServicesSettings>(emailsetting.Value);
            if (BccMailSettings != null) board.Add(BccMailSettings.BccAddress);

            board.AddRange(await App.Engine.GetTreasurerEmailAddresses());

            ShooterDataModel shooterData = await App.Engine.Database.GetShooterDataByRowGuid(memberRowGuid);

            // The body is HTML. It names the logged-on user and their mobile number as the person
            // who made the attempt.
            string body = "Geachte CW&M,<br><br><p>Er is geprobeerd om een wapen mee te geven voor een wedstrijd aan " + member.FullName + ". Dit lid is geen beheerder en kan dus ook dit wapen niet meenemen.<br>Wapen gegevens zijn:<br><br>Wapen: " + weapon.WeaponModel + "<br>Wapennummer: " + weapon.WeaponRegistration + "<br>Clubwapennummer: " + weapon.WeaponClubNumber + " </p><p>Deze poging tot uitgifte is uitgevoerd door: </p>"
                + App.Engine.LoggedOnUser.ShortName + "<br />" + App.Engine.LoggedOnUser.Mobiel + "<br />";

            body = body + "<br>Met vriendelijk groet, <br>Basis administratie systeem " + App.Engine.ClubSettings.Name;

            List<string> cwm = new List<string>();
            cwm.AddRange(await App.Engine.GetCWandMEmailAddresses());

            // Board addresses are appended after the BCC and treasurer addresses, and duplicates
            // are kept.
            board.AddRange(await App.Engine.GetBoardEmailAddresses());

            // The To list holds the CW&M addresses, or the secretary addresses when that list is
            // empty.
            var _email = new BrivevioEmailMessage
            {
                To = GetBoardEmailAddresses(cwm),
                Bcc = board.ToArray(),
                Body = body,
                Subject = "Melding foutieve wapenuitgifte " + member.FullName
            };
            // Only To, Body, Subject and Bcc are copied into the JSON queue payload.
            string queueData = Newtonsoft.Json.JsonConvert.SerializeObject(new QueueEmailMessageModel
            {
                To = _email.To,
                Body = _email.Body,
                Subject = _email.Subject,
                Bcc = _email.Bcc
            });
            await App.Engine.Database.AddToQueue(new MailboxQueue { Data = queueData });
        }


        private static string[] GetBoardEmailAddresses(List<string> initialEmailAddresses)
        {
            if (initialEmailAddresses.Count == 0)
                initialEmailAddresses = App.Engine.ClubSettings.Secretaris.Split(',').ToList();
            return initialEmailAddresses.ToArray();
        }
    }
}
