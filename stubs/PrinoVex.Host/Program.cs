// The start: `dotnet run --project stubs/PrinoVex.Host [--platform WinUI|MacCatalyst|Android|iOS]
// [--idiom Phone|Tablet|Desktop]`. It prints the window's title and the page it shows, and runs
// until the app closes its window or quits, standard input closes or the process is stopped.
using Microsoft.Maui.Devices;
using PrinoVex.Host;

int at = Array.IndexOf(args, "--platform");
DevicePlatform platform = at >= 0 && at + 1 < args.Length ? DevicePlatform.Create(args[at + 1]) : DevicePlatform.WinUI;
int idiomAt = Array.IndexOf(args, "--idiom");
DeviceIdiom? idiom = idiomAt >= 0 && idiomAt + 1 < args.Length ? DeviceIdiom.Create(args[idiomAt + 1]) : null;

using var host = new HostPlatform(platform, idiom);
var window = host.Start();
await Task.Delay(500);
host.Invoke(() =>
{
    Console.WriteLine($"Window: {window.Title}");
    var page = window.Page is NavigationPage navigation ? navigation.CurrentPage : window.Page;
    Console.WriteLine($"Page: {page?.GetType().FullName}");
    return true;
});

var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
_ = Task.Run(() => { while (Console.In.ReadLine() is not null) { } stop.TrySetResult(); });
await Task.WhenAny(stop.Task, host.Ended);
host.Stop();
