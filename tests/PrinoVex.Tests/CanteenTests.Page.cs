using PrinoVex.Canteen;
using PrinoVex.Canteen.Controls;
using PrinoVex.Canteen.PageViewModels;
using PrinoVex.Database.Models;
using CashManagementControl = PrinoVex.GunCage.Controls.CashManagementControl;
using PrinoVex.GunCage.PageViewModels;
using PrinoVex.Models;
using PrinoVex.TrainingRegister.Controls;
using MenuControl = PrinoVex.Canteen.Controls.MenuControl;

namespace PrinoVex.Tests;

/// <summary>
/// The canteen's sales through the page the login opens (held in the test project until the
/// page builds).
/// </summary>
public sealed partial class CanteenTests
{
    /// <summary>
    /// The canteen page as the login's area routing opens it, with a member handed on by the
    /// register control, a product in the basket and the member's wallet.
    /// </summary>
    private async Task<(CanteenPage page, ShooterDataModel member, CanteenItems cola)> OpenSale(double walletBalance)
    {
        ShooterDataModel member = (await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 4713, Name = "Visser", RowGuid = Guid.NewGuid() }, false))!;
        if (walletBalance > 0)
            await App.Engine.Database.SaveWallet(new Wallet { RowGuid = Guid.NewGuid(), MemberRowGuid = member.RowGuid, Balance = walletBalance }, false);
        CanteenItems cola = await App.Engine.Database.SaveCanteenItem(new CanteenItems { LineItemName = "Cola", PricePerItem = 2.5, Amount = 10 }, false);

        await _host.Invoke(() => Views.Routing.GoToAsync("CanteenPage"));
        var page = Assert.IsType<CanteenPage>(_host.Invoke(() => App.Page.Navigation.NavigationStack.LastOrDefault()));
        _host.Invoke(() => { page.FindByName<RegisterMemberControl>("RegisterMemberCtrl").SetMemberID(4713); return true; });
        var basket = _host.Invoke(() => ((CanteenPageViewModel)page.BindingContext).CanteenShoppingBasket);
        await Until(() => basket.MemberRowGuid == member.RowGuid);
        Assert.True(await _host.Invoke(() => page.FindByName<CanteenSalesControl>("CanteenSalesCtrl").TryAddProduct(cola.RowGuid, 2)));
        return (page, member, cola);
    }

    private static async Task<List<SalesData>> Sales(Guid member) =>
        (await App.Engine.Database.GetSalesData(DateTime.Now.Date)).Where(s => s.MemberRowGuid == member).ToList();

    /// <summary>
    /// A sale on account: the checkout's on-account button books the basket on the member's
    /// wallet, debits it, takes the products from stock and empties the basket.
    /// </summary>
    [Fact]
    public async Task Sale_OnAccount_IsBookedAndDebitsTheWallet()
    {
        var (page, member, cola) = await OpenSale(10);

        _host.Invoke(() => { page.FindByName<CheckoutControl>("CheckoutCtrl").FindByName<Button>("ButtonPaymentManagement").SendClicked(); return true; });
        await Until(() => Sales(member.RowGuid).Result.Count == 1);
        SalesData sale = Assert.Single(await Sales(member.RowGuid));
        Assert.Equal(("Cola", 2, 5.0, EnumPaymentType.credit), (sale.LineItemName, sale.Quantity, sale.TotalPrice, sale.PaymentType));
        await Until(() => App.Engine.Database.GetMemberWalletByGuidAsync(member.RowGuid).Result.Balance == 5);
        Assert.Equal(8u, (await App.Engine.Database.GetCanteenItemByGuid(cola.RowGuid)).Amount);
        await Until(() => _host.Invoke(() => ((CanteenPageViewModel)page.BindingContext).CanteenShoppingBasket.ReceiptItems.Count == 0));
    }

    /// <summary>
    /// A cash sale with a top-up, from LoginPage's canteen button: the menu's "Tegoed ophogen" and
    /// the panel's "Naar afrekenen..." go on to the checkout, with no top-up line for an empty
    /// amount and with one beside the products for "20,00", and "Betaling verwerkt" shown beside
    /// the lines; "Contant" books all lines as cash and
    /// the wallet rises by the top-up alone.
    /// </summary>
    [Fact]
    public async Task Sale_Cash_BooksLinesAndTopsUpTheWallet()
    {
        bool[] roles = StationRoles();
        try
        {
            var (page, viewModel, customer) = await OpenTill(walletBalance: 12);
            var (topUp, checkout) = (page.FindByName<TopUpBalanceControl>("TopUpBalanceCtrl"), page.FindByName<CheckoutControl>("CheckoutCtrl"));
            foreach (var (amount, lines) in new[] { ("", 2), ("20,00", 3) })
            {
                _host.Invoke(() => { page.FindByName<MenuControl>("MenuCtrl").FindByName<Button>("ButtonTopUpBalance").SendClicked(); return true; });
                await Until(() => _host.Invoke(() => viewModel.TopUpBalanceCtrlIsVisible && !viewModel.CheckoutCtrlIsVisible));
                _host.Invoke(() => { topUp.FindByName<Entry>("BrivevioEntryTopUpAmount").Text = amount; topUp.FindByName<Button>("ButtonToCheckout").SendClicked(); return true; });
                await Until(() => _host.Invoke(() => viewModel.CheckoutCtrlIsVisible && !viewModel.TopUpBalanceCtrlIsVisible && checkout.ReceiptItemList?.Count == lines
                    && checkout.FindByName<Button>("ButtonPaymentProcessed").IsVisible));
            }

            Pay(page, "ButtonPaymentCash");
            await Until(() => Sales(customer.RowGuid).Result.Count == 3);
            Assert.All(await Sales(customer.RowGuid), s => Assert.Equal(EnumPaymentType.cash, s.PaymentType));
            Assert.Equal(25.5, (await Sales(customer.RowGuid)).Sum(s => s.TotalPrice));
            await Until(() => App.Engine.Database.GetMemberWalletByGuidAsync(customer.RowGuid).Result.Balance == 32);
            await Until(() => Directory.GetFiles(Core.Engine.GetPdfPath, "Kassabon_*.pdf").Length == 1);
        }
        finally
        {
            App.Engine.RemoveLoggedOnUser(App.Engine.LoggedOnUser);
            PutBackStationRoles(roles);
        }
    }

    /// <summary>
    /// On account with a wallet short of the basket: nothing is booked, the wallet stays and the
    /// basket is kept for another payment.
    /// </summary>
    [Fact]
    public async Task Sale_OnAccount_RefusedWhenTheWalletIsShort()
    {
        var (page, member, _) = await OpenSale(4);

        _host.Invoke(() => { page.FindByName<CheckoutControl>("CheckoutCtrl").FindByName<Button>("ButtonPaymentManagement").SendClicked(); return true; });
        var viewModel = _host.Invoke(() => (CanteenPageViewModel)page.BindingContext);
        await Until(() => _host.Invoke(() => viewModel.GridStatusMessageIsVisible));
        Assert.Empty(await Sales(member.RowGuid));
        Assert.Equal(4, (await App.Engine.Database.GetMemberWalletByGuidAsync(member.RowGuid)).Balance);
        Assert.Single(_host.Invoke(() => viewModel.CanteenShoppingBasket.ReceiptItems));
    }
    /// <summary>
    /// The menu's panels: the sales panel opens only once the basket has a customer; before that
    /// the click leaves every panel hidden.
    /// </summary>
    [Fact]
    public async Task Menu_CanteenSales_NeedsACustomer()
    {
        await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 4715, Name = "Mulder", RowGuid = Guid.NewGuid() }, false);
        await _host.Invoke(() => Views.Routing.GoToAsync("CanteenPage"));
        var page = Assert.IsType<CanteenPage>(_host.Invoke(() => App.Page.Navigation.NavigationStack.LastOrDefault()));
        var viewModel = _host.Invoke(() => (CanteenPageViewModel)page.BindingContext);
        void Click() => _host.Invoke(() => { page.FindByName<MenuControl>("MenuCtrl").FindByName<Button>("ButtonCanteenSales").SendClicked(); return true; });

        Click();
        await Task.Delay(300);
        Assert.False(_host.Invoke(() => viewModel.CanteenSalesCtrlIsVisible));

        _host.Invoke(() => { page.FindByName<RegisterMemberControl>("RegisterMemberCtrl").SetMemberID(4715); return true; });
        await Until(() => viewModel.CanteenShoppingBasket.MemberRowGuid != Guid.Empty);
        Click();
        await Until(() => _host.Invoke(() => viewModel.CanteenSalesCtrlIsVisible && viewModel.MemberOverviewCtrlIsVisible));
    }

    /// <summary>
    /// The menu's "Toon verkoop" pushes one sales overview, also once the canteen page has appeared
    /// again (back from the overview it pushed), and the overview's "Sluiten" leads back to the
    /// canteen page.
    /// </summary>
    [Fact]
    public async Task Menu_SalesOverview_OnePagePerTap_AlsoWhenShownAgain()
    {
        bool[] roles = StationRoles();
        try
        {
            await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 4717, Name = "Kok", RowGuid = Guid.NewGuid(), CanteenManager = true }, false);
            PutBackStationRoles([false, true, true, true, true, false, true]);
            var page = Assert.IsType<CanteenPage>(await LoginThrough("ImageButtonCanteen", 4717));
            Page Top() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last());
            foreach (int shown in new[] { 1, 2 })
            {
                _host.Invoke(() => { page.FindByName<MenuControl>("MenuCtrl").FindByName<Button>("ButtonSalesOverview").SendClicked(); return true; });
                await Until(() => Top() is SalesOverviewPage);
                await Task.Delay(300);
                Assert.Single(_host.Invoke(() => App.Page.Navigation.NavigationStack.OfType<SalesOverviewPage>().ToList()));
                var close = Top().FindByName<Button>("ButtonClosePage");
                _host.Invoke(() => { close.SendClicked(); return true; });
                await Until(() => Top() == page);
            }
        }
        finally
        {
            PutBackStationRoles(roles);
        }
    }

    /// <summary>
    /// Back on the canteen page with a customer chosen (from the petty cash page the menu opened),
    /// the page works out its menu item again (member login) and highlights it on the main thread.
    /// </summary>
    [Fact]
    public async Task Page_ShownAgain_HighlightsMemberLoginOnTheMainThread()
    {
        await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 4718, Name = "Smit", RowGuid = Guid.NewGuid() }, false);
        await _host.Invoke(() => Views.Routing.GoToAsync("CanteenPage"));
        var page = Assert.IsType<CanteenPage>(_host.Invoke(() => App.Page.Navigation.NavigationStack.LastOrDefault()));
        var viewModel = _host.Invoke(() => (CanteenPageViewModel)page.BindingContext);
        var menu = _host.Invoke(() => page.FindByName<MenuControl>("MenuCtrl"));
        _host.Invoke(() => { page.FindByName<RegisterMemberControl>("RegisterMemberCtrl").SetMemberID(4718); return true; });
        await Until(() => viewModel.CanteenShoppingBasket.MemberRowGuid != Guid.Empty);
        var onMainThread = new List<bool>();
        _host.Invoke(() => { menu.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(MenuControl.MenuItemHighlight)) lock (onMainThread) onMainThread.Add(_host.IsMainThread); }; return true; });

        _host.Invoke(() => { menu.FindByName<Button>("ButtonCashManagement").SendClicked(); return true; });
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.LastOrDefault()) is CashManagementPage);
        _host.Invoke(() => { App.Page.Navigation.NavigationStack.Last().FindByName<Button>("ButtonClose").SendClicked(); return true; });
        await Until(() => _host.Invoke(() => menu.MenuItemHighlight == Canteen.Models.EnumCanteenMenuItems.member_login));
        lock (onMainThread) Assert.All(onMainThread, Assert.True);
    }

    /// <summary>
    /// Petty cash from the canteen's menu: the cash page opens, a member number shows the
    /// register, and cash skimmed off is booked as a negative cash line of the system member,
    /// after which the page reads the register's totals again.
    /// </summary>
    [Fact]
    public async Task Menu_CashManagement_BooksSkimmedCash()
    {
        await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 4716, Name = "Bos", RowGuid = Guid.NewGuid() }, false);
        await _host.Invoke(() => Views.Routing.GoToAsync("CanteenPage"));
        var page = Assert.IsType<CanteenPage>(_host.Invoke(() => App.Page.Navigation.NavigationStack.LastOrDefault()));
        _host.Invoke(() => { page.FindByName<MenuControl>("MenuCtrl").FindByName<Button>("ButtonCashManagement").SendClicked(); return true; });
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.LastOrDefault()) is CashManagementPage);
        var cashPage = _host.Invoke(() => (CashManagementPage)App.Page.Navigation.NavigationStack.Last());
        var viewModel = _host.Invoke(() => (CashManagementPageViewModel)cashPage.BindingContext);

        _host.Invoke(() => { cashPage.FindByName<RegisterMemberControl>("RegisterMemberCtrl").SetMemberID(4716); return true; });
        await Until(() => _host.Invoke(() => viewModel.CashManagementIsVisible));
        await App.Engine.Database.SaveSalesData(new SalesData { LineItemName = "Cola", Quantity = 4, TotalPrice = 10, PaymentType = EnumPaymentType.cash, ItemType = ReceiptItem.eItemType.canteen_sales, MemberRowGuid = Guid.NewGuid() }, false);
        _host.Invoke(() =>
        {
            var control = cashPage.GetVisualTreeDescendants().OfType<CashManagementControl>().Single();
            control.CashSkimmed = "7";
            control.GetVisualTreeDescendants().OfType<Button>().Single(b => b.StyleId == "ButtonCashSkimmed").SendClicked();
            return true;
        });

        await Until(() => App.Engine.Database.GetSalesData(DateTime.Now.Date).Result.Any(s => s.LineItemName == "!!Kas afgeroomd!!"));
        SalesData skimmed = (await App.Engine.Database.GetSalesData(DateTime.Now.Date)).Single(s => s.LineItemName == "!!Kas afgeroomd!!");
        Assert.Equal((-7.0, EnumPaymentType.cash, App.Engine.Database.SystemRowGuid), (skimmed.TotalPrice, skimmed.PaymentType, skimmed.MemberRowGuid));
        await Until(() => _host.Invoke(() => viewModel.SalesTotal) != 0);
    }
}
