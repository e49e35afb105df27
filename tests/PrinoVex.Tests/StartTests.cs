using Microsoft.Maui.Devices;
using PrinoVex.Host;
using PrinoVex.Views;

namespace PrinoVex.Tests;

/// <summary>
/// The start sets the process-wide parts of the platform (dispatcher, main thread, device), so it
/// runs alone.
/// </summary>
[CollectionDefinition(nameof(StartTests), DisableParallelization = true)]
public class StartCollection;

[Collection(nameof(StartTests))]
public class StartTests
{
    /// <summary>
    /// The start as the host makes it: MauiProgram's app, App's window and its lifecycle calls. On
    /// the Windows platform the main window opens the login page; without a licence the engine
    /// stays off.
    /// </summary>
    [Fact]
    public async Task StartOpensMainWindowWithLoginPageAndNoLicence()
    {
        using var host = new HostPlatform(DevicePlatform.WinUI);
        Window window = host.Start();

        Page? page = host.Invoke(() => (window.Page as NavigationPage)?.CurrentPage);

        Assert.IsType<MainWindow>(window);
        Assert.IsType<LoginPage>(page);
        Assert.False(await App.Engine.IsLicenseValid());
    }
}
