using Microsoft.Maui.Controls;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Helpers;

namespace PrinoVex.TrainingRegister.Controls;

public partial class MenuControl : ContentView
{
	string EVENT_CONTROL = "TrainingRegister_Menu_Control";

	/// <summary>
	/// Raised to ask the host screen to show or hide its busy state. Start and stop are separate
	/// events, so pairing them is up to the raiser.
	/// </summary>
	public delegate void OnStartBusyIndicatorHandler(object sender, string message);
	public event OnStartBusyIndicatorHandler OnStartBusyIndicator;

	public delegate void OnStopBusyIndicatorHandler(object sender, string message);
	public event OnStopBusyIndicatorHandler OnStopBusyIndicator;

	public event OnBackSpaceHandler OnBackSpace;
	public delegate void OnBackSpaceHandler();

	public event OnKeyPressedHandler OnKeyPressed;
	public delegate void OnKeyPressedHandler(string value);

	public event OnMenuClickedHandler OnMenuClickded;
	/// <summary>
	/// Reports the chosen item to the host screen, with this control passed as the sender.
	/// </summary>
	public delegate void OnMenuClickedHandler(object sender, EnumTrainingMenuItems menuItem);

	/// <summary>
	/// The change callback is also invoked when the host binds or sets the value. Because the
	/// binding is TwoWay, the control can push changes back to the host's source.
	/// </summary>
	public static readonly BindableProperty WaeponsRegisteredProperty = BindableProperty.Create("WaeponsRegistered", typeof(string), typeof(MenuControl), string.Empty, BindingMode.TwoWay, validateValue: null, propertyChanged: WaeponsRegisteredPropertyChanged);
	public static readonly BindableProperty MembersRegisteredProperty = BindableProperty.Create("MembersRegistered", typeof(string), typeof(MenuControl), string.Empty, BindingMode.TwoWay);

	public static readonly BindableProperty WeaponsRegisteredProperty = BindableProperty.Create("WeaponsRegistered", typeof(string), typeof(MenuControl), string.Empty, BindingMode.TwoWay, validateValue: null);
	public static readonly BindableProperty TotalMembersRegisteredProperty = BindableProperty.Create("TotalMembersRegistered", typeof(string), typeof(MenuControl), string.Empty, BindingMode.TwoWay, validateValue: null, propertyChanged: TotalMembersRegisteredPropertyChanged);

	/// <summary>
	/// These flags default to false and are bound TwoWay, so the host and the control share one
	/// value.
	/// </summary>
	public static readonly BindableProperty FullMenuProperty = BindableProperty.Create("FullMenu", typeof(bool), typeof(MenuControl), false, BindingMode.TwoWay);
	public static readonly BindableProperty WeaponsManagerProperty = BindableProperty.Create("WeaponsManager", typeof(bool), typeof(MenuControl), false, BindingMode.TwoWay);
	public static readonly BindableProperty IsMatchDayProperty = BindableProperty.Create("IsMatchDay", typeof(bool), typeof(MenuControl), false, BindingMode.TwoWay);
	public static readonly BindableProperty EOD_ReportPrintedProperty = BindableProperty.Create("EOD_ReportPrinted", typeof(bool), typeof(MenuControl), false, BindingMode.TwoWay);

	/// <summary>
	/// Defaults to not_set, which matches no case in the change callback, so no button starts
	/// highlighted. The callback runs on every change, which makes it the one place that sets
	/// button colours for the active item.
	/// </summary>
	public static readonly BindableProperty MenuItemHighlightProperty = BindableProperty.Create("MenuItemHighlight", typeof(EnumTrainingMenuItems), typeof(MenuControl), EnumTrainingMenuItems.not_set, BindingMode.TwoWay, validateValue: null, propertyChanged: MenuItemHighlightPropertyChanged);

	public string WaeponsRegistered
	{
		get { return (string)GetValue(WaeponsRegisteredProperty); }
		set { SetValue(WaeponsRegisteredProperty, value); }
	}

	public string MembersRegistered
	{
		get { return (string)GetValue(MembersRegisteredProperty); }
		set { SetValue(MembersRegisteredProperty, value); }
	}

	public bool FullMenu
	{
		get { return (bool)GetValue(FullMenuProperty); }
		set { SetValue(FullMenuProperty, value); }
	}

	public bool IsMatchDay
	{
		get { return (bool)GetValue(IsMatchDayProperty); }
		set { SetValue(IsMatchDayProperty, value); }
	}

	public bool EOD_ReportPrinted
	{
		get { return (bool)GetValue(EOD_ReportPrintedProperty); }
		set { SetValue(EOD_ReportPrintedProperty, value); }
	}

	public EnumTrainingMenuItems MenuItemHighlight
	{
		get { return (EnumTrainingMenuItems)GetValue(MenuItemHighlightProperty); }
		set { SetValue(MenuItemHighlightProperty, value); }
	}

	public MenuControl()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Handler for the database's attendance notification. It only forwards to UpdateAttendance.
	/// </summary>
	void DbEngine_OnAttendanceUpdatedHandler()
	{
		UpdateAttendance();
	}

	void ButtonHandoutTargets_Clicked(object sender, EventArgs e)
	{
		HandoutTargets();
	}

	void NumericCtrl_OnWeaponSelectedHandler(Weapons weapon)
	{
		UpdateWeapons(weapon);
	}

	/// <summary>
	/// Attach and detach are kept as thin wrappers around registration. Detaching takes the
	/// specific DatabaseEngine so the handlers are removed from the same source they were added to.
	/// </summary>
	void AttachEventHandlers()
	{
		RegisterEventHandlers();
	}

	void DetachEventHandlers(DatabaseEngine eventSource)
	{
		UnregisterEventHandlers(eventSource);
	}

