/*
 * Handles the enrollment page's camera: starting it shows the guest-details grid and calls
 * SetDelay(2000) on one helper, while capturing hides the status message and calls SetDelay(500)
 * on another.
 */
using Camera.MAUI;
using PrinoVex.GunCage.Controls;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using System.Threading.Tasks;
using static PrinoVex.Views.EnrollMatchShooterPage;

namespace PrinoVex.Views;

public partial class EnrollMatchShooterPage : ContentPage
{
    /// <summary>
    /// Handlers receive the page that raised the event and the shooter's number.
    /// </summary>
    public delegate void MatchShooterAdded(EnrollMatchShooterPage source, uint knsaNumber);

    private async void CaptureImage()
    {
        _PageViewModel.GridStatusMessageIsVisible = false;
        _CaptureImageCompleted.SetDelay(500);
    }

    private async Task StartCamera()
    {
        //set maui camera object
        CameraResult result = await CameraViewCtrl.StartCameraAsync(new Microsoft.Maui.Graphics.Size());
        // A failed start is only logged; the grid is still shown and the delay still set.
        if (CameraResult.Success != result)
        {
            _Log.LogError("The camera could not be started. {call}", result);
        }
        _PageViewModel.GridGetGuestDetailsIsVisible = true;
        _TriggerOnDelayCompleted.SetDelay(2000);
    }
}
