/*
 * Part of an ammunition handout control: the shown code adds a chosen ammunition item to the
 * shopping basket, handles the ammunition-type buttons and builds a grid of amount buttons.
 * AddRemainingAmmunition converts the item, checks stock against the amount already sold plus one
 * unit, then adds it, updates the text and clears. Type buttons set SelectedAmmunition and its
 * default quantity, and the amount grid preselects the button whose label matches the current
 * quantity.
 */
using PrinoVex.CustomControls;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Repositories;
using Syncfusion.Maui.Popup;

namespace PrinoVex.GunCage.Controls;

public partial class MunitionHandoutControl : ContentView
{
    public MunitionHandoutControl()
    {
        InitializeComponent();
    }

    private async Task AddRemainingAmmunition(Ammunition ammunitionItem)
    {
        //This will avoid an automatic clear when adding or changing items
        _TriggerClearBarcodeField.Cancel();
        // A failed conversion falls back to an empty model rather than null.
        var ammunition = await AmmunitionModel.Convert(ammunitionItem) ?? new AmmunitionModel();

        SelectedAmmunition = ammunition;

        uint quantitySold = GunCageShoppingBasket.GetAmmunitionSoldAmount(ammunition);

        // Stock must cover what is already sold plus one more unit: with Amount 100, sold 80 and
        // AmountPerUnit 25, 100 < 105, so the shortage message is shown.
        if (ammunition.Amount < quantitySold + ammunition.AmountPerUnit)
        {
            await MainThread.InvokeOnMainThreadAsync(
                () => ShowNotEnoughAmmunition(ammunition, quantitySold)
            );
            return;
        }

        AddToShoppingBasket(ammunition, quantitySold, _TrainingAmmunition);

        await MainThread.InvokeOnMainThreadAsync(UpdateText);

        Clear();
    }

    public override async Task UpdateList()
    {
        await Load();
    }

    private async void ButtonAmmunitionType_Clicked(object s, EventArgs e)
    {
        var brivevioButton = s as BrivevioButton ?? new BrivevioButton();

        _selectedButtonAmmunitionType.BorderColor = null;
        _selectedButtonAmmunitionType.BorderWidth = 0;

        brivevioButton.BorderColor = Colors.Green;
        brivevioButton.BorderWidth = 4;

        // A button with an empty RowGuid adds the current selection again with zero as the sold
        // amount.
        if (brivevioButton.RowGuid == Guid.Empty)
        {
            AddToShoppingBasket(SelectedAmmunition, 0, _TrainingAmmunition);

            Clear();
            return;
        }

        SelectedAmmunition =
            AvailableAmmunition.FirstOrDefault(_ => _.RowGuid == brivevioButton.RowGuid)
            ?? new AmmunitionModel();

        if (SelectedAmmunition.RowGuid == Guid.Empty)
            return;

        AmmunitionQuantity = SelectedAmmunition.AmountPerUnit;
        await UpdateAmmunitionAmount(AmmunitionQuantity);

        _selectedButtonAmmunitionType = brivevioButton;
        Update();
    }

    private void ButtonMasterFunction_Clicked(List<string> amount)
    {
        // Children and definitions are cleared so that repeated calls rebuild the grid instead of
        // adding to it.
        GridAmmunitionAmount.Clear();

        GridAmmunitionAmount.RowDefinitions.Clear();
        GridAmmunitionAmount.ColumnDefinitions.Clear();

        GridAmmunitionAmount.AddRowDefinition(
            new RowDefinition() { Height = GridLength.Star }
        );

        // One column per three labels, rounded down: nine labels give three columns.
        int forGrid = amount.Count() / 3;
        int count = 0;

        while (count < forGrid)
        {
            GridAmmunitionAmount.AddColumnDefinition(
                new ColumnDefinition() { Width = GridLength.Star }
            );

            count++;
        }

        uint ammunitionQuantity = AmmunitionQuantity;

        for (int i = 0; i < amount.Count(); i++)
        {
            var brivevioButton = new BrivevioButton() { Text = amount[i] };
            brivevioButton.Clicked += (sender, _) =>
                BrivevioButtonClicked(sender as BrivevioButton ?? new BrivevioButton());

            // Button i goes to column i / 3, so indexes 0 to 2 share column 0.
            GridAmmunitionAmount.Add(brivevioButton, i / 3);

            // With a quantity of 50, the button labelled "50" is selected as if it had been
            // clicked.
            if (ammunitionQuantity.ToString().CompareTo(amount[i]) == 0)
            {
                BrivevioButtonClicked(brivevioButton);
            }
        }

        AddTrainingsButton(GridAmmunitionAmount, forGrid, 3);
    }
}
