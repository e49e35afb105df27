/*
 * Builds HTML e-mail messages: a receipt report for a member, an error report about a website, and
 * member notices. Each method loads the BccMailServicesSettings record through the database,
 * converts it with SettingsLoader, and builds the subject and HTML body. It then fills a
 * BrivevioEmailMessage with recipients, Bcc and the HTML body format. The receipt method sends its
 * message through the mail engine itself, while the other methods return the message for the
 * caller to send, or null when building fails. Exceptions inside the try blocks are wrapped by the
 * exception handler engine and written to the debug log instead of being rethrown.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Maui.ApplicationModel.Communication;
using System.Threading.Tasks;

namespace PrinoVex.Send
{
    /// <summary>
    /// Bestemd voor (voorafgedefinieerde) mailtemplates en inhoud daarvoor
    /// </summary>
    partial class MailTemplates
    {
        #region Opbouw van bonrapportages

        public async Task CreateReceiptMailMessageAsync(Guid memberRowGuid)
        {
            // The member is looked up before the try block so that it is in scope for
            // member.Adjust() in the catch; a failure in this lookup or conversion is not caught
            // here and reaches the caller.
            var shooter = await App.Engine.Database.GetMemberDataByMemberGuid(memberRowGuid);
            var member = await MemberData.Convert(shooter);
            var bccAdress = new List<string>();
            try
            {
                var bccMailServicesSettings = await App.Engine.Database.LoadSetting("BccMailServicesSettings");
                var setting = (BccMailServicesSettings)SettingsLoader.GetSettingObject(bccMailServicesSettings);
                // The table rows collect here while the plain-text lines collect in HtmlOutput;
                // both are joined after the loop, so the table appears below the total line.
                StringWriter sw = new StringWriter();
                sw.WriteLine("<div><table><tr><th>Aantal</th> <th>Item</th> <th>Stukprijs</th> <th>Totaal</th></tr>");
                bccAdress.Add(setting.BccAddress);
                string tussenVoegsel = string.Empty;
                if (!string.IsNullOrWhiteSpace(member.Tussenv))
                    tussenVoegsel = member.Tussenv;

                string HtmlOutput = "<h3>Bonrapport</h3>" + Environment.NewLine +
                    "<p> Naam: " + member.Firstname + " " + tussenVoegsel + " " + member.Lastname + "<br></p > ";

                double totalCost = 0.0;
                // Items come straight from the receipting store for this member and are enumerated
                // synchronously; top-up entries are skipped, so they appear in neither the lines
                // nor the total.
                foreach (ReceiptItem item in App.Engine.Database.Receipting.GetReceiptItems(memberRowGuid))
                {
                    if (item.ItemType != ReceiptItem.eItemType.top_up_amount)
                    {
                        // For Quantity 3 and CostPerItem 2.5 this writes "3-Name 3 stuk(s) : € 2.5
                        // = € 7.5<br>"; Math.Round uses the default to-even rounding, and numbers
                        // are formatted in the current culture.
                        HtmlOutput += item.Quantity + "-" + item.ItemName + " " + item.Quantity + " stuk(s)" + " : € " + Math.Round(item.CostPerItem, 2) + " = € " + Math.Round(item.Quantity * item.CostPerItem, 2) + "<br>";
                        sw.WriteLine("<tr><td>" + item.Quantity + "</td><td>" + item.ItemName + "&nbsp;</td><td>€ " + Math.Round(item.CostPerItem, 2) + "</td><td>€ " + Math.Round(item.Quantity * item.CostPerItem, 2) + "</td></tr>");
                        // The total adds the unrounded products, so the printed total can differ
                        // from the sum of the rounded row values.
                        totalCost += (item.Quantity * item.CostPerItem);
                    }
                }

                if (!string.IsNullOrWhiteSpace(setting.BccAddress))
                    bccAdress.Add(setting.BccAddress);
                // The total is rounded only here. The table rows from sw follow, and the table and
                // div are closed when the body is built on the next line.
                HtmlOutput += string.Format("<br>Totaal te betalen = € {0}", Math.Round(totalCost, 2))
                    + "<br>" + sw.ToString();
                string body = HtmlOutput + "</table></div><br>Met vriendelijk groet, <br>" + await App.Engine.Database.GetSendingPersonName() + "<br>Penningmeester BRIVEVIO 'Voorbeeld' Voorbeeldstad";
                // The subject carries today's date as day-month-year, not the date of the receipt
                // items.
                string subject = "Melding: Aankoop bij BRIVEVIO 'Voorbeeld' Voorbeeldstad op " + DateTime.Now.ToString("dd-MM-yyyy");

                BrivevioEmailMessage emailMessage = new();
                emailMessage.Subject = subject;
                emailMessage.Body = body;
                emailMessage.To = new List<string> { member.E_Mail };
                emailMessage.BodyFormat = EmailBodyFormat.Html;
                emailMessage.Bcc = bccAdress;

                // The message is sent only when every To address is non-blank; otherwise nothing
                // is sent and nothing is logged.
                bool validAddresses = true;
                foreach (string address in emailMessage.To)
                {
                    if (string.IsNullOrWhiteSpace(address))
                        validAddresses = false;
                }

                if (validAddresses)
                    await App.Engine.MailEngine.SendMailAsync(emailMessage);
                // The member object is disposed only after a run without exceptions; the catch
                // path still reads it through Adjust().
                member.Dispose();
            }
            catch (Exception err)
            {
                var ex = App.Engine.ExceptionHandlerEngine.NewException(
                    "Mail appliance failure!",
                    err.Message,
                    "CreateReceiptMailMessageAsync",
                    this.GetType().ToString(),
                    member.Adjust(),
                    DateTime.Now, err);
                App.Engine.DebugLogEngine.NewMessage(ex.CreateMessage());
            }
        }

        #endregion //Opbouw van bonrapportages

        #region Opbouw van ErrorReports

        /// <summary>
        /// Builds a report addressed to the support address, naming the failing URL, an optional
        /// code and the device identifier. It returns null when loading the settings or building
        /// the message throws.
        /// </summary>
        public async Task<BrivevioEmailMessage?> CreateErrorReportUrlMessageAsync(string urlToReport, string? code)
        {
            var bccAdress = new List<string>();
            try
            {
                var bccMailServicesSettings = await App.Engine.Database.LoadSetting(BrivevioDatabase.eSettingName.BccMailServicesSettings.ToString());
                var setting = (BccMailServicesSettings)SettingsLoader.GetSettingObject(bccMailServicesSettings);

                if (!string.IsNullOrWhiteSpace(setting.BccAddress))
                    bccAdress.Add(setting.BccAddress);

                var hwid = DeviceInfo.GetHardwareId();
                // In the HTML body, Environment.NewLine renders only as whitespace, so the visible
                // line breaks come from the br tags; a null code concatenates as an empty string.
                string body = "Melding:" + Environment.NewLine + "Er ging iets mis met de volgende website:<br>" + urlToReport + Environment.NewLine + " " +
                    "<br><br>Code:" + Environment.NewLine + code + Environment.NewLine +
                    "<br><br>Device ID:" + Environment.NewLine + hwid + Environment.NewLine + Environment.NewLine +
                    "Met vriendelijke groet<br>"
                    + "JallaLin";

                string subject = "Error report: BAS by JallaLin";

                BrivevioEmailMessage emailMessage = new();
                emailMessage.Subject = subject;
                emailMessage.Body = body;
                emailMessage.To = new List<string> { PrinoVex.Pages.Support.Support.EMAIL_ADRESS_SUPPORT };
                emailMessage.BodyFormat = EmailBodyFormat.Html;
                emailMessage.Bcc = bccAdress;
                return emailMessage;
            }
            catch (Exception err)
            {
                // No member is involved here, so null is passed where the other methods pass
                // member.Adjust().
                var ex = App.Engine.ExceptionHandlerEngine.NewException(
                    "Mail appliance failure!",
                    err.Message,
                    "CreateErrorReportUrlMessageAsync",
                    this.GetType().ToString(),
                    null,
                    DateTime.Now, err);
                App.Engine.DebugLogEngine.NewMessage(ex.CreateMessage());
            }
            return null;
        }

        #endregion //Opbouw van ErrorReports

        #region Opbouw van melding

        /// <summary>
        /// The caller supplies the receipt items and an optional attachment list. The body states
        /// the member's periodic fee, extra donation and item total, followed by the item table.
        /// </summary>
        public async Task<BrivevioEmailMessage?> CreateMemberMailMessageAsync(Guid memberRowGuid, List<ReceiptItem> receiptItems, List<string>? attachements = null)
        {
            // The lookup stays outside the try so that the member is available to the catch block.
            var getShooter = await App.Engine.Database.GetMemberDataByMemberGuid(memberRowGuid);
            MemberData member = await MemberData.Convert(getShooter);
            var bccAdress = new List<string>();
            StringWriter sw = new StringWriter();
            try
            {
                var bccMailServicesSettings = await App.Engine.Database.LoadSetting(BrivevioDatabase.eSettingName.BccMailServicesSettings.ToString());
                var setting = (BccMailServicesSettings)SettingsLoader.GetSettingObject(bccMailServicesSettings);
                sw.WriteLine("<div><table><tr><th>Aantal</th> <th>Item</th> <th>Stukprijs</th> <th>Totaal</th></tr>");
                string tussenVoegsel = string.Empty;
                if (!string.IsNullOrWhiteSpace(member.Tussenv))
                    tussenVoegsel = member.Tussenv;

                bccAdress.Add(setting.BccAddress);

                double totalCost = 0.0;
                // For fee 10, donation 5 and one item of 3 × 2.5, totalCost is 7.5 and the grand
                // total line reads "€ 22.5,-"; top-up items are left out of both the table and the
                // total.
                foreach (ReceiptItem item in receiptItems)
                {
                    if (item.ItemType != ReceiptItem.eItemType.top_up_amount)
                    {
                        sw.WriteLine("<tr><td>" + item.Quantity + "</td><td>" + item.ItemName + "&nbsp;</td><td>€ " + Math.Round(item.CostPerItem, 2) + "</td><td>€ " + Math.Round(item.Quantity * item.CostPerItem, 2) + "</td></tr>");
                        totalCost += (item.Quantity * item.CostPerItem);
                    }
                }
                // The table is closed here because, unlike the receipt method, sw is inserted into
                // the body as a whole.
                sw.WriteLine("</table></div><br>");
                string body = "Beste " + member.Firstname + " " + tussenVoegsel + " " + member.Lastname + "<br>"
                    + "Via deze weg informeren wij u dat de periodieke afdracht <b>€ " + Math.Round(member.Periodic_Divestment_Fee, 2) + "</b><br>"
                    + "en of de extra bijdrage <b>€ " + Math.Round(member.Extra_Donation, 2) + "</b><br>"
                    + string.Format("voor afname van diverse artikelen in totaal: <b>€ {0}</b><br>", Math.Round(totalCost, 2))
                    + "Het totaal: <b>€ " + Math.Round(member.Periodic_Divestment_Fee + member.Extra_Donation + totalCost, 2).ToString() + ",-</b> is van uw rekening afgeschreven.<br>" +
                    sw.ToString();

                // InfoText2 is appended first, and the number is then searched for in the whole
                // body built so far, not only in InfoText2. GetValueFromCode runs only when a
                // number was found.
                string? nummer = null;
                if (!string.IsNullOrWhiteSpace(setting.InfoText2))
                {
                    body += setting.InfoText2 + "<br>";
                    nummer = Database.BrivevioTransfer.GetNummerFromText(body);
                }

                string? nummerAmount = null;
                if (nummer != null)
                    nummerAmount = Database.BrivevioTransfer.GetValueFromCode(nummer, setting.InfoText2);

                // Any non-null list, even an empty one, adds the line announcing attachments.
                if (attachements != null)
                {
                    body += Environment.NewLine + "Bonrapportage / rapportages in bijlage.";
                }

                // Unlike the receipt method, the signature name comes from the setting rather than
                // from a database call.
                body += setting.InfoText1 + "<br>Met vriendelijk groet, <br>" + setting.SendingPersonName + "<br>Penningmeester BRIVEVIO 'Voorbeeld' Voorbeeldstad";

                // The subject is fixed and dated today; the other overload takes its subject from
                // the caller.
                string subject = "Melding: Aankoop bij BRIVEVIO 'Voorbeeld' Voorbeeldstad op " + DateTime.Now.ToString("dd-MM-yyyy");

                BrivevioEmailMessage emailMessage = new();
                emailMessage.Subject = subject;
                emailMessage.Body = body;
                emailMessage.To = new List<string> { member.E_Mail };
                emailMessage.BodyFormat = EmailBodyFormat.Html;
                emailMessage.Bcc = bccAdress;
                // The attachment list is passed on as given, including null.
                emailMessage.Attachments = attachements;
                return emailMessage;
            }
            catch (Exception err)
            {
                var ex = App.Engine.ExceptionHandlerEngine.NewException(
                    "Mail appliance failure!",
                    err.Message,
                    "CreateMemberMailMessageAsync",
                    this.GetType().ToString(),
                    member.Adjust(),
                    DateTime.Now, err);
                App.Engine.DebugLogEngine.NewMessage(ex.CreateMessage());
            }
            finally { sw.Dispose(); }
            return null;
        }

        /// <summary>
        /// The caller supplies the subject and body text. This overload builds no item table and
        /// only appends the InfoText2, attachment note, InfoText1 and signature parts to the given
        /// body.
        /// </summary>
        public async Task<BrivevioEmailMessage?> CreateMemberMailMessageAsync(Guid memberRowGuid, string subject, string body, bool dynamicTokens, List<string>? attachements = null)
        {
            var getShooter = await App.Engine.Database.GetMemberDataByMemberGuid(memberRowGuid);
            MemberData member = await MemberData.Convert(getShooter);
            var bccAdress = new List<string>();
            try
            {
                var bccMailServicesSettings = await App.Engine.Database.LoadSetting(BrivevioDatabase.eSettingName.BccMailServicesSettings.ToString());
                var setting = (BccMailServicesSettings)SettingsLoader.GetSettingObject(bccMailServicesSettings);

                string tussenVoegsel = string.Empty;
                if (!string.IsNullOrWhiteSpace(member.Tussenv))
                    tussenVoegsel = member.Tussenv;

                bccAdress.Add(setting.BccAddress);

                string? nummer = null;
                if (!string.IsNullOrWhiteSpace(setting.InfoText2))
                {
                    // The body is reassigned locally, so the caller's string is not changed.
                    body += setting.InfoText2 + "<br>";
                    nummer = Database.BrivevioTransfer.GetNummerFromText(body);
                }

                string? nummerAmount = null;
                if (nummer != null)
                    nummerAmount = Database.BrivevioTransfer.GetValueFromCode(nummer, setting.InfoText2);

                if (attachements != null)
                {
                    body += Environment.NewLine + "Bonrapportage / rapportages in bijlage.";
                }

                // The closing text is appended in the same order as in the receipt-list overload:
                // InfoText1 first, then the greeting and the sending person's name.
                body += setting.InfoText1 + "<br>Met vriendelijk groet, <br>" + setting.SendingPersonName + "<br>Penningmeester BRIVEVIO 'Voorbeeld' Voorbeeldstad";

                BrivevioEmailMessage emailMessage = new();
                emailMessage.Subject = subject;
                emailMessage.Body = body;
                emailMessage.To = new List<string> { member.E_Mail };
                emailMessage.BodyFormat = EmailBodyFormat.Html;
                emailMessage.Bcc = bccAdress;
                emailMessage.Attachments = attachements;
                return emailMessage;
            }
            catch (Exception err)
            {
                var ex = App.Engine.ExceptionHandlerEngine.NewException(
                    "Mail appliance failure!",
                    err.Message,
                    "CreateMemberMailMessageAsync",
                    this.GetType().ToString(),
                    member.Adjust(),
                    DateTime.Now, err);
                App.Engine.DebugLogEngine.NewMessage(ex.CreateMessage());
            }
            // Null is returned only when the try block threw; the failure has already been logged
            // by then.
            return null;
        }

        #endregion //Opbouw van melding
    }
}
