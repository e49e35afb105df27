using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using PrinoVex.Database.Models;
using PrinoVex.Host;
using PrinoVex.Settings;
using PrinoVex.Settings.ViewModels;
using PrinoVex.SYTAREX.Controls;
using UglyToad.PdfPig;

namespace PrinoVex.Tests;

/// <summary>
/// The platform's parts that the host supplies, used through the program's own pages from
/// LoginPage: the clipboard, the window's title bar and the handlers of what the window shows
/// (these run with StartTests).
/// </summary>
[Collection(nameof(StartTests))]
public sealed class HostTests : StartedProgramTest
{
    internal static async Task Member(int number, string role)
    {
        var member = new ShooterDataModel { Lid_NR = number, Name = "Visser", E_Mail = $"lid{number}@club.nl", RowGuid = Guid.NewGuid() };
        typeof(ShooterDataModel).GetProperty(role)!.SetValue(member, true);
        await App.Engine.Database.SaveMember(member, false);
    }

    internal static Page Top(HostPlatform host) => host.Invoke(() => App.Page.Navigation.NavigationStack.Last());

    internal static void Click(HostPlatform host, Button button) => host.Invoke(() => { button.SendClicked(); return true; });

    /// <summary>
    /// The report the program wrote under the prefix: its name carries the day it was written, which
    /// may already be past the test's midnight.
    /// </summary>
    internal static string Report(string prefix, string extension) =>
        Directory.GetFiles(Core.Engine.GetPdfPath, prefix + "*" + extension).OrderBy(File.GetLastWriteTimeUtc).LastOrDefault()
        ?? Path.Combine(Core.Engine.GetPdfPath, prefix + DateTime.Now.ToString("yyyyMMdd") + extension);

    internal static Button Button(Element parent, string text) => parent.GetVisualTreeDescendants().OfType<Button>().First(b => b.Text == text);

    /// <summary>The member page's mail lists page copies the list of all members to the clipboard.</summary>
    [Fact]
    public async Task MemberPage_MailListCopied()
    {
        await Member(4901, "Secretary");
        var page = Assert.IsType<Views.MemberPage>(await LoginThrough("ImageButtonMemberPage", 4901));

        Click(_host, Button(page, "E-maillijsten"));
        await Until(() => Top(_host) is Views.EmailListPage);
        var list = (Views.EmailListPage)Top(_host);
        _host.Invoke(() => list.FindByName<Syncfusion.Maui.Inputs.SfComboBox>("ComboBoxSearchType").SelectedIndex = 6);
        await Until(() => _host.Invoke(() => list.FindByName<Editor>("EditorEmailList").Text) == "lid4901@club.nl;");
        Click(_host, list.FindByName<Button>("ButtonCopyToClipboard"));

        await Until(async () => await Clipboard.Default.GetTextAsync() == "lid4901@club.nl;");
    }

