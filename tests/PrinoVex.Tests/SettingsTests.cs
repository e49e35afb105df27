using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.Settings;
using PrinoVex.Settings.Controls;
using PrinoVex.Settings.ViewModels;
using PrinoVex.TrainingRegister.Controls;
using PrinoVex.SYTAREX.Controls;
using PrinoVex.SYTAREX.Models;
using PrinoVex.Views;
using Routing = PrinoVex.Views.Routing;
using SettingsPage = PrinoVex.Settings.SettingsPage;

namespace PrinoVex.Tests;

/// <summary>
/// The settings: the landing and settings pages the login's routing opens, the SYTAREX types
/// management on the settings page and the SYTAREX settings page it opens, and the default mail
/// recipients (on the started program, so these run with StartTests).
/// </summary>
[Collection(nameof(StartTests))]
public sealed class SettingsTests : StartedProgramTest
{
    private Page? Top() => _host.Invoke(() => App.Page.Navigation.NavigationStack.LastOrDefault());

    private void Click(Element parent, string button) =>
        _host.Invoke(() => { parent.FindByName<Button>(button).SendClicked(); return true; });

    /// <summary>
    /// The gun cage's login opens the landing page by its route; its settings button opens the
    /// settings page (the login's settings route opens the same page), whose SYTAREX types
    /// management opens the SYTAREX settings page.
    /// </summary>
    [Fact]
    public async Task LoginRoutes_OpenLandingAndSettingsPages_AndTheSytarexSettingsPage()
    {
        await _host.Invoke(() => Routing.GoToAsync("HomePage"));
        LandingPage landing = Assert.IsType<LandingPage>(Top());

        _host.Invoke(() => { landing.FindByName<ImageButton>("ImageButtonSettings").SendClicked(); return true; });
        await Until(() => Top() is SettingsPage);
        SettingsPage settings = (SettingsPage)Top()!;

        Click(settings.FindByName<SytarexTypesManagementControl>("SytarexTypesManagementCtrl"), "ButtonChangeSYTAREX");
        await Until(() => Top() is SettingsSYTAREXPage);

        await _host.Invoke(() => Routing.GoToAsync("SettingsPage"));
        Assert.IsType<SettingsPage>(Top());
    }

    /// <summary>
    /// Delete on the management control with no type chosen changes nothing; with a type chosen it
    /// marks that type deleted.
    /// </summary>
    [Fact]
    public async Task SytarexTypesManagement_DeleteMarksTheChosenTypeDeleted()
    {
        SytarexTypes type = await App.Engine.Database.SaveSytarexTypes(new SytarexTypes { Name = "Geweer" }, false);
        var control = _host.Invoke(() => new SytarexTypesManagementControl());
        var list = _host.Invoke(() => (Syncfusion.Maui.ListView.SfListView)control.FindByName("listViewSytarexTypes"));
        await Until(() => _host.Invoke(() => list.ItemsSource is IList<SytarexTypeModel> { Count: 1 }));

        Click(control, "ButtonDelete");
        await Task.Delay(300);
        Assert.Equal(type.RowGuid, (await App.Engine.Database.GetSytarexTypesByRowGuid(type.RowGuid)).RowGuid);

        _host.Invoke(() =>
        {
            list.SelectedItem = ((IList<SytarexTypeModel>)list.ItemsSource!)[0];
            control.listViewSytarexTypes_SelectionChanged(list, null!);
            return true;
        });
        Click(control, "ButtonDelete");
        await Until(async () => (await App.Engine.Database.GetSytarexTypesByRowGuid(type.RowGuid)).RowGuid == Guid.Empty);
        Assert.True(Assert.Single(await App.Engine.Database.GetSytarexTypes()).IsDeleted);
    }

