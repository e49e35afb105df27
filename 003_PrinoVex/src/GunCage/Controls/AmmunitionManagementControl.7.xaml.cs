/*
 * Drives an ammunition stock editor. Selecting a row in an SfListView copies that item's values
 * into the entry boxes and combo boxes. The add/update command puts the combo selections onto the
 * current stock item, saves it through App.Database, then calls Load to reset the form. Load keeps
 * the chosen caliber across the reset, puts the category combo back on its first entry and
 * proposes the next display order. CheckAmmunitionInputs turns the entry texts into model values,
 * filling defaults for blank fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Database.Repositories;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.ListView.Helpers;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.GunCage.Controls;

public partial class AmmunitionManagementControl : ContentView
{
    readonly ILogger _Log = PrinoVex.Handlers.LoggerFactoryHandler.DefaultLogger.CreateLogger<AmmunitionManagementControl>();

    public AmmunitionManagementControl()
    {
        InitializeComponent();
        // A constructor cannot await, so the Task from Load is not awaited and the form fills
        // after construction returns.
        Load();
    }

    public async Task Load()
    {
        // Both selections are read before ClearControls runs so the caliber can be restored
        // afterwards. With nothing selected, a new model with an empty RowGuid is used.
        CaliberModel SelectedCaliber = comboBoxCaliber.SelectedItem as CaliberModel ?? new CaliberModel();
        AmmunitionCategoryModel SelectedAmmunitionCategory = comboBoxAmmunitionCategory.SelectedItem as AmmunitionCategoryModel ?? new AmmunitionCategoryModel();

        int indexCaliber = (SelectedCaliber.RowGuid != Guid.Empty) ? CaliberList.IndexOf(CaliberList.Where(c => c.RowGuid == SelectedCaliber.RowGuid).FirstOrDefault()) : 0;
        // If the highest stored display order is 7, the form proposes 8.
        int displayOrder = await App.Database.CheckMaximumDisplayOrderInAmmunitionTableAsync() + 1;

        ClearControls();

        SelectedItem = new();
        AmmunitionList.Clear();
        AmmunitionList = new();

        SetAmmunitionViewList();

        // CaliberList and AmmunitionCategoryList must be non-empty here, because both are indexed
        // directly.
        comboBoxCaliber.SelectedItem = CaliberList[indexCaliber];
        comboBoxAmmunitionCategory.SelectedItem = AmmunitionCategoryList[0];

        EntryDisplayOrder.Text = displayOrder.ToString();
        ButtonAddUpdateAmmunitionStock.IsEnabled = true;

        SetTransparancyEntryControl(255);
    }

    private async void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not SfListView listview)
        {
            return;
        }

        // If the list has no selected AmmunitionModel, the item from GetNewAmmunitionStock fills
        // the entries instead.
        AmmunitionStock = listview.SelectedItem as AmmunitionModel ?? GetNewAmmunitionStock();

        EntryPrice.Text = AmmunitionStock.Price.ToString();
        EntryAmmunitionAmmount.Text = AmmunitionStock.Amount.ToString();
        EntryQuantityPerUnit.Text = AmmunitionStock.AmountPerUnit.ToString();
        EntryBarcode.Text = AmmunitionStock.Barcode;
        EntryAmmunitionsVendor.Text = AmmunitionStock.Vendor;
        EntryAmmunitionDescription.Text = AmmunitionStock.Description;
        EntryGrain.Text = AmmunitionStock.Grain;
        EntryDisplayOrder.Text = AmmunitionStock.DisplayOrder.ToString();

        // Combo items are matched by RowGuid. FirstOrDefault sets the selection to null when
        // nothing matches.
        comboBoxCaliber.SelectedItem = CaliberList.FirstOrDefault(c => c.RowGuid == SelectedItem.Caliber.RowGuid);
        comboBoxAmmunitionCategory.SelectedItem = AmmunitionCategoryList.FirstOrDefault(a => a.RowGuid == SelectedItem.AmmunitionCategory.RowGuid);
    }

    /// <summary>
    /// Checks the vendor and replaces null reference fields, then parses the four numeric entries
    /// into the model. It returns false after the first alert, and true otherwise. The model is
    /// changed in place, so fields set before a failure keep their new values.
    /// </summary>
    async private Task<bool> CheckAmmunitionInputs(AmmunitionModel ammunition)
    {
        try
        {
            // A missing vendor throws, so control goes straight to the catch, which alerts the
            // user and returns false.
            if (string.IsNullOrEmpty(ammunition.Vendor))
            {
                throw new PrinoVex.Models.Exceptions.RequiredException(Handlers.LocalizationResourceManager.Current["AmmunitionVendor"].ToString());
            }

            // Null category, type and description are replaced so that later code receives
            // non-null values.
            if (ammunition.AmmunitionCategory == null)
            {
                ammunition.AmmunitionCategory = new AmmunitionCategoryModel();
            }

            if (ammunition.AmmunitionType == null)
            {
                ammunition.AmmunitionType = new AmmunitionTypeModel();
            }

            if (ammunition.Description == null)
            {
                ammunition.Description = string.Empty;
            }
        }
        catch (PrinoVex.Models.Exceptions.RequiredException errorInput) 
        {
            // Finds the first Label in the entry layout that has FontAttributes set and uses its
            // text in the log and the alert. Its Text is read directly, so the layout must contain
            // such a label.
            Microsoft.Maui.Controls.Label? Label = (from label in entrylayoutAddAmmunitionToStock.Children.Where(label => label.GetType() == typeof(Microsoft.Maui.Controls.Label))
                                                    where ((Microsoft.Maui.Controls.Label)label).HadPropertyValue(Label.FontAttributesProperty)
                                                    select label).FirstOrDefault() as Microsoft.Maui.Controls.Label;

            ILogger _Log = PrinoVex.Handlers.LoggerFactoryHandler.DefaultLogger.CreateLogger<AmmunitionManagementControl>();
            _Log.LogInformation(errorInput, $"Input at vendor is not correct. Label: '{Label.Text}'.");

            await App.Page.DisplayAlertAsync(errorInput.Message, $"{Label.Text}", "Okay");
            return false;
        }

        if (string.IsNullOrEmpty(EntryPrice.Text)) 
        {
            ammunition.Price = 0;
        }
        else
        {
            try
            {
                ammunition.Price = Convert.ToDouble(EntryPrice.Text);
            }
            catch (Exception exception)
            {
                _Log.LogError(exception, "Conversion of the value is not possible. Input: {entry_price}", EntryPrice.Text);
                await App.Page.DisplayAlertAsync("Prijs is onjuist ingevoerd: \r\n\r\n", $"Euro: {EntryPrice.Text}", "Okay");
                return false;
            }
        }

        if (string.IsNullOrEmpty(EntryAmmunitionAmmount.Text))
        {
            ammunition.Amount = 0;
        }
        else
        {
            try
            {
                // Convert.ToUInt32 rejects negative or fractional text. For example, "-3" or "2.5"
                // throws, and the user sees the alert.
                ammunition.Amount = Convert.ToUInt32(EntryAmmunitionAmmount.Text);
            }
            catch (Exception exception)
            {
                _Log.LogError(exception, "Conversion of the value is not possible. Input: {entry_ammunition_amount}", EntryAmmunitionAmmount.Text);
                await App.Page.DisplayAlertAsync("Aantal is onjuist ingevoerd: \r\n\r\n", $"{EntryAmmunitionAmmount.Text}", "Okay");
                return false;
            }
        }

        // A blank quantity per unit defaults to 1.
        if (string.IsNullOrEmpty(EntryQuantityPerUnit.Text))
        {
            ammunition.AmountPerUnit = 1;
        }
        else
        {
            try
            {
                ammunition.AmountPerUnit = Convert.ToUInt32(EntryQuantityPerUnit.Text);
            }
            catch (Exception exception)
            {
                _Log.LogError(exception, "Conversion of the value is not possible. Input: {entry_amount_per_uniti}", EntryQuantityPerUnit.Text);
                ammunition.AmountPerUnit = 1;
                await App.Page.DisplayAlertAsync("Aantal onderdelen is onjuist ingevoerd: \r\n\r\n", $"{EntryQuantityPerUnit.Text}", "Okay");
                return false;
            }
        }

        // A blank display order defaults to 1.
        if (string.IsNullOrEmpty(EntryDisplayOrder.Text))
        {
            ammunition.DisplayOrder = 1;
        }
        else
        {
            try
            {
                ammunition.DisplayOrder = Convert.ToInt32(EntryDisplayOrder.Text);
            }
            catch (Exception exception)
            {
                _Log.LogError(exception, "Conversion of the value is not possible. Input: {entry_amount_per_uniti}", EntryDisplayOrder.Text);
                ammunition.DisplayOrder = 1;
                await App.Page.DisplayAlertAsync("Volgordenummer is onjuist ingevoerd: \r\n\r\n", $"{EntryDisplayOrder.Text}", "Okay");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// RelayCommand generates AddUpdateAmmunitionStockCommand from this method for binding.
    /// </summary>
    [RelayCommand]
    private async Task AddUpdateAmmunitionStock()
    {
        try
        {
            AmmunitionStock.AmmunitionCategory = comboBoxAmmunitionCategory.SelectedItem as AmmunitionCategoryModel;
            AmmunitionStock.Caliber = comboBoxCaliber.SelectedItem as CaliberModel;

            // A false result returns without calling Load, so the entered values stay in the form.
            if (await App.Database.SaveAmmunitionAsyncToWrapper(AmmunitionStock) is false)
            {
                return;
            }
        }
        catch (Exception exception)
        {
            // Save errors are logged and shown to the user. The form is not reset, so the input
            // can be corrected.
            _Log.LogError(exception, $"Ammunition not saved or updated.");
            await App.Page.DisplayAlertAsync("Mooi jammer joh", "Fout is opgetreden bij het opslaan of bijwerken van de munitie.", "Okay");
            return;
        }

        // Load runs only after a successful save. It clears the form and proposes a new display
        // order.
        await Load();
    }
}
