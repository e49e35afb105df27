using System.IO.Compression;
using System.Reflection;
using FubarDev.FtpServer;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;
using netDumbster.smtp;
using Newtonsoft.Json;
using PrinoVex.Core;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Host;
using PrinoVex.Models;
using PrinoVex.Send;
using PrinoVex.Services;
using Syncfusion.Pdf.Graphics;
using UglyToad.PdfPig;

namespace PrinoVex.Tests;

/// <summary>
/// The engine's jobs on a started program: closing the day with the database backup on an FTP
/// server (an FTP server on this machine), a mail template through the mail queue, and the
/// application's shutdown through the message queue.
/// </summary>
[Collection(nameof(StartTests))]
public sealed class EngineTests : StartedProgramTest
{
    private static readonly FieldInfo ShutdownInitiated = typeof(Engine).GetField("_ShutdownInitiated", BindingFlags.NonPublic | BindingFlags.Instance)!;

    /// <summary>
    /// The end of day goes by the station's roles, which are the engine's (process-wide; a
    /// settings page's station type control applies its own): these tests close a workstation's day.
    /// </summary>
    private static bool[] AsWorkstationOnly()
    {
        bool[] roles = StationRoles();
        PutBackStationRoles([roles[0], false, false, false, true, false, false]);
        return roles;
    }

    private static Task Save(string key, string value) => App.Engine.Database.SaveSetting(new Setting { Key = key, Value = value }, false);

    /// <summary>The canteen's mail settings, pointing at the test's mail server.</summary>
    private static Task SaveSmtp(SimpleSmtpServer smtp) => Save("SMTPEmailSettings", JsonConvert.SerializeObject(new SMTPEmailSettingsModel
    {
        ServerName = "127.0.0.1", SmtpPort = smtp.Configuration.Port.ToString(), FromEmailAddress = "kantine@voorbeeld.test",
        ConnectionSecurity = "Normal", AuthenticationMethod = "Auth login", Username = "", Password = "",
    }));

    /// <summary>The FTP server the settings page points the backup at, on this machine's port 21.</summary>
    private static async Task<(IFtpServerHost server, ServiceProvider services)> StartFtpServer(string root)
    {
        var services = new ServiceCollection()
            .Configure<DotNetFileSystemOptions>(o => o.RootPath = root)
            .Configure<FtpServerOptions>(o => { o.ServerAddress = "127.0.0.1"; o.Port = 21; })
            .AddFtpServer(builder => builder.UseDotNetFileSystem().EnableAnonymousAuthentication())
            .BuildServiceProvider();
        IFtpServerHost server = services.GetRequiredService<IFtpServerHost>();
        await server.StartAsync(CancellationToken.None);
        return (server, services);
    }

    private static async Task WaitFor(Func<bool> done, int seconds = 60)
    {
        for (DateTime until = DateTime.Now.AddSeconds(seconds); !done() && DateTime.Now < until;)
            await Task.Delay(100);
        Assert.True(done());
    }

    /// <summary>
    /// A workstation closes the day (the end of day the canteen's menu calls): the day's attendance
    /// is removed, and the shutdown that follows backs the database up on the FTP server of the
    /// settings; that zip restores the member. A workstation then stays up with a new day.
    /// </summary>
    [Fact]
    public async Task EndOfDay_ClearsTheDay_AndTheShutdownUploadsADatabaseBackupThatRestores()
    {
        string root = Directory.CreateDirectory(Path.Combine(Engine.GetBrivevioPath, "ftp", "backup")).Parent!.FullName;
        var (server, services) = await StartFtpServer(root);
        bool[] roles = AsWorkstationOnly();
        try
        {
            DatabaseEngine db = App.Engine.Database;
            ShooterDataModel member = (await db.SaveMember(new ShooterDataModel { Lid_NR = 5120, Name = "Bakker", RowGuid = Guid.NewGuid() }, false))!;
            Guid signedIn = (await db.GetAttendanceStatusTypeByName(DatabaseEngine.constAangemeld)).RowGuid;
            await db.SaveAttendance(new Attendance { MemberRowGuid = member.RowGuid, EntryDate = DateTime.Now, StatusTypeRowGuid = signedIn });
            await Save("FtpServer", "127.0.0.1");
            await Save("FtpUsername", "anonymous");
            await Save("FtpPassword", "backup@voorbeeld.test");
            await Save("FtpDatabaseUploadLocation", "/backup/");
            DateTime started = App.Engine.StartupTime;

            await App.Engine.EndOfDay(DateTime.Now, false, false);

            string zip = Path.Combine(root, "backup", "BrivevioAdmin_EOD_Workstation.zip");
            await WaitFor(() => File.Exists(zip) && App.Engine.StartupTime != started);
            Assert.Equal(0, (await App.Engine.Database.GetAttendanceByMemberGuid(member.RowGuid, DateTime.Now.Date)).ID);

            string restored = Directory.CreateDirectory(Path.Combine(Engine.GetBrivevioPath, "restored")).FullName;
            ZipFile.ExtractToDirectory(zip, restored);
            DatabaseEngine copy = new(Path.Combine(restored, "BrivevioAdmin.db3"), App.Engine.DatabasePassword);
            Assert.Equal("Bakker", (await copy.GetMemberByRowGuid(member.RowGuid)).Name);
            copy.Dispose();
        }
        finally
        {
            PutBackStationRoles(roles);
            ShutdownInitiated.SetValue(App.Engine, false);
            await server.StopAsync(CancellationToken.None);
            await services.DisposeAsync();
        }
    }

