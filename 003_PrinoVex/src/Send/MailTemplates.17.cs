using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Send;

internal partial class MailTemplates
{
    /// <summary>
    /// Builds a notification email about a weapon handed out to a member and queues it for later
    /// sending instead of sending it directly.
    /// </summary>
    public async Task WeaponPickedUp(Guid memberRowGuid, Guid selectedWeaponRowGuid)
    {
        var bcc = new List<string>();

        var bccMailServicesSettings = await App.Engine.Database.LoadSetting("BccMailServicesSettings") as Database.Models.Setting;
        // A setting whose RowGuid is empty is treated as not configured, so the opt-in board copy
        // below is skipped.
        if (bccMailServicesSettings.RowGuid != Guid.Empty)
        {
            var bccMailServicesSettings2 = bccMailServicesSettings as PrinoVex.Models.BccMailServicesSettings;
            if (bccMailServicesSettings2.WeaponPickedUp)
            {
                bcc.AddRange(await App.Engine.GetBoardEmailAddresses());
            }
        }

        PrinoVex.Models.MemberData member = null;
        // The member is looked up by RowGuid only when one is given; an empty Guid or an unmatched
        // row both fall through to the current engine member.
        if (memberRowGuid != Guid.Empty) member = App.Engine.OnlineDatabase.Database.Query<Database.Models.Member>("SELECT * FROM [Member] WHERE [RowGuid]=?", memberRowGuid).FirstOrDefault();
        if (member == null)
        {
            member = await PrinoVex.Models.MemberData.Convert(await App.Engine.GetMember());
        }

        Database.Models.Weapons weapon = null;
        if (selectedWeaponRowGuid != Guid.Empty) weapon = App.Engine.OnlineDatabase.Database.Query<Database.Models.Weapons>("SELECT * FROM [Weapons] WHERE [RowGuid]=?", selectedWeaponRowGuid).FirstOrDefault();
        // Same fallback for the weapon; if no weapon is found either way, nothing is queued and
        // the method simply returns.
        if (weapon == null) weapon = await App.Engine.GetWeaponToRegister();
        if (weapon != null)
        {
            var to = new List<string>() { member.Email };
            var body = $"{member.FirstName} {member.Surname} met bc-nummer {member.BcNumber} heeft het wapen {weapon.Brand} {weapon.Model} {weapon.Calibre} met serienummer {weapon.SerialNumber} gekocht via de vuurwapenmodule van Raid Tracker Pro op {DateTime.Now.ToString("dd-MM-yyyy HH:mm")}";
            bcc.AddRange(await App.Engine.GetBoardEmailAddresses());
            var emailMessage = new BrivevioEmailMessage
            {
                Subject = "Melding: Wapen voor wedstrijd uitgegeven bij " + App.Engine.ClubSettings.Name + " op " + DateTime.Now.ToString("dd-MM-yyyy"),
                Body = body,
                To = to,
                Bcc = bcc,
                BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.Html
            };

            // The single To entry is the member's email; a null, empty or whitespace address stops
            // the message from being queued.
            var validAddresses = true;
            foreach (var address in emailMessage.To)
            {
                if (string.IsNullOrWhiteSpace(address)) validAddresses = false;
            }

            if (validAddresses)
            {
                // Only To, Body, Subject and Bcc are serialized as JSON into the queue item;
                // BodyFormat is not carried over.
                var queueItem = new Database.Models.MailboxQueue()
                {
                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(new Send.Models.QueueEmailMessageModel()
                    {
                        To = emailMessage.To,
                        Body = emailMessage.Body,
                        Subject = emailMessage.Subject,
                        Bcc = emailMessage.Bcc
                    })
                };
                // Sending happens later from the mailbox queue, so this call only stores the
                // message.
                await App.Engine.Database.AddToQueue(queueItem);
            }
        }
    }
}
