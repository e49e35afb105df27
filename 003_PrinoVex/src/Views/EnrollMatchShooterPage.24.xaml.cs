/*
 * Runs a camera-driven ID capture flow for enrolling a shooter, with each captured photo routed by
 * the view model's IdProcessingStep. A front photo is saved to the cache, its path is stored in
 * the view model, and the user is then prompted to scan a KNSA pass with the barcode scanner. A
 * back photo is saved and its barcode is read, then a shooter search runs. On a match, the record
 * is selected and further capture stops; otherwise the document data fills the guest details and a
 * club confirmation grid is shown. The page and its handlers share state through _PageViewModel,
 * _CaptureImageCompleted and filePath.
 */
using Azure.AI.Vision.ImageAnalysis;
using Camera.MAUI;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Controls;
using PrinoVex.Enums;
using PrinoVex.Helpers;
using PrinoVex.Services;
using PrinoVex.ViewModels;

namespace PrinoVex.Views;

public partial class EnrollMatchShooterPage : ContentPage
{
	public EnrollMatchShooterPage()
	{
		InitializeComponent();
		// InitializeComponent must run first so cameraView exists. InitializeCamera is async void,
		// so the constructor returns before the camera has started.
		InitializeCamera();
	}

	/// <summary>
	/// The source and handler are attached, then the camera and zoom are chosen, and only then does
	/// the camera start. Errors are shown rather than thrown, because nothing awaits this method.
	/// </summary>
	private async void InitializeCamera()
	{
		try
		{
			// Clear any cached image from previous runs
			memoryStreamImageSource = new MemoryStream();
			// The source hands back the same MemoryStream every time it is asked for a stream.
			cameraView.Source = new StreamImageSource { Stream = (token) => Task.FromResult((Stream)memoryStreamImageSource) };
			cameraView.NewPhotoTaken += CameraView_NewPhotoTaken;
			await GetCamera();
			cameraView.StartCameraAsync();
		}
		catch (Exception ex)
		{
			await _PageViewModel.ShowErrorAndLog(ex);
		}
	}


	private async void CameraView_NewPhotoTaken(object sender, CameraCaptureCompletedEventArgs e)
	{
		try
		{
			_CaptureImageCompleted.SetDelay(100);

			// Only cam_front and cam_behind are handled; with any other step, such as cam_cancel
			// after a match, the photo is ignored.
			switch (_PageViewModel.IdProcessingStep)
			{
				case eIdProcessingSteps.cam_front:
					// The timestamp has one-second resolution, and File.Create overwrites an
					// existing file, so two captures within the same second share one file.
					filePath = Path.Combine(FileSystem.CacheDirectory, $"id_card_front_{DateTime.Now:yyyyMMdd_HHmmss}.png");
					using (var fileStream = File.Create(filePath))
					{
						await e.Image.CopyToAsync(fileStream);
					}

					_PageViewModel.IdType = GlobalDefaults.eIdTypes.dod_card_front;
					_PageViewModel.IdFrontPageFilePath = filePath;
					_PageViewModel.IdImageToProcess = filePath;

					// On a false result another photo is requested and the method returns before
					// the break.
					if (!await AnalyzeDodCardFront())
					{
						cameraView.TakePhotoAsync();
						return;
					}

					break;

				case eIdProcessingSteps.cam_behind:
					GlobalDefaults.DebugInformation = GlobalDefaults.DebugInformation + "\r\nAnalyzing ID Card back";
					filePath = Path.Combine(FileSystem.CacheDirectory, $"id_card_back_{DateTime.Now:yyyyMMdd_HHmmss}.png");

					using (var fileStream = File.Create(filePath))
					{
						await e.Image.CopyToAsync(fileStream);
					}

					_PageViewModel.IdType = GlobalDefaults.eIdTypes.dod_card_back;
					await AnalyzeDodCardBack(filePath);

					break;
			}
		}
		catch (Exception ex)
		{
			await _PageViewModel.ShowErrorAndLog(ex);
			// After the error is shown it is rethrown, so the exception still leaves the event
			// handler.
			throw;
		}
	}

