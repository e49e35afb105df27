namespace PrinoVex.Database.DbEventArgs
{
    /// <summary>
    /// The names the FTP backup (Helpers/BrivevioFtp) reads and writes: the zip it made is the
    /// destination, the message of a failure the error.
    /// </summary>
    internal partial class BackupDbResult
    {
        public string ErrorMessage { get => Error; set => Error = value; }
        public string BackupDbPath { get => Destination; set => Destination = value; }
        public string LogFilePath { get => Destination; set => Destination = value; }
    }
}
