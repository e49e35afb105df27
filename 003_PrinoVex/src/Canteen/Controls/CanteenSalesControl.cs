/*
 * Runs a canteen sales view with a product search field, a shopping basket, a receipt list and
 * shop header texts, all exposed as two-way bindable properties that the static constructor
 * registers once. The instance constructor hooks the search field's focus event and builds a
 * delayed trigger that puts focus back on that field. Adding an item passes its row GUID to
 * TryAddProduct with quantity 1, then empties the search text on the main thread. The reset button
 * clears the basket lines and the favourites control.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using PrinoVex.Canteen.Models;
using PrinoVex.CustomControls;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Views;

namespace PrinoVex.Canteen.Controls;

public partial class CanteenSalesControl : ContentView
{
	public CanteenSalesControl()
	{
		InitializeComponent();

		EntrySearchProduct.Focused += _EntrySearchProduct_Focused;

		SetSalesDate();

		// The callback is marshalled with BeginInvokeOnMainThread so that Focus, a UI call, runs
		// on the main thread whatever thread the trigger completes on.
		_TriggerFocusBarcode = new TriggerOnDelayCompleted(250, () =>
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				_ = EntrySearchProduct.Focus();
			});
		});
	}

	static CanteenSalesControl()
	{
		ReceiptItemModelProperty = BindableProperty.Create(nameof(ReceiptItemList),
			typeof(ObservableCollection<ReceiptItem>),
			typeof(CanteenSalesControl),
			defaultBindingMode: BindingMode.TwoWay);

		CanteenShoppingBasketProperty = BindableProperty.Create(nameof(CanteenShoppingBasket),
			typeof(CanteenShoppingBasketModel),
			typeof(CanteenSalesControl),
			defaultBindingMode: BindingMode.TwoWay);

		SalesDateTextProperty = BindableProperty.Create(nameof(SalesDateText),
			typeof(string),
			typeof(CanteenSalesControl),
			defaultBindingMode: BindingMode.TwoWay);

		TotalSalesProperty = BindableProperty.Create(nameof(TotalSales),
			typeof(double),
			typeof(CanteenSalesControl),
			defaultBindingMode: BindingMode.TwoWay);

		// The default address is read from the club settings once, when the type is first used, so
		// later changes to the settings do not change this default.
		AddressProperty = BindableProperty.Create(nameof(Address),
			typeof(string),
			typeof(CanteenSalesControl),
			App.Engine.ClubSettings.Address,
			defaultBindingMode: BindingMode.TwoWay);

		ZipCityProperty = BindableProperty.Create(nameof(ZipCity),
			typeof(string),
			typeof(CanteenSalesControl),
			defaultBindingMode: BindingMode.TwoWay);
	}

	private async void SetSalesDate()
	{
		var dateTimeNow = DateTime.Now;

		// Time comes before the date, and the day, month and four-digit year are separated by
		// dashes. The text is set once, when the control is constructed.
		SalesDateText = $"Datum: {dateTimeNow:HH:mm dd-MM-yyyy}";
	}

	private void OnNext()
	{
		Next?.Invoke(this, EventArgs.Empty);
	}

	private void _EntrySearchProduct_Focused(object? sender, FocusEventArgs e)
	{
		_TriggerFocusBarcode.SetDelay(250);
	}

	private void Product_PointerOver(object sender, PointerEventArgs e)
	{
		EntrySearchProduct.Text = string.Empty;
	}

	private void ResetButton_Clicked(object sender, EventArgs e)
	{
		// The basket lines are cleared through the main-thread queue, so this can run after the
		// favourites control has been cleared on the next line.
		MainThread.BeginInvokeOnMainThread(OnFavoriteItemsReset);

		CanteenFavoriteItemsCtrl.Clear();
	}

	private async Task AddItemToShoppingBasket(CanteenItems canteenItem)
	{
		_TriggerClearBarcodeField.SetDelay(1000);

		// A null item leaves the one-second clear-field delay armed. A found item cancels that
		// delay, and OnShoppingBasketItemAdded empties the field instead.
		if (canteenItem is not null)
		{
			_TriggerClearBarcodeField.Cancel();

			await TryAddProduct(canteenItem.RowGuid, 1);

			await MainThread.InvokeOnMainThreadAsync(OnShoppingBasketItemAdded);
		}
	}

	private void CalculateTotalSales()
	{
		// Each line's TotalPrice is added to whatever TotalSales already holds. For example, lines
		// priced 2.5 and 4 with TotalSales at 0 give 6.5.
		foreach (var receiptItem in ReceiptItemList)
		{
			TotalSales = TotalSales + receiptItem.TotalPrice;
		}
	}

	/// <summary>
	/// The sales panel is shown: the search field takes the next scan or text.
	/// </summary>
	public void Activate() => EntrySearchProduct.Focus();

	/// <summary>
	/// Reset: the basket's lines are removed (the customer stays).
	/// </summary>
	private void OnFavoriteItemsReset()
	{
		// Null-conditional calls make reset do nothing when no basket is bound. UpdateTotalPrice
		// follows so that the basket total matches the emptied list.
		CanteenShoppingBasket?.ReceiptItems.Clear();
		CanteenShoppingBasket?.UpdateTotalPrice();
	}

	private void OnShoppingBasketItemAdded() => EntrySearchProduct.Text = string.Empty;

	public string? Address
	{
		get => (string?)GetValue(AddressProperty);
		set => SetValue(AddressProperty, value);
	}

	public string? ZipCity
	{
		get => (string?)GetValue(ZipCityProperty);
		set => SetValue(ZipCityProperty, value);
	}

	public string? SalesDateText
	{
		get => (string?)GetValue(SalesDateTextProperty);
		set => SetValue(SalesDateTextProperty, value);
	}

	public ObservableCollection<ReceiptItem> ReceiptItemList
	{
		get => (ObservableCollection<ReceiptItem>)GetValue(ReceiptItemModelProperty);
		set => SetValue(ReceiptItemModelProperty, value);
	}

	public CanteenShoppingBasketModel? CanteenShoppingBasket
	{
		get => (CanteenShoppingBasketModel?)GetValue(CanteenShoppingBasketProperty);
		set => SetValue(CanteenShoppingBasketProperty, value);
	}

	public double TotalSales
	{
		get => (double)GetValue(TotalSalesProperty);
		set => SetValue(TotalSalesProperty, value);
	}
}
