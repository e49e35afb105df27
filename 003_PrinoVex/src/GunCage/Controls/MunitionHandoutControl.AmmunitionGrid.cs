/*
 * Shows the available ammunition as a three-column grid of buttons, where clicking a button
 * toggles a training flag that zeroes the selected ammunition's price or restores it from the
 * database. When a quantity is already chosen, each toggle re-adds the selection to the shopping
 * basket. The clear handler resets the highlighted buttons, the selection, the quantity and both
 * grids, then reloads through Load.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PrinoVex.CustomControls;
using PrinoVex.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace PrinoVex.GunCage.Controls
{
    public partial class MunitionHandoutControl : ContentView
    {
        private void SetAmmunitionModelList(ObservableCollection<AmmunitionModel> ammunitionModelList)
        {
            SetValue(AmmunitionModelListProperty, ammunitionModelList);
        }

        private void BuildAmmunitionGrid()
        {
            // Children and row and column definitions are removed first, so a rebuild does not
            // stack new buttons on top of those from an earlier build.
            GridAmmunition.Clear();
            GridAmmunition.RowDefinitions.Clear();
            GridAmmunition.ColumnDefinitions.Clear();

            var Row = AvailableAmmunition.Count() / 3;
            var Column = 0;

            for (var i = 0; i < AvailableAmmunition.Count(); i++)
            {
                // Items fill left to right, three per row: index 4 gives row 1, column 1, and
                // index 3 starts row 1 at column 0.
                var Row2 = i / 3;
                var Column2 = i % 3;

                var ammunition = AvailableAmmunition[i];
                BrivevioButton ammunitionButton = new()
                {
                    Text = ammunition.ReceiptDetails,
                    RowGuid = ammunition.RowGuid,
                    FontSize = 20
                };
                ammunitionButton.Clicked += AmmunitionButton_Clicked;
                GridAmmunition.Add(ammunitionButton, Column2, Row2);
            }
        }

        private async void AmmunitionButton_Clicked(object? sender, EventArgs e)
        {
            BrivevioButton ammunitionButton = sender as BrivevioButton ?? new();

            // The green border doubles as the training state, so each click flips between training
            // at price zero and normal pricing.
            if (ammunitionButton.BorderColor != Colors.Green)
            {
                ammunitionButton.BorderColor = Colors.Green;
                ammunitionButton.BorderWidth = 4;
                SelectedAmmunition.Price = 0;
                _TrainingAmmunition = true;
            }
            else
            {
                ammunitionButton.BorderColor = null;
                ammunitionButton.BorderWidth = 0;
                AmmunitionModel ammunitionModel = SelectedAmmunition;
                // The normal price is read back from the database by the selection's RowGuid. If
                // no record is found, a default Ammunition supplies the price.
                Database.Models.Ammunition? ammunition = await App.Engine.Database.GetAmmunitionByGuid(SelectedAmmunition.RowGuid);
                ammunitionModel.Price = (ammunition ?? new Database.Models.Ammunition()).Price;
                _TrainingAmmunition = false;
            }

            // The basket is updated only once a quantity above zero has been chosen, and it gets
            // the new training flag.
            if (_SelectedQuantity > 0)
            {
                AddToShoppingBasket(SelectedAmmunition, _SelectedQuantity, _TrainingAmmunition);
            }
        }

        private void ClearSearchEntry()
        {
            EntrySearchProduct.Text = string.Empty;
        }

        private void FocusSearchEntry()
        {
            EntrySearchProduct.Focus();
        }

        private void SetSelectedAmmunition(AmmunitionModel ammunitionModel)
        {
            SetValue(SelectedAmmunitionProperty, ammunitionModel);
            // A selection counts as made only when its RowGuid is not Guid.Empty.
            AmmunitionSelected = ammunitionModel.RowGuid != Guid.Empty;
        }

        private async void ButtonClearAmmunition_Clicked(object? sender, EventArgs e)
        {
            _selectedButtonAmmunitionAmount.BorderColor = null;
            _selectedButtonAmmunitionAmount.BorderWidth = 0;
            _selectedButtonAmmunitionType.BorderColor = null;
            _selectedButtonAmmunitionType.BorderWidth = 0;
            SelectedAmmunition = new AmmunitionModel();
            AvailableAmmunition.Clear();
            AmmunitionQuantity = 0;
            GridAmmunition.Clear();
            GridAmmunition.RowDefinitions.Clear();
            GridAmmunition.ColumnDefinitions.Clear();
            // Load is awaited before the amount grid is emptied, so that grid is cleared after the
            // reload.
            await Load();
            GridAmmunitionAmount.Clear();
            GridAmmunitionAmount.RowDefinitions.Clear();
            GridAmmunitionAmount.ColumnDefinitions.Clear();
        }
    }
}
