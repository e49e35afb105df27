/*
 * Handles the page's entry and restore buttons. Entry asks the user to authenticate before
 * starting the app engine. Restore unzips a chosen backup into a temporary folder, stops the
 * database and engine, copies the unpacked data over the data folder, then restarts both,
 * reporting the outcome by alert.
 */
namespace PrinoVex;

using Camera.MAUI;
using Core;
using Microsoft.Maui.Storage;
using Microsoft.Win32;
using Plugin.Maui.Biometric;
using Syncfusion.Pdf.Grid;
using Database.Helpers;
using Database.Models;
using Models;
using static System.DateTime;


using System.IO;

public partial class MainPage
{
	/// <summary>
	/// The engine starts only after authentication succeeds; otherwise the handler shows a refusal
	/// alert and clears the password box.
	/// </summary>
	private async void Enter_Click(object? sender, EventArgs e)
	{
		if (await this.IsAuthenticated("Welkom bij PrinoVex, voordat u verder gaat dient u zich te identificeren met een vingerafdruk, gezichtherkenning (moet wel ingesteld zijn op dit apparaat) of een\r\n wachtwoord van van het apparaat. "))
		{
			await App.Engine.Start();

			return;
		}

		await this.DisplayAlertAsync("Geweigerd", "Iemand heeft geprobeerd toegang te verkrijgen tot deze pagina met wachtwoord:" + WachtwoordBox.Text, "okay");
		WachtwoordBox.Text = string.Empty;
	}

	private async Task<bool> AuthenticateUserAsync()
	{
		return await AuthenticateAsync("Welkom bij PrinoVex, voordat u verder gaat dient u zicht te identificeren met een vingerafdruk, gezichtherkenning, wachtwoord van uw apparaat. ", "Afbreken", "Anders!", "Veel te snel...");
	}

	private async void PreviousVersion_Click(object? sender, EventArgs e)
	{
		var stopped = false;
		try
		{
			// The selected item's ExtraInformation is the archive path to unzip, so nothing runs
			// without a selection.
			if (ComboBoxPreviousVersions.SelectedItem is not SearchType backupDate)
			{
				throw new ApplicationException("Null value detected in:" + System.Reflection.MethodBase.GetCurrentMethod()?.Name);
			}

			var path = Path.Combine(Engine.GetBrivevioPath, "Temp");
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			if (FileHelper.QuickUnzip(backupDate.ExtraInformation, path))
			{
				// Set before stopping, so the catch block knows the engine may be down and tries
				// to bring it back up.
				stopped = true;
				await App.Engine.StopDatabase(true);
				await App.Engine.Stop();

				// Only the unpacked BRIVEVIO subfolder is copied, overwriting files in the data
				// folder.
				FileHelper.DirectoryCopy(Path.Combine(path, "BRIVEVIO"), Engine.GetBrivevioPath, true);

				if (Directory.Exists(path))
				{
					Directory.Delete(path, true);
				}

				await App.Engine.RestartDatabase();
				await App.Engine.Database.PostRestoreOperations();
				await App.Engine.Start();
			}
			else
			{
				await this.DisplayAlertAsync("Error", "Unzip van de vorige versie is niet gelukt. Probeer een andere datum...", "Okay");
				return;
			}
		}
		catch (Exception exception)
		{
			// If no backup was selected or setup failed before unzipping, the engine was never
			// stopped and needs no restart.
			if (stopped)
			{
				try
				{
					await App.Engine.RestartDatabase();
					await App.Engine.Start();
				}
				catch (Exception)
				{
					// The original error below is still shown.
				}
			}

			await this.DisplayAlertAsync("Error", exception.Message, "Okay");
			return;
		}

		await this.DisplayAlertAsync("Afgerond", "Terugrollen van de vorige versie is gelaagd.\r\n\r\n Herstart de applicatie...", "Okay");
	}
}

public partial class MainPage : BrivevioContentPage;
