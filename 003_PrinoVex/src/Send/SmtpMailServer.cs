/*
 * Sends one e-mail message through an SMTP server whose settings are stored in the database. Send
 * loads the "SMTPEmailSettings" record and deserializes its JSON into server, port, credential,
 * security and authentication values. It copies the recipients, blind copies, subject, HTML body
 * and file attachments into an EASendMail message, then hands it to an SmtpClient. The message is
 * fixed at construction. Send does not throw: it returns false and keeps the wrapped exception in
 * LastError.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using EASendMail;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace PrinoVex.Send
{
    class SmtpMailServer
    {
        const string eSENDEMAILFREEKEY = "YOUR-EASENDMAIL-LICENSE-KEY";

        private readonly ILogger<SmtpMailServer> _Log = App.Engine.LogFactory.CreateLogger<SmtpMailServer>();

        private readonly BrivevioEmailMessage eMailMessage;
        private readonly string _ReplyTo;
        /// <summary>
        /// Holds the latest failure from Send as an ApplicationException with the original as inner
        /// exception. A later successful Send does not clear it.
        /// </summary>
        private Exception _LastError;

        public Exception LastError => _LastError;

        public SmtpMailServer(BrivevioEmailMessage emailMessage, string replyTo)
        {
            eMailMessage = emailMessage;
            _ReplyTo = replyTo;
        }

        public async Task<bool> Send()
        {
            try
            {
                var Setting = await App.Engine.Database.LoadSetting("SMTPEmailSettings");

                // An empty RowGuid is taken to mean no SMTP setting is stored, so the send stops
                // here and falls into the general catch.
                if (Guid.Empty == Setting.RowGuid) throw new ApplicationException("No SMTP settings");

                // JSON that deserializes to null is reported as invalid settings rather than
                // failing later on a null reference.
                var settings = JsonConvert.DeserializeObject<SMTPEmailSettingsModel>(Setting.Value) ?? throw new ApplicationException("Invalid SMTP Settings.");

                var smtpMailServer = new SmtpMail(eSENDEMAILFREEKEY)
                {
                    From = settings.FromEmailAddress
                };

                // A null recipient, blind-copy or attachment list is replaced with an empty one, so
                // the loops below run zero times instead of throwing.
                this.eMailMessage.To ??= new List<string>();
                foreach (var item in this.eMailMessage.To)
                    smtpMailServer.To.Add(item);
                this.eMailMessage.Bcc ??= new List<string>();
                foreach (var item in this.eMailMessage.Bcc)
                    smtpMailServer.Bcc.Add(item);

                // Replies and bounces both go to the configured sender address.
                smtpMailServer.ReplyTo = settings.FromEmailAddress;
                smtpMailServer.ReturnPath = settings.FromEmailAddress;
                smtpMailServer.Subject = this.eMailMessage.Subject ?? string.Empty;
                smtpMailServer.HtmlBody = this.eMailMessage.Body ?? string.Empty;

                this.eMailMessage.Attachments ??= new List<EmailAttachment>();
                // Each file is read fully into memory and attached under its FileName. The using
                // declarations dispose both streams at the end of every iteration. A missing or
                // unreadable file throws and fails the whole send.
                foreach (var item in this.eMailMessage.Attachments)
                {
                    using MemoryStream memoryStream = new();
                    using Stream stream = File.OpenRead(item.FullPath);
                    stream.CopyTo(memoryStream);

                    smtpMailServer.AddAttachment(item.FileName, memoryStream.ToArray());
                }

                this._Log.LogInformation("E-mail send...");

                var oSmtpServer = new SmtpServer(settings.ServerName);
                oSmtpServer.User = settings.Username;
                oSmtpServer.Password = settings.Password;
                // int.Parse throws on a non-numeric port string, which lands in the general catch
                // and makes Send return false.
                oSmtpServer.Port = int.Parse(settings.SmtpPort);
                // A ConnectionSecurity string matching none of these cases leaves the SmtpServer's
                // default connect type unchanged.
                switch (settings.ConnectionSecurity)
                {
                    case "Normal": oSmtpServer.ConnectType = SmtpConnectType.ConnectNormal; break;
                    case "TryTLS": oSmtpServer.ConnectType = SmtpConnectType.ConnectTryTLS; break;
                    case "SSLAuto": oSmtpServer.ConnectType = SmtpConnectType.ConnectSSLAuto; break;
                    case "STARTTLS": oSmtpServer.ConnectType = SmtpConnectType.ConnectSTARTTLS; break;
                    case "DirectSSL": oSmtpServer.ConnectType = SmtpConnectType.ConnectDirectSSL; break;
                }
                // An unrecognized AuthenticationMethod string likewise keeps the SmtpServer's
                // default auth type.
                switch (settings.AuthenticationMethod)
                {
                    case "Auth login": oSmtpServer.AuthType = SmtpAuthType.AuthLogin; break;
                    case "Auth plain": oSmtpServer.AuthType = SmtpAuthType.AuthPlain; break;
                    case "Auth CRAM5": oSmtpServer.AuthType = SmtpAuthType.AuthCramMd5; break;
                    case "Auth MSN": oSmtpServer.AuthType = SmtpAuthType.AuthMsn; break;
                    case "Auth NTLM": oSmtpServer.AuthType = SmtpAuthType.AuthNtlm; break;
                    case "Auth XOAUTH2": oSmtpServer.AuthType = SmtpAuthType.XOAUTH2; break;
                }

                SmtpClient oSmtpClient = new ();
                // SendMail is a blocking call, so Send waits here until the server finishes. True
                // is returned only if this call does not throw.
                oSmtpClient.SendMail(oSmtpServer, smtpMailServer);

                this._Log.LogInformation("...Send");
                return true;
            }
            catch (FeatureNotSupportedException ex)
            {
                // Both handlers wrap the error, store it and log its message the same way, then
                // control reaches the return false below.
                _LastError = new ApplicationException("SMTP send error", ex);
                _Log.LogInformation(ex.Message, eMessageLevel.Error);
            }
            catch(Exception ex)
            {
                _LastError = new ApplicationException("SMTP send error", ex);
                _Log.LogInformation(ex.Message, eMessageLevel.Error);
            }
            return false;
        }
    }
}
