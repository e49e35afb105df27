using System.IO.Compression;
using PrinoVex.Helpers;

namespace PrinoVex.Database.Helpers;

/// <summary>
/// The restore side of the database backup (RestoreFromBackupPage): a backup is a zip of the
/// database, encrypted with the program's file key; password 1, password 2 and the CRC mailed
/// with it (DbBackupHtmlMessage) are its IV, salt and CRC.
/// </summary>
internal static partial class FileHelper
{
    /// <summary>
    /// Decrypts the backup into the work folder, checks it against the CRC, and puts the files it
    /// holds back into the data folder (over the database). The database must be stopped first.
    /// </summary>
    public static async Task<FileDecryptionResponse> DecryptZip(string backupFilePath, string workFolder, string password1, string password2, string crc)
    {
        string zipPath = Path.Combine(workFolder, Path.GetFileNameWithoutExtension(backupFilePath) + ".zip");
        FileDecryptionResponse response = await new BrivevioSecurity().DecryptFileAsync(backupFilePath, zipPath, "<FILE_ENCRYPTION_KEY>", password1, password2, crc);
        if (!response.Completed)
            return response;

        try
        {
            ZipFile.ExtractToDirectory(zipPath, Core.Engine.GetBrivevioPath, true);
        }
        catch (InvalidDataException ex)
        {
            return new FileDecryptionResponse { Completed = false, ErrorMessage = ex.Message };
        }
        finally
        {
            File.Delete(zipPath);
        }
        return response;
    }
}
