/*
 * Builds two notification e-mails for the shooting administration, each in a static async method
 * of the partial MailTemplates class. Both methods first load the "BccMailServicesSettings"
 * setting and stop silently unless its RowGuid is non-empty and its JSON deserializes to a
 * non-null object. StopBalanceChargesWarning addresses the treasurers, puts a short greeting in
 * the body and the current date in the subject, and opens the device's mail client once per valid
 * address. SendStopShootingMemberNotification adds board addresses to the treasurer addresses,
 * looks up the shooter and weapon, writes a detailed advice text and hands the message to
 * App.Logic.Send.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Controls;
using PrinoVex.Domain;
using PrinoVex.Enums;
using PrinoVex.Send;
using EASendMail;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Dispatching;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Syncfusion.Maui.Popup;
using PrinoVex.Logics;

namespace PrinoVex.Send
{
    partial class MailTemplates
    {
        public static async Task StopBalanceChargesWarning()
        {
            BccMailServicesSettings configSetting = null;

            var to = new List<string>();

            // The body is only the greeting followed by blank lines, so the mail client opens with
            // text still to be filled in.
            string msg = string.Empty;

            msg += "Beste,";
            msg += Environment.NewLine;
            msg += Environment.NewLine;

            msg += $"{Environment.NewLine}";
            msg += $"{Environment.NewLine}";
            msg += $"{Environment.NewLine}";

            List<string> bccEList = new List<string>();

            // LoadSetting's result is dereferenced directly, so this relies on it returning an
            // object whose RowGuid is Guid.Empty rather than null when nothing is stored.
            var setting = await App.Engine.Database.LoadSetting("BccMailServicesSettings");

            if (setting.RowGuid != Guid.Empty)
            {
                configSetting = JsonConvert.DeserializeObject<BccMailServicesSettings>(setting.Value);

                if (configSetting != null)
                {
                    // Only treasurer addresses are used here; board members are not included,
                    // unlike the stop-shooting notification below.
                    to.AddRange(await App.Engine.GetTreasurerEmailAddresses());

                    BrivevioEmailMessage emailMessage = new BrivevioEmailMessage();

                    emailMessage.Subject = $"Actie: Tegoed vereffenen stoppen schutter. (";
                    // Appends today's date as two-digit day, two-digit month and four-digit year
                    // joined by dashes, so the subject ends in "(dd-MM-yyyy)" once the closing
                    // bracket is added.
                    emailMessage.Subject += string.Format("{0:dd-MM-yyyy}", DateTime.Now);
                    emailMessage.Subject += $")";

                    emailMessage.Body = msg;
                    emailMessage.To = to;
                    emailMessage.Bcc = bccEList;
                    emailMessage.BodyFormat = EmailBodyFormat.Html;

                    foreach (var recipient in emailMessage.To)
                    {
                        // A recipient passes when it is not blank and contains '@': "a@b" passes,
                        // while "ab" or "" triggers the error toast and no mail is opened for it.
                        bool isValid = (!string.IsNullOrWhiteSpace(recipient)) && recipient.Contains("@");

                        if (isValid)
                        {
                            ToastView.MakeText($"Verzonden naar e-mailadres '{recipient}'...", ToastView.LengthLong, true).Show();

                            // Each valid address opens its own mailto link, and the loop awaits
                            // one launch before moving on to the next address.
                            await Launcher.OpenAsync(new Uri($"mailto:{recipient}?subject={emailMessage.Subject}&body={emailMessage.Body}"));
                        }
                        else
                        {
                            ToastView.MakeText($"{recipient} is geen geldig e-mailadres!!!", ToastView.LengthLong, true).Show();
                        }
                    }
                }
            }
        }

        public static async Task SendStopShootingMemberNotification(Guid memberRowGuid, Guid selectedWeaponRowGuid)
        {
            List<string> bccEList = new List<string>();

            BccMailServicesSettings configSetting = null;

            var setting = await App.Engine.Database.LoadSetting("BccMailServicesSettings");

            if (setting.RowGuid != Guid.Empty)
            {
                configSetting = JsonConvert.DeserializeObject<BccMailServicesSettings>(setting.Value);

                if (configSetting != null)
                {
                    var to = new List<string>();

                    // Treasurer and board addresses are simply concatenated, so a person on both
                    // lists appears twice in To.
                    to.AddRange(await App.Engine.GetTreasurerEmailAddresses());

                    to.AddRange(await App.Engine.GetBoardEmailAddresses());

                    ShooterDataModel memberData = await App.Engine.Database.GetShooterDataModelObject(memberRowGuid);
                    MemberData memberDetail = await MemberData.Convert(memberData);

                    // With Infix "van" this yields "First van Last", and with an empty Infix
                    // "First Last". Trim only removes spaces at the ends, for example when
                    // FirstName is empty.
                    string memberFullname = (memberDetail.Infix != string.Empty)
                        ? $"{memberDetail.FirstName} {memberDetail.Infix} {memberDetail.LastName}".Trim()
                        : $"{memberDetail.FirstName} {memberDetail.LastName}".Trim();

                    // Produces text like "First Last (123/X)", which is reused in both the body
                    // and the subject.
                    string memberRegMd = $"{memberFullname} ({memberDetail.RegisterNumber}/{memberDetail.Md})";

                    Weapons weapon = await App.Engine.Database.GetWeapon(selectedWeaponRowGuid);

                    // A missing weapon still yields a message, with "Niet gevonden" in place of
                    // the weapon description.
                    string weaponName = weapon != null
                        ? $"{weapon.Manufacturer} {weapon.Type} ({weapon.AmmunitionType} {weapon.AmmunitionDisplay})"
                        : $"Niet gevonden";

                    string email = string.Empty;

                    email += "Beste,";
                    email += Environment.NewLine;

                    email += Environment.NewLine;
                    email += $"Betreft:{Environment.NewLine}";
                    email += $"{memberRegMd}{Environment.NewLine}";
                    email += Environment.NewLine;
                    email += Environment.NewLine;
                    email += $"Omdat de schutter nog {memberDetail.BalanceDisplay} mag verschieten{Environment.NewLine}";
                    email += $"wordt er geadviseerd om:{Environment.NewLine}";
                    email += $"-	De schutter te adviseren om over te stappen op een andere wedstrijd{Environment.NewLine}";
                    email += $"-	De schutter om te wisselen met wapen (overzicht, dit ziet de schutter ook op de TV){Environment.NewLine}";
                    email += $"-	De schuter te adviseren dat de heraanvang van zijn wedstrijd te voltooien naar een andere stand.{Environment.NewLine}";
                    email += Environment.NewLine;
                    email += Environment.NewLine;
                    // Shows the guid stored on the member detail followed by the description of
                    // the weapon looked up from selectedWeaponRowGuid.
                    email += $"Wapen met maatrol: { memberDetail.SelectedWeaponRowGuid} - {weaponName}{Environment.NewLine}";
                    email += Environment.NewLine;
                    email += Environment.NewLine;
                    email += $"Let op: Na het controleren van de TV (45 seconden beeld oude scores).{Environment.NewLine}";
                    email += $"Wordt er geadviseerd om de bestaande binnengekomen scores over te schrijven{Environment.NewLine}";
                    email += $"met invoer m.b.v. de rekenmachine.{Environment.NewLine}";
                    email += $"Aan het einde van het schietonderdeel kan de schutter beter instappen in een nieuwe stand.{Environment.NewLine}";
                    email += $"{Environment.NewLine}";
                    email += $"{Environment.NewLine}";

                    var x = new BrivevioEmailMessage();

                    x.Subject = $"Projectpartik alert - {memberRegMd}";
                    x.Subject += $" - ";
                    // The subject ends with the member's remaining balance, so the recipient sees
                    // it without opening the mail.
                    x.Subject += $"nog {memberDetail.BalanceDisplay}";

                    x.Body = email;
                    x.To = to;
                    x.Bcc = bccEList;

                    // Unlike StopBalanceChargesWarning, which opens the mail client, delivery here
                    // goes through App.Logic.Send with the whole message object.
                    await App.Logic.Send(x);
                }
            }
        }
    }
}
