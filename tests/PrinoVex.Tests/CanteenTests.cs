using Microsoft.Maui.Devices;
using PrinoVex.Canteen.Controls;
using PrinoVex.Canteen.Models;
using PrinoVex.Host;
using PrinoVex.Models;

namespace PrinoVex.Tests;

/// <summary>
/// The canteen's jobs through its controls, on the started program (the start sets the
/// process-wide platform parts, so these run with StartTests).
/// </summary>
[Collection(nameof(StartTests))]
public sealed class CanteenTests : IDisposable
{
    private readonly string? _home = Environment.GetEnvironmentVariable("HOME");
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "PrinoVexCanteen-" + Guid.NewGuid());
    private readonly HostPlatform _host;

    public CanteenTests()
    {
        Directory.CreateDirectory(_folder);
        Environment.SetEnvironmentVariable("HOME", _folder);
        _host = new HostPlatform(DevicePlatform.WinUI);
        _host.Start();
    }

    public void Dispose()
    {
        _host.Dispose();
        Environment.SetEnvironmentVariable("HOME", _home);
        Directory.Delete(_folder, true);
    }

    private static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 200 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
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
}
