/*
 * Builds HTML email bodies from member, receipt, weapon and database settings data, then passes
 * them to App.Engine.SendEmail. The payment confirmation method turns receipt items into an HTML
 * table and appends a payment-conditions link and a link for updating member data. The weapon
 * intake method sends only when the "BCCMailServices" setting, its linked BccMailServicesSettings
 * row and the BCCMailCWM flag all allow it. Both methods find that setting by title and follow its
 * RowGuid to the linked flags row.
 */
using System.Collections.ObjectModel;
using PrinoVex.Converters;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Send
{
    internal partial class MailTemplates
    {
        /// <summary>
        /// Writes the greeting from the member's names and payment type, then adds one table row
        /// per receipt item. The total comes from the row coded "Running Total" rather than from
        /// adding up the other rows.
        /// </summary>
        public async Task SendPaymentConfirmationEmail(MemberData member, EnumPaymentType paymentType, ObservableCollection<ReceiptItem> receiptDataList)
        {
            _Log.LogInformation("Sending payment confirmation email to: {eMail} for {count} items.", member.E_Mail, receiptDataList.Count);
            // Add HTML tags to each product in the receipt table
            var rows = new List<string>();
            var naam = " ";
            var geachte = "Geachte " + member.Roepnaam + naam + member.Naam + ",<br><br>" +
                          "<p>U heeft de volgende producten aangeschaft via " + EnumToStringConverter.ConvertPaymentType(paymentType) + ".</p>";
            var receiptdata = geachte + "<style>.table_component {overflow:auto;width:100%;} .table_component table {border:1px solid #dededf;height:100%;width:100%;table-layout:fixed;border-collapse:collapse;border-spacing:1px;text-align:left;} .table_component caption {caption-side:top;text-align: center;} .table_component th {border:1px solid #dededf;background-color:#93979a;color:#000000;padding:5px;} .table_component td {border:1px solid #dededf;background-color:#ffffff;color:#000000;padding:5px;}</style><div class=\"table_component\" role=\"region\" tabindex=\"0\"><table><caption>Verkoopbon</caption><thead><tr><th>Product</th><th>Aantal</th><th>Prijs per item</th><th>Totaal</th></tr></thead>";

            // Stays 0.0 unless a "Running Total" row appears, so without one the closing Totaal
            // row shows 0. If several appear, the last one wins. Rounding to two places turns
            // 12.3456 into 12.35.
            var TotaalBedrag = 0.0;
            foreach (var rowData in receiptDataList)
            {
                string formattedRow;
                if (rowData.Code == "Running Total")
                {
                    // Set the TotaalBedrag to the value of the Running Total
                    TotaalBedrag = Math.Round(rowData.Total,2);
                    // Skip the Running Total row as we don't need to show it in the email
                    continue;
                }

                // A row with an empty TotalEuro leaves the Aantal and price cells blank. Otherwise
                // Code fills the Aantal column, and TotalEuro fills the price column.
                if (rowData.TotalEuro == "")
                {
                    formattedRow = $"<tr><td>{rowData.Description}</td><td></td><td></td><td>€ {rowData.Total}</td></tr>";
                }
                else
                {
                    formattedRow = $"<tr><td>{rowData.Description}</td><td>{rowData.Code}</td><td>{double.Round(Convert.ToDouble(rowData.TotalEuro), 2)}</td><td>€ {rowData.Total}</td></tr>";
                }
                rows.Add(formattedRow);
            }

            const string exsit = "</table></div><br><br>";
            // The rows are joined with no separator. The body later adds the Totaal row after them
            // and before the closing tags in exsit.
            var rowsTable = string.Join("", rows);
            const string bccEmail = "desk@club.example";
            var betalingsconditielink = $"<br><p>Voor alle betalingscondities raadpleeg onze algemene <a href=\"https://{App.Engine.ClubSettings.Domain}/api/downloadblob?userid=AlgemeneBepalingenSpeciaal\">betalingsconditie.</a></p>";

            // The date is formatted with a full month name, such as 2024-March-05_14:30. That date
            // and the member RowGuid are wrapped in single quotes inside the query string.
            var bankupdateurl =
                $"<a href=\"{Properties.Settings.Default.ApiURL}/api/membercontribution?date='{DateTime.Now:yyyy-MMMM-dd_HH:mm}'&prefix={App.Engine.ClubSettings.Name}&memberRowGuid='{member.RowGuid}'\">Uw gegevens bijwerken</a>";
            const string bedankt = "<br><br> Bedankt voor het gebruik van onze applicatie!";

            var context = App.Engine.GetDbContext();
            {
                // The setting row is matched by its title. Its RowGuid is the key used to find the
                // BccMailServicesSettings row.
                var setting = await context.Setting.FirstOrDefaultAsync(s => s.SettingTitle == "BCCMailServices");
                // A missing "BCCMailServices" setting skips this block.
                if (setting != null && setting.RowGuid != Guid.Empty)
                {
                    var bccMailServiceSetting = context.BccMailServicesSettings.FirstOrDefault(f =>
                        f.RowGuid == setting.RowGuid);
                    if (bccMailServiceSetting != null)
                    {
                        // Each enabled flag appends one address. The first two also add a trailing
                        // comma and space.
                        var toEmail = "";
                        if (bccMailServiceSetting.BCCMailTospond)
                        {
                            toEmail = toEmail + "office@campus.example, ";
                        }

                        if (bccMailServiceSetting.BCCMailsport)
                        {
                            toEmail = toEmail + "desk@club.example, ";
                        }

                        if (bccMailServiceSetting.BCCSefies)
                        {
                            toEmail = toEmail + "team@club.example";
                        }
                    }
                }
            }


            // The parts go in a fixed order: item rows, Totaal row, closing table tags, conditions
            // link, update link, thanks text, then the signature with the club name.
            var body = rowsTable + $"<tr><td>Totaal</td><td></td><td></td><td>€ {TotaalBedrag}</td></tr>" +
                                   exsit + betalingsconditielink + bankupdateurl + bedankt + "<br><br>Met vriendelijke groet,<br>Basis administratie systeem " + App.Engine.ClubSettings.Name;

            // The member's address is the first argument, and the fixed bccEmail constant is the
            // second.
            App.Engine.SendEmail(
                member.E_Mail,
                bccEmail,
                $"Uw aankopen van {App.Engine.ClubSettings.Name}",
               body);
        }

        /// <summary>
        /// Logs the start and returns without sending unless the setting, its flags row and
        /// BCCMailCWM are all present and enabled. The body names the member and the weapon and
        /// identifies the logged-on user who did the intake.
        /// </summary>
        public async Task SendWeaponUpdateEmailCWM(Guid memberRowGuid, Guid rowGuid)
        {
            App.Engine.LogMessage($"Inname wapen? ");
            var context = App.Engine.GetDbContext();
            {
                var setting = await context.Setting.FirstOrDefaultAsync(s => s.SettingTitle == "BCCMailServices");

                // A missing "BCCMailServices" setting skips this block.
                if (setting != null && setting.RowGuid != Guid.Empty)
                {
                    var bccMailServiceSetting = context.BccMailServicesSettings.FirstOrDefault(f => f.RowGuid == setting.RowGuid);
                    if (bccMailServiceSetting != null)
                    {
                        var mail = new List<string>();
                        var CMWEmail = "";

                        // The member is loaded through a second context from GetDbContext, with
                        // its Address, Info and License included. ContinueWith wraps the result in
                        // MemberData. The weapon query uses FirstAsync, which throws
                        // InvalidOperationException when no weapon has that RowGuid.
                        var member = await App.Engine.GetDbContext().Shooter.Where(s => s.RowGuid == memberRowGuid).Include(a => a.Address).Include(i => i.Info)
                            .Include(l => l.License).FirstOrDefaultAsync().ContinueWith(t => new MemberData(t.Result!));
                        var weapon = await context.Weapons.FirstAsync(w => w.RowGuid == rowGuid);
                        var body = $"Geachte CW&M,<br><br><p>Er is een wapen ingenomen wat voor een wedstrijd was meegegeven aan {member.FullName}.<br>" +
                                   $"Wapen gegevens zijn:<br><br>" +
                                   $"Wapen: {weapon.WeaponModel}<br>" +
                                   $"Wapennummer: {weapon.WeaponRegistration}<br>" +
                                   $"Clubwapennummer: {weapon.WeaponClubNumber} </p>" +
                                   $"<p>Deze inname is uitgevoerd door: </p>" +
                                   $"{App.Engine.LoggedOnUser.ShortName}<br />" +
                                   $"{App.Engine.LoggedOnUser.Mobiel}<br />";
                        body += "<br>Met vriendelijk groet, <br>Basis administratie systeem " + App.Engine.ClubSettings.Name;
                        if (bccMailServiceSetting.BCCMailCWM)
                        {
                            var emailsCWM = await App.Engine.GetCWandMEmailAddresses();
                            mail.AddRange(emailsCWM);

                            // Every address is followed by a comma, including the last one, so two
                            // addresses give "a,b,".
                            foreach (var item in mail)
                            {
                                CMWEmail += item + ",";
                            }
                            // Only failures from SendEmail are caught here, and they are written
                            // to debug output. Exceptions from the database lookups above pass on
                            // to the caller.
                            try
                            {
                                App.Engine.SendEmail(
                                    member.E_Mail,
                                    CMWEmail,
                                    $"Inname wapen {member.FullName}",
                                    body);
                                // This message is logged only when SendEmail returns without
                                // throwing.
                                App.Engine.LogMessage($"Inname wapen email is naar Email CWM en ONG verstuurd? ");
                            }
                            catch (Exception e)
                            {
                                System.Diagnostics.Debug.WriteLine($"Failed to send email because of reason:{e.Message}");
                            }
                        }
                    }
                }
            }
        }
    }
}
