/*
 * Shows the weapon types from the database as a grid of buttons and lets the user pick one or
 * none. Load runs from the constructor without being awaited, reads all types, then rebuilds the
 * grid on the main thread with three buttons per row. The click handlers share _SelectedButton to
 * move the green border, and selection changes raise OnControlPropertyChanged with the chosen row
 * Guid, or Guid.Empty on deselection.
 */
using PrinoVex.CustomControls;
using PrinoVex.Database.Models;
using Microsoft.Maui.Controls;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponTypeSelectionControl : ContentView
{
	public delegate void SelectionChanged(WeaponTypeSelectionControl source, WeaponTypeSelectionEventArgs args);


	public event SelectionChanged? OnControlPropertyChanged;
	/// <summary>
	/// Starts as an unattached placeholder button, so resetting its border before the first real
	/// selection needs no null check.
	/// </summary>
	private BrivevioButton _SelectedButton;


	public WeaponTypeSelectionControl()
	{
		InitializeComponent();
		Load();
	}

	private async void Load()
	{
		this._SelectedButton = new BrivevioButton();
		List<WeaponTypes> weaponTypes = new List<WeaponTypes>();

		weaponTypes = await App.Engine.Database.SelectAllFromWeaponTypesAsync();

		MainThread.BeginInvokeOnMainThread(() =>
		{
			this.GridWeaponTypes.Clear();
			this.GridWeaponTypes.RowDefinitions.Clear();
			this.GridWeaponTypes.ColumnDefinitions.Clear();
			this.GridWeaponTypes.AddRowDefinition(new RowDefinition() { Height = GridLength.Auto });

			if (weaponTypes.Count > 3)
			{
				this.GridWeaponTypes.AddRowDefinition(new RowDefinition() { Height = GridLength.Auto });
			}

			for (int i = 0; i < weaponTypes.Count; i++)
			{
				if (i < 3)
				{
					this.GridWeaponTypes.AddColumnDefinition(new ColumnDefinition() { Width = GridLength.Star });
				}

				// Buttons fill left to right, three per row; for example, index 4 gives row 1,
				// column 1.
				int row = i / 3;
				int col = i % 3;

				WeaponTypes weaponType = weaponTypes[i];

				BrivevioButton wpnTypeButton = new BrivevioButton()
				{
					Text = weaponType.Name,
					RowGuid = weaponType.RowGuid,
					FontSize = 30
				};

				wpnTypeButton.Clicked += (o, s) =>
				{
					BrivevioButton _wpnTypesButton = o as BrivevioButton ?? new BrivevioButton();

					// A green border marks the current selection, so clicking that button again
					// deselects it and reports Guid.Empty.
					if (_wpnTypesButton.BorderColor == Colors.Green)
					{
						this._SelectedButton.BorderColor = null;
						this._SelectedButton.BorderWidth = 0;
						this._SelectedButton = new BrivevioButton();
						this.OnControlPropertyChanged?.Invoke(this, new WeaponTypeSelectionEventArgs() { WeaponTypesRowGuid = Guid.Empty });
					}
					else
					{
						this._SelectedButton.BorderColor = null;
						this._SelectedButton.BorderWidth = 0;
						this._SelectedButton = _wpnTypesButton;
						_wpnTypesButton.BorderColor = Colors.Green;
						_wpnTypesButton.BorderWidth = 4;

						// A button with an empty Guid still gets highlighted but raises no event.
						if (_wpnTypesButton.RowGuid != Guid.Empty)
						{
							this.OnControlPropertyChanged?.Invoke(this, new WeaponTypeSelectionEventArgs() { WeaponTypesRowGuid = _wpnTypesButton.RowGuid });
						}
					}
				};

				this.GridWeaponTypes.Add(wpnTypeButton, col, row);
			}
		});
	}

	/// <summary>
	/// Removes the buttons and layout; nothing here rebuilds them.
	/// </summary>
	public void CleanExit()
	{
		this.GridWeaponTypes.Clear();
		this.GridWeaponTypes.RowDefinitions.Clear();
		this.GridWeaponTypes.ColumnDefinitions.Clear();
	}
}

public class WeaponTypeSelectionEventArgs : EventArgs
{
	private Guid _weaponTypesRowGuid;
	public Guid WeaponTypesRowGuid { get { return _weaponTypesRowGuid; } set { _weaponTypesRowGuid = value; } }
}
