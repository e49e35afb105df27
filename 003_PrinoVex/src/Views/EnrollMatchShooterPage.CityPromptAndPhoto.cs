/*
 * Runs the final enrollment steps: asks for a city while showing the photo grid, saves a camera
 * snapshot as a JPEG for ProcessMedia, and raises OnMatchShooterAdded before closing.
 */
using System;
using System.IO;
using Camera.MAUI;
using PrinoVex.Core;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Graphics;

namespace PrinoVex.Views;

public partial class EnrollMatchShooterPage
{
    private async void PromptCityOfResidence()
    {
        BarcodeReaderCtrl.IsVisible = false;
        await AlertMessageCtrl.ShowAlertAsync("Vul uw geboorteplaats in en klik daarna op 'Aanmelden'.", Colors.Green, default, true);
        EntryCityOfResidence.Focus();
        _PageViewModel.GridIdPhotoIsVisible = true;
    }

    private async void CompleteEnrollment()
    {
        // Raised before Close, so subscribers receive the number while the page is still open.
        OnMatchShooterAdded?.Invoke(this, _PageViewModel.KnsaNumber);
        await Close();
    }

    private async void CapturePhoto()
    {
        // The file name is fixed, so each capture overwrites the previous snapshot.
        var photoPath = Path.Combine(Engine.GetBrivevioPath, "paspoort.jpg");
        try
        {
            // ProcessMedia runs only when SaveSnapShot reports success.
            if (await CameraViewCtrl.SaveSnapShot(Camera.MAUI.ImageFormat.JPEG, photoPath))
                await ProcessMedia(photoPath);
        }
        catch (Exception ex)
        {
            // Errors are logged and not rethrown, because an exception escaping an async void
            // method would reach no caller.
            _Log.LogError(ex, "Enroll member page CapturePhoto; Camera threw and error");
        }
    }
}
