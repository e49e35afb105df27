/*
 * Two maintenance routines on the shared SQLite connection `_database` work on whether a
 * SytarexTypes row allows multiple calibers. CorrectCaliber sets that flag for every type by a
 * case-insensitive name match and saves the list in one batch. CorrectCardTypeCaliber pairs every
 * already-flagged type with every SytarexResults row and runs a Caliber lookup for each pair. Each
 * routine returns true once past its emptiness check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Recomputes MultipleCalibersAllowed for every SytarexTypes row from its name alone, and returns
    /// false without writing anything when the table is empty.
    /// </summary>
    public async Task<bool> CorrectCaliber()
    {
        int totalResults = await _database.Table<SytarexTypes>().CountAsync();
        if (totalResults <= 0)
        {
            return false;
        }
        
                
        List<SytarexTypes> sytarexTypes = await _database.Table<SytarexTypes>().ToListAsync();
        foreach (var sytarexType in sytarexTypes)
        {
            // The flag is reset before the name test, so a type whose name lacks the match loses
            // the flag. For example, "kkp" in any case ends true and any other name ends false.
            sytarexType.MultipleCalibersAllowed = false;
            
            if (sytarexType.Name.Contains("KKP", StringComparison.OrdinalIgnoreCase)) 
            {
                sytarexType.MultipleCalibersAllowed = true;
            }
        }

        // One UpdateAllAsync call writes the whole list after the loop, so rows are persisted only
        // once every flag has been set.
        await _database.UpdateAllAsync(sytarexTypes);
        return true;
    }
    
    public async Task<bool> CorrectCardTypeCaliber()
    {
        // It returns false only when SytarexResults is empty.
        int totalResults = await _database.Table<SytarexResults>().CountAsync();
        if (totalResults <= 0)
        {
            return false;
        }

        // Only flagged types are loaded, so the outer loop runs zero times if none are set. Work
        // grows as flagged types times results: for example, 3 types and 40 results give 120
        // Caliber queries.
        List<SytarexTypes> teamsTypes = await _database.Table<SytarexTypes>().Where(t => t.MultipleCalibersAllowed).ToListAsync();
        List<SytarexResults> getResult = await _database.Table<SytarexResults>().ToListAsync();
        foreach (SytarexTypes sytarexType in teamsTypes)
        {
            foreach (SytarexResults result in getResult)
            {
                sytarexType.MultipleCalibersAllowed = false;
                Guid caliberRowGuid = Guid.Empty;
                List<Caliber> getCaliber;
                if (sytarexType.Name.Contains("KKP", StringComparison.OrdinalIgnoreCase))
                {
                    getCaliber = await _database.Table<Caliber>().Where(t => t.RowGuid == caliberRowGuid).ToListAsync();
                }
                else
                {
                    getCaliber = await _database.Table<Caliber>().Where(t => t.IccresultRowGuid == result.RowGuid).ToListAsync();
                }

                // A missing match falls back to a new Caliber, so FirstOrDefault on an empty list
                // never leaves a null to dereference.
                caliberRowGuid = (getCaliber.FirstOrDefault() ?? new Caliber()).RowGuid;
            }
        }
        
        return true;
    }
}
