using Newtonsoft.Json;
using PrinoVex.Canteen.Controls;
using PrinoVex.ControlsMobile;
using PrinoVex.Database.Models;
using PrinoVex.GunCage.Controls;
using PrinoVex.Models;
using PrinoVex.Send.Models;
using PrinoVex.Settings.Controls;
using PrinoVex.Settings.Controls.Models;
using PrinoVex.SYTAREX.Controls;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.ListView;
using SettingsPage = PrinoVex.Settings.SettingsPage;

namespace PrinoVex.Tests;

/// <summary>
/// The settings page's jobs as a system administrator does them: LoginPage's gun cage button, the
/// administrator's card, the landing page's settings button, then the panel of the job (and the
/// member page's mail queue). These run with StartTests.
/// </summary>
[Collection(nameof(StartTests))]
public sealed class SettingsPageTests : StartedProgramTest, IDisposable
{
    private readonly bool[] _roles = StationRoles();

    public new void Dispose()
    {
        PutBackStationRoles(_roles);
        base.Dispose();
    }

    private static async Task Member(int number, string role) =>
        await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = number, Name = "Jansen", E_Mail = $"lid{number}@club.test", RowGuid = Guid.NewGuid(), SystemAdministrator = role == "SystemAdministrator", Secretary = role == "Secretary" }, false);

    private async Task<SettingsPage> OpenSettings()
    {
        PutBackStationRoles([false, true, true, true, true, false, true]);
        await Member(4901, "SystemAdministrator");
        return await LogInToSettings();
    }

    /// <summary>The settings page's Cancel goes back to the start, where the administrator opens it anew.</summary>
    private async Task<SettingsPage> Reopen(SettingsPage page)
    {
        Click(page, "ButtonCancel");
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) is Views.LoginPage);
        return await LogInToSettings();
    }

    private async Task<SettingsPage> LogInToSettings()
    {
        var landing = Assert.IsType<Views.LandingPage>(await LoginThrough("ImageButtonGunCage", 4901));
        _host.Invoke(() => { landing.FindByName<ImageButton>("ImageButtonSettings").SendClicked(); return true; });
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) is SettingsPage);
        return (SettingsPage)_host.Invoke(() => App.Page.Navigation.NavigationStack.Last());
    }

    private T Panel<T>(Element page, string name) where T : Element => _host.Invoke(() => page.FindByName<T>(name));

    private void Click(Element parent, string button) => _host.Invoke(() => { parent.FindByName<Button>(button).SendClicked(); return true; });

    private void ClickText(View parent, string text) =>
        _host.Invoke(() => { parent.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == text).SendClicked(); return true; });

    private void Type(Element parent, params (string entry, string text)[] entries) =>
        _host.Invoke(() => { foreach (var (entry, text) in entries) parent.FindByName<Entry>(entry).Text = text; return true; });

    private void Choose(Element parent, string list, object item) =>
        _host.Invoke(() => { ((SfListView)parent.FindByName(list)).SelectedItem = item; return true; });

    /// <summary>
    /// The station roles open ticked as stored; ticking one box stores that role alone and applies
    /// it to the engine.
    /// </summary>
    [Fact]
    public async Task StationType_OpensWithTheStoredRoles_AndSavesOnlyTheTickedOne()
    {
        await App.Engine.Database.SaveSetting(new Setting { Key = "IsCanteen", Value = "1" }, false);
        await App.Engine.Database.SaveSetting(new Setting { Key = "IsGunCage", Value = "1" }, false);
        await App.Engine.Database.SaveSetting(new Setting { Key = "IsWorkstation", Value = "1" }, false);
        var control = Panel<Settings.Controls.StationTypeControl>(await OpenSettings(), "StationTypeCtrl");
        SfCheckBox Box(string text) => control.GetVisualTreeDescendants().OfType<SfCheckBox>().Single(b => b.Text == text);
        // The workstation role is the last one the control loads.
        await Until(() => _host.Invoke(() => Box("Kantine").IsChecked && Box("Telkamer").IsChecked && Box("Bestuurs werkstation").IsChecked && !Box("Payment Processor").IsChecked));

        _host.Invoke(() => Box("Payment Processor").IsChecked = true);
        // The engine takes the role just after the setting is stored.
        await Until(async () => (await App.Engine.Database.LoadSetting("IsPaymentProcessor")).Value == "1" && App.Engine.IsPaymentProcessor);
        Assert.Equal(("1", "1"), ((await App.Engine.Database.LoadSetting("IsCanteen")).Value, (await App.Engine.Database.LoadSetting("IsGunCage")).Value));
        Assert.Equal(Guid.Empty, (await App.Engine.Database.LoadSetting("IsAttendanceKiosk")).RowGuid);
    }

    /// <summary>
    /// The mail transport box offers the three transports the settings page switches its panels
    /// by.
    /// </summary>
    [Fact]
    public async Task EmailType_TheBoxOffersTheThreeTransports()
    {
        var combo = Panel<EmailTypeControl>(await OpenSettings(), "EmailTypeCtrl").FindByName<SfComboBox>("EditorsEmailType");
        Assert.Equal(["iPhone / Android e-mail", "SMTP", "Office365EWS"], _host.Invoke(() => combo.ItemsSource.Cast<string>().ToArray()));
    }

    /// <summary>
    /// The Mollie panel opens with the stored payment settings (so its Ok or Apply keeps them).
    /// </summary>
    [Fact]
    public async Task Mollie_OpensWithTheStoredSettings()
    {
        await App.Engine.Database.SaveSetting(new Setting { Key = "MollieApiKeyProduction", Value = "live_123" }, false);
        await App.Engine.Database.SaveSetting(new Setting { Key = "MollieActivated", Value = "1" }, false);
        var control = Panel<MollieSettingsControl>(await OpenSettings(), "MollieSettingsCtrl");
        await Until(() => _host.Invoke(() => control.FindByName<Entry>("entryMollieKeyProduction").Text == "live_123" && control.FindByName<CheckBox>("checkboxMollieActivated").IsChecked));
    }

    /// <summary>
    /// The member page's mail queue button opens the queue, which lists each queued mail; clearing
    /// empties it.
    /// </summary>
    [Fact]
    public async Task MailQueue_ListsTheQueuedMails_AndClearsThem()
    {
        foreach (string subject in new[] { "Contributie", "Uitnodiging" })
            await App.Engine.Database.AddToQueue(new MailboxQueue { Data = JsonConvert.SerializeObject(new QueueEmailMessageModel { To = ["lid@club.test"], Subject = subject, Body = "x" }) });
        PutBackStationRoles([false, true, true, true, true, false, true]);
        await Member(4902, "Secretary");
        var memberPage = await LoginThrough("ImageButtonMemberPage", 4902);

        _host.Invoke(() => { memberPage.FindByName<HeaderBarMemberPageControl>("headerBar").FindByName<ImageButton>("imageButtonMailQueue").SendClicked(); return true; });
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) is Views.EmailQueuePage);
        var queue = _host.Invoke(() => App.Page.Navigation.NavigationStack.Last().GetVisualTreeDescendants().OfType<EmailQueueControl>().Single());
        var list = (SfListView)queue.FindByName("listViewMailItems");
        await Until(() => _host.Invoke(() => list.ItemsSource is IList<MailItem> { Count: 2 }));
        Assert.Equal(["Contributie", "Uitnodiging"], _host.Invoke(() => ((IList<MailItem>)list.ItemsSource).Select(m => m.Subject).ToArray()));

        Click(queue, "ButtonClearAllEmail");
        await Until(() => _host.Invoke(() => ((IList<MailItem>)list.ItemsSource).Count == 0));
        Assert.Equal(0, await App.Engine.Database.GetTotalInQueue("MailboxQueue"));
    }

    /// <summary>
    /// The user tag types' assign button opens the assignment page, which lists every member.
    /// </summary>
    [Fact]
    public async Task UserTagAssignment_ListsTheMembers()
    {
        await Member(4903, "Secretary");
        var page = await OpenSettings();
        Click(Panel<UserTagTypesControl>(page, "UserTagTypesCtrl"), "ButtonAssign");
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) is ContentPage { Content: UserTagAssignmentControl });
        var assignment = (UserTagAssignmentControl)_host.Invoke(() => ((ContentPage)App.Page.Navigation.NavigationStack.Last()).Content);
        await Until(() => _host.Invoke(() => ((SfListView)assignment.FindByName("LstViewCanteenItems")).ItemsSource is IList<UserTagModel> { Count: 2 }));
    }

    /// <summary>The user tag types' cancel reloads their list on the main thread, to which the list is bound.</summary>
    [Fact]
    public async Task UserTagTypes_CancelReloadsTheListOnTheMainThread()
    {
        var control = Panel<UserTagTypesControl>(await OpenSettings(), "UserTagTypesCtrl");
        var onMainThread = new System.Collections.Concurrent.ConcurrentQueue<bool>();
        _host.Invoke(() => { control.UserTagTypeList.CollectionChanged += (_, _) => onMainThread.Enqueue(_host.IsMainThread); return true; });
        Click(control, "ButtonCancel");
        await Until(() => !onMainThread.IsEmpty);
        Assert.All(onMainThread, Assert.True);
    }

    /// <summary>
    /// On the SYTAREX settings page, a type chosen while the calibres of the type chosen just
    /// before are still loading lists only its own calibre (the member's card of that type).
    /// </summary>
    [Fact]
    public async Task SytarexSettings_TypeChosenTwice_ListsTheLastTypesCalibre()
    {
        var page = await OpenSettings();
        ShooterDataModel member = await App.Engine.Database.GetMemberDataByMemberID(4901);
        foreach (string name in new[] { "Pistool", "Geweer" })
        {
            SytarexTypes type = await App.Engine.Database.SaveSytarexTypes(new SytarexTypes { Name = name, RowGuid = Guid.NewGuid() }, false);
            Caliber caliber = await App.Engine.Database.SaveCaliber(new Caliber { Name = name, RowGuid = Guid.NewGuid() });
            await App.Engine.Database.SaveSytarexCards(new SytarexCards { RowGuid = Guid.NewGuid(), MemberRowGuid = member.RowGuid, SytarexTypeRowGuid = type.RowGuid, CaliberRowGuid = caliber.RowGuid, SytarexYear = DateTime.Now.Year });
        }
        Click(Panel<SytarexTypesManagementControl>(page, "SytarexTypesManagementCtrl"), "ButtonChangeSYTAREX");
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) is Settings.SettingsSYTAREXPage);
        var sytarex = (Settings.SettingsSYTAREXPage)_host.Invoke(() => App.Page.Navigation.NavigationStack.Last());
        _host.Invoke(() => { UiTestPlatform.Attach(sytarex); return true; });
        var viewModel = _host.Invoke(() => (Settings.ViewModels.SettingsSYTAREXPageViewModel)sytarex.BindingContext);
        Click(Panel<PrinoVex.SYTAREX.Controls.MenuControl>(sytarex, "MenuCtrl"), "ButtonMemberLogin");
        await Until(() => viewModel.RegisterMemberCtrlIsVisible);
        _host.Invoke(() => { sytarex.FindByName<TrainingRegister.Controls.RegisterMemberControl>("RegisterMemberCtrl").SetMemberID(4901); return true; });
        await Until(() => viewModel.MemberData.Lid_nr == 4901);
        var picker = _host.Invoke(() => sytarex.FindByName<SytarexTypeSelectionControl>("SytarexTypeSelectionCtrl").SytarexTypePicker);
        await Until(() => _host.Invoke(() => picker.ItemsSource?.Count == 2));

        string last = _host.Invoke(() => { picker.SelectedIndex = 0; picker.SelectedIndex = 1; return ((SYTAREX.Models.SytarexTypeModel)picker.SelectedItem).Name; });
        var calibres = Panel<SytarexCalibersSelectionControl>(sytarex, "SytarexCalibersSelectionCtrl");
        await Until(() => _host.Invoke(() => calibres.SytarexCaliberModelList.Count > 0));
        await Task.Delay(300);
        Assert.Equal([last], _host.Invoke(() => calibres.SytarexCaliberModelList.Select(c => c.Name).ToArray()));
    }

    /// <summary>
    /// Weapon categories: two are added and listed, the chosen one is changed in place and then
    /// deleted; a level that is not a number stores nothing.
    /// </summary>
    [Fact]
    public async Task WeaponCategories_AddEditDelete_AndALevelThatIsNoNumber()
    {
        var control = Panel<WeaponCategoryManagementControl>(await OpenSettings(), "WeaponCategoryManagementCrl");
        var list = (SfListView)control.FindByName("listViewWeaponCategory");
        foreach (var (name, level) in new[] { ("Pistool", "1"), ("Geweer", "2") })
        {
            Type(control, ("EntryCategory", name), ("EntryCategoryNumber", level), ("EntryDescription", name + " klein kaliber"));
            Click(control, "ButtonSave");
            // The control empties its entries once the save is done; typing before that is lost.
            await Until(async () => (await App.Engine.Database.getWeaponCategoryList()).Any(c => c.Name == name)
                && _host.Invoke(() => control.FindByName<Entry>("EntryCategory").Text) == string.Empty);
        }
        await Until(() => _host.Invoke(() => list.ItemsSource is IList<WeaponCategoryModel> { Count: 2 }));

        Type(control, ("EntryCategory", "Karabijn"), ("EntryCategoryNumber", "twee"));
        Click(control, "ButtonSave");
        await Task.Delay(300);
        Assert.Equal(2, (await App.Engine.Database.getWeaponCategoryList()).Count);

        Choose(control, "listViewWeaponCategory", _host.Invoke(() => ((IList<WeaponCategoryModel>)list.ItemsSource).Single(c => c.Name == "Geweer")));
        Type(control, ("EntryCategory", "Karabijn"));
        Click(control, "ButtonSave");
        await Until(async () => (await App.Engine.Database.getWeaponCategoryList()).Any(c => c.Name == "Karabijn"));
        Assert.Equal(["Karabijn", "Pistool"], (await App.Engine.Database.getWeaponCategoryList()).Select(c => c.Name).Order());

        await Until(() => _host.Invoke(() => ((IList<WeaponCategoryModel>)list.ItemsSource).Any(c => c.Name == "Karabijn")));
        Choose(control, "listViewWeaponCategory", _host.Invoke(() => ((IList<WeaponCategoryModel>)list.ItemsSource).Single(c => c.Name == "Pistool")));
        Click(control, "ButtonDelete");
        await Until(async () => (await App.Engine.Database.getWeaponCategoryList()).Count == 1);
        Assert.Equal("Karabijn", Assert.Single(await App.Engine.Database.getWeaponCategoryList()).Name);
    }

    /// <summary>
    /// Club weapons: two are added with the calibre chosen from the calibre box, the chosen one is
    /// changed and the other deleted; a club number that is not a number stores nothing.
    /// </summary>
    [Fact]
    public async Task ClubWeapons_AddEditDelete_AndAClubNumberThatIsNoNumber()
    {
        Caliber caliber = await App.Engine.Database.SaveCaliber(new Caliber { Name = "9mm" }, false);
        var control = Panel<WeaponsManagementControl>(await OpenSettings(), "WeaponsManagementCtrl");
        var calibres = control.FindByName<SfComboBox>("comboBoxCaliber");
        await Until(() => _host.Invoke(() => calibres.ItemsSource is IList<CaliberModel> { Count: 1 }));
        foreach (var (vendor, number) in new[] { ("Glock", "12"), ("Walther", "13") })
        {
            Type(control, ("EntryWeaponVendor", vendor), ("EntryWeaponModel", "17"), ("EntryWeaponClubNumber", number));
            _host.Invoke(() => calibres.SelectedIndex = 0);
            ClickText(control, "Opslaan");
            await Until(async () => (await App.Engine.Database.GetAllWeaponsAsync(true)).Any(w => w.WeaponVendor == vendor));
            ClickText(control, "Annuleren");
        }
        Assert.All(await App.Engine.Database.GetAllWeaponsAsync(true), w => Assert.Equal(caliber.RowGuid, w.CaliberRowGuid));

        Type(control, ("EntryWeaponVendor", "Sig"), ("EntryWeaponClubNumber", "veertien"));
        ClickText(control, "Opslaan");
        await Task.Delay(300);
        Assert.Equal(2, (await App.Engine.Database.GetAllWeaponsAsync(true)).Count);

        var list = (SfListView)control.FindByName("ListViewWeapons");
        await Until(() => _host.Invoke(() => list.ItemsSource is IList<WeaponsModel> { Count: 2 }));
        WeaponsModel Listed(string vendor) => _host.Invoke(() => ((IList<WeaponsModel>)list.ItemsSource).Single(w => w.WeaponVendor == vendor));
        Choose(control, "ListViewWeapons", Listed("Glock"));
        Type(control, ("EntryWeaponModel", "19"));
        ClickText(control, "Opslaan");
        await Until(async () => (await App.Engine.Database.GetAllWeaponsAsync(true)).Any(w => w.WeaponModel == "19"));
        Assert.Equal(("Glock", 12), (await App.Engine.Database.GetAllWeaponsAsync(true)).Where(w => w.WeaponModel == "19").Select(w => (w.WeaponVendor, w.WeaponClubNumber)).Single());

        await Until(() => _host.Invoke(() => ((IList<WeaponsModel>)list.ItemsSource).Count == 2));
        Choose(control, "ListViewWeapons", Listed("Walther"));
        ClickText(control, "Verwijderen");
        await Until(async () => (await App.Engine.Database.GetAllWeaponsAsync(true)).Count == 1);
        Assert.Equal("Glock", Assert.Single(await App.Engine.Database.GetAllWeaponsAsync(true)).WeaponVendor);
    }

    /// <summary>
    /// Ammunition categories: two new ones are stored as typed, a stock that is not a number
    /// stores nothing, and the stock of the one chosen in the list is changed as typed, the box
    /// showing and keeping its own calibre (read back on the reopened page).
    /// </summary>
    [Fact]
    public async Task AmmunitionCategory_NewOnesAndAChangeAreStoredAsTyped()
    {
        await App.Engine.Database.SaveCaliber(new Caliber { Name = "9mm" }, false);
        await App.Engine.Database.SaveCaliber(new Caliber { Name = ".22" }, false);
        var page = await OpenSettings();
        var control = Panel<AmmunitionCategoryManagementControl>(page, "AmmunitionCategoryManagementCtrl");
        await Until(() => _host.Invoke(() => control.CaliberList.Count == 2));
        foreach (var (name, stock, caliber) in new[] { ("Patronen", "100", "9mm"), ("Hagel", "500", ".22"), ("Kogels", "veel", "9mm") })
        {
            Type(control, ("EntryCategory", name), ("EntryDescription", name + " 9mm"), ("EntryStockLevel", stock));
            _host.Invoke(() => control.FindByName<SfComboBox>("comboBoxCaliber").SelectedItem = control.CaliberList.Single(c => c.Name == caliber));
            Click(control, "ButtonSave");
            await Until(() => _host.Invoke(() => control.AmmunitionCategoryList.Any(c => c.Name == name) || stock == "veel"));
        }
        await Task.Delay(300);
        Assert.Equal(2, (await App.Engine.Database.GetAmmunitionCategories()).Count);

        Choose(control, "listViewAmmunitionCategory", _host.Invoke(() => control.AmmunitionCategoryList.Single(c => c.Name == "Hagel")));
        Type(control, ("EntryStockLevel", "750"));
        Click(control, "ButtonSave");
        await Until(async () => (await App.Engine.Database.GetAmmunitionCategories()).Any(c => c.StockLevel == 750));

        control = Panel<AmmunitionCategoryManagementControl>(await Reopen(page), "AmmunitionCategoryManagementCtrl");
        await Until(() => _host.Invoke(() => control.CaliberList.Count == 2));
        Assert.Equal([("Hagel", "Hagel 9mm", 750), ("Patronen", "Patronen 9mm", 100)], _host.Invoke(() => control.AmmunitionCategoryList.Select(c => (c.Name, c.Description, c.StockLevel)).Order().ToArray()));
        Choose(control, "listViewAmmunitionCategory", _host.Invoke(() => control.AmmunitionCategoryList.Single(c => c.Name == "Hagel")));
        Assert.Equal(".22", _host.Invoke(() => ((CaliberModel)control.FindByName<SfComboBox>("comboBoxCaliber").SelectedItem).Name));
    }

    /// <summary>
    /// Ammunition types: the second new type is stored beside the first, not over it.
    /// </summary>
    [Fact]
    public async Task AmmunitionTypes_TheSecondNewTypeIsStoredBesideTheFirst()
    {
        await App.Engine.Database.SaveCaliber(new Caliber { Name = "9mm" }, false);
        var control = Panel<AmmunitionManagementControl>(await OpenSettings(), "AmmunitionManagementCtrl");
        await Until(() => _host.Invoke(() => control.CaliberList.Count == 1));
        foreach (var description in new[] { "FMJ", "Match" })
        {
            _host.Invoke(() => control.FindByName<SfComboBox>("comboBoxCaliber").SelectedIndex = 0);
            Type(control, ("EntryAmmunitionDescription", description), ("EntryPrice", "14"), ("EntryAmmunitionAmmount", "200"), ("EntryQuantityPerUnit", "50"), ("EntryDisplayOrder", "1"));
            _host.Invoke(() => { control.FindByName<ImageButton>("ButtonSave").SendClicked(); return true; });
            await Until(() => _host.Invoke(() => control.AmmunitionList.Any(a => a.Description == description)));
        }
        Assert.Equal(["FMJ", "Match"], (await App.Engine.Database.GetAmmunition()).Select(a => a.Description).Order());
    }

    /// <summary>
    /// Canteen products: the product chosen in the list fills the form, and its change is saved on
    /// that product.
    /// </summary>
    [Fact]
    public async Task CanteenProducts_ChosenProductFillsTheFormAndIsChanged()
    {
        foreach (var name in new[] { "Koffie", "Thee" })
            await App.Engine.Database.SaveCanteenItem(new CanteenItems { LineItemName = name, PricePerItem = 1.5 }, false);
        var control = Panel<CanteenItemsManagementControl>(await OpenSettings(), "CanteenItemsManagementCtrl");
        var list = (SfListView)control.FindByName("LstViewCanteenItems");
        await Until(() => _host.Invoke(() => control.CanteenItemList.Count == 2));

        Choose(control, "LstViewCanteenItems", _host.Invoke(() => control.CanteenItemList.Single(i => i.LineItemName == "Thee")));
        Assert.Equal("Thee", _host.Invoke(() => control.FindByName<Entry>("EntryLineItemName").Text));
        Type(control, ("EntryPricePerItem", "2"));
        Click(control, "ButtonSave");
        await Until(async () => (await App.Engine.Database.GetCanteenItemsAsync()).Any(i => i.PricePerItem == 2));
        Assert.Equal([("Koffie", 1.5), ("Thee", 2.0)], (await App.Engine.Database.GetCanteenItemsAsync()).Select(i => (i.LineItemName, i.PricePerItem)).Order());
    }

    /// <summary>
    /// SYTAREX card types: the calibre box lists the calibres with none chosen yet; a type saved
    /// without a calibre is refused, and two new types, each with its default calibre chosen in
    /// the box, are stored; one chosen is changed in place, and a new type after it is stored
    /// beside it (read back on the reopened page).
    /// </summary>
    [Fact]
    public async Task SytarexTypes_TwoNewTypesTakeTheirCalibreFromTheList()
    {
        Caliber nine = await App.Engine.Database.SaveCaliber(new Caliber { Name = "9mm" }, false);
        Caliber small = await App.Engine.Database.SaveCaliber(new Caliber { Name = ".22" }, false);
        var page = await OpenSettings();
        var control = Panel<SytarexTypesManagementControl>(page, "SytarexTypesManagementCtrl");
        var calibres = control.FindByName<SytarexAllCalibersControl>("SytarexAllCalibersCtrl");
        await Until(() => _host.Invoke(() => calibres.SytarexCaliberModelList.Count == 2));

        Type(control, ("EntryName", "Pistool"), ("EntryDescription", "Pistool 25m"));
        Click(control, "ButtonSave");
        await Until(() => _host.Invoke(() => _host.Alerts.LastOrDefault()?.Message) == "Er moet een standaard kaliber geselecteerd worden.");
        _host.Invoke(() => { _host.Alerts.Last().SetResult(true); return true; });
        foreach (var (name, caliber) in new[] { ("Pistool", "9mm"), ("Geweer", ".22") })
        {
            Type(control, ("EntryName", name), ("EntryDescription", name + " 25m"));
            _host.Invoke(() => calibres.FindByName<SfComboBox>("comboBoxSytarexCaliber").SelectedItem = calibres.SytarexCaliberModelList.Single(c => c.Name == caliber));
            Click(control, "ButtonSave");
            await Until(async () => (await App.Engine.Database.GetSytarexTypes()).Any(t => t.Name == name));
            await Until(() => _host.Invoke(() => control.FindByName<Entry>("EntryName").Text == "" && calibres.SytarexCaliberModelList.Count == 2));
        }
        Assert.Equal([("Geweer", small.RowGuid), ("Pistool", nine.RowGuid)], (await App.Engine.Database.GetSytarexTypes()).Select(t => (t.Name, t.DefaultSytarexCaliber)).Order());

        // A type chosen in the list, changed and saved again, stays one type with its calibre.
        var list = control.FindByName<SfListView>("listViewSytarexTypes");
        await Until(() => _host.Invoke(() => list.ItemsSource is IList<SYTAREX.Models.SytarexTypeModel> { Count: 2 }));
        _host.Invoke(() => list.SelectedItem = ((IList<SYTAREX.Models.SytarexTypeModel>)list.ItemsSource!).Single(t => t.Name == "Pistool"));
        await Until(() => _host.Invoke(() => control.SytarexCaliberSelectedItem.RowGuid == nine.RowGuid && control.FindByName<Entry>("EntryName").Text == "Pistool"));
        Type(control, ("EntryName", "Pistool 50m"));
        Click(control, "ButtonSave");
        await Until(async () => (await App.Engine.Database.GetSytarexTypes()).Any(t => t.Name == "Pistool 50m"));
        Assert.Equal([("Geweer", small.RowGuid), ("Pistool 50m", nine.RowGuid)], (await App.Engine.Database.GetSytarexTypes()).Select(t => (t.Name, t.DefaultSytarexCaliber)).Order());

        // That save lets go of the choice: a new type typed into the emptied form is stored beside it.
        await Until(() => _host.Invoke(() => control.FindByName<Entry>("EntryName").Text == "" && calibres.SytarexCaliberModelList.Count == 2));
        Type(control, ("EntryName", "Karabijn"), ("EntryDescription", "Karabijn 50m"));
        _host.Invoke(() => calibres.FindByName<SfComboBox>("comboBoxSytarexCaliber").SelectedItem = calibres.SytarexCaliberModelList.Single(c => c.Name == "9mm"));
        Click(control, "ButtonSave");
        await Until(async () => (await App.Engine.Database.GetSytarexTypes()).Any(t => t.Name == "Karabijn"));
        list = Panel<SytarexTypesManagementControl>(await Reopen(page), "SytarexTypesManagementCtrl").FindByName<SfListView>("listViewSytarexTypes");
        await Until(() => _host.Invoke(() => list.ItemsSource is IList<SYTAREX.Models.SytarexTypeModel> { Count: 3 }));
        Assert.Equal([("Geweer", ".22"), ("Karabijn", "9mm"), ("Pistool 50m", "9mm")], _host.Invoke(() => ((IList<SYTAREX.Models.SytarexTypeModel>)list.ItemsSource!).Select(t => (t.Name, t.CaliberName)).Order().ToArray()));
    }
}
