/*
 * Completes a canteen checkout for the payment button and the cash button. Each handler shows a
 * busy indicator, locks its buttons, awaits FinishPayment with its payment kind, then restores the
 * buttons. FinishPayment writes one SalesData row per receipt item, or a single row for a top-up
 * basket, to the local database and queues each row's history, sending a paid mail for target-type
 * items. It then saves one payment type for all written rows, and its finally block either
 * navigates back to the root page for management or resets the busy indicator and cash button.
 * Failures are only logged, so callers see them only as a false return value.
 */
using Microsoft.Maui.Controls;
using PrinoVex.Database.Models;
using System.Diagnostics;
using Syncfusion.Maui.Inputs;
using PrinoVex.Models;
using PrinoVex.Send;

namespace PrinoVex.Canteen.Controls;

public partial class CheckoutControl : ContentView
{
    /// <summary>
    /// Pays through the iDeal path, since the third argument is true. The management button's
    /// enabled state is captured first so it comes back exactly as it was, while the processed
    /// button is re-enabled whatever the outcome.
    /// </summary>
    private async void ButtonPayment_Clicked(object sender, object e)
    {
        bool isEnabled = ButtonPaymentManagement.IsEnabled;

        BusyIndicatorRunning = true;
        ButtonPaymentProcessed.IsEnabled = false;
        ButtonPaymentManagement.IsEnabled = false;
        BusyIndicatorTitle = "Bezig met afrekenen...";

        bool processed = await FinishPayment(false, false, true);

        BusyIndicatorTitle = processed ? "Betaling verwerkt." : "Betaling niet verwerkt !";

        ButtonPaymentManagement.IsEnabled = isEnabled;
        ButtonPaymentProcessed.IsEnabled = true;
        BusyIndicatorRunning = false;
    }

    /// <summary>
    /// Marks credit as the selected payment button, then pays with IsCashPayment set.
    /// FinishPayment's finally block already flashes the cash button and stops the indicator; the
    /// lines after the await then restore the visibility captured before the click.
    /// </summary>
    private async void ButtonCash_Clicked(object sender, object e) 
    {
        /* CASH payment */
        SetSelectedPaymentButtons(true, EnumPaymentType.credit);
        bool visibility = ButtonCashPaymentIsVisible;

        BusyIndicatorRunning = true;
        ButtonPaymentProcessed.IsEnabled = false;

        ButtonCashPaymentIsVisible = false;
        BusyIndicatorTitle = "Bezig met afrekenen...";

        bool processed = await FinishPayment(false, true, false);

        BusyIndicatorTitle = processed ? "Betaling verwerkt." : "Betaling niet verwerkt !";

        ButtonCashPaymentIsVisible = visibility;
        ButtonPaymentProcessed.IsEnabled = true;
        BusyIndicatorRunning = false;
    }

