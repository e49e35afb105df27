using System.Collections.ObjectModel;
using System.Reflection;
using ClosedXML.Excel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using MimeKit;
using Mollie.Api.Client;
using netDumbster.smtp;
using Newtonsoft.Json;
using PrinoVex.Core;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Host;
using PrinoVex.Models;
using PrinoVex.PaymentProcessor;
using PrinoVex.PaymentProcessor.Models;
using PrinoVex.Send;
using PrinoVex.Send.Models;
using PrinoVex.Services;
using Microsoft.Extensions.Logging;
using PrinoVex.XlsReports;
using UglyToad.PdfPig;

namespace PrinoVex.Tests;

/// <summary>
/// Reports, mail, label printing and iDEAL payments on a station started as the host starts it,
/// with its data folder (HOME) in a temporary folder and its database opened by the login page.
/// The start and the data folder are process-wide, so these run in the start's collection.
/// </summary>
[Collection(nameof(StartTests))]
public sealed class ReportsTests(ReportsTests.Station station) : IClassFixture<ReportsTests.Station>
{
    public sealed class Station : IAsyncLifetime
    {
        private readonly string? _home = Environment.GetEnvironmentVariable("HOME");
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "PrinoVexReports-" + Guid.NewGuid());
        private HostPlatform _host = null!;
        private readonly CancellationTokenSource _mailPump = new();
        // The engine opens its database once per process; this station's login page opens its own.
        private static readonly FieldInfo EngineDatabase = typeof(Engine).GetField("_Database", BindingFlags.NonPublic | BindingFlags.Instance)!;
        private readonly object? _database = EngineDatabase.GetValue(App.Engine);

        public SimpleSmtpServer Smtp { get; } = SimpleSmtpServer.Start(Configuration.Configure().WithRandomPort().Port);

        public DatabaseEngine Db => App.Engine.Database;

        public HostPlatform Host => _host;

        public async Task InitializeAsync()
        {
            Environment.SetEnvironmentVariable("HOME", _folder);
            Directory.CreateDirectory(Path.Combine(_folder, "Documents", "Brivevio"));
            File.Create(Path.Combine(Engine.GetBrivevioPath, "BrivevioAdmin.db3")).Dispose();
            EngineDatabase.SetValue(App.Engine, null);
            _host = new HostPlatform(DevicePlatform.WinUI);
            _host.Start();
            await Db.StartDatabase();
            await Db.CreateAdministrationData();
            // The engine's mail service, started as the engine starts it but on a pump of this
            // station's own (a start that has stopped earlier in the process stops its pump for good).
            EmailService mail = new(App.Logger.CreateLogger<EmailService>());
            mail.StartProcessor(_mailPump.Token);
            App.Engine.EmailService = mail;
        }

        public async Task DisposeAsync()
        {
            await StartedProgramTest.StopMailPump(App.Engine.EmailService, _mailPump);
            App.Engine.EmailService = null!;
            _host.Dispose();
            EngineDatabase.SetValue(App.Engine, _database);
            Smtp.Stop();
            Environment.SetEnvironmentVariable("HOME", _home);
        }

        /// <summary>The mail settings the SMTP settings screen saves, pointed at a server on this machine.</summary>
        public Task SaveSmtpSettings(int port) => Db.SaveSetting(new Setting
        {
            Key = "SMTPEmailSettings",
            Value = JsonConvert.SerializeObject(new SMTPEmailSettingsModel
            {
                ServerName = "127.0.0.1", SmtpPort = port.ToString(), FromEmailAddress = "secretaris@voorbeeld.test",
                ConnectionSecurity = "Normal", AuthenticationMethod = "Auth login", Username = "", Password = "",
            }),
        }, false);

        public async Task<ShooterDataModel> SaveMember(int number, string callName, string name, string status, string email) =>
            (await Db.SaveMember(new ShooterDataModel
            {
                RowGuid = Guid.NewGuid(), Lid_NR = number, Roepnaam = callName, Voornamen = callName, Name = name, S_Lid = status,
                Adres = "Schietbaan " + number, PC = "1234 AB", Woonplaats = "Voorstad", E_Mail = email, Contributie = "€ 120,00",
            }, false))!;

