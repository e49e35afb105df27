/*
 * Runs the introducee enrollment screen. Taps switch the camera lens, and a captured avatar frame
 * is previewed and saved as a cropped JPEG in the cache. The four input fields plus a known ID
 * type decide whether PART3 is shown, and the register button turns the pending registration into
 * a review request. Most handlers first reset the shell's automatic logout counter through
 * BindingContext, which must be an AppShellModel or the cast throws. _eImageProcessingState, set
 * before media arrives, decides what Camera_OnMediaCaptured does with it.
 */
using Camera.MAUI;
using PrinoVex.Database.Models;
using PrinoVex.GunCage.Controls;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.PdfViewer;
using System.Diagnostics;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
	#region Members

	/// <summary>
	/// Its token is passed to the photo prompt so that wait can be cancelled.
	/// </summary>
	CancellationTokenSource _Cts = new();
					
	/// <summary>
	/// While this is null, registering skips straight to the expired-barcode alert.
	/// </summary>
	IntroduceeRegister? _LastRegistration = null;

	/// <summary>
	/// Shapes drawn on PaintCanvas; after clearing them, Invalidate forces a repaint.
	/// </summary>
	List<CustomShape> _PaintShapes = [];

	EnrollMemberIntroduceePageViewModel _PageViewModel = new EnrollMemberIntroduceePageViewModel();
					
	Stopwatch _StopwatchIdCardFocusRecognition = new();

	#endregion

	#region Methods

	void FrameNoFormImageGestureTap(object? sender, TappedEventArgs e)
	{
		// Only a non-empty string parameter is acted on; anything else returns silently.
		if (e.Parameter is not string cmd || string.IsNullOrEmpty(cmd)) 
			return;

		switch (cmd)
		{
			case "REAR":
				SetCamera(CameraPosition.Back);
				break;
			case "FRONT":
				SetCamera(CameraPosition.Front);
				break;
			default:
				Console.WriteLine($"Onverwachte parameters: {cmd}");
				break;
		}
	}

	async Task IsBarcodeValid()
	{
		await ((ViewModels.AppShellModel)this.BindingContext).ResetAutomaticLogOutCounter();
		if (!string.IsNullOrWhiteSpace(_PageViewModel.Barcode)) 
			return;

		// Camera_OnMediaCaptured acts only on processing_avatar, so media captured in this card
		// state passes through it untouched.
		_eImageProcessingState = eImageProcessingState.processing_card;
		if (!string.IsNullOrWhiteSpace(_PageViewModel.Barcode))
			return;

		_PaintShapes.Clear();
		PaintCanvas.Invalidate();
	}

	void IsValidToEnableButton()
    {
        // The insertion field counts too: an empty insertion keeps PART3 hidden even when the
        // other fields are valid.
        if (InputLayoutFirstName.Value is not null && InputLayoutFirstName.IsValid &&
            InputLayoutInsertion.Value is not null && InputLayoutInsertion.IsValid &&
			InputLayoutLastName.Value is not null && InputLayoutLastName.IsValid &&
			InputLayoutIdNumber.Value is not null && InputLayoutIdNumber.IsValid &&
			_PageViewModel.IdType is not eIdType.unkown)
		{
			_PageViewModel.IsValidCurrentPage = true;
			PART3.IsVisible = true;
			return;
        }

		_PageViewModel.IsValidCurrentPage = false;
		PART3.IsVisible = false;
    }
    #endregion

    private async void ButtonRegister_Clicked(object sender, EventArgs e)
    {
		_ = ((ViewModels.AppShellModel)this.BindingContext).ResetAutomaticLogOutCounter();
		// The prior enabled state is kept so the finally block restores it on every return or
		// exception; while disabled, a second tap cannot start another run.
		bool isRegisterGuestEnabled = ButtonRegisterGuest.IsEnabled;
		ButtonRegisterGuest.IsEnabled = false;

		try
		{
			if (_LastRegistration is not null)
			{
				// Images are attached only when IsIntroduceeMoreThen returns true for a 365-day
				// span; otherwise control falls to the expired-barcode alert.
				if (await App.Engine.Database.IsIntroduceeMoreThen(_LastRegistration, TimeSpan.FromDays(365)))
				{
					// Bestand inlezen als byte[]
					using var MIS_PhotoIdFile = new MemoryStream(File.ReadAllBytes(_PageViewModel.IdPhotoFilePath));
					_LastRegistration.PhotoID = ConversionHelper.ConvertStreamToBase64String(MIS_PhotoIdFile);

					// The rear page is read only when a front-page path exists, while the ID photo
					// path is read without any check.
					if (!string.IsNullOrWhiteSpace(_PageViewModel.IdFrontPageFilePath))
					{
						using var MIS_FrontPageIdFile = new MemoryStream(File.ReadAllBytes(_PageViewModel.IdFrontPageFilePath));
						_LastRegistration.IdFrontPage = ConversionHelper.ConvertStreamToBase64String(MIS_FrontPageIdFile);

						if (!string.IsNullOrWhiteSpace(_PageViewModel.IdRearPageFilePath))
						{
							using var MIS_RearPageIdFile = new MemoryStream(File.ReadAllBytes(_PageViewModel.IdRearPageFilePath));
							_LastRegistration.IdRearPage = ConversionHelper.ConvertStreamToBase64String(MIS_RearPageIdFile);
						}
					}

					// The duplicate check runs on the registration after the images are attached
					// to it.
					if ((await App.Engine.Database.IsIntroduceeRegistered(_LastRegistration)))
					{
						await DisplayAlertAsync($"{LanguageHelper.GetText("IntroduceeAlreadyRegistered")}", $"{LanguageHelper.GetText("EnrollMemberIntroduceePageIdAlreadyRegistered")}", "Ok");
						await Close();
						return;
					}

					// The send task is discarded, so the completion alert appears without waiting
					// for it.
					_ = App.Engine.QrManager.SendAcceptIntroduceeRequest(this._LastRegistration, PackageHelper.CreateVerificationPackage());

					await DisplayAlertAsync($"{LanguageHelper.GetText("RegistrationCompleted")}", $"{LanguageHelper.GetText("RegistrationUnderReview")}", "Ok");
					await Close();
					return;
				}
			}
			await DisplayAlertAsync($"{LanguageHelper.GetText("IntroduceeBarcodeExpired")}", $"{LanguageHelper.GetText("EnrollMemberIntroduceePageBarcodeExpired")}", "Ok");
			await Close();
		}
		finally
		{
			ButtonRegisterGuest.IsEnabled = isRegisterGuestEnabled;
		}
	}

	async Task TakeProfilePhoto()
	{
		_eImageProcessingState = eImageProcessingState.processing_avatar;
		SetCamera(CameraPosition.Front);

		// A false response ends here, before the confirmation dialog.
		if (!await AlertMessageCtrl.WaitForResponse("Er wordt nog een pasfoto gemaakt...", Colors.Green, _Cts.Token, true))
			return;

		// Accepting returns at once; choosing a retake restarts the camera below.
		if (await DisplayAlertAsync("Pasfoto", "Bent u tevreden met de pasfoto? \r\n\r\nLet op! een duidelijke foto dient gemaakt te worden aangezien deze aan uw profiel wordt gekoppeld. In het geval een onduidelijke foto wordt gebruikt kan de beheerder u weigeren.", "Ja, ga door", "Nee, maak een nieuwe"))
			return;

		CameraResult cameraResult = await CameraView.StartCameraAsync();
		if (cameraResult != CameraResult.Success)
		{
			_Log.LogError("The camera could not be started. {call}", cameraResult);
			await DisplayAlertAsync("Foto...", "Klik hier als u er leuk opstaat...", "Maak foto...");
		}
	}

	void Camera_OnMediaCaptured(object? sender, MediaCapturedEventArgs e)
	{
		_ = ((ViewModels.AppShellModel)this.BindingContext).ResetAutomaticLogOutCounter();
		// With no processing state set, captured media is ignored apart from the counter reset.
		if (_eImageProcessingState == eImageProcessingState.none)
			return;

		if (_eImageProcessingState == eImageProcessingState.processing_avatar)
		{
			// The "hh" specifier is the 12-hour clock, so a capture at 09:00 and one at 21:00 get
			// the same hour digits in the name.
			string FullPath = FileHelper.GetCachePath(DateTime.Now.ToString("yyyyMMdd_hhmmss_fff")) + ".jpg";

			this.CameraView.StopCameraAsync();
			this.DropShadowPreviewCamera.Opacity = 1;
			this.LabelInstructionImageProcessing.Text = "";
			// The preview shows the raw media, while the file gets the cropped bytes.
			this.ImagePreviewCamera.Source = ImageSource.FromStream(() => new MemoryStream(e.Media));
			this.AlertMessageCtrl.CloseDialog();
			File.WriteAllBytes(FullPath, ImageHelper.CropBottomRight(e.Media, new Size(1030, 1200), "jpeg", new Point(20,20)));
		}
	}

	void Camera_OnMediaCapturedLibrary(object sender, MediaCapturedEventArgs e)
	{
		// Library captures only reset the logout counter.
		_ = ((ViewModels.AppShellModel)this.BindingContext).ResetAutomaticLogOutCounter();
	}
}
