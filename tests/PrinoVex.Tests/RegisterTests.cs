using Microsoft.Extensions.Logging.Abstractions;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using TrainingMenu = PrinoVex.TrainingRegister.Controls.MenuControl;

namespace PrinoVex.Tests;

/// <summary>
/// The training register (menu and the counts it shows), SYTAREX, weapons management, finance and
/// settings, through the controls and the database methods their screens call. The database
/// broadcasts its changes through the app engine, which needs the log factory App sets: so these
/// run with the start.
/// </summary>
[Collection(nameof(StartTests))]
public sealed class RegisterTests : IAsyncLifetime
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
