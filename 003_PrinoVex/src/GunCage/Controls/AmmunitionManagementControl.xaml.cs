/*
 * Code-behind for an ammunition stock editor. It loads caliber and ammunition-category lookup rows
 * into bindable collections, fills two pickers (told apart by StyleId) with SetValueItem entries,
 * and preselects the values of the current AmmunitionStock. Picker choices are written back onto
 * AmmunitionStock, which is then saved or deleted through the ammunition data store, after which
 * AmmunitionList is rebuilt from the stored rows. CaliberList and AmmunitionCategoryList must be
 * loaded before the pickers are filled and before a refresh, because both steps resolve GUIDs
 * against them.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Interfaces;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Popup;

namespace PrinoVex.GunCage.Controls;

public partial class AmmunitionManagementControl : ContentView
{

    private async void OnSaveButtonClicked(object? sender, EventArgs e)
    {
        try
        {
            // Saving only goes ahead when the record's caliber and category GUIDs both match
            // loaded lookup rows; otherwise the click returns without writing anything.
            CaliberModel? CaliberEntry =
                CaliberList.FirstOrDefault(x => x.RowGuid == AmmunitionStock.CaliberRowGuid);

            if (CaliberEntry is null) return;

            AmmunitionCategoryModel? CategoryEntry =
                AmmunitionCategoryList.FirstOrDefault(x => x.RowGuid == AmmunitionStock.AmmunitionCategoryRowGuid);

            if (CategoryEntry is null) return;

            await UpdateDatabase();
            // UpdateDatabase has already rebuilt the list after a successful write, so this
            // rebuilds it once more, and it also runs when the write failed.
            await RefreshAmmunitionList(this, new EventArgs());
        }
        catch (Exception Ex) {  }
    }

    /// <summary>
    /// Pickers are filled here as they are added to the view. Pickers with other StyleIds, and
    /// children that are not pickers, are passed straight to the base method.
    /// </summary>
    protected override async void OnChildAdded(Element child)
    {
        if (child is Picker && child.StyleId == "CaliberPicker")
        {
            // PickerPopulationAsync has no await inside, so it finishes synchronously and the
            // picker is already filled before base.OnChildAdded runs.
            await PickerPopulationAsync(child, CaliberList);
        }

        if (child is Picker && child.StyleId == "AmmunitionCategoryPicker")
        {
            await PickerPopulationAsync(child, AmmunitionCategoryList);
        }

        base.OnChildAdded(child);
    }

    /// <summary>
    /// pickerList is dynamic, so each element must expose RowGuid and Description at runtime. If
    /// one does not, the binder exception is caught and logged, and the picker keeps no new items.
    /// </summary>
    async Task PickerPopulationAsync(Element child, dynamic pickerList)
    {
        try
        {
            if (!(child is Picker pickerElement))
                return;

            var Items = new List<SetValueItem>();

            foreach (dynamic itemType in pickerList)
            {
                // Name and Description both take the row's Description, so both display bindings
                // show the same text.
                var Setting = new SetValueItem
                {
                    Id = itemType.RowGuid,
                    Name = itemType.Description,
                    Description = itemType.Description
                };

                Items.Add(Setting);
            }

            if (child.StyleId == "CaliberPicker")
                pickerElement.ItemDisplayBinding = new Binding("Description");
            else
                pickerElement.ItemDisplayBinding = new Binding("Name");

            pickerElement.ItemsSource = Items;
            // The record's current GUID is compared in string form with each item's Id. With no
            // match, the index is -1 and the selection is cleared.
            var SelectedRowGuid = child.StyleId == "CaliberPicker"
                ? AmmunitionStock.CaliberRowGuid.ToString()
                : AmmunitionStock.AmmunitionCategoryRowGuid.ToString();
            var SelectedIndex = GetSelectedIndex(Items, SelectedRowGuid);
            pickerElement.SelectedIndex = SelectedIndex;
            pickerElement.SelectedItem =
                SelectedIndex >= 0 ? Items[SelectedIndex] : null;
        }
        catch (Exception Ex)
        {
            Debug.WriteLine("ERROR: " + Ex.Message);
        }
    }
    
    /// <summary>
    /// Returns the position of the first item whose Id, as a string, equals Value. For example,
    /// with Ids A, B, C and Value set to B's string, the loop counts 0 and then 1 and returns 1. A
    /// null list, no match, or any exception returns -1.
    /// </summary>
    private static int GetSelectedIndex(IEnumerable<SetValueItem>? List, string? Value)
    {
        try
        {
            var IntCounter = 0;

            if (List == null) return -1;

            foreach (var Setting in List)
            {
                if (Setting.Id.ToString() == Value)
                    return IntCounter;

                IntCounter++;
            }

            return -1;
        }
        catch (Exception Ex)
        {
            return -1;
        }
    }

    /// <summary>
    /// Copies the chosen item's GUID onto AmmunitionStock and resolves the matching lookup model.
    /// That model is null when the GUID is not in the loaded list.
    /// </summary>
    private void OnPickerSelectedIndexChanged(object? sender, EventArgs e)
    {
        if (sender is not Picker PickerSender) return;

        if (PickerSender.SelectedItem is null) return;

        if (PickerSender.SelectedItem is not SetValueItem SelectedItem) return;

        if (PickerSender.StyleId == "CaliberPicker")
        {
            AmmunitionStock.CaliberRowGuid = SelectedItem.Id;
            AmmunitionStock.CaliberModel = CaliberList.FirstOrDefault(x => x.RowGuid == SelectedItem.Id);
        }

        if (PickerSender.StyleId == "AmmunitionCategoryPicker")
        {
            AmmunitionStock.AmmunitionCategoryRowGuid = SelectedItem.Id;
            AmmunitionStock.AmmunitionCategory =
                AmmunitionCategoryList.FirstOrDefault(
                    x => x.RowGuid == SelectedItem.Id);
        }
    }

    /// <summary>
    /// A returned count at or below zero is treated as a failed write, and the list is not
    /// refreshed.
    /// </summary>
    async Task<bool> UpdateDatabase()
    {
        try
        {
            var AmmunitionData = await ReadAmmunitionList();

            if (AmmunitionData is null) return false;

            // The edited model is mapped to its database form before it is stored.
            var AmmunitionStockDB = Mapper.AmmunitionModelToAmmunitionDb(AmmunitionStock);

            Debug.WriteLine("Updating ammunition description: " + AmmunitionStock.Description);
            var ReturnValueDb = await AmmunitionData.InsertOrReplaceAsync(AmmunitionStockDB);

            if (ReturnValueDb <= 0) return false;

            await RefreshAmmunitionList(this, new EventArgs());

            Debug.WriteLine("OK");

            return true;
        }
        catch (Exception Ex)
        {
            Debug.WriteLine("ERROR: " + Ex.Message);
            return false;
        }
    }

    /// <summary>
    /// A record without a RowGuid has no stored key, so it is rejected before the data store is
    /// opened.
    /// </summary>
    async Task<bool> DeleteDatabase()
    {
        try
        {
            if (AmmunitionStock == null) return false;

            if (AmmunitionStock.RowGuid is null) return false;

            var AmmunitionData = await ReadAmmunitionList();

            if (AmmunitionData is null) return false;

            var ReturnValueDb = await AmmunitionData.DeleteAsync(AmmunitionStock.RowGuid);

            if (ReturnValueDb <= 0) return false;

            await RefreshAmmunitionList(this, new EventArgs());

            return true;
        }
        catch (Exception Ex)
        {
            Debug.WriteLine("ERROR: " + Ex.Message);
            return false;
        }
    }
    
    /// <summary>
    /// AmmunitionList is cleared first. When the store has no rows, the method returns with the
    /// list empty and both bound properties left as they were.
    /// </summary>
    private async Task RefreshAmmunitionList(dynamic sender, EventArgs e)
    {
        AmmunitionList.Clear();

        var AmmunitionData = await ReadAmmunitionList();

        var AmmunitionEnum = AmmunitionData.ReadAll();

        if (!AmmunitionEnum.Any()) return;

        // While AmmunitionList is refilled, the bound list property points at a fresh empty
        // collection. It is set back to AmmunitionList at the end.
        SetValue(AmmunitionModelProperty, new AmmunitionModel());
        SetValue(AmmunitionModelListProperty, new ObservableCollection<AmmunitionModel>());

        // Inside this loop, AmmunitionStock is the database row being copied, not the record being
        // edited.
        foreach (var AmmunitionStock in AmmunitionEnum)
        {
            var AmmunitionEntry = new AmmunitionModel
            {
                Entry = AmmunitionStock.Entry,
                RowVersion = AmmunitionStock.RowVersion,
                RowGuid = AmmunitionStock.RowGuid,
                DisplayOrder = AmmunitionStock.DisplayOrder
            };

            // When a lookup list is empty, the reference stays unset. When it has entries but none
            // match, FirstOrDefault stores null.
            if (CaliberList.Any()) AmmunitionEntry.CaliberModel =
                    CaliberList.FirstOrDefault(x => x.RowGuid == AmmunitionStock.CaliberRowGuid);

            if (AmmunitionCategoryList.Any()) AmmunitionEntry.AmmunitionCategory =
                AmmunitionCategoryList.FirstOrDefault(
                    x => x.RowGuid == AmmunitionStock.AmmunitionCategoryRowGuid);

            AmmunitionEntry.Description = AmmunitionStock.Description;
            AmmunitionEntry.Grain = AmmunitionStock.Grain;
            AmmunitionEntry.QuantityPerUnit = AmmunitionStock.QuantityPerUnit;
            AmmunitionEntry.Price = AmmunitionStock.Price;
            AmmunitionEntry.AmmunitionAmmount = AmmunitionStock.AmmunitionAmount;
            AmmunitionEntry.Barcode = AmmunitionStock.Barcode;
            AmmunitionEntry.DisplayOrder = AmmunitionStock.DisplayOrder;

            AmmunitionList.Add(AmmunitionEntry);
        }

        SetValue(AmmunitionModelProperty, new AmmunitionModel());
        SetValue(AmmunitionModelListProperty, AmmunitionList);
        
    }

    /// <summary>
    /// Builds a new category collection from the stored rows and assigns it through SetValue, so
    /// bindings see a new instance. On failure the error is logged and the previous collection
    /// stays in place.
    /// </summary>
    async Task LoadAmmunitionCategoryList()
    {
        try
        {
            var AmmunitionCategoryListDb = await ReadAmmunitionCategoryList();

            if (AmmunitionCategoryListDb is null) return;

            var CollectionEnum = AmmunitionCategoryListDb.ReadAll();

            var AmmunitionCategory = new ObservableCollection<AmmunitionCategoryModel>();

            AmmunitionCategory.Clear();

            foreach (var CollectionEntry in CollectionEnum)
                AmmunitionCategory.Add(new AmmunitionCategoryModel
                {
                    Description = CollectionEntry.Description,
                    Entry = CollectionEntry.Entry,
                    RowVersion = CollectionEntry.RowVersion,
                    RowGuid = CollectionEntry.RowGuid
                });

            SetValue(AmmunitionCategoryProperty, AmmunitionCategory);
        }
        catch (Exception Ex)
        {
            _Log.LogError("LoadAmmunitionCategoryList() error. Message: {Message}", Ex.Message);
        }
    }

    /// <summary>
    /// Works the same way as the category loader, but for caliber rows. The local CaliberList is a
    /// new collection that only replaces the bound one once SetValue runs.
    /// </summary>
    async Task LoadCaliberTypesList()
    {
        try
        {
            var CaliberEnumList = await ReadCaliberTypeList();

            if (CaliberEnumList is null) return;

            var CaliberCollectionEnum = CaliberEnumList.ReadAll();

            var CaliberList = new ObservableCollection<CaliberModel>();

            CaliberList.Clear();

            foreach (var CollectionEntry in CaliberCollectionEnum)
                CaliberList.Add(new CaliberModel
                {
                    Description = CollectionEntry.Description,
                    Entry = CollectionEntry.Entry,
                    RowVersion = CollectionEntry.RowVersion,
                    RowGuid = CollectionEntry.RowGuid
                });

            SetValue(CaliberModelProperty, CaliberList);
        }
        catch (Exception Ex)
        {
            _Log.LogError("LoadCaliberTypesList() error. Message: {Message}", Ex.Message);
        }
    }

}
