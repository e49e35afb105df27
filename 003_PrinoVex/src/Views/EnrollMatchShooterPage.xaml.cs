/*
 * Sets up a camera page that looks for Data Matrix barcodes through the rear camera and offers
 * checks over the scanned identity data held in the view model. Two delay triggers drive it: one
 * refreshes the list of selectable cameras, the other runs CapturePhoto. Both are handled on the
 * UI thread. The remaining helpers are yes/no tests that read the shared IDScanPageViewModel. They
 * cover the document tag, ID fields, city, KNSA number, image proportions, check digits and how
 * often fixed key strings appear among the image details.
 */
using Azure;
using Azure.AI.Vision.ImageAnalysis;

using Camera.MAUI;
using Camera.MAUI.ZXing;

using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.ViewModels;

using Microsoft.Extensions.Logging;

using Syncfusion.Maui.Core;

using System.Data;
using System.Diagnostics.Metrics;

namespace PrinoVex.Views;

public partial class EnrollMatchShooterPage : ContentPage
{
    /// <summary>
    /// Taken from App.Logger and used only to log each camera's available resolutions.
    /// </summary>
    private readonly ILogger<EnrollMatchShooterPage> _Log;

    private CancellationTokenSource cancellationTokenSource;
    private readonly TriggerOnDelayCompleted _TriggerOnDelayCompleted;
    private readonly TriggerOnDelayCompleted _CaptureImageCompleted;

    int confidenceFactor;
    readonly ImageAnalysisClient vision;
    readonly IdentityDataModel _IdentityDataModel;
    readonly IDScanPageViewModel _PageViewModel;
    readonly string _countryCode;
    private IdCardDataModel? _IdCardDataModel = null;
    private CancellationTokenSource? _cts;

    public EnrollMatchShooterPage()
    {
        InitializeComponent();

        _PageViewModel = new IDScanPageViewModel();
        BindingContext = _PageViewModel;
        _Log = App.Logger.CreateLogger<EnrollMatchShooterPage>();
        // The camera list is read two seconds after the camera started (StartCamera), the photo half a
        // second after the capture was asked for (CaptureImage).
        _TriggerOnDelayCompleted = new TriggerOnDelayCompleted();
        // The handler changes the camera control and a bound collection, so it is queued onto the
        // UI thread whichever thread raises DelayCompleted.
        _TriggerOnDelayCompleted.DelayCompleted += (_, _) => MainThread.BeginInvokeOnMainThread(() => OnCameraViewTriggered(this, new TriggerOnDelayCompletedEventArgs { Completed = true }));
        _CaptureImageCompleted = new TriggerOnDelayCompleted();
        _CaptureImageCompleted.DelayCompleted += (_, _) => MainThread.BeginInvokeOnMainThread(CapturePhoto);

        // With no cameras found, the control keeps its defaults and barcode decoding is never
        // enabled.
        if (CameraViewCtrl.Cameras.Count > 0)
        {
            foreach (CameraInfo camera in CameraViewCtrl.Cameras)
            {
                if (camera.Position == CameraPosition.Back)
                {
                    CameraViewCtrl.Camera = camera;    // Get rear facing camera
                    break;
                }
            }
            CameraViewCtrl.ZoomFactor = 0.0f;

            CameraViewCtrl.BarCodeDecoder = new ZXingBarcodeDecoder();
            CameraViewCtrl.BarCodeDetectionEnabled = true;
            // Only Data Matrix is decoded, one code per frame. AutoRotate, TryHarder and
            // TryInverted let ZXing also read turned and light-on-dark codes at extra cost.
            CameraViewCtrl.BarCodeOptions = new BarcodeDecodeOptions
            {
                PossibleFormats = new[] { BarcodeFormat.DATA_MATRIX },
                AutoRotate = true,
                ReadMultipleCodes = false,
                TryHarder = true,
                TryInverted = true,
            };
            CameraViewCtrl.BarCodeDetectionFrameRate = 10;
        }
    }

