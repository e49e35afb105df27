using PrinoVex.Database.Models;
using PrinoVex.GunCage.Controls;
using PrinoVex.Models;

namespace PrinoVex.Tests;

/// <summary>
/// The gun cage's jobs through its controls, on the app engine's own database (a data folder of
/// the test's own; the start sets the process-wide platform parts, so these run with StartTests).
/// </summary>
[Collection(nameof(StartTests))]
public sealed class GunCageTests : StartedProgramTest
{
    private static async Task<(ShooterDataModel member, Weapons weapon)> MemberAndClubWeapon()
    {
        ShooterDataModel member = (await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 4711, Name = "Visser", RowGuid = Guid.NewGuid() }, false))!;
        var weapon = new Weapons { Name = "Clubpistool", WeaponClubNumber = 7, Available = true, Status = "Beschikbaar", RowGuid = Guid.NewGuid() };
        await App.Engine.Database.SaveWeapon(weapon, false);
        return (member, weapon);
    }

    /// <summary>
    /// The weapon is typed in by its club number and handed out: its hand-out is stored (the save
    /// answers new_registration) and the weapon is lent to the member; the hand-in control then
    /// takes it back from the member's list.
    /// </summary>
    [Fact]
    public async Task Weapon_HandedOut_ThenHandedIn()
    {
        var (member, weapon) = await MemberAndClubWeapon();
        var basket = _host.Invoke(() => new GunCageShoppingBasketModel { MemberRowGuid = member.RowGuid });
        bool next = false;

        var handout = _host.Invoke(() =>
        {
            var control = new WeaponsHandoutControl { GunCageShoppingBasket = basket };
            control.OnNext += (_, _) => next = true;
            control.WeaponNumber = "7";
            return control;
        });
        await Until(() => Task.FromResult(_host.Invoke(() => handout.SelectedWeapon.RowGuid) == weapon.RowGuid));
        _host.Invoke(() => { handout.FindByName<Button>("ButtonHandoutWeapon").SendClicked(); return true; });
        await Until(async () => !(await App.Engine.Database.GetWeaponByGuid(weapon.RowGuid)).Available);

        Weapons lent = await App.Engine.Database.GetWeaponByGuid(weapon.RowGuid);
        Assert.Equal(member.RowGuid, lent.MemberRowGuid);
        Assert.Equal("Uitgeleend", lent.Status);
        Assert.Equal(lent.WeaponsHandoutHistoryRowGuid, (await App.Engine.Database.GetWeaponHandoutHistoryByWeaponRowGuid(weapon.RowGuid)).RowGuid);
        Assert.True(await App.Engine.Database.HasLoanedWeapon(member.RowGuid));
        await Until(() => Task.FromResult(next));

        var handIn = _host.Invoke(() => new WeaponHandInControl { GunCageShoppingBasket = basket });
        _host.Invoke(() => { handIn.ReloadData(); return true; });
        await Until(() => Task.FromResult(_host.Invoke(() => handIn.FindByName<CollectionView>("lvWeapons").ItemsSource is List<Weapons> { Count: 1 })));
        _host.Invoke(() => { var list = handIn.FindByName<CollectionView>("lvWeapons"); list.SelectedItem = ((List<Weapons>)list.ItemsSource).Single(); return true; });
        await Until(() => Task.FromResult(_host.Invoke(() => handIn.SelectedWeapon.RowGuid) == weapon.RowGuid));
        _host.Invoke(() => { handIn.FindByName<Button>("ButtonNext").SendClicked(); return true; });
        await Until(async () => (await App.Engine.Database.GetWeaponByGuid(weapon.RowGuid)).Available);

        Assert.False(await App.Engine.Database.HasLoanedWeapon(member.RowGuid));
        Assert.Equal(Guid.Empty, (await App.Engine.Database.GetWeaponHandoutHistoryByWeaponRowGuid(weapon.RowGuid)).RowGuid);
    }

    /// <summary>
    /// The hand-out's weapon choice lists the club weapons of the chosen type and calibre; a weapon
    /// deleted from the club's weapons is not among them.
    /// </summary>
    [Fact]
    public async Task WeaponChoice_LeavesOutADeletedWeapon()
    {
        Guid type = Guid.NewGuid(), caliber = Guid.NewGuid();
        Weapons Weapon(int number) => new() { Name = "Clubpistool", WeaponClubNumber = number, Available = true, WeaponTypesRowGuid = type, CaliberTypesRowGuid = caliber, RowGuid = Guid.NewGuid() };
        Weapons deleted = Weapon(8), kept = Weapon(9);
        await App.Engine.Database.SaveWeapon(deleted, false);
        Assert.True(await App.Engine.Database.DeleteWeapon(deleted.RowGuid));
        await App.Engine.Database.SaveWeapon(kept, false);

        var choice = _host.Invoke(() => new WeaponSelectionControl { GunCageShoppingBasket = new GunCageShoppingBasketModel { WeaponTypesRowGuid = type, CaliberTypesRowGuid = caliber }, Refresh = true });
        List<Guid> Listed() => _host.Invoke(() => choice.FindByName<Grid>("GridWeapons").Children.OfType<CustomControls.BrivevioButton>().Select(b => b.RowGuid).ToList());
        await Until(() => Task.FromResult(Listed().Contains(kept.RowGuid)));
        Assert.Equal([kept.RowGuid], Listed());
    }

    /// <summary>
    /// Ammunition sold at the gun cage and paid in cash at the checkout: the cash button books the
    /// sale (cash, the basket's total) and takes the rounds from the stock; Afronden closes the
    /// basket.
    /// </summary>
    [Fact]
    public async Task Checkout_PaidInCash_SaleBookedAndStockTaken()
    {
        var (member, _) = await MemberAndClubWeapon();
        var ammunition = new Ammunition { RowGuid = Guid.NewGuid(), Description = "9mm FMJ", Vendor = "Geco", Amount = 500, AmountPerUnit = 50, Price = 12.5, IsForSale = true };
        AmmunitionModel model = await ForSale(ammunition);
        var basket = _host.Invoke(() => new GunCageShoppingBasketModel { MemberRowGuid = member.RowGuid });
        _host.Invoke(() => { basket.AddAmmunition(model, 100, false, false); return true; });

        var checkout = _host.Invoke(() => new CheckoutControl { GunCageShoppingBasket = basket });
        await _host.Invoke(() => checkout.ReloadData());
        Button Named(string text) => _host.Invoke(() => checkout.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == text));
        Button cash = Named("Betaal met contant"), finalize = Named("Afronden");
        _host.Invoke(() => { cash.SendClicked(); return true; });
        await Until(async () => (await App.Engine.Database.GetSalesDataByMemberGuidAsync(member.RowGuid)).Count == 1);

        SalesData sale = (await App.Engine.Database.GetSalesDataByMemberGuidAsync(member.RowGuid)).Single();
        Assert.Equal(EnumPaymentType.cash, sale.PaymentType);
        Assert.Equal(25.0, sale.TotalPrice, 3);
        await Until(async () => (await App.Engine.Database.GetAmmunitionByGuid(ammunition.RowGuid)).Amount == 400);
        _host.Invoke(() => { finalize.SendClicked(); return true; });
        await Until(() => _host.Invoke(() => basket.ReceiptItems.Count == 0 && basket.MemberRowGuid == Guid.Empty));
    }

    private static async Task<AmmunitionModel> ForSale(Ammunition ammunition)
    {
        await App.Engine.Database.SaveAmmunition(ammunition, false);
        return await AmmunitionModel.Convert(await App.Engine.Database.GetAmmunitionByGuid(ammunition.RowGuid));
    }

    /// <summary>
    /// A wallet that covers the basket pays it: the lines are booked on credit and the wallet is
    /// debited; a wallet short of the total is refused and nothing is booked.
    /// </summary>
    [Fact]
    public async Task Wallet_PaysWhenItCovers_RefusedWhenShort()
    {
        var (member, _) = await MemberAndClubWeapon();
        await App.Engine.Database.SaveWallet(new Wallet { RowGuid = Guid.NewGuid(), MemberRowGuid = member.RowGuid, Balance = 30.0 }, false);
        AmmunitionModel model = await ForSale(new Ammunition { RowGuid = Guid.NewGuid(), Description = "9mm FMJ", Amount = 500, AmountPerUnit = 50, Price = 12.5, IsForSale = true });
        var basket = _host.Invoke(() => new GunCageShoppingBasketModel { MemberRowGuid = member.RowGuid });
        var short_ = _host.Invoke(() => new GunCageShoppingBasketModel { MemberRowGuid = member.RowGuid });
        _host.Invoke(() => { basket.AddAmmunition(model, 100, false, false); short_.AddAmmunition(model, 200, false, false); return true; });

        Assert.False(await short_.CreatePaymentWallet("Tegoed"));
        Assert.Empty(await App.Engine.Database.GetSalesDataByMemberGuidAsync(member.RowGuid));

        // What the checkout's wallet button calls (CheckoutControl.ButtonPaymentProcessed_Clicked).
        Assert.True(await basket.CreatePaymentWallet("Tegoed"));

        Assert.Equal(EnumPaymentType.credit, (await App.Engine.Database.GetSalesDataByMemberGuidAsync(member.RowGuid)).Single().PaymentType);
        Assert.Equal(5.0, (await App.Engine.Database.GetMemberWalletByGuidAsync(member.RowGuid)).Balance, 3);
    }

    /// <summary>
    /// A line set to zero (what the hand-outs store for an emptied quantity) leaves the basket, and
    /// its price leaves the total.
    /// </summary>
    [Fact]
    public async Task LineSetToZero_LeavesTheTotal()
    {
        AmmunitionModel model = await ForSale(new Ammunition { RowGuid = Guid.NewGuid(), Description = "9mm FMJ", Amount = 500, AmountPerUnit = 50, Price = 12.5, IsForSale = true });
        var basket = _host.Invoke(() => new GunCageShoppingBasketModel());
        _host.Invoke(() => { basket.AddAmmunition(model, 100, false, false); basket.AddAmmunition(model, 0, false, false); return true; });

        Assert.Empty(_host.Invoke(() => basket.ReceiptItems));
        Assert.Equal(0.0, _host.Invoke(() => basket.TotalPrice));
    }

    /// <summary>
    /// The customer display opens through the login page's route and shows what the gun cage
    /// sends through live sync (the message queue's live-sync handlers): the member, the weapon
    /// and the basket.
    /// </summary>
    [Fact]
    public async Task Display_OpensByRoute_ShowsWhatTheGunCageSends()
    {
        var (member, weapon) = await MemberAndClubWeapon();
        await _host.Invoke(() => Views.Routing.GoToAsync("DisplayGunCagePage"));
        var display = _host.Invoke(() => App.Page.Navigation.NavigationStack.LastOrDefault()) as GunCageDisplay.StartPage;
        Assert.NotNull(display);
        var shown = _host.Invoke(() => (GunCageDisplay.PageViewModels.StartPageViewModel)display.BindingContext);

        void LiveSync(string handler, object value) => _host.Invoke(() =>
            typeof(Core.MessageQueue).GetMethod(handler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(App.Engine.MessageQueue, [null, value]));
        LiveSync("LiveSyncServer_OnUpdateGunCageDisplayMemberData", member.RowGuid);
        LiveSync("LiveSyncServer_OnUpdateGunCageDisplayWeaponData", weapon.RowGuid);
        LiveSync("LiveSyncServer_OnUpdateGunCageDisplayShoppingBasket", new List<ReceiptItem> { new() { LineItemName = "Schietkaart", Quantity = 2, PricePerItem = 1.5 } });

        await Until(() => Task.FromResult(_host.Invoke(() => shown.MemberData?.RowGuid == member.RowGuid && shown.SelectedWeapon?.RowGuid == weapon.RowGuid && shown.SalesReceiptCtrlIsVisible)));
        Assert.True(_host.Invoke(() => shown.MemberOverviewCtrlIsVisible));
        Assert.Equal("Schietkaart", _host.Invoke(() => shown.ReceiptItemList.Single().LineItemName));
    }

    /// <summary>
    /// At the checkout the SYTAREX card (sale mode) shows the member's card of this year; handing
    /// out the first score card puts the result and one competition card in the basket.
    /// </summary>
    [Fact]
    public async Task SytarexCard_HandedOutAtCheckout_PutsTheCardInTheBasket()
    {
        var (member, _) = await MemberAndClubWeapon();
        Caliber caliber = await App.Engine.Database.SaveCaliber(new Caliber { RowGuid = Guid.NewGuid(), Name = "9mm" }, false);
        SytarexTypes type = await App.Engine.Database.SaveSytarexTypes(new SytarexTypes { RowGuid = Guid.NewGuid(), Name = "Pistool", DefaultSytarexCaliber = caliber.RowGuid }, false);
        SytarexCards card = await App.Engine.Database.SaveSytarexCards(new SytarexCards { RowGuid = Guid.NewGuid(), MemberRowGuid = member.RowGuid, SytarexTypeRowGuid = type.RowGuid, CaliberRowGuid = caliber.RowGuid, SytarexYear = DateTime.Now.Year, SytarexCardNumber = 1 });
        await App.Engine.Database.SaveTarget(new Target { RowGuid = Guid.NewGuid(), TargetName = "SYTAREX competitiekaart", Price = 2.5 }, false);
        var basket = _host.Invoke(() => new GunCageShoppingBasketModel { MemberRowGuid = member.RowGuid });

        var control = _host.Invoke(() => new SYTAREX.Controls.SytarexCardControl { SaleMode = true, GunCageShoppingBasket = basket, MemberDataRowGuid = member.RowGuid });
        _host.Invoke(() => control.Show = true);
        await Until(() => _host.Invoke(() => control.SytarexCardRowGuid) == card.RowGuid);
        var first = _host.Invoke(() => control.FindByName<SYTAREX.Controls.SytarexScoreCardResultControl>("SytarexScoreCardResultCtrl1"));
        await Until(() => _host.Invoke(() => first.ButtonHandOutIsVisible));
        _host.Invoke(() => { first.FindByName<Button>("ButtonHandOut").SendClicked(); return true; });

        await Until(() => _host.Invoke(() => basket.ReceiptItems.Count) == 1);
        Assert.Equal(1u, _host.Invoke(() => basket.SytarexResults.Single().CardNumber));
        Assert.Equal(card.RowGuid, _host.Invoke(() => basket.SytarexResults.Single().SytarexCardRowGuid));
        Assert.Equal(2.5, _host.Invoke(() => basket.ReceiptItems.Single().PricePerItem), 3);
    }

    /// <summary>
    /// The stock actions move rounds of a calibre from the stock to the ammunition for sale; a move
    /// of more rounds than the stock holds is refused and changes nothing.
    /// </summary>
    [Fact]
    public async Task AmmunitionStock_MovedToForSale_MoreThanHeldRefused()
    {
        Caliber caliber = await App.Engine.Database.SaveCaliber(new Caliber { RowGuid = Guid.NewGuid(), Name = "9mm" }, false);
        var stock = new Ammunition { RowGuid = Guid.NewGuid(), Description = "9mm voorraad", CaliberRowGuid = caliber.RowGuid, Amount = 1000 };
        var forSale = new Ammunition { RowGuid = Guid.NewGuid(), Description = "9mm verkoop", CaliberRowGuid = caliber.RowGuid, Amount = 50, IsForSale = true };
        await App.Engine.Database.SaveAmmunition(stock, false);
        await App.Engine.Database.SaveAmmunition(forSale, false);

        var actions = _host.Invoke(() => new AmmoStockActionsControl { Caliber = caliber });
        await Until(() => _host.Invoke(() => actions.AmountInStock) == "1000");
        _host.Invoke(() => { actions.AmountToTransfer = 200; actions.FindByName<Button>("ButtonMoveStock").SendClicked(); return true; });

        await Until(() => _host.Invoke(() => actions.ForSaleStock) == "250");
        Assert.Equal(800, (await App.Engine.Database.GetAmmunitionByGuid(stock.RowGuid)).Amount);
        Assert.False(await App.Engine.Database.MoveAmmunitionStockToForSale(stock.RowGuid, forSale.RowGuid, 801));
        Assert.Equal(250, (await App.Engine.Database.GetAmmunitionByGuid(forSale.RowGuid)).Amount);
    }

    /// <summary>
    /// The start-of-day cash count: the register holds the day's cash sales; a count that matches
    /// it books a start-of-day correction of nothing and closes the page.
    /// </summary>
    [Fact]
    public async Task StartOfDay_CountMatchingTheRegister_BooksTheCorrectionAndCloses()
    {
        Guid system = App.Engine.Database.SystemRowGuid;
        await App.Engine.Database.SaveSalesData(new SalesData { LineItemName = "9mm", Quantity = 1, PricePerItem = 5, TotalPrice = 5, PaymentType = EnumPaymentType.cash, ItemType = ReceiptItem.eItemType.ammunition, MemberRowGuid = Guid.NewGuid() }, false);
        bool finished = false;

        var page = _host.Invoke(() => new GunCage.StartOfDayPage(Enums.GlobalDefaults.eChashManagementTypes.SOD, "Schietbaan"));
        page.Finished += (_, _) => finished = true;
        await _host.Invoke(() => App.Page.Navigation.PushAsync(page));
        var count = _host.Invoke(() => page.FindByName<Controls.CashCalculatorControl>("CashCalculatorCtrl"));
        await Until(() => _host.Invoke(() => count.TotalCashInRegister) == 5);
        _host.Invoke(() => { count.FiveEuroBills = 1; return true; });
        _host.Invoke(() => { page.FindByName<Button>("ButtonStartOfDayCorrection").SendClicked(); return true; });

        await Until(() => finished);
        SalesData correction = (await App.Engine.Database.GetSalesDataByMemberGuidAsync(system)).Single(s => s.LineItemName == "!!Kas correctie (begin dag)!!");
        Assert.Equal(0.0, correction.TotalPrice);
        Assert.DoesNotContain(page, _host.Invoke(() => App.Page.Navigation.NavigationStack.ToList()));
    }
}