        public async Task<T> WaitFor<T>(Func<Task<T>> read, Func<T, bool> done, int seconds = 30)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            T value = await read();
            while (!done(value) && DateTime.Now < until)
            {
                await Task.Delay(100);
                value = await read();
            }
            return value;
        }
    }

    private static string PdfText(byte[] pdf)
    {
        using PdfDocument document = PdfDocument.Open(pdf);
        return string.Join("\n", document.GetPages().Select(page => string.Join(" ", page.GetWords().Select(word => word.Text))));
    }

    [Fact]
    public async Task ContributionLetters_ArePdfsOfEachMembersData_MailedThroughTheQueue()
    {
        await station.Db.PurgeAllFromQueue("MailboxQueue");
        station.Smtp.ClearReceivedEmail();
        await station.SaveSmtpSettings(station.Smtp.Configuration.Port);
        await station.SaveMember(4101, "Anna", "Jansen", "hoofdlid", "anna@voorbeeld.test");
        await station.SaveMember(4102, "Bert", "Visser", "gastlid", "bert@voorbeeld.test");

        int members = await station.Db.GetMemberCount();

        await new SendContribution().Run();

        // One letter for every member.
        SmtpMessage[] mails = await station.WaitFor(() => Task.FromResult(station.Smtp.ReceivedEmail), m => m.Length >= members);
        await Task.Delay(500);
        Assert.Equal(members, station.Smtp.ReceivedEmailCount);
        Assert.Equal(members, mails.Select(m => m.ToAddresses.Single().Address).Distinct().Count());
        foreach ((string to, string name, string street) in new[] { ("anna@voorbeeld.test", "Anna Jansen", "Schietbaan 4101"), ("bert@voorbeeld.test", "Bert Visser", "Schietbaan 4102") })
        {
            MimeMessage mail = MimeMessage.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(mails.Single(m => m.ToAddresses.Any(a => a.Address == to)).Data)));
            Assert.Contains("Contributie", mail.Subject);
            MimePart letter = mail.Attachments.OfType<MimePart>().Single();
            Assert.EndsWith(".pdf", letter.FileName);
            using MemoryStream pdf = new();
            letter.Content.DecodeTo(pdf);
            string text = PdfText(pdf.ToArray());
            Assert.Contains(name, text);
            Assert.Contains(street, text);
            Assert.Contains("€ 120,00", text);
        }
        Assert.Equal(0, await station.Db.GetTotalInQueue("MailboxQueue"));
    }

    /// <summary>The form fields' values and the number of images on the first page.</summary>
    private static (Dictionary<string, string> Fields, int Images) FilledForm(string file)
    {
        using PdfDocument document = PdfDocument.Open(file);
        Assert.True(document.TryGetForm(out UglyToad.PdfPig.AcroForms.AcroForm? form));
        return (form.Fields.OfType<UglyToad.PdfPig.AcroForms.Fields.AcroTextField>().ToDictionary(f => f.Information.PartialName, f => f.Value),
            document.GetPage(1).GetImages().Count());
    }

    private static readonly string Photo = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "raw_brivevio_marine_ar15.png")));

    [Fact]
    public async Task MembershipCard_FillsTheCardTemplate_WithTheMembersDetailsAndPhoto()
    {
        PdfResult result = await new PdfReports.MembershipCard().GenerateFromForm(new MembershipCardData
        {
            Surname = "Jansen", Membership_number = "4101", KNSA_number = "77123", Dob = "01-02-1980", Bloodtype = "A+",
            PermitNumber = "V-12", Date_of_membership = "01-01-2020", Date_of_trainee_membership = "01-07-2019", Date_of_issue = "13-12-2026", Member_foto = Photo,
        });

        Assert.True(result.Success);
        (Dictionary<string, string> fields, int images) = FilledForm(result.FileFolderPath!);
        Assert.Equal("Jansen", fields["Naam"]);
        Assert.Equal("4101", fields["Lid nr"]);
        Assert.Equal("77123", fields["KNSA nr"]);
        Assert.Equal("01-07-2019", fields["Dat Asp Lid"]);
        Assert.Equal(1, images);
    }

    [Fact]
    public async Task NewMemberChecklist_FillsTheChecklistTemplate()
    {
        PdfResult result = await new PdfReports.NewMemberChecklist().GenerateFromForm(new NewMemberChecklistDataModel { Surname = "Visser", MemberID = 4102, Member_foto = Photo });

        Assert.True(result.Success);
        (Dictionary<string, string> fields, int images) = FilledForm(result.FileFolderPath!);
        Assert.Equal("Visser", fields["Name"]);
        Assert.Equal("4102", fields["MemberID"]);
        Assert.Equal(1, images);
    }

    /// <summary>
    /// The checklist opens as the member page opens it: in the app's PDF viewer page, pushed on the
    /// window's navigation; the viewer bound to the page's document shows the checklist's page.
    /// </summary>
    [Fact]
    public async Task NewMemberChecklist_OpensInTheAppsPdfViewerPage()
    {
        PdfResult result = await new PdfReports.NewMemberChecklist().GenerateFromForm(new NewMemberChecklistDataModel { Surname = "Visser", MemberID = 4103, Member_foto = Photo });
        var page = station.Host.Invoke(() =>
        {
            var viewer = new Views.PdfViewerPage("Checklist nieuwe leden", "< Terug");
            viewer.LoadDocument(result.FileFolderPath!);
            return viewer;
        });
        await station.Host.Invoke(() => station.Host.Window!.Page!.Navigation.PushAsync(page));
        var pdfViewer = station.Host.Invoke(() => page.FindByName<Syncfusion.Maui.PdfViewer.SfPdfViewer>("PdfViewer"));

        int pages = await station.WaitFor(() => Task.FromResult(station.Host.Invoke(() => pdfViewer.PageCount)), count => count == 1);

        Assert.Equal(1, pages);
        Assert.Equal(result.FileFolderPath, station.Host.Invoke(() => ((ViewModels.PdfViewerPageViewModel)page.BindingContext).FileFolderPath));
    }

    [Fact]
    public async Task YearEndReport_ListsTheYearsSales_PerLineAndPerKindOfSale()
    {
        foreach ((string item, ReceiptItem.eItemType type, double price, int quantity) in new[] { ("Patronen 9mm", ReceiptItem.eItemType.ammunition, 0.35, 100), ("Schietkaart 25m", ReceiptItem.eItemType.targets, 1.5, 4), ("Koffie", ReceiptItem.eItemType.canteen_sales, 1.25, 2) })
            await station.Db.UpdateSalesDataHistory(new SalesDataHistory
            {
                RowGuid = Guid.NewGuid(), SalesDate = DateTime.Now, LineItemName = item, ItemType = type, PricePerItem = price, Quantity = quantity, TotalPrice = price * quantity,
            }, true);

        PdfResult result = await new PdfReports.FinancialYEReport().Generate();

        Assert.True(result.Success);
        string text = PdfText(File.ReadAllBytes(result.FileFolderPath!));
        static string Euro(double amount) => string.Format("€ {0:F2}", amount);
        Assert.Contains($"Munitieverkoop {Euro(35)} Kaartenverkoop {Euro(6)} Kantineverkoop {Euro(2.5)} Totale verkoop: {Euro(43.5)}", text);
        Assert.Contains($"Patronen 9mm {Euro(0.35)} 100 {Euro(35)}", text);
        Assert.Contains($"Koffie {Euro(1.25)} 2 {Euro(2.5)}", text);
    }

    [Fact]
    public async Task MailThatCannotBeSent_IsQueuedAgainWithItsRetryCounted()
    {
        await station.Db.PurgeAllFromQueue("MailboxQueue");
        // Nothing listens on the port of a stopped server.
        SimpleSmtpServer stopped = SimpleSmtpServer.Start(Configuration.Configure().WithRandomPort().Port);
        int closedPort = stopped.Configuration.Port;
        stopped.Stop();
        await station.SaveSmtpSettings(closedPort);

        await station.Db.AddToQueue(new MailboxQueue { Data = JsonConvert.SerializeObject(new QueueEmailMessageModel { To = ["c@voorbeeld.test"], Subject = "Kasmelding", Body = "x" }) });
        App.Engine.EmailService.ClearAllDelays();

        GetFirstFromQueueResponse queued = await station.WaitFor(() => QueueHelper.GetFirstFromQueue("MailboxQueue"), r => r.success && r.MailboxQueue.RetryCount > 0);
        Assert.Equal(1, queued.MailboxQueue.RetryCount);
        Assert.Equal("Kasmelding", queued.Message.Subject);
        Assert.Equal(1, await station.Db.GetTotalInQueue("MailboxQueue"));
        await station.Db.PurgeAllFromQueue("MailboxQueue");
    }

    [Fact]
    public async Task MemberExport_IsAWorkbookWithARowPerMember_InTheChosenColumns()
    {
        await station.SaveMember(4201, "Carla", "de Boer", "hoofdlid", "carla@voorbeeld.test");
        DynamicXlsGenerator generator = new();
        ObservableCollection<XlsReports.Models.ReportParameters> columns = new(generator.GetAllAvailableAttributes<MemberData>());
        foreach (var column in columns.Where(c => c.FieldName is "Lid_nr" or "Naam"))
            column.IsSelected = true;

        XlsxResult result = await generator.CreateReport(columns);

        Assert.True(result.Success);
        using XLWorkbook workbook = new(result.FileFolderPath);
        IXLWorksheet sheet = workbook.Worksheet(1);
        Assert.Equal(["Lid_nr", "Naam"], new[] { sheet.Cell("A1").GetString(), sheet.Cell("B1").GetString() });
        IXLRow row = sheet.RowsUsed().Single(r => r.Cell(1).GetString() == "4201");
        Assert.Equal("de Boer", row.Cell(2).GetString());
        Assert.Equal((await station.Db.GetAllMembers()).Count + 1, sheet.LastRowUsed()!.RowNumber());
    }

    [Fact]
    public async Task MemberExport_WithMoreThan26Columns_GoesOnPastColumnZ()
    {
        DynamicXlsGenerator generator = new();
        ObservableCollection<XlsReports.Models.ReportParameters> columns = new(generator.GetAllAvailableAttributes<MemberData>());
        foreach (var column in columns)
            column.IsSelected = true;

        XlsxResult result = await generator.CreateReport(columns);

        using XLWorkbook workbook = new(result.FileFolderPath);
        Assert.Equal(columns[26].FieldName, workbook.Worksheet(1).Cell("AA1").GetString());
    }

    [Fact]
    public async Task AttendanceOverview_CountsEachMembersVisitsThisYear_ForTheChosenCategory()
    {
        MemberCategories juniors = (await station.Db.SaveMemberCategories(new MemberCategories { RowGuid = Guid.NewGuid(), Name = "Junioren" }))!;
        ShooterDataModel member = await station.SaveMember(4401, "Eva", "Bos", "hoofdlid", "eva@voorbeeld.test");
        member.S_Lid = juniors.Name;
        await station.Db.SaveMember(member, false);
        await station.SaveMember(4402, "Frank", "Mol", "hoofdlid", "frank@voorbeeld.test");
        foreach (DateTime visit in new[] { DateTime.Now, DateTime.Now.AddMinutes(-5), new DateTime(DateTime.Now.Year - 1, 12, 31) })
            await station.Db.SaveAttendanceHistory(new AttendanceHistory { RowGuid = Guid.NewGuid(), MemberRowGuid = member.RowGuid, EntryDate = visit }, false);

        XlsxResult result = await XlsReports.OverviewAttendance.Generate(juniors.RowGuid);

        using XLWorkbook workbook = new(result.FileFolderPath);
        IXLWorksheet sheet = workbook.Worksheet(1);
        Assert.Equal(2, sheet.LastRowUsed()!.RowNumber());
        Assert.Equal(4401, sheet.Cell("A2").GetDouble());
        Assert.Equal(2, sheet.Cell("E2").GetDouble());
        Assert.Equal("eva@voorbeeld.test", sheet.Cell("F2").GetString());
    }

    [Fact]
    public async Task SytarexTag_IsPrintedOnTheBrotherLabelPrinter_WithTheMembersCode()
    {
        // The label template the club installs with P-touch Editor.
        string templates = Directory.CreateDirectory(Path.Combine(Engine.GetBrivevioPath, "PrinterTemplates", "Brother")).FullName;
        File.WriteAllText(Path.Combine(templates, "Sytarex.lbx"), "template");
        ShooterDataModel member = await station.SaveMember(4301, "Dirk", "Smit", "hoofdlid", "dirk@voorbeeld.test");
        SytarexTypes type = await station.Db.SaveSytarexTypes(new SytarexTypes { RowGuid = Guid.NewGuid(), Name = "Pistool 25m", Description = "Pistool" });
        int printed = bpac.Printer.Printed.Count;

        await App.Engine.InitializeLabelPrinter();
        await App.Engine.Print(new SytarexResults { RowGuid = Guid.NewGuid(), MemberRowGuid = member.RowGuid, SytarexTypeRowGuid = type.RowGuid, Result = "278" });

        bpac.PrintedLabel label = Assert.Single(bpac.Printer.Printed.Skip(printed));
        Assert.EndsWith(Path.Combine("Brother", "Sytarex.lbx"), label.Template);
        Assert.Equal(member.RowGuid.ToString(), label.Objects["code"]);
    }

    /// <summary>The network state the platform reports: the test's own, taken away again afterwards.</summary>
    private sealed class Network(NetworkAccess access) : IConnectivity
    {
        public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.Ethernet];
        public NetworkAccess NetworkAccess => access;
        public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
    }

    private static readonly MethodInfo SetConnectivity = typeof(Connectivity).GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static)!;

    /// <summary>The engine's connectivity check, which its start runs, on the given network state.</summary>
    private static void CheckConnectivity(NetworkAccess access)
    {
        IConnectivity platform = Connectivity.Current;
        SetConnectivity.Invoke(null, [new Network(access)]);
        typeof(Engine).GetMethod("VerifyInternetConnectivity", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(App.Engine, null);
        SetConnectivity.Invoke(null, [platform]);
    }

    [Fact]
    public async Task IdealPayment_StaysOpen_UntilThePayerPays()
    {
        CheckConnectivity(NetworkAccess.Internet);
        using MollieIDeal ideal = new();
        List<MollieIDealEventArgs> events = [];
        ideal.PaymentStatusChanged += (_, e) => { lock (events) events.Add(e); };

        MollieIDealResponse response = await ideal.Create(12.50m, "Kantine", "https://voorbeeld.test/betaald");

        Assert.True(response.iDealLinkValid);
        await Task.Delay(1200);
        lock (events)
        {
            Assert.NotEmpty(events);
            Assert.All(events, e => Assert.Equal(EnumPaymentStatus.open, e.Status));
        }

        PaymentClient.SetStatus(response.iDealLink.Split('/').Last(), "paid");
        MollieIDealEventArgs last = await station.WaitFor(() => { lock (events) return Task.FromResult(events.Last()); }, e => e.Status == EnumPaymentStatus.paid, 5);
        Assert.True(last.PaymentCompleted);
    }

    [Fact]
    public async Task IdealPayment_IsNotCreated_Offline()
    {
        CheckConnectivity(NetworkAccess.None);
        using MollieIDeal ideal = new();

        MollieIDealResponse response = await ideal.Create(5m, "Kantine", "");

        Assert.False(response.iDealLinkValid);
        Assert.Empty(response.iDealLink);
    }

    /// <summary>Books a sales line of today as the checkout does.</summary>
    private Task<SalesData> Sell(string item, ReceiptItem.eItemType type, EnumPaymentType payment, double price, int quantity, string metaData = "") =>
        station.Db.SaveSalesData(new SalesData { LineItemName = item, ItemType = type, PaymentType = payment, PricePerItem = price, Quantity = quantity, TotalPrice = price * quantity, MetaData = metaData, CreatedDate = DateTime.Now }, false);

    /// <summary>A report page set built as the engine's end of day builds it (a MultiPageReport saved under a name and the day).</summary>
    private static async Task<string> Report(string name, Func<Syncfusion.Pdf.PdfDocument, Task> add)
    {
        PdfReports.MultiPageReport report = new();
        await add(report.Document);
        PdfResult result = await report.SaveDocument(name, DateTime.Today);
        Assert.True(result.Success);
        return PdfText(File.ReadAllBytes(result.FileFolderPath!));
    }

    [Fact]
    public async Task CanteenSalesReport_ListsTheDaysCanteenSales_AndKeepsTheDaysCashForTheNextReport()
    {
        await Sell("Koffie", ReceiptItem.eItemType.canteen_sales, EnumPaymentType.cash, 1.25, 2);
        await Sell("Tosti", ReceiptItem.eItemType.canteen_sales, EnumPaymentType.credit, 3, 1);
        await Sell("Patronen 9mm", ReceiptItem.eItemType.ammunition, EnumPaymentType.cash, 0.35, 50);
        await Sell("!!Kas correctie!!", ReceiptItem.eItemType.not_selected, EnumPaymentType.cash, -20, 1);

        string first = await Report("CanteenChecklist", document => new PdfReports.CanteenSalesReport().GenerateFromForm(document, DateTime.Today));
        string second = await Report("CanteenChecklist", document => new PdfReports.CanteenSalesReport().GenerateFromForm(document, DateTime.Today));

        Assert.Contains($"Koffie 2 {1.25:F2} {2.5:F2}", first);
        Assert.Contains($"Tosti 1 {3:F2} {3:F2}", first);
        Assert.DoesNotContain("Patronen", first);
        Assert.Contains($"cash (Kas correctie): {-20:F2} Save amount: {20:F2}", first);
        Assert.Contains($"Kassa geldlade: {0:F2}", first);
        // The balances the first report stored are the ones the next report of the day shows.
        Assert.Equal(2.5, await station.Db.GetBalance(Shared.Extensions.CALCULATED_CASH, DateTime.Today, Shared.VatRate.Geen));
        Assert.Contains($"Kassa geldlade: {2.5:F2}", second);
        Assert.Contains($"Geld in kluis: {3:F2}", second);
    }

    /// <summary>
    /// A day with so many canteen items sold that their summary does not fit below the report's
    /// headers: the summary starts on a new page, and the cash overview follows below it there,
    /// not over it.
    /// </summary>
    [Fact]
    public async Task CanteenSalesReport_WithASummaryMovedToANewPage_DrawsTheCashOverviewBelowIt()
    {
        DateTime day = DateTime.Today.AddYears(-3);
        for (int i = 1; i <= 48; i++)
        {
            CanteenItems item = new() { RowGuid = Guid.NewGuid(), Name = $"Snack{i:D2}", SalesPrice = 1, PricePerItem = 1 };
            await station.Db.Connection.InsertAsync(item);
            await station.Db.Connection.InsertAsync(new SalesData { RowGuid = Guid.NewGuid(), LineItemName = item.Name, ItemType = ReceiptItem.eItemType.canteen_sales, PaymentType = EnumPaymentType.cash, PricePerItem = 1, Quantity = 1, TotalPrice = 1, MetaData = $"{{\"ItemGuid\":\"{item.RowGuid}\"}}", LastChangeDate = day.AddHours(12) });
        }

        PdfReports.MultiPageReport report = new();
        await new PdfReports.CanteenSalesReport().GenerateFromForm(report.Document, day);
        PdfResult result = await report.SaveDocument("CanteenChecklist", day);
        // The report stores the balances of the day it was made on; put back those of a day without sales.
        await new PdfReports.CanteenSalesReport().SaveSales([]);

        using PdfDocument document = PdfDocument.Open(result.FileFolderPath!);
        UglyToad.PdfPig.Content.Page page = document.GetPages().Single(p => p.GetWords().Any(w => w.Text == "geldlade:"));
        double cashTop = page.GetWords().Single(w => w.Text == "geldlade:").BoundingBox.Top;
        Assert.All(page.GetWords().Where(w => w.Text.StartsWith("Snack")), w => Assert.True(w.BoundingBox.Bottom >= cashTop, $"{w.Text} is drawn under the cash overview"));
    }

    [Fact]
    public void CanteenSales_SplitsTheVatPerRate_AndTellsCashFromOtherPayments()
    {
        List<CanteenSalesModel> sales =
        [
            new() { Name = "Bier", Quantity = 2, Price = 3.025, Total = 6.05, PaymentType = EnumPaymentType.cash, Vat = Shared.VatRate.Hoog },
            new() { Name = "Tosti", Quantity = 1, Price = 3.27, Total = 3.27, PaymentType = EnumPaymentType.credit, Vat = Shared.VatRate.Laag },
            new() { Name = "Retour", Quantity = 1, Price = -2, Total = -2, PaymentType = EnumPaymentType.cash, Vat = Shared.VatRate.Hoog },
        ];

        Assert.Equal(0.70, CanteenSales.VaultBalanceHigh(sales), 2);
        Assert.Equal(3.35, CanteenSales.FreeVatHigh(sales), 2);
        Assert.Equal(0.27, CanteenSales.VaultBalanceLow(sales), 2);
        Assert.Equal(3.00, CanteenSales.FreeVatLow(sales), 2);
        Assert.Equal(6.05, CanteenSales.CashInlay(sales), 2);
        Assert.Equal(2.00, CanteenSales.CashReturned(sales), 2);
        Assert.Equal(3.27, CanteenSales.WithdrawalBalance(sales), 2);
    }

    /// <summary>A caliber with one ammunition of it in stock, as the gun cage's stock screens store them.</summary>
    private async Task<Ammunition> Ammunition(string caliber, string description, int stock)
    {
        Caliber saved = new() { RowGuid = Guid.NewGuid(), Name = caliber };
        await station.Db.Connection.InsertAsync(saved);
        Ammunition ammunition = new() { RowGuid = Guid.NewGuid(), Description = description, CaliberRowGuid = saved.RowGuid, Amount = stock };
        await station.Db.Connection.InsertAsync(ammunition);
        return ammunition;
    }

    private static string Money(double amount) => (string)new Converters.CurrencyToDouble().Convert(amount, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture)!;

    [Fact]
    public async Task GunCageSalesReport_TotalsTheDaysSalesPerAmmunition_ByPaymentType()
    {
        Ammunition ammunition = await Ammunition("7.62x39", "Sellier 7.62", 480);
        await Sell("Sellier 7.62", ReceiptItem.eItemType.ammunition, EnumPaymentType.cash, 0.5, 20, $"[{{\"AmmunitionRowGuid\":\"{ammunition.RowGuid}\"}}]");
        await Sell("Sellier 7.62", ReceiptItem.eItemType.ammunition, EnumPaymentType.ideal, 0.5, 30, $"[{{\"AmmunitionRowGuid\":\"{ammunition.RowGuid}\"}}]");

        string text = await Report("GunCagePortait", document => new PdfReports.GunCageSalesReport().GenerateFromForm(document, DateTime.Today));

        Assert.Contains($"VERKOOPLIJST MUNITIE EN SCHIJVEN DD: {DateTime.Today:dd-MM-yyyy}", text);
        Assert.Contains($"Sellier 7.62 50 {Money(15)} {Money(10)} 480", text);
    }

    [Fact]
    public async Task AmmunitionSalesReport_PutsEachSaleUnderItsCaliber_AndEndsWithTheVaultStock()
    {
        Ammunition ammunition = await Ammunition(".357 Magnum", "Magtech .357", 200);
        ShooterDataModel member = await station.SaveMember(4711, "Kees", "Schutter", "Lid", "kees@example.org");
        await station.Db.SaveSalesData(new SalesData { LineItemName = "Magtech .357", ItemType = ReceiptItem.eItemType.ammunition, PaymentType = EnumPaymentType.cash, Quantity = 25, MemberRowGuid = member.RowGuid, MetaData = ammunition.RowGuid.ToString() }, false);

        string text = await Report("GunCageSalesReportLandscape", document => new PdfReports.AmmunitionSalesReport().GenerateFromForm(document, DateTime.Today));

        Assert.Contains($"Verkoop munitie Schietvereniging Voorbeeld -- Datum: {DateTime.Today:dd-MM-yyyy}", text);
        Assert.Contains(".357 Magnum", text);
        Assert.Contains("Kees Schutter", text);
        Assert.Matches(@"Kluisvoorraad( 0)* 200", text);
    }

    [Fact]
    public async Task WeaponsHandoutOverviewReport_ListsTheDaysHandouts_HandInsAndWeaponsToClean()
    {
        ShooterDataModel member = await station.SaveMember(5150, "Anna", "Wapens", "Lid", "anna@example.org");
        Weapons weapon = new() { RowGuid = Guid.NewGuid(), Name = "Glock", WeaponModel = "17", SerialNumber = "GL-0017" };
        await station.Db.Connection.InsertAsync(weapon);
        await station.Db.Connection.InsertAsync(new WeaponsHandoutHistory { RowGuid = Guid.NewGuid(), MemberRowGuid = member.RowGuid, WeaponsRowGuid = weapon.RowGuid, HandoutDate = DateTime.Today.AddHours(10), HandinDate = DateTime.Today.AddHours(12) });

        string text = await Report("GunCagePortait", document => new PdfReports.WeaponsHandoutOverviewReport().GenerateFromForm(document, DateTime.Today));

        Assert.Contains($"Wapenuitgiftelijst DD: {DateTime.Today:dd-MM-yyyy}", text);
        string line = $"5150 Anna Wapens Glock 17 GL-0017 {DateTime.Today:dd-MM-yyyy}";
        Assert.Contains($"Wapens van de vereniging Lid nr. Naam lid Wapen Nummer Datum uit Tot {line}", text);
        Assert.Contains($"Door leden ingenomen Lid nr. Naam lid Wapen Nummer Datum in Tot {line}", text);
        Assert.Contains($"Onderhoud {line}", text);
    }

    [Fact]
    public async Task PistolRangeReport_CountsTheDaysShootersPerCaliberTypeAndRange()
    {
        WeaponTypes pistol = new() { RowGuid = Guid.NewGuid(), Name = "Pistool" };
        CaliberTypes caliber = new() { RowGuid = Guid.NewGuid(), Name = "Groot kaliber" };
        await station.Db.Connection.InsertAsync(pistol);
        await station.Db.Connection.InsertAsync(caliber);
        foreach (EnumRangeType range in new[] { EnumRangeType.Handgun, EnumRangeType.Handgun, EnumRangeType.Rifle25Mtr })
            await station.Db.Connection.InsertAsync(new AttendanceHistory { RowGuid = Guid.NewGuid(), EntryDate = DateTime.Now, RangeType = range, CaliberTypeRowGuid = caliber.RowGuid, WeaponTypeRowGuid = pistol.RowGuid });

        string text = await Report("PistolRangePortrait", document => new PdfReports.PistolRangeReport(DateTime.Today).GenerateFromForm(document, DateTime.Today));

        Assert.Contains($"BAANGEBRUIK DD: {DateTime.Today:dd-MM-yyyy} Kaliber Handgun Rifle Rifle25Mtr Groot kaliber 2 0 1", text);
    }

    [Fact]
    public async Task TillStartAmounts_ComeFromTheSystemsStartBookings_OfTheDayAndOfTheLastDayBefore()
    {
        async Task Book(string line, double amount, DateTime when) =>
            await station.Db.Connection.InsertAsync(new SalesData { RowGuid = Guid.NewGuid(), MemberRowGuid = station.Db.SystemRowGuid, LineItemName = line, TotalPrice = amount, LastChangeDate = when });
        DateTime day = DateTime.Today.AddYears(-1);
        await Book("Start - contant in kas", 150, day.AddDays(-3).AddHours(9));
        await Book("Start - contant in kas", 175, day.AddDays(-1).AddHours(9));
        await Book("Start - contant in kas", 180, day.AddHours(9));
        await Book("!!Kas correctie (begin dag)!!", -4.5, day.AddHours(10));

        Assert.Equal(180, await station.Db.GetSalesDataStartAmount(day));
        Assert.Equal(175, await station.Db.GetStartAmountPreviousReport(day));
        Assert.Equal(-4.5, await station.Db.CashCorrection(day));
    }

    [Fact]
    public async Task ShotRegister_ListsTheDaysShooters_AndTheGuestsAMemberBrought()
    {
        ShooterDataModel alone = await station.SaveMember(6001, "Piet", "Alleen", "Lid", "piet@example.org");
        ShooterDataModel host = await station.SaveMember(6002, "Joke", "Gastvrij", "Lid", "joke@example.org");
        foreach (ShooterDataModel member in new[] { alone, host })
            await station.Db.Connection.InsertAsync(new AttendanceHistory { RowGuid = Guid.NewGuid(), MemberRowGuid = member.RowGuid, EntryDate = DateTime.Now, RangeType = EnumRangeType.Handgun });
        await station.Db.Connection.InsertAsync(new IntroduceeRegister { RowGuid = Guid.NewGuid(), MemberRowGuid = host.RowGuid, EntryDate = DateTime.Now, SurName = "Bezoeker", Initials = "K.", IdType = "Paspoort", IdNumber = "NX1234567" });

        string text = await Report("GunCagePortait", document => new PdfReports.ShotRegister().GenerateFromForm(document, DateTime.Today));

        Assert.Contains("SCHIETREGISTER", text);
        Assert.Contains("6001 Piet Alleen", text);
        Assert.Contains("6002 Joke Gastvrij", text);
        Assert.Contains("1 Bezoeker K. Paspoort NX1234567", text);
    }
}
