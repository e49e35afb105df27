/*
 * Shows the weapons that match the basket's caliber and weapon type as a grid of buttons and
 * reports which one is tapped. Setting Refresh to true runs RefreshWeapons, which clears the grid
 * on the main thread, loads the weapons off it, converts each to a WeaponsModel for its label, and
 * adds one button per weapon. A click moves the green border from the previous choice to the
 * tapped button, writes its RowGuid into the shared basket and raises OnWeaponSelected.
 * GunCageShoppingBasket must be set before a refresh, because the load reads its guids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

using Microsoft.Maui.Graphics;
using PrinoVex.Database.Models;
using PrinoVex.CustomControls;
using PrinoVex.Interfaces;
using PrinoVex.Models;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponSelectionControl : ContentView
{
    public static readonly BindableProperty GunCageShoppingBasketProperty = BindableProperty.Create("GunCageShoppingBasket", typeof(PrinoVex.Models.GunCageShoppingBasketModel), typeof(WeaponSelectionControl), null, BindingMode.TwoWay, null, null, null, null);

    /// <summary>
    /// MAUI calls RefreshPropertyChanged only when the value actually changes, so a second refresh
    /// needs Refresh to go back to false and then to true.
    /// </summary>
    public static readonly BindableProperty RefreshProperty = BindableProperty.Create("Refresh", typeof(bool), typeof(WeaponSelectionControl), false, BindingMode.TwoWay, null, WeaponSelectionControl.RefreshPropertyChanged);

    /// <summary>
    /// Starts as a detached placeholder, so the first click can clear its border without a null
    /// check.
    /// </summary>
    private PrinoVex.CustomControls.BrivevioButton _SelectedButton;

    public event WeaponSelected OnWeaponSelected;

    public PrinoVex.Models.GunCageShoppingBasketModel GunCageShoppingBasket
    {
        get
        {
            return (PrinoVex.Models.GunCageShoppingBasketModel)base.GetValue(WeaponSelectionControl.GunCageShoppingBasketProperty);
        }

        set
        {
            base.SetValue(WeaponSelectionControl.GunCageShoppingBasketProperty, (object)value);
        }
    }

    public bool Refresh
    {
        get
        {
            return (bool)base.GetValue(WeaponSelectionControl.RefreshProperty);
        }

        set
        {
            base.SetValue(WeaponSelectionControl.RefreshProperty, (object)value);
        }
    }

    public WeaponSelectionControl()
		{
			InitializeComponent();
    }

    private async Task RefreshWeapons()
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // Resetting to a fresh unattached button means a stale highlight from the previous
            // list is never cleared by the next click.
            this._SelectedButton = new PrinoVex.CustomControls.BrivevioButton();
            this.GridWeapons.Clear();
            this.GridWeapons.RowDefinitions.Clear();
            this.GridWeapons.ColumnDefinitions.Clear();
        });
        List<PrinoVex.Database.Models.Weapons> weapons = new List<PrinoVex.Database.Models.Weapons>();
        await Task.Run(async () =>
        {
            weapons = await App.Engine.Database.GetWeaponsByFilters(this.GunCageShoppingBasket.CaliberTypesRowGuid, this.GunCageShoppingBasket.WeaponTypesRowGuid, true);
        });
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            this.GridWeapons.AddColumnDefinition(new Microsoft.Maui.Controls.ColumnDefinition()
            {
                Width = Microsoft.Maui.GridLength.Star
            });
        });
        // Row count is count / 2 plus the two rows added below: for 5 weapons that gives 2 + 2 = 4
        // Auto rows while buttons fill rows 0 to 2; for 2 or fewer weapons only the two rows are
        // added.
        if (weapons.Count() > 2)
        {
            int rowCount = weapons.Count() / 2;
            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    this.GridWeapons.AddRowDefinition(new Microsoft.Maui.Controls.RowDefinition()
                    {
                        Height = Microsoft.Maui.GridLength.Auto
                    });
                });
            }
        }
        for (int rowIndex = 0; rowIndex < 2; rowIndex++)
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                this.GridWeapons.AddRowDefinition(new Microsoft.Maui.Controls.RowDefinition()
                {
                    Height = Microsoft.Maui.GridLength.Auto
                });
            });
        }
        for(int wpCount = 0; wpCount < weapons.Count(); wpCount++)
        {
            // Fills two cells per row left to right: index 3 gives row 1, column 1.
            int row = wpCount / 2;
            int column = wpCount % 2;
            PrinoVex.Database.Models.Weapons weapon = weapons[wpCount];
            PrinoVex.Models.WeaponsModel weaponModel = new PrinoVex.Models.WeaponsModel();
            // Wait blocks the current thread until the conversion finishes, so buttonText is never
            // read before weaponModel is replaced.
            Task.Run(async () =>
            {
                weaponModel = await PrinoVex.Models.WeaponsModel.Convert(weapon);
            }).Wait();
            string buttonText = weaponModel.FullWeaponDetail;
            PrinoVex.CustomControls.BrivevioButton button = new PrinoVex.CustomControls.BrivevioButton()
            {
                Text = buttonText,
                RowGuid = weapon.RowGuid,
                FontSize = 20
            };

            button.Clicked += (object sender,EventArgs e) =>
            {
                // A sender that is not a BrivevioButton becomes a blank button whose RowGuid is
                // Guid.Empty, so the guard below skips it.
                BrivevioButton button = sender as BrivevioButton ?? new BrivevioButton();
                // Removes the highlight from the previous choice, or from the placeholder on the
                // first click.
                _SelectedButton.BorderColor = null;
                _SelectedButton.BorderWidth = 0;
                _SelectedButton = button;
                _SelectedButton.BorderColor = Colors.Green;
                _SelectedButton.BorderWidth = 4;
                // Only a button carrying a real RowGuid updates the basket and raises the event;
                // the highlight still moves either way.
                if (Guid.Empty != button.RowGuid)
                {
                    this.GunCageShoppingBasket.WeaponRowGuid = button.RowGuid;
                    // Copying the handler to a local means a subscriber removed between the check
                    // and the call cannot cause a null invocation.
                    WeaponSelected selected = this.OnWeaponSelected;
                    selected?.Invoke(this, new WeaponSelectionEventArgs(button.RowGuid));
                }
            };
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                this.GridWeapons.Add(button, column, row);
            });
        }
    }

    /// <summary>
    /// Must be async void to match the property-changed callback signature; a change to false does
    /// nothing.
    /// </summary>
    private static async void RefreshPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is WeaponSelectionControl wpSel)
            if (wpSel.Refresh)
                await wpSel.RefreshWeapons();
    }

    /// <summary>
    /// Handlers receive the control itself and the RowGuid of the chosen weapon.
    /// </summary>
    public delegate void WeaponSelected(WeaponSelectionControl source, WeaponSelectionEventArgs args);
}
