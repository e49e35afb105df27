using PrinoVex.Canteen.Args;
using PrinoVex.Canteen.Controls;
using PrinoVex.Canteen.Models;
using PrinoVex.Controls;
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.Tests;

/// <summary>
/// The canteen's jobs through its controls, on the started program (the start sets the
/// process-wide platform parts, so these run with StartTests).
/// </summary>
[Collection(nameof(StartTests))]
public sealed partial class CanteenTests : StartedProgramTest
{
    /// <summary>
    /// A product filled in on the canteen's product management is stored with its price, stock
    /// and the columns the product model carries, and then appears in the control's list.
    /// </summary>
    [Fact]
    public async Task ProductManagement_SavesNewProduct()
    {
        var control = _host.Invoke(() =>
        {
            var c = new CanteenItemsManagementControl();
            c.SelectedCanteenItem.LineItemName = "Koffie";
            c.SelectedCanteenItem.PricePerItem = 1.5;
            c.SelectedCanteenItem.Amount = 40;
            c.SelectedCanteenItem.Description = "Zwart";
            return c;
        });

        _host.Invoke(() => { control.FindByName<Button>("ButtonSave").SendClicked(); return true; });
        List<CanteenItems> stored = [];
        for (int i = 0; i < 200 && stored.Count == 0; i++)
        {
            await Task.Delay(50);
            stored = await App.Engine.Database.GetCanteenItems();
        }
        CanteenItems item = Assert.Single(stored);
        Assert.Equal(("Koffie", 1.5, 40u, "Zwart"), (item.LineItemName, item.PricePerItem, item.Amount, item.Description));
        await Until(() => _host.Invoke(() => control.CanteenItemList.Any(m => m.LineItemName == "Koffie")));
    }

    /// <summary>
    /// A deleted product stays out of the product list until "show deleted items" is ticked.
    /// </summary>
    [Fact]
    public async Task ProductManagement_ListsDeletedProductsOnlyWhenAsked()
    {
        await App.Engine.Database.SaveCanteenItem(new CanteenItems { LineItemName = "Thee", PricePerItem = 1 }, false);
        await App.Engine.Database.SaveCanteenItem(new CanteenItems { LineItemName = "Soep", PricePerItem = 2, IsDeleted = true }, false);
        var control = _host.Invoke(() => new CanteenItemsManagementControl());

        await Until(() => _host.Invoke(() => control.CanteenItemList.Count == 1));
        await Task.Delay(300);
        Assert.Equal("Thee", _host.Invoke(() => Assert.Single(control.CanteenItemList).LineItemName));

        _host.Invoke(() => { control.ShowDeletedItems = true; return true; });
        await Until(() => _host.Invoke(() => control.CanteenItemList.Count == 2));
    }

    /// <summary>
    /// The favourites offer a member at the counter (no canteen manager logged on) one button per
    /// kiosk favourite in stock (none for a product out of stock, not marked favourite, or not for
    /// the kiosk); a tap hands that product on to the basket, one piece.
    /// </summary>
    [Fact]
    public async Task Favourites_ButtonPerFavouriteInStock_TapSelectsProduct()
    {
        CanteenItems cola = await App.Engine.Database.SaveCanteenItem(new CanteenItems { LineItemName = "Cola", PricePerItem = 2, Favorite = true, KioskMode = true, Amount = 10 }, false);
        await App.Engine.Database.SaveCanteenItem(new CanteenItems { LineItemName = "Chips", PricePerItem = 1, Favorite = true, KioskMode = true, Amount = 0 }, false);
        await App.Engine.Database.SaveCanteenItem(new CanteenItems { LineItemName = "Brood", PricePerItem = 3, KioskMode = true, Amount = 5 }, false);
        await App.Engine.Database.SaveCanteenItem(new CanteenItems { LineItemName = "Bier", PricePerItem = 3, Favorite = true, Amount = 5 }, false);
        var selected = new List<ProductSelectedEventArgs>();
        var control = _host.Invoke(() =>
        {
            var c = new CanteenFavoriteItemsControl();
            c.ProductSelected += (_, args) => selected.Add(args);
            return c;
        });
        var grid = _host.Invoke(() => control.FindByName<Grid>("GridFavoriteItems"));

        await Until(() => _host.Invoke(() => grid.Children.Count == 1));
        var button = _host.Invoke(() => (Button)grid.Children[0]);
        Assert.Equal("Cola", _host.Invoke(() => button.Text));
        _host.Invoke(() => { button.SendClicked(); return true; });
        ProductSelectedEventArgs args = Assert.Single(selected);
        Assert.Equal((cola.RowGuid, 1u), (args.ProductGuid, args.Quantity));
    }

