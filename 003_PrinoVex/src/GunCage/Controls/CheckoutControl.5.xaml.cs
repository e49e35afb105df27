/*
 * Completes a checkout of the shooting-cage basket in four ways: Cash, Pin, IdealPayment and Ebid.
 * Each one clears the balance popup's selection on the main thread, calls IsBusy and then works
 * through GunCageShoppingBasket.ListShoopingCardItem. For every Drink, Food or Ammunition line, a
 * SalesData row is saved through App.Engine.Database and the saved row is queued as sales history;
 * Ammunition lines also update the stock and sales counters of their ammunition and target
 * records. A receipt mail is built from the same lines and the shared member field, with start and
 * end credit, and is queued when a sender address is configured. IdealPayment shows a QR popup and
 * does the history and mail in its close handler, while Ebid may warn supervisors, queues wallet
 * debits and then clears the basket; Cash and Pin leave the basket as it is.
 */
using System.Text;
using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Models.Bol;
using PrinoVex.Send;

namespace PrinoVex.GunCage.Controls;

public partial class CheckoutControl : ContentView
{
    /// <summary>
    /// Records the sale first and sends the receipt mail second. Because both steps sit in one
    /// outer try, a failure while saving any line skips the remaining lines and the mail, and only
    /// the "Cash" log entry shows it.
    /// </summary>
    private async Task Cash()
    {
        MailTemplates mail = new MailTemplates();

        // The selection is cleared on the main thread because Source belongs to a UI element. This
        // await runs before the try, so an exception here goes to the caller instead of the log.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            PopUpBalance.Select.Source = null;
        });

        List<SalesData> listSalesData = new();

        EnumPaymentType enumPaymentType = EnumPaymentType.ideal;

        double balance = 0;

        string pbnTransactionId = null;

        IsBusy();

        try
        {
            #region Save Sales history

            // Each basket line becomes one sales record. The lines are handled one after another,
            // so records already saved stay saved if a later line throws.
            foreach (ReceiptItem receiptItem in GunCageShoppingBasket.ListShoopingCardItem)
            {
                // Only the Drink, Food and Ammunition types are handled. A line of any other type
                // produces no record and no stock change.
                switch (receiptItem.ItemType)
                {
                    case ReceiptItem.eItemType.Drink:

                        // A drink record copies the member, name, quantity and prices from the
                        // receipt line, and also the row guid of the logged-on user who rang up
                        // the sale.
                        SalesData s = new()
                        {
                            MemberRowGuid = this.GunCageShoppingBasket.MemberRowGuid,
                            SalesDataItemType = (int)DatabaseModels.SalesDataItemType.Drink,
                            LineItemName = receiptItem.LineItemName,
                            Quantity = receiptItem.Quantity,
                            TotalPrice = receiptItem.TotalPrice,
                            PricePerItem = receiptItem.PricePerItem,
                            LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                        };

                        // The history entry is converted from the object the database returns, not
                        // from the one that was built. Anything the save adds to the record
                        // therefore also reaches the queued history.
                        SalesData d = await App.Engine.Database.SaveSalesDataAsync(s);

                        App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(d));
                        break;

                    case ReceiptItem.eItemType.Food:
                        // A food record has the same fields as a drink record and differs only in
                        // its SalesDataItemType.
                        SalesData f = new()
                        {
                            MemberRowGuid = this.GunCageShoppingBasket.MemberRowGuid,
                            SalesDataItemType = (int)DatabaseModels.SalesDataItemType.Food,
                            LineItemName = receiptItem.LineItemName,
                            Quantity = receiptItem.Quantity,
                            TotalPrice = receiptItem.TotalPrice,
                            PricePerItem = receiptItem.PricePerItem,
                            LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                        };

                        SalesData f_ = await App.Engine.Database.SaveSalesDataAsync(f);

                        App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(f_));
                        break;

                    case ReceiptItem.eItemType.Ammunition:

                        // The ammunition record is looked up by the line's AmmunitionRowGuid. When
                        // no record is found, the stock update is skipped, but the sales record
                        // further down is still written.
                        Ammunition ammunition = await App.Engine.Database.GetAmmunitionByRowGuide(receiptItem.AmmunitionRowGuid);

                        if (ammunition != null)
                        {
                            // Stock drops by one for each receipt line, whatever its Quantity, and
                            // never goes below zero. The sales count rises by one even when the
                            // stock is already 0. For example, stock 0 and sales 12 become stock 0
                            // and sales 13.
                            if (ammunition.AmmunitionAciveStock > 0)
                                ammunition.AmmunitionAciveStock--;
                            ammunition.AmmunitionAmountOfSales++;

                            await App.Engine.Database.SaveAmmunitionAsync(ammunition);
                        }

                        // The target is handled in the same way as the ammunition, through
                        // TargetRowGuid, with its own stock floor at zero and its own save.
                        Target target = await App.Engine.Database.GetTargetsByRowGuid(receiptItem.TargetRowGuid);

                        if (target != null)
                        {
                            if (target.TargetAciveStock > 0)
                                target.TargetAciveStock--;
                            target.TargetAmountOfSales++;

                            await App.Engine.Database.SaveTargetAsync(target);
                        }

                        // Only ammunition records also carry the target and ammunition row guids,
                        // which ties the sale to the two stock records updated above.
                        SalesData a = new()
                        {
                            MemberRowGuid = this.GunCageShoppingBasket.MemberRowGuid,
                            SalesDataItemType = (int)DatabaseModels.SalesDataItemType.Ammunition,
                            LineItemName = receiptItem.LineItemName,
                            Quantity = receiptItem.Quantity,
                            TotalPrice = receiptItem.TotalPrice,
                            PricePerItem = receiptItem.PricePerItem,
                            TargetRowGuid = receiptItem.TargetRowGuid,
                            AmmunitionRowGuid = receiptItem.AmmunitionRowGuid,
                            LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                        };

                        SalesData d_ = await App.Engine.Database.SaveSalesDataAsync(a);

                        App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(d_));
                        break;
                }
            }

            #endregion Save Sales history

            #region Send email to member

            // No receipt mail is built unless a sender address is configured. An empty or null
            // MailFromAddress skips this whole block.
            if (!string.IsNullOrEmpty(App.Engine.ApplicationSettings.MailFromAddress))
            {
                try
                {
                    // Two checks must both pass: the member field must have a non-empty address,
                    // and the basket must report a member mail address.
                    if (!string.IsNullOrEmpty(member.EmailAddress))
                    {
                        if (await this.GunCageShoppingBasket.HasMemberMailAddress())
                        {
                            StringBuilder stringBuilder = new();

                            // The total is summed from the line TotalPrice values, not read from
                            // TotalToPay. For example, lines of 7.50 and 5.00 give 12.50.
                            double totalAmountToPay = GunCageShoppingBasket.ListShoopingCardItem.Sum(x => x.TotalPrice);

                            foreach (ReceiptItem item in GunCageShoppingBasket.ListShoopingCardItem)
                            {
                                // Each line becomes three spans: the quantity, then "quantity *
                                // name", then the line total formatted as currency in
                                // App.Engine.Culture. Every line ends with a newline.
                                stringBuilder.Append(
                                    $"<span class='spanTotalQuantity'>{item.Quantity}</span><span class='spanTitle'>{item.Quantity} * {item.LineItemName}</span><span class='spanAmount'>{item.TotalPrice.ToString("c", App.Engine.Culture)}</span>");
                                stringBuilder.Append(System.Environment.NewLine);
                            }

                            // The formatted currency string is split at '.'. The text before the
                            // first dot goes outside the coloured span and the piece after it goes
                            // inside. For example, "€20.00" becomes "€20." plus a FINALPRICE span
                            // holding "00". A string with no '.' throws at the index and lands in
                            // the catch below.
                            string[] arrStartCredit = GunCageShoppingBasket.StartCredit.ToString("c", App.Engine.Culture)
                                .Split('.');

                            // The braces of the CSS rule are doubled because the string is
                            // interpolated, and {null} inserts nothing. The style block colours
                            // the FINALPRICE span that holds the part after the dot.
                            string htmlStartCredit = $@"<style>{null}.fontColorU .fontColor .FINALPRICE {{color: #00bfff;}}</style>{arrStartCredit[0]}.<span class='FINALPRICE'>{arrStartCredit[1]}</span>";

                            // End credit is the start credit minus the summed line totals. For
                            // example, a start of 20.00 and a total of 12.50 give 7.50, which is
                            // then split and wrapped like the start credit.
                            string[] arrEndCredit = (GunCageShoppingBasket.StartCredit - totalAmountToPay)
                                .ToString("c", App.Engine.Culture).Split('.');

                            string htmlEndCredit = $@"<style>{null}.fontColorU .fontColor .FINALPRICE {{color: #00bfff;}}</style>{arrEndCredit[0]}.<span class='FINALPRICE'>{arrEndCredit[1]}</span>";


                            // The template receives the member name, the line HTML, the start and
                            // end credit HTML, the fixed string "0", the logged-on user's full
                            // name and the location name, in that order.
                            string template = mail.GetHoofManChargeDebitChargeEUR(member.MemberFullName,
                                stringBuilder.ToString(), htmlStartCredit, htmlEndCredit, "0",
                                App.Engine.LoggedOnUser.LoggedOnUserFullName, App.Engine.LocationData.LocationName);

                            // The result of Send is discarded, so Cash goes on without waiting for
                            // the mail. The message goes only to the member's address and is
                            // tagged with the AMNT mail category.
                            _ = App.Engine.MessageQueue.Send(new SendMailMessage()
                            {
                                MailTo = new List<string> { member.EmailAddress },
                                Subject = $"Overzicht van je operatie van {member.MemberFullName}",
                                Message = template,
                                EnumMailCategory = EnumMailCategory.AMNT,
                            });
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Errors while building or queueing the mail are logged here and do not reach
                    // the outer catch, because the sales records are already saved at this point.
                    SimpleLogger.Log($"Send email to member > {ex}");
                }
            }

            #endregion Send email to member
        }
        catch (Exception ex)
        {
            // This catch receives failures from the sales-history loop. Cash ends here without
            // rethrowing, so its caller sees normal completion.
            SimpleLogger.Log($"Cash > {ex}");
        }
    }

    /// <summary>
    /// Runs the same steps as Cash, in the same order and with the same edge cases; only the outer
    /// log prefix differs.
    /// </summary>
    private async Task Pin()
    {
        MailTemplates mail = new MailTemplates();

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            PopUpBalance.Select.Source = null;
        });

        List<SalesData> listSalesData = new();

        EnumPaymentType enumPaymentType = EnumPaymentType.ideal;

        double balance = 0;

        string pbnTransactionId = null;

        IsBusy();

        try
        {
            #region Save Sales history

            // As in Cash, one record is written per Drink, Food or Ammunition line, and any other
            // item type is skipped.
            foreach (ReceiptItem receiptItem in GunCageShoppingBasket.ListShoopingCardItem)
            {
                switch (receiptItem.ItemType)
                {
                    case ReceiptItem.eItemType.Drink:

                        SalesData s = new()
                        {
                            MemberRowGuid = this.GunCageShoppingBasket.MemberRowGuid,
                            SalesDataItemType = (int)DatabaseModels.SalesDataItemType.Drink,
                            LineItemName = receiptItem.LineItemName,
                            Quantity = receiptItem.Quantity,
                            TotalPrice = receiptItem.TotalPrice,
                            PricePerItem = receiptItem.PricePerItem,
                            LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                        };

                        SalesData d = await App.Engine.Database.SaveSalesDataAsync(s);

                        App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(d));
                        break;

                    case ReceiptItem.eItemType.Food:
                        SalesData f = new()
                        {
                            MemberRowGuid = this.GunCageShoppingBasket.MemberRowGuid,
                            SalesDataItemType = (int)DatabaseModels.SalesDataItemType.Food,
                            LineItemName = receiptItem.LineItemName,
                            Quantity = receiptItem.Quantity,
                            TotalPrice = receiptItem.TotalPrice,
                            PricePerItem = receiptItem.PricePerItem,
                            LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                        };

                        SalesData f_ = await App.Engine.Database.SaveSalesDataAsync(f);

                        App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(f_));
                        break;

                    case ReceiptItem.eItemType.Ammunition:

                        Ammunition ammunition = await App.Engine.Database.GetAmmunitionByRowGuide(receiptItem.AmmunitionRowGuid);

                        if (ammunition != null)
                        {
                            // Each ammunition line lowers the stock by one, never below zero,
                            // raises the sales count by one and saves the record, whatever the
                            // line's Quantity.
                            if (ammunition.AmmunitionAciveStock > 0)
                                ammunition.AmmunitionAciveStock--;
                            ammunition.AmmunitionAmountOfSales++;
                            await App.Engine.Database.SaveAmmunitionAsync(ammunition);
                        }

                        Target target = await App.Engine.Database.GetTargetsByRowGuid(receiptItem.TargetRowGuid);

                        if (target != null)
                        {
                            if (target.TargetAciveStock > 0)
                                target.TargetAciveStock--;
                            target.TargetAmountOfSales++;
                            await App.Engine.Database.SaveTargetAsync(target);
                        }

                        SalesData a = new()
                        {
                            MemberRowGuid = this.GunCageShoppingBasket.MemberRowGuid,
                            SalesDataItemType = (int)DatabaseModels.SalesDataItemType.Ammunition,
                            LineItemName = receiptItem.LineItemName,
                            Quantity = receiptItem.Quantity,
                            TotalPrice = receiptItem.TotalPrice,
                            PricePerItem = receiptItem.PricePerItem,
                            TargetRowGuid = receiptItem.TargetRowGuid,
                            AmmunitionRowGuid = receiptItem.AmmunitionRowGuid,
                            LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                        };

                        SalesData d_ = await App.Engine.Database.SaveSalesDataAsync(a);

                        App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(d_));
                        break;
                }
            }

            #endregion Save Sales history

            #region Send email to member

            if (!string.IsNullOrEmpty(App.Engine.ApplicationSettings.MailFromAddress))
            {
                try
                {
                    if (!string.IsNullOrEmpty(member.EmailAddress))
                    {
                        if (await this.GunCageShoppingBasket.HasMemberMailAddress())
                        {
                            StringBuilder stringBuilder = new();

                            // The total for the receipt comes from the line totals, so the end
                            // credit printed in the mail is StartCredit minus this sum.
                            double totalAmountToPay = GunCageShoppingBasket.ListShoopingCardItem.Sum(x => x.TotalPrice);

                            foreach (ReceiptItem item in GunCageShoppingBasket.ListShoopingCardItem)
                            {
                                stringBuilder.Append(
                                    $"<span class='spanTotalQuantity'>{item.Quantity}</span><span class='spanTitle'>{item.Quantity} * {item.LineItemName}</span><span class='spanAmount'>{item.TotalPrice.ToString("c", App.Engine.Culture)}</span>");
                                stringBuilder.Append(System.Environment.NewLine);
                            }

                            // The start credit text must contain a '.'. The first two pieces of
                            // the split are used, and any text after a second dot is left out.
                            string[] arrStartCredit = GunCageShoppingBasket.StartCredit.ToString("c", App.Engine.Culture)
                                .Split('.');

                            string htmlStartCredit = $@"<style>{null}.fontColorU .fontColor .FINALPRICE {{color: #00bfff;}}</style>{arrStartCredit[0]}.<span class='FINALPRICE'>{arrStartCredit[1]}</span>";

                            string[] arrEndCredit = (GunCageShoppingBasket.StartCredit - totalAmountToPay).ToString("c", App.Engine.Culture).Split('.');

                            string htmlEndCredit = $@"<style>{null}.fontColorU .fontColor .FINALPRICE {{color: #00bfff;}}</style>{arrEndCredit[0]}.<span class='FINALPRICE'>{arrEndCredit[1]}</span>";

                            string template = mail.GetHoofManChargeDebitChargeEUR(member.MemberFullName,
                                stringBuilder.ToString(), htmlStartCredit, htmlEndCredit, "0",
                                App.Engine.LoggedOnUser.LoggedOnUserFullName, App.Engine.LocationData.LocationName);

                            // The mail is only queued and not awaited. Failures inside Send that
                            // surface later are not caught by the try around it.
                            _ = App.Engine.MessageQueue.Send(new SendMailMessage()
                                        {
                                            MailTo = new List<string> { member.EmailAddress },
                                            Subject = $"Overzicht van je operatie van {member.MemberFullName}",
                                            Message = template,
                                            EnumMailCategory = EnumMailCategory.AMNT,
                                        });
                        }

                    }
                }
                catch (Exception ex)
                {
                    SimpleLogger.Log($"Send email to member > {ex}");
                }
            }

            #endregion Send email to member
        }
        catch (Exception ex)
        {
            // A failure anywhere in Pin outside the mail block is logged with the "Pin" prefix,
            // and the method returns normally.
            SimpleLogger.Log($"Pin > {ex}");
        }
    }

    /// <summary>
    /// The QR payment defers the receipt mail and the sales history to the popup's close handler.
    /// Stock counters and sales records are therefore written only when the popup is hidden, and
    /// only when IsDeleted is false. The mail also depends on the payment not being deleted.
    /// </summary>
    private async Task IdealPayment(Guid terminalRowGuid)
    {
        MailTemplates mail = new MailTemplates();
        // The payment amount is TotalToPay converted from double to decimal. This conversion sits
        // before the try, so an OverflowException from it would reach the caller.
        decimal amount = (decimal)GunCageShoppingBasket.TotalToPay;

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            PopUpBalance.Select.Source = null;
        });

        List<SalesData> listSalesData = new();

        EnumPaymentType enumPaymentType = EnumPaymentType.ideal;

        double balance = 0;

        string pbnTransactionId = null;

        IsBusy();

        try
        {
            #region Payment

            var stackLayout = new StackLayout();

            // The popup is built around a new, empty StackLayout, with two false flags passed as
            // given.
            PopUpQRCodeMobile popUpQrCodeMobile = new(stackLayout, false, false);

            // The QR data starts as null and the barcode generator stays hidden until the payment
            // callback below provides a link. Only the formatted amount is shown in the meantime.
            popUpQrCodeMobile.QrCodeData = null;
            popUpQrCodeMobile.QrCodeAmount = amount.ToString("c", App.Engine.Culture);

            popUpQrCodeMobile._QrCodeBarcodeGeneratorMobile.IsVisible = false;

            // The handler is subscribed before Process is called, so it is already in place when
            // the popup is hidden. It is an async lambda on an event, so it can finish after
            // IdealPayment has returned, and exceptions thrown inside it do not reach the
            // try/catch of IdealPayment.
            popUpQrCodeMobile.PopupVisibilityChanged += async (s, p) =>
            {
                // Only the hide transition (p false) does any work; making the popup visible does
                // nothing here.
                if (!p)
                {
                    if (popUpQrCodeMobile.IsDeleted)
                    {
                        PrinoVex.Communication.Models.DisplayAlertMessage displayAlertMessage = new PrinoVex.Communication.Models.DisplayAlertMessage()
                        {
                            Message = DatabaseModels.Message.Transaction_is_deleted,
                            StartCredit = GunCageShoppingBasket.StartCredit,
                        };
                    }
                    else
                    {
                        PrinoVex.Communication.Models.DisplayAlertMessage displayAlertMessage = new PrinoVex.Communication.Models.DisplayAlertMessage()
                        {
                            Message = DatabaseModels.Message.Payment_was_successful,
                            StartCredit = GunCageShoppingBasket.StartCredit,
                        };

                        #region Send email to member

                        // In this path the basket's HasMemberMailAddress is checked before the
                        // member field's address, which is the reverse of the other three methods.
                        // Both must pass either way.
                        if (!string.IsNullOrEmpty(App.Engine.ApplicationSettings.MailFromAddress))
                        {
                            // Any exception while building or queueing the mail is caught here and
                            // not logged. The sales history below therefore still runs for a
                            // payment that was not deleted.
                            try
                            {
                                if (await this.GunCageShoppingBasket.HasMemberMailAddress())
                                {
                                    if (!string.IsNullOrEmpty(member.EmailAddress))
                                    {

                                        StringBuilder stringBuilder = new();

                                        // The handler reads the basket only when the popup is
                                        // hidden, so it depends on ListShoopingCardItem still
                                        // holding the paid lines at that moment.
                                        double totalAmountToPay = GunCageShoppingBasket.ListShoopingCardItem.Sum(x => x.TotalPrice);

                                        foreach (ReceiptItem item in GunCageShoppingBasket.ListShoopingCardItem)
                                        {
                                            stringBuilder.Append(
                                                $"<span class='spanTotalQuantity'>{item.Quantity}</span><span class='spanTitle'>{item.Quantity} * {item.LineItemName}</span><span class='spanAmount'>{item.TotalPrice.ToString("c", App.Engine.Culture)}</span>");
                                            stringBuilder.Append(System.Environment.NewLine);
                                        }

                                        // As in Cash, the credit strings are split at the first
                                        // '.', and the part after it goes into the coloured
                                        // FINALPRICE span.
                                        string[] arrStartCredit = GunCageShoppingBasket.StartCredit.ToString("c", App.Engine.Culture)
                                            .Split('.');

                                        string htmlStartCredit = $@"<style>{null}.fontColorU .fontColor .FINALPRICE {{color: #00bfff;}}</style>{arrStartCredit[0]}.<span class='FINALPRICE'>{arrStartCredit[1]}</span>";

                                        string[] arrEndCredit = (GunCageShoppingBasket.StartCredit - totalAmountToPay).ToString("c", App.Engine.Culture).Split('.');

                                        string htmlEndCredit = $@"<style>{null}.fontColorU .fontColor .FINALPRICE {{color: #00bfff;}}</style>{arrEndCredit[0]}.<span class='FINALPRICE'>{arrEndCredit[1]}</span>";

                                        string template = mail.GetHoofManChargeDebitChargeEUR(member.MemberFullName,
                                            stringBuilder.ToString(), htmlStartCredit, htmlEndCredit, "0",
                                            App.Engine.LoggedOnUser.LoggedOnUserFullName, App.Engine.LocationData.LocationName);

                                        // The receipt is queued to the member alone, with the same
                                        // subject and AMNT category as the cash and pin receipts,
                                        // and is not awaited.
                                        _ = App.Engine.MessageQueue.Send(new SendMailMessage()
                                        {
                                            MailTo = new List<string> { member.EmailAddress },
                                            Subject = $"Overzicht van je operatie van {member.MemberFullName}",
                                            Message = template,
                                            EnumMailCategory = EnumMailCategory.AMNT,
                                        });
                                    }
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }

                        #endregion Send email to member
                    }

                    if (popUpQrCodeMobile.IsDeleted)
                        return;

                    #region Save Sales history


                    // This point is reached only for a payment that is not deleted. Each basket
                    // line then produces one sales record and one queued history entry.
                    foreach (ReceiptItem receiptItem in GunCageShoppingBasket.ListShoopingCardItem)
                    {
                        switch (receiptItem.ItemType)
                        {
                            case ReceiptItem.eItemType.Drink:

                                SalesData s = new()
                                {
                                    MemberRowGuid = this.GunCageShoppingBasket.MemberRowGuid,
                                    SalesDataItemType = (int)DatabaseModels.SalesDataItemType.Drink,
                                    LineItemName = receiptItem.LineItemName,
                                    Quantity = receiptItem.Quantity,
                                    TotalPrice = receiptItem.TotalPrice,
                                    PricePerItem = receiptItem.PricePerItem,
                                    LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                                };

                                SalesData d = await App.Engine.Database.SaveSalesDataAsync(s);

                                App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(d));
                                break;

                            case ReceiptItem.eItemType.Food:
                                SalesData f = new()
                                {
                                    MemberRowGuid = this.GunCageShoppingBasket.MemberRowGuid,
                                    SalesDataItemType = (int)DatabaseModels.SalesDataItemType.Food,
                                    LineItemName = receiptItem.LineItemName,
                                    Quantity = receiptItem.Quantity,
                                    TotalPrice = receiptItem.TotalPrice,
                                    PricePerItem = receiptItem.PricePerItem,
                                    LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                                };

                                var f_ = await App.Engine.Database.SaveSalesDataAsync(f);

                                App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(f_));
                                break;

                            // Ammunition lines update both the ammunition and the target stock,
                            // each by one per line with a floor at zero, before the sales record
                            // is saved.
                            case ReceiptItem.eItemType.Ammunition:

                                Ammunition ammunition = await App.Engine.Database.GetAmmunitionByRowGuide(receiptItem.AmmunitionRowGuid);

                                if (ammunition != null)
                                {
                                    if (ammunition.AmmunitionAciveStock > 0)
                                        ammunition.AmmunitionAciveStock--;
                                    ammunition.AmmunitionAmountOfSales++;

                                    await App.Engine.Database.SaveAmmunitionAsync(ammunition);
                                }

                                Target target = await App.Engine.Database.GetTargetsByRowGuid(receiptItem.TargetRowGuid);

                                if (target != null)
                                {
                                    if (target.TargetAciveStock > 0)
                                        target.TargetAciveStock--;
                                    target.TargetAmountOfSales++;

                                    await App.Engine.Database.SaveTargetAsync(target);
                                }

                                // The ammunition record keeps both the target and ammunition guids
                                // of the line, just as in the cash and pin paths.
                                SalesData a = new()
                                {
                                    MemberRowGuid = this.GunCageShoppingBasket.MemberRowGuid,
                                    SalesDataItemType = (int)DatabaseModels.SalesDataItemType.Ammunition,
                                    LineItemName = receiptItem.LineItemName,
                                    Quantity = receiptItem.Quantity,
                                    TotalPrice = receiptItem.TotalPrice,
                                    PricePerItem = receiptItem.PricePerItem,
                                    TargetRowGuid = receiptItem.TargetRowGuid,
                                    AmmunitionRowGuid = receiptItem.AmmunitionRowGuid,
                                    LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                                };

                                SalesData d_ = await App.Engine.Database.SaveSalesDataAsync(a);

                                App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(d_));
                                break;
                        }
                    }

                    #endregion Save Sales history
                }
            };

            // Process receives the terminal, the decimal amount, a callback that gets the created
            // payment object, a progress callback and the popup itself. Its boolean result decides
            // only whether the basket is cleared.
            bool result = await idealPayment.Process(terminalRowGuid, amount, (mollieApi) =>
            {
                // The QR code is shown once the payment object exists, and its Links.Public.Href
                // becomes the QR data.
                popUpQrCodeMobile._QrCodeBarcodeGeneratorMobile.IsVisible = true;
                popUpQrCodeMobile.QrCodeData = mollieApi.Links.Public.Href;
            },
            (s) =>
            {
                // Progress text from Process is written straight to the popup's ProgressIdea.
                popUpQrCodeMobile.ProgressIdea = s;
            }, popUpQrCodeMobile);

            #endregion Payment

            // A false result leaves the basket as it is. The sales history and mail are still
            // decided by the close handler, based on IsDeleted alone.
            if (result)
            {
                #region Remove Member from Shootingcage

                try
                {
                    // Clear(false) runs after Process has returned. A failure here is logged on
                    // its own so it cannot be mistaken for a payment failure.
                    GunCageShoppingBasket.Clear(false);
                }
                catch (Exception ex)
                {
                    SimpleLogger.Log($"GunCageShoppingBasket.Clear > {ex}");
                }

                #endregion Remove Member from Shootingcage
            }
        }
        catch (Exception ex)
        {
            // This catches failures while building the popup or running Process, not those inside
            // the close handler.
            SimpleLogger.Log($"IdealPayment > {ex}");
        }
    }

    /// <summary>
    /// Pays from a scanned card. The order is: an optional debit warning, queued negative wallet
    /// transactions, the receipt mail, the sales history and finally the basket clear. A throw in
    /// the sales history skips the clear and goes to the outer catch.
    /// </summary>
    private async Task Ebid(string cardScanResult)
    {
        MailTemplates mail = new MailTemplates();
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            PopUpBalance.Select.Source = null;
        });

        List<SalesData> listSalesData = new();
        // Collects one wallet entry per basket line, so they can all be queued in one call after
        // the loop.
        List<WalletTransactionHistory> listWalletTransactionHistory = new();

        EnumPaymentType enumPaymentType = EnumPaymentType.ideal;

        double balance = 0;

        string pbnTransactionId = null;

        IsBusy();

        try
        {
            // The debit warning fires when TotalToPay is larger than StartCredit.
            if (GunCageShoppingBasket.TotalToPay > GunCageShoppingBasket.StartCredit)
            {
                #region In debit

                #region Send mail to supervisor

                // The debit warning needs four checks to pass: the member has a mail address, a
                // sender is configured, the member field's address is set and
                // SendDebetToSuperVisor is on. Payment continues whether or not the warning is
                // sent.
                if (await this.GunCageShoppingBasket.HasMemberMailAddress())
                {
                    if (!string.IsNullOrEmpty(App.Engine.ApplicationSettings.MailFromAddress))
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(member.EmailAddress))
                            {
                                if (App.Engine.ApplicationSettings.SendDebetToSuperVisor)
                                {
                                    // In the subject template, @Naam@ is replaced with the member
                                    // name wrapped in bold tags and @FULLNAME@ with the logged-on
                                    // user's name.
                                    var subject = DatabaseModels.MA.IT_Debit_Subject
                                        .Replace("@Naam@", $"<b>{member.MemberFullName}<b/>")
                                        .Replace("@FULLNAME@", $"{App.Engine.LoggedOnUser.LoggedOnUserFullName}");

                                    // @Bedrag@ becomes the shortfall, TotalToPay minus
                                    // StartCredit. For example, 30.00 due on a credit of 20.00
                                    // gives 10.00, formatted as currency in App.Engine.Culture.
                                    var message = DatabaseModels.MA.IT_Debit_Message
                                        .Replace("@Naam@", $"<b>{member.MemberFullName}<b/>")
                                        .Replace("@Bedrag@", (GunCageShoppingBasket.TotalToPay - GunCageShoppingBasket.StartCredit).ToString("c", App.Engine.Culture))
                                        .Replace("@FULLNAME@", $"{App.Engine.LoggedOnUser.LoggedOnUserFullName}");

                                    // The member is always the first recipient, and the
                                    // supervisors are added after.
                                    List<string> mailAddressesSendTo = new();
                                    mailAddressesSendTo.Add(member.EmailAddress);

                                    // Every user in ListOfBossUsers with a non-empty address is
                                    // added. Supervisors without an address are skipped, not
                                    // reported.
                                    foreach (Member supervisor in App.Engine.ListOfBossUsers)
                                    {
                                        if (!string.IsNullOrEmpty(supervisor.EmailAddress))
                                            mailAddressesSendTo.Add(supervisor.EmailAddress);
                                    }

                                    // Unlike the receipts, this message sets no mail category and
                                    // is queued without being awaited.
                                    _ = App.Engine.MessageQueue.Send(new SendMailMessage
                                    {
                                        MailTo = mailAddressesSendTo,
                                        Subject = subject,
                                        Message = message,
                                    });
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                }

                #endregion Send mail to supervisor

                #endregion In debit
            }

            #region Payment e-bid card

            // Each line becomes a wallet debit that is tied to the scanned card through
            // TransactionId. A failure on one line is logged and the remaining lines are still
            // added.
            foreach (ReceiptItem receiptItem in GunCageShoppingBasket.ListShoopingCardItem)
            {
                try
                {
                    // Both prices are negated so the entry is a debit, while Quantity stays
                    // positive. For example, 3 items at 2.50 each with a total of 7.50 are stored
                    // as PricePerItem -2.50, Quantity 3 and TotalPrice -7.50.
                    listWalletTransactionHistory.Add(new WalletTransactionHistory()
                    {
                        MemberRowGuid = this.GunCageShoppingBasket.MemberRowGuid,
                        LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                        LineItemName = receiptItem.LineItemName,
                        PricePerItem = -receiptItem.PricePerItem,
                        Quantity = receiptItem.Quantity,
                        TotalPrice = -receiptItem.TotalPrice,
                        TransactionId = cardScanResult,
                    });
                }
                catch (Exception ex)
                {
                    SimpleLogger.Log($"Ebid > {ex}");
                }
            }

            // All wallet entries are queued in a single call before any sales record is saved, so
            // they stay queued even if the sales history fails later.
            App.Engine.MessageQueue.PP_SaveWalletTransactionHistory(listWalletTransactionHistory);

            #endregion Payment e-bid card

            PrinoVex.Communication.Models.DisplayAlertMessage displayAlertMessage = new PrinoVex.Communication.Models.DisplayAlertMessage()
            {
                Message = "Betaling is gelukt.",
                StartCredit = balance,
            };

            // The receipt below is queued through this local reference to the engine's message
            // queue.
            MessageQueue messageQueue = App.Engine.MessageQueue;

            #region Send email to member

            // An exception while building the receipt is caught without logging, so the sales
            // history and the basket clear still run.
            try
            {
                if (!string.IsNullOrEmpty(App.Engine.ApplicationSettings.MailFromAddress))
                {
                    if (await this.GunCageShoppingBasket.HasMemberMailAddress())
                    {
                        if (!string.IsNullOrEmpty(member.EmailAddress))
                        {

                            StringBuilder stringBuilder = new();

                            // The receipt's end credit uses this sum of line totals rather than
                            // TotalToPay. It can be negative when the basket exceeded the start
                            // credit.
                            double totalAmountToPay = GunCageShoppingBasket.ListShoopingCardItem.Sum(x => x.TotalPrice);

                            foreach (ReceiptItem item in GunCageShoppingBasket.ListShoopingCardItem)
                            {
                                stringBuilder.Append(
                                    $"<span class='spanTotalQuantity'>{item.Quantity}</span><span class='spanTitle'>{item.Quantity} * {item.LineItemName}</span><span class='spanAmount'>{item.TotalPrice.ToString("c", App.Engine.Culture)}</span>");
                                stringBuilder.Append(System.Environment.NewLine);
                            }

                            // The start credit string is split at the first '.', like the other
                            // receipts, and the piece after the dot is shown in the coloured span.
                            string[] arrStartCredit = GunCageShoppingBasket.StartCredit.ToString("c", App.Engine.Culture)
                                .Split('.');

                            string htmlStartCredit =
                                $@"<style>{null}.fontColorU .fontColor .FINALPRICE {{color: #00bfff;}}</style>{arrStartCredit[0]}.<span class='FINALPRICE'>{arrStartCredit[1]}</span>";

                            string[] arrEndCredit = (GunCageShoppingBasket.StartCredit - totalAmountToPay).ToString("c", App.Engine.Culture).Split('.');

                            string htmlEndCredit = $@"<style>{null}.fontColorU .fontColor .FINALPRICE {{color: #00bfff;}}</style>{arrEndCredit[0]}.<span class='FINALPRICE'>{arrEndCredit[1]}</span>";

                            string template = mail.GetHoofManChargeDebitChargeEUR(member.MemberFullName,
                                stringBuilder.ToString(), htmlStartCredit, htmlEndCredit, "0",
                                App.Engine.LoggedOnUser.LoggedOnUserFullName, App.Engine.LocationData.LocationName);

                            // The receipt goes only to the member, with the AMNT category, and is
                            // not awaited.
                            _ = messageQueue.Send(new SendMailMessage()
                            {
                                MailTo = new List<string> { member.EmailAddress },
                                Subject = $"Overzicht van je operatie van {member.MemberFullName}",
                                Message = template,
                                EnumMailCategory = EnumMailCategory.AMNT,
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

            #endregion Send email to member

            #region Save Sales history

            // The sales records are written after the wallet debits and the receipt, one per
            // Drink, Food or Ammunition line.
            foreach (ReceiptItem receiptItem in GunCageShoppingBasket.ListShoopingCardItem)
            {
                switch (receiptItem.ItemType)
                {
                    case ReceiptItem.eItemType.Drink:

                        SalesData s = new()
                        {
                            MemberRowGuid = this.GunCageShoppingBasket.MemberRowGuid,
                            SalesDataItemType = (int)DatabaseModels.SalesDataItemType.Drink,
                            LineItemName = receiptItem.LineItemName,
                            Quantity = receiptItem.Quantity,
                            TotalPrice = receiptItem.TotalPrice,
                            PricePerItem = receiptItem.PricePerItem,
                            LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                        };

                        SalesData d = await App.Engine.Database.SaveSalesDataAsync(s);

                        App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(d));
                        break;

                    case ReceiptItem.eItemType.Food:
                        SalesData f = new()
                        {
                            MemberRowGuid = this.GunCageShoppingBasket.MemberRowGuid,
                            SalesDataItemType = (int)DatabaseModels.SalesDataItemType.Food,
                            LineItemName = receiptItem.LineItemName,
                            Quantity = receiptItem.Quantity,
                            TotalPrice = receiptItem.TotalPrice,
                            PricePerItem = receiptItem.PricePerItem,
                            LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                        };

                        SalesData f_ = await App.Engine.Database.SaveSalesDataAsync(f);

                        App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(f_));
                        break;

                    case ReceiptItem.eItemType.Ammunition:

                        // As in the other paths, the ammunition stock drops by one per line with a
                        // floor at zero, and its sales count rises by one.
                        Ammunition ammunition = await App.Engine.Database.GetAmmunitionByRowGuide(receiptItem.AmmunitionRowGuid);

                        if (ammunition != null)
                        {
                            if (ammunition.AmmunitionAciveStock > 0)
                                ammunition.AmmunitionAciveStock--;
                            ammunition.AmmunitionAmountOfSales++;

                            await App.Engine.Database.SaveAmmunitionAsync(ammunition);
                        }

                        Target target = await App.Engine.Database.GetTargetsByRowGuid(receiptItem.TargetRowGuid);

                        // A missing or empty target is skipped, so the rest of the sales history
                        // and the basket clear still run.
                        if (target != null && target.RowGuid != Guid.Empty)
                        {
                            if (target.TargetAciveStock > 0)
                                target.TargetAciveStock--;
                            target.TargetAmountOfSales++;

                            await App.Engine.Database.SaveTargetAsync(target);
                        }

                        // The ammunition record carries the line's target guid even when the
                        // target lookup above was skipped.
                        SalesData a = new()
                        {
                            MemberRowGuid = this.GunCageShoppingBasket.MemberRowGuid,
                            SalesDataItemType = (int)DatabaseModels.SalesDataItemType.Ammunition,
                            LineItemName = receiptItem.LineItemName,
                            Quantity = receiptItem.Quantity,
                            TotalPrice = receiptItem.TotalPrice,
                            PricePerItem = receiptItem.PricePerItem,
                            TargetRowGuid = receiptItem.TargetRowGuid,
                            AmmunitionRowGuid = receiptItem.AmmunitionRowGuid,
                            LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                        };

                        SalesData d_ = await App.Engine.Database.SaveSalesDataAsync(a);

                        App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(d_));
                        break;
                }
            }

            #endregion Save Sales history

            #region Remove Member from Shootingcage

            // The basket is cleared only after every line's sales record has been saved, and a
            // failure to clear is logged separately.
            try
            {
                GunCageShoppingBasket.Clear(false);
            }
            catch (Exception ex)
            {
                SimpleLogger.Log($"GunCageShoppingBasket.Clear > {ex}");
            }

            #endregion Remove Member from Shootingcage
        }
        catch (Exception ex)
        {
            // This catch receives failures from the supervisor check, the wallet queueing call and
            // the sales history. Any of them skips the basket clear that follows.
            SimpleLogger.Log($"Ebid > {ex}");
        }
    }
}
