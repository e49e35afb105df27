/*
 * Drives the member-enrolment page that photographs an identity document, sends each image to
 * Azure AI Vision image analysis and fills the shared form data from its text. OnAppearing
 * prepares the camera, laser scanner and keyboard; OnNavigatingFrom cancels and closes them. Each
 * analyze method checks that the owner's face is present, runs OCR into _FormData and then moves
 * _PageViewModel.IdType on to the next side to capture. A failed check writes a message to
 * KeyboardTitle instead. Both paths re-arm _CaptureImageCompleted with a delay.
 */
using Azure.AI.Vision.ImageAnalysis;
using Camera.MAUI;
using PrinoVex.ViewModels;
using Plugin.Maui.Biometric;
using System.Diagnostics;
using PrinoVex.Enums;
using Font = Microsoft.Maui.Graphics.Font;
using RectF = Microsoft.Maui.Graphics.RectF;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
	/// <summary>
	/// Starts out null, so any cancel must tolerate it never having been created.
	/// </summary>
	private CancellationTokenSource _CtsQwerty = null!;
	public EnrollMemberIntroduceePage()
	{
		InitializeComponent();
		BindingContext = _PageViewModel;

		// _FormData is only created when a view model exists, and it starts with the currently
		// selected document type.
		if (_PageViewModel is not null)
		{
			_PageViewModel.Logging = _Logging;
			_PageViewModel.StatusUpdated += (_, _) =>
			{
				Debug.WriteLine("handleStatus");
			};

			_FormData = new FormData
			{
				IdType = _CurrentIdType
			};
		}

		DeviceInformationHelpers.GetDeviceInformation();
		EnrollProcessManager.InitEnrollProcess(_CreateInstructor: true);
	}
	protected override async void OnAppearing()
	{
		bool _IsBiometricSensorAvailable;

		try
		{
			// Camera setup runs only on the first appearance, or after OnNavigatingFrom has reset
			// _CameraIsInit.
			if (!_CameraIsInit)
			{
				var _InitCameraTask = await InitCamera();

				if (_InitCameraTask)
				{
					await Task.Delay(200);
					// CurrentCamera is used as an index into the cameras found by InitCamera, so
					// it must stay within that list's range.
					CameraViewCtrl.Camera = _CameraInfo.AvailableCameras[_PageViewModel.CurrentCamera];
					if (!_CameraIsReady)
					{
						StartCameraUpdatePreview();
					}
				}
			}

			if (_AcceptLaserIdScan)
			{
				StartGetDataFromScanner();
			}

			// Fix BackButtonBehaviour for Windows and Android
			SetBackButtonBehaviour(false, 0);

			OcrHelpers.GetStaticLines();

			_IsBiometricSensorAvailable = await _BioAuthService.IsSensorAvailableAsync();

			// A pending validation message leaves the keyboard focused; otherwise the confirm
			// canvas is cleared and the enrol process is marked completed.
			if (_KeyboardActivated)
			{
				QwertyKeyboardCtrl.SetFocus();
			}
			else
			{
				_IdConfirmGestureHandler.ResetCanvasView();
				EnrollProcessManager.EnrollProcessCompleted();
			}
		}
		catch (Exception _Ex)
		{
			_Logging.Error(_Ex);

			throw;
		}
	}

	protected override void OnNavigatingFrom(NavigatingFromEventArgs a_Args)
	{
		// _CameraIsInit is set false so the next OnAppearing initialises the camera again. While
		// _CameraIsReady stays true, OnAppearing skips StartCameraUpdatePreview.
		_PageDisAppearing = true;
		QwertyKeyboardCtrl.UnSetFocus();
		_CameraIsInit = false;
		_CameraIsReady = true;

		_CtsQwerty?.Cancel();

		Window.Destroying -= OnTitleBarDestroying;

		_KeyboardActivated = false; 
		_CaptureImageCompleted.Cancel();
		// The stop task is discarded, so navigation does not wait for the camera to shut down.
		_ = CameraViewCtrl.StopCameraAsync();
		_SocketClient.Close();
		base.OnNavigatingFrom(a_Args);
	}

	private async Task AnalyzeIdFrontImage(string a_IdImagePath)
	{
	 	var _IdFrontPhoto = await AnalyzeImageAsync(a_IdImagePath);
		bool _IdOnwerFaceIsVisible;

		// This reads the view-model flag left by earlier analysis, not a face check on this image.
		// A false flag clears the photo, marks the form incomplete and hides the ID panel before
		// returning.
		if (!_PageViewModel.IdOwnerFaceIsVisible)
		{
			_PageViewModel.KeyboardTitle = "deze identiteitskaart bevat niet de gezichtsfoto van de lid,\ngebruik een geldige identiteitskaart.";
			_Logging.GetValidationMessage(_Message: _PageViewModel.KeyboardTitle, _MessageType: 0);

			_KeyboardActivated = true;
			_FormData.IdPhoto = null;
			_FormData.FullData = false;
			IdStackView.IsVisible = false;
			_PageViewModel.IdOwnerFaceIsVisible = false;
			_PageViewModel.ShowKeyboardTitle = true;
			_CaptureImageCompleted.SetDelay(1000);
			return;
		}

		if (_PageViewModel.IdOwnerFaceIsVisible && _PageViewModel.IdType == GlobalDefaults.eIdTypes.drivers_license_front)
		{
			var _AnalyseImage = await AnalyzeDriversLicenseBack();

			if (!_AnalyseImage)
			{
				Debug.WriteLine("Fill in fields manualy.");
			}
		}

		// AnalyzeImageAsync returns null on any failure; then nothing further happens for this
		// image.
		if (_IdFrontPhoto is not null)
		{
			// If a passport photo file exists, it is analysed and its face cropped via
			// GetPhotoFromID. It is then deleted, so a later front scan does not pick it up again.
			if (File.Exists(Path.Combine(FileSystem.AppDataDirectory, "PassportPhoto.jpg")))
			{
				_PageViewModel.IdImageToProcess = new FileInfo(Path.Combine(FileSystem.AppDataDirectory, "PassportPhoto.jpg")).FullName;

				await GetPhotoFromID(await AnalyzeImageAsync(a_ImagePathToProcess: _PageViewModel.IdImageToProcess));
				IdImageAnalysis.IsVisible = false;

				File.Delete(Path.Combine(FileSystem.AppDataDirectory, "PassportPhoto.jpg"));

				Debug.WriteLine("File deleted");
			}

			IdentityCardHandler.Initialize(_IdFrontPhoto);

			_IdOnwerFaceIsVisible = IdentityCardHandler.GetFace();

			if (!_IdOnwerFaceIsVisible)
			{
				_PageViewModel.KeyboardTitle = "deze identiteitskaart bevat niet de gezichtsfoto van de lid,\ngebruik een geldige identiteitskaart.";
				_Logging.GetValidationMessage(_Message: _PageViewModel.KeyboardTitle, _MessageType: 0);
				_PageViewModel.IdOwnerFaceIsVisible = false;
				_PageViewModel.ShowKeyboardTitle = true;
				_CaptureImageCompleted.SetDelay(1000);
				return;
			}

			OcrHelpers.GetVisionText(_IdFrontPhoto, _FormData);

			await Task.Delay(100);

			_PageViewModel.GridIdPhotoIsVisible = false;
			// After a successful front scan, the next capture is treated as the back side.
			_PageViewModel.IdType = GlobalDefaults.eIdTypes.dod_card_back;
			_CaptureImageCompleted.SetDelay(1000);
		}
	}

	/// <summary>
	/// Handles a scanned PDF page. The page is converted to an image and always recorded as a
	/// driving-licence front, with no face check before OCR.
	/// </summary>
	private async Task AnalyzePdfIdFrontImage(string a_FileName, string a_DocmentIndication)
	{
		var _ScanConvert = await ConvertScanFiles(a_FileName, a_Emulation: true);

		_PageViewModel.IdImageToProcess = new FileInfo(_ScanConvert).FullName;

		var _IdFrontPhoto = await AnalyzeImageAsync(a_ImagePathToProcess: _PageViewModel.IdImageToProcess);

		_FormData.IdPhoto = _ScanConvert;
		_FormData.DocumentIndication = a_DocmentIndication;
		_FormData.IdType = GlobalDefaults.eIdTypes.drivers_license_front;

		OcrHelpers.GetVisionText(_IdFrontPhoto, _FormData);

		await Task.Delay(100);

		// The visibility change is dispatched because this method may run off the UI thread.
		Dispatcher.Dispatch(() =>
		{
			_PageViewModel.GridIdPhotoIsVisible = false;
		});

		_CaptureImageCompleted.SetDelay(1000);
	}

	/// <summary>
	/// Analyses whatever path IdImageToProcess currently holds, not a passed-in path. It returns
	/// true only for a driving-licence front whose face is found, after OCR has run and the type
	/// has been advanced to the back. Exceptions are logged and rethrown.
	/// </summary>
	private async Task<bool> AnalyzeDriversLicenseBack()
	{
		var _IdBackPhoto = await AnalyzeImageAsync(_PageViewModel.IdImageToProcess);

		try
		{
			if (_PageViewModel.IdType == GlobalDefaults.eIdTypes.drivers_license_front)
			{
				IdentityCardHandler.Initialize(_IdBackPhoto);

				if (!IdentityCardHandler.FaceIsVisible)
				{
					_PageViewModel.KeyboardTitle = "deze rijbewijs bevat niet de gezichtsfoto van de lid,\ngebruik een geldige rijbewijs.";
					_Logging.GetValidationMessage(_Message: _PageViewModel.KeyboardTitle, _MessageType: 0);
					_PageViewModel.ShowKeyboardTitle = true;
					_CaptureImageCompleted.SetDelay(1000);
					return false;
				}

				await Task.Delay(100);

				OcrHelpers.GetVisionText(_IdBackPhoto, _FormData);

				Dispatcher.Dispatch(() =>
				{
					_PageViewModel.GridIdPhotoIsVisible = false;
					_PageViewModel.IdType = GlobalDefaults.eIdTypes.drivers_license_back;
					_CaptureImageCompleted.SetDelay(1000);
				});

				return true;
			}

			return false;
		}
		catch (Exception _Ex)
		{
			_Logging.Error(_Ex);
			throw;
		}
	}

	/// <summary>
	/// Returns false with a message when the analysed passport image shows no face, otherwise fills
	/// the form from its text and returns true.
	/// </summary>
	private async Task<bool> AnalyzePassport()
	{
		var _IdFrontPhoto = await AnalyzeImageAsync(_PageViewModel.IdImageToProcess);

		IdentityCardHandler.Initialize(_IdFrontPhoto);

		var _OnwerFaceIsVisible = IdentityCardHandler.GetFace();

		if (!_OnwerFaceIsVisible)
		{
			_PageViewModel.KeyboardTitle = "deze paspoort bevat niet de gezichtsfoto van de lid,\ngebruik een geldige paspoort.";
			_Logging.GetValidationMessage(_Message: _PageViewModel.KeyboardTitle, _MessageType: 0);

			_KeyboardActivated = true;
			_PageViewModel.ShowKeyboardTitle = true;
			_CaptureImageCompleted.SetDelay(100);
			return false;
		}

		await Task.Delay(100);

		OcrHelpers.GetVisionText(_IdFrontPhoto, _FormData);

		_CaptureImageCompleted.SetDelay(1000);
		return true;
	}

	/// <summary>
	/// Requests tags, objects, people and read text in one call. Any exception, including a missing
	/// file, is logged and turned into a null result.
	/// </summary>
	private async Task<ImageAnalysisResult?> AnalyzeImageAsync(string a_ImagePathToProcess)
	{
		ImageAnalysisClient _Client = null!;
		ImageAnalysisResult _Result = null!;

		var _VisualFeatures = VisualFeatures.Tags | VisualFeatures.Objects | VisualFeatures.People | VisualFeatures.Read;

		try
		{
			var _Options = new ImageAnalysisOptions
			{
				GenderNeutralCaption = true
			};

			_Client = new ImageAnalysisClient(new Uri("https://vision-service.example/"), new Azure.AzureKeyCredential("<AZURE_VISION_KEY>"));

			using FileStream _Stream = new FileStream(a_ImagePathToProcess, FileMode.Open, FileAccess.Read);
			using var _ImageDataStream = new MemoryStream();

			await _Stream.CopyToAsync(_ImageDataStream);
			// The copy leaves the stream at its end, so it is rewound before BinaryData reads it.
			_ImageDataStream.Position = 0;

			var _ResponseData = await _Client.AnalyzeAsync(BinaryData.FromStream(_ImageDataStream), _VisualFeatures, _Options);
			_Result = _ResponseData.Value;

			return _Result;
		}
		catch (Exception _Ex)
		{
			_Logging.Error(_Ex);
			return null;
		}
	}

	private async Task GetPhotoFromID(ImageAnalysisResult a_AnalysisResult)
	{
		// A driving-licence front uses 0.8, which shrinks only the vertical margin around the
		// face.
		double _MarginFactor = 1.0;

		if (_PageViewModel.IdType == GlobalDefaults.eIdTypes.drivers_license_front)
		{
			_MarginFactor = 0.8;
		}

		// Only people detected with confidence above 0.5 are cropped. Each crop overwrites
		// _ImageFront, so the last qualifying person wins.
		foreach (var _PersonResult in a_AnalysisResult.People!.Values.Where(_Person => _Person.Confidence > 0.5f))
		{
			AzureDetectedRectangle(_PersonResult.BoundingBox, _MarginFactor);
		}

		void AzureDetectedRectangle(ImageBoundingBox a_BoundingBox, double a_MarginFactor)
		{
			// Bereken marge
			double _MarginX = a_BoundingBox.Width * 0.6;
			// Example: with a box of X 100, Y 50, width 200 and height 300 at factor 1.0, MarginX
			// is 120 and MarginY is 60. The start becomes (0, 0) after clamping, and the size
			// becomes 440 by 420 if the image is large enough.
			double _MarginY = a_BoundingBox.Height * 0.2 * a_MarginFactor;

			int _StartXCrop = (int)Math.Max(0, a_BoundingBox.X - _MarginX);
			int _StartYCrop = (int)Math.Max(0, a_BoundingBox.Y - _MarginY);
			int _WidthCrop = (int)Math.Min(a_BoundingBox.Width + 2 * _MarginX, _Width - _StartXCrop);
			int _HeightCrop = (int)Math.Min(a_BoundingBox.Height + 2 * _MarginY, _Height - _StartYCrop);

			// Bereken kwadraat
			if (_HeightCrop < _WidthCrop)
			{
				int _Diff = _WidthCrop - _HeightCrop;
				// This only moves the start of the shorter side back by half the difference,
				// clamped at 0. The width and height are left as they were, so for 440 by 420 the
				// start Y goes from 0 to max(0, -10) = 0.
				_StartYCrop = (int)Math.Max(0, _StartYCrop - _Diff / 2);
			}
			else if (_WidthCrop < _HeightCrop)
			{
				int _Diff = _HeightCrop - _WidthCrop;
				_StartXCrop = (int)Math.Max(0, _StartXCrop - _Diff / 2);
			}

			_ImageFront = OcrHelpers.ImageCrop(a_ImagePathToProcess: _PageViewModel.IdImageToProcess, _CropRectangle: new Microsoft.Maui.Graphics.RectF(_StartXCrop, _StartYCrop, _WidthCrop, _HeightCrop));


			// A crop that overlaps the static printed lines is discarded. _ImageFront has already
			// been set by this point, but the view-model paths are not updated.
			if (OcrHelpers.Overlaps(_OcrElements: _StaticLines, _Rectangle: new RectF(x: _StartXCrop, y: _StartYCrop, width: _WidthCrop, height: _HeightCrop)))
			{
				return;
			}

			_ImageAnalysis = GlobalDefaults.FileStreamsHandler([.. System.Text.Encoding.UTF8.GetBytes("IdFrontPage")], [.. System.Text.Encoding.UTF8.GetBytes(_ImageFront!)]);
			_PageViewModel.IdFrontPageFilePath = _ImageFront!;

			_PageViewModel.IdImageToProcess = _ImageFront!;

			if (_PageViewModel.IdType ==  GlobalDefaults.eIdTypes.passport)
			{
				// Passport analysis runs on the thread pool without being awaited, so this returns
				// at once. IdImageAnalysis is then left visible.
				_ = Task.Run(async () => {
					await AnalyzePassport();
				}).ConfigureAwait(continueOnCapturedContext: false); // Returns immediately - UI ready for interaction instantly
				
				return;
			}
			else
			{
				IdImageAnalysis.IsVisible = false;
			}

		}
	}
}
