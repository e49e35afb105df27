/*
 * Seeds database tables from bundled default JSON text, fetched by type name through
 * DefaultHelpers. ReadMapJsonFileAsync handles either a single model type or a list of MapData.
 * ReadDefaultJsonFileAsync picks a branch by the type's name and handles GeneralFilter, Target,
 * SytarexResults and SytarexTypes. Both return without writing when the JSON text is empty, and
 * both insert through the shared _conn connection one row at a time. The SYTAREX branches read the
 * Country_ID setting from _settingsCache after LoadSetting has put it there.
 */
#nullable enable
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Newtonsoft.Json;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    public async Task ReadMapJsonFileAsync<T>(float width = 0, float height = 0) where T : new()
    {
        var json = DefaultHelpers.Current.GetDefaultJson(typeof(T).Name);
        if (json.Length == 0) return;

        // The message goes out before deserializing, so it is sent even when nothing ends up
        // inserted.
        DatabaseHelpers.Current.SendMessage($"JSON {typeof(T).Name} gevuld");

        // A null result from deserializing matches neither case, so nothing is written.
        switch (JsonConvert.DeserializeObject<T>(json))
        {
            // When T is List<MapData>, each element becomes its own row; any other T is stored as
            // one row in the branch below.
            case List<MapData> lst:
                foreach (var mapData in lst)
                {
                    // Only the four known ElementsTypes carry over as their int value; any other
                    // current setting stores Normaal.
                    mapData.ElementType = DefaultHelpers.Current.ElementType switch
                    {
                        DefaultHelpers.ElementsTypes.Small => (int)DefaultHelpers.ElementsTypes.Small,
                        DefaultHelpers.ElementsTypes.Normaal => (int)DefaultHelpers.ElementsTypes.Normaal,
                        DefaultHelpers.ElementsTypes.Puntjesgrijs => (int)DefaultHelpers.ElementsTypes.Puntjesgrijs,
                        DefaultHelpers.ElementsTypes.Draadjesgrijs => (int)DefaultHelpers.ElementsTypes.Draadjesgrijs,
                        _ => (int)DefaultHelpers.ElementsTypes.Normaal
                    };

                    // A width or height of 0 or less keeps the size read from the JSON; a positive
                    // value overwrites it on every map entry.
                    if (width > 0) mapData.Width = width;
                    if (height > 0) mapData.Height = height;

                    await _conn.InsertAsync(mapData);
                }

                break;

            case T res:
                await _conn.InsertAsync(res); // Save to Database
                break;
        }
    }

/// <summary>
/// Read JSON data file and store results to Database.
/// </summary>
    public async Task ReadDefaultJsonFileAsync<T>() where T : new()
    {
        // Type names other than the four handled here fall through without doing anything.
        switch (typeof(T).Name)
        {
            case nameof(GeneralFilter):
            {
                var filterJson = DefaultHelpers.Current.GetDefaultJson(nameof(GeneralFilter));
                if (filterJson.Length == 0) return;

                switch (JsonConvert.DeserializeObject<List<GeneralFilter>>(filterJson))
                {
                    case List<GeneralFilter> lst:

                        // Each filter is inserted with no lookup for an existing row.
                        foreach (var item in lst)
                            await _conn.InsertAsync(item);
                        break;
                }
            }
                break;

            case nameof(Target):
            {
                var targetJson = DefaultHelpers.Current.GetDefaultJson(nameof(Target));
                if (targetJson.Length == 0) break;

                switch (JsonConvert.DeserializeObject<List<Target>>(targetJson))
                {
                    case List<Target> result:
                    {
                        // The SYTAREX card target may already exist because the SYTAREX setup inserts it
                        // itself, so the default copy is skipped to avoid a second one.
                        var count = await _conn.Table<Target>().Where(x => x.TargetName == "SYTAREX competitiekaart").CountAsync();
                        foreach (var target in result)
                        {
                            if (target.TargetName == "SYTAREX competitiekaart" && count != 0) continue; // Eerste is zelf toegevoegd - Deze mag niet

                            // A target is skipped when a row with its barcode already exists, so
                            // the default list adds only missing barcodes. The SYTAREX count is
                            // taken once before the loop, so inserts made here do not change it.
                            var targetRows = await _conn.Table<Target>().Where(x => x.Barcode == target.Barcode).CountAsync();
                            if (targetRows > 0) continue;

                            await _conn.InsertAsync(target);
                        }
                    }
                        break;
                }
            }
                break;

            case nameof(SytarexResults):
            {
                var sytarexJsonResult = DefaultHelpers.Current.GetDefaultJson(nameof(SytarexResults));
                if (sytarexJsonResult.Length == 0) break;

                switch (JsonConvert.DeserializeObject<List<SytarexResults>>(sytarexJsonResult))
                {
                    case List<SytarexResults> lst:
                    {
                        // Country_ID is loaded into _settingsCache once before the loop, and every
                        // result gets that same country id before SaveSytarexResults stores it.
                        await LoadSetting("Country_ID");
                        foreach (var sytarexCard in lst)
                        {
                            sytarexCard.Country_ID = _settingsCache["Country_ID"].ValueInt;
                            await SaveSytarexResults(sytarexCard);
                        }
                    }
                        break;
                }
            }
                break;

            case nameof(SytarexTypes):
            {
                var sytarexJsonTypes = DefaultHelpers.Current.GetDefaultJson(nameof(SytarexTypes));
                if (sytarexJsonTypes.Length == 0) break;

                switch (JsonConvert.DeserializeObject<List<SytarexTypes>>(sytarexJsonTypes))
                {
                    case List<SytarexTypes> lst:

                        foreach (var type in lst)
                            await SaveSytarexTypes(type);
                        break;
                }

                // This reloads Country_ID after the types are stored, because the SYTAREX setup
                // filters the types by this setting next.
                await LoadSetting("Country_ID");
            }
                break;
        }
    }
}
