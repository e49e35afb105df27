/*
 * Stores a member record in the local database under a database lock, choosing between inserting
 * the incoming record and returning the row already stored. A record with an empty RowGuid is
 * returned untouched. Otherwise IsNewerRecord decides: a newer incoming record has its ID cleared
 * and is inserted, while in the other case the stored row is looked up. A successful insert or a
 * found row is published through MemberDataUpdated. An exception is logged and yields null.
 */
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<ShooterDataModel?> SaveMember(ShooterDataModel shooterDataModel, bool FromNetMQ = false)
        {
            if(shooterDataModel.ID != 0)
            {
                // this can never happen!
                _Log.LogInformation("SaveMember(). Received a member with a DB ID whereas expected 0!");
                if(_Log.IsEnabled(LogLevel.Information))
                {
                    Debugger.Break();
                }
            }

            // The lock is taken before the try block, and each return path calls UnlockDb before
            // leaving.
            await this.LockDb("SaveMember", shooterDataModel.Lid_NR, shooterDataModel.ID); // ID is not yet set!

            #region Save Member
            try
            {

                // A record without a RowGuid is handed back unchanged, with no insert and no
                // message.
                if (shooterDataModel.RowGuid == Guid.Empty)
                {
                    
                    _Log.LogInformation("(Insert new) Shooterdata has empty guid; lid_nr: {lid_nr}", shooterDataModel.Lid_NR);
                    UnlockDb("SaveMember");
                    return shooterDataModel;
                }
                else
                {
                    var IsNewerRecordResponse = await IsNewerRecord(shooterDataModel);

                    bool r = true;
                    // Only an explicit false from IsNewerRecord keeps the stored row; any other
                    // response leads to an insert.
                    if (IsNewerRecordResponse.IsNewerRecord == false)
                    {
                        // local record is newer!
                        r = false;
                    }

                    if (r == true)
                    {
                        if (shooterDataModel.ID != 0)
                        {
                            _Log.LogInformation("SaveMember(). Reset the ID to 0 for LidNR: {lid_nr}", shooterDataModel.Lid_NR);
                        }
                        // The insert always starts from ID 0, so a member arriving with ID 7 is
                        // inserted with ID 0 set beforehand.
                        shooterDataModel.ID = 0;
                        
                        var result = await this._database.InsertAsync(shooterDataModel);
                        // InsertAsync reports the number of rows added, so 1 means the member was
                        // written.
                        if (1 == result)
                        {
                            UnlockDb("SaveMember");

                            App.Engine.MessageQueue.MemberDataUpdated(shooterDataModel);
                            return shooterDataModel;
                        }
                        else
                        {
                            _Log.LogInformation("Unable to SaveMember to the database.");
                            if (_Log.IsEnabled(LogLevel.Information))
                            {
                                Debugger.Break();
                            }
                            UnlockDb("SaveMember");
                            // On a failed insert the caller still gets its own object back, so
                            // null never signals this case.
                            return shooterDataModel;
                        }
                    }
                    else
                    {
                        // The new LastChangeDate is set only on the incoming object; it is not
                        // written, and that object is not returned here.
                        shooterDataModel.LastChangeDate = DateTime.Now;
                        ShooterDataModel? test;
                        // Local calls must match both ID and RowGuid, while records received over
                        // NetMQ are matched on ID alone.
                        if (FromNetMQ == false)
                        {
                            test = await _database.Table<ShooterDataModel>()
                                .FirstOrDefaultAsync(m => m.ID == shooterDataModel.ID && m.RowGuid == shooterDataModel.RowGuid);
                        }
                        else
                        {
                            test = await _database.Table<ShooterDataModel>()
                                .FirstOrDefaultAsync(m => m.ID == shooterDataModel.ID);
                        }
                        if(test != null)
                        {
                            App.Engine.MessageQueue.MemberDataUpdated(test);
                            UnlockDb("SaveMember");
                            return test;
                        }
                    }

                    UnlockDb("SaveMember");
                }
            }
            catch (Exception ex)
            {
                _Log.LogInformation("Unable to SaveMember to the database. {ex}", ex.ToString());
                UnlockDb("SaveMember");
            }
            #endregion

            UnlockDb("SaveMember");
            // Reached after an exception or when no stored row matched the lookup.
            return null;
        }
    }
}
