/*
 * Holds one receipt line as an observable model whose total is kept equal to unit price times
 * quantity by change hooks. Two async factories build a line either from a canteen item with the
 * member and logged-on user, or from a stored sales record. Both then look up the member through
 * App.Engine.Database to copy the member number.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.ListView;
using Syncfusion.Pdf;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using static PrinoVex.Models.ReceiptItem;

namespace PrinoVex.Models
{
    public partial class ReceiptItem : ObservableObject
    {
        
        [ObservableProperty]
        private Guid rowGuid = Guid.Empty;
        [ObservableProperty]
        private string lineItemName = "";
        [ObservableProperty]
        private double pricePerItem = 0.0f;
        [ObservableProperty]
        private double totalPrice = 0.0f;
        [ObservableProperty]
        private double labelFontSize = 0.0f;
        [ObservableProperty]
        private uint quantity = 0;
        [ObservableProperty]
        private eItemType itemType = eItemType.not_selected;
        [ObservableProperty]
        private Guid memberRowGuid = Guid.Empty;
        [ObservableProperty]
        private Guid loggedOnUserRowGuid = Guid.Empty;
        [ObservableProperty]
        private EnumPaymentType paymentType = EnumPaymentType.not_set;
        [ObservableProperty]
        private string metaData = "";
        [ObservableProperty]
        private int lid_NR = 0;
        /// <summary>
        /// Runs after PricePerItem changes. Clearing TotalPrice first makes the product assignment
        /// raise a notification even when the product equals the old total, unless that old total
        /// was already 0. Example: price 2.5 with quantity 4 gives 10.
        /// </summary>
        partial void OnPricePerItemChanged(double value)
        {
            TotalPrice = 0.0f;
            TotalPrice = PricePerItem * Quantity;
        }
        /// <summary>
        /// Does the same recomputation for a quantity change, so setting price and quantity in
        /// either order ends with the right total.
        /// </summary>
        partial void OnQuantityChanged(uint value) 
        {
            TotalPrice = 0.0f;
            TotalPrice = PricePerItem * Quantity;
        }
        public enum eItemType
        {
            not_selected = 0,
            ammunition,
            targets,
            top_up_amount,
            canteen_sales
        }
        /// <summary>
        /// Recomputes the total directly, without the reset to 0 that the change hooks do first.
        /// </summary>
        public void UpdatePrice()
        {
            TotalPrice = PricePerItem * Quantity;
        }
        /// <summary>
        /// Builds a canteen sales line, and PaymentType stays not_set. Setting price and then
        /// quantity leaves TotalPrice at price times amount, so 1.5 and 3 give 4.5.
        /// </summary>
        public static async Task<ReceiptItem> FromItem(CanteenItems item, Guid member, Guid loggedOnUser, uint amount)
        {
            ReceiptItem ret = new ReceiptItem();
            
            ret.LineItemName = item.LineItemName;
            ret.PricePerItem = item.PricePerItem;
            ret.Quantity = amount;
            ret.MemberRowGuid = member;
            ret.LoggedOnUserRowGuid = loggedOnUser;
            ret.ItemType = eItemType.canteen_sales;
            
            
            var vusr = await App.Engine.Database.GetMemberDataByMemberGuid(member);
            // The member number is copied unless it is 999999, in which case Lid_NR keeps its
            // default of 0.
            if(vusr?.Lid_NR != 999999)
            {
                ret.Lid_NR = vusr.Lid_NR;
            }

            return ret;
        }

        /// <summary>
        /// Rebuilds a line from a stored sale, including its payment type and metadata. ItemType
        /// stays not_selected, and the total follows from the copied price and quantity.
        /// </summary>
        public static async Task<ReceiptItem> FromItem(SalesData item)
        {
            ReceiptItem ret = new ReceiptItem();

            ret.PaymentType = item.PaymentType;
            ret.LineItemName = item.LineItemName;
            ret.PricePerItem = item.PricePerItem;
            ret.Quantity = (uint)item.Quantity;
            ret.MemberRowGuid = item.MemberRowGuid;
            ret.LoggedOnUserRowGuid = item.LoggedOnUserRowGuid;
            ret.MetaData = item.MetaData;



            var vusr = await App.Engine.Database.GetMemberDataByMemberGuid(item.MemberRowGuid);
            if (vusr?.Lid_NR != 999999)
            {
                ret.Lid_NR = vusr.Lid_NR;
            }

            return ret;
        }
    }
}
