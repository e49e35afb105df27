/*
 * Finishes a checkout: deducts each receipt line's quantity from the stock of the ammunition or
 * target record it names, stores a new sales record, sends an order mail and posts a green alert
 * with the member's remaining wallet balance. It then commits the shopping basket's results and
 * unlocks payment processing. The payment type comes from the shared selected-payment field and
 * the member from _members at _selectedMemberIndex, so both must be set before this runs.
 */
using PrinoVex.Models;
using PrinoVex.Core;
using PrinoVex.Database.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using Microsoft.Maui.Graphics;
using static PrinoVex.GunCage.Models.CheckoutModels;
using PrinoVex.Send;

namespace PrinoVex.GunCage.Controls
{
    public partial class CheckoutControl : ContentView
    {
        public async Task CompleteCheckout(bool IsIDeal)
        {
            // Read once at the start; the alert reports this copy, not the field's later value.
            EnumPaymentType lPaymentType = _selectedPaymentType;

            Dictionary<string, string> deliveredAtEmailData = new Dictionary<string, string>();
            deliveredAtEmailData.Add("{{email.order_time}}", DateTime.Now.ToString());

            // Item types other than ammunition and target change no stock.
            foreach (ReceiptItem lItem in ReceiptItemList)
            {
                switch (lItem.ItemType)
                {
                    case ReceiptItem.eItemType.ammunition:
                        // Value holds the record id as text: Value "12" with Quantity 3 lowers
                        // ammunition 12's Amount by 3. int.Parse throws on non-numeric text, and
                        // stock already saved for earlier lines stays changed.
                        Ammunition lAmmo = await App.Engine.Database.GetAmmunition(int.Parse(lItem.Value));
                        lAmmo.Amount -= lItem.Quantity;
                        await App.Engine.Database.SaveAmmunition(lAmmo, false);
                        break;
                    case ReceiptItem.eItemType.target:
                        Target lTarget = await App.Engine.Database.GetTarget(int.Parse(lItem.Value));

                        lTarget.Amount -= lItem.Quantity;
                        await App.Engine.Database.SaveTarget(lTarget, false);
                        break;
                }
            }

            SalesData lNewSalesData = new SalesData();

            lNewSalesData = await App.Engine.Database.AddSalesData(lNewSalesData);

            // IsIDeal picks the iDeal template; the only placeholder filled is the order time.
            MailTemplates lSendMail = new MailTemplates((IsIDeal ? "_TemplateNewOrderRemoteiDeal.html" : "_TemplateNewOrderRemote.html"), MailTemplates.eMailTemplateDestination.PERSOON, MailTemplates.eMailTemplateType.GUNCAGE, deliveredAtEmailData);
            await lSendMail.SendMail();

            App.mQueue.GunCageDisplayAlertMesssage(new DisplayAlertMessage
            {
                EndCredit = (await App.Engine.Database.GetMemberData(_members[_selectedMemberIndex])).MemberWallet.CashValue,
                TotalPrice = GunCageShoppingBasket.TotalPrice,
                PaymentType = lPaymentType,
                Color = Colors.Green
            });

            await GunCageShoppingBasket.CommitSytarexResults();

            UnlockPaymentProcessing();
            await MainThread.InvokeOnMainThreadAsync(() => UnlockPaymentProcessing());
        }
    }
}
