using Microsoft.Extensions.Logging.Abstractions;
using System.Reflection;
using Newtonsoft.Json;
using PrinoVex.ControlsMobile;
using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.ViewModels;

namespace PrinoVex.Tests;

/// <summary>
/// The screens' jobs through the pages, controls and view models the program opens, on the app
/// engine's own database (a data folder of the test's own; these run with StartTests).
/// </summary>
[Collection(nameof(StartTests))]
public sealed class AdministrationTests : StartedProgramTest
{
    private static MemberPageViewModel NewViewModel() => new(NullLogger<MemberPageViewModel>.Instance);

    private static async Task<MemberPageViewModel> SavedMember(string name)
    {
        MemberPageViewModel viewModel = NewViewModel();
        await viewModel.NewMember();
        viewModel.MemberData.Naam = name;
        viewModel.MemberData.Geb_Dat = "31-12-1980";
        Assert.True(await viewModel.SaveToDB());
        return viewModel;
    }

    /// <summary>
    /// Start-up: the login page opens the member administration by its route.
    /// </summary>
    [Fact]
    public async Task LoginRoute_OpensTheMemberPage()
    {
        await _host.Invoke(() => PrinoVex.Views.Routing.GoToAsync("MemberPage"));

        Page? page = _host.Invoke(() => App.Page.Navigation.NavigationStack.LastOrDefault());
        Assert.IsType<PrinoVex.Views.MemberPage>(page);
    }

    /// <summary>
    /// Member administration: a new member on the member page takes the first free
    /// member number and is saved through the page's view model.
    /// </summary>
    [Fact]
    public async Task MemberPage_NewMemberIsSavedUnderAFreeNumber()
    {
        MemberPageViewModel viewModel = await SavedMember("Jansen");
        int number = viewModel.MemberData.Lid_nr;

        ShooterDataModel stored = await App.Engine.Database.GetMemberDataByMemberID(number);
        Assert.Equal("Jansen", stored.Naam);
        Assert.Equal(new DateTime(1980, 12, 31), stored.Geb_Dat);
        Assert.DoesNotContain(number, await App.Engine.Database.GetAvailableMemberIDs());

        MemberPageViewModel next = await SavedMember("Bakker");
        Assert.NotEqual(number, next.MemberData.Lid_nr);
    }

    /// <summary>
    /// Member administration: a birth date typed in another format is not saved over the
    /// stored one.
    /// </summary>
    [Fact]
    public async Task MemberPage_BirthDateInAnotherFormat_KeepsTheStoredDate()
    {
        MemberPageViewModel viewModel = await SavedMember("Dekker");
        viewModel.MemberData.Geb_Dat = "1980-12-31";
        Assert.True(await viewModel.SaveToDB());

        Assert.Equal(new DateTime(1980, 12, 31), (await App.Engine.Database.GetMemberDataByMemberID(viewModel.MemberData.Lid_nr)).Geb_Dat);
    }

    /// <summary>
    /// Browsing and searching: next and previous walk the member numbers; a name search
    /// shows the first member found and next walks the found members only.
    /// </summary>
    [Fact]
    public async Task MemberPage_BrowseAndSearch()
    {
        MemberPageViewModel first = await SavedMember("Zoekhoff");
        MemberPageViewModel second = await SavedMember("Zoekmans");
        await SavedMember("Anders");

        MemberPageViewModel viewModel = NewViewModel();
        await viewModel.MemberData.Update(await App.Engine.Database.GetMemberDataByMemberID(first.MemberData.Lid_nr));
        await viewModel.NextRecord();
        Assert.Equal("Zoekmans", viewModel.MemberData.Naam);
        await viewModel.PreviousRecord();
        Assert.Equal("Zoekhoff", viewModel.MemberData.Naam);

        viewModel.SearchMemberData("Zoek");
        for (int i = 0; i < 50 && viewModel.SearchResults.Count < 2; i++)
            await Task.Delay(100);
        Assert.Equal([first.MemberData.RowGuid, second.MemberData.RowGuid], viewModel.SearchResults);
        await viewModel.NextRecord();
        Assert.Equal("Zoekmans", viewModel.MemberData.Naam);
        await viewModel.NextRecord();
        Assert.Equal("Zoekmans", viewModel.MemberData.Naam);
    }

