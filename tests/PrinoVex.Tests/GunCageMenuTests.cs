using System.Reflection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls.Internals;
using netDumbster.smtp;
using Newtonsoft.Json;
using PrinoVex.Database.Models;
using PrinoVex.GunCage.Controls;
using PrinoVex.GunCage.PageViewModels;
using PrinoVex.Models;
using PrinoVex.Services;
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

    /// <summary>The alert a page asked for and that is not answered yet, as the host shows it.</summary>
    private AlertArguments? Asked(string title) => _host.Invoke(() =>
        _host.Alerts.FirstOrDefault(a => a.Title == title && !a.Result.Task.IsCompleted));

    private async Task Answer(string title, bool accept)
    {
        await Until(() => Asked(title) is not null);
        Asked(title)!.SetResult(accept);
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

    /// <summary>
    /// Point 5: the menu's hand-in item lists the weapons the member holds; Volgende with none chosen
    /// takes nothing in; the chosen weapon comes back and its hand-in form is made.
    /// </summary>
    [Fact]
    public async Task HandIn_FromTheMenu_WeaponBack_FormMade()
    {
        var (page, vm) = await OpenStartPage();
        ShooterDataModel member = await Member(4903);
        Weapons Lent(int number) => new() { Name = "Pistool " + number, WeaponClubNumber = number, Available = false, Status = "Uitgeleend", MemberRowGuid = member.RowGuid, RowGuid = Guid.NewGuid() };
        Weapons first = Lent(11), second = Lent(12);
        await App.Engine.Database.SaveWeapon(first, false);
        await App.Engine.Database.SaveWeapon(second, false);
        SignIn(page, 4903);
        await Until(() => _host.Invoke(() => vm.WeaponsHandoutCtrlIsVisible));

        Menu(page, "ButtonHandinWeapon");
        var handIn = page.FindByName<WeaponHandInControl>("WeaponHandInCtrl");
        var list = handIn.FindByName<CollectionView>("lvWeapons");
        await Until(() => _host.Invoke(() => vm.WeaponHandInCtrlIsVisible && list.ItemsSource is List<Weapons> { Count: 2 }));
        Click(handIn, "ButtonNext");
        await Task.Delay(200);
        Assert.False((await App.Engine.Database.GetWeaponByGuid(first.RowGuid)).Available);

        _host.Invoke(() => list.SelectedItem = ((List<Weapons>)list.ItemsSource).Single(w => w.RowGuid == first.RowGuid));
        await Until(() => _host.Invoke(() => handIn.SelectedWeapon.RowGuid) == first.RowGuid);
        Click(handIn, "ButtonNext");
        await Until(() => Directory.GetFiles(Core.Engine.GetPdfPath, "WeaponsLoanHandIn_11_*.pdf").Length == 1);
        Assert.True((await App.Engine.Database.GetWeaponByGuid(first.RowGuid)).Available);
        Assert.False((await App.Engine.Database.GetWeaponByGuid(second.RowGuid)).Available);
    }

    /// <summary>
    /// Point 6: Kasbeheer; an emptied count books nothing; a count of 30 against the register's two
    /// cash sales of 12 books 18 as the correction, and the register total shown becomes 30.
    /// </summary>
    [Fact]
    public async Task CashManagement_EmptyCountBooksNothing_CorrectionMovesTheTotal()
    {
        var (page, _) = await OpenStartPage();
        foreach (double price in new[] { 5.0, 7.0 })
            await App.Engine.Database.SaveSalesData(new SalesData { LineItemName = "9mm", Quantity = 1, PricePerItem = price, TotalPrice = price, PaymentType = EnumPaymentType.cash, ItemType = ReceiptItem.eItemType.ammunition, MemberRowGuid = Guid.NewGuid() }, false);
        Menu(page, "ButtonCashManagement");
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) is GunCage.CashManagementPage);
        var cashPage = (GunCage.CashManagementPage)_host.Invoke(() => App.Page.Navigation.NavigationStack.Last());
        await Member(4904, "Treasurer");
        SignIn(cashPage, 4904);
        var cash = _host.Invoke(() => cashPage.GetVisualTreeDescendants().OfType<CashManagementControl>().Single());
        await Until(() => _host.Invoke(() => cash.IsVisible && cash.TotalCashInRegister == 12));
        var count = _host.Invoke(() => cash.GetVisualTreeDescendants().OfType<Entry>().First(e => e.StyleId == "BrivevioEntryCashCorrectionAfterCount"));

        _host.Invoke(() => count.Text = "");
        Click(cash, "ButtonCorrectCashAfterCount");
        await Task.Delay(200);
        Assert.Empty(await App.Engine.Database.GetSalesDataByMemberGuidAsync(App.Engine.Database.SystemRowGuid));

        _host.Invoke(() => count.Text = "30");
        Click(cash, "ButtonCorrectCashAfterCount");
        await Answer("Corrigeren van de kas...", true);
        await Until(() => _host.Invoke(() => cash.TotalCashInRegister) == 30);
        Assert.Equal(18.0, (await App.Engine.Database.GetSalesDataByMemberGuidAsync(App.Engine.Database.SystemRowGuid)).Single().TotalPrice, 3);
    }

    /// <summary>
    /// Point 6 again: Kasbeheer's sales overview lists today's sale; the sale chosen shows its member.
    /// </summary>
    [Fact]
    public async Task CashManagement_SalesOverviewListsTodaysSale_ChosenShowsItsMember()
    {
        var (page, _) = await OpenStartPage();
        ShooterDataModel buyer = await Member(4907);
        await App.Engine.Database.SaveSalesData(new SalesData { LineItemName = "9mm", Quantity = 1, PricePerItem = 5, TotalPrice = 5, PaymentType = EnumPaymentType.cash, ItemType = ReceiptItem.eItemType.ammunition, MemberRowGuid = buyer.RowGuid }, false);
        Menu(page, "ButtonCashManagement");
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) is GunCage.CashManagementPage);
        var overview = _host.Invoke(() => App.Page.Navigation.NavigationStack.Last().GetVisualTreeDescendants().OfType<SalesOverviewCompactControl>().Single());
        var sales = overview.FindByName<Syncfusion.Maui.ListView.SfListView>("listViewReceipt");
        await Until(() => _host.Invoke(() => sales.ItemsSource!.Cast<ReceiptItem>().Any(r => r.MemberRowGuid == buyer.RowGuid)));

        _host.Invoke(() => sales.SelectedItem = sales.ItemsSource!.Cast<ReceiptItem>().First(r => r.MemberRowGuid == buyer.RowGuid));
        await Until(() => _host.Invoke(() => overview.FindByName<PrinoVex.Controls.MemberOverviewControl>("MemberOverviewCtrl").IsVisible && overview.MemberData.Lid_nr == 4907));
    }

    /// <summary>
    /// Point 9: the start page's ammunition count lists the ammunition for sale; a row's change
    /// puts the keypad on that ammunition; a count of 20 at Gereed answered Nee books nothing and
    /// the page stays; answered Ja, the count is booked and the page closes.
    /// </summary>
    [Fact]
    public async Task StartOfDayAmmunitionCount_GereedBooksTheCountAndCloses()
    {
        var (page, _) = await OpenStartPage();
        AmmunitionModel nine = await ForSale("9mm", 12.5);
        await ForSale(".22", 4);
        Click(page, "AmmunitionCheckBtn");
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) is GunCage.StartOfDayAmmunitionPage);
        var countPage = (GunCage.StartOfDayAmmunitionPage)_host.Invoke(() => App.Page.Navigation.NavigationStack.Last());
        var rows = _host.Invoke(() => countPage.GetVisualTreeDescendants().OfType<Syncfusion.Maui.ListView.SfListView>().Single());
        await Until(() => _host.Invoke(() => rows.ItemsSource?.Cast<AmmunitionModel>().Count()) == 2);

        // The row the list shows for the 9mm (the list view of this machine draws no rows).
        var row = _host.Invoke(() =>
        {
            var control = (SOD_AmmunitionCheckRowControl)rows.ItemTemplate.CreateContent();
            control.BindingContext = rows.ItemsSource!.Cast<AmmunitionModel>().Single(a => a.RowGuid == nine.RowGuid);
            control.CorrectionAmount = 500;
            return control;
        });
        Click(row, "ButtonAmmunitionChange");
        await Answer("Weet u het zeker?", true);
        var keypad = _host.Invoke(() => countPage.GetVisualTreeDescendants().OfType<PrinoVex.Controls.NumericControl>().Single());
        await Until(() => _host.Invoke(() => keypad.BindingContext) is AmmunitionModel { RowGuid: var guid } && guid == nine.RowGuid);

        // The count is written only once Gereed's question is answered Ja.
        await Until(async () => (await App.Engine.Database.GetAmmunitionByGuid(nine.RowGuid)).Amount == 500);
        _host.Invoke(() => keypad.KeyPadNumber = 20);
        Click(countPage, "Gereed");
        await Answer("Voorraad bijwerken", false);
        await Task.Delay(300);
        Assert.Equal(500, (await App.Engine.Database.GetAmmunitionByGuid(nine.RowGuid)).Amount);
        Assert.Same(countPage, _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()));

        Click(countPage, "Gereed");
        await Answer("Voorraad bijwerken", true);
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) == page);
        Assert.Equal(520, (await App.Engine.Database.GetAmmunitionByGuid(nine.RowGuid)).Amount);
    }

    /// <summary>
    /// Point 10: the day's start routine opens the cash count once; a count of 50 against the
    /// register's 15 answered Nee books nothing; answered Ja, the difference of 35 is booked as the
    /// day's start correction and, being above 25, mailed to the treasurer through the mail queue,
    /// with the club's blind copy (read at the mail server); back on the start page the routine
    /// does not open again.
    /// </summary>
    [Fact]
    public async Task StartOfDayCashCount_DifferenceBookedAndMailed_RoutineOnce()
    {
        using SimpleSmtpServer smtp = SimpleSmtpServer.Start(Configuration.Configure().WithRandomPort().Port);
        using CancellationTokenSource pump = new();
        EmailService mail = new(App.Logger.CreateLogger<EmailService>());
        mail.StartProcessor(pump.Token);
        try
        {
            string server = JsonConvert.SerializeObject(new SMTPEmailSettingsModel { ServerName = "127.0.0.1", SmtpPort = smtp.Configuration.Port.ToString(), FromEmailAddress = "wapenkamer@voorbeeld.test", ConnectionSecurity = "Normal", Username = "", Password = "" });
            foreach (var (key, value) in new[] { ("StartOfDayRoutine", "True"), ("TreasurerDefaultEmailEnabled", "1"), ("TreasurerDefaultEmail", "penningmeester@voorbeeld.test"), ("SMTPEmailSettings", server), ("BccMailServicesSettings", JsonConvert.SerializeObject(new BccMailServicesSettings { BccAddress = "kopie@voorbeeld.test" })) })
                await App.Engine.Database.SaveSetting(new Setting { Key = key, Value = value }, false);
            foreach (double price in new[] { 5.0, 10.0 })
                await App.Engine.Database.SaveSalesData(new SalesData { LineItemName = "9mm", Quantity = 1, PricePerItem = price, TotalPrice = price, PaymentType = EnumPaymentType.cash, ItemType = ReceiptItem.eItemType.ammunition, MemberRowGuid = Guid.NewGuid() }, false);
            var (page, _) = await OpenStartPage();
            await Answer("Start van de dag routine", true);
            await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) is GunCage.StartOfDayPage);
            var countPage = (GunCage.StartOfDayPage)_host.Invoke(() => App.Page.Navigation.NavigationStack.Last());
            var count = countPage.FindByName<Controls.CashCalculatorControl>("CashCalculatorCtrl");
            await Until(() => _host.Invoke(() => count.TotalCashInRegister) == 15);
            _host.Invoke(() => { count.FivtyEuroBills = 1; return true; });

            Click(countPage, "ButtonStartOfDayCorrection");
            await Answer("Corrigeren van de kas...", false);
            Assert.Empty(await App.Engine.Database.GetSalesDataByMemberGuidAsync(App.Engine.Database.SystemRowGuid));

            Click(countPage, "ButtonStartOfDayCorrection");
            await Answer("Corrigeren van de kas...", true);
            await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) == page);
            SalesData correction = (await App.Engine.Database.GetSalesDataByMemberGuidAsync(App.Engine.Database.SystemRowGuid)).Single();
            Assert.Equal(("!!Kas correctie (begin dag)!!", 35.0), (correction.LineItemName, correction.TotalPrice));
            await Until(() => smtp.ReceivedEmailCount > 0);
            SmtpMessage received = smtp.ReceivedEmail.Single();
            Assert.Equal(("penningmeester@voorbeeld.test", "kopie@voorbeeld.test"), (received.ToAddresses.Single().Address, received.BccAddresses.Single().Address));
            Assert.Contains(35.0.ToString("C"), received.MessageParts[0].BodyData);
            Assert.Null(Asked("Start van de dag routine"));
        }
        finally
        {
            await StopMailPump(mail, pump);
        }
    }

    /// <summary>
    /// Points 7 and 8: Munitie beheer refuses a member without the ammunition role; an ammunition
    /// manager gets the calibres, and the 9mm's transfer from the stock to the ammunition for sale
    /// moves 100 rounds and queues its mail, with no BCC setting ever saved; a transfer of more than
    /// the stock holds moves nothing and queues no mail; the refused member was never logged on, so
    /// Afsluiten logs the manager off.
    /// </summary>
    [Fact]
    public async Task AmmunitionManagement_ManagerOnly_TransferMovesAndMails()
    {
        Caliber nine = await App.Engine.Database.SaveCaliber(new Caliber { RowGuid = Guid.NewGuid(), Name = "9mm" }, false);
        await App.Engine.Database.SaveCaliber(new Caliber { RowGuid = Guid.NewGuid(), Name = ".22" }, false);
        // The categories are stored as the sync stores them: a local save of a new category stores
        // an empty one (DatabaseEngine.SaveAmmunitionCategory takes GetAmmunitionCategory(0)).
        async Task<Ammunition> Stock(string name, int level, bool forSale, int amount)
        {
            AmmunitionCategories category = await App.Engine.Database.SaveAmmunitionCategory(new AmmunitionCategories { RowGuid = Guid.NewGuid(), Name = name, CaliberRowGuid = nine.RowGuid, StockLevel = level, IsForSale = forSale }, true);
            var ammunition = new Ammunition { RowGuid = Guid.NewGuid(), Description = name, CaliberRowGuid = nine.RowGuid, AmmunitionCategoryRowGuid = category.RowGuid, Amount = amount, AmountPerUnit = 50, IsForSale = forSale };
            await App.Engine.Database.SaveAmmunition(ammunition, false);
            return ammunition;
        }
        Ammunition stock = await Stock("Voorraad", 2, false, 1000), forSale = await Stock("Verkoop", 1, true, 50);
        await Member(4905);
        ShooterDataModel manager = await Member(4906, "AmmunitionManager");
        var (page, _) = await OpenStartPage();

        Menu(page, "ButtonAddAmmo");
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) is GunCage.AmmunitionStockManagementPage);
        var ammoPage = (GunCage.AmmunitionStockManagementPage)_host.Invoke(() => App.Page.Navigation.NavigationStack.Last());
        SignIn(ammoPage, 4905);
        await Answer("Geen toegang", true);
        SignIn(ammoPage, 4906);
        var management = ammoPage.FindByName<AmmoStockManagementControlV2>("AmmoStockManagementCtrl");
        await Until(() => _host.Invoke(() => management.IsVisible && management.CaliberList.Count == 2));

        _host.Invoke(() => management.SelectedCaliber = management.CaliberList.Single(c => c.RowGuid == nine.RowGuid));
        AmmunitionTransferControl? Transfer() => _host.Invoke(() => management.GetVisualTreeDescendants().OfType<AmmunitionTransferControl>().SingleOrDefault());
        await Until(() => Transfer()?.AmmunitionSource?.RowGuid == stock.RowGuid && Transfer()?.AmmunitionDestination?.RowGuid == forSale.RowGuid);
        var transfer = Transfer()!;
        Click(transfer, "pickerButton");
        _host.Invoke(() => transfer.FindByName<Syncfusion.Maui.Picker.SfPicker>("picker").Columns[0].SelectedIndex = 1);
        Click(transfer, "OK");
        await Answer("Wilt u 100 stuks Voorraad overzetten naar Verkoop?", true);
        await Answer("100", true);

        Assert.Equal(900, (await App.Engine.Database.GetAmmunitionByGuid(stock.RowGuid)).Amount);
        Assert.Equal(150, (await App.Engine.Database.GetAmmunitionByGuid(forSale.RowGuid)).Amount);
        Assert.NotEqual(Guid.Empty, (await App.Engine.Database.GetFirstFromQueue(nameof(MailboxQueue))).RowGuid);

        // More than the stock holds: nothing is moved, and no second mail reports a move.
        Click(transfer, "pickerButton");
        _host.Invoke(() => transfer.FindByName<Syncfusion.Maui.Picker.SfPicker>("picker").Columns[0].SelectedIndex = 27);
        Click(transfer, "OK");
        await Answer("Wilt u 10000 stuks Voorraad overzetten naar Verkoop?", true);
        await Answer("10000", true);
        Assert.Equal(900, (await App.Engine.Database.GetAmmunitionByGuid(stock.RowGuid)).Amount);
        Assert.Equal(1, await App.Engine.Database.GetTotalInQueue(nameof(MailboxQueue)));

        Click(ammoPage, "Afsluiten");
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) == page);
        Assert.NotEqual(manager.RowGuid, App.Engine.LoggedOnUser.RowGuid);
    }
}
