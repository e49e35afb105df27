using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {

        public async Task<ShooterDataModel> SaveMember(ShooterDataModel shooterDataModel, bool FromNetMQ = false)
        { 

            IsNewerRecordResponse rResult = new();
            // Only records without a RowGuid go through the locked path; others are returned
            // unchanged.
            if (shooterDataModel.RowGuid == Guid.Empty)
            {
                try
                {
                    await LockDb("SaveMember");

                    rResult.RecordExists = (shooterDataModel.RowGuid != Guid.Empty);
                    if (rResult?.RecordExists == false)
                    {
                        _Log.LogInformation("Unable to SaveMember to the database.");

                        ShooterDataModel gqResponse = new();
                        return (gqResponse);
                    }
                }
                catch (Exception ex2)
                {
                    // Errors from changes that arrived from another node are not logged; the save
                    // still ends normally.
                    if (FromNetMQ == false)
                        _Log.LogError(ex2, "");
                }
                finally
                {
                    UnlockDb("SaveMember");
                }
                var eResult = shooterDataModel;
                return (eResult);
            }

            return (shooterDataModel);
        }

    }
}
