/*
 * Uploads a finished report PDF over FTP, reporting progress through the view model's
 * busy-indicator title. Also loads a selected member on the main thread and resets the page.
 * Clearing resets every child control and then the view model, moves to the member login position,
 * and finally queues OnPageCleared on the main thread.
 */
namespace PrinoVex.SYTAREX;

using PrinoVex.Models;
using FluentFTP;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Newtonsoft.Json;
using Syncfusion.Maui.Popup;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Alerts;

using System;
using System.IO;
using System.Net.Http.Headers;
using System.Threading.Tasks;

public partial class SytarexScoresPage
{

    #region FTP upload methods

    // Upload the SYTAREX report PDF to the FTP server
    private async Task SytarexCombinedScorecardPdfToFtp_Upload(string fileFolderPath)
    {
        _PageViewModel.BusyIndicatorTitle = "Verbinding maken...";

        // Settings are created fresh for each upload, so the validity check and the connection use
        // the same values.
        var ftpSettings = new FtpSettings();

        // Invalid settings end the upload silently here; any message to the user is left to
        // IsValidForSYTAREX.
        if (!await ftpSettings.IsValidForSYTAREX())
        {
            return;
        }

        try
        {
            var ftpClient = new AsyncFtpClient(ftpSettings.FtpServer, ftpSettings.Username, ftpSettings.Password);
            await ftpClient.AutoConnect();

            string remoteDirectory = ftpSettings.FtpSytarexLocation;
            // Only the file name is kept. For example, "/tmp/report.pdf" with location "/sytarex"
            // becomes "/sytarex/report.pdf".
            string remoteFilePath = $"{remoteDirectory}/{Path.GetFileName(fileFolderPath)}";

            _PageViewModel.BusyIndicatorTitle = "PDF versturen...";

            // An existing remote file is replaced and the transfer is not verified. Progress
            // reports go to OnFtpUploadProgress.
            await ftpClient.UploadFile(fileFolderPath, remoteFilePath, FtpRemoteExists.Overwrite, false, FtpVerify.None,
                new Progress<FtpProgress>(OnFtpUploadProgress));
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "Error uploading SYTAREX report to FTP server");
            _PageViewModel.BusyIndicatorTitle = "Error uploading...";
            // The exception is not rethrown. Each of the two titles stays visible for three
            // seconds, so a failed upload returns after about six seconds.
            await Task.Delay(TimeSpan.FromSeconds(3));

            _PageViewModel.BusyIndicatorTitle = ex.Message;
            await Task.Delay(TimeSpan.FromSeconds(3));
        }
    }

    #endregion


    // Show the selected member on the main thread
    private async void OnMemberSelected(int MemberID)
    {
        await MainThread.InvokeOnMainThreadAsync(() => LoadMemberByMemberID(MemberID));
    }


    // Clear all controls and return to the login position
    private async Task ClearPageAsync()
    {
        RegisterMemberCtrl.ClearForUse();
        await MemberOverviewCtrl.Clear();
        await SytarexTypeSelectionCtrl.Clear();
        SytarexCalibersSelectionCtrl.Clear();
        SytarexScoreCardCtrl.Clear();
        await _PageViewModel.Clear();
        await MoveToMenuPosition(EnumSytarexMenuItems.member_login);
        // OnPageCleared is queued, not awaited, so this method can return before it runs.
        MainThread.BeginInvokeOnMainThread(OnPageCleared);
    }


    // Move back to the active menu position
    private async void RefreshActiveMenuPosition()
    {
        await MoveToMenuPosition(_PageViewModel.ActiveMenuItem);
    }

}
