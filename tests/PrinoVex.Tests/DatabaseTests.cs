using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Send.Models;
using SQLite;

namespace PrinoVex.Tests;

/// <summary>
/// The database jobs on a file in a temporary folder, through DatabaseEngine as the app engine
/// opens it (file and key) and starts it. The database broadcasts its changes through the app
/// engine's message queue, which needs the log factory App sets: so these run with the start.
/// </summary>
[Collection(nameof(StartTests))]
public sealed class DatabaseTests : IAsyncLifetime
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "PrinoVexDb-" + Guid.NewGuid());
    private DatabaseEngine _db = null!;

    private string DbFile => Path.Combine(_folder, "BrivevioAdmin.db3");

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(_folder);
        if (App.Engine.LogFactory is null) App.Engine.SetLogFactory(NullLoggerFactory.Instance);
        _db = new DatabaseEngine(DbFile, App.Engine.DatabasePassword);
        await _db.StartDatabase();
        await _db.CreateAdministrationData();
    }

    public Task DisposeAsync()
    {
        _db.Dispose();
        Directory.Delete(_folder, true);
        return Task.CompletedTask;
    }

    private async Task<ShooterDataModel> SaveMember(int number, string name) =>
        (await _db.SaveMember(new ShooterDataModel { Lid_NR = number, Name = name, RowGuid = Guid.NewGuid() }, false))!;

    [Fact]
    public async Task Member_IsSaved_ReadBack_AndUpdated()
    {
        ShooterDataModel saved = await SaveMember(1234, "Jansen");

        Assert.Equal("Jansen", (await _db.GetMemberDataByMemberID(1234)).Name);
        Assert.Equal(1234, (await _db.GetMemberDataByMemberGuid(saved.RowGuid)).Lid_NR);

        saved.Name = "Jansen-de Vries";
        await _db.SaveMember(saved, false);
        Assert.Equal("Jansen-de Vries", (await _db.GetMemberDataByMemberID(1234)).Name);
        Assert.Equal(Guid.Empty, (await _db.GetMemberDataByMemberID(9999)).RowGuid);
    }

    [Fact]
    public async Task Attendance_SignIn_ThenSignOut()
    {
        ShooterDataModel member = await SaveMember(2001, "Bakker");
        Guid signedIn = (await _db.GetAttendanceStatusTypeByName(DatabaseEngine.constAangemeld)).RowGuid;
        Guid signedOut = (await _db.GetAttendanceStatusTypeByName(DatabaseEngine.constAfgemeld)).RowGuid;
        Assert.NotEqual(Guid.Empty, signedIn);
        Assert.False(await _db.IsAttendanceRegistered(member.RowGuid, DateTime.Now.Date));

        Attendance first = await _db.SaveAttendance(new Attendance { MemberRowGuid = member.RowGuid, EntryDate = DateTime.Now, StatusTypeRowGuid = signedIn });
        Assert.NotEqual(0, first.ID);
        Assert.True(await _db.IsAttendanceRegistered(member.RowGuid, DateTime.Now.Date));
        Assert.Equal(DatabaseEngine.constAangemeld, await _db.GetAttendanceStatus(first));

        Attendance open = (await _db.GetAttendanceByMemberRowGuid(member.RowGuid, DateTime.Now.Date, signedIn))!;
        open.ExitDate = DateTime.Now;
        open.StatusTypeRowGuid = signedOut;
        Assert.NotEqual(0, (await _db.SaveAttendance(open)).ID);

        Assert.Null(await _db.GetAttendanceByMemberRowGuid(member.RowGuid, DateTime.Now.Date, signedIn));
        Assert.Equal(DatabaseEngine.constAfgemeld, await _db.GetAttendanceStatus(await _db.GetAttendanceByMemberGuid(member.RowGuid, DateTime.Now.Date)));
    }

    [Fact]
    public async Task Sales_AreTotalledPerPaymentType_WithoutSystemLines()
    {
        ShooterDataModel member = await SaveMember(3001, "De Boer");
        SalesData Sale(EnumPaymentType type, double total, Guid who) =>
            new() { MemberRowGuid = who, LineItemName = "Koffie", Quantity = 1, PricePerItem = total, TotalPrice = total, PaymentType = type };

        await _db.SaveSalesData(Sale(EnumPaymentType.cash, 10.0, member.RowGuid), false);
        await _db.SaveSalesData(Sale(EnumPaymentType.cash, 5.5, member.RowGuid), false);
        await _db.SaveSalesData(Sale(EnumPaymentType.ideal, 7.5, member.RowGuid), false);
        await _db.SaveSalesData(Sale(EnumPaymentType.cash, 100.0, _db.SystemRowGuid), false);

        Assert.Equal(15.5, await _db.GetSalesAmountByType(EnumPaymentType.cash), 3);
        Assert.Equal(7.5, await _db.GetSalesAmountByType(EnumPaymentType.ideal), 3);
        Assert.Equal(0.0, await _db.GetSalesAmountByType(EnumPaymentType.credit), 3);
    }

    [Fact]
    public async Task Wallet_ChangedHere_IsHandedToTheEngine()
    {
        Wallet wallet = await _db.SaveWallet(new Wallet { MemberRowGuid = Guid.NewGuid(), Balance = 10 }, false);
        var heard = new List<double>();
        Core.Engine.WalletChanged listener = (_, changed) => { if (changed.RowGuid == wallet.RowGuid) heard.Add(changed.Balance); };
        App.Engine.OnWalletChanged += listener;
        wallet.Balance = 4;
        await _db.SaveWallet(wallet, false);
        App.Engine.OnWalletChanged -= listener;

        Assert.Equal([4.0], heard);
    }

    [Fact]
    public async Task Weapon_HandedOut_ThenHandedIn()
    {
        ShooterDataModel member = await SaveMember(4001, "Visser");
        Weapons weapon = new() { Name = "Clubpistool", Available = true, Status = "Beschikbaar", RowGuid = Guid.NewGuid() };
        Assert.Equal(SaveWeaponResponse.eSaveStatus.new_registration, (await _db.SaveWeapon(weapon)).Status);

        var handout = await _db.SaveWeaponHandoutHistory(new WeaponsHandoutHistory { WeaponsRowGuid = weapon.RowGuid, MemberRowGuid = member.RowGuid, HandoutDate = DateTime.Now });
        Assert.Equal(SaveWeaponHandoutHistoryResponse.eSaveStatus.new_registration, handout.Status);
        weapon.Available = false;
        weapon.MemberRowGuid = member.RowGuid;
        weapon.WeaponsHandoutHistoryRowGuid = handout.WeaponHandout.RowGuid;
        Assert.Equal(SaveWeaponResponse.eSaveStatus.updated, (await _db.SaveWeapon(weapon)).Status);
        Assert.True(await _db.HasLoanedWeapon(member.RowGuid));
        Assert.Single(await _db.GetWeaponByMember(member.RowGuid));

        WeaponsHandoutHistory open = await _db.GetWeaponHandoutHistoryByWeaponRowGuid(weapon.RowGuid);
        Assert.Equal(handout.WeaponHandout.RowGuid, open.RowGuid);
        open.HandinDate = DateTime.Now;
        Assert.Equal(SaveWeaponHandoutHistoryResponse.eSaveStatus.updated, (await _db.SaveWeaponHandoutHistory(open)).Status);
        weapon.Available = true;
        weapon.MemberRowGuid = Guid.Empty;
        await _db.SaveWeapon(weapon);

        Assert.False(await _db.HasLoanedWeapon(member.RowGuid));
        Assert.Equal(Guid.Empty, (await _db.GetWeaponHandoutHistoryByWeaponRowGuid(weapon.RowGuid)).RowGuid);
        Assert.Equal(1, await _db.GetWeaponNotCleanedCount(weapon.RowGuid));
    }

    /// <summary>
    /// A hand-out that sync brings from another station keeps that station's ID: it is added, and
    /// the local hand-out with the same ID stays as it was.
    /// </summary>
    [Fact]
    public async Task Handout_ReceivedFromAnotherStation_KeepsTheLocalHandout()
    {
        WeaponsHandoutHistory local = (await _db.SaveWeaponHandoutHistory(new WeaponsHandoutHistory { WeaponsRowGuid = Guid.NewGuid(), HandoutDate = DateTime.Now })).WeaponHandout;
        var received = new WeaponsHandoutHistory { ID = local.ID, RowGuid = Guid.NewGuid(), WeaponsRowGuid = Guid.NewGuid(), HandoutDate = DateTime.Now };

        Assert.Equal(SaveWeaponHandoutHistoryResponse.eSaveStatus.new_registration, (await _db.SaveWeaponsHandoutHistory(received, true)).Status);
        Assert.Equal(local.WeaponsRowGuid, (await _db.GetWeaponsHandoutHistoryByGuid(local.RowGuid)).WeaponsRowGuid);
        Assert.Equal(received.WeaponsRowGuid, (await _db.GetWeaponsHandoutHistoryByGuid(received.RowGuid)).WeaponsRowGuid);
    }

    [Fact]
    public async Task Mail_IsQueued_AndReadFromTheQueue_InOrder()
    {
        Assert.True(await _db.AddToQueue(new MailboxQueue { Data = JsonConvert.SerializeObject(new QueueEmailMessageModel { Subject = "first mail" }) }));
        Assert.True(await _db.AddToQueue(new MailboxQueue { Data = JsonConvert.SerializeObject(new QueueEmailMessageModel { Subject = "second mail" }) }));

        Queue first = await _db.GetFirstFromQueue(nameof(MailboxQueue));
        Queue second = await _db.GetNextFromQueue(nameof(MailboxQueue), first.ID);
        Assert.Equal("first mail", await ReadMail(first));
        Assert.Equal("second mail", await ReadMail(second));
        Assert.Equal(0, (await _db.GetNextFromQueue(nameof(MailboxQueue), second.ID)).ID);

        // Mails queued at the same moment each keep the salt and IV they were encrypted with (the
        // reader drops a row it cannot decrypt, unsent).
        await Task.WhenAll(Enumerable.Range(0, 50).Select(i => Task.Run(() => _db.AddToQueue(new MailboxQueue { Data = JsonConvert.SerializeObject(new QueueEmailMessageModel { Subject = "mail " + i }) }))));
        var subjects = new List<string>();
        for (Queue item = await _db.GetNextFromQueue(nameof(MailboxQueue), second.ID); item.ID != 0; item = await _db.GetNextFromQueue(nameof(MailboxQueue), item.ID))
            subjects.Add(await ReadMail(item));
        Assert.Equal(Enumerable.Range(0, 50).Select(i => "mail " + i).Order(), subjects.Order());
    }

    /// <summary>
    /// The queue's reader as the mail service calls it (QueueHelper decrypts and parses a row).
    /// </summary>
    private static async Task<string> ReadMail(Queue item)
    {
        GetFirstFromQueueResponse read = await QueueHelper.ProcessResponse(new GetFirstFromQueueResponse { source = item });
        Assert.True(read.success);
        return read.Message.Subject;
    }

    [Fact]
    public async Task MailList_OfAMemberCategory_HoldsOnlyItsMembers()
    {
        await _db.SaveMember(new ShooterDataModel { Lid_NR = 6001, S_Lid = "hoofdlid", E_Mail = "lid@club.nl", RowGuid = Guid.NewGuid() }, false);
        await _db.SaveMember(new ShooterDataModel { Lid_NR = 6002, S_Lid = "gastlid", E_Mail = "gast@club.nl", RowGuid = Guid.NewGuid() }, false);

        Assert.Equal(["lid@club.nl"], await _db.GetEmailListModelHoofdlidAsync());
        Assert.Equal(["gast@club.nl"], await _db.GetEmailListModelGastlidAsync());
    }

    [Fact]
    public async Task Setting_IsStoredEncrypted_AndLoadedBack()
    {
        await _db.SaveSetting(new Setting { Key = "CubName", Value = "SV De Roos" });

        Assert.Equal("SV De Roos", (await _db.LoadSetting("CubName")).Value);
        using var file = new SQLiteConnection(new SQLiteConnectionString(DbFile, true, App.Engine.DatabasePassword));
        Assert.Equal(0, file.ExecuteScalar<int>("SELECT COUNT(*) FROM Setting WHERE Value LIKE '%De Roos%'"));
    }

    [Fact]
    public async Task OlderDatabase_IsUpgraded_KeepingItsMembers_RecreatingTheIntroduceeRegister()
    {
        _db.Dispose();
        string oldFile = Path.Combine(_folder, "old.db3");
        using (var old = new SQLiteConnection(new SQLiteConnectionString(oldFile, true, App.Engine.DatabasePassword)))
        {
            old.Execute("CREATE TABLE ShooterDataModel (ID integer primary key autoincrement, RowGuid varchar, Name varchar, Lid_NR integer)");
            old.Execute("INSERT INTO ShooterDataModel (RowGuid, Name, Lid_NR) VALUES (?, 'Smit', 5001)", Guid.NewGuid().ToString());
            old.Execute("CREATE TABLE Attendance (ID integer primary key autoincrement, RowGuid varchar, MemberRowGuid varchar, EntryDate bigint)");
            old.Execute("CREATE TABLE DatabaseVersion (ID integer primary key autoincrement, Version integer)");
            old.Execute("INSERT INTO DatabaseVersion (Version) VALUES (1)");
            old.Execute("CREATE TABLE IntroduceeRegister (ID integer primary key autoincrement, RowGuid varchar, Name varchar)");
            old.Execute("INSERT INTO IntroduceeRegister (RowGuid, Name) VALUES (?, 'Gast')", Guid.NewGuid().ToString());
        }

        _db = new DatabaseEngine(oldFile, App.Engine.DatabasePassword);
        var messages = new List<string>();
        _db.StatusMessageChanged += (_, message) => messages.Add(message);
        Assert.True(await _db.UpgradeDb());

        Assert.True(_db.DatabaseUpgraded);
        Assert.Contains("Upgrading database...", messages);
        using (var file = new SQLiteConnection(new SQLiteConnectionString(oldFile, true, App.Engine.DatabasePassword)))
            Assert.Equal(0, file.ExecuteScalar<int>("SELECT COUNT(*) FROM IntroduceeRegister"));
        ShooterDataModel member = await _db.GetMemberDataByMemberID(5001);
        Assert.Equal("Smit", member.Name);
        await _db.CreateAdministrationData();
        Guid signedIn = (await _db.GetAttendanceStatusTypeByName(DatabaseEngine.constAangemeld)).RowGuid;
        await _db.SaveAttendance(new Attendance { MemberRowGuid = member.RowGuid, EntryDate = DateTime.Now, StatusTypeRowGuid = signedIn });
        Assert.Equal(DatabaseEngine.constAangemeld, await _db.GetAttendanceStatus(await _db.GetAttendanceByMemberGuid(member.RowGuid, DateTime.Now.Date)));
    }
}
