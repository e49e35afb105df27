/*
 * Lets the user move a chosen quantity of ammunition stock from a source category to a destination
 * category. Setting either category property loads that category's stock record from the database
 * into the matching Ammunition property, and each new source record rebuilds the quantity picker
 * from the source's AmountPerUnit. While loaded, the control listens to the database's change and
 * shutdown events: changes refresh the source or destination record, and shutdown disables the
 * control. Confirming a picked quantity asks the user, sends a correction mail when the source
 * stock covers it, moves the stock and reports the outcome.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Send;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Syncfusion.Maui.Picker;

namespace PrinoVex.GunCage.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AmmunitionTransferControl : ContentView
{
	/// <summary>
	/// Holds the quantity picked last; it is reset to 0 when the picker is rebuilt, after a
	/// successful move and when the user declines the confirmation.
	/// </summary>
	public static readonly BindableProperty AmountProperty = BindableProperty.Create(
		"Amount", typeof(uint), typeof(AmmunitionTransferControl), (object)null, BindingMode.TwoWay, null, null, null, null, null
	);

	/// <summary>
	/// Changing the source category starts a database lookup whose result replaces
	/// AmmunitionSource.
	/// </summary>
	public static readonly BindableProperty AmmunitionCategorySourceProperty = BindableProperty.Create(
		"AmmunitionCategorySource",
		typeof(Database.Models.AmmunitionCategories),
		typeof(AmmunitionTransferControl),
		(object)null,
		BindingMode.TwoWay,
		null,
		AmmunitionCategorySourcePropertyChanged
	);

	public static readonly BindableProperty AmmunitionSourceProperty = BindableProperty.Create(
		"AmmunitionSource",
		typeof(Database.Models.Ammunition),
		typeof(AmmunitionTransferControl),
		(object)null,
		BindingMode.TwoWay,
		null,
		AmmunitionSourcePropertyChanged
	);

	public static readonly BindableProperty AmmunitionCategoryDestinationProperty = BindableProperty.Create(
		"AmmunitionCategoryDestination",
		typeof(Database.Models.AmmunitionCategories),
		typeof(AmmunitionTransferControl),
		(object)null,
		BindingMode.TwoWay,
		null,
		AmmunitionCategoryDestinationPropertyChanged);

	public static readonly BindableProperty AmmunitionDestinationProperty = BindableProperty.Create(
		"AmmunitionDestination",
		typeof(Database.Models.Ammunition),
		typeof(AmmunitionTransferControl),
		(object)null,
		BindingMode.TwoWay,
		null,
		AmmunitionDestinationPropertyChanged
	);

	/// <summary>
	/// The handler is async void, so AmmunitionSource changes only after the lookup completes, not
	/// during the setter call. A null category is replaced by a new empty AmmunitionCategories
	/// before the lookup.
	/// </summary>
	private static async void AmmunitionCategorySourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
	{
		if (bindable is AmmunitionTransferControl ammo)
		{
			Database.Models.Ammunition updatedAmmunitionModel = await App.Engine.Database.GetAmmunitionStock(newValue as Database.Models.AmmunitionCategories ?? new Database.Models.AmmunitionCategories());

			ammo.AmmunitionSource = updatedAmmunitionModel;
		}
	}

	/// <summary>
	/// Every new source record rebuilds the picker, because the offered quantities are multiples of
	/// its AmountPerUnit.
	/// </summary>
	private static void AmmunitionSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
	{
		if (bindable is AmmunitionTransferControl ammo)
		{
			ammo.PopulatePicker();
		}
	}

	/// <summary>
	/// Mirrors the source handler, filling AmmunitionDestination from the destination category's
	/// stock.
	/// </summary>
	private static async void AmmunitionCategoryDestinationPropertyChanged(BindableObject bindable, object oldValue, object newValue)
	{
		if (bindable is AmmunitionTransferControl ammo)
		{
			Database.Models.Ammunition updatedAmmunitionModel = await App.Engine.Database.GetAmmunitionStock(newValue as Database.Models.AmmunitionCategories ?? new Database.Models.AmmunitionCategories());

			ammo.AmmunitionDestination = updatedAmmunitionModel;
		}
	}

	/// <summary>
	/// A new destination record needs no UI work, since the picker depends only on the source.
	/// </summary>
	private static void AmmunitionDestinationPropertyChanged(BindableObject bindable, object oldValue, object newValue)
	{
	}

	public AmmunitionTransferControl()
	{
		InitializeComponent();
		// Subscribing again on Loaded restores the handlers that Unloaded removed.
		// RegisterEventHandlers removes before it adds, so running it from both the constructor
		// and Loaded leaves one subscription.
		RegisterEventHandlers();
		Loaded += (s, e) => RegisterEventHandlers();
		Unloaded += (s, e) =>
		{
			App.Engine.Database.OnAmmunitionChanged -= Database_OnAmmunitionChanged;
			App.Engine.Database.OnDatabaseShutdown -= Engine_OnDatabaseShutdown;
		};
	}

	public Database.Models.Ammunition AmmunitionDestination
	{
		get
		{
			return (Database.Models.Ammunition)GetValue(AmmunitionDestinationProperty);
		}
		set
		{
			SetValue(AmmunitionDestinationProperty, value);
		}
	}

	public Database.Models.AmmunitionCategories AmmunitionCategoryDestination
	{
		get
		{
			return (Database.Models.AmmunitionCategories)GetValue(AmmunitionCategoryDestinationProperty);
		}
		set
		{
			SetValue(AmmunitionCategoryDestinationProperty, value);
		}
	}

	public Database.Models.Ammunition AmmunitionSource
	{
		get
		{
			return (Database.Models.Ammunition)GetValue(AmmunitionSourceProperty);
		}
		set
		{
			SetValue(AmmunitionSourceProperty, value);
		}
	}

	public Database.Models.AmmunitionCategories AmmunitionCategorySource
	{
		get
		{
			return (Database.Models.AmmunitionCategories)GetValue(AmmunitionCategorySourceProperty);
		}
		set
		{
			SetValue(AmmunitionCategorySourceProperty, value);
		}
	}

	public uint Amount
	{
		get
		{
			return (uint)GetValue(AmountProperty);
		}
		set
		{
			SetValue(AmountProperty, value);
		}
	}

	private void RegisterEventHandlers()
	{
		// Handlers are removed when the control is unloaded or the database signals shutdown, and
		// added again when it is next loaded.
		App.Engine.Database.OnAmmunitionChanged -= Database_OnAmmunitionChanged;
		App.Engine.Database.OnDatabaseShutdown -= Engine_OnDatabaseShutdown;
		// Removing first makes repeated calls harmless, since a handler added twice would run
		// twice per event.
		App.Engine.Database.OnAmmunitionChanged += Database_OnAmmunitionChanged;
		App.Engine.Database.OnDatabaseShutdown += Engine_OnDatabaseShutdown;
	}

	/// <summary>
	/// Receives the engine that raised the shutdown, so the handlers are removed from that
	/// instance.
	/// </summary>
	private void UnregisterEventHandlers(DatabaseEngine engine)
	{
		engine.OnAmmunitionChanged -= Database_OnAmmunitionChanged;
		engine.OnDatabaseShutdown -= Engine_OnDatabaseShutdown;

		// IsEnabled is set through the main-thread dispatcher, because the thread raising the
		// shutdown event is not known here. The wrapping task is not awaited.
		Task.Run(() => MainThread.BeginInvokeOnMainThread(HandleDatabaseShutdownOnMainThread)).Forget();
	}

	/// <summary>
	/// Without a database nothing can be moved any more.
	/// </summary>
	private void HandleDatabaseShutdownOnMainThread() => IsEnabled = false;

	private void Engine_OnDatabaseShutdown(DatabaseEngine engine, EventArgs args)
	{
		UnregisterEventHandlers(engine);
	}

	/// <summary>
	/// Records are matched by RowGuid. If source and destination share a RowGuid, only the source
	/// is updated. A new source record also rebuilds the picker, which resets Amount.
	/// </summary>
	private void Database_OnAmmunitionChanged(DatabaseEngine source, Database.Models.Ammunition updatedAmmunitionModel)
	{
		if (updatedAmmunitionModel.RowGuid == AmmunitionSource?.RowGuid)
		{
			AmmunitionSource = updatedAmmunitionModel;
		}
		else if (updatedAmmunitionModel.RowGuid == AmmunitionDestination?.RowGuid)
		{
			AmmunitionDestination = updatedAmmunitionModel;
		}
	}

	/// <summary>
	/// Builds 28 quantities: 1 to 10, 12 to 20 in steps of 2, 30 to 100 in steps of 10, and 120 to
	/// 200 in steps of 20, each times AmountPerUnit. With AmountPerUnit 50 the list runs 50…500,
	/// 600…1000, 1500…5000, 6000…10000.
	/// </summary>
	private void PopulatePicker()
	{
		const int MAX_COUNT = 200;

		picker.Columns.Clear();

		ObservableCollection<object> columnAmount = new ObservableCollection<object>();

		for (int i = 1; i <= 10; i++)
		{
			columnAmount.Add(i * AmmunitionSource.AmountPerUnit);
		}

		for (int i = 12; i <= 20; i += 2)
		{
			columnAmount.Add(i * AmmunitionSource.AmountPerUnit);
		}

		for (int i = 30; i <= 100; i += 10)
		{
			columnAmount.Add(i * AmmunitionSource.AmountPerUnit);
		}

		for (int i = 120; i <= MAX_COUNT; i += 20)
		{
			columnAmount.Add(i * AmmunitionSource.AmountPerUnit);
		}

		// SelectedIndex 5 preselects the sixth entry, 6 × AmountPerUnit (300 for AmountPerUnit
		// 50).
		PickerColumn columnObjectAmount = new PickerColumn()
		{
			HeaderText = "Hoeveelheid",
			ItemsSource = columnAmount,
			SelectedIndex = 5
		};

		// Any earlier choice is cleared because it may not appear in the new list.
		Amount = 0;

		picker.Columns.Add(columnObjectAmount);
	}

	private void pickerButton_Clicked(object sender, EventArgs e)
	{
		picker.IsOpen = true;
	}

	private async void picker_OkButtonClicked(object sender, EventArgs e)
	{
		// The selection of the single column is read as text. With nothing selected the method
		// returns and the picker stays open.
		string? stringAmount = picker.Columns.ElementAt(0).SelectedItem?.ToString();

		if (string.IsNullOrWhiteSpace(stringAmount))
		{
			return;
		}

		// uint.Parse throws when the text is not a whole number within uint range.
		Amount = uint.Parse(stringAmount);

		picker.IsOpen = false;

		// The message uses both category names, so both categories must be set before a move.
		bool fConfirm = await App.Page.DisplayAlertAsync($"Wilt u {Amount} stuks {AmmunitionCategorySource.Name} overzetten naar {AmmunitionCategoryDestination.Name}?", "Overzetten", "Overzetten", "Annuleren");

		if (fConfirm)
		{
			// The correction mail reads the stock as it is before the move, so it is sent first, and
			// only when the stock holds the amount, which the move needs to succeed.
			if (AmmunitionSource.Amount >= Amount)
			{
				await MailTemplates.SendAmmunitionCorrection(AmmunitionSource.RowGuid, AmmunitionDestination.RowGuid, Amount);
			}

			// The move is attempted whether or not the mail was sent. When it fails, the method
			// returns before the reset below, so the picked Amount is kept.
			bool fSuccess = await App.Engine.Database.MoveAmmunitionStockToForSale(AmmunitionSource.RowGuid, AmmunitionDestination.RowGuid, Amount);

			if (fSuccess)
			{
				await App.Page.DisplayAlertAsync(stringAmount, $"Er zijn {stringAmount} stuks {AmmunitionCategorySource.Name} overgezet naar {AmmunitionCategoryDestination.Name}.", "OK");
			}
			else
			{
				await App.Page.DisplayAlertAsync(stringAmount, "Er is iets misgegaan bij het overzetten van de munitie.", "OK");

				return;
			}
		}

		// Reached after a successful move or when the user declines the confirmation.
		Amount = 0;
	}

	private void picker_CancelButtonClicked(object sender, EventArgs e)
	{
		picker.IsOpen = false;
	}
}
