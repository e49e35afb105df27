using System.Diagnostics;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using PrinoVex.Core;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Host;

namespace PrinoVex.Tests;

/// <summary>
/// One station of the club's sync on this machine: the program's start with a data folder of its
/// own (Documents under the station's own HOME), the communications and database keys (one word
/// here) stored as the engine reads them, its sync address in its LocalIP setting, a new database
/// (encrypted with that key), then the engine's start. The
/// licence check stays in force (no test passes it), so the station begins behind it.
/// </summary>
internal static class SyncStation
{
    public static async Task<HostPlatform> Start(string home, string localIP, string communicationsPassword, int? memberNr)
    {
        Environment.SetEnvironmentVariable("HOME", home);
        var host = new HostPlatform(DevicePlatform.WinUI);
        host.Start();
        Directory.CreateDirectory(Engine.GetBrivevioPath);
        await StoreKey("Communications", communicationsPassword);
        await StoreKey("Database", communicationsPassword);
        File.WriteAllBytes(Path.Combine(Engine.GetBrivevioPath, "BrivevioAdmin.db3"), []);
        App.Engine.InstantiateNew();
        await App.Engine.Database.PopulateDbFirstInstall("sysadmin-password");
        await App.Engine.Database.SaveSetting(new Setting { Key = "LocalIP", Value = localIP }, false);
        if (memberNr is int nr)
            await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = nr, Naam = "Lid " + nr, RowGuid = Guid.NewGuid() }, false);
        await App.Engine.Start();
        return host;
    }

    /// <summary>
    /// A key's .dec, .enc and .key files (Communications, Database) as BrivevioCrypto.FileDecryptedAsync reads them back.
    /// </summary>
    internal static async Task StoreKey(string name, string password)
    {
        var security = new BrivevioSecurity();
        var encrypted = security.EncryptString(password, "STRING_ENCRYPTION_KEY_PLACEHOLDER");
        File.WriteAllText(Path.Combine(Engine.GetBrivevioPath, name + ".dec"), JsonConvert.SerializeObject(encrypted));
        using var stream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(encrypted.Data));
        var file = await security.EncryptStreamToFileAsync(stream, Path.Combine(Engine.GetBrivevioPath, name + ".enc"), "FILE_ENCRYPTION_KEY_PLACEHOLDER");
        file.FileName = Path.GetFileName(file.FileName);
        File.WriteAllText(Path.Combine(Engine.GetBrivevioPath, name + ".key"), JsonConvert.SerializeObject(file));
    }

    /// <summary>
    /// The other station runs as a child process of the test (App.Engine is one per process):
    /// `dotnet PrinoVex.Tests.dll --sync-station LOCALIP PASSWORD [MEMBERNR]`, with its own HOME. It
    /// prints "ready" once its engine has started and stops when its standard input closes.
    /// `--range-day` runs the kiosk's range-usage flow instead (RegisterStartTests.RangeDay).
    /// </summary>
    public static async Task<int> Main(string[] args)
    {
        if (args is ["--range-day"]) return await RegisterStartTests.RangeDay();
        if (args.Length < 3 || args[0] != "--sync-station") return 2;
        using var host = await Start(Environment.GetEnvironmentVariable("HOME")!, args[1], args[2], args.Length > 3 ? int.Parse(args[3]) : null);
        Console.WriteLine("ready");
        while (Console.In.ReadLine() is not null) { }
        await App.Engine.MessageQueue.Suspend(true);
        return 0;
    }

    /// <summary>
    /// Removes a station's folder; the engine's file logger may still write there while it goes.
    /// </summary>
    public static void DeleteFolder(string home)
    {
        try { Directory.Delete(home, true); }
        catch (IOException) { }
    }

    /// <summary>
    /// Starts the other station with a data folder of its own; disposing closes it.
    /// </summary>
    public static OtherStation StartOther(string localIP, string password, int? memberNr = null)
    {
        string home = Directory.CreateTempSubdirectory("station-").FullName;
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        foreach (string arg in new[] { typeof(SyncStation).Assembly.Location, "--sync-station", localIP, password, memberNr?.ToString() ?? "" })
            if (arg != "") start.ArgumentList.Add(arg);
        start.Environment["HOME"] = home;
        var process = Process.Start(start)!;
        string? line;
        while ((line = process.StandardOutput.ReadLine()) is not null && line != "ready") { }
        Assert.Equal("ready", line);
        return new OtherStation(process, home);
    }

    public sealed class OtherStation(Process process, string home) : IDisposable
    {
        /// <summary>
        /// The other station's database, opened here as the engine opens its own.
        /// </summary>
        public DatabaseEngine OpenDatabase() => new(Path.Combine(home, "Documents", "Brivevio", "BrivevioAdmin.db3"), "");

        public void Dispose()
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(20000)) process.Kill(true);
            process.Dispose();
            SyncStation.DeleteFolder(home);
        }
    }
}

