using System.Diagnostics;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Host;

namespace PrinoVex.Tests;

/// <summary>
/// One station of the club's sync on this machine: the program's start with a data folder of its
/// own (Documents under the station's own HOME), the communications key stored as the engine reads
/// it, its sync address in its LocalIP setting, a new database, then the engine's start. The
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
        await StoreCommunicationsKey(communicationsPassword);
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
    /// Communications.dec, .enc and .key as BrivevioCrypto.FileDecryptedAsync reads them back.
    /// </summary>
    private static async Task StoreCommunicationsKey(string password)
    {
        var security = new BrivevioSecurity();
        var encrypted = security.EncryptString(password, "<PRIVATE_KEY>");
        File.WriteAllText(Path.Combine(Engine.GetBrivevioPath, "Communications.dec"), JsonConvert.SerializeObject(encrypted));
        using var stream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(encrypted.Data));
        var file = await security.EncryptStreamToFileAsync(stream, Path.Combine(Engine.GetBrivevioPath, "Communications.enc"), "<FILE_ENCRYPTION_KEY>");
        file.FileName = Path.GetFileName(file.FileName);
        File.WriteAllText(Path.Combine(Engine.GetBrivevioPath, "Communications.key"), JsonConvert.SerializeObject(file));
    }

    /// <summary>
    /// The other station runs as a child process of the test (App.Engine is one per process):
    /// `dotnet PrinoVex.Tests.dll --sync-station LOCALIP PASSWORD MEMBERNR`, with its own HOME. It
    /// prints "ready" once its engine has started and stops when its standard input closes.
    /// </summary>
    public static async Task<int> Main(string[] args)
    {
        if (args.Length != 4 || args[0] != "--sync-station") return 2;
        using var host = await Start(Environment.GetEnvironmentVariable("HOME")!, args[1], args[2], int.Parse(args[3]));
        Console.WriteLine("ready");
        while (Console.In.ReadLine() is not null) { }
        await App.Engine.MessageQueue.Suspend(true);
        return 0;
    }

    /// <summary>
    /// Starts the other station with a data folder of its own; disposing closes it.
    /// </summary>
    public static OtherStation StartOther(string localIP, string password, int memberNr)
    {
        string home = Directory.CreateTempSubdirectory("station-").FullName;
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        foreach (string arg in new[] { typeof(SyncStation).Assembly.Location, "--sync-station", localIP, password, memberNr.ToString() })
            start.ArgumentList.Add(arg);
        start.Environment["HOME"] = home;
        var process = Process.Start(start)!;
        string? line;
        while ((line = process.StandardOutput.ReadLine()) is not null && line != "ready") { }
        Assert.Equal("ready", line);
        return new OtherStation(process, home);
    }

    public sealed class OtherStation(Process process, string home) : IDisposable
    {
        public void Dispose()
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(20000)) process.Kill(true);
            process.Dispose();
            Directory.Delete(home, true);
        }
    }
}

/// <summary>
/// This test process is the station at 127.0.0.1; it sets the process-wide platform parts and
/// HOME, so it runs in the start's collection and gives HOME back at the end.
/// </summary>
public sealed class SyncStationFixture : IDisposable
{
    public const string Password = "club-communications-password";
    private readonly string? _home = Environment.GetEnvironmentVariable("HOME");
    private readonly string _stationHome = Directory.CreateTempSubdirectory("station-").FullName;
    private readonly HostPlatform _host;

    public SyncStationFixture() => _host = SyncStation.Start(_stationHome, "127.0.0.1", Password, null).GetAwaiter().GetResult();

    public void Dispose()
    {
        App.Engine.MessageQueue.Suspend(false).GetAwaiter().GetResult();
        _host.Dispose();
        Environment.SetEnvironmentVariable("HOME", _home);
        Directory.Delete(_stationHome, true);
    }
}

[Collection(nameof(StartTests))]
public class SyncTests(SyncStationFixture station) : IClassFixture<SyncStationFixture>
{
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
        using var other = SyncStation.StartOther("127.0.0.2", SyncStationFixture.Password, 4711);

        ShooterDataModel? member = await WaitForMember(4711, TimeSpan.FromSeconds(60));

        Assert.NotNull(member);
        Assert.Equal("Lid 4711", member.Naam);
    }

    /// <summary>
    /// A station with another communications password is found, but what it sends is refused.
    /// </summary>
    [Fact]
    public async Task StationWithAnotherPasswordIsFoundButNotApplied()
    {
        int discoveredBefore = App.Engine.DeltaSyncClientDiscoveredCount;
        var discovered = new TaskCompletionSource();
        Engine.TotalDiscoveredClientCountChanged onCount = (engine, _) =>
        {
            if (engine.DeltaSyncClientDiscoveredCount > discoveredBefore) discovered.TrySetResult();
        };
        App.Engine.OnTotalDiscoveredClientCountChanged += onCount;
        try
        {
            using var other = SyncStation.StartOther("127.0.0.3", "another-password", 4712);

            await discovered.Task.WaitAsync(TimeSpan.FromSeconds(60));
            Assert.Null(await WaitForMember(4712, TimeSpan.FromSeconds(20)));
        }
        finally
        {
            App.Engine.OnTotalDiscoveredClientCountChanged -= onCount;
        }
    }
}
