/*
 * Stores and reads pistol magazines, carriers and ammunition categories through the SQLite
 * connection in _database. Save methods check their input, then insert a row and return a success
 * flag. Reads always drop soft-deleted rows and narrow by caliber row guid, and some also narrow
 * by active or for-sale flags. Failures are caught, logged through _Log, and come back as false or
 * an empty list instead of an exception.
 */
using PrinoVex.Database.Models;
using PrinoVex.Enums;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database;


public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Returns false without touching the database when there is no connection, the model is null
    /// or its caliber guid is empty, so every stored magazine is tied to a caliber.
    /// </summary>
    public async Task<bool> SavePistolHandgunMagazine(PistolHandgunMagazine model)
    {
        try
        {
            if (_database is null) return false;
            if (model is  null) return false;
            if (model.CaliberRowGuid == Guid.Empty) return false;

            await _database.InsertAsync(model);
            return true;
        }
        catch(Exception ex)
        {
            _Log.LogError(ex, "");
            return false;
        }
    }

    public async Task<List<PistolHandgunMagazine>> GetPistolHandgunMagazines(Guid? CaliberRowGuid = default, bool includeInactive = false)
        => await _GetPistolHandgunCarrierOrMagazines<PistolHandgunMagazine>(CaliberRowGuid, includeInactive);

    /// <summary>
    /// Shared reader for magazines and carriers; the TableBaseNew constraint supplies the
    /// IsDeleted, CaliberRowGuid and IsActive members the filters use.
    /// </summary>
    private async Task<List<T>> _GetPistolHandgunCarrierOrMagazines<T>(Guid? CaliberRowGuid, bool includeInactive) where T : TableBaseNew, new()
    {
        try
        {
            // With no caliber given, every non-deleted row of any caliber is returned, active or
            // not, because includeInactive is not consulted on this path.
            if (CaliberRowGuid is null) return await _database.Table<T>().Where(i => !i.IsDeleted).ToListAsync();
            // An empty guid is rejected rather than read as "all"; the catch below turns this into
            // a log entry and an empty list.
            if (CaliberRowGuid == Guid.Empty) throw new JackRussellException(PrinoVexStrings.StringResources.CuratedFilterErrorEmpty);
            return await _database.Table<T>().Where(i => !i.IsDeleted && i.CaliberRowGuid == CaliberRowGuid && (includeInactive || i.IsActive)).ToListAsync();
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
            return [];
        }
    }

    public async Task<bool> SavePistolHandgunCarrier(PistolHandgunCarrier model)
    {
        try
        {
            if (_database is null) return false;
            if (model is null) return false;
            if (model.CaliberRowGuid == Guid.Empty) return false;

            await _database.InsertAsync(model);
            return true;
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
            return false;
        }
    }

    public async Task<List<PistolHandgunCarrier>> GetPistolHandgunCarriers(Guid? CaliberRowGuid = default, bool includeInactive = false)
        => await _GetPistolHandgunCarrierOrMagazines<PistolHandgunCarrier>(CaliberRowGuid, includeInactive);

    /// <summary>
    /// Spans every caliber; only the soft-delete flag filters here.
    /// </summary>
    public async Task<List<AmmunitionCategories>> GetAllAmmunitionCategories()
    {
        try
        {
            return await _database.Table<AmmunitionCategories>().Where(i => !i.IsDeleted).ToListAsync();
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
            return [];
        }
    }

    public async Task<List<AmmunitionCategories>> GetCaliberAmmunitionCategoriesForSale(Guid caliberRowGuid, GlobalDefaults.eFilterAmmunitionStock filterAmmunitionStock)
    {
        try
        {
            switch (filterAmmunitionStock)
            {
                // Any filter value other than All or NotForSale lands here and keeps only rows
                // marked for sale; a category with IsForSale false shows under All and NotForSale
                // but not here.
                default:
                    return await _database.Table<AmmunitionCategories>().Where(i => !i.IsDeleted && i.CaliberRowGuid == caliberRowGuid && i.IsForSale).ToListAsync();
                
                case GlobalDefaults.eFilterAmmunitionStock.All:
                    return await _database.Table<AmmunitionCategories>().Where(i => !i.IsDeleted && i.CaliberRowGuid == caliberRowGuid).ToListAsync();

                case GlobalDefaults.eFilterAmmunitionStock.NotForSale:
                    return await _database.Table<AmmunitionCategories>().Where(i => !i.IsDeleted && i.CaliberRowGuid == caliberRowGuid && !i.IsForSale).ToListAsync();
            }
        }
        catch(Exception ex)
        {
            _Log.LogError(ex, "");
            return [];
        }
    }

    public async Task<List<AmmunitionCategories>> XGetPistolHandgunCaliberAmmunitionCategories(Guid CaliberRowGuid, GlobalDefaults.eFilterAmmunitionStock filterAmmunitionStock)
    {
        try
        {
            switch(filterAmmunitionStock)
            {
                // There is no NotForSale case, so that value also falls through to this
                // for-sale-only query.
                default:
                    return await _database.Table<AmmunitionCategories>().Where(i => !i.IsDeleted && i.CaliberRowGuid == CaliberRowGuid && i.IsForSale).ToListAsync();

                case GlobalDefaults.eFilterAmmunitionStock.All:
                    return await _database.Table<AmmunitionCategories>().Where(i => !i.IsDeleted && i.CaliberRowGuid == CaliberRowGuid).ToListAsync();
            }
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
            return [];
        }
    }
}
