using PrinoVex.Database.Models;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Helpers;
using PrinoVex.Printers;
using PrinoVex.Services;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;


#if WINDOWS
using PrinoVex.Platforms.Windows.Printers;
#endif

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        private bool Disposed;

        public Dictionary<int, ShooterDataModel> ShooterDatabaseList { get; private set; }

        public async Task GetShootersAsync()
        {
            string message = "Fout bij ophalen van schietdata uit de database:\n";

            try
            {
                DateTime date = new DateTime(DateTime.Parse($"01-01-{Global.SelectedSeason}").Year, 12, 31);

                var data = await SelectDataFromShooterDataAsync(new List<ShooterData>()
                {
                    ShooterData.Lid_ID,
                    ShooterData.DatumVerlengd,
                    ShooterData.Lid_NR

                }, ShooterData.DatumVerlengd, date);

                List<int> duplicateIDs = data.GroupBy(x => x.LID_NR)
                    .Where(g => g.Count() > 1)
                    .Select(g => g.Key)
                    .ToList();

                var duplicates = data.GroupBy(x => x.LID_NR)
                    .Where(g => g.Count() > 1)
                    .Select(g => new { LidNr = g.Key, Count = g.Count() })
                    .ToList();

                if (duplicateIDs.Any())
                {
                    message = message + "Er zijn leden gedetecteerd met een zelfde Lid_NR.\n";

                    foreach (var duplicate in duplicates)
                    {
                        bool first = true;
                        foreach (ShooterDataModel item in data.Where(x => x.LID_NR == duplicate.LidNr).OrderBy(x => x.Id).ToList())
                        {
                            if (first)
                                message = message + $"Schutter: {item.LidNummer}, {item.FullName}, {item.Age} jaar, Categorie: ({item.ShootCategory?.Category})\n";

                            first = false;
                        }
                    }

                    _Log?.LogInformation("{message}\r\nDuplicate memberdata found for Lid_NR: {members}", message, string.Join(", ", duplicateIDs));

                    MainThread.InvokeOnMainThreadAsync(async () =>
                        await App.Current.MainPage.DisplayAlert("Meldingen", message, "Sluiten")).Forget();
                }

                await ReadCategoryCollectionData();
                await ReadSportClassCollectionData();
                await ReadShootClassCollectionData();

                List<int> nonExistent = new List<int>();
                foreach (ShooterDataModel item in data.OrderBy(x => x.Id))
                {
                    if (App.CategoryCollection.FirstOrDefault(x => x.Id == item.CategoryID) == null
                        || App.SportClassCollection.FirstOrDefault(x => x.Id == item.SportClassID) == null
                        || App.ShootClassCollection.FirstOrDefault(x => x.Id == item.ShootClassID) == null)
                            nonExistent.Add(item.Id);

                    if (!ShooterDatabaseList.ContainsKey(item.Id))
                        ShooterDatabaseList.Add(item.Id, item);
                }

                if (nonExistent.Count > 0)
                {
                    string list = String.Join(Environment.NewLine, nonExistent.ToList());

                    _Log?.LogInformation("{message}\r\nUnknown categories for shooters: TID: {list}", message, list);

                    MainThread.InvokeOnMainThreadAsync(async () =>
                        await App.Current.MainPage.DisplayAlert(
                            "Data kloppen niet",
                            $"Er zijn een of meerdere schutters met ongeldige gegevens!\n\nDe datum verlengd, de categorie en/of het schiet klassen zijn ongeldig.\n\nTe verbeteren TID-Nummers: {list}",
                            "Sluiten")).Forget();

                    App.OfflineMode = true;
                }
            }
            catch (Exception ex)
            {
                _Log?.LogError(ex, "{logmessage}\r\nFailed to read shooter data.", message);

                message = message + $"In {ex.StackTrace}\n a{ex.Message}\n\n{ex.InnerException}";
                MainThread.InvokeOnMainThreadAsync(async () =>
                    await App.Current.MainPage.DisplayAlert("Fout", message, "OK")).Forget();
            }
        }
    }
}
