/*
 * Builds an HTML e-mail telling the club treasurers that a member's weapon for competitions was
 * taken in. It reads the blind-copy setting, then loads the shooter and the weapon by their row
 * GUIDs, and fills the subject, body and recipient lists of a BrivevioEmailMessage.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.Send;

partial class MailTemplates
{
    public async Task GetTreasurerWeaponEmailMessage(Guid memberRowGuid, Guid rowGuid)
    {
        var bccemail = await App.Engine.Database.GetSettingByFormat("bccemail");
        var BccEmailStrings = new List<string>();
        // A setting with an empty RowGuid counts as absent, so no blind-copy address is read; a
        // blank address is skipped too.
        if (Guid.Empty != bccemail.RowGuid)
        {
            BccMailServicesSettings bccMailServicesSettings = new BccMailServicesSettings(bccemail);
            if (!string.IsNullOrWhiteSpace(bccMailServicesSettings.BccAddress)) BccEmailStrings.Add(bccMailServicesSettings.BccAddress);
        }
        // The treasurer addresses go into the blind-copy list as well as the To list below.
        BccEmailStrings.AddRange(await App.Engine.GetTreasurerEmailAddresses());

        var shooter = await App.Engine.Database.GetShooterDataByRowGuid(memberRowGuid);
        MemberData member = null;
        member = await MemberData.Convert(shooter);
        var weapon = await App.Engine.Database.GetWeaponByGuid(rowGuid);

        // The date is written as day-month-year with two-digit day and month.
        var emailText = $"Wapen voor de competitie en toernooiwedstrijden bij {App.Engine.ClubSettings.Name} op {DateTime.Now.ToString("dd-MM-yyyy")} is ingenomen door: ";
        var body = emailText + BuildWeaponBodyWedstrijdregistraties(member, weapon);

        string[] TreasurerEmailAdresses = await App.Engine.GetTreasurerEmailAddresses();
        List<string> EmailStrings = new List<string>();
        EmailStrings.AddRange(TreasurerEmailAdresses);

        BrivevioEmailMessage message = new BrivevioEmailMessage();
        message.Subject = "Melding: Wapen voor wedstrijd ingenomen bij " + App.Engine.ClubSettings.Name + " op " + DateTime.Now.ToString("dd-MM-yyyy");
        message.Body = body;
        message.To = EmailStrings;
        message.Bcc = BccEmailStrings;
        message.BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.Html;
    }
}
