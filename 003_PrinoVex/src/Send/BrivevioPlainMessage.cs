/*
 * Builds a copy of an application e-mail message that takes over the recipients, subject, body and
 * attachments. From and ApplicationName are not taken over. A null recipient or attachment list on
 * the source is replaced with an empty list, so the source message is changed as a side effect.
 */
using System.Collections.Generic;

namespace PrinoVex.Send
{
    /// <summary>
    /// Plain copy of an e-mail message
    /// </summary>
    internal class BrivevioPlainMessage : BrivevioEmailMessage
    {
        /// <summary>
        /// Ontvangers, onderwerp, inhoud en bijlagen overnemen.
        /// </summary>
        /// <param name="eMailMessage">Inhoud van het e-mail</param>
        public BrivevioPlainMessage(BrivevioEmailMessage eMailMessage)
            : base()
        {
            // The source's null list is swapped for an empty one before the loop, so the foreach
            // does not throw.
            if (eMailMessage.To == null)
            {
                eMailMessage.To = new List<string>();
            }
            foreach (string email in eMailMessage.To)
            {
                string returnEmail = email;
                // Null or empty addresses are skipped: for example, ["a@x", "", null] gives a copy
                // with only "a@x".
                if (!string.IsNullOrEmpty(returnEmail))
                {
                    // The null-conditional call makes this a no-op if this message's own To list
                    // is null.
                    To?.Add(returnEmail);
                }
            }

            Subject = eMailMessage.Subject;
            Body = eMailMessage.Body;

            if (eMailMessage.Attachments == null)
            {
                eMailMessage.Attachments = new List<Microsoft.Maui.ApplicationModel.Communication.EmailAttachment>();
            }
            foreach (Microsoft.Maui.ApplicationModel.Communication.EmailAttachment attachment in eMailMessage.Attachments)
            {
                // Each attachment is added as is, and nothing is added if this message's own list
                // is null.
                Attachments?.Add(attachment);
            }
        }
    }
}