    /// <summary>
    /// Returns true only when the try block runs to its end; any exception leaves it false. The
    /// payment-kind parameters are reassigned for offline sales, and the finally block reads the
    /// reassigned values.
    /// </summary>
    internal async Task<bool> FinishPayment(bool isManagement, bool IsCashPayment, bool IsIDeal = false)
    {
        bool processed = false;
        try
        {
            List<SalesData> itemList = new List<SalesData>();
            List<WalletTransactionHistory> offlinePaymentList = new List<WalletTransactionHistory>();

            // The total is read once and reused for the references and for each row's state, so
            // all rows of one checkout share one state; a basket totalling 0 marks every row FREE.
            double totalCosts = await GetTotalCosts();
            // One timestamp is shared by every row and every paid mail of this checkout.
            DateTime dateTime = DateTime.Now;
            UnlockPaymentProcessing();
            SetSelectedPaymentButtons(false, EnumPaymentType.not_set);

            // Both references come from the same total and are shared by every row; offline rows
            // store empty strings instead.
            string ucr = await ReferenceHelper.GenerateClearingHouseUCR(totalCosts);
            string paymentReference = await ReferenceHelper.GeneratePaymentReference(totalCosts);

            if(!ShoppingBasketHasTopUp())
            {
                foreach (ReceiptItem oReceiptItem in Items)
                {
                    // State precedence per row: offline gives NONE with empty references,
                    // otherwise a total of 0 gives FREE, otherwise CREATED.
                    SalesData salesData = new SalesData
                    {
                        Amount = (int)oReceiptItem.Amount,
                        SalesItemTypeID = oReceiptItem.ItemID,
                        SalesItemRowGuid = oReceiptItem.RowGuid,
                        BidID = Cashier.Code.Value,
                        BIDRowGuid = Cashier.Guid.Value,
                        MID = oReceiptItem.MID,
                        TimeStamp = dateTime,
                        CustomID = string.Empty,
                        TransactionState = treatItemsAsOfflineTransaction ? (int)SalesData.eTransactionState.NONE : totalCosts == 0 ? (int)SalesData.eTransactionState.FREE : (int)SalesData.eTransactionState.CREATED,
                        PaymentReference = treatItemsAsOfflineTransaction ? string.Empty : paymentReference,
                        ClearingHouseUCR = treatItemsAsOfflineTransaction ? string.Empty : ucr,
                    };

                    switch (oReceiptItem.ItemType)
                    {
                        case ReceiptItem.eItemType.special:
                        case ReceiptItem.eItemType.generic:
                        case ReceiptItem.eItemType.Lane:
                        case ReceiptItem.eItemType.Range:
                            // Items of these four types are looked up as targets by row guid; a
                            // paid mail is sent only when a target is found, and it carries the
                            // checkout total, not a per-item price.
                            Target? oTarget = await App.Engine.Database.GetTarget(oReceiptItem.RowGuid);

                            if (oTarget != null)
                            MailTemplates.SendPaidTargetMail(
                                oTarget.CompanyName,
                                oTarget.FirstName,
                                oTarget.LastName,
                                oTarget.MembershipNumber,
                                oReceiptItem.ItemName,
                                totalCosts,
                                dateTime);
                            break;

                        default:
                            break;
                    }

                    // Each row is inserted before its history is queued, one item at a time, so a
                    // failure midway leaves earlier rows stored.
                    await App.Engine.Database.InsertAsync(salesData);

                    App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(salesData));

                    switch (oReceiptItem.ItemType)
                    {
                        case ReceiptItem.eItemType.generic:
                        case ReceiptItem.eItemType.Lane:
                        case ReceiptItem.eItemType.Range:
                        case ReceiptItem.eItemType.special:
                            // The ammunition lookup uses a company identifier built from the
                            // membership type, activity type and this item's ID; canteen items get
                            // no wallet entry.
                            Ammunition oAmmunition = await Constants.Ammunition.AvailableAmmunition.Refresh(App.Engine.Database, CompanyInfo.GetGunCageCompanyIdentifier(CompanyInfo.MembershipType, CompanyInfo.ActivityType, oReceiptItem.ItemID));
                            offlinePaymentList.Add(WalletTransactionHistory.Convert(oReceiptItem, oAmmunition));
                            break;
                        case ReceiptItem.eItemType.canteen:
                            break;
                        case ReceiptItem.eItemType.top_up_amount:
                            offlinePaymentList.Add(WalletTransactionHistory.Convert(oReceiptItem));
                            break;
                    }

                    itemList.Add(salesData);
                }
            }
            else
            {
                // A top-up basket becomes a single row: Amount 1, type 0 and a fresh guid, with
                // bid and MID starting as the cashier before the checks below retarget MID.
                SalesData salesData = new SalesData
                {
                    Amount = 1,
                    SalesItemTypeID = 0,
                    SalesItemRowGuid = Guid.NewGuid(),
                    BidID = Cashier.Code.Value,
                    BIDRowGuid = Cashier.Guid.Value,
                    MID = Cashier.Code.Value,
                    TimeStamp = dateTime,
                    CustomID = string.Empty,
                };

                // On top up we need to change the bid to the selected member. If it is management and member is set then take management number, otherwise take member number.
                if (SearchResults?.Count > 0 && !string.IsNullOrEmpty(SelectedTarget.MembershipNumber)){
                    // First match wins: with SearchResults[0].MembershipNumber 123 and a selected
                    // number "456", MID becomes 123; a null number becomes 0.
                    salesData.MID = SearchResults[0].MembershipNumber ?? 0;
                } else if (Management.Value && !string.IsNullOrEmpty(SelectedTarget.MembershipNumber))
                {
                    // Convert.ToInt32 throws on a non-numeric membership number, which reaches the
                    // catch before this row is inserted.
                    salesData.MID = Convert.ToInt32(SelectedTarget.MembershipNumber);
                }
                else if (!Management.Value && !string.IsNullOrEmpty(SelectedTarget.MembershipNumber))
                {
                    salesData.MID = Convert.ToInt32(SelectedTarget.MembershipNumber);
                }
                else if (SearchResults?.Count > 0 && SearchResults[0].RowGuid != salesData.BIDRowGuid)
                {
                    // WE HAVE A CASE THAT IS OPERATOR BUT NO MEMBER WAS SET HERE.
                    salesData.MID = (int)SearchResults[0].MembershipNumber;
                    // With no selected membership number but a search result other than the
                    // cashier, the whole bid moves to that member; a null membership number makes
                    // the casts throw into the catch.
                    salesData.BidID = (int)SearchResults[0].MembershipNumber;
                    salesData.BIDRowGuid = SearchResults[0].RowGuid;
                }

                // The same state precedence as for per-item rows applies here.
                if (treatItemsAsOfflineTransaction)
                {
                    salesData.TransactionState = (int)SalesData.eTransactionState.NONE;
                    salesData.PaymentReference = string.Empty;
                    salesData.ClearingHouseUCR = string.Empty;
                }
                else
                {
                    salesData.TransactionState = totalCosts == 0 ? (int)SalesData.eTransactionState.FREE : (int)SalesData.eTransactionState.CREATED;
                    salesData.PaymentReference = paymentReference;
                    salesData.ClearingHouseUCR = ucr;

                }

                itemList.Add(salesData);

                await App.Engine.Database.InsertAsync(salesData);

                App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(salesData));
                
            }

