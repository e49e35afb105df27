using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using PrinoVex.Database.Models;
using PrinoVex.Host;
using PrinoVex.Settings;
using PrinoVex.Settings.ViewModels;
using PrinoVex.SYTAREX.Controls;

namespace PrinoVex.Tests;

/// <summary>
/// The platform's parts that the host supplies, used through the program's own pages from
/// LoginPage: the clipboard and the handlers of what the window shows (these run with
/// StartTests).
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
public sealed class PhoneHostTests() : StartedProgramTest(DevicePlatform.Android, DeviceIdiom.Phone)
{
    /// <summary>
    /// LoginPage, as the activation leaves the window, opens the gun cage's landing page, whose
    /// member button opens the phone member page; its mail lists page copies the list and composes
    /// a mail to it, kept by the mail app as a draft.
    /// </summary>
    [Fact]
    public async Task PhoneMemberPage_MailListCopiedAndComposed()
    {
        bool[] roles = StationRoles();
        try
        {
            PutBackStationRoles([false, true, true, true, true, false, true]);
            await HostTests.Member(4903, "WeaponsManager");
            _host.Invoke(() => Application.Current!.Windows[0].Page = new NavigationPage(new Views.LoginPage()));
            var landing = Assert.IsType<Views.LandingPage>(await LoginThrough("ImageButtonGunCage", 4903));

            _host.Invoke(() => { landing.FindByName<ImageButton>("ImageButtonMemberPage").SendClicked(); return true; });
            await Until(() => HostTests.Top(_host) is ViewsMobile.MemberPage);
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
        finally
        {
            PutBackStationRoles(roles);
        }
    }
}
