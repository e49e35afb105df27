/*
 * Handles two page events: picking an ID card type clears the entered ID data, hides the selector,
 * moves focus and stores the chosen type, while the photo button awaits avatar capture.
 */
using PrinoVex.Models;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    private async void OnIdCardSelectorCtrl_SelectionChanged(object? sender, EventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(ResetIdCardDataEntries);

        _PageViewModel.IdCardSelectorCtrlIsVisible = false;
        RegisterMemberCtrl.Focus();
        _PageViewModel.IdType = IdCardSelectorCtrl.SelectedIdType();
    }

    private async void OnCaptureIdPhoto_Clicked(object? sender, EventArgs e)
    {
        await CaptureAvatar();
    }

}
