using Microsoft.Maui.Devices;
using PrinoVex.Host;

namespace PrinoVex.Tests;

/// <summary>
/// Set-up of the tests that run on the started program with the app engine's own database, in a
/// data folder of the test's own (the start sets the process-wide platform parts, so the subclasses
/// run with StartTests). At the end the engine's database is closed again: App.Engine is shared by
/// the whole test run.
/// </summary>
public abstract class StartedProgramTest : IDisposable
{
    private readonly string? _home = Environment.GetEnvironmentVariable("HOME");
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "PrinoVexTest-" + Guid.NewGuid());
    protected readonly HostPlatform _host;

    protected StartedProgramTest() : this(DevicePlatform.WinUI)
    {
    }

    /// <summary>The start as the platform's host makes it (MacCatalyst opens MainPage), on the kind of device given.</summary>
    protected StartedProgramTest(DevicePlatform platform, DeviceIdiom? idiom = null)
    {
        Directory.CreateDirectory(_folder);
        Environment.SetEnvironmentVariable("HOME", _folder);
        _host = new HostPlatform(platform, idiom);
        _host.Start();

        // A database an earlier test left open (with that test's folder) is closed first.
        App.Engine.LockDbForBackup().GetAwaiter().GetResult();
        App.Engine.ReleaseDbForBackup();

        // The database the engine opens once the licence has passed (Engine.Start: InstantiateNew),
        // encrypted with the database key the activation stored.
        string dbFile = Path.Combine(Directory.CreateDirectory(Core.Engine.GetBrivevioPath).FullName, "BrivevioAdmin.db3");
        File.WriteAllBytes(dbFile, []);
        SyncStation.StoreKey("Database", "club-sleutel").GetAwaiter().GetResult();
        App.Engine.InstantiateNew();
        App.Engine.Database.StartDatabase().GetAwaiter().GetResult();
        // The new database is not upgraded by the engine yet (an earlier test's engine start left
        // the flag set, and LoginPage's single-purpose routing reads it).
        typeof(Core.Engine).GetProperty(nameof(Core.Engine.DbUpgradeCompleted))!.SetValue(App.Engine, false);
    }

    public void Dispose()
    {
        // The window stops first, so the work its controls queued on the main thread (such as the
        // member overview loading its guests) has run before the database closes.
        _host.Dispose();
        // The members a test logged in leave the process-wide engine with it.
        for (var user = App.Engine.LoggedOnUser; user.Lid_nr != 0; user = App.Engine.LoggedOnUser)
            App.Engine.RemoveLoggedOnUser(user);
        App.Engine.LockDbForBackup().GetAwaiter().GetResult();
        App.Engine.ReleaseDbForBackup();
        Environment.SetEnvironmentVariable("HOME", _home);
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// The login as a user does it: LoginPage's area button (by its x:Name, visible on the page),
    /// the member number typed on the authentication control, then the page the login routes to
    /// (the top of the window's navigation once it is no longer LoginPage).
    /// </summary>
    protected async Task<Page> LoginThrough(string areaButton, int memberNumber)
    {
        var login = (Views.LoginPage)_host.Invoke(() => App.Page.Navigation.NavigationStack.Last());
        var button = login.FindByName<ImageButton>(areaButton);
        Assert.True(_host.Invoke(() => button.IsVisible && login.FindByName<FlexLayout>("GridButtons").IsVisible), areaButton + " is not shown");
        _host.Invoke(() => { button.SendClicked(); return true; });
        var entry = login.FindByName<ControlsMobile.AuthenticationControl>("AuthenticationCtrl").FindByName<TrainingRegister.Controls.RegisterMemberControl>("RegisterMemberCtrl").FindByName<Entry>("MemberNumber");
        _host.Invoke(() => { entry.Text = memberNumber.ToString(); entry.SendCompleted(); return true; });
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) != login);
        return _host.Invoke(() => App.Page.Navigation.NavigationStack.Last());
    }

    protected static bool[] StationRoles() => [App.Engine.IsStandAlone, App.Engine.IsGunCage, App.Engine.IsAttendanceKiosk, App.Engine.IsCanteen, App.Engine.IsWorkstation, App.Engine.IsPaymentProcessor, App.Engine.IsGunCageDisplay];

    protected static void PutBackStationRoles(bool[] roles)
    {
        typeof(App).GetField(nameof(App.StationTypeChangedEvent), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.SetValue(null, null);
        App.Engine.SetStandalone(roles[0]);
        App.Engine.SetAsGunCage(roles[1]);
        App.Engine.SetAsAttendanceKiosk(roles[2]);
        App.Engine.SetAsCanteen(roles[3]);
        App.Engine.SetAsWorkstation(roles[4]);
        App.Engine.SetAsPaymentProcessor(roles[5]);
        App.Engine.SetAsGunCageDisplay(roles[6]);
    }

    private static readonly System.Reflection.FieldInfo DbStartCompleted = typeof(Core.Engine).GetField(nameof(DbStartCompleted), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!;

    /// <summary>
    /// Clicks a button whose work closes the database and opens it again (a backup), and waits
    /// until the reopened database has started (its tables checked): closing it before then, by
    /// the next backup or the test's end, ends that start on a closed connection.
    /// </summary>
    protected async Task ClickAndWaitForTheDatabase(Button button)
    {
        DbStartCompleted.SetValue(App.Engine, false);
        _host.Invoke(() => { button.SendClicked(); return true; });
        await Until(() => App.Engine.Database is not null && !App.Engine.LockoutDbForBackup && (bool)DbStartCompleted.GetValue(App.Engine)!);
    }

    protected static async Task Until(Func<Task<bool>> condition)
    {
        for (int i = 0; i < 400 && !await condition(); i++)
            await Task.Delay(50);
        Assert.True(await condition());
    }

    protected static Task Until(Func<bool> condition) => Until(() => Task.FromResult(condition()));

    /// <summary>
    /// Stops a mail pump a test started: cancelled and woken from its wait, it reads the queue once
    /// more and ends. This waits for that read, so the pump reads no database closed after the test;
    /// a pump cancelled while it was sending ends after that mail without another read.
    /// </summary>
    internal static async Task StopMailPump(Services.EmailService mail, CancellationTokenSource pump)
    {
        var read = new TaskCompletionSource();
        mail.MailQueueDepth += (_, _) => read.TrySetResult();
        pump.Cancel();
        mail.ClearAllDelays();
        await Task.WhenAny(read.Task, Task.Delay(TimeSpan.FromSeconds(30)));
    }

    /// <summary>
    /// Stops the mail pump the engine's start started, before the database closes (unless an engine
    /// stop earlier in the process stopped it for good).
    /// </summary>
    internal static async Task StopEngineMailPump()
    {
        var pump = (CancellationTokenSource)typeof(Core.Engine).GetField("_CtsEmailService", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(App.Engine)!;
        if (!pump.IsCancellationRequested)
            await StopMailPump(App.Engine.EmailService, pump);
    }
}
