using System.Diagnostics;
using PrinoVex.Printers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using Microsoft.Windows.AppLifecycle;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Controls;
using Microsoft.Maui.LifecycleEvents;
namespace PrinoVex.WinUI;
/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : MauiWinUIApplication, IXamlMetadataProvider
{
    /// <summary>
    /// Initializes the singleton application object.  This is the first line of authored code
    /// executed, and as such is the logical equivalent of main() or WinMain().
    /// </summary>
    public App()
    {
        // The first process to register the key "main" becomes the main instance, and any later
        // launch finds that one instead.
        AppInstance mainInstance = AppInstance.FindOrRegisterForKey("main");
        if (!mainInstance.IsCurrent)
        {
            AppActivationArguments activationArgs = AppInstance.GetCurrent().GetActivatedEventArgs();
            // Blocks until the redirect completes, because killing the process earlier would lose
            // the activation.
            mainInstance.RedirectActivationToAsync(activationArgs).GetAwaiter().GetResult();
            // This process ends here, so it never initializes XAML or creates a window.
            Process.GetCurrentProcess().Kill();
            return;
        }

        // Activations redirected by later launches arrive through this event on the main instance
        // only.
        mainInstance.Activated += OnAppInstanceActivated;
        this.InitializeComponent();
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();

    private void OnAppInstanceActivated(object sender, AppActivationArguments args)
    {
        // Passes the activation to MAUI's lifecycle events so that handlers registered there can
        // react to it.
        WindowsLifecycleExtensions.OnAppInstanceActivated(Services.GetRequiredService<ILifecycleEventService>(), sender, args);
    }
}
