using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices;
using PrinoVex.ControlsMobile;
using PrinoVex.Database.Models;
using PrinoVex.Core;
using PrinoVex.ViewModels;
using PrinoVex.Views;
using Syncfusion.Maui.Inputs;

namespace PrinoVex.Tests;

/// <summary>
/// MainPage, the page the MacCatalyst start opens: its PIN login, the local versions of its backup
/// box, its mailed backup that the member page's restore puts back, and the member page's About
/// (these run with StartTests).
/// </summary>
[Collection(nameof(StartTests))]
public sealed class MainPageTests() : StartedProgramTest(DevicePlatform.MacCatalyst)
{
    private Page TopPage => ((NavigationPage)_host.Window!.Page!).CurrentPage;

    private Page Top() => _host.Invoke(() => TopPage);

    private T Find<T>(string styleId) where T : Element =>
        _host.Invoke(() => TopPage.GetVisualTreeDescendants().OfType<T>().Single(v => v.StyleId == styleId));

    /// <summary>Hands the program a device part, as the platform's host does.</summary>
    private static void SetDefault(Type part, object? device) =>
        part.GetMethod("SetDefault", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.Invoke(null, [device]);

    private void Click(Button button) => _host.Invoke(() => { button.SendClicked(); return true; });

    /// <summary>
    /// The PIN entry and the login button show at the start; a PIN no user holds stays on the
    /// page, the system administrator's opens the login of the areas.
    /// </summary>
    [Fact]
    public async Task PinLogin_ShowsAtStart_OnlyAUsersPinOpensTheLogin()
    {
        await App.Engine.Database.PopulateDbFirstInstall("beheer-4711");
        var pin = Find<PinCodeEntryControl>("PinCodeEntryControl");
        var login = Find<Button>("ButtonLogin");
        Assert.True(_host.Invoke(() => pin.IsVisible && login.IsVisible));

        _host.Invoke(() => pin.FindByName<Entry>("EntryPinCode").Text = "4711");
        Click(login);
        await Task.Delay(300);
        Assert.IsType<MainPage>(Top());

        _host.Invoke(() => pin.FindByName<Entry>("EntryPinCode").Text = "beheer-4711");
        Click(login);
        await Until(() => Top() is LoginPage);
    }

    /// <summary>
    /// The backup box shows at the start; each backup makes a local version and the page keeps
    /// three (a day's, the default) beside the mailed backup: after four the oldest is gone, and
    /// the list of previous versions offers the three. Rolling back with nothing chosen changes
    /// nothing; with the newest chosen, the files are put back as they were.
    /// </summary>
    [Fact]
    public async Task LocalVersions_ThreeAreKept_AndRolledBack()
    {
        string file = Path.Combine(Directory.CreateDirectory(Path.Combine(Engine.GetBrivevioPath, "Files")).FullName, "leden.txt");
        var viewModel = _host.Invoke(() => (MainPageViewModel)TopPage.BindingContext);
        var backup = Find<Button>("ButtonBackupDatabase");
        Assert.True(_host.Invoke(() => viewModel.IsVisibleBackupRestore && backup.IsVisible));
        for (int version = 1; version <= 4; version++)
        {
            File.WriteAllText(file, $"versie {version}");
            await ClickAndWaitForTheDatabase(backup);
            await Until(() => Directory.EnumerateFiles(Engine.GetBackupPath, "*.zip").Count() == Math.Min(version, 3) && _host.Invoke(() => viewModel.IsVisibleBackupRestore));
            // The mailed backup is sent (its alert shown).
            await Until(() => _host.Invoke(() => _host.Alerts.Count) == version);
        }
        Assert.True(File.Exists(Path.Combine(Engine.GetBackupPath, "backup.brivevio")));
        string Kept(string zip)
        {
            using var archive = System.IO.Compression.ZipFile.OpenRead(zip);
            return new StreamReader(archive.GetEntry("Files/leden.txt")!.Open()).ReadToEnd();
        }
        Assert.Equal(["versie 2", "versie 3", "versie 4"], Directory.EnumerateFiles(Engine.GetBackupPath, "*.zip").Select(Kept).Order());
        File.WriteAllText(file, "na de backup");

        Click(Find<Button>("ButtonPreviousVersion"));
        var versions = Find<SfComboBox>("ComboBoxPreviousVersions");
        await Until(() => _host.Invoke(() => viewModel.PreviousVersions.Count) == 4);
        _host.Invoke(() => versions.SelectedIndex = 0);
        Click(Find<Button>("ButtonRollback"));
        await Task.Delay(300);
        Assert.Equal("na de backup", File.ReadAllText(file));

        _host.Invoke(() => versions.SelectedIndex = viewModel.PreviousVersions.MaxBy(v => v.ExtraInformation)!.ID);
        Click(Find<Button>("ButtonRollback"));
        await Until(() => File.Exists(file) && File.ReadAllText(file) == "versie 4");
        await Until(() => App.Engine.Database is not null && !App.Engine.LockoutDbForBackup);
    }

    /// <summary>
    /// A version rolled back once rolls back again (the first roll back leaves its configuration
    /// in the temporary folder).
    /// </summary>
    [Fact]
    public async Task LocalVersion_RolledBackTwice()
    {
        string file = Path.Combine(Directory.CreateDirectory(Path.Combine(Engine.GetBrivevioPath, "Files")).FullName, "leden.txt");
        var viewModel = _host.Invoke(() => (MainPageViewModel)TopPage.BindingContext);
        File.WriteAllText(file, "versie 1");
        await ClickAndWaitForTheDatabase(Find<Button>("ButtonBackupDatabase"));
        await Until(() => _host.Invoke(() => _host.Alerts.Count) == 1 && _host.Invoke(() => viewModel.IsVisibleBackupRestore));
        Click(Find<Button>("ButtonPreviousVersion"));
        await Until(() => _host.Invoke(() => viewModel.PreviousVersions.Count) == 2);
        var versions = Find<SfComboBox>("ComboBoxPreviousVersions");
        _host.Invoke(() => versions.SelectedIndex = 1);
        foreach (string changed in new[] { "na de backup", "weer veranderd" })
        {
            File.WriteAllText(file, changed);
            Click(Find<Button>("ButtonRollback"));
            await Until(() => File.Exists(file) && File.ReadAllText(file) == "versie 1");
            await Until(() => App.Engine.Database is not null && !App.Engine.LockoutDbForBackup && _host.Invoke(() => viewModel.IsVisibleBackupRestore));
        }
    }

    /// <summary>
    /// Back from the backup box to the PIN login, then the member administration's login of a
    /// secretary: the member page.
    /// </summary>
    private async Task<Views.MemberPage> MemberPageThroughThePin()
    {
        Click(Find<Button>("ButtonBack"));
        var pin = Find<PinCodeEntryControl>("PinCodeEntryControl");
        _host.Invoke(() => pin.FindByName<Entry>("EntryPinCode").Text = "beheer-4711");
        Click(Find<Button>("ButtonLogin"));
        await Until(() => Top() is LoginPage);
        await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 4901, Name = "Smit", Secretary = true, RowGuid = Guid.NewGuid() }, false);
        return Assert.IsType<Views.MemberPage>(await LoginThrough("ImageButtonMemberPage", 4901));
    }

    /// <summary>
    /// The backup button mails the encrypted database with its passwords and CRC; on the member
    /// page's restore, a wrong CRC is refused and leaves the database open, the right one puts
    /// the backup back and the roles ticked there are saved.
    /// </summary>
    [Fact]
    public async Task MailedBackup_RestoresOnTheMemberPage()
    {
        bool[] roles = StationRoles();
        var mail = new MailApp();
        try
        {
            PutBackStationRoles([false, false, true, true, true, false, true]);
            await App.Engine.Database.PopulateDbFirstInstall("beheer-4711");
            await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 4902, Naam = "Voor de backup", RowGuid = Guid.NewGuid() }, false);
            SetDefault(typeof(Email), mail);

            await ClickAndWaitForTheDatabase(Find<Button>("ButtonBackupDatabase"));
            await Until(() => mail.Sent is not null);
            string Field(string name) => mail.Sent!.Body.Split("\r\n").Single(l => l.StartsWith(name + ": "))[(name.Length + 2)..];
            await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 4903, Naam = "Na de backup", RowGuid = Guid.NewGuid() }, false);

            var memberPage = await MemberPageThroughThePin();
            _host.Invoke(() => { memberPage.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "Database terugzetten").SendClicked(); return true; });
            await Until(() => Top() is RestoreFromBackupPage);
            var restore = (RestoreFromBackupPage)Top();
            // Its station type control loads the saved roles and saves what that changed.
            await Task.Delay(1000);
            SetDefault(typeof(FilePicker), new PickerOf(mail.Sent!.Attachments!.Single().FullPath));
            _host.Invoke(() => { restore.FindByName<Button>("ButtonFileBrowser").SendClicked(); return true; });
            await Until(() => _host.Invoke(() => restore.FindByName<Entry>("entryFilename").Text) == "backup.brivevio");
            void Restore(string crc) => _host.Invoke(() =>
            {
                restore.FindByName<Entry>("entryPassword1").Text = Field("Wachtwoord 1");
                restore.FindByName<Entry>("entryPassword2").Text = Field("Wachtwoord 2");
                restore.FindByName<Entry>("entryCrc").Text = crc;
                restore.FindByName<Button>("ButtonRestoreFile").SendClicked();
                return true;
            });

            Restore("AAAAAAAAAAA=");
            await Until(() => _host.Invoke(() => ActivationTests.ShownAlert(_host)) == "Restore failed");
            await Until(() => App.Engine.Database is not null);
            Assert.NotNull(await App.Engine.Database.GetMemberByCompetitionNumber(4903));

            // The station type control saves each tick and applies it to the engine.
            _host.Invoke(() => restore.FindByName<Settings.Controls.StationTypeControl>("StationTypeCtrl").FindByName<Syncfusion.Maui.Buttons.SfCheckBox>("CheckBoxIsGunCage").IsChecked = true);
            await Until(() => App.Engine.IsGunCage);
            await Task.Delay(1000);
            Restore(Field("CRC"));
            await Until(async () => App.Engine.Database is { } database && await database.GetMemberByCompetitionNumber(4903) is null);
            Assert.NotNull(await App.Engine.Database.GetMemberByCompetitionNumber(4902));
            await Until(async () => (await App.Engine.Database.LoadSetting("IsGunCage")).Value == "1");
            await Task.Delay(1000);
        }
        finally
        {
            SetDefault(typeof(Email), null);
            SetDefault(typeof(FilePicker), null);
            PutBackStationRoles(roles);
        }
    }

    /// <summary>About, from the member page's menu, shows the program's version.</summary>
    [Fact]
    public async Task About_FromTheMemberPageMenu_ShowsTheVersion()
    {
        await App.Engine.Database.PopulateDbFirstInstall("beheer-4711");
        bool[] roles = StationRoles();
        try
        {
            PutBackStationRoles([false, true, true, true, true, false, true]);
            var memberPage = await MemberPageThroughThePin();
            _host.Invoke(() => { ((IMenuItemController)memberPage.FindByName<MenuFlyoutItem>("MenuFlyoutItemAbout")).Activate(); return true; });
            await Until(() => Top() is AboutPage);

            Assert.Contains(_host.Invoke(() => TopPage.GetVisualTreeDescendants().OfType<Label>().Select(l => l.Text).ToList()), t => t == AppInfo.VersionString);
        }
        finally
        {
            PutBackStationRoles(roles);
        }
    }

    /// <summary>The device's mail app: it keeps the message composed.</summary>
    private sealed class MailApp : IEmail
    {
        public EmailMessage? Sent { get; private set; }

        public bool IsComposeSupported => true;

        public Task ComposeAsync(EmailMessage? message)
        {
            Sent = message;
            return Task.CompletedTask;
        }
    }

    /// <summary>The file picker, where the user picks the given file.</summary>
    private sealed class PickerOf(string file) : IFilePicker
    {
        public Task<FileResult?> PickAsync(PickOptions? options = null) => Task.FromResult<FileResult?>(new FileResult(file));

        public Task<IEnumerable<FileResult?>> PickMultipleAsync(PickOptions? options = null) => Task.FromResult<IEnumerable<FileResult?>>([new FileResult(file)]);
    }
}
