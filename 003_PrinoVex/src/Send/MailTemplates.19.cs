/*
 * Builds Dutch-language club mails (a free-text member message, a weapon-issue notice, an
 * hours-quota notice and a membership-fee notice) and sends them through App.Engine.SendMail. Each
 * method loads records through App.Engine.Database, composes one BrivevioEmailMessage, then sets
 * Recepient and sends. Where there are several addresses, the same message object is reused and
 * only Recepient changes, so the CC list goes out with every send. Send failures are caught and
 * shown in an alert on the main page, while errors from the database loads propagate to the
 * caller.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrinoVex.Send
{
    internal partial class MailTemplates
    {
        /// <summary>
        /// Sends the caller's message text unchanged as the body to every listed member, one send
        /// per address, so one failing address does not stop the rest.
        /// </summary>
        public async Task SendMembershipStatementMail(List<ShooterDataModel> addressList, string message)
        {
            List<string> toMailList = new List<string>();
            Setting toSetting = await App.Engine.Database.LoadSetting("BccMailServicesSettings");
            // When the stored JSON gives null, no BCC address is added further down.
            var bccSetting = JsonConvert.DeserializeObject<BccMailServicesSettings>(toSetting.Value);

            foreach (var item in addressList)
            {
                // Reloads each member by RowGuid so the current E_Mail is used. Blank addresses
                // are still collected here and skipped later in the send loop.
                var member = await App.Engine.Database.GetShooterDataByRowGuid(item.RowGuid);

                toMailList.Add(member.E_Mail);
                // Only E_Mail is needed from the loaded record, so it is disposed as soon as the
                // address is read.
                member.Dispose();
            }

            // One message serves all recipients. For example, with three members and a BCC setting
            // there are three sends, and the BCC address is copied on each of them.
            BrivevioEmailMessage emailMessage = new()
            {
                Subject = "Mail van het " + App.Engine.ClubSettings.Name,
                Body = message,
                CC = new List<string>()
            };

            bool hasBcc = bccSetting != null ? true : false;
            if (hasBcc)
            {
                emailMessage.CC.Add(bccSetting.BccAddress);
            }

            foreach (string emailAddress in toMailList)
            {
                // Members without a usable address are skipped silently.
                if (string.IsNullOrWhiteSpace(emailAddress))
                {
                    continue;
                }
                emailMessage.Recepient = emailAddress;
                try
                {
                    await App.Engine.SendMail(emailMessage);
                }
                catch (Exception ex)
                {
                    object frame = ex.StackTrace;

                    // The alert shows the type, the message and the stack trace. The log below
                    // records the type, the message and the inner exception.
                    var msg = "Exception type: " + ex.GetType().Name
                        + Environment.NewLine
                        + "Exception message: " + ex.Message + Environment.NewLine
                        + "At " + frame + Environment.NewLine
                        + "Please contact the club if this continues.";

                    // The alert is not awaited, so the loop moves on to the next address while it
                    // is still showing.
                    _ = App.Current.MainPage.DisplayAlertAsync("Fout", msg, "Ok");
                    App.Engine.Log("Exception type: " + ex.GetType().Name);
                    App.Engine.Log("Exception message: " + ex.Message);
                    App.Engine.Log("Inner exception: " + ex.InnerException);
                }
            }
        }

        /// <summary>
        /// Sends the weapon-issue notice to every CW&amp;M address. The CC list holds the BCC
        /// address, if set, followed by all treasurer addresses.
        /// </summary>
        public async Task SendweaponTransferMail(Guid memberRowGuid, Guid selectedWeaponRowGuid)
        {
            List<string> ccList = new List<string>();
            Setting toSetting = await App.Engine.Database.LoadSetting("BccMailServicesSettings");
            var bccSetting = JsonConvert.DeserializeObject<BccMailServicesSettings>(toSetting.Value);
            if (bccSetting != null)
            {
                ccList.Add(bccSetting.BccAddress);
            }

            string[] treasurerEMailAddresses = await App.Engine.GetTreasurerEmailAddresses();
            ccList.AddRange(treasurerEMailAddresses);

            var member = await App.Engine.Database.GetShooterDataByRowGuid(memberRowGuid);

            MemberData memberData = null;
            Weapons weapon = null;
            // memberData supplies the receiving member's name, and weapon supplies the model,
            // registration and club number for the body.
            memberData = await App.Engine.Database.GetShooterDataByRowGuid(memberRowGuid);
            weapon = await App.Engine.Database.GetWeaponByGuid(selectedWeaponRowGuid);

            // The HTML body also names the logged-on user, by short name and mobile number, as the
            // person who issued the weapon.
            string bodyMessage = "Geachte CW&M,<br><br>" +
                "<p>Er is een wapen meegegeven voor een wedstrijd aan " +
                memberData.FullName + ".<br>Wapen gegevens zijn:<br><br>" +
                "Wapen: " + weapon.WeaponModel + "<br>Wapennummer: " + weapon.WeaponRegistration +
                "<br>Clubwapennummer: " + weapon.WeaponClubNumber.ToString() +
                " </p><p>Deze uitgifte is uitgevoerd door: </p>" +
                App.Engine.LoggedOnUser.ShortName + "<br />" +
                App.Engine.LoggedOnUser.Mobiel + "<br />";
            bodyMessage += "<br>Met vriendelijk groet, " +
                "<br>Basis administratie systeem " +
                App.Engine.ClubSettings.Name;

            List<string> toMailList = new List<string>();
            string[] emailAddresses = await App.Engine.GetCWandMEmailAddresses();
            toMailList.AddRange(emailAddresses);

            BrivevioEmailMessage emailMessage = new()
            {
                Subject = "Wapenuitgifte gegevens",
                Body = bodyMessage,
                CC = ccList
            };

            // Each CW&M address gets its own send with the same CC list. With two CW&M addresses,
            // each CC address therefore receives two copies.
            foreach (string emailAddress in toMailList)
            {
                if (string.IsNullOrWhiteSpace(emailAddress))
                {
                    continue;
                }
                emailMessage.Recepient = emailAddress;
                try
                {
                    await App.Engine.SendMail(emailMessage);
                }
                catch (Exception ex)
                {
                    // Only the exception message is shown. The alert is not awaited and nothing is
                    // logged.
                    _ = App.Current.MainPage.DisplayAlertAsync("Fout", ex.Message, "Ok");
                }
            }
        }

        /// <summary>
        /// Sends the hours-quota notice only to the member's own address, with an empty CC list.
        /// </summary>
        public async Task setQuotaTotalHours(Guid memberRowGuid)
        {
            MemberData membeData = null;
            membeData = await App.Engine.Database.GetShooterDataByRowGuid(memberRowGuid);

            string bodyMessage = "Geachte " + membeData.FullName + ".<br><br>" +
                "<p>Het urenquotum is bereikt." +
                "</p><p>Deze mail is ook verzonden aan de trainer.</p><br>" +
                "<br>Met vriendelijk groet, " +
                "<br>Basis administratie systeem " +
                App.Engine.ClubSettings.Name;

            string[] emailAddresses = await App.Engine.GetCWandMEmailAddresses();

            BrivevioEmailMessage emailMessage = new()
            {
                Subject = "Geïnformeerd: Urenquotum",
                Body = bodyMessage,
                CC = new List<string>()
            };

            string[] treasurerEMailAddresses = await App.Engine.GetTreasurerEmailAddresses();

            var member = await App.Engine.Database.GetShooterDataByRowGuid(memberRowGuid);
            // There is a single send with no blank-address check here, so an empty E_Mail reaches
            // SendMail directly.
            emailMessage.Recepient = member.E_Mail;
            try
            {
                await App.Engine.SendMail(emailMessage);
            }
            catch (Exception ex)
            {
                // The alert is awaited, so the returned task completes only after the alert is
                // dismissed.
                await App.Current.MainPage.DisplayAlertAsync("Fout", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Sends the membership-fee notice to the member alone, following the same single-send
        /// pattern as the quota mail.
        /// </summary>
        public async Task SendMembershipRenewalMail(Guid memberRowGuid)
        {
            MemberData membeData = null;
            membeData = await App.Engine.Database.GetShooterDataByRowGuid(memberRowGuid);

            string bodyMessage = "Lid " + membeData.FullName + ".<br><br>" +
                "<p>Het contributie is ingegaan." +
                " </p><p>Deze mail is ook verzonden aan de penningmeester.</p>" +
                "<br>Met vriendelijk groet, " +
                "<br>Basis administratie systeem " +
                App.Engine.ClubSettings.Name;

            string[] emailAddresses = await App.Engine.GetCWandMEmailAddresses();

            BrivevioEmailMessage emailMessage = new()
            {
                Subject = "Geinformeerd: Contributies ingegaan",
                Body = bodyMessage,
                CC = new List<string>()
            };

            var member = await App.Engine.Database.GetShooterDataByRowGuid(memberRowGuid);
            emailMessage.Recepient = member.E_Mail;
            try
            {
                await App.Engine.SendMail(emailMessage);
            }
            catch (Exception ex)
            {
                await App.Current.MainPage.DisplayAlertAsync("Fout", ex.Message, "Ok");
            }
        }
    }
}
