/*
 * Seeds the discipline table from a built-in JSON list of eight disciplines. Each placeholder
 * caliber key in the text is first replaced with the RowGuid of a caliber already stored under a
 * fixed name. The text is then deserialized, and each entry is inserted only if no row with the
 * same Name exists. The caliber rows must be present before InitializeAsync runs. A second run
 * inserts nothing for names already stored and leaves existing rows unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Newtonsoft.Json;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task InitializeAsync()
    {
        // The embedded list holds eight disciplines. DefaultSytarexCaliber values here are
        // placeholders, not real keys; they only become valid after the replacements below. Only
        // Optisch allows multiple calibers.
        var dataToImport = "[{\"Name\":\"KKP\",\"Description\":\"Klein Kaliber Pistool (KKP) wordt verschoten op de 25 meter geweerbaan met een 25 meter Pistool kaart. Totaal worden er 20 schoten gedaan waarbij de 15 hoogste schoten tellen.\",\"DefaultSytarexCaliber\":\"12021188-b4f5-4b19-a346-a36a60a19297\",\"MultipleCalibersAllowed\":false,\"RowGuid\":\"9f153ec8-2d94-427c-ade5-f90fd62055c5\",\"LastChangeDate\":\"2026-02-21T06:51:29.0603235\",\"IsDeleted\":false},{\"Name\":\"GKP\",\"Description\":\"Groot Kaliber Pistool (GKP) wordt verschoten op de 25 meter geweerbaan of de pistoolbaan (9mm non-tox) met een 25 meter Pistool kaart.  Totaal worden er 20 schoten gedaan waarbij de 15 hoogste schoten tellen.\",\"DefaultSytarexCaliber\":\"fb86cb42-316e-4b12-ac27-9871b63b52f2\",\"MultipleCalibersAllowed\":false,\"RowGuid\":\"abd027ef-9caa-4190-9da3-358994551f56\",\"LastChangeDate\":\"2026-02-21T06:47:09.6639022\",\"IsDeleted\":false},{\"Name\":\"KKG\",\"Description\":\"Klein Kaliber Geweer (KKG) wordt verschoten op de 100 meter geweerbaan met een woerden kaart. Totaal worden er 20 schoten gedaan waarbij de 15 hoogste schoten tellen.\",\"DefaultSytarexCaliber\":\"12021188-b4f5-4b19-a346-a36a60a19297\",\"MultipleCalibersAllowed\":false,\"RowGuid\":\"db8eb2c2-b4b7-4f5e-adf4-d6afa6a46590\",\"LastChangeDate\":\"2026-02-21T06:47:09.6756089\",\"IsDeleted\":false},{\"Name\":\"GKG\",\"Description\":\"Groot Kaliber Geweer (GKG) wordt verschoten op de 100 meter geweerbaan met een woerden kaart. Totaal worden er 20 schoten gedaan waarbij de 15 hoogste schoten tellen.\",\"DefaultSytarexCaliber\":\"90c2bd10-5c41-4b61-99c1-9e140c0ff54e\",\"MultipleCalibersAllowed\":false,\"RowGuid\":\"df4bd18c-9943-436c-826e-2ff6578d39ec\",\"LastChangeDate\":\"2026-02-21T06:47:09.6853705\",\"IsDeleted\":false},{\"Name\":\"30M1\",\"Description\":\"30M1 wordt verschoten op de 100 meter geweerbaan met een woerden kaart. Totaal worden er 20 schoten gedaan waarbij de 15 hoogste schoten tellen.\",\"DefaultSytarexCaliber\":\"bdc5185b-c8a9-43e8-a7b3-d5293fea279a\",\"MultipleCalibersAllowed\":false,\"RowGuid\":\"b43062d0-e295-41ee-8812-ebe5ebb2d3fa\",\"LastChangeDate\":\"2026-02-21T06:47:09.6948799\",\"IsDeleted\":false},{\"Name\":\"VetG\",\"Description\":\"Veteranen geweer wordt verschoten op de 100 meter geweerbaan met een woerden kaart. Totaal worden er 20 schoten gedaan waarbij de 15 hoogste schoten tellen.\",\"DefaultSytarexCaliber\":\"90c2bd10-5c41-4b61-99c1-9e140c0ff54e\",\"MultipleCalibersAllowed\":false,\"RowGuid\":\"087ee37e-d298-4602-9951-fbbbd154d387\",\"LastChangeDate\":\"2026-02-21T06:47:09.7043448\",\"IsDeleted\":false},{\"Name\":\"Optisch\",\"Description\":\"Optisch wordt verschoten op de 100 meter geweerbaan met een PG50 kaart. Totaal worden er 20 schoten gedaan waarbij alle 15 schoten tellen.\",\"DefaultSytarexCaliber\":\"90c2bd10-5c41-4b61-99c1-9e140c0ff54e\",\"MultipleCalibersAllowed\":true,\"RowGuid\":\"e646ab27-4d87-48d4-90cd-519e525baeae\",\"LastChangeDate\":\"2026-02-21T06:47:09.7146986\",\"IsDeleted\":false},{\"Name\":\"HWPR/HWG 13 schoten\",\"Description\":\"Historische wapens worden verschoten op de 100 meter geweerbaan met een Woerden kaart. Totaal worden er 13 schoten gedaan waarbij alle 10 schoten tellen.\",\"DefaultSytarexCaliber\":\"15e264ae-55ca-414b-9b03-d4afaf1a3179\",\"MultipleCalibersAllowed\":false,\"RowGuid\":\"9ebd89ae-5327-4cb6-9ac0-e5dee8cebf60\",\"LastChangeDate\":\"2026-02-21T06:51:39.2593219\",\"IsDeleted\":false}]";
        // The name match is exact, so a stored caliber spelled or cased differently is not found.
        // This first lookup serves the placeholder that both KKP and KKG use.
        var caliber = await _database.Table<Models.Caliber>().Where(i => i.Name == ".22 LR").FirstOrDefaultAsync();
        // Each placeholder GUID in the JSON is swapped for the RowGuid of the caliber already
        // stored under that name, so DefaultSytarexCaliber points at an existing record. Replace
        // changes every occurrence, so several disciplines sharing one placeholder all get the
        // same caliber. If no caliber has the name, FirstOrDefaultAsync yields null and reading
        // RowGuid throws, so the caliber table must be filled before this runs.
        dataToImport = dataToImport.Replace("12021188-b4f5-4b19-a346-a36a60a19297", caliber.RowGuid.ToString());
        // Every placeholder is a distinct string, so the order of these lookup-and-replace pairs
        // does not change the result. Each pair only needs its own named caliber to exist.
        caliber = await _database.Table<Models.Caliber>().Where(i => i.Name == "9 mm").FirstOrDefaultAsync();
        dataToImport = dataToImport.Replace("fb86cb42-316e-4b12-ac27-9871b63b52f2", caliber.RowGuid.ToString());
        // This placeholder covers GKG, VetG and Optisch.
        caliber = await _database.Table<Models.Caliber>().Where(i => i.Name == ".223 Rem").FirstOrDefaultAsync();
        dataToImport = dataToImport.Replace("90c2bd10-5c41-4b61-99c1-9e140c0ff54e",caliber.RowGuid.ToString());
        // This second lookup uses the same name as the one above and serves a different
        // placeholder, used only by 30M1. So 30M1 ends up with the same caliber key as the three
        // disciplines before it.
        caliber = await _database.Table<Models.Caliber>().Where(i => i.Name == ".223 Rem").FirstOrDefaultAsync();
        dataToImport = dataToImport.Replace("bdc5185b-c8a9-43e8-a7b3-d5293fea279a",caliber.RowGuid.ToString());
        // This last replacement covers the historical-weapons entry.
        caliber = await _database.Table<Models.Caliber>().Where(i => i.Name == "45-70 GOVT").FirstOrDefaultAsync();
        dataToImport = dataToImport.Replace("15e264ae-55ca-414b-9b03-d4afaf1a3179", caliber.RowGuid.ToString());
        // DeserializeObject returns null for a JSON "null" literal, and the fallback turns that
        // into an empty list so the loop simply does nothing. Text that is not valid JSON throws
        // instead.
        List<SytarexTypes>? sytarexTypes = JsonConvert.DeserializeObject<List<SytarexTypes>>(dataToImport) ?? [];
        // Each entry is checked and inserted on its own. If an insert fails partway through, the
        // entries before it stay stored.
        foreach (var item in sytarexTypes)
        {
        // Only Name decides whether a row already exists; RowGuid is not compared. A stored
        // discipline that was renamed is therefore added again under the seed name, and a row with
        // a seed name is never updated from this data.
        var existing = await _database.Table<SytarexTypes>().Where(i => i.Name == item.Name).FirstOrDefaultAsync();
        if (existing == null)
        {
            // The item is inserted with the caliber key that the replacements above resolved, so
            // DefaultSytarexCaliber points at a caliber row present at seeding time.
            await _database.InsertAsync(item);
        }
        }
    }
}
