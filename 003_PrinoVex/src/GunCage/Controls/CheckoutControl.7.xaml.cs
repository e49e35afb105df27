/*
 * Completes a gun cage checkout. It sets the payment method to cash or pin, then loads the
 * ammunition and target descriptions for each receipt line from the database. It sums the total,
 * builds one sales record per line and e-mails a payment confirmation for the member.
 */
using System.Linq;
using PrinoVex.Database.Models;
using PrinoVex.Localisation;
using PrinoVex.Models;
using PrinoVex.Send;
using PrinoVex.WeaponHandIn.Controls;
using Microsoft.Extensions.Logging;

namespace PrinoVex.GunCage.Controls
{
    public partial class CheckoutControl : ContentView
    {
        public async Task OnCheckoutUsing(bool IsCashPayment)
        {
            List<SalesData> salesDataList = new List<SalesData>();
            EnumPaymentType paymentMethod = EnumPaymentType.not_set;
            double receiptTotal = 0.0d;

            // A false flag is treated as a pin payment.
            if (IsCashPayment == true) paymentMethod = EnumPaymentType.cash;
            else paymentMethod = EnumPaymentType.pin;

            string? memberRowId = await this.SelectedMemberData.GetMemberRowGuid();

            foreach (ReceiptItem receiptItem in this.ReceiptItemList)
            {
                if (receiptItem.ItemType == ReceiptItem.eItemType.Ammunition)
                {
                    Ammunition? myAmmunition = await Database.Queries.Ammunition.GetByRowGuid(receiptItem.AmmunitionRowGuid);
                    if (myAmmunition == null)
                    {
                        // An ammunition row that is not found stops the whole checkout, so no
                        // confirmation e-mail is sent.
                        return;
                    }
                    else receiptItem.AmmunitionDescription = myAmmunition.GetDescription();
                }

                if (receiptItem.ItemType == ReceiptItem.eItemType.Target)
                {
                    Target? myTarget = await Database.Queries.Target.GetByRowGuid(receiptItem.TargetRowGuid);
                    // A missing target is tolerated, and the line keeps its existing description.
                    if (myTarget != null)
                    {
                        receiptItem.TargetDescription = myTarget.Description;
                    }
                }

                // For example, a price of 2.5 with a count of 4 adds 10.0 to the total.
                receiptTotal += (double)(receiptItem.Price * receiptItem.Count);

                SalesData salesData = global::GunCageStatus.ReceiptCreateControl.MakeSalesData(this.SelectedMemberData.RowGuid, paymentMethod.ToS(), receiptItem.AmmunitionRowGuid, receiptItem.Count, receiptItem.TargetRowGuid, receiptItem.Price);
                salesDataList.Add(salesData);
            }

            SalesData? firstSalesData = salesDataList.FirstOrDefault();

            _Log.LogInformation("Sending sales e-mail for a guncage purchase");
            MailTemplates templates = new MailTemplates();
            // An empty receipt yields no sales record, so no e-mail is sent.
            if (firstSalesData != null)
            {
                await templates.SendPaymentConfirmationEMail(firstSalesData.MemberRowGuid, this.ReceiptItemList, paymentMethod, receiptTotal);
            }

            return;
        }
    }
}
