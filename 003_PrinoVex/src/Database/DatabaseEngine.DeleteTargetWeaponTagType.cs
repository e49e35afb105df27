/*
 * Soft-deletes targets, weapons and user tag types: each record is loaded by guid, flagged
 * IsDeleted and saved back, so the row stays stored. Only the weapon path checks what the save
 * reported.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        
        public async Task<bool> DeleteTarget(Guid rowGuid)
        {
            var item = await GetTargetByGuid(rowGuid);
            
            // An empty RowGuid means no record was found; that case and a protected target both go
            // to the else branch.
            if (item.RowGuid != Guid.Empty && !item.IsProtected)
            {
                item.IsDeleted = true; //Don't physicaly delete, just the IsDeleted flag
            }
            else
            {
                //Attempt to delete a protected target, nothing to do
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                // The doubled braces leave a literal {row_guid} placeholder, which the logger
                // fills with rowGuid.
                this._Log.LogError($"Attempt to delete a protected target. Target RowGuid: {{row_guid}}", rowGuid);
                return false;
            }

            var result = await SaveTarget(item, false);

            // True is returned whatever SaveTarget reported.
            return true;
        }

        public async Task<bool> DeleteWeapon(Guid rowGuid)
        {
            var item = await GetWeaponByGuid(rowGuid);
            
            if (item.RowGuid != Guid.Empty)
            {
                item.IsDeleted = true; //Don't physicaly delete, just the IsDeleted flag
            }
            else
            {
                return false;
            }

            var result = await SaveWeapon(item, false);

            // Any save status other than updated counts as failure.
            return result.Status == SaveWeaponResponse.eSaveStatus.updated;
        } 
        
        public async Task<bool> DeleteUserTagType(UserTagTypes userTagTypes)
        {
            try
            {
                // Any exception from loading or saving is logged and turned into false.
                var item = await GetUserTagTypeByGuid(userTagTypes.RowGuid);

                item.IsDeleted = true; //Don't physicaly delete, just the IsDeleted flag

                var result = await SaveUserTagTypes(item, false);

                return true;
            }
            catch (Exception ex)
            {
                this._Log.LogError(ex, "");
                return false;
            }
        }
    }
    
}