    /// <summary>
    /// A top-up typed at the canteen lands in the basket as one top-up line before the control
    /// moves on to the checkout; a zero amount moves on without a line.
    /// </summary>
    [Fact]
    public async Task TopUp_AddsTopUpLine_ThenGoesToCheckout()
    {
        var basket = _host.Invoke(() => new CanteenShoppingBasketModel { MemberRowGuid = Guid.NewGuid() });
        int next = 0;
        var control = _host.Invoke(() =>
        {
            var c = new TopUpBalanceControl { CanteenShoppingBasket = basket, CashValue = 25 };
            c.Next += (_, _) => next++;
            return c;
        });

        _host.Invoke(() => { control.FindByName<Button>("ButtonToCheckout").SendClicked(); return true; });
        await Until(() => next == 1);
        ReceiptItem line = Assert.Single(basket.ReceiptItems);
        Assert.Equal(ReceiptItem.eItemType.top_up_amount, line.ItemType);
        Assert.Equal(25, basket.TotalPrice);

        _host.Invoke(() => { control.CashValue = 0; control.FindByName<Button>("ButtonToCheckout").SendClicked(); return true; });
        await Until(() => next == 2);
        Assert.Single(basket.ReceiptItems);
    }

    /// <summary>
    /// Each payment button of the checkout marks the basket with its method alone and hands the
    /// choice on through Finished: cash, then on account (management).
    /// </summary>
    [Fact]
    public async Task Checkout_PaymentButton_MarksBasketAndFinishes()
    {
        var basket = _host.Invoke(() => new CanteenShoppingBasketModel { MemberRowGuid = Guid.NewGuid() });
        var finished = new List<(bool cash, bool ideal, bool management)>();
        var checkout = _host.Invoke(() =>
        {
            var c = new CheckoutControl { CanteenShoppingBasket = basket };
            c.Finished += (cash, ideal, management) => finished.Add((cash, ideal, management));
            return c;
        });

        _host.Invoke(() => { checkout.FindByName<Button>("ButtonPaymentCash").SendClicked(); return true; });
        await Until(() => finished.Count == 1);
        Assert.Equal((true, false, false), finished[0]);
        Assert.True(basket.IsCashPayment);

        _host.Invoke(() => { checkout.FindByName<Button>("ButtonPaymentManagement").SendClicked(); return true; });
        await Until(() => finished.Count == 2);
        Assert.Equal((false, false, true), finished[1]);
        Assert.False(basket.IsCashPayment);
        Assert.True(basket.IsCommercial);
    }
    /// <summary>
    /// The till count: the register should hold the day's cash sales and top-ups, the corrections
    /// and less the cash skimmed off; counting
    /// notes and coins gives the counted total and the difference, short or over.
    /// </summary>
    [Fact]
    public async Task CashCount_ComparesCountedCashWithTheRegister()
    {
        Guid system = App.Engine.Database.SystemRowGuid;
        await App.Engine.Database.SaveSalesData(new SalesData { LineItemName = "Cola", Quantity = 5, PricePerItem = 2.5, TotalPrice = 12.5, PaymentType = EnumPaymentType.cash, ItemType = ReceiptItem.eItemType.canteen_sales, MemberRowGuid = Guid.NewGuid() }, false);
        await App.Engine.Database.SaveSalesData(new SalesData { LineItemName = "Bier", Quantity = 1, PricePerItem = 3, TotalPrice = 3, PaymentType = EnumPaymentType.credit, ItemType = ReceiptItem.eItemType.canteen_sales, MemberRowGuid = Guid.NewGuid() }, false);
        await App.Engine.Database.SaveSalesData(new SalesData { LineItemName = "!!Kas correctie (einde dag)!!", Quantity = 1, TotalPrice = -2.5, PaymentType = EnumPaymentType.cash, MemberRowGuid = system }, false);
        await App.Engine.Database.SaveSalesData(new SalesData { LineItemName = "Opwaarderen", Quantity = 1, TotalPrice = 4, PaymentType = EnumPaymentType.cash, ItemType = ReceiptItem.eItemType.top_up_amount, MemberRowGuid = Guid.NewGuid() }, false);
        await App.Engine.Database.SaveSalesData(new SalesData { LineItemName = "!!Kas afgeroomd!!", Quantity = 1, TotalPrice = -4, PaymentType = EnumPaymentType.cash, MemberRowGuid = system }, false);
        var control = _host.Invoke(() => new CashCalculatorControl());

        await Until(() => _host.Invoke(() => control.TotalCashInRegister) == 10);
        Assert.Equal(3, _host.Invoke(() => control.CreditSalesTotal));
        _host.Invoke(() => { control.FiveEuroBills = 1; control.TwoEuroCoins = 2; control.FivtyEuroCentCoins = 1; return true; });
        Assert.Equal((9.5, -0.5), _host.Invoke(() => (control.TotalCashCounted, control.CashDifference)));
        _host.Invoke(() => { control.FivtyEuroCentCoins = 2; control.TenEuroCentCoins = 1; return true; });
        Assert.Equal((10.1, 0.1), _host.Invoke(() => (control.TotalCashCounted, Math.Round(control.CashDifference, 2))));
    }
    /// <summary>
    /// The till total the end of day checks against the cash alert: the day's canteen sales and
    /// wallet top-ups in cash with the day's start amount, end-of-day corrections and skimmed
    /// cash; sales on account and the gun cage's ammunition stay out.
    /// </summary>
    [Fact]
    public async Task TillTotal_CountsCanteenCashAndTheDaysCashLines()
    {
        Guid system = App.Engine.Database.SystemRowGuid;
        Guid member = Guid.NewGuid();
        foreach (var (name, total, type, item, who) in new[]
        {
            ("Cola", 12.5, EnumPaymentType.cash, ReceiptItem.eItemType.canteen_sales, member),
            ("Bier", 3.0, EnumPaymentType.credit, ReceiptItem.eItemType.canteen_sales, member),
            ("9mm", 7.0, EnumPaymentType.cash, ReceiptItem.eItemType.ammunition, member),
            ("Start - contant in kas", 100.0, EnumPaymentType.cash, ReceiptItem.eItemType.not_selected, system),
            ("!!Kas correctie (einde dag)!!", -2.5, EnumPaymentType.cash, ReceiptItem.eItemType.not_selected, system),
            ("!!Kas afgeroomd!!", -50.0, EnumPaymentType.cash, ReceiptItem.eItemType.not_selected, system),
            ("Opwaarderen", 20.0, EnumPaymentType.cash, ReceiptItem.eItemType.top_up_amount, member),
        })
            await App.Engine.Database.SaveSalesData(new SalesData { LineItemName = name, Quantity = 1, TotalPrice = total, PaymentType = type, ItemType = item, MemberRowGuid = who }, false);

        Assert.Equal(80, await Helpers.FinanceHelper.GetTotalSalesCanteen(DateTime.Now));
    }