/// <summary>
/// This test process is the station at NET.1; it sets the process-wide platform parts and HOME,
/// so it runs in the start's collection and gives HOME back at the end. Each test run takes a
/// loopback network and a password of its own, so that runs at the same time on this machine
/// neither share an address nor sync with each other.
/// </summary>
public sealed class SyncStationFixture : IDisposable
{
    public static readonly string Password = "club-" + Guid.NewGuid();
    public static readonly string Net = $"127.{Random.Shared.Next(1, 255)}.{Random.Shared.Next(0, 256)}.";
    private readonly string? _home = Environment.GetEnvironmentVariable("HOME");
    private readonly string _stationHome = Directory.CreateTempSubdirectory("station-").FullName;
    private readonly HostPlatform _host;

    public SyncStationFixture() => _host = SyncStation.Start(_stationHome, Net + "1", Password, null).GetAwaiter().GetResult();

    public void Dispose()
    {
        App.Engine.MessageQueue.Suspend(false).GetAwaiter().GetResult();
        StartedProgramTest.StopEngineMailPump().GetAwaiter().GetResult();
        // The engine's database is closed (the backup lock's way), so the next start opens its own.
        App.Engine.LockDbForBackup().GetAwaiter().GetResult();
        App.Engine.ReleaseDbForBackup();
        _host.Dispose();
        Environment.SetEnvironmentVariable("HOME", _home);
        SyncStation.DeleteFolder(_stationHome);
    }
}

[Collection(nameof(StartTests))]
public class SyncTests(SyncStationFixture station) : IClassFixture<SyncStationFixture>
{
    /// <summary>
    /// Waits for the member to come by delta sync (the stations first find each other, then the
    /// tables before the members come over, a round trip each).
    /// </summary>
    private static async Task<ShooterDataModel?> WaitForMember(int memberNr, TimeSpan timeout)
    {
        var watch = Stopwatch.StartNew();
        ShooterDataModel? member;
        while ((member = await App.Engine.Database.GetMemberByCompetitionNumber(memberNr)) is null && watch.Elapsed < timeout)
            await Task.Delay(500);
        return member;
    }

    /// <summary>
    /// The other station is found by multicast DNS, and its member comes over by delta sync.
    /// </summary>
    [Fact]
    public async Task MemberSavedOnOtherStationArrivesByDeltaSync()
    {
        using var other = SyncStation.StartOther(SyncStationFixture.Net + "2", SyncStationFixture.Password, 4711);

        ShooterDataModel? member = await WaitForMember(4711, TimeSpan.FromMinutes(2));

        Assert.NotNull(member);
        Assert.Equal("Lid 4711", member.Naam);
    }

    /// <summary>
    /// Once the message queue has stopped and started again (as on the app's sleep and resume), a
    /// station found afterwards still gets its delta sync: the stopped communication manager hears
    /// no more hosts, so its clients don't take the running one's place.
    /// </summary>
    [Fact]
    public async Task MemberArrivesByDeltaSyncAfterTheMessageQueueRestarted()
    {
        await App.Engine.MessageQueue.Suspend(false);
        App.Engine.MessageQueue.Start();
        using var other = SyncStation.StartOther(SyncStationFixture.Net + "7", SyncStationFixture.Password, 4714);

        Assert.NotNull(await WaitForMember(4714, TimeSpan.FromMinutes(2)));
    }

    /// <summary>
    /// Completes when one of the engine's station counts goes up (a station was added), whatever
    /// stations that earlier tests left behind are dropped meanwhile.
    /// </summary>
    private static async Task WaitForIncrease(Func<int> count, TimeSpan timeout)
    {
        var watch = Stopwatch.StartNew();
        for (int last = count(); watch.Elapsed < timeout; await Task.Delay(50))
        {
            int now = count();
            if (now > last) return;
            last = now;
        }
        throw new TimeoutException();
    }

