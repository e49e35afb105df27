using System.Reflection;
using Microsoft.Maui.Controls.Internals;
using PrinoVex.Database.Models;
using PrinoVex.GunCage.Controls;
using PrinoVex.GunCage.PageViewModels;
using PrinoVex.Models;
using PrinoVex.TrainingRegister.Controls;

namespace PrinoVex.Tests;

/// <summary>
/// The gun cage's jobs from its start page's menu, entered as a user does: LoginPage's gun cage
/// button, a weapons manager's card, the home page's gun cage button (these run with StartTests).
/// </summary>
[Collection(nameof(StartTests))]
public sealed class GunCageMenuTests : StartedProgramTest, IDisposable
{
    private readonly bool[] _roles = StationRoles();

    void IDisposable.Dispose()
    {
        PutBackStationRoles(_roles);
        Dispose();
    }

    private static async Task<ShooterDataModel> Member(int number, params string[] roles)
    {
        var member = new ShooterDataModel { Lid_NR = number, Name = "Jansen", RowGuid = Guid.NewGuid() };
        foreach (string role in roles)
            typeof(ShooterDataModel).GetProperty(role)!.SetValue(member, true);
        return (await App.Engine.Database.SaveMember(member, false))!;
    }

    private async Task<(GunCage.StartPage page, StartPageViewModel vm)> OpenStartPage()
    {
        PutBackStationRoles([false, true, true, true, true, false, true]);
        await Member(4900, "WeaponsManager");
        var landing = (Views.LandingPage)await LoginThrough("ImageButtonGunCage", 4900);
        _host.Invoke(() => { landing.FindByName<ImageButton>("ImageButtonGunCage").SendClicked(); return true; });
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) is GunCage.StartPage);
        var page = (GunCage.StartPage)_host.Invoke(() => App.Page.Navigation.NavigationStack.Last());
        return (page, (StartPageViewModel)page.BindingContext);
    }

    private void SignIn(Element parent, int memberNumber) => _host.Invoke(() =>
    {
        var entry = parent.GetVisualTreeDescendants().OfType<RegisterMemberControl>().First().FindByName<Entry>("MemberNumber");
        entry.Text = memberNumber.ToString();
        entry.SendCompleted();
        return true;
    });

    private void Click(Element parent, string button) =>
        _host.Invoke(() => { parent.GetVisualTreeDescendants().OfType<Button>().First(b => b.StyleId == button || b.Text == button).SendClicked(); return true; });

    private void Menu(GunCage.StartPage page, string button) => Click(page.FindByName<MenuControl>("MenuCtrl"), button);

    /// <summary>
    /// Answers the alert a page asked for: the window has no platform to show it, so the page
    /// keeps it pending with its arguments.
    /// </summary>
    private async Task Answer(bool accept)
    {
        var pending = typeof(Page).GetField("_pendingActions", BindingFlags.NonPublic | BindingFlags.Instance)!;
        AlertArguments? Asked() => _host.Invoke(() =>
            App.Page.Navigation.NavigationStack.Concat(App.Page.Navigation.ModalStack).Append(App.Page)
                .SelectMany(p => (List<Action>)pending.GetValue(p)!).Select(a => a.Target!)
                .SelectMany(t => t.GetType().GetFields().Select(f => f.GetValue(t))).OfType<AlertArguments>()
                .FirstOrDefault(a => !a.Result.Task.IsCompleted));
        await Until(() => Asked() is not null);
        Asked()!.SetResult(accept);
    }

    private static async Task<AmmunitionModel> ForSale(string description, double price)
    {
        var ammunition = new Ammunition { RowGuid = Guid.NewGuid(), Description = description, Amount = 500, AmountPerUnit = 50, Price = price, IsForSale = true };
        await App.Engine.Database.SaveAmmunition(ammunition, false);
        return await AmmunitionModel.Convert(await App.Engine.Database.GetAmmunitionByGuid(ammunition.RowGuid));
    }

    /// <summary>
    /// Points 1 and 4: the receipt beside the ammunition hand-out lists the basket's lines and their
    /// total; Verwijderen with no line chosen removes nothing, with a line chosen removes it; the
    /// quick link beside the receipt opens the checkout.
    /// </summary>
    [Fact]
    public async Task Receipt_ListsTheBasket_LineRemoved_QuickLinkToCheckout()
    {
        var (page, vm) = await OpenStartPage();
        await Member(4901);
        AmmunitionModel nine = await ForSale("9mm", 12.5), small = await ForSale(".22", 4);
        SignIn(page, 4901);
        await Until(() => _host.Invoke(() => vm.GunCageShoppingBasket.MemberRowGuid) != Guid.Empty);
        Menu(page, "ButtonHandoutMunition");
        await Until(() => _host.Invoke(() => vm.SalesReceiptCtrlIsVisible && vm.QuickLinkCheckoutCtrlIsVisible));
        _host.Invoke(() => { vm.GunCageShoppingBasket.AddAmmunition(nine, 50, false, false); vm.GunCageShoppingBasket.AddAmmunition(small, 100, false, false); return true; });

        var receipt = page.FindByName<SalesReceiptControl>("SalesReceiptCtrl");
        var lines = receipt.FindByName<Syncfusion.Maui.ListView.SfListView>("ListReceiptItems");
        Assert.Equal(2, _host.Invoke(() => lines.ItemsSource!.Cast<ReceiptItem>().Count()));
        Assert.Equal(20.5, _host.Invoke(() => receipt.TotalSales), 3);

        Click(receipt, "Verwijderen");
        Assert.Equal(2, _host.Invoke(() => vm.GunCageShoppingBasket.ReceiptItems.Count));
        _host.Invoke(() => lines.SelectedItem = vm.GunCageShoppingBasket.ReceiptItems.Single(r => r.RowGuid == small.RowGuid));
        Click(receipt, "Verwijderen");
        Assert.Equal(nine.RowGuid, _host.Invoke(() => vm.GunCageShoppingBasket.ReceiptItems.Single().RowGuid));
        Assert.Equal(12.5, _host.Invoke(() => receipt.TotalSales), 3);

        Click(page.FindByName<QuickLinkCheckoutControl>("QuickLinkCheckoutCtrl"), "ButtonGoToCheckout");
        await Until(() => _host.Invoke(() => vm.CheckoutCtrlIsVisible && !vm.QuickLinkCheckoutCtrlIsVisible));
    }

    /// <summary>
    /// Points 2 and 3: a top-up goes on to the checkout, which shows the cash button and, as the
    /// member's wallet is short of the total, no wallet button; paid in cash and finished, the page
    /// is back at the member login with an empty basket.
    /// </summary>
    [Fact]
    public async Task TopUp_ToCheckout_PaidInCash_FinishedBackAtLogin()
    {
        var (page, vm) = await OpenStartPage();
        ShooterDataModel member = await Member(4902);
        await App.Engine.Database.SaveWallet(new Wallet { RowGuid = Guid.NewGuid(), MemberRowGuid = member.RowGuid, Balance = 5.0 }, false);
        SignIn(page, 4902);
        await Until(() => _host.Invoke(() => vm.GunCageShoppingBasket.MemberRowGuid) == member.RowGuid);
        Menu(page, "ButtonTopUpBalance");
        await Until(() => _host.Invoke(() => vm.TopUpBalanceCtrlIsVisible));
        var topUp = page.FindByName<TopUpBalanceControl>("TopUpBalanceCtrl");
        _host.Invoke(() => topUp.CashValue = 20);
        Click(topUp, "ButtonToCheckout");

        var checkout = page.FindByName<CheckoutControl>("CheckoutCtrl");
        await Until(() => _host.Invoke(() => vm.CheckoutCtrlIsVisible && checkout.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "Betaal met contant").IsVisible));
        Assert.False(_host.Invoke(() => checkout.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "Betaal met tegoed").IsVisible));
        Click(checkout, "Betaal met contant");
        await Until(async () => (await App.Engine.Database.GetSalesDataByMemberGuidAsync(member.RowGuid)).Count == 1);
        Click(checkout, "Afronden");

        await Until(() => _host.Invoke(() => vm.RegisterMemberCtrlIsVisible && !vm.CheckoutCtrlIsVisible && vm.GunCageShoppingBasket.MemberRowGuid == Guid.Empty));
        Assert.Equal(EnumPaymentType.cash, (await App.Engine.Database.GetSalesDataByMemberGuidAsync(member.RowGuid)).Single().PaymentType);
    }
}