    /// <summary>
    /// The sales panel adds a product while its stock allows and reports when the last piece went
    /// into the basket; its reset empties the basket again.
    /// </summary>
    [Fact]
    public async Task SalesPanel_AddsProductUpToItsStock()
    {
        CanteenItems cola = await App.Engine.Database.SaveCanteenItem(new CanteenItems { LineItemName = "Cola", PricePerItem = 2, Amount = 3 }, false);
        var basket = _host.Invoke(() => new CanteenShoppingBasketModel { MemberRowGuid = Guid.NewGuid() });
        var control = _host.Invoke(() => new CanteenSalesControl { BindingContext = basket });

        Assert.True(await _host.Invoke(() => control.TryAddProduct(cola.RowGuid, 2)));
        Assert.False(await _host.Invoke(() => control.TryAddProduct(cola.RowGuid, 1)));
        Assert.Equal((3u, 6.0), (basket.GetItemQuantity(cola.RowGuid), basket.TotalPrice));

        // Reset empties the basket's lines; the customer stays.
        Guid customer = basket.MemberRowGuid;
        _host.Invoke(() => { control.FindByName<Button>("ResetButton").SendClicked(); return true; });
        await Until(() => basket.ReceiptItems.Count == 0);
        Assert.Equal((0.0, customer), (basket.TotalPrice, basket.MemberRowGuid));
    }
}
