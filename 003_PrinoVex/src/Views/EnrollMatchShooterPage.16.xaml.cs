/*
 * Picks the front image of a driver's license for enrollment and loads it as the page view model's
 * front picture. It then asks the view model to read ID details from the file path, and shows an
 * alert if that fails. When image analysis completes, each dense caption is lowercased and added
 * to the view model's detail list, and ID reading runs again with a null path.
 */
using System;
using Azure.AI.Vision.ImageAnalysis;
using PrinoVex.Enums;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Plugin.Maui.Audio;

namespace PrinoVex.Views;

public partial class EnrollMatchShooterPage : ContentPage
{
    //------------------------------------------------------
    // pick_drivers_license_front
    //------------------------------------------------------
    private async void pick_drivers_license_front(object sender, EventArgs e)
    {
            // The ID type is set before picking, so it stays set even when the pick is abandoned.
            _PageViewModel.IdType = GlobalDefaults.eIdTypes.drivers_license_front;

            PickFixedResult _result = await FilePicker.PickFixedAsync("Please PickFixedAsync...", new string[] { "png", "jpg", "jpeg" });

            // A null result ends the handler without any alert.
            if (_result == null)
            {
                return;
            }

            if (_result.FileError)
            {
                await DisplayAlert("Error", _result.ErrorMessage, "OK");
                return;
            }

            if (_result.FullPath.ToLower().Contains("rijbewijs"))
            {
            }
        
            try
            {
                // The previous front picture is discarded first, so Picture_Front stays null if
                // loading the new file throws.
                _PageViewModel.Picture_Front.Blob = null;
                _PageViewModel.Picture_Front = null;

                _PageViewModel.Picture_Front = await _PageViewModel._LocalDataAccess.GetPicture_PNG(_result.FullPath);

                if (await _PageViewModel.IdGetInfo(_result.FullPath) == false)
                {
                    await DisplayAlert("Error", "Reading ID... ", "OK");
                }
            }
            catch (Exception _E)
            {
                await DisplayAlert("Error", "IdGetInfo(GlobalDefaults." + "drivers_license_front" + ") " + _E.ToString(), "OK");
            }
    }

    private async void ImageAnalysis_Completed(object sender, ImageAnalysisResult e)
    {
        // Many lines may contain DenseCaptions
        if (e.DenseCaptions != null)
        {
            // Each caption is stored lowercased, and is also logged when Information logging is
            // enabled.
            foreach(DenseCaption _Caption in e.DenseCaptions.Values)
            {
                _PageViewModel.ID_ImageDetailsList.Add(_Caption.Text.ToLower());
                if (_Log.IsEnabled(LogLevel.Information))
                {
                    _Log.LogInformation(_Caption.Text.ToLower());
                }
            }

            await _PageViewModel.IdGetInfo(null);
        }
    }
}
