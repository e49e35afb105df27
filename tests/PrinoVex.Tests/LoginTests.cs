using PrinoVex.Database.Models;

namespace PrinoVex.Tests;

/// <summary>
/// The login into each area from the start, as a user does it: LoginPage's area button, a member
/// number typed on the authentication control, and the page the login routes to (these run with
/// StartTests).
/// </summary>
[Collection(nameof(StartTests))]
public sealed class LoginTests : StartedProgramTest
{
    private static async Task<ShooterDataModel> Member(int number, string? role)
    {
        var member = new ShooterDataModel { Lid_NR = number, Name = "Visser", RowGuid = Guid.NewGuid() };
        if (role is not null)
            typeof(ShooterDataModel).GetProperty(role)!.SetValue(member, true);
        return (await App.Engine.Database.SaveMember(member, false))!;
    }

    /// <summary>
    /// Each area button opens its own page once, on the station roles that show the button, and
    /// the member who logged in stays the logged-on user.
    /// </summary>
    [Theory]
    [InlineData("ImageButtonGunCage", "WeaponsManager", typeof(Views.LandingPage))]
    [InlineData("ImageButtonMemberPage", "Secretary", typeof(Views.MemberPage))]
    [InlineData("ImageButtonSytarex", "WeaponsManager", typeof(SYTAREX.SytarexScoresPage))]
    [InlineData("ImageButtonCanteen", "CanteenManager", typeof(Canteen.CanteenPage))]
    [InlineData("ImageButtonKioskMode", null, typeof(TrainingRegister.SignInOutPage))]
    [InlineData("ImageButtonGunCageDisplay", null, typeof(GunCageDisplay.StartPage))]
    [InlineData("ImageButtonWeaponsManagement", "WeaponsManager", typeof(WeaponsManagement.WeaponsManagementPage))]
    [InlineData("ImageButtonFinancialManagement", "Treasurer", typeof(FinancialManagement.FinancePage))]
    public async Task AreaButton_MemberOfTheRole_OpensItsPageOnce(string button, string? role, Type expected)
    {
        bool[] roles = StationRoles();
        try
        {
            PutBackStationRoles([false, true, true, true, true, false, true]);
            ShooterDataModel member = await Member(4801, role);

            Page page = await LoginThrough(button, 4801);

            Assert.IsType(expected, page);
            await Task.Delay(300);
            Assert.Equal(2, _host.Invoke(() => App.Page.Navigation.NavigationStack.Count));
            Assert.Equal(member.RowGuid, App.Engine.LoggedOnUser.RowGuid);
            Assert.Equal(4801, App.Engine.LoggedOnUser.Lid_nr);

            // A station role changed elsewhere opens no page on top.
            App.Engine.SetAsCanteen(false);
            await Task.Delay(300);
            Assert.Equal(2, _host.Invoke(() => App.Page.Navigation.NavigationStack.Count));
        }
        finally
        {
            PutBackStationRoles(roles);
        }
    }

    /// <summary>
    /// A member without the area's role is refused and stays on LoginPage; Annuleren closes the
    /// login panel and brings the area buttons back.
    /// </summary>
    [Fact]
    public async Task MemberWithoutTheRole_IsRefused_CancelBringsTheButtonsBack()
    {
        await Member(4802, "WeaponsManager");
        var login = (Views.LoginPage)_host.Invoke(() => App.Page.Navigation.NavigationStack.Last());
        var auth = login.FindByName<ControlsMobile.AuthenticationControl>("AuthenticationCtrl");
        var buttons = login.FindByName<FlexLayout>("GridButtons");

        _host.Invoke(() => { login.FindByName<ImageButton>("ImageButtonFinancialManagement").SendClicked(); return true; });
        Assert.False(_host.Invoke(() => buttons.IsVisible));
        var entry = auth.FindByName<TrainingRegister.Controls.RegisterMemberControl>("RegisterMemberCtrl").FindByName<Entry>("MemberNumber");
        _host.Invoke(() => { entry.Text = "4802"; entry.SendCompleted(); return true; });
        await Until(() => _host.Invoke(() => auth.StatusMessage) == "Ongeauthorizeerd!");
        Assert.Same(login, _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()));

        _host.Invoke(() => { auth.FindByName<Button>("ButtonCancel").SendClicked(); return true; });
        await Until(() => _host.Invoke(() => buttons.IsVisible && !auth.IsVisible));
    }
}
