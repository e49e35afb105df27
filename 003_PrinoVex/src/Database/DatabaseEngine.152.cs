/*
 * Loads every stored member, groups them by Lid_NR and handles each group that has more than one
 * row: every row in it is logged, soft-deleted rows get the first free number from
 * GetFreeLidNrsAsync and are saved, and active rows are only noted in a message. The message is
 * logged once after all groups are handled. The input list is returned as passed in.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database;

/// <summary>
///    Database Engine for Betaling en Visomschrijvingen
/// </summary>
public partial class DatabaseEngine : IDisposable
{
    private SQLiteAsyncConnection _database;

    /// <summary>
    ///   Checks the members for duplicate Lid_NR values and gives the deleted duplicates a new Lid_NR
    /// </summary>
    /// <param name="records"></param>
    /// <returns></returns>
    public async Task<List<ShooterDataModel>> CsvString(List<ShooterDataModel> records)
    {
        string message = string.Empty;
        List<ShooterDataModel> lidmaatschap = await _database.Table<ShooterDataModel>().ToListAsync();
        var duplicates = lidmaatschap.GroupBy(i => i.Lid_NR)
            .Where(g => g.Count() > 1)
            .Select(g => (LidNr: g.Key, Count: g.Count())).ToList();
        // Holds one ID per duplicate group and is only used for its count, so it is non-empty
        // exactly when duplicates is.
        List<int> NullIDs = lidmaatschap.GroupBy(i => i.Lid_NR)
            .Where(g => g.Count() > 1)
            .Select(g => g.First().ID).ToList();

        if (NullIDs.Count > 0)
        {
            foreach (var duplicate in duplicates)
            {
                List<ShooterDataModel> members = lidmaatschap.Where(m => m.Lid_NR == duplicate.LidNr).ToList();
                foreach (var record in members)
                {
                    if (_Log.IsEnabled(LogLevel.Information))
                    {
                        _Log.LogInformation("Duplicate memberdata RowGuid: {rowguid}, Lid_NR: {lidnr}, Naam: {naam}",
                            record.RowGuid, record.Lid_NR, record.Naam);
                    }

                    // Only deleted rows are renumbered. For example, if Lid_NR 12 has one active
                    // and one deleted row, the deleted row gets a free number and the active row
                    // keeps 12.
                    if (record.IsDeleted)
                    {
                        int oldLidNr = record.Lid_NR;
                        // The free numbers are fetched again for each deleted row, after the
                        // previous row has been saved.
                        record.Lid_NR = (await GetFreeLidNrsAsync()).First();
                        message += $"Het 'verijderde' lid met naam: {record.Naam} Lid_NR {oldLidNr} is aangepast naar {record.Lid_NR} voor UniqueID: {record.ID}\n";
                        await SaveMember(record, false);
                        await _database.UpdateAsync(record);
                    }
                    else
                    {
                        message += $"Het actieve lid met naam: {record.Naam} Lid_NR {record.Lid_NR} UniqueID: {record.ID}is niet gewijzigd\n";
                    }
                }
            }

            if (_Log.IsEnabled(LogLevel.Information))
            {
                _Log.LogInformation("{message}", message);
            }
        }

        // This line is added after the log call, so it is not part of the logged text.
        message += $"Conversie succeeded {records.Count} records converted.\n";
        return records;
    }
}
