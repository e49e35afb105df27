/*
 * Sizes and positions the Windows app window when the app starts, choosing the size by Windows
 * build, and builds the app through MauiProgram.
 */
#pragma warning disable CA1416

namespace PrinoVex.WinUI;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : MauiWinUIApplication
{
    public App()
    {
        InitializeApplicationLogic();

        // Builds 26100 and later get a 1650 by 1080 client area, and earlier builds get 1900 by
        // 1350.
        if (OperatingSystem.IsWindowsVersionAtLeast(10, 0, 26100))
            AppWindow.ResizeClient(new(1650, 1080));
        else
            AppWindow.ResizeClient(new(1900, 1350));
        AppWindow.Move(new(25, 0));
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
