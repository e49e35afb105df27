using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{

    #region Distribution

    public async Task<SytarexTypes> SaveSytarexTypes(SytarexTypes sytarexType, bool FromNetMQ = false)
    {
        // A new type gets its RowGuid here, so each new type is a row of its own.
        if (sytarexType.RowGuid == Guid.Empty)
        {
            sytarexType.RowGuid = Guid.NewGuid();
        }

        // The record is serialized only when Information logging is enabled.
        if (_Log.IsEnabled(LogLevel.Information))
        {
            _Log.LogInformation("{json}", Newtonsoft.Json.JsonConvert.SerializeObject(sytarexType));
        }

        try
        {
            // Check for changes

            sytarexType.LastChangeDate = DateTime.Now;

            // LastChangeDate is stamped with the local time before this check, so the comparison
            // sees the time of this save.
            IsNewerRecordResponse response = await IsNewerRecord(sytarexType, FromNetMQ);

            // A null response means the record is not saved; callers get a blank SytarexTypes rather
            // than null.
            if (null == response)
            {
                return new SytarexTypes();
            }

            // Update the database

            await LockDb("SaveSYTAREX_Types");
            // A known type is updated in its own row rather than added again.
            sytarexType.ID = response.RecordExists ? response.LocalID : 0;
            int result = response.RecordExists ? await _database.UpdateAsync(sytarexType) : await _database.InsertAsync(sytarexType);
            UnlockDb("SaveSYTAREX_Types");

            // Listeners are notified only when the insert reports exactly one row written.
            if (1 == result)
            {
                GuestsChanged?.Invoke(this, sytarexType.RowGuid);
            }

            return sytarexType;
        }
        catch (Exception ex)
        {
            // On any failure the error is logged and a blank SytarexTypes is returned.
            _Log.LogError(ex, "");
            return new SytarexTypes();
        }
    }

    #endregion


    #region Introductions

    public async Task<IntroduceeRegister> SaveIntroduceeRegister(IntroduceeRegister introduceeRegister, bool FromNetMQ = false)
    {
        if (_Log.IsEnabled(LogLevel.Information))
        {
            _Log.LogInformation("{json}", Newtonsoft.Json.JsonConvert.SerializeObject(introduceeRegister));
        }

        // Check for changes

        introduceeRegister.LastChangeDate = DateTime.Now;

        IsNewerRecordResponse response = await IsNewerRecord(introduceeRegister, FromNetMQ);

        if (null == response)
        {
            return new IntroduceeRegister();
        }

        // Update the database

        await LockDb("IntroduceeRegister");
        // An existing row is updated in place; otherwise a new row is inserted.
        if (response.RecordExists)
        {
            await _database.UpdateAsync(introduceeRegister);
        }
        else
        {
            await _database.InsertAsync(introduceeRegister);
        }
        UnlockDb("IntroduceeRegister");

        // Only locally made changes are sent to the message queue, so a record that arrived from
        // another device is not sent back out again.
        if (!FromNetMQ)
        {
            App.Engine.MessageQueue.IntroduceeRegisterUpdate(introduceeRegister);
        }
        GuestsChanged?.Invoke(this, introduceeRegister.MemberRowGuid);
        return introduceeRegister;
    }

    #endregion
}
