/*
 * Reads wallet history and single weapon rows through the shared SQLite connection, logging any
 * exception and returning an empty list or a blank Weapons object instead of throwing. Weapon
 * lookups skip soft-deleted rows and take the first match.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<List<WalletTransactionHistory>> GetWalletTransactionHistory()
    {
        try
        {
            // Returns every wallet history row unfiltered; _database must already be set.
            return await _database!.Table<WalletTransactionHistory>().ToListAsync();
        }
        catch (Exception e)
        {
            _Log!.LogError(e, "");
            return new List<WalletTransactionHistory>();
        }
    }

    /// <summary>
    /// Get a weapon from database through its barcode or returns empty value if it does not exist.
    /// </summary>
    public async Task<Weapons> GetWeaponByBarcode(string barcode)
    {
        try
        {
            List<Weapons> weapons = await _database!.Table<Weapons>().Where(i => i.Barcode == barcode && !i.IsDeleted).ToListAsync();
            // Duplicate live barcodes are only warned about; the first row is still returned.
            if (weapons.Count > 1)
            {
                _Log!.LogWarning("Multiple weapons found with the same barcode: {barcode}. This should not happen. Returning the first one found.", barcode);
            }
            return weapons.FirstOrDefault() ?? new Weapons();
        }
        catch (Exception e)
        {
            _Log!.LogError(e, "");
            return new Weapons();
        }
    }

    public async Task<Weapons> GetWeaponByGuid(Guid rowGuid)
    {
        try
        {
            List<Weapons> weapons = await _database!.Table<Weapons>().Where(i => i.RowGuid == rowGuid && !i.IsDeleted).ToListAsync();

            // Checking IsEnabled first skips the log call when Information is off; duplicate GUIDs
            // still resolve to the first row.
            if (weapons.Count > 1 && _Log!.IsEnabled(LogLevel.Information))
                _Log!.LogInformation("Duplicate GUID's detected in Weapons database.");

            return weapons.FirstOrDefault() ?? new Weapons();
        }
        catch (Exception e)
        {
            _Log!.LogError(e, "");
            return new Weapons();
        }
    }
}
