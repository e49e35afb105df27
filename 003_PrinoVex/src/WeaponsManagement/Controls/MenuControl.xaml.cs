/*
 * A content view whose logout button pops the current page off the navigation stack. Two two-way
 * bindable properties hold its state. Setting MenuItemHighlight runs a change callback that
 * recolors the logout button.
 */
namespace PrinoVex.WeaponsManagement.Controls;

using PrinoVex.Helpers;
using PrinoVex.WeaponsManagement.Models;

public partial class MenuControl : ContentView
{
	public delegate void OnMenuClickedHandler(MenuControl source, EnumWeaponMenuItems menuItem);

	public static readonly BindableProperty WeaponManagerProperty = BindableProperty.Create("WeaponManager", typeof(bool), typeof(MenuControl), false, BindingMode.TwoWay);
	public static readonly BindableProperty MenuItemHighlightProperty = BindableProperty.Create(nameof(MenuItemHighlight), typeof(EnumWeaponMenuItems), typeof(MenuControl), EnumWeaponMenuItems.not_set, BindingMode.TwoWay, propertyChanged: MenuItemHighlightPropertyChanged);

	/// <summary>
	/// Called when MenuItemHighlight changes. The logout button is reset to its default color
	/// first, so moving the highlight from logout to another value, such as not_set, clears it.
	/// Only logout is then highlighted.
	/// </summary>
	private static void MenuItemHighlightPropertyChanged(BindableObject bindable, object oldValue, object newValue)
	{
		MenuControl? mnu = bindable as MenuControl;
		if (mnu == null)
			return;

		EnumWeaponMenuItems hmi = (EnumWeaponMenuItems)newValue;
		ColorHelper.SetDefaultButtonColor(mnu!.ButtonLogout);

		if (hmi == EnumWeaponMenuItems.logout)
			ColorHelper.SetHighlightButtonColor(mnu!.ButtonLogout);
	}

	public MenuControl()
	{
		this.InitializeComponent();
	}

	internal bool WeaponManager
	{
		get => (bool)this.GetValue(WeaponManagerProperty);
		set => this.SetValue(WeaponManagerProperty, value);
	}

	internal EnumWeaponMenuItems MenuItemHighlight
	{
		get => (EnumWeaponMenuItems)this.GetValue(MenuItemHighlightProperty);
		set => this.SetValue(MenuItemHighlightProperty, value);
	}

	event OnMenuClickedHandler? OnMenuClicked;

	private async void ButtonLogout_Clicked(object sender, EventArgs e)
	{
		// Logout is done by popping the current page.
		await Navigation.PopAsync();
	}
}
