/*
 * Sets up the camera for barcode scanning, shows a captured ID photo and gates guest registration
 * on validation, all as part of the enrolment page. SetCamera looks for a camera at the requested
 * position. When it finds one, it selects it and turns on barcode decoding for a single PDF417
 * code. Any exception during setup falls back to the first listed camera with decoding turned off.
 * The ID photo and the register button's visibility are not set on the controls directly; they are
 * pushed through page view-model properties.
 */
using System.Linq;
using PrinoVex.Helpers;
using PrinoVex.ViewModels;
using Microsoft.Maui.Graphics;
using Azure.AI.Vision.ImageAnalysis;
using Azure;
using Camera.MAUI;
using Camera.MAUI.ZXing;
using Microsoft.Maui.Controls;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    private RegisterMemberControl RegisterMemberCtrl;
    private MemberOverviewControl MemberOverviewCtrl;
    private StatusMessageControl StatusMessageCtrl;
    private Grid GridGetGuestDetails;
    private CameraView CameraViewCtrl;
    private Image CapturedImage;
    private Label LabelPassportData;
    private Grid GridIdPhoto;
    private ImageButton ImageButtonPhoto;
    private Entry EntryDate;
    private Entry EntryGuestName;
    private Entry EntryCityOfResidence;
    private Entry EntryIdType;
    private Entry EntryIdNumber;
    private Entry EntryMemberName;
    private Button ButtonRegisterGuest;
    private Button ButtonBack;
    private QwertyKeyboardControl QwertyKeyboardCtrl;
    private AlertMessageControl AlertMessageCtrl;
    private IdCardSelectorControl IdCardSelectorCtrl;

    private void SetCamera(CameraPosition pos)
    {
        #region Camera capability - height and width
        try
        {
            if (CameraViewCtrl.Cameras.Count > 0)
            {
                foreach (CameraInfo camera in CameraViewCtrl.Cameras)
                {
                    // Only the first camera at this position is configured, because of the break
                    // below. If no camera matches, the view's current camera is left unchanged.
                    if (camera.Position == pos)
                    {
                        _Log.LogInformation("Setting camera to lock.");
                        foreach (Size res in camera.AvailableResolutions)
                        {
                            if (_Log.IsEnabled(LogLevel.Information))
                            {
                                _Log.LogInformation("{device_id}: Resolution capable: {res}", camera.DeviceId, res);
                            }
                        }
                        // This re-selects with the same predicate, so it yields the camera the
                        // loop just matched.
                        CameraViewCtrl.Camera = CameraViewCtrl.Cameras.First(c => c.Position == pos);
                        CameraViewCtrl.ZoomFactor = 0f;
                        CameraViewCtrl.BarCodeDecoder = new ZXingBarcodeDecoder();
                        CameraViewCtrl.BarCodeDetectionEnabled = true;
                        // Decoding is limited to PDF417 and one code per frame, with rotated and
                        // inverted images also tried.
                        CameraViewCtrl.BarCodeOptions = new BarcodeDecodeOptions
                        {
                            PossibleFormats = new[] { BarcodeFormat.PDF_417 },
                            AutoRotate = true,
                            TryHarder = true,
                            ReadMultipleCodes = false,
                            TryInverted = true
                        };
                        CameraViewCtrl.BarCodeDetectionFrameRate = 10;
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _Log.LogWarning(ex, "Unable to get camera details.");
            // The fallback takes the first camera of any position and disables barcode detection
            // entirely.
            CameraViewCtrl.Camera = CameraViewCtrl.Cameras.First();
            CameraViewCtrl.ZoomFactor = 0f;
            CameraViewCtrl.BarCodeDetectionEnabled = false;
            CameraViewCtrl.BarCodeDecoder = null;
        }
        #endregion
    }

    private void UseBackCamera()
    {
        SetCamera(CameraPosition.Back);
    }

    private void TakePhoto()
    {
        CapturePhoto();
    }

    private void ShowIdPhoto()
    {
        // The image is loaded from the view model's stored file path, so that path must be set
        // before this runs.
        _PageViewModel.IdPhotoImage = ImageSource.FromFile(this._PageViewModel.IdPhotoFilePath);
        _PageViewModel.GridIdPhotoIsVisible = true;
    }

    private void RefreshRegisterGuestButton()
    {
        // The button shows only while IsDataValid returns true, so this must be called again after
        // any input change.
        _PageViewModel.ButtonRegisterGuestIsVisible = _PageViewModel.IsDataValid();
    }

    private static bool IsCheckDigitValid(string value)
    {
        // The helper reports validity through the out flag, and the computed digit it returns is
        // discarded.
        IDCheckHelper.GetCheckDigit(value, out bool isValid);
        return isValid;
    }
}
