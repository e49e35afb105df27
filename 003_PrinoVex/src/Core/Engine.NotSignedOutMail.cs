using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Send;
using PrinoVex.Send.Models;
using Microsoft.Maui.ApplicationModel.Communication;
using Newtonsoft.Json;

namespace PrinoVex.Core;
internal partial class Engine
{
    /// <summary>
    /// Runs as async void, so the caller cannot await it and any exception thrown after the first
    /// await is not returned to the caller.
    /// </summary>
    public async void AsyncCheckUp(Attendance attendee)
    {
        ShooterDataModel shooter = await App.Engine.Database.GetMemberDataByMemberGuid(attendee.MemberRowGuid);

        MemberData member = await MemberData.Convert(shooter);

        List<string> bcc = [];

        // Fetch the data for the server settings.
        Setting bccMailServicesSettings = await App.Engine.Database.LoadSetting("BccMailServicesSettings");

        // Only send a Bcc message when the Settings of 'BccMailServicesSettings' are available
        if (Guid.Empty != bccMailServicesSettings.RowGuid)
        {
            // Deserialize the json format of Server Settings into a Object model
            BccMailServicesSettings? deserialize = JsonConvert.DeserializeObject<BccMailServicesSettings>(bccMailServicesSettings.Value);

            // Only continue when the Object model is available
            if (deserialize != null)
            {
                // Only add the address if a email address is available
                if (!string.IsNullOrWhiteSpace(deserialize.BccAddress))
                {
                    // Fill the Object data model to the bcc list
                    bcc.Add(deserialize.BccAddress);
                }
            }

        }

        // Builds the separator between first name and surname: " van der " style padding when a
        // Tussenv is present, otherwise one space, so the name never runs together.
        string tussenv = string.Empty;

        if (!string.IsNullOrWhiteSpace(member.Tussenv))
        {
            tussenv = tussenv + " " + member.Tussenv + " ";
        }
        else
        {
            tussenv = " ";
        }

        // Example: Roepnaam "Jan", Tussenv "de", Naam "Vries" gives "Jan de Vries"; without
        // Tussenv, "Jan Vries".
        string fullName = member.Roepnaam + tussenv + member.Naam;

        // Set and send a e-mail to the Shooter
        BrivevioEmailMessage emailMessage = new()
        {
            Subject = "Melding: Niet afgemeld bij SV 'Voorbeeld' Havenstad op " + DateTime.Now.ToString("dd-MM-yyyy"),
            Body = "Geachte " + fullName + ",<br><br>" +
                "U heeft zich niet afgemeld op " +
                DateTime.Now.ToString("dddd dd MMMM yyyy") +
                ". Het is van belang dat U zich afmeld voordat u weggaat. " +
                "Zonder af te melden en het niet invullen van de baangegevens is onze administratie onvolledig en voldoen we niet aan de afspraken " +
                "gemaakt met de baanbeheerder. " +
                "U wordt vriendelijk verzocht om u elke keer aan- en af te melden.<br>" +
                "<br>Met vriendelijk groet, <br>Secretaris SV 'Voorbeeld' Havenstad",
            To = new List<string> { member.E_Mail }, // contains the receiver address of the member
            BodyFormat = EmailBodyFormat.Html,
            Bcc = bcc
        };

        // To holds only the member's address, so at most one queue entry is written; a blank
        // address queues nothing.
        foreach (string to in emailMessage.To)
        {
            if (!string.IsNullOrWhiteSpace(to))
            {
                QueueEmailMessageModel model = new()
                {
                    To = emailMessage.To,
                    Body = emailMessage.Body,
                    Subject = emailMessage.Subject,
                    Bcc = emailMessage.Bcc,
                };

                // The queue stores the message as JSON text, so QueueEmailMessageModel must stay
                // serializable for the sender that reads it back.
                string data = JsonConvert.SerializeObject(model);

                await App.Engine.Database.AddToQueue(new MailboxQueue { Data = data });

                // The member is disposed only after a message is queued; with a blank address it
                // is not disposed here.
                member.Dispose();
            }
        }
    }
}
