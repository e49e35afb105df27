using System.IO.Compression;
using Microsoft.Extensions.Logging;
using PrinoVex.Core;

namespace PrinoVex.Helpers;

/// <summary>
/// The backup archives: a plain zip (the FTP backup of the database and the log), and a zip
/// encrypted with the database password (BrivevioSecurity), whose IV, salt and CRC the backup
/// mail carries and the restore page asks for.
/// </summary>
internal static class FileHelper
{
    /// <summary>
    /// Zips the files, each under its own name, into zipPath (replacing it).
    /// </summary>
    public static Task<bool> QuickZip(string[] files, string zipPath) => Task.Run(() =>
    {
        using (FileStream zipFile = File.Create(zipPath))
            Zip(files, zipFile);
        return true;
    });

    /// <summary>
    /// Zips the files and writes the archive encrypted to fileName.
    /// </summary>
    public static async Task<FileEncryptionResponse> EncryptedZip(string[] files, string fileName)
    {
        using MemoryStream zip = new();
        Zip(files, zip);
        return await new BrivevioSecurity(App.Engine.LogFactory.CreateLogger<BrivevioSecurity>())
            .EncryptStreamToFileAsync(zip, fileName, App.Engine.DatabasePassword);
    }

    /// <summary>
    /// Decrypts an archive made by EncryptedZip into workFolder and puts its files back in the
    /// data folder (Documents/Brivevio), over the ones there.
    /// </summary>
    public static async Task<FileDecryptionResponse> DecryptZip(string zipFile, string workFolder, string base64IV, string base64Salt, string crc)
    {
        string decrypted = Path.Combine(workFolder, "restore.zip");
        FileDecryptionResponse response = await new BrivevioSecurity(App.Engine.LogFactory.CreateLogger<BrivevioSecurity>())
            .DecryptFileAsync(zipFile, decrypted, App.Engine.DatabasePassword, base64IV, base64Salt, crc);
        if (response.Completed)
        {
            ZipFile.ExtractToDirectory(decrypted, Engine.GetBrivevioPath, true);
            File.Delete(decrypted);
        }
        return response;
    }

    private static void Zip(string[] files, Stream destination)
    {
        using ZipArchive archive = new(destination, ZipArchiveMode.Create, true);
        foreach (string file in files)
            archive.CreateEntryFromFile(file, Path.GetFileName(file));
    }
}
