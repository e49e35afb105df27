/*
 * Routes an outgoing email message to one of three senders chosen by a route name, and reports the
 * error from the last failed send. SendMessage keeps a sender's error in _LastError only when that
 * sender reports failure. getLastError reads the route from the database setting "eMailType" and
 * returns _LastError for "SMTP" or "Office365", and otherwise returns a new exception describing
 * the case. The stored setting and the route passed to SendMessage are separate values.
 */
using PrinoVex.Database;
using Microsoft.Maui.Devices;

namespace PrinoVex.Send
{
    class MailEngine
    {
        /// <summary>
        /// Holds the error from the most recent failed SMTP or Office365EWS send; a later
        /// successful send leaves it unchanged, so it can still hold an older failure.
        /// </summary>
        private Exception _LastError;
        public async Task<Exception> getLastError()
        {
            string eMailType = string.Empty;
            if (App.Engine.Database != null)
            {
                PrinoVex.Database.Models.Setting mailType = await App.Engine.Database.LoadSetting("eMailType");
                eMailType = mailType.Value;
            }
            // With no stored setting, the default route name is saved to the database so later
            // calls read it back; without a database an exception is returned instead.
            if (string.IsNullOrEmpty(eMailType))
            {
                eMailType = "iPhone / Android e-mail";
                if (App.Engine.Database == null)
                    return new ApplicationException("Databsae is not started...");
                await App.Engine.Database.SaveSetting(new Database.Models.Setting { Key = "eMailType", Value = eMailType }, false);
            }
            switch (eMailType)
            {
                case "iPhone / Android e-mail":
                    return new ApplicationException("Function LastError not implemented for iPhone / Android e-mail");
                case "SMTP":
                    return _LastError;
                case "Office365":
                    return _LastError;
                default:
                    return new ApplicationException("Function LastError not implemented for unknown mail service!?!");
            }
        }
        public async Task<bool> SendMessage(BrivevioEmailMessage emailMessage, string replyTo, string eMailType)
        {
            // A null or empty route falls back to the device's mail client.
            if (string.IsNullOrEmpty(eMailType))
                eMailType = "Default mail client";
            switch (eMailType)
            {
                case "Default mail client":
                    {
                        // On Android the message is converted to a plain copy before the device
                        // mail app receives it.
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                            emailMessage = new BrivevioPlainMessage(emailMessage);
                        var ic = new IntegratedClient(emailMessage, replyTo);
                        return await ic.SendEmailAsync();
                    }
                case "SMTP":
                    {
                        var sm = new SmtpMailServer(emailMessage, "");
                        var result = await sm.Send();
                        if (!result)
                            this._LastError = sm.LastError;
                        return result;
                    }
                case "Office365EWS":
                    {
                        var sm = new Office365EWS(emailMessage);
                        var result = await sm.Send();
                        if (!result)
                            this._LastError = sm.GetLastError();
                        return result;
                    }
            }
            // An unrecognised route sends nothing and reports failure.
            return false;
        }
    }
}
