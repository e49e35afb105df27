/*
 * Applies the start-of-day ammunition stock corrections and records the basket's receipt lines as
 * sales data under one new transaction number. Each corrected item is first updated in the
 * database, the gap between the stored and counted amount is fed into the basket, and the counted
 * amount is then saved. Next a transaction number is created and every receipt item is saved as a
 * SalesData row. Finally the page is refreshed on the main thread and Finished is raised; any
 * failure shows a warning, is logged and returns false.
 */
using PrinoVex.Models;
using PrinoVex.Database.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Extensions.Logging;

namespace PrinoVex.GunCage;

public partial class StartOfDayAmmunitionPage : ContentPage
{
    public async Task<bool> CreateReceipt()
    {
        try
        {
            string message = $"Er worden {_PageViewModel.CorrectedAmmunitions.Count} correcties doorgevoerd in de voorraad.";
            message = message + "\n\n";

            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation(message);

            // Correctie op de voorraad doorvoeren.
            foreach (AmmunitionModel ammo in _PageViewModel.CorrectedAmmunitions)
            {
                Ammunition saveammo = await App.Engine.Database.UpdateAmmunition(ammo);
                // The difference must be taken before the next line overwrites Amount: stored 50
                // and counted 47 passes 3 to the basket.
                _PageViewModel.GunCageShoppingBasket.UpdateAmmunitionSales(ammo, saveammo.Amount - ammo.Amount, false, true);
                saveammo.Amount = ammo.Amount;
                saveammo = await App.Engine.Database.SaveAmmunition(saveammo, false);
            }

            string receiptNumber = string.Empty;
            // One number is fetched per call and shared by every SalesData row below, tying them
            // to one transaction.
            receiptNumber = await App.Engine.Database.CreateIndexNumber(EnumReceiptIndexCode.TransactionNumber, null, false);

            string TransactionId = receiptNumber;

            // save the sales for end of day.
            foreach (ReceiptItem item in _PageViewModel.GunCageShoppingBasket.ReceiptItems)
            {
                SalesData data = new SalesData()
                {
                    MemberRowGuid = App.Engine.Database.SystemRowGuid,
                    LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                    LineItemName = item.LineItemName,
                    PricePerItem = item.PricePerItem,
                    Quantity = item.Quantity,
                    PaymentType = EnumPaymentType.depreciated,
                    TotalPrice = item.TotalPrice,
                    MetaData = item.MetaData,
                    TransactionId = TransactionId, // transactionId is uniek voor deze transactie.
                    ItemType = item.ItemType, // zie GunCageItemTypes
                };
                await App.Engine.Database.SaveSalesData(data, false);
            }

            // Database awaits may resume off the UI thread, so the page update is marshalled to
            // the main thread.
            await MainThread.InvokeOnMainThreadAsync(new Action(UpdatePageAfterReceipt));
            // Raised only after every save succeeded; with no subscribers nothing happens.
            Finished?.Invoke(this, EventArgs.Empty);
            return true;
        }
        catch (Exception ex)
        {
            // If handling the error throws again, both messages are shown through ShowError
            // instead.
            try
            {
                string? userName = App.Engine.LoggedOnUser.UserName;
                await App.Instance.BusyIndicatorPage.DismissPopupAsync();
                // The printer is recreated unless debug print mode is on.
                if (!App.Engine.DebugPrintMode)
                    App.Engine.CreatePrinter();

                await DisplayAlert(Resource.Warning, Resource.SomethingWrongMessage, Resource.BtnOk);
                await App.Engine.Logger(EnumLogLevel.Error, $"{this.GetType()} OnCreateReceiptClicked: {userName}: Failed to process '{_PageViewModel.GunCageShoppingBasket.ReceiptTransactionId}' error: {ex.Message}");
                return false;
            }
            catch (Exception ex2)
            {
                await App.Engine.ShowError($"{this.GetType()} OnCreateReceiptClicked ERROR:\n\n'{ex.Message}'\n");
                await App.Engine.ShowError($"{this.GetType()} OnCreateReceiptClicked failure: ERROR:\n\n'{ex2.Message}'\n");
                return false;
            }
        }
    }

    public event FinishedHandler Finished;
}
