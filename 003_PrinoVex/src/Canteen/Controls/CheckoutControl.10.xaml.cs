/*
 * Settles the current receipt either from member wallets or as a cash or PIN sale, turning each
 * receipt item into a sales record according to its item type. Target items also lower the stored
 * target stock and save a return record while the loop runs. The sales records themselves are
 * saved only after every item has been processed. The wallet path looks up the member for each
 * item in the database, while the cash path uses the wallet already attached to the item.
 */
using PrinoVex.Models;
using PrinoVex.Pages;
using PrinoVex.Send;

namespace PrinoVex.Canteen.Controls;

public partial class CheckoutControl : ContentView
{
	public async Task CheckoutWallet(bool IsCashPayment)
	{
		List<SalesData> allSalesData = [];
		var paymentType = EnumPaymentType.not_set;

		SetUIAwaitingPaymentState(!IsCashPayment);

		if (IsCashPayment is false)
		{
			// Vul de paymentMethod in en zet de buttons goed
			SetSelectedPaymentButtons(true, EnumPaymentType.wallet);

			paymentType = EnumPaymentType.wallet;

			// This returns after the UI has already been put in the awaiting state, and nothing is
			// saved.
			if (_CurrentReceiptItemList is null)
			{
				return;
			}

			foreach (var _receiptItem in _CurrentReceiptItemList)
			{
				var memberWallet = await App.Engine.Database.GetReceiptItemMemberAsync(_receiptItem);

				// Items whose member is anonymous produce no sales record and change no stock.
				if (memberWallet.MemberTypeName.Equals("anoniem"))
				{
					continue;
				}

				switch (_receiptItem.ItemType)
				{
					case ReceiptItem.eItemType.top_up_amount:
						var salesData = PaymentMutationTopUpWallet(_receiptItem);
						allSalesData.Add(salesData);

						break;

					case ReceiptItem.eItemType.ammunition:
						var ammo = await App.Engine.Database.GetAmmunitionByCaliberAsync(_receiptItem.ProductCaliber, false);
						salesData = PaymentMutationAmunition(ammo, _receiptItem);
						allSalesData.Add(salesData);

						break;

					case ReceiptItem.eItemType.time:
						var dbCanteenItem = await App.Engine.Database.GetCanteenItemAsync(_receiptItem.ProductGuid, false);
						salesData = PaymentMutationTime(dbCanteenItem, _receiptItem, memberWallet);
						allSalesData.Add(salesData);

						break;

					case ReceiptItem.eItemType.target:
						var target = await App.Engine.Database.GetTargetByNameAsync(_receiptItem.ProductName, false);
						// A target with zero stock is skipped, so no return or sales record is
						// written for it.
						if (target.Amount == 0)
						{
							App.Engine.Logging.Log(LogLevel.Trace, LogChain.Cage, "Ignored - nieuwe paymentMutation inleveren " + target.RowGuid);
							continue;
						}
						// Copies the member details onto the item before it is saved as a return
						// and turned into sales data; the null-forgiving casts assume the
						// looked-up member has these fields filled in.
						_receiptItem.MemberGuid = (Guid)memberWallet.MemberGuid!;
						_receiptItem.MemberNummer = memberWallet.MemberNummer!;
						_receiptItem.MemberType = memberWallet.MemberTypeName!;
						_receiptItem.MemberName = memberWallet.MemberName!;

						// Subtracts the quantity of the first receipt item whose product name
						// equals the target's row GUID string, which need not be the current item.
						target.Amount -= _CurrentReceiptItemList.First(t => t.ProductName == target.RowGuid.ToString()).Quantity;

						// Target stock and the return record are saved inside the loop, so they
						// persist even if a later item fails before the sales records are saved.
						await App.Engine.Database.SaveTarget(target, false);

						App.Engine.Logging.Log(LogLevel.Trace, LogChain.Cage, "paymentMutation inleveren " + target.RowGuid);

						await App.Engine.Database.SaveReceiptItemInlevering(_CurrentReceiptItemList.First(t => t.ProductName == target.RowGuid.ToString()));

						salesData = PaymentMutationCartridges(_receiptItem);
						allSalesData.Add(salesData);
						break;
				}
			}

			foreach (var salesData in allSalesData)
			{
				// This overwrites whatever payment type the mutation helpers set, so every record
				// on the wallet path is saved as wallet.
				salesData.PaymentType = paymentType;
				await App.Engine.Database.SaveSalesData(salesData, false);
			}
		}
		else //Cash Payment
		{
			if (_CurrentReceiptItemList is not null)
			{
				foreach (var _receiptItem in _CurrentReceiptItemList)
				{
					switch (_receiptItem.ItemType)
					{
						case ReceiptItem.eItemType.top_up_amount:
							var memberSalesData = PaymentMutationTopUpWallet(_receiptItem);

							// Top-ups on this path are marked PIN, while the other item types
							// below are marked admin.
							memberSalesData.PaymentType = EnumPaymentType.PIN;//Top-up met pin. is ook "cash"
							allSalesData.Add(memberSalesData);
							memberSalesData = PaymentMutationTopUpWallet(_receiptItem);
							memberSalesData.PaymentType = EnumPaymentType.PIN;//Top-up met pin. is ook "cash"
							allSalesData.Add(memberSalesData);
							break;

						case ReceiptItem.eItemType.ammunition:
							var dbAmmunition = await App.Engine.Database.GetAmmunitionByCaliberAsync(_receiptItem.ProductCaliber, false);
							var adminSalesData = PaymentMutationAmunition(dbAmmunition, _receiptItem);
							adminSalesData.PaymentType = EnumPaymentType.admin;
							allSalesData.Add(adminSalesData);

							break;

						case ReceiptItem.eItemType.time:
							var dbCanteenItem = await App.Engine.Database.GetCanteenItemAsync(_receiptItem.ProductGuid, false);
							var salesDataTime = PaymentMutationTime(dbCanteenItem, _receiptItem, _receiptItem.memberWallet!);

							salesDataTime.PaymentType = EnumPaymentType.admin;
							allSalesData.Add(salesDataTime);
							break;

						case ReceiptItem.eItemType.target:
							var target = await App.Engine.Database.GetTargetByNameAsync(_receiptItem.ProductName, false);
							// An empty GUID means no target matched the name, so that item is
							// skipped.
							if (target.RowGuid == Guid.Empty)
							{
								continue;
							}
							// Here the current item's own quantity is subtracted, unlike the
							// wallet path.
							target.Amount -= _receiptItem.Quantity;

							await App.Engine.Database.SaveTarget(target, false);

							await App.Engine.Database.SaveReceiptItemInlevering(_CurrentReceiptItemList.First(t => t.ProductName == target.RowGuid.ToString()));

							var salesData = PaymentMutationCartridges(_receiptItem);
							salesData.PaymentType = EnumPaymentType.admin;
							allSalesData.Add(salesData);
							break;
					}
				}

				// Payment types were already set per item, so the records are saved as built.
				foreach (var salesData in allSalesData)
				{
					await App.Engine.Database.SaveSalesData(salesData, false);
				}
			}
		}
	}
}
