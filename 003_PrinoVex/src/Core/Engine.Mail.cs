using Newtonsoft.Json;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Send;
using PrinoVex.Send.Models;

namespace PrinoVex.Core;

/// <summary>
/// What the mail templates (Send/MailTemplates) ask of the engine.
/// </summary>
internal partial class Engine
{
    /// <summary>
    /// The member who logged on first; a correction is made by the member logged on last and
    /// checked by this one.
    /// </summary>
    public MemberData FirstLoggedOnUser
    {
        get
        {
            _ = LoggedOnUser;
            lock (this._syncLock)
                return this._LoggedOnUserList[0];
        }
    }

    public Task<Setting> GetBccMailSettingsAsync() => Database.LoadSetting("BccMailServicesSettings");

    /// <summary>
    /// Puts the mail in the mail queue, which the mail service (Services/EmailService) sends.
    /// </summary>
    public Task<bool> SendEmailAsync(BrivevioEmailMessage message) =>
        Database.AddToQueue(new MailboxQueue
        {
            Data = JsonConvert.SerializeObject(new QueueEmailMessageModel { To = message.To, Body = message.Body, Subject = message.Subject, Bcc = message.Bcc })
        });
}
