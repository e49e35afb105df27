using System.Reflection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Maui.Devices;
using PrinoVex.Core;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.FinancialManagement;
using PrinoVex.Host;
using PrinoVex.Models;
using PrinoVex.Settings.Controls;
using PrinoVex.Settings.Controls.Models;
using TrainingMenu = PrinoVex.TrainingRegister.Controls.MenuControl;

namespace PrinoVex.Tests;

/// <summary>
/// The training register (menu and the counts it shows), SYTAREX, weapons management, finance and
/// settings, through the controls and the database methods their screens call. The database
/// broadcasts its changes through the app engine, which needs the log factory App sets: so these
/// run with the start.
/// </summary>
[Collection(nameof(StartTests))]
public sealed partial class RegisterTests : IAsyncLifetime
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "PrinoVexRegister-" + Guid.NewGuid());
    private DatabaseEngine _db = null!;

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(_folder);
        if (App.Engine.LogFactory is null) App.Engine.SetLogFactory(NullLoggerFactory.Instance);
        _db = new DatabaseEngine(Path.Combine(_folder, "BrivevioAdmin.db3"), App.Engine.DatabasePassword);
        await _db.StartDatabase();
        await _db.CreateAdministrationData();
    }

    public Task DisposeAsync()
    {
        _db.Dispose();
        Directory.Delete(_folder, true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Settings: switching range-usage reporting on in its control stores the setting and applies
    /// it to the engine, and it stays on.
    /// </summary>
    [Fact]
    public async Task ReportTypeControl_SwitchesRangeUsageReportingOn()
    {
        bool before = App.Engine.ReportRangeUsage;
        using var database = UseAsEngineDatabase();
        using var host = new HostPlatform(DevicePlatform.WinUI);
        host.Start();
        var control = host.Invoke(() => new ReportTypeControl());
        try
        {
            host.Invoke(() => control.ReportRangeUsage = true);

            await Until(async () => (await _db.LoadSetting("ReportRangeUsage")).Value == "1" && App.Engine.ReportRangeUsage);
            await Task.Delay(200);
            Assert.Equal("1", (await _db.LoadSetting("ReportRangeUsage")).Value);
            Assert.True(App.Engine.ReportRangeUsage && host.Invoke(() => control.ReportRangeUsage));
        }
        finally
        {
            control.Dispose();
            App.Engine.SetReportRangeUsage(before);
        }
    }

    private async Task SaveSale(string line, ReceiptItem.eItemType itemType, double total, Guid member) =>
        await _db.UpdateSalesDataHistory(new SalesDataHistory { RowGuid = Guid.NewGuid(), LineItemName = line, ItemType = itemType, Quantity = 1, PricePerItem = total, TotalPrice = total, MemberRowGuid = member, SalesDate = DateTime.Now }, false);

    /// <summary>
    /// Finance: the year-end report from the finance page the login page opens (its route): the
    /// menu's report item writes the sales history as CSV (the data folder is the user's
    /// Documents, here a temporary one).
    /// </summary>
    [Fact]
    public async Task FinancePage_YearEndReport_WritesSalesCsv()
    {
        await SaveSale("Koffie", ReceiptItem.eItemType.canteen_sales, 2.50, Guid.NewGuid());
        using var database = UseAsEngineDatabase();
        using var host = new HostPlatform(DevicePlatform.WinUI);
        Window window = host.Start();
        await host.Invoke(() => Views.Routing.GoToAsync("FinancialManagementPage"));
        var page = Assert.IsType<FinancePage>(host.Invoke(() => ((NavigationPage)window.Page!).CurrentPage));
        string? home = Environment.GetEnvironmentVariable("HOME");
        Environment.SetEnvironmentVariable("HOME", Directory.CreateDirectory(Path.Combine(_folder, "home", "Documents")).Parent!.FullName);
        try
        {
            host.Invoke(() => { page.FindByName<FinancialManagement.Controls.MenuControl>("MenuCtrl").FindByName<Button>("Button_YE_Report").SendClicked(); return true; });

            string csv = Path.Combine(Engine.GetXlsPath, "year_end_report.csv");
            await Until(() => Task.FromResult(File.Exists(csv) && File.ReadAllText(csv).Contains("Koffie")));
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", home);
        }
    }

    /// <summary>
    /// Settings: the club details saved from their form go to Settings.json and to the engine's
    /// club settings at once (the data folder is the user's Documents, here a temporary one).
    /// </summary>
    [Fact]
    public async Task ClubDetails_Apply_SavesFileAndEngineSettings()
    {
        string engineSettings = Newtonsoft.Json.JsonConvert.SerializeObject(App.Engine.ClubSettings);
        using var host = new HostPlatform(DevicePlatform.WinUI);
        host.Start();
        string? home = Environment.GetEnvironmentVariable("HOME");
        Environment.SetEnvironmentVariable("HOME", Directory.CreateDirectory(Path.Combine(_folder, "home", "Documents", "Brivevio")).Parent!.Parent!.FullName);
        try
        {
            var control = host.Invoke(() => new ClubDetailsControl());
            host.Invoke(() =>
            {
                control.FindByName<Entry>("entryAddress").Text = "Baanweg 1";
                control.FindByName<Entry>("entryCity").Text = "Schietdorp";
                control.FindByName<Button>("ButtonApply").SendClicked();
                return true;
            });

            string file = Path.Combine(Engine.GetBrivevioPath, "Settings.json");
            await Until(() => Task.FromResult(File.Exists(file) && File.ReadAllText(file).Contains("Baanweg 1")));
            Assert.Equal(("Baanweg 1", "Schietdorp"), (App.Engine.ClubSettings.Address, App.Engine.ClubSettings.City));
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", home);
            Newtonsoft.Json.JsonConvert.PopulateObject(engineSettings, App.Engine.ClubSettings);
        }
    }

    /// <summary>
    /// Settings: a member's user tags as the assignment control loads and saves them: one tag per
    /// tag type, and a tag switched on stays on when the member is loaded again.
    /// </summary>
    [Fact]
    public async Task UserTags_AssignedToMember_AreSavedOncePerType()
    {
        ShooterDataModel member = (await _db.SaveMember(new ShooterDataModel { Lid_NR = 4400, Name = "Mulder", RowGuid = Guid.NewGuid() }, false))!;
        await _db.SaveUserTagTypes(new UserTagTypes { RowGuid = Guid.NewGuid(), Abbreviation = "KNSA", DisplayOrder = 1 });
        await _db.SaveUserTagTypes(new UserTagTypes { RowGuid = Guid.NewGuid(), Abbreviation = "WM", DisplayOrder = 2 });
        using var database = UseAsEngineDatabase();

        UserTagModel tags = await UserTagModel.Create(member.RowGuid);
        Assert.Equal(["KNSA", "WM"], tags.UserTags.Select(tag => tag.Abbreviation));
        Assert.DoesNotContain(tags.UserTags, tag => tag.IsSelected);
        tags.UserTags.First(tag => tag.Abbreviation == "KNSA").IsSelected = true;
        await tags.Save();

        UserTagModel reloaded = await UserTagModel.Create(member.RowGuid);
        Assert.Equal(["KNSA"], reloaded.UserTags.Where(tag => tag.IsSelected).Select(tag => tag.Abbreviation));
        Assert.Equal(2, reloaded.UserTags.Count);
    }

    /// <summary>
    /// Settings: the Mollie settings applied from their panel are stored and read again by the
    /// engine (the production key and the success page it pays with).
    /// </summary>
    [Fact]
    public async Task MollieSettings_Apply_StoredAndLoadedByEngine()
    {
        using var database = UseAsEngineDatabase();
        using var host = new HostPlatform(DevicePlatform.WinUI);
        var control = host.Invoke(() => new MollieSettingsControl());
        host.Invoke(() =>
        {
            control.FindByName<Entry>("entryMollieKeyProduction").Text = "live_123";
            control.FindByName<Entry>("entryMollieWebSuccess").Text = "https://club.example/betaald";
            control.FindByName<CheckBox>("checkboxMollieActivated").IsChecked = true;
            control.FindByName<Button>("ButtonApply").SendClicked();
            return true;
        });

        await Until(() => Task.FromResult(App.Engine.MollieKey == "live_123"));
        Assert.Equal("https://club.example/betaald", App.Engine.MollieWebSuccess);
        Assert.Equal("1", (await _db.LoadSetting("MollieActivated")).Value);
    }

    /// <summary>The engine works on this test's database until the result is disposed.</summary>
    private IDisposable UseAsEngineDatabase()
    {
        FieldInfo database = typeof(Engine).GetField("_Database", BindingFlags.NonPublic | BindingFlags.Instance)!;
        object? engineDatabase = database.GetValue(App.Engine);
        database.SetValue(App.Engine, _db);
        return new Restore(() => database.SetValue(App.Engine, engineDatabase));
    }

    private sealed class Restore(Action restore) : IDisposable
    {
        public void Dispose() => restore();
    }

    private static async Task Until(Func<Task<bool>> condition)
    {
        for (int i = 0; i < 100 && !await condition(); i++)
            await Task.Delay(50);
        Assert.True(await condition());
    }

    /// <summary>
    /// The training register menu: its member login raises the login item to the screen that
    /// hosts it, and the item the screen marks is the one highlighted button.
    /// </summary>
    [Fact]
    public void TrainingMenu_MemberLogin_RaisesItem_AndHighlightsOneButton()
    {
        var menu = new TrainingMenu();
        var raised = new List<EnumTrainingMenuItems>();
        menu.OnMenuClickded += (_, item) => raised.Add(item);

        menu.MemberLogin();
        menu.MenuItemHighlight = EnumTrainingMenuItems.handout_weapon;

        Assert.Equal([EnumTrainingMenuItems.member_login], raised);
        Color highlighted = menu.FindByName<Button>("ButtonHandoutWeapon").BackgroundColor;
        Assert.NotEqual(highlighted, menu.FindByName<Button>("ButtonMemberLogin").BackgroundColor);

        menu.MenuItemHighlight = EnumTrainingMenuItems.member_login;
        Assert.Equal(highlighted, menu.FindByName<Button>("ButtonMemberLogin").BackgroundColor);
        Assert.NotEqual(highlighted, menu.FindByName<Button>("ButtonHandoutWeapon").BackgroundColor);
    }

    /// <summary>
    /// The members signed in that the register shows: today's attendance still signed in; one
    /// signed out and one from yesterday are not counted.
    /// </summary>
    [Fact]
    public async Task AttendanceCount_CountsOnlyTodaysSignedIn()
    {
        Guid signedIn = (await _db.GetAttendanceStatusTypeByName("Aangemeld")).RowGuid;
        Guid signedOut = (await _db.GetAttendanceStatusTypeByName("Afgemeld")).RowGuid;
        await _db.SaveAttendance(new Attendance { MemberRowGuid = Guid.NewGuid(), EntryDate = DateTime.Now, StatusTypeRowGuid = signedIn });
        Attendance leaving = await _db.SaveAttendance(new Attendance { MemberRowGuid = Guid.NewGuid(), EntryDate = DateTime.Now, StatusTypeRowGuid = signedIn });
        await _db.SaveAttendance(new Attendance { MemberRowGuid = Guid.NewGuid(), EntryDate = DateTime.Now.AddDays(-1), StatusTypeRowGuid = signedIn });
        Assert.Equal(2, await _db.GetAttendanceCount());

        leaving.ExitDate = DateTime.Now;
        leaving.StatusTypeRowGuid = signedOut;
        await _db.SaveAttendance(leaving);

        Assert.Equal(1, await _db.GetAttendanceCount());
    }

    /// <summary>
    /// The club weapons the menu shows as handed out: those not available.
    /// </summary>
    [Fact]
    public async Task WeaponsCount_CountsWeaponsOnLoan()
    {
        await _db.SaveWeapon(new Weapons { Name = "Glock 17", Available = true }, false);
        await _db.SaveWeapon(new Weapons { Name = "CZ 75", Available = false }, false);
        await _db.SaveWeapon(new Weapons { Name = "Walther GSP", Available = false }, false);

        Assert.Equal(2, await _db.GetWeaponsCount(false));
        Assert.Equal(1, await _db.GetWeaponsCount(true));
    }
}