    /// <summary>
    /// Rebuilds CameraInputs from scratch, so repeated triggers add no duplicates. Labels count
    /// only matching cameras from 1, so two of them give "Name(1)" and "Name(2)". The last matching
    /// camera ends up selected, and the camera picker shows once two or more are listed.
    /// </summary>
    private void OnCameraViewTriggered(object? sender, TriggerOnDelayCompletedEventArgs e)
    {
        if (e.Completed == true)
        {
            _PageViewModel.CameraInputs.Clear();

            int i = 1;
            foreach (CameraInfo ci in CameraViewCtrl.Cameras)
            {
                if (ci.Position == CameraPosition.Rear)
                {
                    _PageViewModel.CameraInputs.Add(new CameraModel { Description = ci.DeviceId, Label = ci.Name + "(" + i + ")", CameraInfo = ci });
                    i++;

                    _PageViewModel.CameraCountIsVisible = _PageViewModel.CameraInputs.Count > 1;
                    CameraViewCtrl.Camera = ci;
                }

                // Resolutions are logged for every camera, not only matching ones. The IsEnabled
                // check skips building the message when Information logging is off.
                foreach (var resolution in ci.AvailableResolutions)
                {
                    if (_Log.IsEnabled(LogLevel.Information))
                    {
                        _Log.LogInformation("{CameraName}: {Width}x{Height}", ci.Name, resolution.Width, resolution.Height);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks the first listed camera whatever its position, so an empty camera list makes First
    /// throw, and re-applies the constructor's barcode settings with a new decoder.
    /// </summary>
    private void SetCameraViewToReadMode(TriggerOnDelayCompletedEventArgs e)
    {
        CameraViewCtrl.Camera = CameraViewCtrl.Cameras.First();
        CameraViewCtrl.ZoomFactor = 0.0f;
        CameraViewCtrl.BarCodeDetectionEnabled = true;

        CameraViewCtrl.BarCodeDecoder = new ZXingBarcodeDecoder();
        CameraViewCtrl.BarCodeOptions = new BarcodeDecodeOptions
        {
            PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.DATA_MATRIX },
            AutoRotate = true,
            ReadMultipleCodes = false,
            TryHarder = true,
            TryInverted = true,
        };
        CameraViewCtrl.BarCodeDetectionFrameRate = 10;
    }

    private void UpdateRegisterButtonVisibility()
    {
        // Plain assignment, so the button only reflects the data at the moment of the call.
        _PageViewModel.ButtonRegisterGuestIsVisible = _PageViewModel.IsMatchShooterDataValid();
    }

    private bool HasIdentityDocument()
    {
        // The collection holds strings, so this needs an entry exactly equal to "identity
        // document"; longer entries containing the phrase do not count.
        if (_PageViewModel.ID_ImageDetailsList.Contains("identity document") == false)
        {
            return false;
        }

        return true;
    }

    private bool HasIdType()
    {
        // A whitespace-only value counts as missing.
        if (string.IsNullOrWhiteSpace(_PageViewModel.IdTypeString))
            return false;
        return true;
    }

    private bool HasIdNumber()
    {
        if (string.IsNullOrWhiteSpace(_PageViewModel.IdNumber))
            return false;
        return true;
    }

    private bool IsCityOfResidenceMissing()
    {
        // Opposite sense to the other checks: true means the value is absent or only whitespace.
        if (string.IsNullOrWhiteSpace(_PageViewModel.CityOfResidence))
        {
            return true;
        }

        return false;
    }

    private bool IsKnsaNumberComplete()
    {
        // Needs at least four digits, so 1000 passes and 999 fails.
        return _PageViewModel.KnsaNumber > 999;
    }

    private bool IsPassportAspectRatio(ref double aspectratio)
    {
        // The ratio passes within 0.2 of the target written into aspectratio, roughly 1.22 to
        // 1.62.
        var ratio = _PageViewModel.ImageWidth / _PageViewModel.ImageHeight;
        aspectratio = 1.4204545454545454;
        return Math.Abs(ratio - aspectratio) <= 0.2;
    }

    private string EncodeKey(int offset)
    {
        // Offset counts from the end, so 1 is the last entry and 2 the one before it. An offset of
        // 0 or above Count throws.
        var encodedKey = _PageViewModel.ID_DetailsList.ElementAt(_PageViewModel.ID_DetailsList.Count - offset);
        encodedKey = encodedKey.Replace(" ", "");

        return encodedKey;
    }

    private static bool IsCheckDigitValid(string text, ref bool isvalid, ref string checkDigit)
    {
        // The helper's validity flag is passed back both through isvalid and as the return value.
        checkDigit = IDCheckHelper.GetCheckDigit(text, out isvalid);
        return isvalid;
    }

    private static bool TryGetTrimmedCheckDigit(string? text, ref string k)
    {
        // Lowercase "o" becomes zero before the check, and only the returned text loses trailing
        // '<' fillers, e.g. "AB12<<" gives "AB12".
        k = IDCheckHelper.GetCheckDigit(text.Replace("o", "0"), out bool isvalid);
        k = k.TrimEnd('<');

        if (isvalid)
        {
            return true;
        }

        return false;
    }

    private static bool IsFillerAtPosition20(string text, ref string character)
    {
        // Index 20 is the 21st character, so text shorter than 21 characters makes Substring
        // throw.
        character = text.Substring(20, 1);
        return character == "<";
    }

    private bool FirstKeyFoundTwice()
    {
        // True only for exactly two entries containing the key; one or three give false.
        var Count = _PageViewModel.ID_ImageDetailsList.Where(s => s.Contains("05711085715263875350392968668981355056")).Count();
        return Count == 2;
    }

    private bool SecondKeyFoundTwice()
    {
        // An empty list returns false at once; otherwise the same exactly-two rule applies.
        if (_PageViewModel.ID_ImageDetailsList.Count > 0)
        {
            var Count = _PageViewModel.ID_ImageDetailsList.Where(s => s.Contains("39625333889034941557350392968668981355056")).Count();
            if (Count == 2)
            {
                return true;
            }
        }

        return false;
    }

    private bool ThirdKeyFoundTwice(ref int gesamtCounter)
    {
        // The counter grows on every call, whether or not the key is found twice.
        gesamtCounter = gesamtCounter + 1;
        var Count = _PageViewModel.ID_ImageDetailsList.Where(s => s.Contains("05711085715263875350392968668981355056")).Count();
        return Count == 2;
    }
}
