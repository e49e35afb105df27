/*
 * Handles the submit button of an ammunition form by parsing the stock, per-unit amount, category
 * index, display order and price, and stopping with an alert at the first invalid value. It then
 * builds an Ammunition from the fields and the RowGuid of the loaded AmmunitionStock, fetches its
 * database ID, mails the previous and new settings, saves the record and resets the form.
 */
using System.Runtime.CompilerServices;
using PrinoVex.Camera;
using PrinoVex.Controls;
using PrinoVex.Database.Extensions;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using System.ComponentModel;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls;
using PrinoVex.Attributes;

namespace PrinoVex.GunCage.Controls;

public partial class AmmunitionManagementControl : ContentView
{
    async void OnSubmitAmmunitionClicked(object sender, EventArgs e)
    {
        var amount = 0u;
        var amountPerUnit = 0u;
        var categoryId = 0u;
        var displayOrder = 0u;

        // With no category picked, SelectedIndex is -1, and "-1" fails uint parsing, so this alert
        // also covers an empty picker.
        if (!uint.TryParse(EntryAmmunitionStock.Text, out amount) ||
            !uint.TryParse(EntryAmmunitionAmountPerUnit.Text, out amountPerUnit) ||
            !uint.TryParse(PickerAmmunitionCategory.SelectedIndex.ToString(), out categoryId) ||
            !uint.TryParse(EntryDisplayOrder.Text, out displayOrder))
        {
            await App.Page.DisplayAlertAsync("Selecteer alle velden...", "Munitie categorie is niet geselecteerd.", "Okay");
            return;
        }

        if (!double.TryParse(EntryPrice.Text, out var price))
        {
            await App.Page.DisplayAlertAsync("Selecteer alle velden...", "Prijs is niet geldig.", "Okay");
            return;
        }

        // The picker index is used directly as a position in AmmunitionCategories.
        var category = ViewModel.AmmunitionCategories[(int)categoryId];
        // With no caliber selected, a new CaliberModel supplies its default RowGuid.
        var caliber = comboBoxCaliber.SelectedItem as CaliberModel ?? new CaliberModel();

        // A category with an empty RowGuid counts as not selected.
        if (category.RowGuid == Guid.Empty)
        {
            await App.Page.DisplayAlertAsync("Selecteer alle velden...", "Munitie categorie is niet geselecteerd.", "Okay");
            return;
        }

        var ammunition = new Ammunition()
        {
            Amount = amount,
            AmountPerUnit = amountPerUnit,
            AmmunitionCategoryRowGuid = category.RowGuid,
            CaliberRowGuid = caliber.RowGuid,
            Barcode = EntryBarcode.Text,
            Vendor = EntryAmmunitionsVendor.Text,
            Description = EntryAmmunitionDescription.Text,
            Grain = EntryGrain.Text,
            Price = price,
            DisplayOrder = displayOrder,
            RowGuid = AmmunitionStock.RowGuid,
        };

        ammunition.ID = await App.Engine.Database.GetAmmunitionId(AmmunitionStock.RowGuid);

        // The loaded stock is kept as the old state for the mail.
        var previousSettings = AmmunitionStock;

        await PrinoVex.Send.MailTemplates.SendAmmunitionSettingsChangeAsync(previousSettings, await AmmunitionModel.Convert(ammunition));

        await App.Engine.Database.SaveAmmunition(ammunition, false);

        await Reset();
    }
}
