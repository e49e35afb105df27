using System.Reflection;
using Microsoft.Extensions.Logging;
using Mollie.Api.Client;
using netDumbster.smtp;
using Newtonsoft.Json;
using PrinoVex.Canteen;
using PrinoVex.Canteen.Controls;
using PrinoVex.Canteen.PageViewModels;
using PrinoVex.Controls;
using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.TrainingRegister.Controls;
using MenuControl = PrinoVex.Canteen.Controls.MenuControl;

namespace PrinoVex.Tests;

/// <summary>
/// The canteen till as a canteen manager uses it from LoginPage's canteen button: the customer's
/// member number typed, products typed on the on-screen keyboard, the checkout's payment.
/// </summary>
public sealed partial class CanteenTests
{
    /// <summary>
    /// The till after the login: an unknown member number is refused, the customer's is taken, and
    /// the menu's "Kantine verkoop" opens the sales panel.
    /// </summary>
    private async Task<(CanteenPage page, CanteenPageViewModel viewModel, ShooterDataModel customer)> OpenSales(double walletBalance)
    {
        var manager = new ShooterDataModel { Lid_NR = 4720, Name = "Kok", RowGuid = Guid.NewGuid(), CanteenManager = true };
        await App.Engine.Database.SaveMember(manager, false);
        ShooterDataModel customer = (await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 4721, Name = "Visser", E_Mail = "visser@voorbeeld.test", RowGuid = Guid.NewGuid() }, false))!;
        await App.Engine.Database.SaveWallet(new Wallet { RowGuid = Guid.NewGuid(), MemberRowGuid = customer.RowGuid, Balance = walletBalance }, false);
        await App.Engine.Database.SaveCanteenItem(new CanteenItems { LineItemName = "Cola", PricePerItem = 2.5, Amount = 10 }, false);
        await App.Engine.Database.SaveCanteenItem(new CanteenItems { LineItemName = "Bier", PricePerItem = 3, Amount = 10 }, false);
        PutBackStationRoles([false, true, true, true, true, false, true]);

        var page = Assert.IsType<CanteenPage>(await LoginThrough("ImageButtonCanteen", 4720));
        var viewModel = _host.Invoke(() => (CanteenPageViewModel)page.BindingContext);
        await Until(() => _host.Invoke(() => viewModel.RegisterMemberCtrlIsVisible));
        var number = page.FindByName<RegisterMemberControl>("RegisterMemberCtrl").FindByName<Entry>("MemberNumber");
        void Type(string text) => _host.Invoke(() => { number.Text = text; number.SendCompleted(); return true; });

        Type("4799");
        await Until(() => _host.Invoke(() => viewModel.StatusMessage) == "Lidnummer 4799 is onbekend");
        Assert.Equal(Guid.Empty, _host.Invoke(() => viewModel.CanteenShoppingBasket.MemberRowGuid));
        Type("4721");
        await Until(() => _host.Invoke(() => viewModel.CanteenShoppingBasket.MemberRowGuid) == customer.RowGuid);

        _host.Invoke(() => { page.FindByName<MenuControl>("MenuCtrl").FindByName<Button>("ButtonCanteenSales").SendClicked(); return true; });
        await Until(() => _host.Invoke(() => viewModel.CanteenSalesCtrlIsVisible && viewModel.GridManualEntryIsVisible));
        return (page, viewModel, customer);
    }

    /// <summary>
    /// The sales panel with Cola and Bier typed on its keyboard into the basket, then the checkout.
    /// </summary>
    private async Task<(CanteenPage page, CanteenPageViewModel viewModel, ShooterDataModel customer)> OpenTill(double walletBalance)
    {
        var (page, viewModel, customer) = await OpenSales(walletBalance);
        var search = page.FindByName<CanteenSalesControl>("CanteenSalesCtrl").FindByName<Entry>("EntrySearchProduct");
        var keyboard = page.FindByName<QwertyKeyboardControl>("QwertyKeyboardCtrl");
        foreach (string product in new[] { "Cola", "Bier" })
        {
            _host.Invoke(() => { search.Text = product[..1]; return true; });
            await Until(() => _host.Invoke(() => viewModel.QwertyKeyboardCtrl_IsVisible));
            _host.Invoke(() => keyboard.Text = "");
            // The name typed on the keys: Shift gives one capital, Enter hands it to the search.
            foreach (string key in product.Select(c => c.ToString()).Prepend("Shift").Append("Enter"))
                _host.Invoke(() =>
                {
                    ((IView)keyboard.FindByName<CustomControls.BrivevioEntry>("EntryInput")).IsFocused = true;
                    keyboard.GetVisualTreeDescendants().OfType<Button>().First(b => b.Text.Equals(key, StringComparison.OrdinalIgnoreCase)).SendClicked();
                    return true;
                });
            Assert.Equal(product, _host.Invoke(() => keyboard.Text));
            await Until(() => _host.Invoke(() => viewModel.CanteenShoppingBasket.ReceiptItems.Any(i => i.LineItemName == product) && !viewModel.QwertyKeyboardCtrl_IsVisible));
        }

        _host.Invoke(() => { page.FindByName<MenuControl>("MenuCtrl").FindByName<Button>("ButtonSubmit").SendClicked(); return true; });
        var checkout = page.FindByName<CheckoutControl>("CheckoutCtrl");
        await Until(() => _host.Invoke(() => viewModel.CheckoutCtrlIsVisible && checkout.ReceiptItemList?.Count == 2));
        return (page, viewModel, customer);
    }

    private void Pay(CanteenPage page, string button) =>
        _host.Invoke(() => { page.FindByName<CheckoutControl>("CheckoutCtrl").FindByName<Button>(button).SendClicked(); return true; });

    /// <summary>
    /// A sale of two products: on account the customer's short wallet refuses it, then paid in
    /// cash both lines are booked, the receipt is printed and the customer's confirmation mail
    /// reaches the mail server.
    /// </summary>
    [Fact]
    public async Task Till_ShortWalletRefused_CashBooksPrintsAndMails()
    {
        bool[] roles = StationRoles();
        using SimpleSmtpServer smtp = SimpleSmtpServer.Start(Configuration.Configure().WithRandomPort().Port);
        using CancellationTokenSource pump = new();
        EmailService mail = new(App.Logger.CreateLogger<EmailService>());
        mail.StartProcessor(pump.Token);
        try
        {
            await App.Engine.Database.SaveSetting(new Setting { Key = "SMTPEmailSettings", Value = JsonConvert.SerializeObject(new SMTPEmailSettingsModel
            {
                ServerName = "127.0.0.1", SmtpPort = smtp.Configuration.Port.ToString(), FromEmailAddress = "kantine@voorbeeld.test",
                ConnectionSecurity = "Normal", AuthenticationMethod = "Auth login", Username = "", Password = "",
            }) }, false);
            var (page, viewModel, customer) = await OpenTill(walletBalance: 1);

            Pay(page, "ButtonPaymentManagement");
            await Until(() => _host.Invoke(() => viewModel.StatusMessage) == "Onvoldoende tegoed om op rekening af te rekenen.");
            Assert.Empty(await Sales(customer.RowGuid));

            Pay(page, "ButtonPaymentCash");
            await Until(() => Sales(customer.RowGuid).Result.Count == 2);
            Assert.All(await Sales(customer.RowGuid), s => Assert.Equal(EnumPaymentType.cash, s.PaymentType));
            Assert.Equal(5.5, (await Sales(customer.RowGuid)).Sum(s => s.TotalPrice));
            Assert.Single(Directory.GetFiles(Engine.GetPdfPath, "Kassabon_*.pdf"));
            await Until(() => smtp.ReceivedEmailCount > 0);
            // The pump has sent it and waits on an empty queue again (where it can be stopped).
            var drained = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            mail.MailQueueDepth += (_, depth) => { if (depth == 0) drained.TrySetResult(); };
            await drained.Task.WaitAsync(TimeSpan.FromSeconds(10));
            SmtpMessage received = smtp.ReceivedEmail.Single();
            Assert.Equal("visser@voorbeeld.test", received.ToAddresses.Single().Address);
            Assert.Contains("Bier", received.MessageParts[0].BodyData);
        }
        finally
        {
            await StopMailPump(mail, pump);
            App.Engine.RemoveLoggedOnUser(App.Engine.LoggedOnUser);
            PutBackStationRoles(roles);
        }
    }

    /// <summary>
    /// A manual item (free text and a price) on the sales panel: without the catalogue's
    /// "Handmatige invoer" product nothing is added and the typed text stays; with it, a price typed
    /// in the price entry and one tapped on the "..." keypad each go into the basket as that
    /// product, and paid in cash both are booked at their prices.
    /// </summary>
    [Fact]
    public async Task ManualEntry_AddsTypedItem_OnlyWithCatalogueProduct()
    {
        bool[] roles = StationRoles();
        try
        {
            var (page, viewModel, customer) = await OpenSales(walletBalance: 0);
            var manual = page.FindByName<CanteenManualEntryControl>("CanteenManualEntryCtrl");
            var (description, price) = (manual.FindByName<Entry>("BrivevioEntryDescription"), manual.FindByName<Entry>("BrivevioEntryPrice"));
            void Tap(Element parent, string button) => _host.Invoke(() => { parent.FindByName<Button>(button).SendClicked(); return true; });
            _host.Invoke(() => { description.Text = "Tosti"; price.Text = "3,50"; return true; });
            Tap(manual, "ButtonAddManualEntry");
            await Task.Delay(500);
            Assert.Empty(_host.Invoke(() => viewModel.CanteenShoppingBasket.ReceiptItems));
            Assert.Equal("Tosti", _host.Invoke(() => description.Text));

            await App.Engine.Database.SaveCanteenItem(new CanteenItems { LineItemName = "Handmatige invoer", PricePerItem = 1, Amount = 100 }, false);
            Tap(manual, "ButtonAddManualEntry");
            await Until(() => _host.Invoke(() => viewModel.CanteenShoppingBasket.ReceiptItems.Count == 1 && description.Text == string.Empty));
            _host.Invoke(() => { description.Text = "Soep"; manual.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "...").SendClicked(); return true; });
            foreach (string key in new[] { "ButtonTwo", "ButtonFive", "ButtonZero" })
                Tap(manual.FindByName<NumericControl>("NumericCtrl"), key);
            Tap(manual, "ButtonAddManualEntry");
            await Until(() => _host.Invoke(() => viewModel.CanteenShoppingBasket.ReceiptItems.Count) == 2);

            _host.Invoke(() => { page.FindByName<MenuControl>("MenuCtrl").FindByName<Button>("ButtonSubmit").SendClicked(); return true; });
            await Until(() => _host.Invoke(() => viewModel.CheckoutCtrlIsVisible));
            Pay(page, "ButtonPaymentCash");
            await Until(() => Sales(customer.RowGuid).Result.Count == 2);
            Assert.Equal([("Soep", 2.5), ("Tosti", 3.5)], (await Sales(customer.RowGuid)).Select(s => (s.LineItemName, s.TotalPrice)).Order());
            await Until(() => Directory.GetFiles(Engine.GetPdfPath, "Kassabon_*.pdf").Length == 1);
        }
        finally
        {
            App.Engine.RemoveLoggedOnUser(App.Engine.LoggedOnUser);
            PutBackStationRoles(roles);
        }
    }

    /// <summary>
    /// iDEAL: the checkout starts a Mollie payment of the basket and shows its link; nothing is
    /// booked while it is open, and both lines are booked as iDEAL once the payer has paid.
    /// </summary>
    [Fact]
    public async Task Till_Ideal_BookedOncePaid()
    {
        bool[] roles = StationRoles();
        FieldInfo internet = typeof(Engine).GetField("_isInternetAvailable", BindingFlags.NonPublic | BindingFlags.Instance)!;
        object? online = internet.GetValue(App.Engine);
        try
        {
            internet.SetValue(App.Engine, true);
            var (page, _, customer) = await OpenTill(walletBalance: 0);
            var checkout = page.FindByName<CheckoutControl>("CheckoutCtrl");

            Pay(page, "ButtonPaymentIDeal");
            await Until(() => _host.Invoke(() => checkout.Mollie_iDealBarcode).StartsWith("https://"));
            await Task.Delay(600);
            Assert.Empty(await Sales(customer.RowGuid));

            PaymentClient.SetStatus(_host.Invoke(() => checkout.Mollie_iDealBarcode).Split('/').Last(), "paid");
            await Until(() => Sales(customer.RowGuid).Result.Count == 2);
            Assert.All(await Sales(customer.RowGuid), s => Assert.Equal(EnumPaymentType.ideal, s.PaymentType));
        }
        finally
        {
            internet.SetValue(App.Engine, online);
            App.Engine.RemoveLoggedOnUser(App.Engine.LoggedOnUser);
            PutBackStationRoles(roles);
        }
    }
}
