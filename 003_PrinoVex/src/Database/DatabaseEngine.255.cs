using PrinoVex.Database.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<bool> UpgradeFrom0_0_0_30()
    {
        try
        {
            var settingLiveTrainingEnabled = await _database.Table<Setting>().Where(t => t.Key == "sync_TrainingLiveEnabled").FirstOrDefaultAsync();
            // If the setting row is missing, this dereference throws and the empty catch ends the
            // step.
            bool TrainingLiveEnabled = settingLiveTrainingEnabled.Value == "1";
            bool approved = false;

            if (TrainingLiveEnabled)
            {
                // The alert must run on the main thread, and awaiting it ensures approved is set
                // before it is checked.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    approved = await Application.Current!.Windows[0].Page!.DisplayAlert("Doelen bijwerken", "Wilt u de instellingen van de doelen bijwerken?", "Ja", "Nee");
                });
            }

            if (TrainingLiveEnabled && approved)
            {
                var targetTypes = await _database.Table<Target>().ToListAsync();

                foreach (var target in targetTypes)
                {
                    if (target.TargetType == TargetType.BBgroot)
                    {
                        target.PlaatsControle = 28;
                        target.PlaatsScoringPrimair = 28;
                    }
                    else if (target.TargetType == TargetType.BBklein)
                    {
                        target.PlaatsControle = 28;
                        target.PlaatsScoringPrimair = 28;
                    }

                    // Every target is written back, including types not changed above.
                    await _database.UpdateAsync(target);
                }
            }
        }
        catch
        {
        }

        // Reached even after a caught exception, so this step always reports success.
        return true;
    }

    public async Task<bool> UpgradeFrom0_0_0_31()
    {
        return await UpgradeFrom0_0_0_30();
    }

    public async Task<bool> UpgradeFrom0_0_0_32()
    {
        // An already existing table yields false rather than an error.
        return await _database.CreateTableAsync<ShooterDataModel>() == CreateTableResult.Created;
    }
}
