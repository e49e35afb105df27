/*
 * Builds and sends a Dutch HTML warning mail telling the CW&M addresses that someone tried to
 * issue a weapon for a match to a member who is not a manager. It first gathers BCC addresses and
 * loads the member and weapon records by their row GUIDs. It then composes the body from those
 * records and the logged-on user, and sends the message once per recipient.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrinoVex.Send
{
    internal partial class MailTemplates
    {
        /// <summary>
        /// Inform the CW&M that a weapon was offered for a match to a member who is not allowed to take it.
        /// </summary>
        /// <param name="memberRowGuid"></param>
        /// <param name="selectedWeaponRowGuid"></param>
        /// <returns></returns>
        internal async Task WeaponForMatchByNonManager(Guid memberRowGuid,
                                                       Guid selectedWeaponRowGuid)
        {
            var bcc = new List<string>();

            var settings = await App.Engine.Database.GetSettings();

            // The configured BCC address is only used when GetSettings returned a record with a
            // non-empty RowGuid.
            if (settings.RowGuid != Guid.Empty)
            {
                var bccSettings = App.Engine.BccMailServicesSettings;

                // Blank or whitespace-only BCC addresses are skipped rather than added.
                if (!string.IsNullOrWhiteSpace(bccSettings.BccAddress))
                {
                    bcc.Add(bccSettings.BccAddress);
                }
            }

            // The engine's BCC list is appended after the configured address, and duplicates are
            // not removed.
            bcc.AddRange(await App.Engine.GetBccEmailAddresses());

            // The raw shooter record is converted to MemberData, which supplies FullName for the
            // body.
            var member = await MemberData.Convert(await App.Engine.Database.GetShooterDataByRowGuid(memberRowGuid));

            var weapon = await App.Engine.Database.GetWeaponByGuid(selectedWeaponRowGuid);

            // The logged-on user's short name and mobile number identify who made the attempt.
            var htmlContent = "Geachte CW&M,<br><br><p>Er is geprobeerd om een wapen mee te geven voor een wedstrijd aan " + member.FullName +
                              ". Dit lid is geen beheerder en kan dus ook dit wapen niet meenemen.<br>Wapen gegevens zijn:<br><br>Wapen: " + weapon.WeaponModel +
                              "<br>Wapennummer: " + weapon.WeaponRegistration +
                              "<br>Clubwapennummer: " + weapon.WeaponClubNumber.ToString() +
                              " </p><p>Deze poging tot uitgifte is uitgevoerd door: </p>" + App.Engine.LoggedOnUser.ShortName +
                              "<br />" + App.Engine.LoggedOnUser.Mobiel +
                              "<br />";

            htmlContent = htmlContent + "<br>Met vriendelijk groet, <br>Basis administratie systeem " + App.Engine.ClubSettings.Name;

            var to = new List<string>();

            to.AddRange(await App.Engine.GetCWandMEmailAddresses());

            var receiver = new BrivevioEmailMessage
            {
                Subject = "FOUT: Poging tot Wapen voor wedstrijd uitgeven bij " + App.Engine.ClubSettings.Name + " op " + DateTime.Now.ToString("dd-MM-yyyy"),
                Body = htmlContent,
                To = to,
                Bcc = bcc,
                BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.Html
            };

            // SendAsync is awaited once per To address, in list order, and each send finishes
            // before the next starts.
            foreach (var emailAddress in receiver.To)
            {
                await receiver.SendAsync(emailAddress);
            }
        }
    }
}
