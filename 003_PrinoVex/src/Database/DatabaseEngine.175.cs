/*
 * Saves shooter members and member categories through a shared database handle, wrapping each
 * write in LockDb and UnlockDb called with the method's name. SaveMemberCategories asks
 * IsNewerRecord whether the category already exists, then inserts it as a new row or updates it in
 * place. Errors are logged only when FromNetMQ is false, and a failed category save returns a
 * fresh, empty model instead of the caller's object.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {

        public async Task<ShooterDataModel> SaveMember(ShooterDataModel shooterDataModel, bool FromNetMQ = false)
        { 

            IsNewerRecordResponse rResult = new();
            // Only a model with an empty RowGuid enters the locked block, where RecordExists comes
            // out false and a new, empty model is returned; any other model comes back unchanged
            // without touching the database.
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
                    if (FromNetMQ == false)
                        _Log.LogError(ex2, "");
                }
                finally
                {
                    // The finally releases the lock on every exit, including the early return
                    // inside the try.
                    UnlockDb("SaveMember");
                }
                var eResult = shooterDataModel;
                return (eResult);
            }

            return (shooterDataModel);
        }

        public async Task<MemberCategories> SaveMemberCategories(MemberCategories memberCategory, bool FromNetMQ = false)
        {
            // Unique MemberCategories can be (Lidsoort, JaarBegin en JaarEind) or
            // Rangsch, JaarBegin, JaarEind
            IsNewerRecordResponse rResult = await IsNewerRecord(memberCategory, FromNetMQ);

            // An ID of 0 sends the category down the insert path even when IsNewerRecord reports a
            // match, and any leftover ID is cleared to 0 before inserting.
            if (rResult.RecordExists == false || memberCategory.ID == 0)
            {
                memberCategory.ID = 0;

                var _json = Newtonsoft.Json.JsonConvert.SerializeObject(memberCategory);
                _Log.LogInformation("{json}", _json);

                try
                {
                    // Both the insert path and the update path below take the lock and release it
                    // in their finally.
                    await LockDb("SaveMemberCategories");
                    int n = await _database.InsertAsync(memberCategory);
                }
                catch (Exception ex)
                {
                    if (FromNetMQ == false)
                        _Log.LogError(ex, "");

                    // On a failed insert the caller gets an empty MemberCategories, not its own
                    // object.
                    memberCategory = new();
                }
                finally
                {
                    UnlockDb("SaveMemberCategories");
                }
                return (memberCategory);
            }
            else
            {
                try
                {
                    await LockDb("SaveMemberCategories");
                    int result = await _database.UpdateAsync(memberCategory);
                    // The update must touch exactly one row; otherwise RewriteUniqueKey runs while
                    // the lock is still held.
                    if (1 != result)
                    {
                        _Log.LogInformation("Unable to SaveMember to the database.");
                        await RewriteUniqueKey(memberCategory);
                    }
                }
                catch (Exception ex)
                {
                    if (FromNetMQ == false)
                        _Log.LogError(ex, "");
                    memberCategory = new();
                }
                finally
                {
                    UnlockDb("SaveMemberCategories");
                }
                return (memberCategory);
            }
        }

    }
}
