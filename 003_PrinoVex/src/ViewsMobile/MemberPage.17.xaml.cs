/*
 * Lets a member attach a file or photo from the camera, the gallery or the platform file picker.
 * Every successful path writes the chosen path into _PageViewModel.MemberData.FileName, which is
 * the state these methods share. LinkLabel_Tapped is the entry point and asks yes/no questions to
 * choose a source.
 */
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace PrinoVex.ViewsMobile;

public partial class MemberPage : ContentPage
{
    /// <summary>
    /// Shows the platform file picker. A pick replaces MemberData.FileName with the file's full
    /// path; cancelling leaves it unchanged.
    /// </summary>
    private async Task Pick_ifAvailable_adv_photo()
    {
        try
        {
            // Each platform gets the file types in its own form: type identifiers on iOS,
            // MIME-style strings on Android and Mac Catalyst, and bare extensions on WinUI.
            PickOptions options = new()
            {
                PickerTitle = "Document",
                FileTypes = new FilePickerFileType(
                    new Dictionary<DevicePlatform, IEnumerable<string>>
                    {
                { DevicePlatform.iOS, new[] { "com.adobe.pdf", "public.plain-text", "public.png", "com.compuserve.gif", "public.jpeg" } },
                { DevicePlatform.Android, new[] { "application/pdf", "text/plain", "image/png", "image/gif", "image/jpeg" } },
                { DevicePlatform.WinUI, new[] { "png", "pdf", "txt", "jpeg" } },
                { DevicePlatform.MacCatalyst, new[] { "image/png", "application/pdf" } },
                    })
            };

            var result = await FilePicker.Default.PickAsync(options);

            // PickAsync returns null when the user dismisses the picker.
            if (result != null)
            {
                _PageViewModel.MemberData.FileName = result.FullPath;
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged, at Information level, so the caller never sees an exception.
            if (_Log.IsEnabled(LogLevel.Information))
            {
                _Log.LogInformation("Error picking a file: " + ex.Message);
            }
        }
    }

    private async void Take_Photo()
    {
        if (MediaPicker.Default.IsCaptureSupported)
        {
            var FileName_1 = await FotoHelper.GetCapturePhotoFileName(FotoHelper.eOrientation.portrait);

            // A blank name from FotoHelper counts as a failure. It shows an alert and keeps the
            // previously stored name.
            if (!string.IsNullOrWhiteSpace(FileName_1))
            {
                _PageViewModel.MemberData.FileName = FileName_1;
            }
            else
            {
                await DisplayAlertAsync("Media not supported", "Unable to capture images from the camera.", "Okay");
            }
        }
        else
        {
            await DisplayAlertAsync("Media not supported", "Unable to pick images from either the camera or the gallery.", "Okay");
        }
    }

    private async void Pick_from_library()
    {
        if (MediaPicker.Default.IsCaptureSupported)
        {
            var FileName_1 = await FotoHelper.GetGalleryFileName(FotoHelper.eOrientation.portrait);

            if (!string.IsNullOrWhiteSpace(FileName_1))
            {
                _PageViewModel.MemberData.FileName = FileName_1;
            }
            else
            {
                await DisplayAlertAsync("Media not supported", "Unable to pick images from the gallery.", "Okay");
            }
        }
        else
        {
            await DisplayAlertAsync("Media not supported", "Unable to pick images from either the camera or the gallery.", "Okay");
        }
    }

    public async void LinkLabel_Tapped(object sender, TappedEventArgs args)
    {
        // The questions come one after another. No to the gallery leads to the camera question,
        // and No to both reaches PickWindowsFile only on WinUI. On other platforms nothing
        // happens.
        if (await DisplayAlert("Pick an option", "from Gallery?", "Yes", "No"))
        {
            PickFromGallery();
        }
        else if (await DisplayAlert("Pick an option", "from Camera?", "Yes", "No"))
        {
            PickFromCamera();
        }
        else if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
        {
            await PickWindowsFile();
        }
    }
}
