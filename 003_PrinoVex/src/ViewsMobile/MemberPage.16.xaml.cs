/*
 * Handles image file picking, requesting and showing a member's photo, saving before closing the
 * page, and sliding the menu away. The photo request swaps the save button's text while it runs,
 * and the menu animation uses the Y position stored in the page view model.
 */
using PrinoVex.ViewModels;
using PrinoVex.ViewsMobile;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Graphics;
using System.Linq.Expressions;

namespace PrinoVex.ViewsMobile;

public partial class MemberPage : ContentPage
{
    private async Task<FileResult> PickImageFile(PickOptions options)
    {
        try
        {
            var result = await FilePicker.PickAsync(options);

            if (result != null)
            {
                _Log.LogInformation("File Name: {file_name}", result.FileName);

                // The extension is matched without the dot and ignoring case, and any other picked
                // file yields null, so a caller can't tell a rejected file from a cancelled pick.
                if (result.FileName.EndsWith("heic", StringComparison.OrdinalIgnoreCase) ||
                    result.FileName.EndsWith("jpg", StringComparison.OrdinalIgnoreCase) ||
                    result.FileName.EndsWith("png", StringComparison.OrdinalIgnoreCase) ||
                    result.FileName.EndsWith("jpeg", StringComparison.OrdinalIgnoreCase) ||
                    result.FileName.EndsWith("bmp", StringComparison.OrdinalIgnoreCase))
                {
                    return result;
                }

                return null;
            }

            return result;
        }
        catch (Exception ex)
        {
            // Picker failures are logged and turned into null instead of being thrown to the
            // caller.
            _Log.LogError(ex, "");

            return null;
        }
    }

    private async void btnViewImages_Clicked(object sender, EventArgs e)
    {
        // A file name whose photo was already requested starts no second request.
        if (_PageViewModel.MiscCls.MemberPhotoHasBeenRequested(_PageViewModel.MemberData.FileName))
            return;

        if (string.IsNullOrWhiteSpace(_PageViewModel.MemberData.FileName))
        {
            _PageViewModel.SaveButtonText = "Opslaan";
            return;
        }

        _PageViewModel.SaveButtonText = "Foto ophalen";
        // The old picture is cleared before the request, and the button text shows "Foto ophalen"
        // until the awaited request returns.
        _PageViewModel.MemberData.ProfilePicture = null;

        await _PageViewModel.MiscCls.RequestMemberPhoto(_PageViewModel.MemberData.FileName);

        _PageViewModel.SaveButtonText = "Opslaan";
    }

    private async void CheckForSaveAndClose()
    {
        // The save is awaited first, so the page closes only after it finishes.
        await CheckForSave();

        ClosePage();
    }

    private void MenuClicked(object sender, EventArgs e)
    {
        // A stored Y position of zero means no menu animation runs.
        if (_PageViewModel.MenuItems_Y_Pos == 0)
            return;

        _ = CloseMenu();
    }

    async Task CloseMenu()
    {
        // Moves the menu to x 50 and the stored Y position over 250 milliseconds.
        await menuItems.TranslateToAsync(50, _PageViewModel.MenuItems_Y_Pos, 250);
    }
}
