using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using PrinoVex;
using PrinoVex.Database;
using PrinoVex.Models;
using PrinoVex.Services;
using FluentFTP;
using FluentFTP.Exceptions;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;

namespace PrinoVex.Settings;

public partial class SettingsSYTAREXPage : ContentPage, IDisposable
{
    public delegate void CloseHandler(SettingsSYTAREXPage source, EventArgs args);

    /// <summary>
    /// Upload pdf to ftp server
    /// </summary>
    private async Task UploadFileToFtp(string fileFolderPath)
    {
        // Indicate busy
        _PageViewModel.BusyIndicatorTitle = "Verbinding maken...";

        FtpSettings ftpSettings = new FtpSettings();
        // Invalid settings end the upload silently, before any connection is made.
        if (!await ftpSettings.IsValidForSYTAREX())
        {
            return;
        }

        // Create a new FTP client
        AsyncFtpClient ftpClient = new AsyncFtpClient(ftpSettings.FtpServer, ftpSettings.Username, ftpSettings.Password);
        await ftpClient.AutoConnect();

        // Format server path.
        string fileName = string.Empty;
        // On Apple platforms the local path uses '/' separators; elsewhere '\\' or '/' is accepted. If the
        // separator is absent, LastIndexOf returns -1, so the whole path becomes the file name.
        if (DeviceInfo.Current.Platform == DevicePlatform.MacCatalyst || DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            fileName = fileFolderPath.Substring(fileFolderPath.LastIndexOf('/') + 1);
        }
        else
        {
            fileName = fileFolderPath.Substring(fileFolderPath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }
        // Plain concatenation, so FtpSytarexLocation must already end with a separator.
        string remotePath = ftpSettings.FtpSytarexLocation + fileName;

        _Log.LogInformation("Uploading SYTAREX PDF to FTP server: {FilePath}", remotePath);

        _PageViewModel.BusyIndicatorTitle = "PDF versturen...";

        // Overwrite replaces any existing remote file with the same name. FtpVerify.None skips
        // checking the upload after transfer. Each progress report goes to UploadProgress.
        await ftpClient.UploadFile(fileFolderPath, remotePath, FtpRemoteExists.Overwrite, false, FtpVerify.None, new Progress<FtpProgress>(UploadProgress));

        await ftpClient.Disconnect();

        _PageViewModel.BusyIndicatorTitle = "Verbinding afgerond...";
    }
}
