/*
 * Code-behind for the app's start page, which combines PIN or biometric login with database
 * backup, restore and rollback, routing each button to the shared MainPageViewModel that is bound
 * as the page's context. The login and restore buttons only act when the view model's
 * CurrentFunctionality matches their mode, while the backup, rollback and back buttons set that
 * mode themselves before acting. For biometric login, a request is sent to the view model's
 * Authenticator using the _cancel token source, and the response goes to ProcessLoginAuthResult,
 * which reports failures in alerts. Backup runs the view model's BackupCreate, then stops the
 * database, sends the backup and restarts it.
 */
using PrinoVex.ControlsMobile;
using PrinoVex.CustomControls;
using PrinoVex.Helpers;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;
using Plugin.Maui.Biometric;
using System.Runtime.InteropServices;

namespace PrinoVex;

public partial class MainPage : BrivevioContentPage
{
	private readonly ILogger<MainPage> _log;
	/// <summary>
	/// A new token source is made for each biometric request and is disposed and cleared by
	/// ProcessLoginAuthResult whenever the result is not Success.
	/// </summary>
	private CancellationTokenSource _cancel;
	private readonly MainPageViewModel _pageViewModel;

	private readonly string _errorMessage;

	public MainPage()
	{
		_log = App.Logger.CreateLogger<MainPage>();

		_log.LogTrace("Mainpage.constructed");

		// Named elements such as PinCodeEntryControl are assigned by InitializeComponent, so the
		// Focus call below depends on it running first.
		InitializeComponent();
		_pageViewModel = new MainPageViewModel();
		BindingContext = _pageViewModel;

		PinCodeEntryControl.Focus();
	}

	/// <summary>
	/// Success returns true at once with no alert. Any other status disposes the token source and
	/// shows an alert for that status. The result is true only when the user picks the accept
	/// button of the NotAvailable or Failed alert.
	/// </summary>
	private async Task<bool> ProcessLoginAuthResult(AuthenticationResponse result)
	{
		if (result.Status == AuthenticationStatus.Success)
			return true;

		if (_cancel != null)
		{
			try
			{
				// The using declaration disposes the old source at the end of this block, after
				// the field has already been cleared.
				using var _ = _cancel;
				_cancel = null;
			}
			catch (Exception)
			{
			}
		}

		string message;
		switch (result.Status)
		{
			case AuthenticationStatus.NotAvailable:
			{
				message = "Sorry, biometrische authenticatie is niet mogelijk op dit apparaat.";
				// With two buttons, the alert returns true for the accept button and false for the
				// cancel button.
				var proceed = await DisplayAlertAsync("Fout", message, "Inloggen met PIN", "Annuleren");
				return proceed;
			}
				
			case AuthenticationStatus.NotEnrolled:
				await DisplayAlertAsync("Fout", "U heeft in dit apparaat geen vingerafdruk of gezichtsherkenning gekoppeld.", "OK");
				// This case and the two lockout cases break out to the final return false.
				break;

			case AuthenticationStatus.Lockout:
				message = "Uw inlog-apparaat is wegens te veel foutieve pogingen voor 30 seconden geblokkeerd, declareer deze later nog een keer.";
				await DisplayAlertAsync("Fout", message, "OK");
				break;

			case AuthenticationStatus.LockedOut:
				message = "Uw apparaat is wegens te veel foutieve pogingen voor langere tijd geblokkeerd. Neem contact op met Northwind Support.";
				await DisplayAlertAsync("Fout", message, "OK");
				break;

			case AuthenticationStatus.Failed:
			{
				message =
					"Biometrische authenticatie is mislukt, omdat de verstuurde gegevens ongeldig zijn of er een ernstige fout is opgetreden.";

				// Picking the first button returns true and picking the second returns false.
				var result1 = await DisplayAlertAsync(
					"Fout",
					message,
					"Probeer het opnieuw", 
					"Login met PIN");
				return result1;
			}
				
			// No alert is shown when the user cancels the prompt.
			case AuthenticationStatus.UserCanceled:
				return false;

			case AuthenticationStatus.UserFallback:
				message = "Gebruik PIN-code om in te loggen.";
				await DisplayAlertAsync("Fout", message, "OK", "Annuleren");
				return false;

			default:
				message = $"Biometrische authenticatie is mislukt: {result.ErrorMessage}";
				await DisplayAlertAsync("Fout", message, "OK", "Annuleren");
				return false;
		}

		return false;
	}

