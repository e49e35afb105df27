/*
 * Loads the caliber types from the database and shows each one as a button in a grid, with at most
 * one button highlighted at a time. The constructor queues the load on the main thread, the
 * database query runs on a worker task, and the grid is filled once it returns. Clicks move a
 * green border between buttons and raise CaliberTypeSelectionChanged with the chosen row GUID, or
 * with Guid.Empty when the highlighted button is clicked again.
 */
using PrinoVex.CustomControls;
using System.Collections.Generic;
using PrinoVex.Database.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.GunCage.Controls;

public partial class CaliberTypeSelectionControl : ContentView
{
    /// <summary>
    /// Starts as a button that is never added to the grid, so clearing its border is harmless when
    /// nothing is selected.
    /// </summary>
    BrivevioButton _SelectedButton;

    public CaliberTypeSelectionControl() {
        InitializeComponent();

        this.GridCaliberTypes.ColumnSpacing = 10;
        this.GridCaliberTypes.RowSpacing    = 10;

        _SelectedButton = new BrivevioButton();

        // The types load after the constructor returns; the grid is built on the main thread.
        MainThread.BeginInvokeOnMainThread(async () => await this.GetCaliberTypesAsync());
    }

    public void ClearSelection() {
        MainThread.BeginInvokeOnMainThread(() => {
            this._SelectedButton.BorderColor = null;
            this._SelectedButton.BorderWidth = 0;
            this._SelectedButton             = new BrivevioButton();
        });
    }

    async Task GetCaliberTypesAsync() {
        this._SelectedButton = new BrivevioButton();

        var caliberTypes = new List<CaliberTypes>();

        await Task.Run(async () => {
            caliberTypes = await App.Engine.Database.GetCaliberTypesListAsync();
        });

        this.GridCaliberTypes.AddRowDefinition(new RowDefinition { Height = GridLength.Auto});

        // One row holds up to three types, and a second row is added once there are more than
        // three.
        if (caliberTypes.Count() > 3) {
            this.GridCaliberTypes.AddRowDefinition(new RowDefinition { Height = GridLength.Auto});
        }

        for (var i = 0; i < caliberTypes.Count(); i++) {
            this.GridCaliberTypes.AddColumnDefinition(new ColumnDefinition { Width = GridLength.Star});

            // Grid.Add takes the column before the row, so i % 3 picks the column and i / 3 the
            // row: i = 4 lands in row 1, column 1.
            var col = i / 3;
            var row = i % 3;

            var btn = new BrivevioButton {
                Text     = caliberTypes[i].CalibeName,
                RowGuid  = caliberTypes[i].RowGuid,
                FontSize = 20,
            };

            btn.Clicked += this.OnClicked;

            this.GridCaliberTypes.Add(btn, row, col);
        }
    }

    private void OnClicked(object? sender, EventArgs e) {
        var button = sender as BrivevioButton ?? new BrivevioButton();

        // A green border marks the current selection, so a second click on that button deselects
        // it.
        if (button.BorderColor == Colors.Green) {
            this._SelectedButton.BorderColor = null;
            this._SelectedButton.BorderWidth = 0;
            this._SelectedButton             = new BrivevioButton();

            this.CaliberTypeSelectionChanged?.Invoke(this, new CaliberTypeSelectionEventArgs {CaliberTypesRowGuid = Guid.Empty});
            return;
        }

        this._SelectedButton.BorderColor = null;
        this._SelectedButton.BorderWidth = 0;
        this._SelectedButton             = button;

        this._SelectedButton.BorderColor = Colors.Green;
        this._SelectedButton.BorderWidth = 4;

        // The button is still highlighted, but no event is raised for an empty GUID.
        if (Guid.Empty == button.RowGuid) {
            return;
        }

        this.CaliberTypeSelectionChanged?.Invoke(this, new CaliberTypeSelectionEventArgs {CaliberTypesRowGuid = button.RowGuid});
    }

    public delegate void SelectionChanged(CaliberTypeSelectionControl source, CaliberTypeSelectionEventArgs args);

    public event SelectionChanged? CaliberTypeSelectionChanged;
}
