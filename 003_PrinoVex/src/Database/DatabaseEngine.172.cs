/*
 * Saves an introducee registration under a named database lock, updating when a newer version of
 * an existing record arrives and inserting otherwise. Local saves are then sent to the message
 * queue and raise GuestsChanged, while records arriving from NetMQ are stored without being
 * re-sent. Failures return an empty IntroduceeRegister instead of throwing.
 */
using System;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<IntroduceeRegister> RegisterNewIntroducee(IntroduceeRegister introduceeRegister, bool FromNetMQ = false)
        {
            // Lets the catch block unlock only when LockDb succeeded and no later step has
            // released the lock yet.
            bool locked = false;
            try
            {
                await LockDb("IntroduceeRegister");
                locked = true;
                IsNewerRecordResponse response = await IsNewerRecord(introduceeRegister, FromNetMQ);
                // A null check result counts as a failure, so the lock is released and an empty
                // record is returned.
                if (response == null)
                {
                    UnlockDb("IntroduceeRegister");
                    locked = false;
                    return new IntroduceeRegister();
                }
                // A received record that is not newer is returned unchanged without any write.
                if (FromNetMQ && !response.IsNewerRecord)
                {
                    UnlockDb("IntroduceeRegister");
                    locked = false;
                    return introduceeRegister;
                }
                int result;
                // Only newer versions of existing records are updated, and every other case is
                // inserted.
                if (response.RecordExists && response.IsNewerRecord)
                {
                    result = await _Database.UpdateAsync(introduceeRegister);
                    UnlockDb("IntroduceeRegister");
                    locked = false;
                    // A failed update is only logged, and the record is still broadcast and
                    // returned.
                    if (result != 1 && _Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation("Unable to SaveMember to the database.");
                }
                else
                {
                    // Received records keep the RowGuid they arrived with.
                    if (!FromNetMQ)
                        introduceeRegister.RowGuid = Guid.NewGuid();
                    result = await _Database.InsertAsync(introduceeRegister);
                    UnlockDb("IntroduceeRegister");
                    locked = false;
                    if (result != 1)
                        return new IntroduceeRegister();
                }
                // Broadcasting only local changes stops received updates from being sent back out.
                if (!FromNetMQ)
                {
                    App.Engine.MessageQueue.IntroduceeRegisterUpdate(introduceeRegister);
                    GuestsChanged?.Invoke(this, introduceeRegister.MemberRowGuid);
                }
                return introduceeRegister;
            }
            catch (Exception ex)
            {
                if (locked)
                    UnlockDb("IntroduceeRegister");
                if (_Log.IsEnabled(LogLevel.Error))
                    _Log.LogError(ex, "");
                return new IntroduceeRegister();
            }
        }
    }
}
