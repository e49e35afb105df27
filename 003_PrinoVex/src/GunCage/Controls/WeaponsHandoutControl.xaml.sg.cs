/*
 * Backs a MAUI view for handing out weapons, exposing two-way bindable properties for the weapon
 * list, the selection, the entered weapon number, the basket, the menu and several visibility
 * flags. Choosing a weapon through the SelectedWeapon setter shows or hides the handout button and
 * forwards the weapon's row id to the engine's message queue. RegisterEventHandlers wires database
 * notifications and two delay triggers to handlers, then schedules barcode focus and watches the
 * search entry. FocusBarcode hands its delay to the focus trigger, whose completion is handled
 * only once RegisterEventHandlers has subscribed to it.
 */
#pragma warning disable
using System.Collections.ObjectModel;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using PrinoVex.Models;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponsHandoutControl : global::Microsoft.Maui.Controls.ContentView
{
	private readonly ILogger<WeaponsHandoutControl> _Log;
	/// <summary>
	/// Armed by FocusBarcode; its completion is handled by
	/// TriggerOnDelayCompleted_OnDelayCompleted.
	/// </summary>
	private readonly global::PrinoVex.Helpers.TriggerOnDelayCompleted _TriggerFocusBarcode;
	/// <summary>
	/// Its completion is handled by TriggerClearBarcodeField_OnDelayCompleted.
	/// </summary>
	private readonly global::PrinoVex.Helpers.TriggerOnDelayCompleted _TriggerClearBarcodeField;
	private global::System.Threading.CancellationTokenSource _cts_alert_messages;
	private uint _BarcodeTimeOutCounter;

	public delegate void NextHandler(WeaponsHandoutControl source, EventArgs args);
	public delegate void ShowSytarexCardsHandler(WeaponsHandoutControl source, EventArgs args);

	public event NextHandler OnNext;
	public event ShowSytarexCardsHandler OnShowSytarexCards;

	public static readonly BindableProperty AvailableWeaponsProperty = BindableProperty.Create("AvailableWeapons", typeof(ObservableCollection<WeaponsModel>), typeof(WeaponsHandoutControl), new ObservableCollection<WeaponsModel>(), BindingMode.TwoWay);
	/// <summary>
	/// -1 is the default and means no weapon is selected.
	/// </summary>
	public static readonly BindableProperty SelectedWeaponIndexProperty = BindableProperty.Create("SelectedWeaponIndex", typeof(int), typeof(WeaponsHandoutControl), -1, BindingMode.TwoWay);
	public static readonly BindableProperty WeaponSelectionIsVisibleProperty = BindableProperty.Create("WeaponSelectionIsVisible", typeof(bool), typeof(WeaponsHandoutControl), true, BindingMode.TwoWay);
	public static readonly BindableProperty ButtonHandoutWeaponIsVisibleProperty = BindableProperty.Create("ButtonHandoutWeaponIsVisible", typeof(bool), typeof(WeaponsHandoutControl), true, BindingMode.TwoWay);
	public static readonly BindableProperty ButtonSytarexCardIsVisibleProperty = BindableProperty.Create("ButtonSytarexCardIsVisible", typeof(bool), typeof(WeaponsHandoutControl), false, BindingMode.TwoWay);
	/// <summary>
	/// Every change of WeaponNumber runs WeaponNumberChanged.
	/// </summary>
	public static readonly BindableProperty WeaponNumberProperty = BindableProperty.Create("WeaponNumber", typeof(string), typeof(WeaponsHandoutControl), null, BindingMode.TwoWay, propertyChanged: WeaponNumberChanged);
	/// <summary>
	/// The default is a fresh WeaponsModel, so the setter's RowGuid read has an instance when
	/// nothing else has been set.
	/// </summary>
	public static readonly BindableProperty SelectedWeaponProperty = BindableProperty.Create("SelectedWeapon", typeof(WeaponsModel), typeof(WeaponsHandoutControl), new WeaponsModel(), BindingMode.TwoWay);
	public static readonly BindableProperty GunCageShoppingBasketProperty = BindableProperty.Create("GunCageShoppingBasket", typeof(GunCageShoppingBasketModel), typeof(WeaponsHandoutControl), null, BindingMode.TwoWay, propertyChanged: GunCageShoppingBasketPropertyChanged);
	/// <summary>
	/// The registered name is "MenuCtrl", so bindings must use that name.
	/// </summary>
	public static readonly BindableProperty MenuControlProperty = BindableProperty.Create("MenuCtrl", typeof(global::PrinoVex.TrainingRegister.Controls.MenuControl), typeof(WeaponsHandoutControl), null, BindingMode.TwoWay, propertyChanged: MenuControlPropertyChanged);

	public ObservableCollection<WeaponsModel> AvailableWeapons
	{
		get => (ObservableCollection<WeaponsModel>)GetValue(AvailableWeaponsProperty);
		set => SetValue(AvailableWeaponsProperty, value);
	}

	public bool WeaponSelectionIsVisible
	{
		get => (bool)GetValue(WeaponSelectionIsVisibleProperty);
		set => SetValue(WeaponSelectionIsVisibleProperty, value);
	}

	public bool ButtonHandoutWeaponIsVisible
	{
		get => (bool)GetValue(ButtonHandoutWeaponIsVisibleProperty);
		set => SetValue(ButtonHandoutWeaponIsVisibleProperty, value);
	}

	public bool ButtonSytarexCardIsVisible
	{
		get => (bool)GetValue(ButtonSytarexCardIsVisibleProperty);
		set => SetValue(ButtonSytarexCardIsVisibleProperty, value);
	}

	public WeaponsModel SelectedWeapon
	{
		get => (WeaponsModel)GetValue(SelectedWeaponProperty);
		// These extra steps run only through this CLR setter; a binding that writes via SetValue
		// does not run them.
		set
		{
			SetValue(SelectedWeaponProperty, value);
			// A selection whose RowGuid is Guid.Empty hides the handout button.
			ButtonHandoutWeaponIsVisible = SelectedWeapon.RowGuid != global::System.Guid.Empty;
			// The row id is sent even when it is Guid.Empty.
			App.Engine.MessageQueue.UpdateGunCageDisplayWeaponData(SelectedWeapon.RowGuid);
		}
	}

	public GunCageShoppingBasketModel GunCageShoppingBasket
	{
		get => (GunCageShoppingBasketModel)GetValue(GunCageShoppingBasketProperty);
		set => SetValue(GunCageShoppingBasketProperty, value);
	}

	public global::PrinoVex.TrainingRegister.Controls.MenuControl MenuCtrl
	{
		get => (global::PrinoVex.TrainingRegister.Controls.MenuControl)GetValue(MenuControlProperty);
		set => SetValue(MenuControlProperty, value);
	}

	/// <summary>
	/// Each call adds another subscription to every event listed.
	/// </summary>
	void RegisterEventHandlers()
	{
		App.Engine.Database.OnWeaponsChanged += this.Database_OnWeaponsChanged;
		App.Engine.Database.OnDatabaseShutdown += this.Engine_OnDatabaseShutdown;
		_TriggerFocusBarcode.OnDelayCompleted += this.TriggerOnDelayCompleted_OnDelayCompleted;
		_TriggerClearBarcodeField.OnDelayCompleted += this.TriggerClearBarcodeField_OnDelayCompleted;
		// Focus is scheduled after the trigger handler is attached, so the completed delay reaches
		// it.
		this.FocusBarcode(250);
		EntrySearchProduct.PropertyChanged += this.Widget_PropertyChanged;
	}

	public void FocusBarcode(int delay = 250)
	{
		// The check skips building the log entry when Information logging is off.
		if (_Log.IsEnabled(LogLevel.Information))
		{
			_Log.LogInformation("Setting focus delay on barcode entry: {delay} ms.", delay);
		}
		// The delay is in milliseconds, with a default of 250.
		_TriggerFocusBarcode.SetDelay(delay);
	}
}