	public MemoryStream memoryStreamImageSource;
	private async Task<bool> AnalyzeDodCardFront()
	{
		try
		{
			_PageViewModel.IdFrontPageExists = true;
			// The label shows four view model values, one per line.
			LabelPassportData.Text = $"{_PageViewModel.IdNumber}\n" +
									 $"{_PageViewModel.Surname}\n" +
									 $"{_PageViewModel.Initials}\n" +
									 $"{_PageViewModel.DateOfBirth}\n";

			_CaptureImageCompleted.Cancel();
			_PageViewModel.GridGetGuestDetailsIsVisible = false;

			// ScanKNSA waits for the alert to be answered before it shows the barcode reader.
			await ScanKNSA();

			return true;
		}
		catch (Exception ex)
		{
			await _PageViewModel.ShowErrorAndLog(ex);
			throw;
		}
	}
	private async Task<bool> AnalyzeDodCardBack(string _filePath)
	{
		try
		{
			HideAllControls();
			// Processes the back image at the path passed in.
			await ProcessIdDocument(_filePath);
			return true;
		}
		catch (Exception ex)
		{
			await _PageViewModel.ShowErrorAndLog(ex);
			throw;
		}
	}

	private async Task<bool> ProcessIdDocument(string _filePath)
	{
		try
		{
			// Reads the barcode from the saved file, using the ID type and colour normalisation
			// setting held in the view model's document state.
			_PageViewModel.IdCardBackOcrData = new WinRTIdDocumentProcessorService().GetBarcodeFromImage(_filePath, _PageViewModel._ProcessIdDocState.IdCardDod.eIdTypes, _PageViewModel._ProcessIdDocState.IdCardDod.NormaliseImageColor);
			_PageViewModel.IdType = GlobalDefaults.eIdTypes.dod_card_back;
			_PageViewModel.GridGuestClubIsVisible = false;
			_PageViewModel.GridGuestDetailsXMLIsVisible = true;
			_PageViewModel.GridGuestConfirmDetailsIsVisible = false;
			btnNewFAB.IsVisible = true;


			// On a match, the step becomes cam_cancel so later photos fall through the switch in
			// CameraView_NewPhotoTaken.
			if (await _PageViewModel.SearchShooter())
			{
				ShooterSelectorControl.InvokeRecordSelected();
				_PageViewModel.IdProcessingStep = eIdProcessingSteps.cam_cancel;
				FabMenu.Close(animated: true);


				_CaptureImageCompleted.SetDelay(1000);
				return true;
			}

			// DateTime.Parse throws on an unparseable ClubVervalDatum, and that exception is shown
			// and rethrown by the catch below.
			if (_PageViewModel.ShooterRows == null)
				StailInfoBitDivider.ClubChangeDate(_PageViewModel.LandelijkeSportConnectie, _PageViewModel.ClubIdMoeder, DateTime.Parse(_PageViewModel.ClubVervalDatum));


			btnNewFAB.IsVisible = false;

			// When no match is found, the document data fills the details, the shooter list
			// reloads and the club confirmation grid opens.
			_PageViewModel.ProcessIdDocData();

			_PageViewModel.GridGuestDetailsXMLIsVisible = false;

			_PageViewModel.GridGetGuestDetailsIsVisible = true;
			_PageViewModel.LoadShooters();

			DataForceDarkMode(this);

			ConfirmClubDetails();

			return true;
		}
		catch (Exception ex)
		{
			await _PageViewModel.ShowErrorAndLog(ex);
			throw;
		}
	}

	/// <summary>
	/// Hides the club grid, shows the details and confirmation grids, then confirms the data.
	/// </summary>
	private async void GridClubConfirmed_Tapped(object sender, TappedEventArgs e)
	{
		_PageViewModel.GridGuestClubIsVisible = false;
		_PageViewModel.GridGetGuestDetailsIsVisible = true;
		_PageViewModel.GridGuestConfirmDetailsIsVisible = true;

		_PageViewModel.ConfirmData(true);
	}

