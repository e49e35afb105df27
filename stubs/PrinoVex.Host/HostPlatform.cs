// The start on this machine: a stand-in for the platform's host (on Windows, WinUI/App.xaml.cs).
// It does only the platform's part: a dispatcher on the main thread, the Essentials values the
// platform supplies (device, display, app info, preferences, network state, main thread and its
// synchronization context, the
// app package files, the launcher, the clipboard, a mail app keeping drafts, a file picker),
// MauiProgram's app, the App from its services (also as IPlatformApplication.Current) with a
// handler that closes the window and quits, CreateWindow with an activation state, the window's
// lifecycle calls, and a handler without a platform view for each view the window shows.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace PrinoVex.Host;

public sealed class HostPlatform : IDisposable
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _mainThread;
    private readonly HostDispatcher _dispatcher;
    private IWindow? _window;
    private readonly TaskCompletionSource _ended = new(TaskCreationOptions.RunContinuationsAsynchronously);
    // The host whose main thread started the work running now (it flows, as the execution context
    // does, into the timers, tasks and continuations started there).
    private static readonly AsyncLocal<HostPlatform?> s_origin = new();

    /// <summary>
    /// Runs the start on a main thread of its own; platform is the device platform the host
    /// stands in for (WinUI unless given), idiom the kind of device (unless given: Desktop on WinUI
    /// and MacCatalyst, else Tablet).
    /// </summary>
    public HostPlatform(DevicePlatform platform, DeviceIdiom? idiom = null)
    {
        // The user's Documents folder, which the platform always has (Documents/Brivevio holds the
        // app's files).
        Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));
        _dispatcher = new HostDispatcher(this);
        var started = new ManualResetEventSlim();
        _mainThread = new Thread(() => { SynchronizationContext.SetSynchronizationContext(new HostSynchronizationContext(this)); s_origin.Value = this; started.Set(); foreach (var action in _queue.GetConsumingEnumerable()) if (!_queue.IsAddingCompleted) action(); }) { IsBackground = true, Name = "main" };
        _mainThread.Start();
        started.Wait();

        SetInternal(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo(platform, idiom ?? (platform == DevicePlatform.WinUI || platform == DevicePlatform.MacCatalyst ? DeviceIdiom.Desktop : DeviceIdiom.Tablet)));
        SetInternal(typeof(DeviceDisplay), "SetCurrent", new HostDeviceDisplay());
        SetInternal(typeof(AppInfo), "SetCurrent", new HostAppInfo());
        SetInternal(typeof(Preferences), "SetDefault", new HostPreferences());
        SetInternal(typeof(FileSystem), "SetCurrent", new HostFileSystem());
        SetInternal(typeof(Launcher), "SetDefault", new HostLauncher());
        SetInternal(typeof(Clipboard), "SetDefault", new HostClipboard());
        SetInternal(typeof(Email), "SetDefault", new HostEmail());
        SetInternal(typeof(FilePicker), "SetDefault", new HostFilePicker());
#pragma warning disable CS0612, CS0618 // the named font sizes the XAML uses (FontSize="Body") come from this platform service
        DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new HostFontNamedSizeService());
