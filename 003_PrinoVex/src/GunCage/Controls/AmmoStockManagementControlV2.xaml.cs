/*
 * Shows ammunition stock for a chosen caliber. Calibers load from the database into the bindable
 * CaliberList. Setting SelectedCaliber calls UpdateAmmunitionStock, which fetches that caliber's
 * categories and rebuilds the grid as a diagonal of stock views, with a transfer control between
 * each neighbouring pair. Collection and grid edits run on the main thread, and database calls are
 * awaited outside it.
 */
using PrinoVex.CustomControls;
using PrinoVex.Enums;
using PrinoVex.Models;
using System.Collections.ObjectModel;
using System.Security;

namespace PrinoVex.GunCage.Controls;

public partial class AmmoStockManagementControlV2 : ContentView
{
    public static readonly BindableProperty CaliberModelProperty = BindableProperty.Create(propertyName: "CaliberList", returnType: typeof(ObservableCollection<CaliberModel>), typeof(AmmoStockManagementControlV2), new ObservableCollection<CaliberModel>(), BindingMode.TwoWay);
    public ObservableCollection<CaliberModel> CaliberList { get => (ObservableCollection<CaliberModel>)GetValue(CaliberModelProperty); set => SetValue(CaliberModelProperty, value); }

    public static readonly BindableProperty SelectedCaliberProperty = BindableProperty.Create(propertyName: "SelectedCaliber", returnType: typeof(CaliberModel), typeof(AmmoStockManagementControlV2), null, BindingMode.TwoWay, propertyChanged: SelectedCaliberPropertyChanged);
    public CaliberModel SelectedCaliber { get => (CaliberModel)GetValue(SelectedCaliberProperty); set => SetValue(SelectedCaliberProperty, value); }



    public AmmoStockManagementControlV2()
    {
        InitializeComponent();
        // Only the combo box binds to this control, so it reads CaliberList and SelectedCaliber
        // while the rest of the control keeps its inherited binding context.
        comboBoxCaliber.BindingContext = this;
    }

    private static async void SelectedCaliberPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // A null selection becomes an empty CaliberModel, so the query still runs with that
        // model's default RowGuid.
        if (bindable is AmmoStockManagementControlV2 ctrl)
            await ctrl.UpdateAmmunitionStock(newValue as CaliberModel ?? new());
    }

    /// <summary>
    /// The list is emptied before the query is awaited, so bound views show an empty list while the
    /// database call runs.
    /// </summary>
    public async Task UpdateCaliberList()
    {
        await MainThread.InvokeOnMainThreadAsync(() => 
        {
            CaliberList.Clear();
        });

        var calibers = await App.Engine.Database.GetCalibersAndSortAsync();
        await MainThread.InvokeOnMainThreadAsync(() => 
        {
            foreach (var caliber in calibers)
                CaliberList.Add(CaliberModel.ToCaliberModel(caliber));
        });
    }

    public async Task UpdateAmmunitionStock(CaliberModel caliberModel)
    {
        // Sorting by StockLevel descending puts the fullest category at the top-left.
        var ammunitionCategories = (await App.Engine.Database.GetAmmunitionCategoriesForCaliber(caliberModel.RowGuid, GlobalDefaults.eFilterAmmunitionStock.all)).OrderByDescending(x => x.StockLevel);

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            GridAmmoMovement.Clear();
            GridAmmoMovement.RowDefinitions.Clear();
            GridAmmoMovement.ColumnDefinitions.Clear();

            // This row plus one per category gives n+1 rows, and the views fill rows 0 to n-1.
            GridAmmoMovement.AddRowDefinition(new RowDefinition { Height = GridLength.Auto });

            var columns = ammunitionCategories.Count() * 2;
            var top = ammunitionCategories.Count();
            for (int i = 0; i < top; i++)
                GridAmmoMovement.AddRowDefinition(new RowDefinition { Height = GridLength.Auto });

            // Adds the gap column before each view after the first, then the view's own column, so
            // with 3 categories there are 5 defined columns and views use columns 0, 2 and 4.
            for (int i = 0; i < ammunitionCategories.Count(); i++)
            {
                if (i > 0)
                    GridAmmoMovement.AddColumnDefinition(new ColumnDefinition { Width = GridLength.Star });
                // columns is twice the category count and i stays below the count, so this column
                // is added on every pass.
                if (i < columns)
                    GridAmmoMovement.AddColumnDefinition(new ColumnDefinition { Width = GridLength.Star });

                var row_view = i;
                // Each view steps one row down and two columns right; with 3 categories the views
                // sit at (row 0, col 0), (1, 2) and (2, 4).
                var col_view = (i * 2);

                GridAmmoMovement.Add(new AmmoStockView()
                {
                    AmmunitionCategory = ammunitionCategories.ElementAt(i),
                }, column: col_view, row: row_view);
            }

            // Starting at 1 pairs each category with the one before it, so fewer than two
            // categories add no transfer control.
            for (int i = 1; i < ammunitionCategories.Count(); i++)
            {
                var sourceData = ammunitionCategories.ElementAt(i - 1);
                var destData = ammunitionCategories.ElementAt(i);

                // The control goes in the gap column between source and destination, on the
                // destination's row; with 3 categories that is (row 1, col 1) and (row 2, col 3).
                GridAmmoMovement.Add(new AmmunitionTransferControl()
                {
                    AmmunitionCategorySource = sourceData,
                    AmmunitionCategoryDestination = destData
                }, column: (i * 2) - 1, row: i);
            }
        });
    }

}