    /// <summary>
    /// The SYTAREX settings page: its menu's login step shows the register control (once: the step
    /// leads to itself only once); the member number entered opens the member and the choice of
    /// SYTAREX type, whose choice the page keeps; the submit step starts over without the member.
    /// </summary>
    [Fact]
    public async Task SytarexSettingsPage_MemberLogin_TypeChoice_Submit()
    {
        await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 4711, Name = "Bakker", RowGuid = Guid.NewGuid() }, false);
        await App.Engine.Database.SaveSytarexTypes(new SytarexTypes { Name = "Pistool" }, false);
        await _host.Invoke(() => Routing.GoToAsync("SettingsPage"));
        Click(((SettingsPage)Top()!).FindByName<SytarexTypesManagementControl>("SytarexTypesManagementCtrl"), "ButtonChangeSYTAREX");
        await Until(() => Top() is SettingsSYTAREXPage);
        var page = (SettingsSYTAREXPage)Top()!;
        // The platform gives the shown page its handler; the page then subscribes to its menu.
        _host.Invoke(() => { UiTestPlatform.Attach(page); return true; });
        var viewModel = _host.Invoke(() => (SettingsSYTAREXPageViewModel)page.BindingContext);
        var menu = _host.Invoke(() => page.FindByName<PrinoVex.SYTAREX.Controls.MenuControl>("MenuCtrl"));

        Click(menu, "ButtonMemberLogin");
        await Until(() => viewModel.RegisterMemberCtrlIsVisible && viewModel.ActiveMenuItem == EnumSytarexMenuItems.member_login);

        _host.Invoke(() => { page.FindByName<RegisterMemberControl>("RegisterMemberCtrl").SetMemberID(4711); return true; });
        await Until(() => viewModel.MemberData.Lid_nr == 4711 && viewModel.SytarexTypesSelectionCtrlIsVisible);
        var picker = _host.Invoke(() => page.FindByName<SytarexTypeSelectionControl>("SytarexTypeSelectionCtrl").SytarexTypePicker);
        await Until(() => _host.Invoke(() => picker.ItemsSource?.Count == 1));
        _host.Invoke(() => picker.SelectedIndex = 0);
        Assert.Equal("Pistool", viewModel.SytarexType?.Name);

        Click(menu, "ButtonSubmit");
        await Until(() => viewModel.MemberData.Lid_nr == 0 && viewModel.SytarexType is null);
    }

    /// <summary>
    /// The SYTAREX settings page's save step writes the database's SYTAREX types into the
    /// configuration file; taking that file into use brings its types back into the database, in
    /// place.
    /// </summary>
    [Fact]
    public async Task SytarexConfiguration_TypesWrittenToTheFileAreReadBack()
    {
        SytarexTypes type = await App.Engine.Database.SaveSytarexTypes(new SytarexTypes { Name = "Geweer", Description = "Geweer 100m" }, false);

        Assert.True(await SytarexSettingsService.SaveSYTAREXTypes());
        using (SqliteService db = SqliteService.GetDb())
            Assert.Equal("Geweer", Assert.IsType<SytarexTypes>(db.GetRecordFromGuid(typeof(SytarexTypes), type.RowGuid)).Name);

        type.Name = "Karabijn";
        await App.Engine.Database.SaveSytarexTypes(type, false);
        Assert.True(await SytarexSettingsService.UsageSytarexConfigurationFile());
        Assert.Equal("Geweer", Assert.Single(await App.Engine.Database.GetSytarexTypes()).Name);
    }

    /// <summary>
    /// The default mail recipients: the panel shows the stored addresses; an address typed switches
    /// its recipient on; Ok stores the addresses (an untouched one empty) and switches and closes
    /// the panel (the settings page returns to the start); Cancel drops what was typed since.
    /// </summary>
    [Fact]
    public async Task DefaultEmailRecipients_OkStoresThem_CancelDropsChanges()
    {
        await App.Engine.Database.SaveSetting(new Setting { Key = "BoardDefaultEmail", Value = "bestuur@club.nl" }, false);
        await _host.Invoke(() => Routing.GoToAsync("SettingsPage"));
        SettingsPage page = Assert.IsType<SettingsPage>(Top());
        var control = _host.Invoke(() => page.FindByName<DefaultEmailrecipientsControl>("DefaultEmailRecipientsCtrl"));

        await Until(() => _host.Invoke(() => control.FindByName<Entry>("entryBoardEmail").Text) == "bestuur@club.nl");
        _host.Invoke(() => { control.FindByName<Entry>("entryTreasurerEmail").Text = "penning@club.nl"; return true; });
        Assert.True(_host.Invoke(() => control.FindByName<CheckBox>("checkboxTreasurerActivated").IsChecked));
        Click(control, "ButtonOkay");
        await Until(() => Top() is not SettingsPage);
        Assert.Equal(("penning@club.nl", ""), ((await App.Engine.Database.LoadSetting("TreasurerDefaultEmail")).Value, (await App.Engine.Database.LoadSetting("SecretaryDefaultEmail")).Value));
        Assert.Equal(("1", "0"), ((await App.Engine.Database.LoadSetting("TreasurerDefaultEmailEnabled")).Value, (await App.Engine.Database.LoadSetting("BoardDefaultEmailEnabled")).Value));

        _host.Invoke(() => { control.FindByName<Entry>("entryTreasurerEmail").Text = ""; return true; });
        Click(control, "ButtonCancel");
        await Until(() => _host.Invoke(() => control.FindByName<Entry>("entryTreasurerEmail").Text) == "penning@club.nl");
        Assert.True(_host.Invoke(() => control.FindByName<CheckBox>("checkboxTreasurerActivated").IsChecked));
    }
}
