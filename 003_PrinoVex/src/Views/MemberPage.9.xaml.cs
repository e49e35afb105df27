using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.ViewModels;

namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{
    MemberPageViewModel? _PageViewModel;


    private void OnNummerBookMarkButtonClicked(object? sender, EventArgs e)
    {
        Save();
    }

    private void LidnummerEntry_OnFocused(object? sender, FocusEventArgs e)
    {
        lidnummer.SelectAllText();
    }

    private void Save()
    {
        _PageViewModel.Save();
        // Focus moves back to the member number field, whose focus handler selects all its text.
        lidnummer.Focus();
    }
}
