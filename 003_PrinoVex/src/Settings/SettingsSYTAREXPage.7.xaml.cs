// BrivevioUitrusterPatcherTool/PrinoVex/Settings/SettingsSYTAREXPage.xaml.cs
//-----------------------------------------------------------------------------
using System.IO.Compression;
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Models;
using FluentFTP;
using Microsoft.Extensions.Logging;

//-----------------------------------------------------------------------------
namespace PrinoVex.Settings;

//-----------------------------------------------------------------------------
public partial class SettingsSYTAREXPage : IDisposable
{
    //-------------------------------------------------------------------------
    protected override async void OnAppearing()
    {
        // Each time the page appears, it returns to the member login menu position.
        await MoveToMenuPosition(EnumSytarexMenuItems.member_login);
    }

    //-------------------------------------------------------------------------
    public struct SytarexFtpSettings
    {
        /// <summary>
        /// Pairs the FTP connection settings with the SYTAREX input settings; the upload loads this
        /// pair from file and uses only the FTP half.
        /// </summary>
        public FtpSettings _FtpSettings { get; set; }
        public SytarexInputSettings _SytarexInputSettings { get; set; }
    }

    //-------------------------------------------------------------------------
    public async Task ClearPage()
    {
        // Resets each child control and the view model before going back to login, so the next
        // member starts from an empty form.
        RegisterMemberCtrl.ClearForUse();
        await MemberOverviewCtrl.Clear();
        await SytarexTypeSelectionCtrl.Clear();
        SytarexCalibersSelectionCtrl.Clear();
        await _PageViewModel.Clear();
        await MoveToMenuPosition(EnumSytarexMenuItems.member_login);
        // The active menu item and container visibility are UI state, so they are set on the main
        // thread; the work is queued and ClearPage returns without waiting for it.
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            _PageViewModel.ActiveMenuItem = EnumSytarexMenuItems.member_login;
            SytarexMemberLoginContainer.IsVisible = true;
        });
    }

    //-------------------------------------------------------------------------
    public async Task SendSytarexFileToFtpFolder(string fileFolderPath)
    {
        try
        {
            // Upload is opt-in: an unset preference defaults to false and the method returns
            // without doing anything.
            if (!Preferences.Get("UseSytarexFileTransport", false))
                return;

            // Settings are re-read from the JSON file on every upload, so edits to it take effect
            // on the next call.
            FtpSettings _FtpSettings = LoadFtpSettingsFromFileSYTAREX("/sdcard/PrinoVexMaui/SytarexFtpSettings.json")._FtpSettings;

            if (!_FtpSettings.IsValid)
            {
                _Log.LogWarning("FTP instellingen voor SYTAREX uploaden zijn niet correct ingesteld.");
            }

            FileInfo fileInfo = new FileInfo(fileFolderPath);
            // A destination filename from the view model overrides the local file name; with it
            // empty, /sdcard/x/report.zip uploads as report.zip.
            string fileName = string.IsNullOrWhiteSpace(_PageViewModel.SytarexDestinationFilename)
                ? fileInfo.Name
                : _PageViewModel.SytarexDestinationFilename;
            // Trimming trailing slashes avoids a double slash, so path /in/ and name report.zip
            // give /in/report.zip; a null FtpPath yields /report.zip.
            string remotePath = _FtpSettings.FtpPath?.TrimEnd('/') + $"/{fileName}";

            using AsyncFtpClient _Ftp = new AsyncFtpClient(
                _FtpSettings.FtpServer,
                _FtpSettings.Username,
                _FtpSettings.Password);

            // The using declaration disposes the client when the method leaves, including when an
            // exception is thrown.
            await _Ftp.AutoConnect();

            // An existing remote file with the same name is replaced.
            await _Ftp.UploadFile(
                fileInfo.FullName,
                remotePath,
                existsMode: FtpRemoteExists.Overwrite);

            await _Ftp.Disconnect();

            _PageViewModel.BusyIndicatorTitle = "Upload aan het verzenden ...";

            Status = "Upload gereed";
            Status_BackgroundColor = "ForestGreen";
            StatusBorder_BackgroundColor = "White";

            // The time is stored in round-trip ISO 8601 format together with the delivery
            // identifier, recording the last successful upload.
            Preferences.Set("LastSytarexUpload", DateTime.Now.ToString("O"));
            Preferences.Set("LastSytarexDeliveryID", _SytarexInputSettings.DropOfIdentifier);
        }
        catch (Exception ex)
        {
            // Failures are not rethrown: the busy indicator shows an error for three seconds, then
            // the exception message for three more, and callers see the task complete normally.
            _Log.LogError(ex, "Error uploading SYTAREX report to FTP server");
            _PageViewModel.BusyIndicatorTitle = "Error uploading...";
            await Task.Delay(TimeSpan.FromSeconds(3));
            _PageViewModel.BusyIndicatorTitle = ex.Message;
            await Task.Delay(TimeSpan.FromSeconds(3));
        }
    }

    //-------------------------------------------------------------------------
    private void EntryUploadLeveringID_Unfocused(object? sender, FocusEventArgs e)
    {
        // Forces the laser page canvas to redraw whenever the entry loses focus.
        LaserPage.SkiaView.InvalidateRender();
        if (sender is Entry entry)
        {
            // An empty delivery ID turns the entry salmon and any text restores white;
            // whitespace-only text counts as filled because only null or empty is checked.
            if(string.IsNullOrEmpty(entry.Text))
            {
                entry.BackgroundColor = Colors.Salmon;
            }
            else
            {
                entry.BackgroundColor = Colors.White;
            }
        }
    }
}
//-----------------------------------------------------------------------------
// End of file: BrivevioUitrusterPatcherTool/PrinoVex/Settings/SettingsSYTAREXPage.xaml.cs
