/*
 * Saves a card row under the shared database lock, writing only when IsNewerRecordAsync reports
 * the incoming record as newer. An existing row that has a key is updated. Otherwise a key is
 * generated if absent and the row is inserted. The caller gets the same instance after a one-row
 * write, the untouched input when nothing was newer, and a fresh empty instance after a failed
 * write or exception.
 */
using PrinoVex.Helpers;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        public async Task<SytarexCards> SaveSytarexCards(SytarexCards sytarexCard, bool FromNetMQ)
        {
            bool locked = false;
            try
            {
                await LockDb("SaveSytarexCards");
                // Set only after LockDb returns, so the catch block releases the lock only when
                // this call took it.
                locked = true;
                Common.Log(sytarexCard.CardNumber.ToString(), FunctionalArea.Databases, LogKind.Normal);

                IsNewerRecordResponse isNewerRecordResponse = await IsNewerRecordAsync(sytarexCard);
                if (!isNewerRecordResponse.IsNewerRecord)
                {
                    UnlockDb("SaveSytarexCards");
                    return sytarexCard;
                }

                int returnedCount;
                // A keyed row whose record is absent goes to insert and keeps its existing key.
                if (sytarexCard.RowGuid != Guid.Empty && isNewerRecordResponse.RecordExists)
                {
                    returnedCount = await _database.UpdateAsync(sytarexCard);
                }
                else
                {
                    if (sytarexCard.RowGuid == Guid.Empty) sytarexCard.RowGuid = Guid.NewGuid();
                    returnedCount = await _database.InsertAsync(sytarexCard);
                }

                UnlockDb("SaveSytarexCards");

                return 1 == returnedCount ? sytarexCard : new SytarexCards();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                if (locked) UnlockDb("SaveSytarexCards");
                return new SytarexCards();
            }
        }
    }
}