    /// <summary>
    /// Issue 35: the desktop window's title bar shows; its Menu brings a page of an area back to
    /// the first page, and its Afsluiten stops the program only once the confirmation is answered Ja.
    /// </summary>
    [Fact]
    public async Task TitleBar_MenuBackToTheFirstPage_AfsluitenStopsOnYes()
    {
        await Member(4908, "Secretary");
        Click(_host, Button(await LoginThrough("ImageButtonMemberPage", 4908), "E-maillijsten"));
        await Until(() => Top(_host) is Views.EmailListPage);
        var bar = _host.Invoke(() => (TitleBar)_host.Window!.TitleBar);
        Assert.True(_host.Invoke(() => bar.IsVisible));

        Click(_host, Button(bar, "Menu"));
        await Until(() => Top(_host) is Views.LoginPage);

        async Task Afsluiten(bool yes)
        {
            Click(_host, Button(bar, "Afsluiten"));
            Microsoft.Maui.Controls.Internals.AlertArguments? asked = null;
            await Until(() => (asked = _host.Invoke(() => _host.Alerts.FirstOrDefault(a => a.Title == "Applicatie afsluiten..." && !a.Result.Task.IsCompleted))) is not null);
            _host.Invoke(() => { asked!.SetResult(yes); return true; });
        }
        try
        {
            await Afsluiten(false);
            Assert.False(_host.Invoke(() => App.Engine.IsApplicationShuttingDown()));
            await Afsluiten(true);
            await _host.Ended.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.True(App.Engine.IsApplicationShuttingDown());
        }
        finally
        {
            typeof(Core.Engine).GetField("_ShutdownInitiated", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.SetValue(App.Engine, false);
            typeof(App).GetField("_IsShuttingDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.SetValue(null, false);
        }
    }

    /// <summary>
    /// The SYTAREX settings page, opened from the settings page of the gun cage's landing page,
    /// has its handler once shown, so its menu's login step shows the register control.
    /// </summary>
    [Fact]
    public async Task SytarexSettingsPage_MenuAnswers()
    {
        bool[] roles = StationRoles();
        try
        {
            PutBackStationRoles([false, true, true, true, true, false, true]);
            await Member(4902, "WeaponsManager");
            var landing = Assert.IsType<Views.LandingPage>(await LoginThrough("ImageButtonGunCage", 4902));
            _host.Invoke(() => { landing.FindByName<ImageButton>("ImageButtonSettings").SendClicked(); return true; });
            await Until(() => Top(_host) is SettingsPage);
            Click(_host, Top(_host).FindByName<SytarexTypesManagementControl>("SytarexTypesManagementCtrl").FindByName<Button>("ButtonChangeSYTAREX"));
            await Until(() => Top(_host) is SettingsSYTAREXPage);
            var page = (SettingsSYTAREXPage)Top(_host);
            var viewModel = _host.Invoke(() => (SettingsSYTAREXPageViewModel)page.BindingContext);

            Click(_host, page.FindByName<MenuControl>("MenuCtrl").FindByName<Button>("ButtonMemberLogin"));

            await Until(() => _host.Invoke(() => viewModel.RegisterMemberCtrlIsVisible));
        }
        finally
        {
            PutBackStationRoles(roles);
        }
    }
}

/// <summary>
/// The host as a phone's (these run with StartTests): the phone member page, and the mail app that
/// keeps what the program composes.
/// </summary>
[Collection(nameof(StartTests))]
public sealed class PhoneHostTests() : StartedProgramTest(DevicePlatform.Android, DeviceIdiom.Phone), IAsyncLifetime
{
    private bool[] _roles = [];

    public Task InitializeAsync()
    {
        _roles = StationRoles();
        return Task.CompletedTask;
    }

    public Task DisposeAsync()
    {
        PutBackStationRoles(_roles);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The phone member page's mail lists page copies the list and composes a mail to it, kept by
    /// the mail app as a draft.
    /// </summary>
    [Fact]
    public async Task PhoneMemberPage_MailListCopiedAndComposed()
    {
        await OpenPhoneMemberPage(4903, "WeaponsManager");
        HostTests.Click(_host, HostTests.Top(_host).FindByName<Button>("ButtonEmailLists"));
        await Until(() => HostTests.Top(_host) is Views.EmailListPage);
        var list = (Views.EmailListPage)HostTests.Top(_host);
        _host.Invoke(() => list.FindByName<Syncfusion.Maui.Inputs.SfComboBox>("ComboBoxSearchType").SelectedIndex = 6);
        await Until(() => _host.Invoke(() => list.FindByName<Editor>("EditorEmailList").Text) == "lid4903@club.nl ");
        HostTests.Click(_host, list.FindByName<Button>("ButtonCopyToClipboard"));

        await Until(() => Directory.Exists(HostPlatform.Drafts) && Directory.GetDirectories(HostPlatform.Drafts).Length == 1);
        Assert.Equal("lid4903@club.nl ", await Clipboard.Default.GetTextAsync());
        string draft = File.ReadAllText(Path.Combine(Directory.GetDirectories(HostPlatform.Drafts)[0], "message.txt"));
        Assert.Contains("To: lid4903@club.nl\n", draft);
        Assert.Contains("Subject: BRIVEVIO - ", draft);
    }

    /// <summary>
    /// Issue 18 point 4: the phone page's "Afdrukken" prints the member report. Issue 39 point 2:
    /// the viewer's more-options Print, tapped twice, makes two jobs (the item is on again after each).
    /// </summary>
    [Fact]
    public async Task PhoneMemberPage_PrintsMemberReport()
    {
        await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 4904, Naam = "Aalbers", RowGuid = Guid.NewGuid() }, false);
        var page = await OpenPhoneMemberPage(4905, "WeaponsManager");
        await TapRadialMenu(page, "RadialMenuPrint");

        await Until(() => HostTests.Top(_host) is Views.PdfViewerPage);
        using PdfDocument report = PdfDocument.Open(HostTests.Report("FeesFinancialReport_", ".pdf"));
        string text = string.Join(" ", report.GetPages().Select(p => p.Text));
        Assert.Contains("Aalbers", text);
        Assert.Contains("Visser", text);

        var viewer = HostTests.Top(_host).FindByName<Syncfusion.Maui.PdfViewer.SfPdfViewer>("PdfViewer");
        void LaidOut() => _host.Invoke(() => { TreeLayout.AttachTree(viewer); UiTestPlatform.Layout(viewer, 400, 800); return true; });
        LaidOut();
        await Until(() => _host.Invoke(() => viewer.PageCount) > 0);
        int printed = Syncfusion.Maui.PdfViewer.PrintService.Jobs.Count;
        static bool Shown(Element? element) => element is not VisualElement view || (view.IsVisible && Shown(view.Parent));
        View Item(string name) => _host.Invoke(() => viewer.GetVisualTreeDescendants().OfType<Syncfusion.Maui.Toolbar.SfToolbar>().SelectMany(t => t.Items.OfType<Syncfusion.Maui.Toolbar.SfToolbarItem>()).First(i => i.Name == name && i.View is not null && Shown(i.View)).View!);
        void Tap(View item) => _host.Invoke(() => { UiTestPlatform.Tap((IView)item.Parent, item.Bounds.Center); return true; });
        for (int tap = 1; tap <= 2; tap++)
        {
            Tap(Item("MoreItem"));
            LaidOut();
            View print = Item("Print");
            Tap(print);
            await Until(() => _host.Invoke(() => print.IsEnabled) && Syncfusion.Maui.PdfViewer.PrintService.Jobs.Count == printed + tap);
        }
    }

    /// <summary>Issue 22 point 13: the phone page's settings reset every wallet's balance.</summary>
    [Fact]
    public async Task PhoneMemberPage_SettingsResetWallets()
    {
        var owner = new ShooterDataModel { Lid_NR = 4906, Naam = "Bakker", RowGuid = Guid.NewGuid() };
        await App.Engine.Database.SaveMember(owner, false);
        await App.Engine.Database.SaveWallet(new Wallet { RowGuid = Guid.NewGuid(), MemberRowGuid = owner.RowGuid, Balance = 12.5 }, false);
        var page = await OpenPhoneMemberPage(4907, "SystemAdministrator");
        await TapRadialMenu(page, "RadialMenuSettings");
        await Until(() => HostTests.Top(_host) is Views.SettingsPage);

        HostTests.Click(_host, HostTests.Top(_host).FindByName<ControlsMobile.StationTypeControl>("StationTypeCtrl").FindByName<Button>("ButtonResetWaller"));

        await Until(async () => (await App.Engine.Database.GetWalletByMemberRowGuid(owner.RowGuid)).Balance == 0);
    }

    /// <summary>
    /// On a gun cage station (its roles are put back after each test), LoginPage, as the activation
    /// leaves the window, opens the gun cage's landing page for the member, whose member button
    /// opens the phone member page.
    /// </summary>
    private async Task<ViewsMobile.MemberPage> OpenPhoneMemberPage(int number, string role)
    {
        PutBackStationRoles([false, true, true, true, true, false, true]);
        await HostTests.Member(number, role);
        _host.Invoke(() => Application.Current!.Windows[0].Page = new NavigationPage(new Views.LoginPage()));
        var landing = Assert.IsType<Views.LandingPage>(await LoginThrough("ImageButtonGunCage", number));
        _host.Invoke(() => { landing.FindByName<ImageButton>("ImageButtonMemberPage").SendClicked(); return true; });
        await Until(() => HostTests.Top(_host) is ViewsMobile.MemberPage);
        return (ViewsMobile.MemberPage)HostTests.Top(_host);
    }

    /// <summary>Opens the page's radial menu and, once it has opened, taps the item as a finger does.</summary>
    private async Task TapRadialMenu(ViewsMobile.MemberPage page, string item)
    {
        var menu = page.FindByName<Syncfusion.Maui.RadialMenu.SfRadialMenu>("radialMenu");
        var tapped = page.FindByName<Syncfusion.Maui.RadialMenu.SfRadialMenuItem>(item);
        var opened = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _host.Invoke(() =>
        {
            menu.Opened += (_, _) => opened.TrySetResult();
            UiTestPlatform.Layout(menu, 400, 400);
            menu.IsOpen = true;
            return true;
        });
        await opened.Task.WaitAsync(TimeSpan.FromSeconds(10));
        _host.Invoke(() => { UiTestPlatform.Tap((IView)tapped.Parent, tapped.Frame.Center); return true; });
    }
}
