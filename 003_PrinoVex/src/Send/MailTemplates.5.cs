/*
 * Builds a Dutch HTML notice about a changed ammunition name from fields set elsewhere in this
 * partial class, and queues it as mail instead of sending it directly. It first loads the BCC mail
 * settings and stops with false if no saved settings row exists. It then composes the body, merges
 * the caller's recipients with the treasurer addresses, and adds one queue record per address.
 */
using System.Net.Mail;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Send.Models;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace PrinoVex.Send
{
    internal partial class MailTemplates
    {
        public async Task<bool> Send_ExtraordinaryAmmunitionNotification(List<string> recipients)
        {
           
            var setting = await App.Engine.Database.LoadSetting(Setting.Types.BccMailServicesSettings);
       
            // An empty RowGuid means no settings row was saved, so the method returns false and
            // nothing is queued.
            if (Guid.Empty == setting.RowGuid)
            {
                return false;
            }
        
            var settings = (BccMailServicesSettings)setting;
        
            List<string> bcc = [];

            // A blank BCC address is skipped, so the Bcc list may end up empty.
            if (!string.IsNullOrWhiteSpace(settings.BccAddress))
            {
                bcc.Add(settings.BccAddress);
            }

            string text = "Geachte administratie/logistiek, <br><br>" +
                          "Er is een extra melding gedaan op de referentie terminal (RT) met code '1782' ongebruikelijke munitie naam gewijzigd van " + this._old_ammunition +
                          " naar " +
                          this._new_ammunition;

            // The first conditional picks "DIA-u" or "cluster orders". Machine number 0 gets an
            // extra "(telefoon systeem)" suffix.
            text = text + " op " + this._date.ToString("dd-MM-yyyy") +
                   " van " + (this._is_user_hour_order ? "DIA-u" : "cluster orders") + " type '" + this._order_type +
                   "' machine nummer " + this._machine_number + " " + (this._machine_number == 0 ? "(telefoon systeem)" : "") +
                   " met nummer " + this._number + " opdracht " + this._order_number + ".";

            text += "<br><br>" +
                           "Filiaal type: " + this._order_branch +
                           "<br>Locatie: " + this._order_location +
                           "<br>" +
                           "<br>Versie: " + this._version +
                           "<br>Medewerker: ''" + this._user + "'' (PNR:" + this._user_pnr_number + ")";

            text += "<br><br>Met vriendelijk groet, <br>Basis administratie systeem 'Voorbeeld' Zeestad";

            // Caller recipients come first, then treasurer addresses. Duplicates are not removed,
            // so an address in both lists gets two queue records.
            List<string> recipiantdsv =[];
            recipiantdsv.AddRange(recipients);

            var recipiants = await App.Engine.GetTreasurerEmailAddresses();
          recipiantdsv.AddRange(recipiants);

            BrivevioEmailMessage message = new()
            {
                Subject = "Melding: Uitzonderlijke munitie wijzigingen bij Vereniging 'Voorbeeld' Zeestad op " + DateTime.Now.ToString("dd-MM-yyyy"),
                Body = text,
                To = recipiantdsv,
                Bcc = bcc,
                BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.Html
            };
            // Each record's To column holds a single address, but its serialized Data still
            // carries the full To list. With no recipients at all, nothing is queued, yet the
            // method still returns true.
            foreach (var target in message.To)
            {
                var mailboxQueue = new MailboxQueue
                {
                    Data = JsonConvert.SerializeObject(new QueueEmailMessageModel
                    {
                        To = message.To,
                        Body = message.Body,
                        Subject = message.Subject,
                        Bcc = message.Bcc
                    }),
                    To = target,
                    Body = message.Body,
                    Subject = message.Subject,
                    State = MailboxQueue.States.Queued,
                    Type = MailboxQueue.Types.ChangedAmmunition
                };
                // Records are added one after another, so a failure partway leaves the earlier
                // records queued.
                await App.Engine.Database.AddToQueue(mailboxQueue);
            }

            return true;
        }
    }

}
