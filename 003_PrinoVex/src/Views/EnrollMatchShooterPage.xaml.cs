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
    private readonly ILogger<EnrollMatchShooterPage> _Log;
    private delegate void MatchShooterAdded(object sender, EventArgs e);
    private event MatchShooterAdded? ShooterAdded;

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

    private void OnCameraViewTriggered(object? sender, TriggerOnDelayCompletedEventArgs e)
    {
        if (e.Completed == true)
        {
            _PageViewModel.CameraCount.Clear();

            int i = 1;
            foreach (CameraInfo ci in CameraViewCtrl.Cameras)
            {
                if (ci.Position == CameraPosition.Rear)
                {
                    // Only rear cameras are listed, numbered from 1 in enumeration order, so the
                    // last rear camera found ends up selected.
                    _PageViewModel.CameraCount.Add(new CameraModel { DeviceId = ci.DeviceId, Name = ci.Name + "(" + i + ")", Camera = ci });
                    i++;

                    // The camera picker is shown only once there is more than one rear camera to
                    // choose from.
                    _PageViewModel.CameraCountIsVisible = _PageViewModel.CameraCount.Count > 1;
                    CameraViewCtrl.Camera = ci;
                }

                // Resolutions are logged for every camera, not only the rear ones.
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

    private void SetCameraViewToReadMode(TriggerOnDelayCompletedEventArgs e)
    {
        // First() throws when no camera is available.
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
        _PageViewModel.ButtonRegisterGuestIsVisible = _PageViewModel.IsMatchShooterDataValid();
    }

    private bool HasIdentityDocument()
    {
        if (_PageViewModel.ID_ImageDetailsList.Contains("identity document") == false)
        {
            return false;
        }

        return true;
    }

    private bool HasIdType()
    {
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
        if (string.IsNullOrWhiteSpace(_PageViewModel.CityOfResidence))
        {
            return true;
        }

        return false;
    }

    private bool IsKnsaNumberComplete()
    {
        // Any number of four or more digits counts as complete, e.g. 999 is rejected and 1000
        // accepted.
        return _PageViewModel.KnsaNumber > 999;
    }

    private bool IsPassportAspectRatio(ref double aspectratio)
    {
        // Both sizes are divided before comparing, so the result depends on their numeric type;
        // integer sizes would truncate the ratio before the 0.2 tolerance is applied.
        var ratio = _PageViewModel.ImageWidth / _PageViewModel.ImageHeight;
        // The reference ratio is returned through the ref parameter, so callers get it whether or
        // not the image matches.
        aspectratio = 1.4204545454545454;
        // The tolerance is absolute: with the reference near 1.42, any ratio from about 1.22 to
        // 1.62 counts as a match.
        return Math.Abs(ratio - aspectratio) <= 0.2;
    }

    private string EncodeKey(int offset)
    {
        // Offset counts back from the end, so 1 picks the last entry; an offset of zero or more
        // than the count throws.
        var encodedKey = _PageViewModel.ID_DetailsList.ElementAt(_PageViewModel.ID_DetailsList.Count - offset);
        encodedKey = encodedKey.Replace(" ", "");

        return encodedKey;
    }

    private static bool IsCheckDigitValid(string text, ref bool isvalid, ref string checkDigit)
    {
        checkDigit = IDCheckHelper.GetCheckDigit(text, out isvalid);
        return isvalid;
    }

    private static bool TryGetTrimmedCheckDigit(string? text, ref string k)
    {
        // Lowercase "o" is mapped to "0" before the check digit is computed, and the trailing
        // filler '<' is removed afterwards.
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
        // Needs a text of at least 21 characters, since index 20 is read without a length check.
        character = text.Substring(20, 1);
        return character == "<";
    }

    private bool FirstKeyFoundTwice()
    {
        // A match means the exact key occurs in two entries; one or three entries both give false.
        var Count = _PageViewModel.ID_ImageDetailsList.Where(s => s.Contains("05711085715263875350392968668981355056")).Count();
        return Count == 2;
    }

    private bool SecondKeyFoundTwice()
    {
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
        // The counter is raised on every call, whatever the match result.
        gesamtCounter = gesamtCounter + 1;
        var Count = _PageViewModel.ID_ImageDetailsList.Where(s => s.Contains("05711085715263875350392968668981355056")).Count();
        return Count == 2;
    }
}