#pragma warning restore CS0612, CS0618
        SetInternal(typeof(Connectivity), "SetCurrent", new HostConnectivity());
        DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new HostFontNamedSizes());
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, [new Func<bool>(() => Thread.CurrentThread == _mainThread), new Action<Action>(action => _dispatcher.Dispatch(action))]);
        DispatcherProvider.SetCurrent(new HostDispatcherProvider(_dispatcher, _mainThread));
    }

    public Window? Window => _window as Window;

    /// <summary>Ends when the app has closed its window or quit; the platform's host then ends.</summary>
    public Task Ended => _ended.Task;

    /// <summary>
    /// The alerts the pages asked the window to show, each waiting for its answer (no user answers
    /// here: a test's own call does).
    /// </summary>
    public List<Microsoft.Maui.Controls.Internals.AlertArguments> Alerts { get; } = [];

    /// <summary>The mail app's drafts: a folder per composed message.</summary>
    public static string Drafts => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Mail", "Drafts");

    public bool IsMainThread => Thread.CurrentThread == _mainThread;

    /// <summary>
    /// Runs the action on the main thread; once the host is disposed its main loop has ended, and
    /// what is posted then (a late sync status, say) or still queued is dropped.
    /// </summary>
    public void Post(Action action)
    {
        try { _queue.Add(action); }
        catch (InvalidOperationException) when (_queue.IsAddingCompleted) { }
    }

    public T Invoke<T>(Func<T> func)
    {
        var done = new TaskCompletionSource<T>();
        Post(() => { try { done.SetResult(func()); } catch (Exception ex) { done.SetException(ex); } });
        return done.Task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// MauiProgram.CreateMauiApp, the App from its services, its window, then the window's
    /// created, activated and resumed calls.
    /// </summary>
    public Window Start() => Invoke(() =>
    {
        MauiApp mauiApp = MauiProgram.CreateMauiApp();
        var context = new MauiContext(mauiApp.Services);
        var application = mauiApp.Services.GetRequiredService<IApplication>();
        Application.Current = (Application)application;
        IPlatformApplication.Current = new HostPlatformApplication(mauiApp.Services, application);
        ((Application)application).Handler = new HostApplicationHandler(this, context);
        _window = application.CreateWindow(new ActivationState(context));
        var window = (Window)_window;
        window.DescendantAdded += (_, e) => GiveHandler(e.Element, context);
        foreach (var element in window.GetVisualTreeDescendants())
            GiveHandler(element, context);
        // The window's alert manager shows the alerts of pages that have their handler, through
        // the platform's subscription (an internal interface of MAUI's, implemented by a proxy).
        object alertManager = typeof(Window).GetProperty("AlertManager", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(window)!;
        FieldInfo subscription = alertManager.GetType().GetField("_subscription", BindingFlags.NonPublic | BindingFlags.Instance)!;
        var alerts = (HostAlertSubscription)typeof(DispatchProxy).GetMethod(nameof(DispatchProxy.Create), 2, Type.EmptyTypes)!.MakeGenericMethod(subscription.FieldType, typeof(HostAlertSubscription)).Invoke(null, null)!;
        alerts.Alerts = Alerts;
        subscription.SetValue(alertManager, alerts);
        _window.Created();
        _window.Activated();
        _window.Resumed();
        return (Window)_window;
    });

    /// <summary>
    /// The window's stopped and destroying calls, as the platform makes them on exit.
    /// </summary>
    public void Stop()
    {
        if (Interlocked.Exchange(ref _window, null) is not { } window) return;
        if (IsMainThread) { window.Stopped(); window.Destroying(); }
        else Invoke(() => { window.Stopped(); window.Destroying(); return true; });
        _ended.TrySetResult();
    }

    /// <summary>A view the window shows gets a handler, as the platform gives it one.</summary>
    private static void GiveHandler(object element, IMauiContext context)
    {
        if (element is not VisualElement { Handler: null } view) return;
        var handler = new HostViewHandler();
        handler.SetMauiContext(context);
        view.Handler = handler;
    }

    public void Dispose()
    {
        Stop();
        _queue.CompleteAdding();
    }

    private static void SetInternal(Type type, string method, object value) =>
        type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [value]);

    /// <summary>The running app and its services, as the platform's application object offers them.</summary>
    private sealed class HostPlatformApplication(IServiceProvider services, IApplication application) : IPlatformApplication
    {
        public IServiceProvider Services => services;
        public IApplication Application => application;
    }

    /// <summary>
    /// A view's handler with no platform view behind it. It answers the requests a view waits
    /// for: focus (no platform view took it), a navigation page's navigation (finished at once
    /// with the stack asked for) and a scroll view's scroll (at once to the place asked for).
    /// </summary>
    private sealed class HostViewHandler() : ViewHandler<IView, object>(ViewMapper, new CommandMapper<IView, IViewHandler>(ViewCommandMapper)
    {
        [nameof(IView.Focus)] = (_, _, request) => (request as FocusRequest)?.TrySetResult(false),
        [nameof(IStackNavigation.RequestNavigation)] = (_, view, request) => ((IStackNavigation)view).NavigationFinished(((NavigationRequest)request!).NavigationStack),
        [nameof(IScrollView.RequestScrollTo)] = (_, view, request) =>
        {
            var scrollView = (IScrollView)view;
            if (request is ScrollToRequest to)
                (scrollView.HorizontalOffset, scrollView.VerticalOffset) = (to.HorizontalOffset, to.VerticalOffset);
            scrollView.ScrollFinished();
        },
    })
    {
        protected override object CreatePlatformView() => new();
    }

    /// <summary>The platform's alert display: an alert asked for is kept until it is answered.</summary>
    public class HostAlertSubscription : DispatchProxy
    {
        internal List<Microsoft.Maui.Controls.Internals.AlertArguments> Alerts = [];

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            if (args?[1] is Microsoft.Maui.Controls.Internals.AlertArguments alert)
                Alerts.Add(alert);
            return null;
        }
    }

    /// <summary>
    /// The application's handler: the app closing its only window or quitting ends the host, as
    /// the platform's host ends.
    /// </summary>
    private sealed class HostApplicationHandler : ElementHandler<IApplication, object>
    {
        public HostApplicationHandler(HostPlatform host, IMauiContext context) : base(ElementMapper, new CommandMapper<IApplication, HostApplicationHandler>
        {
            [nameof(IApplication.CloseWindow)] = (_, _, _) => host.Stop(),
            // Application.Quit's command (ApplicationHandler's internal TerminateCommandKey).
            ["Terminate"] = (_, _, _) => host.Stop(),
        }) => SetMauiContext(context);

        protected override object CreatePlatformElement() => new();
    }

    /// <summary>
    /// The main thread's synchronization context, as a platform's UI thread has one: what is
    /// awaited there continues on the main thread.
    /// </summary>
    private sealed class HostSynchronizationContext(HostPlatform host) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => host.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object? state)
        {
            if (host.IsMainThread) d(state);
            else host.Invoke(() => { d(state); return true; });
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    private sealed class HostDispatcherProvider(HostDispatcher dispatcher, Thread mainThread) : IDispatcherProvider
    {
        public IDispatcher? GetForCurrentThread() => Thread.CurrentThread == mainThread ? dispatcher : null;
    }

    private sealed class HostDispatcher(HostPlatform host) : IDispatcher
    {
        public bool IsDispatchRequired => !host.IsMainThread;

        /// <summary>
        /// A host that has shut down takes no more work, and the work of one that has shut down (a
        /// timer of its page, say) goes to no other host: MainThread goes to the last app's
        /// dispatcher, process-wide. Either call answers false.
        /// </summary>
        public bool Dispatch(Action action)
        {
            if (host._queue.IsAddingCompleted || s_origin.Value?._queue.IsAddingCompleted == true) return false;
            host.Post(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            _ = Task.Delay(delay).ContinueWith(_ => host.Post(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new HostTimer(host);
    }

    private sealed class HostTimer(HostPlatform host) : IDispatcherTimer
    {
        private Timer? _timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer is not null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            _timer = new Timer(_ => host.Post(() =>
            {
                Tick?.Invoke(this, EventArgs.Empty);
                if (!IsRepeating) Stop();
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    private sealed class HostDeviceInfo(DevicePlatform platform, DeviceIdiom idiom) : IDeviceInfo
    {
        public string Model => Environment.MachineName;
        public string Manufacturer => "PC";
        public string Name => Environment.MachineName;
        public string VersionString => Environment.OSVersion.VersionString;
        public Version Version => Environment.OSVersion.Version;
        public DevicePlatform Platform => platform;
        public DeviceIdiom Idiom => idiom;
        public DeviceType DeviceType => DeviceType.Physical;
    }

#pragma warning disable CS0612, CS0618
    /// <summary>
    /// The named font sizes, in the device-independent units the Windows platform gives them.
    /// </summary>
    private sealed class HostFontNamedSizeService : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 15.667,
            NamedSize.Small => 18.667,
            NamedSize.Medium => 22.667,
            NamedSize.Large => 32,
            NamedSize.Caption => 12,
            NamedSize.Subtitle => 20,
            NamedSize.Title => 24,
            NamedSize.Header => 46,
            _ => 14,
        };
    }
#pragma warning restore CS0612, CS0618

    private sealed class HostDeviceDisplay : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }
        public DisplayInfo MainDisplayInfo => new(1920, 1080, 1, DisplayOrientation.Landscape, DisplayRotation.Rotation0);
        public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
    }

    private sealed class HostAppInfo : IAppInfo
    {
        public string PackageName => "PrinoVex";
        public string Name => "PrinoVex";
        public string VersionString => Version.ToString();
        public Version Version => typeof(MauiProgram).Assembly.GetName().Version ?? new Version(1, 0);
        public string BuildString => Version.Build.ToString();
        public void ShowSettingsUI() { }
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    /// <summary>
    /// The app's package files are the files the build puts beside the program (the app's
    /// Resources/Raw); cache and app data live in the user's folders.
    /// </summary>
    private sealed class HostFileSystem : IFileSystem
    {
        public string CacheDirectory => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "PrinoVex")).FullName;
        public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrinoVex")).FullName;
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    /// <summary>
    /// This machine has no app registered to open the program's files: nothing opens, the file
    /// stays where it was written.
    /// </summary>
    private sealed class HostLauncher : ILauncher
    {
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(false);
        public Task<bool> OpenAsync(Uri uri) => Task.FromResult(false);
        public Task<bool> OpenAsync(OpenFileRequest request) => Task.FromResult(false);
        public Task<bool> TryOpenAsync(Uri uri) => Task.FromResult(false);
    }

    /// <summary>
    /// The network state as this machine's network interfaces report it.
    /// </summary>
    private sealed class HostConnectivity : IConnectivity
    {
        public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.Ethernet];
        public NetworkAccess NetworkAccess => System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None;
        public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
    }

    /// <summary>The clipboard keeps the text copied last.</summary>
    private sealed class HostClipboard : IClipboard
    {
        private string? _text;
        public bool HasText => !string.IsNullOrEmpty(_text);
        public Task SetTextAsync(string? text)
        {
            _text = text;
            ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }
        public Task<string?> GetTextAsync() => Task.FromResult(_text);
        public event EventHandler<EventArgs>? ClipboardContentChanged;
    }

    /// <summary>
    /// The device's mail app: a composed message is kept as a draft, a folder in Drafts holding
    /// the message (recipients, subject, body) and a copy of each attachment.
    /// </summary>
    private sealed class HostEmail : IEmail
    {
        public bool IsComposeSupported => true;

        public Task ComposeAsync(EmailMessage? message)
        {
            string draft = Directory.CreateDirectory(Path.Combine(Drafts, $"{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}")).FullName;
            File.WriteAllText(Path.Combine(draft, "message.txt"),
                $"To: {string.Join("; ", message?.To ?? [])}\nCc: {string.Join("; ", message?.Cc ?? [])}\nBcc: {string.Join("; ", message?.Bcc ?? [])}\n" +
                $"Subject: {message?.Subject}\nFormat: {message?.BodyFormat}\n\n{message?.Body}");
            foreach (var attachment in message?.Attachments ?? [])
                File.Copy(attachment.FullPath, Path.Combine(draft, attachment.FileName));
            return Task.CompletedTask;
        }
    }

    /// <summary>No user picks a file here: every pick answers as one the user cancelled.</summary>
    private sealed class HostFilePicker : IFilePicker
    {
        public Task<FileResult?> PickAsync(PickOptions? options = null) => Task.FromResult<FileResult?>(null);
        public Task<IEnumerable<FileResult>?> PickMultipleAsync(PickOptions? options = null) => Task.FromResult<IEnumerable<FileResult>?>([]);
    }

    private sealed class HostPreferences : IPreferences
    {
        private readonly ConcurrentDictionary<string, object?> _values = new();
        private static string Key(string key, string? sharedName) => $"{sharedName}/{key}";
        public bool ContainsKey(string key, string? sharedName = null) => _values.ContainsKey(Key(key, sharedName));
        public void Remove(string key, string? sharedName = null) => _values.TryRemove(Key(key, sharedName), out _);
        public void Clear(string? sharedName = null) { foreach (var k in _values.Keys.Where(k => k.StartsWith($"{sharedName}/"))) _values.TryRemove(k, out _); }
        public void Set<T>(string key, T value, string? sharedName = null) => _values[Key(key, sharedName)] = value;
        public T Get<T>(string key, T defaultValue, string? sharedName = null) => _values.TryGetValue(Key(key, sharedName), out var v) && v is T t ? t : defaultValue;
    }

    /// <summary>
    /// The named font sizes (Device.GetNamedSize), in the desktop's points.
    /// </summary>
    private sealed class HostFontNamedSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
    {
#pragma warning disable CS0612, CS0618
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro or NamedSize.Caption => 12,
            NamedSize.Small => 14,
            NamedSize.Medium => 16,
            NamedSize.Large or NamedSize.Subtitle => 20,
            NamedSize.Title => 28,
            NamedSize.Header => 46,
            _ => 14,
        };
#pragma warning restore CS0612, CS0618
    }
}
