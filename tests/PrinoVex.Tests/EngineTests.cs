using System.Reflection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;
using netDumbster.smtp;
using Newtonsoft.Json;
using PrinoVex.Core;
using PrinoVex.Host;
using PrinoVex.Models;
using PrinoVex.Send;
using PrinoVex.Services;
using Syncfusion.Pdf.Graphics;
using UglyToad.PdfPig;

namespace PrinoVex.Tests;

/// <summary>
/// The engine's jobs on a started program: a mail template through the mail queue, the day's
/// reports in one file, and the application's shutdown through the message queue.
/// </summary>
[Collection(nameof(StartTests))]
public sealed class EngineTests : StartedProgramTest
{
    private static Task Save(string key, string value) => App.Engine.Database.SaveSetting(new Database.Models.Setting { Key = key, Value = value }, false);

    private static async Task WaitFor(Func<bool> done, int seconds = 60)
    {
        for (DateTime until = DateTime.Now.AddSeconds(seconds); !done() && DateTime.Now < until;)
            await Task.Delay(100);
        Assert.True(done());
    }

    /// <summary>
    /// The cash alert the canteen's end of day sends is queued and reaches the treasurer's address
    /// through the mail service.
    /// </summary>
    [Fact]
    public async Task CashAlert_ReachesTheTreasurerThroughTheMailQueue()
    {
        using SimpleSmtpServer smtp = SimpleSmtpServer.Start(Configuration.Configure().WithRandomPort().Port);
        using CancellationTokenSource pump = new();
        EmailService previous = App.Engine.EmailService;
        EmailService mail = new(App.Logger.CreateLogger<EmailService>());
        mail.StartProcessor(pump.Token);
        App.Engine.EmailService = mail;
        try
        {
            await Save("SMTPEmailSettings", JsonConvert.SerializeObject(new SMTPEmailSettingsModel
            {
                ServerName = "127.0.0.1", SmtpPort = smtp.Configuration.Port.ToString(), FromEmailAddress = "kantine@voorbeeld.test",
                ConnectionSecurity = "Normal", AuthenticationMethod = "Auth login", Username = "", Password = "",
            }));
            await Save("TreasurerDefaultEmailEnabled", "1");
            await Save("TreasurerDefaultEmail", "penningmeester@voorbeeld.test");

            await MailTemplates.SendCashAlertEmail("kantine", 450, DateTime.Now);

            await WaitFor(() => smtp.ReceivedEmailCount > 0);
            SmtpMessage received = smtp.ReceivedEmail.Single();
            Assert.Equal("penningmeester@voorbeeld.test", received.ToAddresses.Single().Address);
            Assert.Contains("Kassa dient afgeroomd", received.Headers["Subject"]);
        }
        finally
        {
            pump.Cancel();
            App.Engine.EmailService = previous;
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
}

/// <summary>
/// The shutdown the login page's button asks for ends the sync servers through the message queue
/// (their status lines in turn), and the message queue no longer starts. On this platform the
/// application quits without the window's delayed close.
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
        }
        finally
        {
            App.Engine.OnDeltaSyncStatusUpdate -= record;
            typeof(Engine).GetField("_ShutdownInitiated", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(App.Engine, false);
            typeof(App).GetField("_IsShuttingDown", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, false);
        }
    }
}