    /// <summary>
    /// Undo loads the stored member again; delete and reactivate mark the row,
    /// and a deleted member is left out of browsing unless deleted members are shown.
    /// </summary>
    [Fact]
    public async Task MemberPage_UndoDeleteAndReactivate()
    {
        MemberPageViewModel viewModel = await SavedMember("De Vries");
        Guid rowGuid = viewModel.MemberData.RowGuid;
        int number = viewModel.MemberData.Lid_nr;

        viewModel.MemberData.Naam = "Gewijzigd";
        await viewModel.CancelUpdates();
        Assert.Equal("De Vries", viewModel.MemberData.Naam);

        Assert.True(await App.Engine.Database.DeleteMemberData(rowGuid));
        Assert.True((await App.Engine.Database.GetMemberDataByMemberID(number)).IsDeleted);
        Assert.NotEqual(number, (await App.Engine.Database.GetNextMember(number - 1)).Lid_NR);
        Assert.Equal(number, (await App.Engine.Database.GetNextMember(number - 1, true)).Lid_NR);

        Assert.True(await App.Engine.Database.ReactivateMemberData(rowGuid));
        Assert.False((await App.Engine.Database.GetMemberDataByMemberID(number)).IsDeleted);
        Assert.False(await App.Engine.Database.ReactivateMemberData(Guid.NewGuid()));
    }