	// Token and related for scanning KNSA number
	private CancellationTokenSource _cts;
	private async Task ScanKNSA()
	{
		// The reader grid is shown and focused only after this alert completes.
		await AlertMessageCtrl.WaitForResponse("Scan de KNSA pas via de barcode scanner.", Colors.Green, _cts.Token, true);

		_PageViewModel.GridKnsaNumberReaderIsVisible = true;
		BarcodeReaderCtrl.FocusBarcodeEntry();
	}
	/// <summary>
	/// Brings the camera and overlay back for the card's back and sets cam_behind, so the next
	/// photo takes the back-page branch.
	/// </summary>
	private async void NewFABSelected(object sender, EventArgs e)
	{
		try
		{
			FabMenu.Close(animated: true);
			cameraView.IsVisible = true;
			cameraView.Opacity = 1;
			PolicePasOverlay.IsVisible = true;
			btnNewFAB.IsVisible = false;
			_PageViewModel.IdProcessingStep = eIdProcessingSteps.cam_behind;
			_PageViewModel.BackPageButtonText = "Skip \nBack Page";

		}
		catch (Exception ex)
		{
			await _PageViewModel.ShowErrorAndLog(ex);
			throw;
		}

	}

	/// <summary>
	/// The back camera is used if one is listed; otherwise the current camera is kept. Zoom depends
	/// on platform, idiom and display height: an Android phone at height 900 gets 2.0 and one at
	/// 1100 gets 1.0, while heights above the last case leave zoom unchanged.
	/// </summary>
	public async Task GetCamera()
	{
		var camerasList = await cameraView.GetAvailableCameras();

		var availableCamera = camerasList.Find(x => x.Position == CameraPosition.Back);

		if (availableCamera != null)
		{
			cameraView.Camera = availableCamera;
		}

		switch (Device.RuntimePlatform)
		{
			case Device.iOS:
				switch (DeviceInfo.Idiom)
				{
					case DeviceIdiom.Phone:
						// Cases are tested in order, so a height of 1100 matches 1.5 before it can
						// reach the 2850 case.
						switch (DeviceDisplay.MainDisplayInfo.Height)
						{
							// iPhone SE
							case <= 1200:
								cameraView.ZoomFactor = 1.5f;
								break;

							// iPhone 14 Pro Max HEIGHT = 2796
							case <= 2850:
								cameraView.ZoomFactor = 1.0f;
								break;
						}
						break;

					case DeviceIdiom.Tablet:
						switch (DeviceDisplay.MainDisplayInfo.Height)
						{
							// iPad mini 8.3 inch HEIGHT = 2266
							case <= 2270:
								cameraView.ZoomFactor = 1.0f;
								break;

							// Also includes all iPad 10.2 inch (2160) and iPad Pro 12.9 inch (2732)
							case <= 2740:
								cameraView.ZoomFactor = 1.25f;
								break;
						}
						break;
				}
				break;


			case Device.Android:
				switch (DeviceInfo.Idiom)
				{
					case DeviceIdiom.Phone:
						switch (DeviceDisplay.MainDisplayInfo.Height)
						{
							case <= 1000:
								cameraView.ZoomFactor = 2.0f;
								break;

							// Lenovo PB-6505X
							case <= 1200:
								cameraView.ZoomFactor = 1.0f;
								break;
						}
						break;

					case DeviceIdiom.Tablet:
						switch (DeviceDisplay.MainDisplayInfo.Height)
						{
							// Lenovo TAB P11 Gen 2 HEIGHT = 2000
							case <= 2100:
								cameraView.ZoomFactor = 1.5f;
								break;
						}
						break;
				}
				break;

		}
	}


	/// <summary>
	/// Stops the camera when the page leaves, without awaiting the stop.
	/// </summary>
	protected async override void OnDisappearing()
	{
		if (cameraView is not null)
			cameraView.StopCameraAsync();

		base.OnDisappearing();
	}

	/// <summary>
	/// Logs a trace entry, shows the club grid and calls UpdateServicePopup with false.
	/// </summary>
	private void ConfirmClubDetails()
	{
		ClassLogger.Log((int)(LogLevel.Trace), "ConfirmClubDetails");

		_PageViewModel.GridGuestClubIsVisible = true;

		AtlasDashboardDataService.UpdateServicePopup(false);

		return;
	}

	[RelayCommand]
	private async Task ScanDocumentCommand()
	{
	}
}
