/*
 * Lets the user view, add, edit and delete type records held in the database, using a list beside
 * a form. Load fills the bound list from the database. Picking a row copies its fields into the
 * entries and checkbox, and points the embedded caliber control at that type and its default
 * caliber. Save builds a record from the form and the bound caliber selection, then clears the
 * form and reloads. Delete and cancel drop the selection and reload.
 */
using System.Collections.ObjectModel;
using PrinoVex.Database.Models;
using PrinoVex.SYTAREX.Models;
using PrinoVex.Settings;
using Syncfusion.Maui.ListView;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexTypesManagementControl : ContentView
{
    /// <summary>
    /// All three properties bind two ways, so the list, the current type and the chosen caliber can
    /// flow back to whatever the XAML binds them to.
    /// </summary>
    public static readonly BindableProperty SytarexTypesModelListProperty = BindableProperty.Create("SytarexTypesList", typeof(ObservableCollection<SytarexTypeModel>), typeof(SytarexTypesManagementControl), new ObservableCollection<SytarexTypeModel>(), BindingMode.TwoWay);
    public static readonly BindableProperty SytarexTypesModelProperty = BindableProperty.Create("SelectedSytarexTypes", typeof(SytarexTypeModel), typeof(SytarexTypesManagementControl), new SytarexTypeModel(), BindingMode.TwoWay);
    public static readonly BindableProperty SytarexCaliberSelectedItemProperty = BindableProperty.Create("SytarexCaliberSelectedItem", typeof(SytarexCaliberModel), typeof(SytarexTypesManagementControl), new SytarexCaliberModel(), BindingMode.TwoWay);

    public SytarexTypesManagementControl()
    {
        InitializeComponent();
        // Loading runs on a background task and is not awaited, so the list may still be empty
        // when the control first appears.
        Task.Run(async () => await Load());
    }

    private async Task Load()
    {
        // The list is emptied in place rather than replaced, so bindings to this same collection
        // see the reload. Records are converted and added one at a time, in the order the database
        // returns them.
        SytarexTypesList.Clear();
        var sytarexTypesList = await App.Engine.Database.GetSytarexTypes();

        foreach (var sytarexTypes in sytarexTypesList)
        {
            SytarexTypesList.Add(await SytarexTypeModel.FromSytarexTypeAsync(sytarexTypes));
        }
    }

    private SytarexTypeModel GetNewSytarexTypes()
    {
        return new SytarexTypeModel();
    }

    public async void listViewSytarexTypes_SelectionChanged(object sender, global::Syncfusion.Maui.ListView.ItemSelectionChangedEventArgs e)
    {
        if (sender is SfListView listView)
        {
            // When the list selection is cleared, SelectedItem is null; a fresh model takes its
            // place so the form is emptied and later reads of SelectedSytarexTypes never hit null.
            SelectedSytarexTypes = listView.SelectedItem as SytarexTypeModel ?? GetNewSytarexTypes();
            EntryDescription.Text = SelectedSytarexTypes.Description;
            EntryName.Text = SelectedSytarexTypes.Name;
            this.SytarexAllCalibersCtrl.SytarexTypeRowGuid = this.SelectedSytarexTypes.RowGuid;
            this.SytarexAllCalibersCtrl.DefaultSytarexCaliberRowGuid = SelectedSytarexTypes.DefaultSytarexCaliber;
            CheckBoxMultipleCalibersAllowed.IsChecked = SelectedSytarexTypes.MultipleCalibersAllowed;
        }
    }

    private async void ButtonSave_Clicked(object sender, EventArgs e)
    {
        // Saving is refused until a default caliber is chosen. The setter below swaps null for a
        // new model, so RowGuid is read here without a null check.
        if (Guid.Empty == this.SytarexCaliberSelectedItem.RowGuid)
        {
            await App.Page.DisplayAlertAsync("Fout", "Er moet een standaard kaliber geselecteerd worden.", "OK");
            return;
        }

        // The record keeps the selected type's RowGuid and takes the caliber from the two-way
        // bound caliber control and the multiple-calibres choice from its checkbox.
        await App.Engine.Database.SaveSytarexTypes(new SytarexTypes() { Description = EntryDescription.Text, Name = EntryName.Text, RowGuid = SelectedSytarexTypes.RowGuid, DefaultSytarexCaliber = SytarexCaliberSelectedItem.RowGuid, MultipleCalibersAllowed = CheckBoxMultipleCalibersAllowed.IsChecked }, false);
        // Clear runs before Load, so the form and the caliber control are reset while the list is
        // refilled. Load is started without being awaited.
        Clear();
        Load();
    }

    private void Clear()
    {
        SelectedSytarexTypes = GetNewSytarexTypes();
        EntryDescription.Text = string.Empty;
        EntryName.Text = string.Empty;
        // The calibre box is emptied and filled again with no default chosen, so the next type can
        // take its calibre.
        SytarexAllCalibersCtrl.DefaultSytarexCaliberRowGuid = Guid.Empty;
        _ = SytarexAllCalibersCtrl.Load();
        CheckBoxMultipleCalibersAllowed.IsChecked = false;
    }

    private async void ButtonDelete_Clicked(object sender, EventArgs e)
    {
        // Deletes by the RowGuid of whatever model is currently selected. Reset then empties the
        // form and reloads the list, so the removed row disappears.
        await App.Engine.Database.DeleteSytarexTypes(SelectedSytarexTypes.RowGuid);
        Reset();
    }

    public SytarexCaliberModel SytarexCaliberSelectedItem
    {
        get { return (SytarexCaliberModel)GetValue(SytarexCaliberSelectedItemProperty); }
        set
        {
            // Null becomes an empty model, so readers such as the save handler always get an
            // object.
            if (value is null)
            {
                value = new SytarexCaliberModel();
            }

            SetValue(SytarexCaliberSelectedItemProperty, value);
        }
    }

    private SytarexTypeModel SelectedSytarexTypes
    {
        get { return (SytarexTypeModel)GetValue(SytarexTypesModelProperty); }
        set
        {
            SetValue(SytarexTypesModelProperty, value);
        }
    }

    /// <summary>
    /// Load fills whichever collection this property holds at the time it runs.
    /// </summary>
    public ObservableCollection<SytarexTypeModel> SytarexTypesList
    {
        get { return (ObservableCollection<SytarexTypeModel>)GetValue(SytarexTypesModelListProperty); }
        set
        {
            SetValue(SytarexTypesModelListProperty, value);
        }
    }

    /// <summary>
    /// Drops the current selection and reloads the list; unlike Clear, the caliber control and
    /// checkbox are left as they are.
    /// </summary>
    private void Reset()
    {
        SelectedSytarexTypes = new SytarexTypeModel();
        EntryDescription.Text = string.Empty;
        EntryName.Text = string.Empty;
        Load();
    }

    private void ButtonCancel_Clicked(object sender, EventArgs e)
    {
        Reset();
    }

    private async void ButtonChangeSYTAREX_Clicked(object sender, EventArgs e)
    {
        // Pushes the settings page onto the navigation stack and leaves this control underneath as
        // it is.
        await App.Page.Navigation.PushAsync(new SettingsSYTAREXPage());
    }
}
