/*
 * Uploads a local PDF to an FTP server using the page view model's FTP settings, with the remote
 * name built from the settings' location and the local file name. The busy indicator title reports
 * each stage of the upload, and any exception's message is shown there for three seconds instead
 * of being thrown.
 */
using System.Net.Mail;
using PrinoVex.SYTAREX.PageViewModels;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;
using FluentFTP;
using Font = Syncfusion.Pdf.Graphics.PdfFont;
using Color = System.Drawing.Color;
using RectangleF = System.Drawing.RectangleF;

namespace PrinoVex.SYTAREX;

public partial class SytarexScoresPage : ContentPage, IDisposable
{
	public delegate void CloseHandler(SytarexScoresPage source, EventArgs args);

	private async Task UploadSytarexPdfToFtp(string fileFolderPath)
	{
		try
		{
			FtpSettings ftpSettings = _PageViewModel.FtpSettings;
			if (!await _PageViewModel.CheckFtpSettingsAsync())
			{
				_Log.LogWarning("FTP instellingen voor SYTAREX uploaden zijn niet correct ingesteld.");
			}

			// AutoConnect works out the connection settings on its own, so only server and
			// credentials are set here.
			AsyncFtpClient ftpClient = new AsyncFtpClient(ftpSettings.FtpServer, ftpSettings.Username, ftpSettings.Password, 0, null, null);
			await ftpClient.AutoConnect(default);

			string fileName = string.Empty;
			if (DeviceInfo.Current.Platform == DevicePlatform.MacCatalyst
				|| DeviceInfo.Current.Platform == DevicePlatform.iOS
				|| DeviceInfo.Current.Platform == DevicePlatform.Android)
			{
				// On these platforms paths use '/'. Without a separator, LastIndexOf gives -1, so
				// the whole string is kept.
				fileName = fileFolderPath.Substring(fileFolderPath.LastIndexOf('/') + 1);
			}
			else
			{
				fileName = fileFolderPath.Substring(fileFolderPath.LastIndexOf('\\') + 1);
			}

			// Plain concatenation, so FtpSytarexLocation must end with a separator, e.g. "/sytarex/" +
			// "scores.pdf".
			string remotePath = ftpSettings.FtpSytarexLocation + fileName;
			if (_Log.IsEnabled(LogLevel.Information))
			{
				_Log.LogInformation("Uploading SYTAREX PDF to FTP server: {FilePath}", remotePath);
			}

			_PageViewModel.BusyIndicatorTitle = "PDF versturen...";
			// An existing remote file is overwritten without verification, and progress goes to
			// OnFtpUploadProgress.
			await ftpClient.UploadFile(fileFolderPath, remotePath, FtpRemoteExists.Overwrite, false, FtpVerify.None, new Progress<FtpProgress>(OnFtpUploadProgress), default);
			await ftpClient.Disconnect(default);

			_PageViewModel.BusyIndicatorTitle = "Verbinding afgerond...";
		}
		catch (Exception ex)
		{
			_PageViewModel.BusyIndicatorTitle = ex.Message;
			// The delay keeps the error text visible before the method returns.
			await Task.Delay(TimeSpan.FromSeconds(3));
		}
	}
}
