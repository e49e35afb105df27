/*
 * Reads and writes club gift records and per-member gift history in the local database. Each read
 * first looks up the gift status type named by constGeschonken and filters on its RowGuid, so that
 * lookup must succeed before any query runs. Both save methods mark the record as not synchronized
 * and stamp EditDate. They then try an update and fall back to an insert.
 */
using PrinoVex.Database.Models;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    public async Task<List<Clubgift>> GetTegelGiftByDateAsync(DateTime eventDate)
    {
        var giftStatus = await GetGiftStatusTypeByNameAsync(constGeschonken);

        // EventDate is matched by exact equality, so the time of day must match the stored value,
        // not just the calendar day.
        return await _database.Table<Clubgift>()
            .Where(g => g.EventDate.Equals(eventDate) &&
                   g.StatusTypeRowGuid.Equals(giftStatus.RowGuid))
            .ToListAsync();
    }

    public async Task<Clubgift> SaveTegelGiftAsync(Clubgift gift)
    {
        // Cleared on every save, whether the row ends up updated or newly inserted.
        gift.IsSynchronized = false;
        gift.EditDate = DateTime.Now;

        if (!await _database.UpdateAsync(gift))
        {
            await _database.InsertAsync(gift);
        }

        return gift;
    }

    public async Task<List<TegeltjaarHistory>> GetTegeltjaarHistoryAsync(DateTime startDate, DateTime eventDate, Guid memberRowGuid)
    {
        var giftStatus = await GetGiftStatusTypeByNameAsync(constGeschonken);

        // The two OR branches together select startDate < EventDate <= eventDate. For example,
        // start 1 Jan and event 1 Mar returns 2 Jan through 1 Mar, but not 1 Jan itself.
        return await _database.Table<TegeltjaarHistory>()
            .Where(h => 
                ((h.EventDate > startDate &&
                h.EventDate < eventDate &&
                h.StatusTypeRowGuid.Equals(giftStatus.RowGuid) &&
                h.MemberRowGuid == memberRowGuid) ||
                (h.MemberRowGuid == memberRowGuid &&
                h.StatusTypeRowGuid.Equals(giftStatus.RowGuid) &&
                h.EventDate.Equals(eventDate))))
            .ToListAsync();
    }

    public async Task<List<KleurbestHistory>> GetKleurbestHistoryAsync(DateTime startDate, DateTime eventDate, Guid memberRowGuid)
    {
        var giftStatus = await GetGiftStatusTypeByNameAsync(constGeschonken);

        return await _database.Table<KleurbestHistory>()
            .Where(h => 
                ((h.EventDate > startDate &&
                h.EventDate < eventDate &&
                h.StatusTypeRowGuid.Equals(giftStatus.RowGuid) &&
                h.MemberRowGuid == memberRowGuid) ||
                (h.MemberRowGuid == memberRowGuid &&
                h.StatusTypeRowGuid.Equals(giftStatus.RowGuid) &&
                h.EventDate.Equals(eventDate))))
            .ToListAsync();
    }

    public async Task<Clubgift> SaveGiftAsync(Clubgift gift)
    {
        gift.IsSynchronized = false;
        gift.EditDate = DateTime.Now;

        if (!await _database.UpdateAsync(gift))
        {
            await _database.InsertAsync(gift);
        }

        return gift;
    }
}
