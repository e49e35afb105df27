using System.Collections.Generic;

namespace PrinoVex.Send.Models
{
    /// <summary>
    /// Holds one queued e-mail: recipient lists, copies, subject, body and attachments.
    /// </summary>
    class QueueEmailMessageModel
    {
        public List<string> To { get; set; }

        public string Body { get; set; }
        public string Subject { get; set; }
        public List<string> CC { get; set; }
        public List<string> Bcc { get; set; }
        /// <summary>Each attachment as a QueueAttachementModel in JSON.</summary>
        public List<string> Attachments { get; set; } = new();
    }
}
