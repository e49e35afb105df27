/*
 * Books a gun-cage checkout paid in cash or by iDeal, then finishes the checkout screen.
 * OnSubmitPayment takes a processing lock and turns each ammunition or target item in
 * GunCageShoppingBasket into a negative wallet transaction line. All lines share one account ID
 * and are stored through App.Engine.Database. For iDeal it adds an offsetting line, updates the
 * wallet balance and writes a CSV export; for cash it checks the new wallet balance against the
 * old balance plus the cash taken. Only then does it commit the basket results, notify for cash
 * and raise Finished, while the finally block releases the lock and, for a payment, resets the
 * cash control and buttons.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Send;

namespace PrinoVex.GunCage.Controls;

public partial class CheckoutControl : ContentView
{
    /// <summary>
    /// Any return inside the try skips the last two statements, so Finished is raised only when the
    /// whole run completes without an early return or exception. The finally block still runs in
    /// those cases.
    /// </summary>
    private async Task OnSubmitPayment(bool IsCashPayment, bool IsIDeal)
    {
        // When LockPaymentProcessing returns false, the method does nothing at all: no booking, no
        // reset and no Finished event.
        if (LockPaymentProcessing())
        {
            try
            {
                // The non-short-circuit | gives the same result as || here. With both flags false
                // nothing is booked, but the buttons are still reset and Finished is still raised
                // below.
                if (IsCashPayment | IsIDeal)
                {
                    // Cash is the default, so if both flags are true the cash path wins.
                    EnumPaymentType paymentType = EnumPaymentType.cash;
                    double outstandingBalance;

                    // outstandingBalance is read later only on the cash path, for the balance
                    // check and the success notice. The iDeal value is fetched but not used after
                    // this.
                    if (IsCashPayment)
                        outstandingBalance = await UnitCashControl.GetCash();
                    else
                    {
                        paymentType = EnumPaymentType.ideal;
                        outstandingBalance = await GunCageShoppingBasket.GetPriceAmount();
                    }

                    List<WalletTransactionHistory> transactions = new List<WalletTransactionHistory>();
                    // One ID is shared by every line of this checkout, the iDeal offset line
                    // included, and is passed to the CSV export so that export can select this
                    // checkout's lines.
                    string account = await App.Engine.Database.GenerateTransactionID();

                    foreach (ReceiptItem receiptItem in GunCageShoppingBasket)
                    {
                        // The VAT amount is the consumer price minus what the helper returns for
                        // that price and VAT percentage. For example, a 12.10 price with a helper
                        // result of 10.00 gives a VAT amount of 2.10.
                        double _priceAmount = receiptItem.ProductPriceAmount.Value.TryCalculateVatFromConsumerPrice(receiptItem.VatPercentage);
                        double _vatAmount = receiptItem.ProductPriceAmount.Value - _priceAmount;

                        switch (receiptItem.ItemType)
                        {
                            // Type de ammunitie
                            case ReceiptItem.eItemType.Ammunition:

                                // If the ammunition record is not found, the item is skipped
                                // without adding a line and without any error.
                                var ammunition = await App.Engine.Database.GetAmmunitionDataByRowGuid(receiptItem.AmmunitionRowGuid!);

                                if (ammunition is not null)
                                {
                                    transactions.Add(new WalletTransactionHistory()
                                    {
                                        Account = account,
                                        RowGuid = Guid.NewGuid().ToString(),
                                        MemberRowGuid = GunCageShoppingBasket.MemberRowGuid!,
                                        PriceAmount = -(receiptItem.ProductPriceAmount!.Value),
                                        PriceVatAmount = -_vatAmount,
                                        Administration = ammunition.Administration,
                                        Date = App.Engine.Database.GetDateStringFormatFull(),
                                        Description = "Kruitje schieten met " + ammunition.Type + " " +
                                        ammunition.Caliber + " voor: " +
                                        ammunition.ManufacturerName + " " +
                                        ammunition.ProductName + " (#" +
                                        Convert.ToString(ammunition.Turn) + ")",
                                        LocationRowGuid = String.Empty,
                                        UnitPriceAmount = Convert.ToInt32(ammunition.CostPriceAmount),
                                        ListIndex = 0,
                                        ListRowGuid = ammunition.RowGuid!,
                                        ListType = (int)EnumPaymentType.ammunition,
                                        Quantity = -1,
                                        VatPercentage = ammunition.VatPercentage!.Value
                                    });
                                }

                                // Each ammunition line is booked as a negative amount with
                                // quantity -1, so it lowers the wallet when summed.
                                break;

                            // Type van het baantje
                            case ReceiptItem.eItemType.Target:
                                // As with ammunition, a target that cannot be found adds no line.
                                var target = await App.Engine.Database.GetTargetDataByRowGuid(receiptItem.TargetRowGuid!);

                                if (target is not null)
                                {
                                    transactions.Add(new WalletTransactionHistory()
                                    {
                                        Account = account,
                                        RowGuid = Guid.NewGuid().ToString(),
                                        MemberRowGuid = GunCageShoppingBasket.MemberRowGuid!,
                                        PriceAmount = -1 * (receiptItem.ProductPriceAmount!.Value),
                                        PriceVatAmount = -_vatAmount,
                                        Administration = target.Administration,
                                        Date = App.Engine.Database.GetDateStringFormatFull(),
                                        Description = "Baantjes circuit " + target.Description + " voor: " +
                                        target.ManufacturerName + " " +
                                        target.ProductName,
                                        LocationRowGuid = String.Empty,
                                        UnitPriceAmount = target.CostPriceAmount,
                                        ListIndex = 0,
                                        ListRowGuid = target.RowGuid!,
                                        ListType = (int)EnumPaymentType.baantje,
                                        Quantity = -1,
                                        VatPercentage = target.VatPercentage!.Value
                                    });
                                }

                                break;

                            // continue moves to the next basket item, so Other items are never
                            // booked.
                            case ReceiptItem.eItemType.Other:
                                continue;

                            // An unknown item type aborts the whole checkout before anything is
                            // saved. Only the finally block runs; no commit and no Finished event
                            // follow.
                            default:
                                return;
                        }
                    }

                    // Wanneer het aantal items nul of negatief is, de ItemType was evt niet bekend. Integriteitsprobleem
                    if(transactions.Count > 0)
                    {
                        // The iDeal path stops at the first step that reports failure: the save,
                        // the balance change or the CSV export.
                        if (paymentType is EnumPaymentType.ideal)
                        {
                            var wb = await App.Engine.Database.GetWalletDataByMemberRowGuid(GunCageShoppingBasket.MemberRowGuid!);

                            if (wb is not null)
                            {
                                // Both sums are negative because every item line is negative. For
                                // items of 12.10 and 5.00, priceAmount is -17.10, and
                                // Convert.ToInt32 makes the unit price -17.
                                var priceAmount = transactions.Sum(item => item.PriceAmount);
                                var priceVatAmount = transactions.Sum(item => item.PriceVatAmount);

                                // The iDeal line offsets the item lines. Its amounts are the sums
                                // of the item amounts, cents kept; its quantity of 1 against their
                                // -1 makes the offset. Its unit price is that sum, which already
                                // includes VAT.
                                transactions.Add(new WalletTransactionHistory()
                                {
                                    Administration = wb.Administration,
                                    RowGuid = Guid.NewGuid().ToString(),
                                    Account = account,
                                    Date = App.Engine.Database.GetDateStringFormatFull(),
                                    Description = "iDeal transaction " + Guid.NewGuid().ToString(),
                                    LocationRowGuid = String.Empty,
                                    ListIndex = 0,
                                    ListRowGuid = Guid.NewGuid().ToString(),
                                    ListType = (int)EnumPaymentType.ideal,
                                    PriceAmount = priceAmount,
                                    PriceVatAmount = priceVatAmount,
                                    Quantity = 1,
                                    UnitPriceAmount = Convert.ToInt32(priceAmount),
                                    VatPercentage = 100,
                                    MemberRowGuid = GunCageShoppingBasket.MemberRowGuid!
                                });

                                // A result of zero or less from the save is treated as failure,
                                // and the method returns before the wallet balance is changed.
                                if (await App.Engine.Database.SaveWalletTransactionHistoryDatas(transactions) <= 0)
                                {
                                    return;
                                }
                            }
                            else
                                throw new NullReferenceException("Walletdata zou niet null mogen zijn");

                            // A negative result from the balance update stops the checkout before
                            // the CSV export and the commit.
                            if (await App.Engine.Database.ChangeWalletBalanceByAgeClassificationAtNow(GunCageShoppingBasket.MemberRowGuid!) < 0)
                            {
                                return;
                            }

                            if (!await App.Engine.Database.ToWalletTransactionHistoryProduceCsv(GunCageShoppingBasket.MemberRowGuid!, account, "ideal"))
                            {
                                return;
                            }
                        }
                        else
                        {
                            // The balance is read before and after booking. For example, with
                            // 20.00 before and 15.00 cash received, the later read must be exactly
                            // 35.00. The results of the save and balance calls are not checked
                            // here; the comparison below decides.
                            double currentBalance = await App.Engine.Database.GetCurrentWalletBalance(GunCageShoppingBasket.MemberRowGuid!);
                            await App.Engine.Database.SaveWalletTransactionHistoryDatas(transactions);
                            await App.Engine.Database.ChangeWalletBalanceByAgeClassificationAtNow(GunCageShoppingBasket.MemberRowGuid!);

                            double receipted = await App.Engine.Database.GetCurrentWalletBalance(GunCageShoppingBasket.MemberRowGuid!);
                            // Exact double comparison: the cash path only counts as settled when
                            // the balance after booking equals the balance before plus the cash
                            // received, to the last bit. A mismatch returns before
                            // CommitSytarexResults, so the card data is not committed and no mail or
                            // notice is sent.
                            if ((outstandingBalance + currentBalance) != receipted)
                            {
                                return;
                            }
                        }
                    }
                    else if(paymentType is not EnumPaymentType.ideal)
                    {
                        // The alert is sent to the main thread without waiting for it, and the
                        // method returns at once.
                        MainThread.BeginInvokeOnMainThread(async () =>
                            await PresentationHelpers.DisplayAlert("Systeemfout", $"Tikken niet goed in de verkoopcommand, probeer opnieuw af te rekenen", "Oké")
                        );
                        return;
                    }

                    // This is reached after a successful booking, or on the iDeal path when no
                    // line was built, since that case skips the alert branch.
                    await GunCageShoppingBasket.CommitSytarexResults();


                    switch (paymentType)
                    {
                        case EnumPaymentType.cash:

                            // No mail is queued when no shooter data converts to a MemberData, but
                            // the success notice is still posted.
                            var data = await MemberData.Convert(await App.Engine.Database.GetShooterDataByRowGuid(GunCageShoppingBasket.MemberRowGuid!));

                            if(!(data is null))
                            {
                                MailTemplates template = new MailTemplates();
                                template.Recipients.Add(data.EmailAddress);

                                template.RecpientGuids.Add(data.RowGuid);
                                // The message gets one "(E)" marker per basket item, no matter
                                // what type the item has.
                                foreach (ReceiptItem receiptItem in GunCageShoppingBasket)
                                {
                                    template.Message += "(E)";
                                }

                                template.Subject = $"BRIVEVIO Basis - De BRIVEVIO heeft een stortingsverzoek voorbereid";
                                template.MessageIsHtmlStyled = false;

                                await App.Engine.MailService.QueueMail(template);
                            }
                            

                            var messageQueue = App.Engine.MessageQueue;

                            // The notice reports the cash taken from the cash unit control as
                            // StartCredit.
                            messageQueue.Post(new DisplayAlertMessage()
                            {
                                Message = "Betaling is gelukt.",
                                StartCredit = outstandingBalance
                            });
                            SetSelectedPaymentButtons(false);
                            break;

                        // The iDeal path posts no success notice and sends no mail; it only clears
                        // the payment buttons.
                        case EnumPaymentType.ideal:

                            SetSelectedPaymentButtons(false);
                            break;
                    }
                }
            }
            finally
            {
                // The lock is released before any reset work, on every exit path, including early
                // returns and exceptions.
                UnLockPaymentProcessing();
                if (IsCashPayment | IsIDeal)
                {
                    // The basket price amounts are kept only when the BalanceAfterPaying label
                    // reads exactly "E".
                    if(BalanceAfterPaying.Text is not "E")
                        await GunCageShoppingBasket.ResetPriceAmounts();

                    // The cash unit control is given 0 after every cash or iDeal attempt, whether
                    // it succeeded or not.
                    UnitCashControl.AcceptCash(0);

                    // The work is posted without waiting for it, so this delayed button clear runs
                    // about one second after the method has moved on.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(1000);
                        SetSelectedPaymentButtons(false);
                    });
                }
            }

            // This runs only when the try block finished without returning or throwing. It clears
            // the payment type selection and then signals completion with null event arguments.
            SetSelectedPaymentButtons(false, EnumPaymentType.not_set);
            Finished?.Invoke(this, null);
        }
    }
}
