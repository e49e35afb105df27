/*
 * Builds Dutch-language HTML notification mails about weapons, member handle checks and unexpected
 * errors, and queues them instead of sending them directly. Each method reads what it needs from
 * App.Engine (the logged-on user, club settings, board or CW&M address lists) and the database,
 * then assembles a BrivevioEmailMessage. It copies only To, Body, Subject and Bcc into a
 * QueueEmailMessageModel, serializes that to JSON and stores it as the Data of a MailboxQueue row.
 * Values from records go through Encode before they enter a body. The GDPR block method also
 * records evidence through WeaponEvidenceArchive once its mail is queued.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Send.Models;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using System.Net;
using System.Text;

namespace PrinoVex.Send;
internal partial class MailTemplates
{
    /// <summary>
    /// HTML-encodes any value through its ToString so record text cannot add markup to a body; for
    /// example "&lt;b&gt;" becomes "&amp;lt;b&amp;gt;".
    /// </summary>
    private static string Encode(object? value)
    {
        // A null value gives a null string to HtmlEncode, and the ?? turns that result into
        // string.Empty, so callers can concatenate without null checks.
        return WebUtility.HtmlEncode(value?.ToString()) ?? string.Empty;
    }

    /// <summary>
    /// Tells the logged-on member that a weapon has a new storage location, with board members in
    /// BCC when the BCC setting parses to an object.
    /// </summary>
    public async Task setAttributesStoreLocation(Guid rowGuid)
    {
        // Stays empty unless the BCC setting deserializes to a non-null object, in which case it
        // holds the board addresses.
        var emails = new List<string>();

        Database.Models.Setting settingRecord = await App.Engine.Database.LoadSetting("BccMailServicesSettings");
        // Only whether the result is null is checked. None of the setting's properties are read,
        // so any value that parses to an object turns on the board BCC.
        BccMailServicesSettings? bccEmail = JsonConvert.DeserializeObject<BccMailServicesSettings>(settingRecord.Value);
        if (bccEmail != null)
        {
            var board = await App.Engine.GetBoardEmailAddresses();
            emails.AddRange(board);
        }

        // Looks up the full member record of the logged-on user, because its Email is the
        // recipient address.
        MemberData foundMemberRecord = await MemberData.Convert(await App.Engine.Database.GetMemberByMemberId(App.Engine.LoggedOnUser.MemberId));
        Weapons weaponRecord = await App.Engine.Database.GetWeaponByGuid(rowGuid);
        // Weapon and user fields are encoded here, but the Subject below concatenates the same
        // weapon fields without encoding.
        string mailBody = "De nieuw ingevoerde opslag locatie voor wapen " + Encode(weaponRecord.WeaponRegistration) + " met club wapennummer " 
            + Encode(weaponRecord.WeaponClubNumber) + " is: " + Encode(weaponRecord.AttributesStoreLocation) + "<br>"
            + "De opslag locatie is ingegeven door " + Encode(App.Engine.LoggedOnUser.ShortName) + " (" + Encode(App.Engine.LoggedOnUser.Mobiel) + ")"
            + " op " + EmailService.GetCurrentDate();
        // BodyFormat is set on the message but is not part of the queued model, so only the four
        // copied fields reach the queue.
        BrivevioEmailMessage message = new()
        {
            Subject = "Nieuwe opslag locatie voor wapen " + weaponRecord.WeaponRegistration + " club wapennummer " + weaponRecord.WeaponClubNumber,
            Body = mailBody,
            To = new List<string> { foundMemberRecord.Email },
            Bcc = emails,
            BodyFormat = EmailBodyFormat.Html
        };

        // The JSON of this model is the whole content of the queue entry.
        string queueMessage = JsonConvert.SerializeObject(new QueueEmailMessageModel()
        {
            To = message.To,
            Body = message.Body,
            Subject = message.Subject,
            Bcc = message.Bcc
        });
        // The mail is only stored here. If any earlier lookup or deserialization throws, nothing
        // is queued.
        await App.Engine.Database.AddToQueue(new MailboxQueue()
        {
            Data = queueMessage
        });
    }
    /// <summary>
    /// Reports an unexpected exception to the club address from ClubSettings, naming the logged-on
    /// member as reporter.
    /// </summary>
    public async Task GetResponseUnhandledException(Guid rowGuid, Exception ex)
    {
        MemberData foundMemberRecord = await MemberData.Convert(await App.Engine.Database.GetMemberByMemberId(App.Engine.LoggedOnUser.MemberId));
        // Log information is appended to the body as returned, after the encoded fields.
        string loginfo = EmailService.GetLogInformation();
        var emails = new List<string>();

        // Only the numeric HResult and the encoded TargetSite of the exception go into the body,
        // not its message or stack trace. Bcc stays an empty list.
        BrivevioEmailMessage message = new()
        {
            Subject = "Melding: onverwachte fout in Administratie applicatie",
            Body = "Onverwachte fout opgetreden van gebruiker: " + Encode(foundMemberRecord.FullName) + "<br>" +
                "Omschrijving van de fout: " + ex.HResult + " door actie: " + Encode(ex.TargetSite) + "<br>" +
                "Melder gegevens: " + Encode(foundMemberRecord.FullName) + " Mobiel: " + Encode(foundMemberRecord.Telephone) + "<br>" +
                loginfo,
            To = new List<string> { App.Engine.ClubSettings.Email },
            Bcc = emails,
            BodyFormat = EmailBodyFormat.Html
        };

        string queueMessage = JsonConvert.SerializeObject(new QueueEmailMessageModel()
        {
            To = message.To,
            Body = message.Body,
            Subject = message.Subject,
            Bcc = message.Bcc
        });
        await App.Engine.Database.AddToQueue(new MailboxQueue()
        {
            Data = queueMessage
        });
    }
    /// <summary>
    /// Tells the logged-on user that the entered handle number is invalid, with board members in
    /// BCC when the BCC setting parses.
    /// </summary>
    public async Task getInvalidHandle(Guid rowGuid)
    {
        var emails = new List<string>();

        Database.Models.Setting settingRecord = await App.Engine.Database.LoadSetting("BccMailServicesSettings");
        BccMailServicesSettings? bccEmail = JsonConvert.DeserializeObject<BccMailServicesSettings>(settingRecord.Value);
        if(bccEmail != null)
        {
            var board = await App.Engine.GetBoardEmailAddresses();
            emails.AddRange(board);
        }

        MemberData foundMemberRecord = await MemberData.Convert(await App.Engine.Database.GetMemberByMemberId(App.Engine.LoggedOnUser.MemberId));
        // The handle number and name shown are the member record's ExternalClubId and FullName.
        string mailBody = "Het ingegeven handel nummer is niet correct<br>" +
            "Handelnr ingegeven: " + Encode(foundMemberRecord.ExternalClubId) + "<br>" +
            "Handel naam ingegeven: " + Encode(foundMemberRecord.FullName) + "<br>" +
            "Opnieuw proberen is verplicht. Wellicht bekende ingegeven handel insluizen in het systeem<br>" +
            "indien dit een hobby schutter betreft die in het systeem als clubschutter voorkomt?";
        BrivevioEmailMessage message = new()
        {
            Subject = "Melding: ongeldig handelsnummer opgegeven bij " + App.Engine.ClubSettings.Name,
            Body = mailBody,
            To = new List<string> { App.Engine.LoggedOnUser.Email },
            Bcc = emails,
            BodyFormat = EmailBodyFormat.Html
        };

        string queueMessage = JsonConvert.SerializeObject(new QueueEmailMessageModel()
        {
            To = message.To,
            Body = message.Body,
            Subject = message.Subject,
            Bcc = message.Bcc
        });
        await App.Engine.Database.AddToQueue(new MailboxQueue()
        {
            Data = queueMessage
        });
    }

    /// <summary>
    /// Confirms to the logged-on member that the public record was edited, with board BCC under the
    /// same setting check as above.
    /// </summary>
    public async Task getPublicOnlyATTDef(Guid rowGuid)
    {
        var emails = new List<string>();

        Database.Models.Setting settingRecord = await App.Engine.Database.LoadSetting("BccMailServicesSettings");
        BccMailServicesSettings? bccEmail = JsonConvert.DeserializeObject<BccMailServicesSettings>(settingRecord.Value);
        if (bccEmail != null)
        {
            var board = await App.Engine.GetBoardEmailAddresses();
            emails.AddRange(board);
        }
        
        MemberData foundMemberRecord = await MemberData.Convert(await App.Engine.Database.GetMemberByMemberId(App.Engine.LoggedOnUser.MemberId));
        // The member's short name is encoded. The date string from EmailService is inserted as
        // returned.
        string mailBody = "Het openbaar record is bewerkt door " + Encode(foundMemberRecord.ShortName) + " op " + EmailService.GetCurrentDate() + "<br>" +
            "<br><br>Met sportieve groet,<br><br>Relatie personen adminstratie systeem.";
        BrivevioEmailMessage message = new()
        {
            Subject = "Openbaar record is gewijzigd .",
            Body = mailBody,
            To = new List<string> { foundMemberRecord.Email },
            Bcc = emails,
            BodyFormat = EmailBodyFormat.Html
        };

        string queueMessage = JsonConvert.SerializeObject(new QueueEmailMessageModel()
        {
            To = message.To,
            Body = message.Body,
            Subject = message.Subject,
            Bcc = message.Bcc
        });
        await App.Engine.Database.AddToQueue(new MailboxQueue()
        {
            Data = queueMessage
        });
    }

    /// <summary>
    /// Sends the board a GDPR block notice for a weapon, then archives the given evidence text.
    /// </summary>
    public async Task getLockedTRACEGUIDINFO(Guid rowGuid, string evidenceList)
    {
       List<string> bccEmails = new();
       // The board addresses are always loaded here, whatever the BCC setting says.
       var bccEmailAddress = await App.Engine.GetBoardEmailAddresses();
       bccEmails.AddRange(bccEmailAddress);
       MemberData foundMemberRecord = await MemberData.Convert(await App.Engine.Database.GetMemberByMemberId(App.Engine.LoggedOnUser.MemberId));
        Weapons weaponFound = await App.Engine.Database.GetWeaponByGuid(rowGuid);

        // Describes the weapon, its ATT and DEF values, storage location and owner string, all
        // encoded, plus the short name of the logged-on member who made the change.
        string mailBody = "Wapen " + Encode(weaponFound.WeaponModel) + " serienr. " + Encode(weaponFound.WeaponRegistration) + " met clubwapen nr. " + Encode(weaponFound.WeaponClubNumber) +
            "<br>die gekoppeld is aan toestel soort " + Encode(weaponFound.ATT) + ", definitie keuze " + Encode(weaponFound.DEF) + " (slechts openbare informatie), type wapen " + Encode(weaponFound.WeaponType) +
            "<br> en opslaglocatie " + Encode(weaponFound.AttributesStoreLocation) + "<br>" +
            "is van lid " + Encode(weaponFound.ownerString) + " wat niet bekend bij de club is, aangepast door " + Encode(foundMemberRecord.ShortName) + "<br>" +
            "Om GDPR redenen is dit geblokkeerd om wijzigingen te maken aan dit wapen.<br>" +
            "Als de achterliggende chip is gewijzigd, bijvoorbeeld door inruil, dan is deze op die datum te wijzigen.<br>" +
            "Chip intypen en doorgeven aan een administratief beheerder, mail wijzigingen door naar: beheerder1@mail.example en beheerder2@mail.example" +
            "<br>";

        // The same board list is used as both the To and the Bcc list.
        BrivevioEmailMessage message = new()
        {
            Subject = "Melding GDPR blokkade bij bewerken wapen gegevens bij " + App.Engine.ClubSettings.Name,
            Body = mailBody,
            To = bccEmails,
            Bcc = bccEmails,
            BodyFormat = EmailBodyFormat.Html
        };

        string queueMessage = JsonConvert.SerializeObject(new QueueEmailMessageModel()
        {
            To = message.To,
            Body = message.Body,
            Subject = message.Subject,
            Bcc = message.Bcc
        });
        await App.Engine.Database.AddToQueue(new MailboxQueue()
        {
            Data = queueMessage
        });

        // Runs only after the mail is queued. StoreAsync is awaited before CommitAsync, so the
        // evidence is stored before the commit uses the description and recipients.
        await WeaponEvidenceArchive.StoreAsync(WeaponEvidenceArchive.Action.Blocked, evidenceList);
        // Splits the evidence on '\n', keeps the text before the first ": " of each line and joins
        // the pieces with no separator. For example, "Serienr: 12\nEigenaar: X" gives
        // "SerienrEigenaar", and a line without ": " is kept whole.
        string description = string.Concat(evidenceList.Split('\n').Select(line => line.Split(": ")[0])).Replace(Environment.NewLine, " ");
        // The spread copies the board addresses into a new collection for the commit.
        await WeaponEvidenceArchive.CommitAsync(description, [.. bccEmails]);
    }

    /// <summary>
    /// Sends the same invalid-handle mail as getInvalidHandle, except that Bcc is always an empty
    /// list.
    /// </summary>
    internal async Task getInvalidHandleMember(Guid rowGuid)
    {
        var emails = new List<string>();

        Database.Models.Setting settingRecord = await App.Engine.Database.LoadSetting("BccMailServicesSettings");
        BccMailServicesSettings? bccEmail = JsonConvert.DeserializeObject<BccMailServicesSettings>(settingRecord.Value);

        MemberData foundMemberRecord = await MemberData.Convert(await App.Engine.Database.GetMemberByMemberId(App.Engine.LoggedOnUser.MemberId));
        string mailBody = "Het ingegeven handel nummer is niet correct<br>" +
            "Handelnr ingegeven: " + Encode(foundMemberRecord.ExternalClubId) + "<br>" +
            "Handel naam ingegeven: " + Encode(foundMemberRecord.FullName) + "<br>" +
            "Opnieuw proberen is verplicht. Wellicht bekende ingegeven handel insluizen in het systeem<br>" +
            "indien dit een hobby schutter betreft die in het systeem als clubschutter voorkomt?";
        BrivevioEmailMessage message = new()
        {
            Subject = "Melding: ongeldig handelsnummer opgegeven bij " + App.Engine.ClubSettings.Name,
            Body = mailBody,
            To = new List<string> { App.Engine.LoggedOnUser.Email },
            Bcc = emails,
            BodyFormat = EmailBodyFormat.Html
        };

        string queueMessage = JsonConvert.SerializeObject(new QueueEmailMessageModel()
        {
            To = message.To,
            Body = message.Body,
            Subject = message.Subject,
            Bcc = message.Bcc
        });
        await App.Engine.Database.AddToQueue(new MailboxQueue()
        {
            Data = queueMessage
        });
    }

    /// <summary>
    /// Queues a report that a weapon was taken in, addressed to the club email from ClubSettings.
    /// </summary>
    public async Task getWeaponBreakIn(Guid rowGuid, Reporter reporter)
    {
        // The member is looked up by the reporter's MemberId rather than by the logged-on user.
        MemberData foundMemberRecord = await MemberData.Convert(await App.Engine.Database.GetMemberByMemberId(reporter.MemberId));
        Weapons weaponRecord = await App.Engine.Database.GetWeaponByGuid(rowGuid);
        // The body is the reporter's message text, used as given. Bcc is not assigned, so the
        // queued Bcc is whatever the message type defaults to.
        BrivevioEmailMessage message = new()
        {
            Subject = "Melding: Wapen ingenomen bij " + App.Engine.ClubSettings.Name + " op " + EmailService.GetCurrentDate(),
            Body = reporter.Message,
            To = new List<string> { App.Engine.ClubSettings.Email },
            BodyFormat = EmailBodyFormat.Html
        };

        string queueMessage = JsonConvert.SerializeObject(new QueueEmailMessageModel()
        {
            To = message.To,
            Body = message.Body,
            Subject = message.Subject,
            Bcc = message.Bcc
        });
        await App.Engine.Database.AddToQueue(new MailboxQueue()
        {
            Data = queueMessage
        });
    }

    /// <summary>
    /// Tells the CW&amp;M addresses that a weapon lent out for a competition was taken back, with
    /// board addresses in BCC.
    /// </summary>
    public async Task getWeaponCompetitionIntake(Guid rowGuid)
    {
        var emails = new List<string>();

        Database.Models.Setting settingRecord = await App.Engine.Database.LoadSetting("BccMailServicesSettings");
        BccMailServicesSettings? bccEmail = JsonConvert.DeserializeObject<BccMailServicesSettings>(settingRecord.Value);
        if (bccEmail != null)
        {
            emails.AddRange(await App.Engine.GetBoardEmailAddresses());
        }
        // This call adds the board addresses whatever the setting check above decided.
        emails.AddRange(await App.Engine.GetBoardEmailAddresses());

        MemberData foundMemberRecord = await MemberData.Convert(await App.Engine.Database.GetMemberByMemberId(App.Engine.LoggedOnUser.MemberId));
        Weapons weaponRecord = await App.Engine.Database.GetWeaponByGuid(rowGuid);
        // The member in the body is the logged-on user's member record, and the intake is
        // attributed to the logged-on user's short name and mobile number.
        string mailBody = "Geachte CW&M,<br><br><p>Er is een wapen ingenomen wat voor een wedstrijd was meegegeven aan " + Encode(foundMemberRecord.FullName)
            + ".<br>Wapen gegevens zijn:<br><br>Wapen: " + Encode(weaponRecord.WeaponModel)
            + "<br>Wapennummer: " + Encode(weaponRecord.WeaponRegistration)
            + "<br>Clubwapennummer: " + Encode(weaponRecord.WeaponClubNumber)
            + " </p><p>Deze inname is uitgevoerd door: </p>" + Encode(App.Engine.LoggedOnUser.ShortName) + "<br />" + Encode(App.Engine.LoggedOnUser.Mobiel) + "<br />";
        mailBody = mailBody + "<br>Met vriendelijk groet, <br>Basis administratie systeem " + Encode(App.Engine.ClubSettings.Name);

        // The To list holds only the CW&M addresses returned by the engine.
        var toEmails = new List<string>();
        toEmails.AddRange(await App.Engine.GetCWandMEmailAddresses());

        BrivevioEmailMessage message = new()
        {
            Subject = "Melding: Wapen voor wedstrijd ingenomen bij " + App.Engine.ClubSettings.Name + " op " + DateTime.Now.ToString("dd-MM-yyyy"),
            Body = mailBody,
            To = toEmails,
            Bcc = emails,
            BodyFormat = EmailBodyFormat.Html
        };

        // If any To address is null, empty or whitespace, the mail is skipped without an error. An
        // empty To list leaves the flag true and the mail is still queued.
        bool allAddressesValid = true;
        foreach (string address in message.To)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                allAddressesValid = false;
                break;
            }
        }

        // Only this branch queues anything, so an invalid address means no queue row is written
        // for this intake.
        if (allAddressesValid)
        {
            string queueMessage = JsonConvert.SerializeObject(new QueueEmailMessageModel()
            {
                To = message.To,
                Body = message.Body,
                Subject = message.Subject,
                Bcc = message.Bcc
            });
            await App.Engine.Database.AddToQueue(new MailboxQueue()
            {
                Data = queueMessage
            });
        }
    }

}
