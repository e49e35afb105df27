using System.IO.Compression;
using PrinoVex.CustomControls;
using PrinoVex.Core;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.Views;
using Microsoft.Maui.Layouts;
using Syncfusion.Maui.Popup;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Path = System.IO.Path;

#if ANDROID
using Android.OS;
using Android.Content;
using AndroidX.Core.Content;
#endif

namespace PrinoVex;

public partial class MainPage : BrivevioContentPage
{
    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        CheckIdle();
        await EvaluateAppStatus();
    }
    
    private async void OnRestoreCompleted()
    {
        await App.AdminPage.AuthenticationLogic.LogOff();
        await BackupHelper.SendBackup();
        await App.Engine.RestartDatabase();
    }
    
    private async Task EvaluateAppStatus()
    {
        if (await SecureStorage.GetAsync("RestoreBackup") == "true")
        {
            await App.AdminPage.AuthenticationLogic.LogOff();
            await Task.Run(() =>
            {
                File.Delete(Path.Combine(FileSystem.AppDataDirectory, "RestoreBackup"));
            });
        }
    }

    private async void OnPreviousVersionsClicked(object sender, EventArgs e)
    {
        _pageViewModel.PreviousVersionRestore = true;
        _pageViewModel.BackupVisible = !_pageViewModel.PreviousVersionRestore;
        await _pageViewModel.LoadPreviousVersions();
    }

    private async void OnRestoreFromBackupClicked(object sender, EventArgs e)
    {
        var restorePage = new RestoreFromBackupPage();
        restorePage.OnRestoreCompleted += OnRestoreCompleted;
        await Navigation.PushAsync(restorePage);
    }
}
