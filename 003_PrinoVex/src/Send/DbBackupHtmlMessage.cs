namespace PrinoVex.Send
{
    /// <summary>
    /// Message specific for the eMailing of a Backup database
    /// </summary>
    internal class DbBackupHtmlMessage : BrivevioEmailMessage
    {
        /// <summary>
        /// Wachtwoord1 en 2, CRC-32 opnemen in de mail.
        /// </summary>
        /// <param name="Response">Inhoud van het e-mail</param>
        public DbBackupHtmlMessage(Helpers.FileEncryptionResponse Response)
            : this()
        {
            Add(Response);
        }

        public DbBackupHtmlMessage()
            : base()
        {
        }

        /// <summary>
        /// Puts the passwords and CRC of a made backup into the mail (BackupHelper).
        /// </summary>
        public void Add(Helpers.FileEncryptionResponse Response)
        {
            // Appends to whatever Body the base left, so these lines follow any text already
            // present.
            Body += "Deze backup is gemaakt met versie: " + Microsoft.Maui.ApplicationModel.VersionTracking.CurrentVersion + "\r\n";
            Body += "Voor het importeren van de backup tijdens een nieuwe installatie zijn de volgende gegevens nodig: \r\n\r\n";
            // Writes the IV, salt and CRC of the backup into the mail body, which is needed to
            // import it on a new installation.
            Body += "Wachtwoord 1: " + Response.Base64IV + "\r\n\r\n";
            Body += "Wachtwoord 2: " + Response.Base64Salt + "\r\n\r\n";
            Body += "CRC: " + Response.CrcHash + "\r\n\r\n";
        }
    }
}
