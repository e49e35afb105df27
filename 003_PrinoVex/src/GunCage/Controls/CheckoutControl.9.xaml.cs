/*
 * Records a gun-cage basket paid by credit and tells the member. Each receipt line is saved as
 * sales data under one shared transaction ID and queued as history. Ammunition and target lines
 * lower stock, and top-up lines add wallet history entries. A confirmation mail then goes to the
 * basket's member, and a separate handler puts focus back on the weapon hand-in search entry once
 * a sale process finishes.
 */
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Communication.Models;
using PrinoVex.Core;
using PrinoVex.Custom.Helpers;
using PrinoVex.Database.Models;
using PrinoVex.GunCage.Models;
using PrinoVex.Models;
using PrinoVex.PopUp;
using PrinoVex.Send;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using static PrinoVex.Models.ReceiptItem;

namespace PrinoVex.GunCage.Controls;

public partial class CheckoutControl : ContentView
{
    #region *** DEFAULT INFORMATION ***
    /// <summary>
    /// Moves keyboard focus back to the hand-in search entry so the next weapon can be scanned
    /// straight after a sale.
    /// </summary>
    private async void CheckoutCpntrolt_NewSaleProcessFinished(object sender, EventArgs e)
    {
        await WeaponHandInControl.WeaponHandInOutSearchEntry.FocusAsync();
    }
    #endregion *** ***

    #region *** PROPERTIES ***
    #endregion *** ***

    #region *** SETTINGS ***
    #endregion *** ***

    #region *** START CREDIT ***
    #endregion *** ***

    #region *** PROCESS SALE ***
    private async Task OnPayByCredit(object sender, EventArgs e)
    {
        // Read before any line is saved, so it is the balance from before this sale; every wallet
        // entry and the mail use it as the begin balance.
        double startCredit = await GetStartCredit();
        double finalCredit = 0;

        List<SalesData> salesDataList = new List<SalesData>();

        // Fixed to credit here, so the PIN check below always passes and the mail switch takes the
        // credit branch.
        EnumPaymentType paymentType = EnumPaymentType.credit;
        var transactionHistory = new List<WalletTransactionHistory>();
        // One ID for the whole basket ties every sales row and wallet entry of this checkout
        // together.
        string transactionID = await App.Engine.Database.GenerateTransactionID();



        foreach (var item in GunCageShoppingBasket.Receipt)
        {
            SalesData data = new SalesData
            {
                MemberRowGuid = item.MemberRowGuid,
                LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                LineItemName = item.LineItemName,
                PricePerItem = item.PricePerItem,
                Quantity = item.Quantity,
                PaymentType = paymentType,
                TotalPrice = item.TotalPrice,
                MetaData = item.MetaData,
                TransactionId = transactionID,
                ItemType = item.ItemType,
            };

            salesDataList.Add(data);

            // Lines are saved one at a time and awaited, so if a later line throws, the lines
            // before it stay saved.
            await App.Engine.Database.SaveSalesData(data, false);
            App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(data));

            switch (item.ItemType)
            {
                #region *** Case Ammo - Remove from stock ***
                case eItemType.ammo:
                    // If no ammunition row matches the item, the line is still recorded as sold
                    // but no stock changes.
                    Ammunition? ammunition =  await App.Engine.Database.GetAmmunition_ByRowGuid_Async(item.ItemRowGuid);
                    if (ammunition != null)
                    {
                        // Stock drops by the quantity sold, for example 50 in stock and 3 sold
                        // leaves 47.
                        ammunition.Brothers -= Convert.ToInt32(data.Quantity);
                        await App.Engine.Database.SaveAmmunition_Async(ammunition);
                    }
                    break;
                #endregion *** *** 

                #region *** Case Lead - Remove from stock ***
                // Lead lines lower the matching target's item count the same way ammo lowers its
                // stock.
                case eItemType.lead:
                    Target? target = await App.Engine.Database.GetTarget_ByRowGuid_Async(item.ItemRowGuid);
                    if (target != null)
                    {
                        target.NumberOfItems -= Convert.ToInt32(data.Quantity);
                        await App.Engine.Database.SaveTarget_Async(target);
                    }
                    break;
                #endregion *** *** 
            }


            if (item.ItemType == eItemType.top_up_amount)
            {
                MemberData memberData = await App.Engine.Database.GetMemberData_ByRowGuid(item.MemberRowGuid, true);

                // Each top-up line sets this for its own history entry; the mail's final credit is
                // read again once all lines are saved.
                finalCredit = memberData.Credit;                

                // Every top-up line gets startCredit as its begin balance, so two top-ups of 10 in
                // one basket both show the same starting balance rather than chaining.
                transactionHistory.Add(new WalletTransactionHistory
                {
                    MemberRowGuid = item.MemberRowGuid,
                    IsCredit = 1,
                    BeginBalance = startCredit,
                    Value = item.TotalPrice,
                    EindBalance = finalCredit,
                    TransactionId = transactionID,                    
                });                
            }
        }

        // Written in one call after the loop; when the basket has no top-up lines the list is
        // empty.
        await App.Engine.Database.InsertWalletTransactionHistorys(transactionHistory);

        // The mail's final balance comes from the basket's member, not from each line's member.
        MemberData finalMemberData = await App.Engine.Database.GetMemberData_ByRowGuid(GunCageShoppingBasket.MemberRowGuid, true);
        finalCredit = finalMemberData.Credit;

        MailTemplates sendMail = new MailTemplates();

        if (paymentType != EnumPaymentType.PIN)
        {
            ShooterDataModel member = await App.Engine.Database.GetShooterDataByRowGuid(GunCageShoppingBasket.MemberRowGuid);

            // When no shooter record is found, no mail is sent.
            if (member != null)
            {
                switch (paymentType)
                {
                    #region *** ***
                    case EnumPaymentType.cash:
                        sendMail.doSendCreditTransactionConfirmation(dataList: salesDataList, member_rowguid: GunCageShoppingBasket.MemberRowGuid, payment_type: paymentType, startCredit: startCredit, finalCredit: finalCredit);
                        break;
                    #endregion *** *** 

                    #region *** ***
                    case EnumPaymentType.credit:
                        // Members marked as protected get no credit confirmation mail.
                        if (member.IsProtected == 0)
                        {
                            sendMail.doSendCreditTransactionConfirmation(dataList: salesDataList, member_rowguid: GunCageShoppingBasket.MemberRowGuid, payment_type: paymentType, startCredit: startCredit, finalCredit: finalCredit);
                        }
                        break;
                    #endregion *** *** 

                    #region *** Fail safe ***
                    default:
                        // An unknown payment type shows a 15-second alert and then falls through
                        // to the cash branch, so the mail is still sent.
                        await DisplayAlertMessage.HideShowMessage(FloatingMessageLabel, "PaymentType niet bekend.", "OK", 15000);
                        goto case EnumPaymentType.cash;
                    #endregion *** *** 
                }
            }
        }
    }
    #endregion *** ***
}
