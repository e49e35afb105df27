/*
 * Builds and drives the type-selection buttons of a card control. FillSytarexTypeButtons lays the
 * buttons out four per row and records them in _SytarexButtons. A click stores the clicked
 * button's RowGuid in SytarexTypeRowGuid. ChangeButtonSelection marks the matching button as
 * selected and sets caliber visibility from SaleMode and the type's settings. Clear resets the
 * identifiers and the ten result cards, while HideCard and the property-change callback each run
 * ClearForReload and then Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.CustomControls;
using PrinoVex.Database.Models;
using PrinoVex.SYTAREX.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexCardControl : ContentView
{
    private async void OnSytarexButtonClicked(object sender, EventArgs e)
    {
        // A sender that is not a BrivevioButton falls back to a new button, whose RowGuid is then
        // assigned instead of throwing.
        var button = sender as BrivevioButton ?? new BrivevioButton();

        SytarexTypeRowGuid = button.RowGuid;
    }

    private async void ChangeButtonSelection()
    {
        foreach (var button in _SytarexButtons)
        {
            // Every button is reassigned, so the earlier selection is cleared in the same pass
            // that sets the new one.
            button.IsBrivevioButtonSelected = button.RowGuid == SytarexTypeRowGuid;
        }

        foreach (var sytarexType in _SytarexTypes)
        {
            if (sytarexType.RowGuid == SytarexTypeRowGuid)
            {
                // The all-calibers control shows only in sale mode for a type allowing multiple
                // calibers, and the selection control shows only outside sale mode, so at most one
                // of them is visible.
                SytarexAllCalibersCtrl.IsVisible = sytarexType.MultipleCalibersAllowed && SaleMode;
                SytarexCalibersSelectionCtrl.IsVisible = SaleMode is false;

                // The type's default caliber is applied only when no caliber is chosen yet, so an
                // existing choice is kept.
                if (CaliberRowGuid == Guid.Empty)
                {
                    foreach (var model in _CaliberModels)
                    {
                        if (model.RowGuid == sytarexType.DefaultSytarexCaliber)
                        {
                            CaliberModel = model;

                            break;
                        }
                    }
                }

                break;
            }
        }
    }

    private void FillSytarexTypeButtons(List<SytarexTypes> sytarexTypes)
    {
        GridSytarexTypes.Clear();
        GridSytarexTypes.RowDefinitions.Clear();
        GridSytarexTypes.ColumnDefinitions.Clear();
        // One Auto row always exists, and Count / 4 more are added: with 5 types that gives 2
        // rows, used as row 0 and row 1.
        GridSytarexTypes.AddRowDefinition(new RowDefinition { Height = GridLength.Auto });

        int rowCount = sytarexTypes.Count / 4;

        for (int row = 0; row < rowCount; row++)
        {
            GridSytarexTypes.AddRowDefinition(new RowDefinition { Height = GridLength.Auto });
        }

        for (int index = 0; index < sytarexTypes.Count; index++)
        {
            // Columns are added only for the first four types, so fewer than four types give
            // fewer, wider columns.
            if (index < 4)
            {
                GridSytarexTypes.AddColumnDefinition(new ColumnDefinition { Width = GridLength.Star });
            }

            // For example, index 6 goes to row 6 / 4 = 1 and column 6 % 4 = 2.
            int row = index / 4;
            int column = index % 4;

            var sytarexType = sytarexTypes[index];

            // Each "/" in the name becomes a line break, so the parts of the name show on separate
            // lines.
            var button = new BrivevioButton
            {
                Text = sytarexType.Name.Replace("/", "\r\n"),
                RowGuid = sytarexType.RowGuid,
                FontSize = 20
            };

            button.Clicked += OnSytarexButtonClicked;

            GridSytarexTypes.Add(button, column, row);

            _SytarexButtons.Add(button);
        }

        // When exactly one button exists, its type is selected without a click.
        if (_SytarexButtons.Count == 1)
        {
            SytarexTypeRowGuid = _SytarexButtons.First().RowGuid;
        }
    }

    public async void Clear()
    {
        _CardCompleted = false;

        SytarexTypeRowGuid = Guid.Empty;
        CaliberRowGuid = Guid.Empty;
        SytarexCardRowGuid = Guid.Empty;

        SytarexAllCalibersCtrl.IsVisible = false;
        SytarexCalibersSelectionCtrl.IsVisible = false;

        SytarexAllCalibersCtrl.Clear();
        SytarexCalibersSelectionCtrl.Clear();

        // The ten result cards are cleared one after another, each awaited before the next.
        await SytarexScoreCardResultCtrl1.ClearCard();
        await SytarexScoreCardResultCtrl2.ClearCard();
        await SytarexScoreCardResultCtrl3.ClearCard();
        await SytarexScoreCardResultCtrl4.ClearCard();
        await SytarexScoreCardResultCtrl5.ClearCard();
        await SytarexScoreCardResultCtrl6.ClearCard();
        await SytarexScoreCardResultCtrl7.ClearCard();
        await SytarexScoreCardResultCtrl8.ClearCard();
        await SytarexScoreCardResultCtrl9.ClearCard();
        await SytarexScoreCardResultCtrl10.ClearCard();
    }

    public async void HideCard()
    {
        Show = false;

        // The card is cleared before Load runs, so the reload starts from an empty state.
        await ClearForReload();

        await Load();
    }

    private static async void OnCardPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // A bindable that is not a SytarexCardControl is ignored.
        var control = bindable as SytarexCardControl;

        if (control != null)
        {
            await control.ClearForReload();

            await control.Load();
        }
    }
}
