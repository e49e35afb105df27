/*
 * Shows one AmmoStockActionsControl per caliber in a single-column grid. The constructor loads
 * calibers by blocking on the database query, then starts a background task that fills the grid on
 * the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Syncfusion.Maui.Buttons;

namespace PrinoVex.GunCage.Controls;

public partial class AmmoStockManagementControl : ContentView
{
  private readonly List<Caliber> _Calibers;

  public AmmoStockManagementControl()
  {
    // Loaded before the grid build starts, since BuildGridAmmoStock reads _Calibers.
    _Calibers = getCalibers();
    InitializeComponent();

    // Not awaited, so the constructor returns before the grid is filled.
    Task.Run(async () => await BuildGridAmmoStock());
  }

  private List<Caliber> getCalibers()
  {
    var ret = new List<Caliber>();

    // Wait blocks until the query finishes, and rethrows any query failure wrapped in an
    // AggregateException.
    Task.Run(async () =>
    {
      var calibers = await App.Engine.Database.GetCalibersAndSortAsync();
      // Sorted by Name here, whatever order the database returns.
      ret = calibers.OrderBy(caliber => caliber.Name).ToList();
    }).Wait();

    return ret;
  }

  private async Task BuildGridAmmoStock()
  {
    await MainThread.InvokeOnMainThreadAsync(() =>
    {
      // Clearing children and definitions lets a rebuild start from an empty grid.
      GridAmmoStock.Clear();
      GridAmmoStock.RowDefinitions.Clear();
      GridAmmoStock.ColumnDefinitions.Clear();

      for (int i = 0; i < 1; i++)
        GridAmmoStock.AddColumnDefinition(new ColumnDefinition() { Width = GridLength.Star });

      int calibersCount = _Calibers.Count();
      for (int row = 0; row < calibersCount; row++)
        GridAmmoStock.AddRowDefinition(new RowDefinition() { Height = GridLength.Auto });

      for (int calNo = 0; calNo < calibersCount; calNo++)
      {
        var fireArmUsage = new AmmoStockActionsControl
        {
          Caliber = _Calibers.ElementAt(calNo)
        };

        // Each control goes in column 0, row calNo; an empty caliber list leaves the grid empty.
        GridAmmoStock.Add(fireArmUsage, 0, calNo);
      }
    });
  }
}
