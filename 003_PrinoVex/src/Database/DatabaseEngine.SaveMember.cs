/*
 * Saves one member record into the SQLite database, updating it when MemberExists reports it and
 * inserting it otherwise. Records with Lid_NR 0 or an empty RowGuid are returned unsaved with a
 * warning. After a write that changes exactly one row, saves with FromNetMQ false call
 * MemberDataUpdated. Any other row count, or any exception, ends in a log entry and a null result.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SQLite;
using static PrinoVex.Database.DatabaseEngine;
namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    public async Task<ShooterDataModel?> SaveMember(ShooterDataModel? shooterDataModel, bool FromNetMQ)
    {
        try
        {
            if (shooterDataModel == null)
            {
                return null;
            }

            if (shooterDataModel.Lid_NR == 0)
            {
                UnlockDb(nameof(SaveMember));
                _Log.LogWarning(
                    "Received a member with Lid_NR 0; Lid_NR should be > 0. Returning without saving. Name: {name}",
                    shooterDataModel.Naam);
                return shooterDataModel;
            }

            if (shooterDataModel.RowGuid == Guid.Empty)
            {
                UnlockDb(nameof(SaveMember));
                _Log.LogWarning(
                    "Received a member with empty RowGuid; Lid_NR: {lidNr}, Name: {name}. Returning without saving.",
                    shooterDataModel.Lid_NR, shooterDataModel.Naam);
                return shooterDataModel;
            }

            if (await MemberExists(shooterDataModel))
            {
                /// Update member. Can't Guid.parse() unvalidated data on this end. Already a problem earlier in the transmission flow.
                await RewriteUniqueKey(shooterDataModel);
                // UpdateAsync returns the number of rows changed; only 1 counts as success, and
                // any other count falls through to the JSON log and null.
                int updated = await _database.UpdateAsync(shooterDataModel);
                UnlockDb(nameof(SaveMember));
                if (1 == updated)
                {
                    // Records received with FromNetMQ true skip MemberDataUpdated, so only locally
                    // made changes are passed on.
                    if (!FromNetMQ) App.Engine.MessageQueue.MemberDataUpdated(shooterDataModel);
                    return shooterDataModel;
                }
            }
            else
            {
                if (Guid.Empty == shooterDataModel.RowGuid)
                {
                    _Log.LogInformation("(Update) Shooterdata has empty guid; lid_nr: {lid_nr}",
                        shooterDataModel.Lid_NR);
                    UnlockDb(nameof(SaveMember));
                    return shooterDataModel;
                }

                /// New member: it keeps its RowGuid, by which the other stations and tables know it.
                shooterDataModel.Id = 0;
                // Id was set to 0 above, so the insert does not use the incoming Id; LastChange is
                // stamped in UTC only here, so updates keep the caller's value.
                shooterDataModel.LastChange = DateTime.UtcNow;
                int inserted = await _database.InsertAsync(shooterDataModel);
                UnlockDb(nameof(SaveMember));
                if (1 == inserted)
                {
                    if (!FromNetMQ) App.Engine.MessageQueue.MemberDataUpdated(shooterDataModel);
                    return shooterDataModel;
                }
            }

            // Reached only when the update or insert did not change exactly one row.
            if (_Log.IsEnabled(LogLevel.Information))
            {
                _Log.LogInformation("{json}", JsonConvert.SerializeObject(shooterDataModel));
            }

            return null;
        }
        catch (Exception ex)
        {
            if (_Log.IsEnabled(LogLevel.Error))
            {
                _Log.LogError(ex, "");
            }
            // Every exit after the null check calls UnlockDb, and this one keeps a failed write in
            // line with them.
            UnlockDb(nameof(SaveMember));
            return null;
        }
    }
}