	void ButtonMemberLogin_Clicked(object sender, EventArgs e)
	{
		// The ?. invocation means that when no host screen has subscribed, the click raises
		// nothing and does nothing.
		OnMenuClickded?.Invoke(this, EnumTrainingMenuItems.member_login);
	}

	void ButtonHandoutMunition_Clicked(object sender, EventArgs e)
	{
		OnMenuClickded?.Invoke(this, EnumTrainingMenuItems.handout_munition);
	}

	void ButtonSubmit_Clicked(object sender, EventArgs e)
	{
		Submit();
	}

	void ButtonSalesOverview_Clicked(object sender, EventArgs e)
	{
		OnMenuClickded?.Invoke(this, EnumTrainingMenuItems.sales_overview);
	}

	void ButtonCashManagement_Clicked(object sender, EventArgs e)
	{
		OnMenuClickded?.Invoke(this, EnumTrainingMenuItems.cash_management);
	}

	static void MenuItemHighlightPropertyChanged(BindableObject bindable, object oldValue, object newValue)
	{
		// Property-changed callbacks are static and shared, so the instance is recovered from the
		// bindable. Anything that is not a MenuControl is ignored.
		MenuControl control = bindable as MenuControl;
		if (control == null)
		{
			return;
		}

		// The cast is safe because the property is declared with type EnumTrainingMenuItems.
		EnumTrainingMenuItems _new = (EnumTrainingMenuItems)newValue;

		// Every button is reset to the default colour before one is highlighted. This keeps at
		// most one item highlighted, whatever the previous value was.
		ColorHelper.SetDefaultButtonColor(control.ButtonMemberLogin);
		ColorHelper.SetDefaultButtonColor(control.ButtonHandoutWeapon);
		ColorHelper.SetDefaultButtonColor(control.ButtonHandoutMunition);
		ColorHelper.SetDefaultButtonColor(control.ButtonHandoutTargets);
		ColorHelper.SetDefaultButtonColor(control.ButtonSubmit);
		ColorHelper.SetDefaultButtonColor(control.ButtonCashManagement);
		ColorHelper.SetDefaultButtonColor(control.ButtonSalesOverview);
		ColorHelper.SetDefaultButtonColor(control.ButtonTopUpBalance);
		ColorHelper.SetDefaultButtonColor(control.ButtonAddAmmo);
		ColorHelper.SetDefaultButtonColor(control.ButtonPrintReports);
		ColorHelper.SetDefaultButtonColor(control.ButtonSytarexScores);

		// Values with no case here leave every button at its default colour. That includes
		// not_set, cash_management and sales entries without a matching case.
		switch (_new)
		{
			case EnumTrainingMenuItems.member_login:
				ColorHelper.SetHighlightButtonColor(control.ButtonMemberLogin);
				break;
			case EnumTrainingMenuItems.handout_weapon:
				ColorHelper.SetHighlightButtonColor(control.ButtonHandoutWeapon);
				break;
			case EnumTrainingMenuItems.handout_munition:
				ColorHelper.SetHighlightButtonColor(control.ButtonHandoutMunition);
				break;
			case EnumTrainingMenuItems.handout_targets:
				ColorHelper.SetHighlightButtonColor(control.ButtonHandoutTargets);
				break;
			case EnumTrainingMenuItems.sales_overview:
				ColorHelper.SetHighlightButtonColor(control.ButtonSalesOverview);
				break;
			case EnumTrainingMenuItems.top_up_balance:
				ColorHelper.SetHighlightButtonColor(control.ButtonTopUpBalance);
				break;
			case EnumTrainingMenuItems.add_ammo:
				ColorHelper.SetHighlightButtonColor(control.ButtonAddAmmo);
				break;
			case EnumTrainingMenuItems.sytarex_scores:
				ColorHelper.SetHighlightButtonColor(control.ButtonSytarexScores);
				break;
			// The dummy_for_property_changed values highlight the same buttons as their plain
			// counterparts. A bindable property only raises propertyChanged when the stored value
			// differs. Switching between a plain value and its dummy therefore re-runs this
			// callback while the same button stays highlighted.
			case EnumTrainingMenuItems.dummy_for_property_changed_memberlogin_1:
				ColorHelper.SetHighlightButtonColor(control.ButtonMemberLogin);
				break;
			case EnumTrainingMenuItems.dummy_for_property_changed_weapon_2:
				ColorHelper.SetHighlightButtonColor(control.ButtonHandoutWeapon);
				break;
			case EnumTrainingMenuItems.dummy_for_property_changed_munition_3:
				ColorHelper.SetHighlightButtonColor(control.ButtonHandoutMunition);
				break;
			case EnumTrainingMenuItems.dummy_for_property_changed_targets_4:
				ColorHelper.SetHighlightButtonColor(control.ButtonHandoutTargets);
				break;
			case EnumTrainingMenuItems.dummy_for_property_changed_submit_5:
				ColorHelper.SetHighlightButtonColor(control.ButtonSubmit);
				break;
			case EnumTrainingMenuItems.dummy_for_property_changed_topup_6:
				ColorHelper.SetHighlightButtonColor(control.ButtonTopUpBalance);
				break;
			case EnumTrainingMenuItems.dummy_for_property_changed_iccscores_7:
				ColorHelper.SetHighlightButtonColor(control.ButtonSytarexScores);
				break;
		}
	}

	static void WaeponsRegisteredPropertyChanged(BindableObject bindable, object oldValue, object newValue)
	{
		MenuControl control = bindable as MenuControl;
		if (control == null)
		{
			return;
		}
	}

	static void TotalMembersRegisteredPropertyChanged(BindableObject bindable, object oldValue, object newValue)
	{
		MenuControl control = bindable as MenuControl;
		if (control == null)
		{
			return;
		}
	}
}
