using PrinoVex.Controls;
using PrinoVex.Database.Models;
using PrinoVex.SYTAREX;
using PrinoVex.SYTAREX.Controls;
using PrinoVex.SYTAREX.PageViewModels;
using PrinoVex.TrainingRegister.Controls;

namespace PrinoVex.Tests;

/// <summary>
/// The SYTAREX scores page as a weapons manager opens it from LoginPage's SYTAREX button (these run
/// with StartTests).
/// </summary>
[Collection(nameof(StartTests))]
public sealed class SytarexPageTests : StartedProgramTest
{
    /// <summary>
    /// A weapons manager (7010) who logs in, and a member (7011) with a card of this year of one
    /// SYTAREX type whose default calibre is the card's.
    /// </summary>
    private static async Task<(ShooterDataModel member, SytarexCards card)> ManagerAndMemberWithCard()
    {
        PutBackStationRoles([false, true, true, true, true, false, true]);
        await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 7010, Name = "Wapen", RowGuid = Guid.NewGuid(), WeaponsManager = true }, false);
        ShooterDataModel member = (await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 7011, Name = "Smit", RowGuid = Guid.NewGuid() }, false))!;
        Caliber caliber = await App.Engine.Database.SaveCaliber(new Caliber { Name = "9 mm", RowGuid = Guid.NewGuid() });
        SytarexTypes type = await App.Engine.Database.SaveSytarexTypes(new SytarexTypes { Name = "P", Description = "Precisie", RowGuid = Guid.NewGuid(), DefaultSytarexCaliber = caliber.RowGuid }, false);
        return (member, await App.Engine.Database.SaveSytarexCards(new SytarexCards { RowGuid = Guid.NewGuid(), MemberRowGuid = member.RowGuid, SytarexTypeRowGuid = type.RowGuid, CaliberRowGuid = caliber.RowGuid, SytarexYear = DateTime.Now.Year, SytarexCardNumber = 1 }));
    }
    /// <summary>
    /// A member's card chosen, the keypad types the scores of the targets tapped: each is stored
    /// as the card's result row, the back key takes off a digit, and a score above 150 is stored
    /// as 0; "<< Terug" closes the page.
    /// </summary>
    [Fact]
    public async Task Keypad_TypesTheScoresOfTheTappedTargets_TerugClosesThePage()
    {
        bool[] roles = StationRoles();
        try
        {
            var (member, card) = await ManagerAndMemberWithCard();

            var page = Assert.IsType<SytarexScoresPage>(await LoginThrough("ImageButtonSytarex", 7010));
            var vm = _host.Invoke(() => (SytarexScoresPageViewModel)page.BindingContext);
            var menu = page.FindByName<SYTAREX.Controls.MenuControl>("MenuCtrl");
            _host.Invoke(() => { menu.FindByName<Button>("ButtonMemberLogin").SendClicked(); return true; });
            await Until(() => _host.Invoke(() => vm.RegisterMemberCtrlIsVisible));
            var number = page.FindByName<RegisterMemberControl>("RegisterMemberCtrl").FindByName<Entry>("MemberNumber");
            _host.Invoke(() => { number.Text = "7011"; number.SendCompleted(); return true; });
            await Until(() => _host.Invoke(() => vm.SytarexTypesSelectionCtrlIsVisible && vm.MemberData.RowGuid == member.RowGuid));
            var types = page.FindByName<SytarexTypeSelectionControl>("SytarexTypeSelectionCtrl").FindByName<Picker>("PickerSytarexType");
            await Until(() => _host.Invoke(() => types.ItemsSource?.Count == 1));
            _host.Invoke(() => types.SelectedIndex = 0);
            var scoreCard = page.FindByName<SytarexScoreCardControl>("SytarexScoreCardCtrl");
            await Until(() => _host.Invoke(() => scoreCard.SytarexScoreCard.SytarexRegisteredScores.Count) == 10);

            var keypad = menu.FindByName<NumericControl>("NumericCtrl");
            void Tap(int target) => _host.Invoke(() =>
            {
                var list = scoreCard.FindByName<Syncfusion.Maui.ListView.SfListView>("LstViewSytarexScoreCard");
                list.SelectedItem = scoreCard.SytarexScoreCard.SytarexRegisteredScores.Single(s => s.CardNumber == target);
                return true;
            });
            // Each key is pressed once the score of the one before is stored, as a user types.
            async Task Key(string button, uint target, uint stored)
            {
                _host.Invoke(() => { keypad.FindByName<Button>(button).SendClicked(); return true; });
                await Until(async () => (await App.Engine.Database.GetResultsBySytarexCard(card.RowGuid)).Any(r => r.CardNumber == target && r.Score == stored));
            }

            Tap(2);
            await Key("ButtonNine", 2, 9);
            await Key("ButtonFive", 2, 95);
            await Key("ButtonBackSpace", 2, 9);
            await Key("ButtonTwo", 2, 92);
            Tap(3);
            await Key("ButtonEight", 3, 8);
            await Key("ButtonSix", 3, 86);
            await Key("ButtonFour", 3, 0);
            await Key("ButtonSeven", 3, 7);
            Assert.Equal(92u, (await App.Engine.Database.GetResultsBySytarexCard(card.RowGuid)).Single(r => r.CardNumber == 2).Score);

            _host.Invoke(() => { menu.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "<< Terug").SendClicked(); return true; });
            await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) is Views.LoginPage);
        }
        finally
        {
            App.Engine.RemoveLoggedOnUser(App.Engine.LoggedOnUser);
            PutBackStationRoles(roles);
        }
    }

    /// <summary>
    /// The gun cage's "Kaarten uitgifte" at its start page: with no member signed in it shows no
    /// targets; for a member signed in, its "SYTAREX Kaarten" shows the member's card of this year:
    /// score card 1, handed out today, offers only "Print again", card 2 only "Show", card 3
    /// neither; card 2 handed out goes into the basket (the result to be stored and a card sold);
    /// paid from the wallet at "Afrekenen", it is stored for the member beside card 1 and a label
    /// with the member's code is printed.
    /// </summary>
    [Fact]
    public async Task GunCageSytarexCards_TilesOfferTheirButtons_HandedOutAndPaid_StoredAndLabelPrinted()
    {
        bool[] roles = StationRoles();
        try
        {
            var (member, card) = await ManagerAndMemberWithCard();
            await App.Engine.Database.SaveSytarexResults(new SytarexResults { RowGuid = Guid.NewGuid(), SytarexCardRowGuid = card.RowGuid, SytarexTypeRowGuid = card.SytarexTypeRowGuid, MemberRowGuid = member.RowGuid, CardNumber = 1, CardHandOutDate = DateTime.Now }, false);
            await App.Engine.Database.SaveWallet(new Wallet { RowGuid = Guid.NewGuid(), MemberRowGuid = member.RowGuid, Balance = 10 }, false);
            var page = await GunCageStartPage(1.5);
            int printed = bpac.Printer.Printed.Count;
            var basket = Basket(page);
            var targets = page.FindByName<GunCage.Controls.TargetsHandoutControl>("TargetsHandoutCtrl");
            var menu = page.FindByName<TrainingRegister.Controls.MenuControl>("MenuCtrl");
            HostTests.Click(_host, Shown(menu, "ButtonHandoutTargets")!);
            await Task.Delay(300);
            Assert.False(_host.Invoke(() => targets.IsVisible));

            var cards = await SytarexCardsOf(page, member, card);
            (bool, bool) Offers(int tile) => (Shown(Tile(cards, tile), "Show") is not null, Shown(Tile(cards, tile), "Print again") is not null);
            await Until(() => Offers(1) == (false, true) && Offers(2) == (true, false) && Offers(3) == (false, false));
            HostTests.Click(_host, Shown(Tile(cards, 2), "Show")!);

            await Until(() => _host.Invoke(() => basket.SytarexResults.SingleOrDefault() is { CardNumber: 2 } r && r.SytarexCardRowGuid == card.RowGuid));
            await Until(() => _host.Invoke(() => basket.ReceiptItems.SingleOrDefault(i => i.LineItemName == "SYTAREX competitiekaart")?.Quantity) == 1);

            var checkout = page.FindByName<GunCage.Controls.CheckoutControl>("CheckoutCtrl");
            HostTests.Click(_host, Shown(menu, "ButtonSubmit")!);
            await Until(() => Shown(checkout, "Betaal met tegoed") is not null);
            HostTests.Click(_host, Shown(checkout, "Betaal met tegoed")!);
            await Until(async () => (await App.Engine.Database.GetResultsBySytarexCard(card.RowGuid)).Where(r => r.MemberRowGuid == member.RowGuid).Select(r => r.CardNumber).Order().SequenceEqual(new uint[] { 1, 2 }));
            await Until(() => bpac.Printer.Printed.Count == printed + 1);
            Assert.Equal(member.RowGuid.ToString(), bpac.Printer.Printed.Last().Objects["code"]);
            // The checkout closes and the page waits for the next member before the test ends.
            await Until(() => _host.Invoke(() => ((GunCage.PageViewModels.StartPageViewModel)page.BindingContext) is { RegisterMemberCtrlIsVisible: true, CheckoutCtrlIsVisible: false } && basket.MemberRowGuid == Guid.Empty));
        }
        finally
        {
            App.Engine.RemoveLoggedOnUser(App.Engine.LoggedOnUser);
            PutBackStationRoles(roles);
        }
    }

    /// <summary>
    /// A free card ("SYTAREX competitiekaart" at 0) handed out, twice: "Aanmelden" closes the
    /// basket and the next member's number is typed as soon as the login panel shows; each card is
    /// stored beside the one before with a label carrying the member's code before the next member
    /// signs in, with an empty basket. "Aanmelden" with that empty basket closes nothing.
    /// </summary>
    [Fact]
    public async Task GunCageSytarexCards_FreeCardClosedByAanmelden_StoredAndLabelPrintedBeforeTheNextLogin()
    {
        bool[] roles = StationRoles();
        try
        {
            var (member, card) = await ManagerAndMemberWithCard();
            ShooterDataModel next = (await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 7012, Name = "Bos", RowGuid = Guid.NewGuid() }, false))!;
            var page = await GunCageStartPage(0);
            int printed = bpac.Printer.Printed.Count;
            var basket = Basket(page);
            var menu = page.FindByName<TrainingRegister.Controls.MenuControl>("MenuCtrl");
            var login = page.FindByName<RegisterMemberControl>("RegisterMemberCtrl");
            for (int tile = 1; tile <= 2; tile++)
            {
                var cards = await SytarexCardsOf(page, member, card);
                await Until(() => Shown(Tile(cards, tile), "Show") is not null);
                HostTests.Click(_host, Shown(Tile(cards, tile), "Show")!);
                await Until(() => _host.Invoke(() => basket.SytarexResults.SingleOrDefault()?.CardNumber == tile && basket.ReceiptItems.Count == 1));
                HostTests.Click(_host, Shown(menu, "Aanmelden")!);
                await Until(() => _host.Invoke(() => login.IsVisible));
                TypeMember(page, next.Lid_NR);
                await Until(() => _host.Invoke(() => basket.MemberRowGuid == next.RowGuid && page.FindByName<Controls.MemberOverviewControl>("MemberOverviewCtrl").IsVisible));
                Assert.True(_host.Invoke(() => basket.ReceiptItems.Count == 0 && basket.SytarexResults.Count == 0));
                HostTests.Click(_host, Shown(menu, "Aanmelden")!);
                await Until(() => _host.Invoke(() => login.IsVisible));
                Assert.Equal(next.RowGuid, _host.Invoke(() => basket.MemberRowGuid));
            }
            Assert.Equal(new uint[] { 1, 2 }, (await App.Engine.Database.GetResultsBySytarexCard(card.RowGuid)).Where(r => r.MemberRowGuid == member.RowGuid).Select(r => r.CardNumber).Order());
            Assert.Equal([member.RowGuid.ToString(), member.RowGuid.ToString()], bpac.Printer.Printed.Skip(printed).Select(p => p.Objects["code"]));
        }
        finally
        {
            App.Engine.RemoveLoggedOnUser(App.Engine.LoggedOnUser);
            PutBackStationRoles(roles);
        }
    }

    /// <summary>
    /// The gun cage's start page as the weapons manager (7010) opens it from LoginPage, its
    /// "SYTAREX competitiekaart" at the price given; the label template the club installs, and the
    /// label printer the engine's start sets up.
    /// </summary>
    private async Task<GunCage.StartPage> GunCageStartPage(double cardPrice)
    {
        await App.Engine.Database.SaveTarget(new Target { RowGuid = Guid.NewGuid(), TargetName = "SYTAREX competitiekaart", Price = cardPrice });
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Core.Engine.GetBrivevioPath, "PrinterTemplates", "Brother")).FullName, "Sytarex.lbx"), "template");
        await App.Engine.InitializeLabelPrinter();
        var landing = Assert.IsType<Views.LandingPage>(await LoginThrough("ImageButtonGunCage", 7010));
        _host.Invoke(() => { landing.FindByName<ImageButton>("ImageButtonGunCage").SendClicked(); return true; });
        await Until(() => HostTests.Top(_host) is GunCage.StartPage);
        return (GunCage.StartPage)HostTests.Top(_host);
    }

    private Models.GunCageShoppingBasketModel Basket(GunCage.StartPage page)
        => _host.Invoke(() => ((GunCage.PageViewModels.StartPageViewModel)page.BindingContext).GunCageShoppingBasket);

    private Button? Shown(Element parent, string name) => _host.Invoke(() => parent.GetVisualTreeDescendants().OfType<Button>().FirstOrDefault(b => (b.StyleId == name || b.Text == name) && b.IsVisible));

    private void TypeMember(GunCage.StartPage page, int number)
    {
        var entry = page.FindByName<RegisterMemberControl>("RegisterMemberCtrl").FindByName<Entry>("MemberNumber");
        _host.Invoke(() => { entry.Text = number.ToString(); entry.SendCompleted(); return true; });
    }

    private static SytarexScoreCardResultControl Tile(SytarexCardControl cards, int tile) => cards.FindByName<SytarexScoreCardResultControl>("SytarexScoreCardResultCtrl" + tile);

    /// <summary>
    /// The member signs in with their number, then "Kaarten uitgifte" and "SYTAREX Kaarten": the
    /// card control shows the member's card.
    /// </summary>
    private async Task<SytarexCardControl> SytarexCardsOf(GunCage.StartPage page, ShooterDataModel member, SytarexCards card)
    {
        var basket = Basket(page);
        TypeMember(page, member.Lid_NR);
        await Until(() => _host.Invoke(() => basket.MemberRowGuid) == member.RowGuid);
        HostTests.Click(_host, Shown(page.FindByName<TrainingRegister.Controls.MenuControl>("MenuCtrl"), "ButtonHandoutTargets")!);
        var targets = page.FindByName<GunCage.Controls.TargetsHandoutControl>("TargetsHandoutCtrl");
        await Until(() => _host.Invoke(() => targets.IsVisible) && Shown(targets, "SYTAREX Kaarten") is not null);
        HostTests.Click(_host, Shown(targets, "SYTAREX Kaarten")!);
        var cards = page.FindByName<SytarexCardControl>("SytarexCardCtrl");
        await Until(() => _host.Invoke(() => cards.IsVisible && cards.SytarexCardRowGuid == card.RowGuid));
        return cards;
    }
}
