/*
 * Runs a canteen checkout in two steps. ConfirmPayment shows the panel, stores the payment type,
 * and sets InCredit and the amount paid. CheckPayEvent then runs CheckoutAsync, which updates
 * target sold quantities, builds wallet history lines, e-mails and saves a sale record, and prints
 * each receipt item. CheckPayEvent then saves the wallet history against the remaining saldo and
 * returns to the selector page. Because eEnumPaymentType is set only in ConfirmPayment, it has to
 * run before CheckPayEvent.
 */
using System.ComponentModel;
using System.Diagnostics;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Send;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Canteen.Controls;

public partial class CheckoutControl : ContentView
{
	/// <summary>
	/// Starts at the value GetStartCredit returns and drops by each line total. Its final value is
	/// passed to ComplementWalletAssets.
	/// </summary>
	private double checkoutSaldo;
	/// <summary>
	/// One ID is generated per checkout and shared by every history line of that checkout.
	/// </summary>
	private string transactionId;
	/// <summary>
	/// Reset to empty at the start of each CheckoutAsync, then read by CheckPayEvent once checkout
	/// succeeds.
	/// </summary>
	private List<WalletTransactionHistory> transactionHistoryList;
	/// <summary>
	/// Overwritten for each receipt item, so after the loop it holds only the last item's sale.
	/// </summary>
	private SalesData salesData;
	private EnumPaymentType eEnumPaymentType;

	/// <summary>
	/// True only for credit and brivevio_sponsored payments.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public bool InCredit { get; private set; }

	public async Task ConfirmPayment(EnumPaymentType enumPaymentType)
	{
		try
		{
			IsVisible = true;
			eEnumPaymentType = enumPaymentType;
			// A payment type not listed here keeps the previous InCredit value and leaves the
			// caption unchanged.
			switch (enumPaymentType)
			{
				case EnumPaymentType.cash:
					InCredit = false;
					Label_PrimaryAction_Caption.Text = App.Engine.Languages.Translate("CashReceived");
					break;
				case EnumPaymentType.brivevio_sponsored:
				case EnumPaymentType.credit:
					InCredit = true;
					Label_PrimaryAction_Caption.Text = App.Engine.Languages.Translate("CheckingOutYourPurchase");
					break;
				case EnumPaymentType.invoice:
					InCredit = false;
					Label_PrimaryAction_Caption.Text = App.Engine.Languages.Translate("CheckingOutYourPurchase");
					break;
			}

			if (InCredit)
			{
				// Credit payments record the starting credit as the amount paid, not the price,
				// and cannot be cancelled.
				ReceiptItemList.TotalPayed = await GetStartCredit(ReceiptItemList);
				ImageButton_Cancel.IsVisible = false;
			}
			else
			{
				// Cash and invoice count the full price as paid. Only invoice hides Cancel, so a
				// cash checkout can still be cancelled.
				ReceiptItemList.TotalPayed = ReceiptItemList.TotalPrice;
				if (enumPaymentType == EnumPaymentType.invoice)
					ImageButton_Cancel.IsVisible = false;
			}
		}
		catch (Exception ex)
		{
			// The error is shown but not rethrown, so the caller carries on with the panel already
			// visible.
			Log.LogError(ex, "Exception occured within ConfirmPayment");
			await App.Engine.UI.Dialog.Display(App.Engine.UI.LOCALIZER.Translate("Exception Occurred"), ex.ToString(), App.Engine.UI.LOCALIZER.Translate("OK"), HandleException: false);
		}
	}

