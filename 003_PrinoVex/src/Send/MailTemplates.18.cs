/*
 * Builds HTML notification e-mails about issuing club weapons: one to CW&M when a weapon is lent
 * out for a competition, and one to a shooter who is given the club weapon for special merit. Both
 * methods first read the first Setting row and the vault's BCC mail settings, returning early if
 * either is missing. They then assemble the Dutch body from the weapon, the shooter and the
 * logged-on user, gather address lists from App.Engine, and fill a BrivevioEmailMessage.
 */
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.Send;

internal partial class MailTemplates
{
    public static async Task SendMailWeaponRelease(Weapons weapons, ShooterDataModel shooterDataModel)
    {
        // The method stops silently unless a settings row exists with a non-empty RowGuid, because
        // that guid keys the vault lookup. A missing or blank BccAddress also ends it before any
        // text is built.
        Setting settings = await App.Engine.SQLiteConnection.Table<Setting>().FirstOrDefaultAsync();
        if (settings == null || settings.RowGuid == Guid.Empty) return;
        BccMailServicesSettings options = await App.Engine._vaultService.GetBccMailServicesSettings(settings.RowGuid);
        if (string.IsNullOrWhiteSpace(options?.BccAddress)) return;
        List<string> bcc = new List<string>();
        // The member's full name comes from awaiting MemberData.Convert on the shooter. The
        // issuer's short name and mobile number are read from LoggedOnUser, so a user must be
        // logged on.
        string message = $"Geachte CW&M,<br><br><p>Er is een wapen meegegeven voor een wedstrijd aan {(await MemberData.Convert(shooterDataModel)).FullName}.<br>Wapen gegevens zijn:<br><br>Wapen: {weapons.WeaponModel}<br>Wapennummer: {weapons.WeaponRegistration}<br>Clubwapennummer: {weapons.WeaponClubNumber} </p><p>Deze uitgifte is uitgevoerd door: </p>{App.Engine.LoggedOnUser.ShortName}<br />{App.Engine.LoggedOnUser.Mobiel}<br />";
        message += $"<br>Met vriendelijk groet, <br>Basis administratie systeem {App.Engine.ClubSettings.Name}";
        List<string> recipients = new List<string>();
        // Only the CW&M addresses go in To; board and treasurer addresses are added to BCC.
        string[] enumerable = await App.Engine.GetCWandMEmailAddresses();
        recipients.AddRange(enumerable);
        bcc.AddRange(await App.Engine.GetBoardEmailAddresses());
        bcc.AddRange(await App.Engine.GetTreasurerEmailAddresses());
        // The subject date comes from DateTime.Now in dd-MM-yyyy, so 5 March 2024 reads
        // 05-03-2024.
        BrivevioEmailMessage email = new BrivevioEmailMessage
        {
            Subject = "Melding: Wapen voor wedstrijd uitgegeven bij " + App.Engine.ClubSettings.Name + " op " + DateTime.Now.ToString("dd-MM-yyyy"),
            Body = message,
            To = recipients,
            Bcc = bcc,
            BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.Html
        };
    }

    public static async Task SendMailSpecialBadge(Weapons weapons, ShooterDataModel shooterDataModel)
    {
        Setting settings = await App.Engine.SQLiteConnection.Table<Setting>().FirstOrDefaultAsync();
        if (settings == null || settings.RowGuid == Guid.Empty) return;
        BccMailServicesSettings options = await App.Engine._vaultService.GetBccMailServicesSettings(settings.RowGuid);
        if (string.IsNullOrWhiteSpace(options?.BccAddress)) return;
        // The whole opening segment, including the first name and its HTML tags, is lowercased
        // before FirstLetterToUpper is applied. Later segments keep their case.
        string message = $"Beste {shooterDataModel.FirstName}<br><br><p>Je hebt het clubwapen, omdat je veel hebt bijgedragen aan de club of je hebt een hoge positie in een ander orgaan van de BRIVEVIO.<br>".ToLower()
            .FirstLetterToUpper();
        message += $"Wapen gegevens zijn:</p><p>Wapen: {weapons.WeaponModel}<br>Wapennummer: {weapons.WeaponRegistration}<br>Clubwapennummer: {weapons.WeaponClubNumber} </p><p>Deze uitgifte is uitgevoerd door: {App.Engine.LoggedOnUser.ShortName}</p>";
        message += $"<p>Gelukkig schieten met dit wapen, wij gaan ervan uit dat je er zuinig op bent.</p><br>Met sportieve groet, <br>Basis administratie systeem {App.Engine.ClubSettings.Name}";
        List<string> recipients = new List<string>();
        // bcc refers to the same list object as recipients, so every BCC address lands in that one
        // list. To is a separate list holding only the shooter's address.
        List<string> bcc = recipients;
        string[] enumerable = await App.Engine.GetBoardEmailAddresses();
        bcc.AddRange(enumerable);
        bcc.Add("penningmeester@vereniging.example");
        BrivevioEmailMessage email = new BrivevioEmailMessage
        {
            Subject = "Melding: Bestuurs wapen toegewezen bij Voorbeeldvereniging",
            Body = message,
            To = new List<string> { shooterDataModel.EmailAddress },
            Bcc = bcc,
            BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.Html
        };
    }
}