            // Offline sales are forced to cash, so they are saved as credit and the finally block
            // takes its cash branch.
            if (treatItemsAsOfflineTransaction)
            {
                IsIDeal = false;
                IsCashPayment = true;
            }

            // Precedence: management, then iDeal, then cash. The payment button's iDeal call
            // therefore saves iDeal unless the sale is offline, when it saves credit.
            if (isManagement)
                PrinoVex.Models.EnumPaymentType.management_payment.SavePaymentType(itemList.Select(item => item.ID).ToList());
            else if (IsIDeal)
                PrinoVex.Models.EnumPaymentType.iDeal.SavePaymentType(itemList.Select(item => item.ID).ToList());
            else if (IsCashPayment)
                PrinoVex.Models.EnumPaymentType.credit.SavePaymentType(itemList.Select(item => item.ID).ToList());
            else if(treatItemsAsOfflineTransaction)
                PrinoVex.Models.EnumPaymentType.credit.SavePaymentType(itemList.Select(item => item.ID).ToList());
            else
                PrinoVex.Models.EnumPaymentType.manual_transfer.SavePaymentType(itemList.Select(item => item.ID).ToList());

            processed = true;
        }
        catch (Exception ex)
        {
            // Rows inserted before the exception stay in the database; only the return value
            // reports the failure.
            Debug.WriteLine($"\t ERROR: {ex.Message}");
        }
        finally
        {
            // For management the page stack returns to root and none of the button or indicator
            // resets below run.
            if (Management.Value == true && App.Current != null && App.Current.MainPage != null)
            {
                await App.Current.MainPage.Navigation.PopToRootAsync();
            }
            else
            {
                // Shows the outcome for 1.5 seconds with the cash button hidden, then brings the
                // button back.
                if (IsCashPayment == true)
                {
                    BusyIndicatorTitle = processed ? "Betaling verwerkt." : "Betaling niet verwerkt !";
                    ButtonCashPaymentIsVisible = false;
                    await Task.Delay(1500);
                    ButtonCashPaymentIsVisible = true;
                    BusyIndicatorRunning = false;
                }
                else if (IsIDeal == true)
                {
                    string m_sMandatedID = AppSettings.Instance.Mollie_MandateId;

                    decimal dTotalValue = Convert.ToDecimal(await CalculateTotalCosts());

                    // Status becomes SUCCEEDED only when processing finished; on failure this
                    // branch leaves the UI to the caller.
                    ClearingHouseTransactionStatus status = ClearingHouseTransactionStatus.EXCEPTION;
                    
                    if (processed)
                        status = ClearingHouseTransactionStatus.SUCCEEDED;

                    if(status == ClearingHouseTransactionStatus.SUCCEEDED)
                    {
                        BusyIndicatorTitle = "Betaling verwerkt.";
                        ButtonCashPaymentIsVisible = false;
                        await Task.Delay(1500);
                        ButtonCashPaymentIsVisible = true;
                        BusyIndicatorRunning = false;
                    }

                }

                // The cancel button is hidden because the payment request is not repeated, so
                // cancelling afterwards would have no request to undo.
                if(cancelPaymentButtonLayout == true)
                {
                    // We need to disable the cancel button, because we do not do the request again and user 
                    // would not be able to press pay again without canceling, but iPayment was already processed.
                    cancelPaymentButtonLayout = false;
                }
            }
        }

        return processed;
    }
}