    /// <summary>
    /// The card-authorisation export: one row per authorised, not deleted member, by
    /// surname, with the columns in the export's order and the birth date as dd-MM-yyyy.
    /// </summary>
    [Fact]
    public async Task CardAuthorisationRows_ForAuthorisedMembersOnly()
    {
        async Task Save(int number, string name, bool authorised, bool deleted) =>
            await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = number, Naam = name, VL = "J.", Voornamen = "Jan", Tussenvoegsel = "van",
                Geb_Dat = new DateTime(1990, 3, 5), CardAuthorization = authorised, IsDeleted = deleted, RowGuid = Guid.NewGuid() }, false);
        await Save(9101, "Zwart", true, false);
        await Save(9102, "Aalders", true, false);
        await Save(9103, "Bos", false, false);
        await Save(9104, "Claes", true, true);

        List<PrinoVex.Models.xlsx.CardAuthorizationModel> rows = PrinoVex.Models.xlsx.CardAuthorizationModel.GetCardAuthorizations(
            (await App.Engine.Database.GetCardAuthorization()).Where(s => s.Lid_NR > 9100).ToList());

        Assert.Equal(["Aalders", "Zwart"], rows.Select(r => r.LastName));
        Assert.Equal(["J.", "Jan", "van", "Aalders", "05-03-1990"], typeof(PrinoVex.Models.xlsx.CardAuthorizationModel).GetProperties().Select(p => (string)p.GetValue(rows[0])!));
    }

    /// <summary>
    /// E-mail lists: choosing a group on the e-mail list page lists the addresses of that
    /// group's members (here the guests: category gastlid), joined with ';' on Windows.
    /// </summary>
    [Fact]
    public async Task EmailListPage_ListsTheChosenGroupsAddresses()
    {
        async Task Save(int number, string category, string mail) =>
            await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = number, Naam = "Lid " + number, S_Lid = category, E_Mail = mail, RowGuid = Guid.NewGuid() }, false);
        await Save(9201, "gastlid", "gast@club.test");
        await Save(9202, "hoofdlid", "lid@club.test");

        PrinoVex.Views.EmailListPage page = _host.Invoke(() => new PrinoVex.Views.EmailListPage());
        _host.Invoke(() => ((EmailListPageModel)page.BindingContext).SearchSelectedIndex = 4);

        string text = "";
        for (int i = 0; i < 50 && !text.Contains("gast@"); i++)
        {
            await Task.Delay(100);
            text = _host.Invoke(() => page.FindByName<Editor>("EditorEmailList").Text ?? "");
        }
        Assert.Equal("gast@club.test;", text);
    }

    /// <summary>
    /// SMTP settings: the test mail on the SMTP settings control saves the settings and
    /// sends through the mail engine's SMTP transport to the configured server (here one on this
    /// machine), and the control shows the result.
    /// </summary>
    [Fact]
    public async Task SmtpSettings_TestMailReachesTheServer()
    {
        using var server = netDumbster.smtp.SimpleSmtpServer.Start();
        SmtpSettingsControl control = _host.Invoke(() => new SmtpSettingsControl
        {
            ServerName = "localhost",
            SmtpPort = server.Configuration.Port.ToString(),
            ConnectionSecurity = "Normal",
            FromEmailAddress = "club@club.test",
            ToEmailAddress = "secretaris@club.test",
        });
        await Task.Delay(500);
        _host.Invoke(() => { control.FindByName<Button>("buttonSendTestEmail").SendClicked(); return true; });

        string result = "";
        for (int i = 0; i < 100 && result == ""; i++)
        {
            await Task.Delay(100);
            result = _host.Invoke(() => control.FindByName<Label>("labelSendResults").Text ?? "");
        }
        Assert.Equal("Success", result);
        Assert.Equal("secretaris@club.test", Assert.Single(server.ReceivedEmail).ToAddresses.Single().Address);
        Setting saved = await App.Engine.Database.LoadSetting("SMTPEmailSettings");
        Assert.Equal("localhost", JsonConvert.DeserializeObject<SMTPEmailSettingsModel>(saved.Value)!.ServerName);
    }

    /// <summary>
    /// The mail transport: the type saved on the mail type control is the "eMailType"
    /// setting the mail engine routes by, and a control opened later shows it and tells its page.
    /// </summary>
    [Fact]
    public async Task EmailType_SavedTypeIsLoadedByTheNextControl()
    {
        EmailTypeControl control = _host.Invoke(() => new EmailTypeControl { EmailType = "SMTP" });
        bool submitted = false;
        control.OnEmailTypeSubmitted += (_, _) => submitted = true;
        _host.Invoke(() => { control.FindByName<Button>("ButtonSave").SendClicked(); return true; });
        for (int i = 0; i < 50 && !submitted; i++)
            await Task.Delay(100);
        Assert.Equal("SMTP", (await App.Engine.Database.LoadSetting("eMailType")).Value);

        EmailTypeControl reopened = _host.Invoke(() => new EmailTypeControl());
        bool changed = false;
        reopened.OnEmailTypeChanged += (_, _) => changed = true;
        for (int i = 0; i < 50 && !changed; i++)
            await Task.Delay(100);
        Assert.Equal("SMTP", reopened.EmailType);
    }

    /// <summary>
    /// E-mail: the BCC address the settings control saves is the one the contribution
    /// letters read (BccMailServicesSettings.BccAddress), and a new control loads it back.
    /// </summary>
    [Fact]
    public async Task BccMailSettings_SavedAddressIsReadByTheMailAndTheControl()
    {
        BccMailSettingsControl control = new() { BccAddress = "kopie@club.test" };
        await control.Save();

        Setting setting = await App.Engine.Database.LoadSetting(nameof(BccMailServicesSettings));
        Assert.Equal("kopie@club.test", JsonConvert.DeserializeObject<BccMailServicesSettings>(setting.Value)!.BccAddress);

        BccMailSettingsControl reopened = new();
        for (int i = 0; i < 50 && reopened.BccAddress != "kopie@club.test"; i++)
            await Task.Delay(100);
        Assert.Equal("kopie@club.test", reopened.BccAddress);
    }

    /// <summary>
    /// PIN reset: the reset code is Base64 text; a code that is not Base64 decodes to
    /// nothing rather than failing.
    /// </summary>
    [Fact]
    public void PinReset_CodeDecodes_AndAWrongCodeGivesNothing()
    {
        Assert.Equal("abc", Encryption.Decrypt("YWJj"));
        Assert.Equal(string.Empty, Encryption.Decrypt("not base64!"));
    }

    /// <summary>
    /// Runs a test that opens station type controls: they save the station's roles and stay on
    /// App.StationTypeChangedEvent, so the engine's roles are put back and the event let go after.
    /// </summary>
    private static async Task KeepingTheStationType(Func<Task> test)
    {
        bool[] roles = StationRoles();
        try
        {
            await test();
        }
        finally
        {
            PutBackStationRoles(roles);
        }
    }

    private static async Task WaitForStationTypeSaved() => await Task.Delay(1000);

    /// <summary>
    /// Station type (settings): a role ticked on the station type control is saved as its
    /// setting (that role alone) and applied to the engine; the roles changing makes a control
    /// already open load the saved types (App.StationTypeChangedEvent).
    /// </summary>
    [Fact]
    public Task StationType_TickedRoleIsSavedAppliedAndLoadedByAnOpenControl() => KeepingTheStationType(async () =>
    {
        var open = _host.Invoke(() => new PrinoVex.Settings.Controls.StationTypeControl());
        var control = _host.Invoke(() => new PrinoVex.Settings.Controls.StationTypeControl());
        // The controls first load the stored roles (a role set while loading is not saved).
        await Task.Delay(1000);
        _host.Invoke(() => control.IsGunCage = true);
        await Until(() => open.IsGunCage);
        await Task.Delay(1000);

        Assert.True(App.Engine.IsGunCage);
        Assert.Equal("1", (await App.Engine.Database.LoadSetting("IsGunCage")).Value);
        Assert.Equal(Guid.Empty, (await App.Engine.Database.LoadSetting("StandAloneMode")).RowGuid);
    });

    /// <summary>
    /// Restore: a backup (the database zipped and encrypted, FileHelper.EncryptedZip) is
    /// put back by the restore page from its passwords and CRC; the member saved after the
    /// backup is gone.
    /// </summary>
    [Fact]
    public Task RestorePage_PutsTheBackupBack() => KeepingTheStationType(async () =>
    {
        // The backup is encrypted with the installation's database key (read from its key files).
        await SavedMember("Voor de backup");
        string backupFile = Path.Combine(Engine.GetBackupPath, "backup.brivevio");
        await App.Engine.StopDatabase(true);
        FileEncryptionResponse backup = await FileHelper.EncryptedZip([Path.Combine(Engine.GetBrivevioPath, "BrivevioAdmin.db3")], backupFile);
        await App.Engine.RestartDatabase();
        MemberPageViewModel after = await SavedMember("Na de backup");

        var page = _host.Invoke(() => new PrinoVex.Views.RestoreFromBackupPage());
        typeof(App).GetField(nameof(App.StationTypeChangedEvent), BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
        await WaitForStationTypeSaved();
        RestoreResultsArgs? result = null;
        page.OnRestoreCompleted += (_, args) => result = args;
        typeof(PrinoVex.Views.RestoreFromBackupPage).GetField("_fileResult", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(page, new FileResult(backupFile));
        var viewModel = (RestoreFromBackupPageViewModel)page.BindingContext;
        (viewModel.Password1, viewModel.Password2, viewModel.Crc) = (backup.Base64IV, backup.Base64Salt, backup.CrcHash);
        _host.Invoke(() => { page.FindByName<Button>("ButtonRestoreFile").SendClicked(); return true; });
        await Until(() => result is not null);

        Assert.True(result?.Completed);
        Assert.Equal(Guid.Empty, (await App.Engine.Database.GetMemberDataByMemberID(after.MemberData.Lid_nr)).RowGuid);
        Assert.Contains(await App.Engine.Database.GetShooterData("Voor de backup"), s => s.Naam == "Voor de backup");
    });

    /// <summary>
    /// Signed-in members (training register): the panel shows a card for each member
    /// signed in today and adds the card of a member who signs in while it is open.
    /// </summary>
    [Fact]
    public async Task SignedInMembers_ShowsTodaysAndNewlySignedInMembers()
    {
        await App.Engine.Database.CreateAdministrationData();
        Guid signedIn = (await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld")).RowGuid;
        async Task SignIn(int number, string name)
        {
            ShooterDataModel member = (await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = number, Naam = name, Roepnaam = name, RowGuid = Guid.NewGuid() }, false))!;
            await App.Engine.Database.SaveAttendance(new Attendance { MemberRowGuid = member.RowGuid, EntryDate = DateTime.Now, StatusTypeRowGuid = signedIn });
        }
        await SignIn(9301, "Eerst");
        await App.Engine.Database.SaveAttendance(new Attendance { MemberRowGuid = Guid.NewGuid(), EntryDate = DateTime.Now.AddDays(-1), StatusTypeRowGuid = signedIn });

        var panel = _host.Invoke(() => new PrinoVex.Controls.SignedInMembersControl { MemberOverviewType = Enums.GlobalDefaults.eMemberOverviewType.Name });
        string[] Cards() => _host.Invoke(() => panel.FindByName<FlexLayout>("FlexLayoutCtrl").Children.OfType<Label>().Select(card => card.Text).ToArray());
        // Each card waits up to five seconds for the member's wallet, which no payment processor
        // answers here.
        for (int i = 0; i < 300 && Cards().Length < 1; i++)
            await Task.Delay(100);
        await SignIn(9302, "Later");
        for (int i = 0; i < 300 && Cards().Length < 2; i++)
            await Task.Delay(100);

        Assert.Contains("Eerst", Cards()[0]);
        Assert.Contains("Later", Cards()[1]);
    }
}
