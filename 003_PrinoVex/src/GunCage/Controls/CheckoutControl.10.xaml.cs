/*
 * Partial checkout helpers that read the wallet cash of the member on the first receipt item,
 * cancel the stored Mollie iDeal payment when one is set, and finish checkout without taking
 * payment when the basket totals zero by committing results, clearing the basket and raising
 * Finished.
 */
using PrinoVex.Database.Models;
using PrinoVex.Engine;
using PrinoVex.Engine.Gateway;
using PrinoVex.Engine.Legacy;
using PrinoVex.GunCage;
using PrinoVex.GunCage.ControlModels;
using PrinoVex.GunCage.Engine;
using PrinoVex.GunCage.Model;
using PrinoVex.GunCage.Popups;
using PrinoVex.GunCage.Resources;
using PrinoVex.GunCage.Windows;
using PrinoVex.Models;
using PrinoVex.Payments;
using PrinoVex.Shared.Interfaces;
using PrinoVex.Shared.Resources;
using PrinoVex.Shared.Windows;
using Mollie.Api.Client;
using Mollie.Api.Models;
using Mollie.Api.Models.Payment.Request;
using Mollie.Api.Models.Payment.Response;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using PrinoVex.Extensions;

namespace PrinoVex.GunCage.Controls;

public partial class CheckoutControl : ContentView
{
    private async Task<double> GetMemberCashValue()
    {
        var receiptItem = ReceiptItemList.FirstOrDefault();
        // An empty receipt list gives -1 instead of a wallet value, and only the first item's
        // member is looked up.
        if (receiptItem == null) return -1;

        var memberData = await MemberData.Convert(await App.Engine.Database.GetMemberDataByMemberGuid(receiptItem.MemberRowGuid));
        return memberData.MemberWallet.CashValue;
    }

    private async void CancelPayment()
    {
        // Does nothing when no iDeal payment object is held.
        if (_mollieIDeal != null)
        {
            await _mollieIDeal.Cancel();
        }
    }

    private async Task FinishIfNothingToPay()
    {
        // Only an exact total of 0 ends checkout here, committing results before clearing the
        // basket and raising Finished with null event args.
        if (GunCageShoppingBasket.ReceiptItems.Sum(x => x.Price) == 0)
        {
            await GunCageShoppingBasket.CommitSytarexResults();
            await GunCageShoppingBasket.Clear(false);
            Finished?.Invoke(this, null);
        }
    }
}