	#region SHAPELOGIC

	private async void ButtonLogin_Clicked(object? sender, EventArgs e)
	{
		if (_pageViewModel == null)
		{
			_log.LogError("written_page_viewmodel_null_login: {Developer}, {CallingMethod}", Environment.UserName,
				AppLogging.TraceCall());
			return;
		}

		// The handler does nothing unless the page is in login mode.
		if (_pageViewModel.CurrentFunctionality == Functionalities.Inloggen)
		{
			bool useBiometricAuth = false;

			if(!useBiometricAuth)
				_pageViewModel.AttemptLogin();
			else
			{
				_cancel = new CancellationTokenSource();
				var request = new AuthenticationRequest()
				{
					Title = "LogIn",
					Subtitle = _pageViewModel.IsUsingBiomtericAuthentication
						? "Gebruik vingerafdruk / ingebouwde herkenning"
						: iOSSpecific.login_with_your_pin_code,

					NegativeText = "Annuleren",
					FallbackTitle = "Inloggen met PIN",
					AllowPasswordAuthFallback = true
				};

				// The token lets the pending prompt be cancelled through _cancel.
				var result = await _pageViewModel.Authenticator.AuthenticateAsync(request, _cancel.Token);
				await ProcessLoginAuthResult(result);
			}
		}
	}

	private void ButtonRestoreDatabase_Clicked(object? sender, EventArgs e)
	{
		if (_pageViewModel == null)
		{
			_log.LogError("written_page_viewmodel_null_restoredatabase: {Developer}, {CallingMethod}",
				Environment.UserName, AppLogging.TraceCall());
			return;
		}

		// Both restore mode and backup mode route to the same view model call.
		if (_pageViewModel.CurrentFunctionality == Functionalities.RestoreDatabase ||
		    _pageViewModel.CurrentFunctionality == Functionalities.BackupDatabase)
			_pageViewModel.AttemptBackupAndResore();
	}

	private async void ButtonPreviousVersion_Clicked(object? sender, EventArgs e)
	{
		// Each press flips the flag and then refills the list of earlier backups.
		_pageViewModel.PreviousVersionRestore = !_pageViewModel.PreviousVersionRestore;
		await _pageViewModel.PopulatePreviousVersionsBackup();
	}

	private async void ButtonRollback_Clicked(object? sender, EventArgs e)
	{
		// The mode is set to RestoreDatabase before the restore runs.
		_pageViewModel.CurrentFunctionality = Functionalities.RestoreDatabase;
		await ExecuteRollback();
	}

	/// <summary>
	/// The local version (the zip in the Backup folder), then the database's encrypted backup that
	/// is mailed with its passwords and CRC, which the member page's restore reads.
	/// </summary>
	private async void ButtonBackupDatabase_Clicked(object? sender, EventArgs e)
	{
		_pageViewModel.CurrentFunctionality = Functionalities.BackupDatabase;
		// BackupCreate is awaited, but BackupDatabase is async void, so this handler returns
		// before the send and restart have finished.
		await _pageViewModel.BackupCreate();
		BackupDatabase();
	}

	private static async void BackupDatabase()
	{
		// The database is stopped before the backup is sent and restarted after the send
		// completes.
		await App.Engine.StopDatabase(true);
		await BackupHelper.SendBackup();
		await App.Engine.RestartDatabase();
	}

	private void ButtonBack_Clicked(object? sender, EventArgs e)
	{
		// Returns to login mode and hides the previous-version list.
		_pageViewModel.CurrentFunctionality = Functionalities.Inloggen;
		_pageViewModel.PreviousVersionRestore = false;
	}

	private async Task ExecuteRollback()
	{
		if (_pageViewModel == null)
		{
			_log.LogError("written_page_viewmodel_null_rolback: {Developer}, {CallingMethod}", Environment.UserName,
				AppLogging.TraceCall());
			return;
		}
		await _pageViewModel.BackupRestore();
	}

	private void ComboBoxPreviousVersions_SelectionChanged(object? sender,
		Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
	{
		// Rollback is enabled only while a version is selected, and a null selection disables it
		// again.
		ButtonRollback.SetEnabled(ComboBoxPreviousVersions.SelectedItem != null);
	}

	#endregion
}
