/*
 * Drives a checkout panel. ResetAsync reloads the configuration, refills the receipt lines from
 * the selected reservations and rebuilds the coin and note rows from the configured payment
 * methods, then Update decides which payment controls show. Coin and note rows are stored as
 * JSON-serialized ReceiptItem values bound to the Coins and Notes lists. The peripheral list and
 * payment-method collection are static, so all instances share them.
 */
using PrinoVex.Control;
using PrinoVex.Control.Command;
using PrinoVex.Control.Payments;
using PrinoVex.Models;
using PrinoVex.Shared;
using PrinoVex.Shared.Account;
using PrinoVex.Shared.Diagnostics.Metrics;
using PrinoVex.Shared.Printer;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text.Json;
using Common.Logging;

namespace PrinoVex.GunCage.Controls;

public partial class CheckoutControl : ContentView
{
    #region Members

    private AccountPeripheral SelectedPeripheral { get; set; } = new(

    );
    protected ObservableCollection<ReceiptItem> DisplayItems { get; set; } = [];
    /// <summary>
    /// Static, so one collection is shared by every CheckoutControl instance.
    /// </summary>
    private static ObservableCollection<PaymentMethod> _methodsForPaying = [];

    private bool ExactChangePresent { get; set; } = false;

    /// <summary>
    /// Static and shared; ResetPages swaps in a new list rather than editing this one.
    /// </summary>
    private static List<AccountPeripheral> AvailablePeripheral = [];
    #endregion

    #region Getters

    public ReservationRate CurrentRate { get; private set; } = null!;

    /// <summary>
    /// Starts as an empty delegate, so raising it needs no null check.
    /// </summary>
    public EventHandler FilterReservationsOnSelectedSubject { get; set; } = delegate { };
    #endregion

    #region Privates

    private async Task PopulateReservationsAsync()
    {
        try
        {
            // On a null or empty selection the method returns before clearing, so the previous
            // DisplayItems stay shown.
            if (SelectedReservationCollection.SelectedItems is null) return;
            if (!SelectedReservationCollection.SelectedItems.Any()) return;
            DisplayItems.Clear();

            // Each selected item is mapped to a receipt line through GetReceipt, in selection
            // order.
            foreach (ReceiptItem? item in SelectedReservationCollection.SelectedItems.Select(GetReceipt))
            {
                DisplayItems.Add(item);
            }
        #pragma warning disable CA1848
            Debug.WriteLine(nameof(PopulateReservationsAsync) + "Executed");
        #pragma warning restore CA1848
            // Nothing here awaits real work, so the method finishes synchronously.
            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            // Errors go to HandleError instead of propagating, so ResetAsync carries on after a
            // failed refill.
            HandleError(ex);
        }
    }
    public bool DeviceIsEmulated => DeviceInfo.Current.DeviceType is DeviceType.Virtual;

    /// <summary>
    /// Card methods (Visa or Maestro) show Transit and hide the amount controls; Pinpas always
    /// hides the checkout button.
    /// </summary>
    private void Update()
    {
        Transit.IsVisible = IsVisa || IsMaestro;
        ExactAmount.IsVisible = !IsVisa && !IsMaestro;
        costLable.IsVisible = !IsVisa && !IsMaestro;

        if (IsPinpas)
        {
            CheckoutButton.IsVisible = false;
        }
        else if (DeviceIsEmulated && IsVisa)
        {
            CheckoutButton.IsVisible = IsCash;
        }
        else if (DeviceIsEmulated && IsMaestro)
        {
            CheckoutButton.IsVisible = IsCash;
        }
        else
        {
            // Reached by cash and by non-emulated cards, and overrides the visibility set above;
            // e.g. cash with ExactChangePresent false shows the cost label and exact amount but
            // hides the checkout button.
            CheckoutButton.IsVisible = IsCash;
            costLable.IsVisible = IsCash;
            ExactAmount.IsVisible = IsCash;
            if (IsCash)
            {
                CheckoutButton.IsVisible = ExactChangePresent;
            }
        }
    }
    #endregion

    #region MethodDeclarations

    public async Task ResetAsync()
    {
        try
        {
            // ConfigureAwait(true) keeps the rest of this method on the UI thread, since it goes
            // on to set ItemsSource and visibility on controls.
            Configuration = await Configuration.LoadAsync()
                                               .ConfigureAwait(true);
        }
        #pragma warning disable CA1031 // Do not catch general exception types
        catch (Exception e)
        {
            Logger.LogError(exception: e, message: "Failed to load configuration in CheckoutControl.ResetAsync. Using existing configuration.", e.StackTrace);
            // If loading configuration fails, keep the existing configuration
            // This prevents the app from crashing during reset
        }
        #pragma warning restore CA1031

        // Runs after the configuration load so the lines below read the reloaded Configuration, or
        // the old one if loading failed.
        await PopulateReservationsAsync();

        // Coin rows keep configuration order and start with zero quantity and price; CurrentRate
        // must already be set, because each row copies its subject's first line.
        ReceiptCoins = (from m in Configuration!.Methods
                        where m.IsCoins
                        select new StoredReceiptItem()
                        {
                            Serialized = JsonSerializer.Serialize(new ReceiptItem()
                            {
                                Description = "01.01.11 " + m.Name,
                                LineItemName = m.Name,
                                Quantity = 0,
                                TotalPrice = 0.0,
                                NormalQuantity = 0,
                                Code = m.Code,
                                NormalSubjectId = 0,
                                SubjectId = 0,
                                SubjectName = CurrentRate.Subject.FirstLine,
                                ExtraPrice = 0,
                            })
                        }).ToList();

        Coins.ItemsSource = ReceiptCoins;

        // Note rows are every non-coin method, listed from highest price to lowest.
        ReceiptNotes = (from m in Configuration!.Methods
                        where !m.IsCoins
                        orderby m.Price descending
                        select new StoredReceiptItem()
                        {
                            Serialized = JsonSerializer.Serialize(new ReceiptItem()
                            {
                                Description = "01.01.11 " + m.Name,
                                LineItemName = m.Name,
                                Quantity = 0,
                                TotalPrice = 0.0,
                                NormalQuantity = 0,
                                Code = m.Code,
                                NormalSubjectId = 0,
                                SubjectId = 0,
                                SubjectName = CurrentRate.Subject.FirstLine,
                                ExtraPrice = 0,
                            })
                        }).ToList();
        Notes.ItemsSource = ReceiptNotes;

        // Methods are read from the configuration before Update, which depends on the IsVisa,
        // IsMaestro, IsPinpas and IsCash flags.
        await GetMethodsAndTypesFromConfiguration();
        Update();
        CostsChanged();
        // Notifies bindings on IsCash after the visibility and cost updates.
        OnPropertyChanged(propertyName: nameof(IsCash));
    }

    /// <summary>
    /// Restores the shared page list to the payment, summary ticket and invoice pages, in that
    /// order.
    /// </summary>
    private static void ResetPages()
    {
        AvailablePeripheral = new List<AccountPeripheral>
        {
            AccountPeripheral.PaymentPage,
            AccountPeripheral.SummaryTicketPage,
            AccountPeripheral.InvoicePage,
        };
    }

    #endregion

    public delegate void FinishedHandler(CheckoutControl source, EventArgs args);
}
