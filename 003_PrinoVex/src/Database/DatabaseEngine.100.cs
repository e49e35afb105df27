/*
 * Looks up a stored shooter record by its Lid_NR and reports in an IsNewerRecordResponse whether
 * one exists.
 */
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable {

    #region Pistoolt schoter logica

        public async Task<IsNewerRecordResponse> IsNewerRecord(ShooterDataModel shooterDataModel)
    {

        ShooterDataModel currentRecord = await GetShooterDataByID(shooterDataModel.Lid_NR);
        // A non-empty RowGuid counts as a found record; isNewerThanRemote is set true in both
        // branches.
        if (currentRecord.RowGuid != Guid.Empty)
        {
            return new() { isNewerThanRemote = true, hasCurrentRecord = true, databaseResult = false };
        }
        else
        {
            return new() { isNewerThanRemote = true, hasCurrentRecord = false };
        }

    }

    #endregion

}
