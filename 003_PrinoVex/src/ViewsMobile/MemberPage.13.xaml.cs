/*
 * Code-behind for a member page that steps through member records, saves and deletes them through
 * _PageViewModel, and toggles a menu overlay. Before moving to the previous or next record, the
 * click handlers await CheckForSave, which asks about unsaved changes and records the answer in
 * _checkForSaveConfirmed. The handlers read that flag right after, so the check must finish before
 * the record changes.
 */
using PrinoVex.Models;
using PrinoVex.ViewModels;
using PrinoVex.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using NewRelic.MAUI.Plugin;
using Syncfusion.Maui.Buttons;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PrinoVex.ViewsMobile;

public partial class MemberPage : ContentPage
{

    public MemberPage()
    {
        InitializeComponent();

        // InitPage runs after InitializeComponent so that controls declared in XAML already exist.
        InitPage();
    }

    #region toolbar Menu
    private async Task Logout()
    {
        // The leading "//" makes this an absolute Shell route, so the app jumps to the login page
        // instead of pushing it onto the current stack.
        await Shell.Current.GoToAsync("//LoginPage");
    }
    private async Task ToggleMenu()
    {

        MauiControlsHelpers.ToggleMenuAsync(BarcodeMenuOverlay);

    }
    private async Task CloseMenu()
    {

        MauiControlsHelpers.CloseMenuAsync(BarcodeMenuOverlay);

    }
    private async void OnMenuClicked(object sender, EventArgs e)
    {
        await ToggleMenu();
    }
    private async void OnEmailQueueClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new EmailQueuePage());
    }
    #endregion

    #region Buttons NavigtorView
    //########################################################
    //################## Knoppen ############################
    //########################################################
    private async Task FirstRecord()
    {
        await _PageViewModel.FirstRecord();
    }

    private async Task PreviousRecord()
    {
        if (_PageViewModel == null)
        {
            return; // ViewModel is nog niet geïnitialiseerd
        }

        await _PageViewModel.PreviousRecord();
    }
    private async Task NextRecord()
    {
        if (_PageViewModel == null)
        {
            return; // ViewModel is nog niet geïnitialiseerd
        }

        await _PageViewModel.NextRecord();
    }
    private async void OnPreviousRecordClicked(object sender, EventArgs e)
    {
        await CheckForSave();
        // Example: if IsDirty is true and the user answers "Nee", the flag stays false and the
        // current record is kept.
        if (!_checkForSaveConfirmed)
        {
            return;
        }
        await _PageViewModel.PreviousRecord();
    }
    private async void OnNextRecordClicked(object sender, EventArgs e)
    {
        await CheckForSave();
        if (!_checkForSaveConfirmed)
        {
            return;
        }
        await _PageViewModel.NextRecord();
    }
    private async Task LastRecord()
    {
        await _PageViewModel.LastRecord();
    }
    private async Task SaveAccount()
    {
        await _PageViewModel.SaveMember();
    }
    private async Task Delete()
    {
        bool answer = await DisplayAlertAsync("Gegevens gewijzigd", "Weet u zeker dat u de gegevens wilt verwijderen?", "Ja", "Nee");
        if (answer == false)
        {
            return;
        }

        var success = await _PageViewModel.Delete();

        // A failed delete shows an error and returns early, so the menu stays open.
        if (!success)
        {
            await DisplayAlertAsync("Gegevens NIET opgeslagen", "De gegevens zijn niet weggeschreven naar de database?\r\rb\r\nBel support...!", "Doorgaan");
            return;

        }

        await CloseMenu();
    }

    /// <summary>
    /// True only when the last CheckForSave found no unsaved changes or the user agreed to discard
    /// them.
    /// </summary>
    private bool _checkForSaveConfirmed;

    private async Task CheckForSave()
    {
        // Reset first so that a "Nee" answer cannot leave a true value from an earlier check.
        _checkForSaveConfirmed = false;
        // Controleer of de pagina gewijzigd is voordat je naar een andere pagina gaat
        if (_PageViewModel != null && _PageViewModel.IsDirty == true)
        {
            bool answer = await DisplayAlertAsync("Pagina gewijzigd", "De pagina is gewijzigd, gegevens weglopen?", "Ja", "Nee");
            if (answer == false)
            {
                return;
            }
        }

        _checkForSaveConfirmed = true;

        // Reached only on the confirmed path; a refusal returns before this navigation.
        await Shell.Current.GoToAsync("//LoadingPage");
    }
    #endregion

}
