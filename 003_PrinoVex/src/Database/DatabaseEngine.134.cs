using PrinoVex.Services;
using PrinoVex.Database.Models;
using PrinoVex.Platforms.Windows.Printers;
using Color = Microsoft.Maui.Graphics.Color;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Sets Registered_For_SYTAREX to true for each member with a sales history change in the current
    /// calendar year. A flag that is already true stays true, since no member is ever cleared.
    /// Every member is saved, even if unchanged.
    /// </summary>
    private async Task GetCustomerIDShooter() //Shooter
    {
        var list = await _database.Table<ShooterDataModel>().ToListAsync();
        foreach (ShooterDataModel item in list)
        {
            var histories = await _database.Table<SalesDataHistory>().Where(history => history.ShooterNumber == item.Employee).ToListAsync();
            foreach (var history in histories)
            {
                // One matching history is enough. The year comes from the local clock.
                if (history.LastChangeDate.Year == DateTime.Now.Year)
                {
                    item.Registered_For_SYTAREX = true;
                }
            }

            await SaveShooterAsync(item);
        }
    }

    private async Task RefreshShooters() //Shooter
    {
        // Ordered by Lid_NR so saves run in membership-number order.
        var list = await _database.Table<ShooterDataModel>().OrderBy(i => i.Lid_NR).ToListAsync();
        foreach (ShooterDataModel shooter in list)
        {
            await SaveShooterAsync(shooter);
        }
    }
}
