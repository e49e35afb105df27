using PrinoVex.Canteen;
using PrinoVex.Canteen.Controls;
using PrinoVex.Canteen.PageViewModels;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.TrainingRegister.Controls;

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
        Assert.Empty(_host.Invoke(() => ((CanteenPageViewModel)page.BindingContext).CanteenShoppingBasket.ReceiptItems));
    }

    /// <summary>
    /// A cash sale with a top-up typed on the top-up panel: both lines are booked as cash, the
    /// top-up opens the member's wallet with its amount, and the products do not touch the wallet.
    /// </summary>
    [Fact]
    public async Task Sale_Cash_BooksLinesAndTopsUpTheWallet()
    {
        var (page, member, _) = await OpenSale(0);
        _host.Invoke(() =>
        {
            var topUp = page.FindByName<TopUpBalanceControl>("TopUpBalanceCtrl");
            topUp.CashValue = 20;
            topUp.FindByName<Button>("ButtonToCheckout").SendClicked();
            return true;
        });

        _host.Invoke(() => { page.FindByName<CheckoutControl>("CheckoutCtrl").FindByName<Button>("ButtonPaymentCash").SendClicked(); return true; });
        await Until(() => Sales(member.RowGuid).Result.Count == 2);
        Assert.All(await Sales(member.RowGuid), s => Assert.Equal(EnumPaymentType.cash, s.PaymentType));
        Assert.Equal(25, (await Sales(member.RowGuid)).Sum(s => s.TotalPrice));
        await Until(() => App.Engine.Database.GetMemberWalletByGuidAsync(member.RowGuid).Result.Balance == 20);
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
}