	/// <summary>
	/// Errors are caught and shown here, then rethrown. CheckPayEvent therefore does not save
	/// wallet history when a checkout step fails partway.
	/// </summary>
	private async Task CheckoutAsync()
	{
		try
		{
			// Credit is read again here, separately from the TotalPayed set in ConfirmPayment.
			checkoutSaldo = await GetStartCredit(ReceiptItemList);
			transactionHistoryList = [];
			transactionId = await App.Engine.Database.GenerateTransactionID();
			foreach (var receiptItem in ReceiptItemList)
			{
				CanteenItems canteenItem;
				Target target = null;
				// The whole canteen item dictionary is fetched again for each receipt line.
				if ((await App.Engine.Database.GetCanteenItems()).TryGetValue(receiptItem.ItemRefRowGuid, out canteenItem))
				{
					if (canteenItem != null)
					{
						// Ammunition adds the quantity to the target linked through its ammunition
						// record, and targets add to their own record. Any other type leaves
						// target null.
						switch (await App.Engine.Database.GetCanteenItemType(canteenItem.AmmunitionRowGuid))
						{
							case ECanteenItemType.ammunition:
								Ammunition ammunition = await App.Engine.Database.GetAmmunition(canteenItem.AmmunitionRowGuid.RemoveCurlyBrackets());
								if (ammunition != null)
								{
									target = await App.Engine.Database.GetTarget(ammunition.TargetRowGuid);
									if (target != null)
										target.SoldQuantity += receiptItem.Quantity;
								}

								break;
							case ECanteenItemType.target:
								target = await App.Engine.Database.GetTarget(canteenItem.TargetRowGuid);
								if (target != null)
									target.SoldQuantity += receiptItem.Quantity;
								break;
						}
					}
				}

				await App.Engine.Database.UpsertTarget(target);
				// Reduces the running saldo by each line total. For example, a saldo of 10 with a
				// 3.00 item becomes 7, and a saldo of -5 becomes -8. A saldo of exactly zero takes
				// the subtracting branch.
				switch (checkoutSaldo)
				{
					case > 0:
						checkoutSaldo -= receiptItem.TotalPrice;
						break;
					case <= 0:
						checkoutSaldo -= receiptItem.TotalPrice;
						break;
				}

				// Adds one history line per receipt item, all carrying the same transactionId.
				transactionHistoryList.Add(new WalletTransactionHistory
				{
					MemberRowGuid = CanteenShoppingBasket.MemberRowGuid,
					LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
					LineItemName = receiptItem.LineItemName,
					PricePerItem = receiptItem.PricePerItem,
					Quantity = receiptItem.Quantity,
					TotalPrice = receiptItem.TotalPrice,
					TransactionId = transactionId
				});
			}

			// A second pass over the same items that records sales and prints.
			foreach (ReceiptItem receiptItem in ReceiptItemList)
			{
				CanteenItems canteenItems = await App.Engine.Database.GetCanteenItems(receiptItem.ItemRefRowGuid);
				// Cash sales tag the amount as Cash; all other types tag it as SaldoBalance.
				string queryParams = EnumPaymentType.cash == eEnumPaymentType ? $"?Cash={receiptItem.TotalPrice}" : $"?SaldoBalance={receiptItem.TotalPrice}";
				salesData = new SalesData
				{
					MemberRowGuid = CanteenShoppingBasket.MemberRowGuid,
					RoomRowGuid = App.Engine.Database.CurrentRange.RangeRowGuid,
					Description = $"{eEnumPaymentType}:{receiptItem.LineItemName} x {receiptItem.Quantity}:{queryParams}",
					Income = receiptItem.TotalPrice,
					Price = receiptItem.TotalPrice,
					Weapon = receiptItem.LineItemName + " : " + (canteenItems != null ? 
						await App.Engine.Database.GetCanteenTargetName(canteenItems.AmmunitionRowGuid, canteenItems.TargetRowGuid) :
						receiptItem.LineItemName),
					ShotsCount = receiptItem.Quantity,
					Paid = false,
					RangeOfficerRowGuid = App.Engine.LoggedOnUser.RowGuid.ParseCurlyBraceStringToGuid(),
					Queued = DateTime.Now,
					Sync = false,
					SessionTime = DateTime.Now,

					RecorderRowGuid = App.Engine.LoggedOnUser.RowGuid
				};

				_Log.LogInformation("Sending sales e-mail for a canteen purchase");
				MailTemplates mailTemplates = new();

				// A failed e-mail is shown to the user but does not stop the sale from being
				// saved.
				try
				{
					await mailTemplates.SaleMemberTemplateAsync(salesData, salesDataList: null);
				}
				catch (Exception ex)
				{
					Log.LogError(ex, "Exception occrurend while send email");
					await App.Engine.UI.Dialog.Display(App.Engine.UI.LOCALIZER.Translate("Exception Occurred"), ex.ToString(), App.Engine.UI.LOCALIZER.Translate("OK"), HandleException: false);
				}

				await App.Engine.Database.SaveSalesData(salesData);
				App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(salesData));

				// Ammunition prints with printEmptyCount 0. Types strictly between target and
				// food, plus refreshment and souvenir, print with 2. Any other type prints nothing
				// here.
				switch (receiptItem.ItemType)
				{
					case ReceiptItem.eItemType.ammunition:
						await CanteenShoppingBasket.ReceiptItemListPrint(receiptItem, printEmptyCount: 0);
						break;
					case> ReceiptItem.eItemType.target and <ReceiptItem.eItemType.food:
					case ReceiptItem.eItemType.refreshment:
					case ReceiptItem.eItemType.souvenir:
						await CanteenShoppingBasket.ReceiptItemListPrint(receiptItem, printEmptyCount: 2);
						break;
				}
			}
		}
		catch (Exception ex)
		{
			Log.LogError(ex, "Exception occurred within CheckoutAsync");
			await App.Engine.UI.Dialog.Display(App.Engine.UI.LOCALIZER.Translate("Exception Occurred"), ex.ToString(), App.Engine.UI.LOCALIZER.Translate("OK"), HandleException: false);
			throw;
		}
	}

	private async Task CheckPayEvent()
	{

		try
		{
			// Disabling both buttons keeps a second tap from starting another checkout while this
			// one awaits.
			ImageButton_Confirm.IsEnabled = false;
			ImageButton_Cancel.IsEnabled = false;
			await CheckoutAsync();
			if (EnumPaymentType.cash == eEnumPaymentType)
			{
				// Only cash payments print a receipt here.
				PrintReceipt();
			}
			// The current queue ticket is released and a new one awaited before the wallet history
			// is written.
			App.Engine.TaskQueuePeople.Release(App.Engine.TaskQueuePeopleTicketID);
			App.Engine.TaskQueuePeopleTicketID = await App.Engine.TaskQueuePeople.WaitAsync();
			// The history is tagged with the payment type name and given the final saldo before it
			// is saved and queued.
			WalletTransactionHistoryList history = new(transactionHistoryList, eEnumPaymentType.ToString());
			await history.ComplementWalletAssets(checkoutSaldo);
			await history.Save();
			App.Engine.MessageQueue.PP_SaveWalletTransactionHistoryList(history);


			// On success the panel hides. The finally block re-enables the buttons again whatever
			// the outcome.
			IsVisible = false;
			ImageButton_Confirm.IsEnabled = true;
			ImageButton_Cancel.IsEnabled = true;
			PostCheckout?.Invoke(SwiperPageType.Selector);
		}
		catch (Exception ex)
		{
			// On failure the panel stays visible and PostCheckout is not raised.
			Log.LogError(ex, "Exception occurred within CheckPayEvent");
			await App.Engine.UI.Dialog.Display(App.Engine.UI.LOCALIZER.Translate("Exception Occurred"), ex.ToString(), App.Engine.UI.LOCALIZER.Translate("OK"), HandleException: false);
		}
		finally
		{
			ImageButton_Confirm.IsEnabled = true;
			ImageButton_Cancel.IsEnabled = true;
		}
	}
}
