using Microsoft.Maui.Devices;
using PrinoVex.Core;
using PrinoVex.Host;
using PrinoVex.ViewModels;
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

    /// <summary>A wallet payment with the payment processor online is refused while billing answers unpaid.</summary>
    [Fact]
    public void WalletPaymentIsRefusedWhileBillingAnswersUnpaid()
    {
        using var host = new HostPlatform(DevicePlatform.WinUI);
        host.Start();

        var refused = Assert.Throws<Exception>(() => App.Engine.AddWalletPayment(1, 1, 1, 5m, "munitie", paymentProcessorOnline: true));
        Assert.Contains("Mollie wallet", refused.Message);
    }

    /// <summary>
    /// The PIN login on the main page (the first page on MacCatalyst): a PIN no user's settings
    /// hold does not open the login of the areas.
    /// </summary>
    [Fact]
    public void PinLoginWithAnUnknownPinStaysOnTheMainPage()
    {
        using var host = new HostPlatform(DevicePlatform.MacCatalyst);
        Window window = host.Start();

        host.Invoke(() =>
        {
            var page = (MainPage)((NavigationPage)window.Page!).CurrentPage;
            ((MainPageViewModel)page.BindingContext).PinCode = "4711";
            var login = page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.StyleId == "ButtonLogin");
            ((IButtonController)login).SendClicked();
            return true;
        });
        Page? shown = host.Invoke(() => (window.Page as NavigationPage)?.CurrentPage);

        Assert.IsType<MainPage>(shown);
    }
}
