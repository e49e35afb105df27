using Camera.MAUI;
using CommunityToolkit.Maui;
using PrinoVex.Helpers;
using Microsoft.Maui.LifecycleEvents;
using Syncfusion.Maui.Core.Hosting;

namespace PrinoVex;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
        // Register your license as early as possible within the constructor method of main entry point of the Application.                         
        Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

        var builder = MauiApp.CreateBuilder();
		builder.ConfigureSyncfusionCore();
		builder
			.UseMauiApp<App>()
			.UseMauiCommunityToolkit()
			.UseMauiCameraView()
			.ConfigureFonts(fonts =>
			{
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
				fonts.AddFont("font_Awesome_7_pro_regular_400.otf", "AwRegularProSolid");
                fonts.AddFont("font_awesome_7_duotone_regular_400.otf", "AwRegularProDuoTone");
            })
#if WINDOWS
            .ConfigureLifecycleEvents(lifecycle =>
            {
                lifecycle.AddWindows(windows =>
                    windows.OnAppInstanceActivated((o, activationArguments) =>
                    {
                        HandleAppActions((activationArguments.Data as Windows.ApplicationModel.Activation.LaunchActivatedEventArgs)?.Arguments);
                    }));
            })
#endif
            ;

		builder.Services.AddSingleton(Plugin.Maui.Audio.AudioManager.Current);
		builder.Services.AddSingleton(Plugin.Maui.Biometric.BiometricAuthenticationService.Default);

		var logFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Brivevio", "Logging", "BrivevioLog.txt");
		builder.Services.AddLogging(loggingBuilder =>
		{
			loggingBuilder.AddFile(logFilePath);
		});

		builder.Services.AddSingleton<PowerMonitorHelper>();

#if WINDOWS
        //to prevent keyboard from showing for readonly fields on Windows 
        if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
        {
            Microsoft.Maui.Handlers.EntryHandler.Mapper.AppendToMapping("NoKeyboardEntry", (handler, view) =>
            {
                if (view.IsReadOnly && handler.PlatformView is Microsoft.UI.Xaml.Controls.TextBox textBox)
                {
                    textBox.IsReadOnly = true;

                }
            });
        }

        builder.ConfigureLifecycleEvents(events =>
        {
            events.AddWindows(windows =>
            {
                windows.OnWindowCreated(window =>
                {
                    window.ExtendsContentIntoTitleBar = false;
                    var presenter = Microsoft.UI.Windowing.AppWindow.GetFromWindowId(Microsoft.UI.Win32Interop.GetWindowIdFromWindow(WinRT.Interop.WindowNative.GetWindowHandle(window))).Presenter as Microsoft.UI.Windowing.OverlappedPresenter;
                    if (presenter != null)
                    {
                        presenter.SetBorderAndTitleBar(true, false);
                        presenter.Maximize();
                    }
                });
            });
        });

#endif

        builder.ConfigureLifecycleEvents(events =>
        {
#if DEBUG && WINDOWS
            events.AddWindows(windowsLifecycleBuilder =>
            {
                windowsLifecycleBuilder.OnWindowCreated(window =>
                {
                    var appWindow = Microsoft.UI.Windowing.AppWindow.GetFromWindowId(Microsoft.UI.Win32Interop.GetWindowIdFromWindow(WinRT.Interop.WindowNative.GetWindowHandle(window)));
                    if (appWindow.Presenter is Microsoft.UI.Windowing.OverlappedPresenter p)
                        p.Maximize();
                });
            });
#endif
        });

        var app = builder.Build();

        return app;
	}

    private static void StartNewRelic()
    {
        NewRelic.MAUI.Plugin.CrossNewRelic.Current.HandleUncaughtException(true);
        var agentConfig = new NewRelic.MAUI.Plugin.AgentStartConfiguration(true, true, NewRelic.MAUI.Plugin.LogLevel.WARNING, "DEFAULT", "DEFAULT", true, true, true, false, true, false, true, false, true);
        if (DeviceInfo.Current.Platform == DevicePlatform.Android)
        {
            NewRelic.MAUI.Plugin.CrossNewRelic.Current.Start("YOUR-NEWRELIC-ANDROID-APP-TOKEN", agentConfig);
        }
        else if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            NewRelic.MAUI.Plugin.CrossNewRelic.Current.Start("YOUR-NEWRELIC-IOS-APP-TOKEN", agentConfig);
        }
    }

#if WINDOWS
    private static void HandleAppActions(string? args)
    {
        HandleAppAction(Microsoft.Maui.ApplicationModel.AppActionsHelper.GetAppActionId(args));
    }
#endif

    private static void HandleAppAction(AppAction appAction)
    {
        HandleAppAction(appAction.Id);
    }

    private static void HandleAppAction(string? appActionId)
    {
        bool wasAppAction = appActionId == "appicon";
        if (Application.Current is App app)
        {
            foreach (Microsoft.Maui.Controls.Window window in app.Windows)
            {
                var page = window.Page;
                if (page != null)
                {
                    if (page is Shell shell1)
                    {
                        page = shell1.CurrentPage;
                    }
                    page.Dispatcher.DispatchAsync(async () => {
                        await Task.Delay(100);
                        await page.DisplayAlertAsync("Er draait al een applicatie...", wasAppAction ? "Maar 1 applicatie kan worden gestart tegelijk. Als u geen de PrinoVex applicatie niet ziet, herstart dan de PC... (This was shown from the App Actions.)" : "Maar 1 applicatie kan worden gestart tegelijk. Als u geen de PrinoVex applicatie niet ziet, herstart dan de PC... (This was shown from a new launch.)", "OK");
                    });
                }
            }
        }
    }
}
