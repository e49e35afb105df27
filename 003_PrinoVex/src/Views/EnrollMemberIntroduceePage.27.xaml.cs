using PrinoVex.Models;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    private async void OnIdCardSelectorCtrl_SelectionChanged(object? sender, EventArgs e)
    {
        // Queued to the main thread, so the reset may run after the lines below, not before them.
        MainThread.BeginInvokeOnMainThread(ResetIdCardDataEntries);

        _PageViewModel.IdCardSelectorCtrlIsVisible = false;
        RegisterMemberCtrl.Focus();
        _PageViewModel.IdType = IdCardSelectorCtrl.SelectedIdType();
    }

    private async void OnCaptureIdPhoto_Clicked(object? sender, EventArgs e)
    {
        await CaptureAvatar();
    }

    /// <summary>
    /// Returns false after telling an aspirant member they may not bring a guest, so the caller
    /// should stop enrolment; any other membership value is allowed.
    /// </summary>
    private async Task<bool> IsMemberAllowedToBringIntroduceeAsync(MemberData memberData)
    {
        // Ordinal-insensitive casing is not applied, so only the exact lowercase "aspirant" is
        // refused.
        if (memberData.S_Lid.CompareTo("aspirant") == 0)
        {
            await this.DisplayAlertAsync("Schutter niet geauthoriseerd.",
                "Als aspirant lid is het niet toegestaan om een introducee mee te nemen. Neem contact op met het bestuur.",
                "Okay");
            return false;
        }

        return true;
    }
}