    /// <summary>
    /// Saves the mail route here (as the mail type control does) and waits for the other station's
    /// database to hold it.
    /// </summary>
    private static async Task<bool> SavedRouteArrives(DatabaseEngine other, string route, TimeSpan timeout)
    {
        await App.Engine.Database.SaveSetting(new Setting { Key = "eMailType", Value = route }, false);
        var watch = Stopwatch.StartNew();
        while (watch.Elapsed < timeout)
        {
            await Task.Delay(250);
            try { if ((await other.LoadSetting("eMailType")).Value == route) return true; }
            catch (SQLite.SQLiteException) { }
        }
        return false;
    }

    /// <summary>
    /// A club setting saved here (the mail route, one of SettingsToSync) reaches the other station
    /// by live sync. It is saved again until the other station has it (this station's live sync
    /// client for it is made once it is found), then changed once more: the other station's delta
    /// sync took the settings when it connected, so only live sync carries that change.
    /// </summary>
    [Fact]
    public async Task ClubSettingSavedHereArrivesOnOtherStationByLiveSync()
    {
        using var other = SyncStation.StartOther(SyncStationFixture.Net + "4", SyncStationFixture.Password);
        var otherDatabase = other.OpenDatabase();
        string[] routes = ["SMTP", "Office365"];
        int saved = 0;
        while (saved < 30 && !await SavedRouteArrives(otherDatabase, routes[saved++ % 2], TimeSpan.FromSeconds(2))) { }

        Assert.True(await SavedRouteArrives(otherDatabase, routes[saved % 2], TimeSpan.FromSeconds(60)));
    }

    /// <summary>
    /// Signs a member in here (as the sign-in page saves it) and waits for the other station's
    /// database to hold the sign-in.
    /// </summary>
    private static async Task<bool> SignInArrives(DatabaseEngine other, Guid member, TimeSpan timeout)
    {
        Guid signedIn = (await App.Engine.Database.GetAttendanceStatusTypeByName(DatabaseEngine.constAangemeld)).RowGuid;
        await App.Engine.Database.SaveAttendance(new Attendance { MemberRowGuid = member, EntryDate = DateTime.Now, StatusTypeRowGuid = signedIn });
        var watch = Stopwatch.StartNew();
        while (watch.Elapsed < timeout)
        {
            await Task.Delay(250);
            try { if (await other.IsAttendanceRegistered(member, DateTime.Now.Date)) return true; }
            catch (SQLite.SQLiteException) { }
        }
        return false;
    }

    /// <summary>
    /// A sign-in here reaches the other station by live sync: signed in again until the other
    /// station has it (its live sync client is made once it is found), then a second member's
    /// sign-in, which only live sync carries.
    /// </summary>
    [Fact]
    public async Task SignInHereArrivesOnOtherStationByLiveSync()
    {
        using var other = SyncStation.StartOther(SyncStationFixture.Net + "5", SyncStationFixture.Password);
        var otherDatabase = other.OpenDatabase();
        Guid first = Guid.NewGuid();
        for (int tries = 0; tries < 30 && !await SignInArrives(otherDatabase, first, TimeSpan.FromSeconds(2)); tries++) { }

        Assert.True(await SignInArrives(otherDatabase, Guid.NewGuid(), TimeSpan.FromSeconds(60)));
    }

    /// <summary>
    /// The other station's member comes here by delta sync; signed in here, the member shows as
    /// signed in there once live sync carries the sign-in (the member kept its RowGuid here).
    /// </summary>
    [Fact]
    public async Task SignInOfAMemberSyncedEarlierShowsOnOtherStation()
    {
        using var other = SyncStation.StartOther(SyncStationFixture.Net + "6", SyncStationFixture.Password, 4713);
        var otherDatabase = other.OpenDatabase();
        ShooterDataModel? member = await WaitForMember(4713, TimeSpan.FromMinutes(2));
        Assert.NotNull(member);
        for (int tries = 0; tries < 30 && !await SignInArrives(otherDatabase, member.RowGuid, TimeSpan.FromSeconds(2)); tries++) { }

        Assert.True(await otherDatabase.IsAttendanceRegistered((await otherDatabase.GetMemberByCompetitionNumber(4713)).RowGuid, DateTime.Now.Date));
    }

    /// <summary>
    /// A station with another communications password is found, but what it sends is refused.
    /// </summary>
    [Fact]
    public async Task StationWithAnotherPasswordIsFoundButNotApplied()
    {
        var discovered = WaitForIncrease(() => App.Engine.DeltaSyncClientDiscoveredCount, TimeSpan.FromSeconds(60));
        using var other = SyncStation.StartOther(SyncStationFixture.Net + "3", "another-password", 4712);

        await discovered;
        Assert.Null(await WaitForMember(4712, TimeSpan.FromSeconds(20)));
    }
}
