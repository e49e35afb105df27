using Microsoft.Maui.Devices;
using PrinoVex.ControlsMobile;
using PrinoVex.Core;
using PrinoVex.ViewModels;
using PrinoVex.Views;
using Syncfusion.Maui.Inputs;

namespace PrinoVex.Tests;

/// <summary>
/// MainPage, the page the MacCatalyst start opens: its PIN login and the local versions of its
/// backup box (these run with StartTests).
/// </summary>
[Collection(nameof(StartTests))]
public sealed class MainPageTests() : StartedProgramTest(DevicePlatform.MacCatalyst)
{
    private Page TopPage => ((NavigationPage)_host.Window!.Page!).CurrentPage;

    private Page Top() => _host.Invoke(() => TopPage);

    private T Find<T>(string styleId) where T : Element =>
        _host.Invoke(() => TopPage.GetVisualTreeDescendants().OfType<T>().Single(v => v.StyleId == styleId));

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
    /// The backup box shows at the start; its backup makes a local version, which the list of
    /// previous versions then offers. Rolling back with nothing chosen changes nothing; with the
    /// version chosen, the files are put back as they were.
    /// </summary>
    [Fact]
    public async Task LocalVersion_IsListedAndRolledBack()
    {
        string file = Path.Combine(Directory.CreateDirectory(Path.Combine(Engine.GetBrivevioPath, "Files")).FullName, "leden.txt");
        File.WriteAllText(file, "voor de backup");
        var viewModel = _host.Invoke(() => (MainPageViewModel)TopPage.BindingContext);
        var backup = Find<Button>("ButtonBackupDatabase");
        Assert.True(_host.Invoke(() => viewModel.IsVisibleBackupRestore && backup.IsVisible));

        Click(backup);
        await Until(() => Directory.EnumerateFiles(Engine.GetBackupPath, "*.zip").Any() && _host.Invoke(() => viewModel.IsVisibleBackupRestore));
        File.WriteAllText(file, "na de backup");

        Click(Find<Button>("ButtonPreviousVersion"));
        var versions = Find<SfComboBox>("ComboBoxPreviousVersions");
        await Until(() => _host.Invoke(() => viewModel.PreviousVersions.Count) == 2);
        _host.Invoke(() => versions.SelectedIndex = 0);
        Click(Find<Button>("ButtonRollback"));
        await Task.Delay(300);
        Assert.Equal("na de backup", File.ReadAllText(file));

        _host.Invoke(() => versions.SelectedIndex = 1);
        Click(Find<Button>("ButtonRollback"));
        await Until(() => File.Exists(file) && File.ReadAllText(file) == "voor de backup");
        await Until(() => App.Engine.Database is not null && !App.Engine.LockoutDbForBackup);
    }
}
