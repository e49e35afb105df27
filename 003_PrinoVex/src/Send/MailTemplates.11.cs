/*
 * Builds a payment receipt email and queues it rather than sending it directly. The email settings
 * record decides whether the administration address is copied in BCC. The stored receipt template
 * gets an HTML table of the receipt items appended, and the message is serialized to JSON and
 * stored as a mailbox queue entry. Failures after the member lookup are logged, not rethrown.
 */
using System.Collections.ObjectModel;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Send.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using static PrinoVex.Tools.Defaults;

namespace PrinoVex.Send;

internal partial class MailTemplates
{
    public async Task Payment(Guid memberRowGuid, EnumPaymentType paymentType, double startCredit, ObservableCollection<ReceiptItem> receiptDataList)
    {
        // This call sits outside the try block, so a failure here reaches the caller instead of
        // being logged.
        var member = await MemberData.Convert(await App.Engine.Database.GetShooterDataModel());

        var memberDataList = new List<string>();

        var subject = "default onderwerp";
        var bcc = new List<string>();

        try
        {
            var settingsRecord = await App.Engine.Database.GetSetting(new Setting
            {
                Description = $"{EmailSettings}"
            });

            // A record with an empty RowGuid counts as no stored settings, which leaves BCC empty.
            if (Guid.Empty != settingsRecord.RowGuid)
            {
                var emailSetting = JsonConvert.DeserializeObject<BccMailServicesSettings>(settingsRecord.Value);

                if (emailSetting != null)
                {
                    // The administration address is copied only when BCC is enabled and the
                    // address passes the basic validity check.
                    if (emailSetting.Status && !string.IsNullOrWhiteSpace(emailSetting.EmailAdministration) && IsValidEmailEasy(emailSetting.EmailAdministration))
                    {
                        bcc.Add(emailSetting.EmailAdministration);
                    }
                }
            }

            var sender = new BrivevioEmailMessage
            {
                Subject = subject,
                To = [.. memberDataList],
                Bcc = [.. bcc]
            };

            var mailTemplateBody = await App.Engine.Database.GetSetting(new Setting
            {
                Description = ReceiptMailtemplate
            });

            // The stored template HTML forms the start of the body, and the receipt table is
            // appended after it.
            string body = mailTemplateBody.Value;

            // The style block travels inside the body, so the table formatting goes with the
            // queued message.
            body += "<style>.table_component {overflow:auto;width:100%;} .table_component table {border:1px solid #dededf;height:100%;width:100%;table-layout:fixed;border-collapse:collapse;border-spacing:1px;text-align:left;} .table_component caption {caption-side:top;text-align: center;} .table_component th {border:1px solid #dededf;background-color:#93979a;color:#000000;padding:5px;} .table_component td {border:1px solid #dededf;background-color:#ffffff;color:#000000;padding:5px;}</style><div class=\"table_component\" role=\"region\" tabindex=\"0\"><table><caption>Verkoopbon</caption><thead><tr><th>Product</th><th>Aantal</th><th>Prijs per item</th><th>Totaal</th></tr></thead>";

            double totalPrice = 0;
            foreach (var item in receiptDataList)
            {
                totalPrice += item.TotalPrice;
            }

            foreach (ReceiptItem item in receiptDataList)
            {
                // Each item becomes one row, and "C" formats prices in the current culture's
                // currency, so 2.5 under nl-NL becomes "€ 2,50".
                body += string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>", item.Description1, item.Quantity, item.UnitPrice.ToString("C"), item.TotalPrice.ToString("C"));
            }
            // Closes the table and wrapper div opened in the header string.
            body += "</table></div>";

            sender.Body = body;

            // Controlleer of er een waarde in mag worden gevuld
            if (string.IsNullOrWhiteSpace(sender.EmailBccString))
            {
                // When the message's combined BCC string is blank, Bcc is reset to an empty array.
                sender.Bcc = [];
            }

            // Only To, Body, Subject and Bcc are carried into the queued JSON.
            var queueData = JsonConvert.SerializeObject(new QueueEmailMessageModel
            {
                To = sender.To,
                Body = sender.Body,
                Subject = sender.Subject,
                Bcc = sender.Bcc
            });

            // Plaats deze in de Queue
            _ = await App.Engine.Database.AddToQueue(new MailboxQueue
            {
                Data = queueData
            });
        }
        catch (Exception ex)
        {
            // The exception is logged at Error level under the method name, and nothing is queued.
            App.Engine.Tools.Logging(nameof(Payment), ex, LogLevel.Error);
        }
    }
}
