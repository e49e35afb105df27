using PrinoVex.Database.Models;
using PrinoVex.SYTAREX;
using PrinoVex.SYTAREX.Controls;
using PrinoVex.SYTAREX.Models;
using PrinoVex.SYTAREX.PageViewModels;
using PrinoVex.TrainingRegister.Controls;

namespace PrinoVex.Tests;

/// <summary>
/// The SYTAREX scores page and the gun cage's start page on the started program, opened and
/// driven through their menus as the program does it (these run with StartTests).
/// </summary>
[Collection(nameof(StartTests))]
public sealed class GunCageStartTests : StartedProgramTest
{
    private static async Task<(ShooterDataModel member, SytarexTypes type, SytarexCards card)> MemberWithCard()
    {
        ShooterDataModel member = (await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 7002, Name = "Bakker", RowGuid = Guid.NewGuid() }, false))!;
        Caliber caliber = await App.Engine.Database.SaveCaliber(new Caliber { Name = "9 mm", RowGuid = Guid.NewGuid() });
        SytarexTypes type = await App.Engine.Database.SaveSytarexTypes(new SytarexTypes { Name = "P", Description = "Precisie", RowGuid = Guid.NewGuid() }, false);
        SytarexCards card = await App.Engine.Database.SaveSytarexCards(new SytarexCards { RowGuid = Guid.NewGuid(), MemberRowGuid = member.RowGuid, SytarexTypeRowGuid = type.RowGuid, CaliberRowGuid = caliber.RowGuid, SytarexYear = DateTime.Now.Year });
        return (member, type, card);
    }

    private void Click(Element parent, string button) =>
        _host.Invoke(() => { parent.FindByName<Button>(button).SendClicked(); return true; });

    /// <summary>
    /// The login's SytarexPage route opens the scores page; the member typed in at the login, the
    /// SYTAREX type and the card's calibre chosen, a score entered on the card is stored.
    /// </summary>
    [Fact]
    public async Task ScoresPage_OpensByRoute_ScoreEnteredIsStored()
    {
        var (member, type, card) = await MemberWithCard();
        await _host.Invoke(() => Views.Routing.GoToAsync("SytarexPage"));
        var page = Assert.IsType<SytarexScoresPage>(_host.Invoke(() => App.Page.Navigation.NavigationStack.LastOrDefault()));
        var vm = (SytarexScoresPageViewModel)page.BindingContext;

        Click(page.FindByName<SYTAREX.Controls.MenuControl>("MenuCtrl"), "ButtonMemberLogin");
        await Until(() => _host.Invoke(() => vm.RegisterMemberCtrlIsVisible));
        _host.Invoke(() => { page.FindByName<RegisterMemberControl>("RegisterMemberCtrl").SetMemberID(7002); return true; });
        await Until(() => _host.Invoke(() => vm.SytarexTypesSelectionCtrlIsVisible && vm.MemberData.RowGuid == member.RowGuid));

        var types = page.FindByName<SytarexTypeSelectionControl>("SytarexTypeSelectionCtrl").FindByName<Picker>("PickerSytarexType");
        await Until(() => _host.Invoke(() => types.ItemsSource?.Count == 1));
        _host.Invoke(() => types.SelectedIndex = 0);
        Assert.True(_host.Invoke(() => vm.GridSytarexScoreCardCtrlIsVisible && vm.SytarexType.RowGuid == type.RowGuid));

        // The member's one card of this type is chosen for them; the score card shows its targets.
        var scoreCard = page.FindByName<SytarexScoreCardControl>("SytarexScoreCardCtrl");
        await Until(() => _host.Invoke(() => scoreCard.SytarexScoreCard.SytarexRegisteredScores.Count) == 10);
        _host.Invoke(() => scoreCard.SytarexScoreCard.SytarexRegisteredScores.Single(s => s.CardNumber == 3).Score = 95);

        await Until(async () => (await App.Engine.Database.GetResultsBySytarexCard(card.RowGuid)).Any(r => r.CardNumber == 3 && r.Score == 95));
    }

    /// <summary>
    /// The menu's card-type item needs a member: without one the page stays at the login.
    /// </summary>
    [Fact]
    public async Task ScoresPage_TypeChoiceWithoutMember_StaysAtLogin()
    {
        await _host.Invoke(() => Views.Routing.GoToAsync("SytarexPage"));
        var page = Assert.IsType<SytarexScoresPage>(_host.Invoke(() => App.Page.Navigation.NavigationStack.LastOrDefault()));
        var vm = (SytarexScoresPageViewModel)page.BindingContext;

        Click(page.FindByName<SYTAREX.Controls.MenuControl>("MenuCtrl"), "ButtonSelectSYTAREXType");
        await Task.Delay(200);

        Assert.False(_host.Invoke(() => vm.SytarexTypesSelectionCtrlIsVisible));
        Assert.Equal(Models.EnumSytarexMenuItems.member_login, _host.Invoke(() => vm.ActiveMenuItem));
    }

    /// <summary>
    /// The gun cage's start page: the member typed in at its login is signed in and becomes the
    /// basket's member; its menu's SYTAREX item opens the scores page on top.
    /// </summary>
    [Fact]
    public async Task GunCageStartPage_MemberSignedIn_MenuOpensTheScoresPage()
    {
        var (member, _, _) = await MemberWithCard();
        var page = _host.Invoke(() => new GunCage.StartPage());
        await _host.Invoke(() => App.Page.Navigation.PushAsync(page));
        var vm = (GunCage.PageViewModels.StartPageViewModel)page.BindingContext;

        _host.Invoke(() => { page.FindByName<RegisterMemberControl>("RegisterMemberCtrl").SetMemberID(7002); return true; });
        await Until(() => _host.Invoke(() => vm.GunCageShoppingBasket.MemberRowGuid) == member.RowGuid);
        await Until(() => App.Engine.Database.IsAttendanceRegistered(member.RowGuid, DateTime.Now.Date));

        Click(page.FindByName<TrainingRegister.Controls.MenuControl>("MenuCtrl"), "ButtonSytarexScores");
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.LastOrDefault()) is SytarexScoresPage);
    }

    /// <summary>
    /// The start page's menu dispatch: the weapon hand-out needs a member (without one the page
    /// returns to the login); with the member signed in it shows the hand-out control, and the
    /// checkout item the checkout, both on the page's basket.
    /// </summary>
    [Fact]
    public async Task GunCageStartPage_MenuHandoutNeedsMember_ThenReachesTheControls()
    {
        await MemberWithCard();
        var page = _host.Invoke(() => new GunCage.StartPage());
        await _host.Invoke(() => App.Page.Navigation.PushAsync(page));
        var vm = (GunCage.PageViewModels.StartPageViewModel)page.BindingContext;
        var menu = page.FindByName<TrainingRegister.Controls.MenuControl>("MenuCtrl");

        Click(menu, "ButtonHandoutWeapon");
        await Until(() => _host.Invoke(() => vm.RegisterMemberCtrlIsVisible));
        Assert.False(_host.Invoke(() => vm.WeaponsHandoutCtrlIsVisible));

        _host.Invoke(() => { page.FindByName<RegisterMemberControl>("RegisterMemberCtrl").SetMemberID(7002); return true; });
        await Until(() => _host.Invoke(() => vm.GunCageShoppingBasket.MemberRowGuid) != Guid.Empty);
        Click(menu, "ButtonHandoutWeapon");
        await Until(() => _host.Invoke(() => vm.WeaponsHandoutCtrlIsVisible));
        Assert.Same(vm.GunCageShoppingBasket, _host.Invoke(() => page.FindByName<GunCage.Controls.WeaponsHandoutControl>("WeaponsHandoutCtrl").GunCageShoppingBasket));

        Click(menu, "ButtonSubmit");
        await Until(() => _host.Invoke(() => vm.CheckoutCtrlIsVisible && !vm.WeaponsHandoutCtrlIsVisible));
        Assert.Same(vm.GunCageShoppingBasket, _host.Invoke(() => page.FindByName<GunCage.Controls.CheckoutControl>("CheckoutCtrl").GunCageShoppingBasket));
    }
}
