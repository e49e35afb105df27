/*
 * Edits ammunition categories. Load clears both bindable lists on the main thread, reads
 * categories and sorted calibres from the app database, then refills the lists on the main thread
 * and links each category to its calibre by row GUID. Picking a list item sets
 * SelectedAmmunitionCategory. Save turns the entry fields and chosen calibre into a database
 * record keyed by the selected category's GUID. Save, Delete and Cancel all end in Reset, which
 * clears the form to a new model and reloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Syncfusion.Maui.ListView;

namespace PrinoVex.GunCage.Controls;

public partial class AmmunitionCategoryManagementControl: ContentView
{
	public AmmunitionCategoryManagementControl()
	{
		InitializeComponent();
		// The calibre and category lists are loaded as the control opens, without waiting.
		_ = Load();
    }

    /// <summary>
    /// Each default value is created once here, so every control that never assigns its own value
    /// reads the same instance.
    /// </summary>
    public static readonly BindableProperty AmmunitionCategoryListProperty = BindableProperty.Create("AmmunitionCategoryList", typeof(ObservableCollection<AmmunitionCategoryModel>), typeof(AmmunitionCategoryManagementControl), new ObservableCollection<AmmunitionCategoryModel>(), BindingMode.OneWay);
    /// <summary>
    /// The registered name is "CaliberList", matching the CLR property rather than this field's
    /// name.
    /// </summary>
    public static readonly BindableProperty CaliberModelProperty = BindableProperty.Create("CaliberList", typeof(ObservableCollection<CaliberModel>), typeof(AmmunitionCategoryManagementControl), new ObservableCollection<CaliberModel>(), BindingMode.OneWay);
    public static readonly BindableProperty AmmunitionCategoryModelProperty = BindableProperty.Create("SelectedAmmunitionCategory", typeof(AmmunitionCategoryModel), typeof(AmmunitionCategoryManagementControl), new AmmunitionCategoryModel(), BindingMode.OneWay);

    public async Task Load() {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            AmmunitionCategoryList.Clear();
            CaliberList.Clear();
        });

        // These awaits run outside the main-thread delegates, so database work doesn't hold up the
        // UI thread while the lists stay empty.
        List<Database.Models.AmmunitionCategories> categories = await App.Engine.Database.GetAmmunitionCategories();
        List<Caliber> calibers = await App.Engine.Database.GetCalibersAndSortAsync();

        // Delegate runs on main thread
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            foreach (var category in categories)
                AmmunitionCategoryList.Add(PrinoVex.Models.AmmunitionCategoryModel.FromDatabaseModel(category));

            foreach (var caliber in calibers)
                CaliberList.Add(PrinoVex.Models.CaliberModel.ToCaliberModel(caliber));
            // FindIndex searches the same sorted list that filled CaliberList, so the index
            // matches CaliberList positions. For example, a category whose calibre is third gets
            // 2, and one with no matching GUID gets -1.
            foreach (var category in AmmunitionCategoryList)
                category.SelectedCaliberIndex = calibers.FindIndex(c => c.RowGuid == category.CaliberRowGuid);
        });
    }

    public async Task Reset()
    {
        SelectedAmmunitionCategory = GetNewAmmunitionCategory();
        // Assigns the entry of AmmunitionCategoryList whose RowGuid equals the new model's, or
        // null when none matches.
        comboBoxCaliber.SelectedItem = AmmunitionCategoryList.FirstOrDefault(c => c.RowGuid == SelectedAmmunitionCategory.RowGuid);

        EntryDescription.Text = SelectedAmmunitionCategory.Description;
        CheckboxIsForSale.IsChecked = SelectedAmmunitionCategory.IsForSale;
        EntryCategory.Text = SelectedAmmunitionCategory.Name;
        // Stock is shown as text; Save reads it back with int.TryParse.
        EntryStockLevel.Text = $"{SelectedAmmunitionCategory.StockLevel}";

        // Reloads only after the fields are reset, so the lists reflect any change just written.
        await Load();                
    } 

    private AmmunitionCategoryModel GetNewAmmunitionCategory()
    {
        return new AmmunitionCategoryModel();
    }

    public ObservableCollection<CaliberModel> CaliberList
    {
        get => (ObservableCollection<CaliberModel>)GetValue(CaliberModelProperty);
        set => SetValue(CaliberModelProperty, value);
    }

    public AmmunitionCategoryModel SelectedAmmunitionCategory
    {
        get => (AmmunitionCategoryModel)GetValue(AmmunitionCategoryModelProperty);
        set => SetValue(AmmunitionCategoryModelProperty, value);
    }

    public ObservableCollection<AmmunitionCategoryModel> AmmunitionCategoryList
    {
        get => (ObservableCollection<AmmunitionCategoryModel>)GetValue(AmmunitionCategoryListProperty);
        set => SetValue(AmmunitionCategoryListProperty, value);
    }

    private void listViewAmmunitionCategory_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
    {
        var listView = sender as SfListView;
        if (listView == null)
            return;

        // A missing selection or a non-category item yields a fresh model, so the selection stays
        // non-null here.
        SelectedAmmunitionCategory = listView.SelectedItem as AmmunitionCategoryModel ?? GetNewAmmunitionCategory();
    }

    public async void Save(object sender, EventArgs e) {
        var c = comboBoxCaliber.SelectedItem as CaliberModel;
        // Without a chosen calibre nothing is saved and the form keeps its input.
        if (c == null)
        {
            return;
        }

        // Non-integer stock such as "12a" stops the save; "12" saves 12.
        if (!int.TryParse(EntryStockLevel.Text, out int stockLevel))
            return;

        Database.Models.AmmunitionCategories category = new Database.Models.AmmunitionCategories();

        category.Description = EntryDescription.Text;
        category.IsForSale = CheckboxIsForSale.IsChecked;
        category.Name = EntryCategory.Text;
        category.CaliberRowGuid = c.RowGuid;
        category.RowGuid = SelectedAmmunitionCategory.RowGuid;
        category.StockLevel = stockLevel;
        // Copies the stored row's ID for the selected GUID so the save addresses that existing
        // record.
        category.ID = (await App.Engine.Database.GetAmmunitionCategoryByGuid(SelectedAmmunitionCategory.RowGuid)).ID;

        await App.Engine.Database.SaveAmmunitionCategory(category, false);

        await Reset();
    }

    private async void Delete(object sender, EventArgs e) {
        // Deletes by the selected GUID, then Reset clears the form and reloads the lists.
        await App.Engine.Database.DeleteAmmunitionCategory(SelectedAmmunitionCategory.RowGuid);
        await Reset();
    }

    private async void Cancel(object sender, EventArgs e) {
        // Discards unsaved edits by restoring a new model and reloading.
        await Reset();
    }

}
