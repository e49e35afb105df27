namespace PrinoVex.Models;

/// <summary>
/// The two folders on the FTP server (Models/FtpSettings): the database backups and the SYTAREX
/// certificates.
/// </summary>
public enum eFtpUploadLocation
{
    DatabaseBackup,
    SytarexUploads,
}