    /// <summary>
    /// Without FTP settings the shutdown makes no backup and goes straight to its final tasks.
    /// </summary>
    [Fact]
    public async Task EndOfDay_WithoutFtpSettings_ShutsDownWithoutABackup()
    {
        bool[] roles = AsWorkstationOnly();
        try
        {
            DateTime started = App.Engine.StartupTime;

            await App.Engine.EndOfDay(DateTime.Now, false, false);

            Assert.NotEqual(started, App.Engine.StartupTime);
            Assert.Empty(Directory.GetFiles(Engine.GetBackupPath));
        }
        finally
        {
            PutBackStationRoles(roles);
            ShutdownInitiated.SetValue(App.Engine, false);
        }
    }

    /// <summary>
    /// The gun cage's reports of the day (the register's menu and the timed end of day ask for
    /// them) stand in one file: the sales list, the weapons hand-out list and the shot register,
    /// then the ammunition sales and range use, turned a quarter.
    /// </summary>
    [Fact]
    public async Task GunCageReports_StandInOneFile_TheLandscapeReportsTurned()
    {
        string file = await App.Engine.GenerateGunCagereportsAsync(DateTime.Today);

        using PdfDocument pdf = PdfDocument.Open(file);
        var pages = pdf.GetPages().ToList();
        string text = string.Join("\n", pages.Select(p => p.Text));
        string[] titles = ["VERKOOPLIJST MUNITIE EN SCHIJVEN", "Wapenuitgiftelijst", "SCHIETREGISTER", "Verkoop munitie", "BAANGEBRUIK"];
        Assert.All(titles, t => Assert.Contains(t, text));
        Assert.Equal(titles.OrderBy(t => text.IndexOf(t)), titles);
        Assert.Equal(90, pages.Last().Rotation.Value);
        Assert.Equal(0, pages.First().Rotation.Value);
    }

    /// <summary>
    /// The cash alert the canteen's end of day sends is queued and reaches the treasurer's address,
    /// and the stored BCC address, through the mail service.
    /// </summary>
    [Fact]
    public async Task CashAlert_ReachesTheTreasurerThroughTheMailQueue()
    {
        using SimpleSmtpServer smtp = SimpleSmtpServer.Start(Configuration.Configure().WithRandomPort().Port);
        using CancellationTokenSource pump = new();
        EmailService mail = new(App.Logger.CreateLogger<EmailService>());
        mail.StartProcessor(pump.Token);
        App.Engine.EmailService = mail;
        try
        {
            await SaveSmtp(smtp);
            await Save("TreasurerDefaultEmailEnabled", "1");
            await Save("TreasurerDefaultEmail", "penningmeester@voorbeeld.test");
            await Save("BccMailServicesSettings", JsonConvert.SerializeObject(new BccMailServicesSettings { BccAddress = "kopie@voorbeeld.test" }));

            await MailTemplates.SendCashAlertEmail("kantine", 450, DateTime.Now);

            await WaitFor(() => smtp.ReceivedEmailCount > 0);
            SmtpMessage received = smtp.ReceivedEmail.Single();
            Assert.Equal(("penningmeester@voorbeeld.test", "kopie@voorbeeld.test"), (received.ToAddresses.Single().Address, received.BccAddresses.Single().Address));
            Assert.Contains("Kassa dient afgeroomd", received.Headers["Subject"]);
        }
        finally
        {
            await StopMailPump(mail, pump);
            App.Engine.EmailService = null!;
        }
    }

