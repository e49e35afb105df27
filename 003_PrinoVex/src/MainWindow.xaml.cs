/*
 * Hosts the app's window. The constructor reads the view model the XAML created, shows the title
 * bar on Windows and Mac Catalyst, and wraps a start page chosen by platform in a NavigationPage.
 * On each resume the title is rebuilt from the club name and the logged-on user on a background
 * task, then copied to the window Title on the main thread. Stopping, destroying and Dispose
 * release the communication status control.
 */
using System;
using System.Linq;
using Microsoft.Maui.Devices;
using PrinoVex.CustomControls;
using PrinoVex.Views;

namespace PrinoVex;

public partial class MainWindow : Window, IDisposable
{
    /// <summary>
    /// The view model the XAML sets as BindingContext, which the title bar's bindings read.
    /// </summary>
    private readonly ViewModels.MainWindowViewModel _PageViewModel;

    public MainWindow()
    {
        InitializeComponent();

        // The cast needs the XAML to have set BindingContext to a MainWindowViewModel, or it
        // throws InvalidCastException.
        _PageViewModel = (ViewModels.MainWindowViewModel)BindingContext;
        // The title bar, with its communication status, Menu and Afsluiten, shows on the desktop.
        _PageViewModel.ShowTitleBar = DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.MacCatalyst;

        // Android and iOS start at ActivationPage, Windows at LoginPage, and any other platform at
        // MainPage.
        if (DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.iOS)
        {
            Page = new NavigationPage(new ActivationPage());
        }
        else if (DeviceInfo.Platform == DevicePlatform.WinUI)
        {
            Page = new NavigationPage(new LoginPage());
        }
        else
        {
            Page = new NavigationPage(new MainPage());
        }

    }

    private void RefreshTitle()
    {
        bool licenseValid = true;
        // The "NO_NAME" club name falls back to "PrinoVex" as the title.
        if (App.Engine.ClubSettings.Name.CompareTo("NO_NAME") == 0)
        {
            _PageViewModel.Title = "PrinoVex";
        }
        else
        {
            _PageViewModel.Title = App.Engine.ClubSettings.Name;
        }

        // With club "Alpha" and a user named "B. Jansen", the title becomes "Alpha (B. Jansen)".
        // The password refreshes and the license check then run in order without being awaited
        // here.
        if (!string.IsNullOrEmpty(App.Engine.LoggedOnUser.FullName))
        {
            _PageViewModel.Title += " (" + App.Engine.LoggedOnUser.FullName + ")";
            Task.Run(async () =>
            {
                await App.Engine.CommunicationsPasswordRefresh();
                await App.Engine.DatabasePasswordRefresh();
                licenseValid = await App.Engine.IsLicenseValid();
            });
        }

        // RefreshTitle runs on a worker thread from OnResumed, so the window Title is set through
        // the main thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Title = _PageViewModel.Title;
        });
    }

    protected override void OnResumed()
    {
        Task.Run(RefreshTitle);
        base.OnResumed();
    }

    protected override void OnStopped()
    {
        CommunicationStatusCtrl.Dispose();
        base.OnStopped();
    }

    /// <summary>
    /// Disposes the root page of the navigation stack before the status control.
    /// </summary>
    protected override void OnDestroying()
    {
        ((Page.Navigation.NavigationStack.First() as BrivevioContentPage) ?? new BrivevioContentPage()).Dispose();
        CommunicationStatusCtrl.Dispose();
        base.OnDestroying();
    }

    /// <summary>
    /// Declared with new, so it hides any inherited Dispose, and it also runs the OnDestroying
    /// cleanup.
    /// </summary>
    public new void Dispose()
    {
        CommunicationStatusCtrl.Dispose();
        OnDestroying();
    }

}
