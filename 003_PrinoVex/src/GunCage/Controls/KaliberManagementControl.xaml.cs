/*
 * Lets the user browse, edit, save and delete calibers kept in the app database. LoadAsync fills
 * CaliberList on a background task with database calibers, sorted and converted to CaliberModel.
 * Picking a list item copies it into SelectedCaliber and the name and description entries. Saving
 * builds a database record from the entries and the selected RowGuid, then reloads the list.
 * Delete and Cancel both end in Reset.
 */
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;

namespace PrinoVex.GunCage.Controls;

public partial class CaliberManagementControl: ContentView
{
    #region Properties

    /// <summary>
    /// Two-way binding lets a parent supply or read back the list instance that the list view
    /// shows.
    /// </summary>
    public static readonly BindableProperty CaliberModelListProperty =
        BindableProperty.Create(
            nameof(CaliberList),
            typeof(ObservableCollection<PrinoVex.Models.CaliberModel>),
            typeof(CaliberManagementControl), new ObservableCollection<PrinoVex.Models.CaliberModel>(),
            BindingMode.TwoWay);

    public static readonly BindableProperty CaliberModelProperty =
        BindableProperty.Create(
            nameof(SelectedCaliber),
            typeof(PrinoVex.Models.CaliberModel),
            typeof(CaliberManagementControl), new PrinoVex.Models.CaliberModel(),
            BindingMode.TwoWay);

    public ObservableCollection<PrinoVex.Models.CaliberModel> CaliberList
    {
        get => (ObservableCollection<PrinoVex.Models.CaliberModel>)GetValue(CaliberModelListProperty);
        set => SetValue(CaliberModelListProperty, value);
    }

    public PrinoVex.Models.CaliberModel SelectedCaliber
    {
        get => (PrinoVex.Models.CaliberModel)GetValue(CaliberModelProperty);
        set => SetValue(CaliberModelProperty, value);
    }

    #endregion Properties

    #region Construction

    public CaliberManagementControl()
    {
        InitializeComponent();

        // Runs on the thread pool without being awaited, so the constructor returns before any
        // calibers are loaded.
        _ = Task.Run(LoadAsync);
    }

    #endregion Construction

    #region Methods

    private async Task LoadAsync()
    {
        // Clearing first keeps repeated loads from adding each caliber twice.
        CaliberList.Clear();
        List<Database.Models.Caliber> dbCaliberList = await App.Engine.Database.GetCalibersAndSortAsync();
        foreach (Database.Models.Caliber dbCaliber in dbCaliberList)
        {
            CaliberList.Add(PrinoVex.Models.CaliberModel.ToCaliberModel(dbCaliber));
        }
    }

    public void Load()
    {
        _ = Task.Run(LoadAsync);
    }

    /// <summary>
    /// Replaces the selection with an empty model, clears both entries and reloads, so the next
    /// save starts from a blank form.
    /// </summary>
    public void Reset()
    {
        SelectedCaliber = new PrinoVex.Models.CaliberModel();
        EntryDescription.Text = string.Empty;
        EntryName.Text = string.Empty;
        Load();
    }

    private static PrinoVex.Models.CaliberModel GetNewCaliber()
    {
        return new PrinoVex.Models.CaliberModel();
    }

    #endregion Methods

    #region Event Control

    private void listViewCaliber_SelectionChanged(object sender, Syncfusion.Maui.ListView.ItemSelectionChangedEventArgs eventArgs)
    {
        if (sender is Syncfusion.Maui.ListView.SfListView listView)
        {
            // When the selection is cleared, SelectedItem is not a CaliberModel, so an empty model
            // is used instead and the lines below read its empty fields rather than null.
            SelectedCaliber = listView.SelectedItem as PrinoVex.Models.CaliberModel ?? GetNewCaliber();
            EntryDescription.Text = SelectedCaliber.Description;
            EntryName.Text = SelectedCaliber.Name;
        }
    }


    private async void ButtonSave_Clicked(object sender, EventArgs eventArgs)
    {
        Database.DatabaseEngine database = App.Engine.Database;
        Database.Models.Caliber ormCaliber = new();
        ormCaliber.Description = EntryDescription.Text;
        ormCaliber.Name = EntryName.Text;
        ormCaliber.RowGuid = SelectedCaliber.RowGuid;
        Database.Models.Caliber dbCaliber = ormCaliber;

        // The stored row with the selected RowGuid supplies the ID, so the save targets that
        // existing record.
        int id = (await App.Engine.Database.GetCaliberByRowGuid(SelectedCaliber.RowGuid)).ID;
        dbCaliber.ID = id;

        _ = await database.SaveCaliber(ormCaliber, false);

        // SelectedCaliber is kept here; only the entry texts are cleared after the list is
        // reloaded.
        Load();
        EntryDescription.Text = string.Empty;
        EntryName.Text = string.Empty;
    }

    private async void ButtonDelete_Clicked(object sender, EventArgs e)
    {
        // Deletion is keyed on the RowGuid of whatever caliber is currently selected.
        await App.Engine.Database.DeleteCaliber(SelectedCaliber.RowGuid);

        Reset();
    }

    private void ButtonCancel_Clicked(object sender, EventArgs e)
    {
        Reset();
    }

    #endregion Event Control
}