    /// <summary>
    /// The payment confirmation of a member without a mail address reaches the board instead,
    /// marked as not sent, through the mail service.
    /// </summary>
    [Fact]
    public async Task PaymentConfirmation_OfAMemberWithoutAddress_ReachesTheBoard()
    {
        using SimpleSmtpServer smtp = SimpleSmtpServer.Start(Configuration.Configure().WithRandomPort().Port);
        using CancellationTokenSource pump = new();
        EmailService mail = new(App.Logger.CreateLogger<EmailService>());
        mail.StartProcessor(pump.Token);
        try
        {
            await SaveSmtp(smtp);
            await Save("BoardDefaultEmailEnabled", "1");
            await Save("BoardDefaultEmail", "bestuur@voorbeeld.test");
            ShooterDataModel member = (await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 5121, Name = "Smit", RowGuid = Guid.NewGuid() }, false))!;

            await new MailTemplates().SendPaymentConfirmationEMail(member.RowGuid, [], EnumPaymentType.cash, 2.5);

            await WaitFor(() => smtp.ReceivedEmailCount > 0);
            SmtpMessage received = smtp.ReceivedEmail.Single();
            Assert.Equal("bestuur@voorbeeld.test", received.ToAddresses.Single().Address);
            Assert.Contains("NIET VERSTUURD", received.Headers["Subject"]);
        }
        finally
        {
            await StopMailPump(mail, pump);
        }
    }

    /// <summary>
    /// The day's reports are merged page by page, the first file's pages first; a file that is
    /// missing gives no merged file.
    /// </summary>
    [Fact]
    public void MergePdfDocuments_AppendsTheSecondFile_AndFailsOnAMissingFile()
    {
        string Report(string text)
        {
            using Syncfusion.Pdf.PdfDocument document = new();
            document.Pages.Add().Graphics.DrawString(text, new PdfStandardFont(PdfFontFamily.Helvetica, 12), PdfBrushes.Black, new Syncfusion.Drawing.PointF(20, 20));
            string file = Path.Combine(Engine.GetPdfPath, text + ".pdf");
            document.Save(file);
            return file;
        }

        string merged = App.Engine.MergePdfDocuments(Report("Wapenkluis"), Report("Kantine"), "Dagrapport", DateTime.Now);

        using (PdfDocument pdf = PdfDocument.Open(merged))
            Assert.Equal(["Wapenkluis", "Kantine"], pdf.GetPages().Select(p => p.Text));
        Assert.Equal(string.Empty, App.Engine.MergePdfDocuments(merged, Path.Combine(Engine.GetPdfPath, "ontbreekt.pdf"), "Dagrapport", DateTime.Now));
    }

    /// <summary>
    /// A logged-on member logs on again with the password stored in their user settings; another
    /// password fails.
    /// </summary>
    [Fact]
    public async Task CanLogOnLoggedOnUser_TakesTheMembersStoredPassword()
    {
        await App.Engine.Database.SaveUserSettings(new UserSettings { Lid_NR = 5122, UserName = "Jansen", PinCode = "geheim-5122", Active = true }, false);
        App.Engine.LoggedOnUser = new MemberData { ID = 22, Lid_nr = 5122 };

        Assert.True(App.Engine.CanLogOnLoggedOnUser(22, "Jansen", "geheim-5122"));
        Assert.False(App.Engine.CanLogOnLoggedOnUser(22, "Jansen", "geheim-4711"));
    }
}

/// <summary>
/// The shutdown the login page's button asks for ends the sync servers through the message queue
/// (their status lines in turn), and the message queue no longer starts. On this platform the
/// application quits without the window's delayed close, and the host ends with it.
/// </summary>
[Collection(nameof(StartTests))]
public sealed class ShutdownTests
{
    [Fact]
    public async Task Shutdown_GoesThroughTheMessageQueue_AndLocksItOut()
    {
        using var host = new HostPlatform(DevicePlatform.MacCatalyst);
        host.Start();
        List<string> status = [];
        Engine.DeltaSyncStatusUpdateHandler record = (_, message) => status.Add(message);
        App.Engine.OnDeltaSyncStatusUpdate += record;
        try
        {
            await ((App)Application.Current!).ShutdownApplication();

            Assert.Equal(["Afsluiten CommMgr...", "Afsluiten mCast...", "Afsluiten Delta sync...", "Afsluiten Live sync...", "Afsluiten iDeal/Wero...", ""], status);
            Assert.True(App.Engine.IsApplicationShuttingDown());
            await host.Ended.WaitAsync(TimeSpan.FromSeconds(5));
        }
        finally
        {
            App.Engine.OnDeltaSyncStatusUpdate -= record;
            typeof(Engine).GetField("_ShutdownInitiated", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(App.Engine, false);
            typeof(App).GetField("_IsShuttingDown", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, false);
        }
    }
}
