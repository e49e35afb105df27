/*
 * Keeps score-card rows in step with result rows, and fetches the results of the newest session
 * for a subsection in a discipline's caliber. Both methods work on the shared `_database`
 * connection. `get` calls `initialize()` first, then loops over every type, every member and every
 * result, and for each one finds or creates the card keyed by caliber, type and member.
 * `GetsPreviousSytarexSession` resolves the caliber and finds the newest matching session. It
 * picks one result type in a fixed order of preference and returns that member's first complete
 * result, one per member.
 */
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Walks every SYTAREX type, member and result, points each result at its score card and copies the
    /// type-dependent field onto that card; always returns false.
    /// </summary>
    public async Task<bool> get(SytarexResults sytarexResult, string guid)
    {
        await initialize();

        // Types and results are each loaded into memory once. Caliber and card lookups still hit
        // the database once per result.
        var types = await _database.Table<SytarexTypes>().ToListAsync();
        var results = await _database.Table<SytarexResults>().ToListAsync();
        // One representative result per member, in first-seen order: results for members A, A, B
        // give [first A, first B].
        var members = results.GroupBy(r => r.MemberRowGuid).Select(g => g.First()).ToList();

        foreach (var sytarexType in types)
        {
            foreach (var member in members)
            {
                // Reselected from the in-memory list for every type. With 3 types and 4 results
                // for one member, the inner body runs 12 times for that member.
                var memberResults = results.Where(r => r.MemberRowGuid == member.MemberRowGuid).ToList();

                foreach (var result in memberResults)
                {
                    var caliber = await _database.QueryAsync<Caliber>("Select * from Caliber where Id = ?", result.CaliberRowGuid);
                    // When no caliber row matches, this falls back to the RowGuid of a newly
                    // constructed Caliber.
                    var caliberRowGuid = (caliber.FirstOrDefault() ?? new Caliber()).RowGuid;

                    var count = await _database.UpdateAsync(result);

                    // Starts as a new card and is replaced when a card matches caliber,
                    // type and member; a new card is inserted below.
                    var sytarexCard = new SytarexCards();

                    // A card is unique per (caliber, type, member) triple, so a match updates that
                    // card rather than adding a second one.
                    var sytarexCard1 = await _database.Table<SytarexCards>()
                        .Where(i => i.CaliberRowGuid == caliberRowGuid
                                    && i.SytarexTypeRowGuid == sytarexType.RowGuid
                                    && i.MemberRowGuid == member.MemberRowGuid)
                        .FirstOrDefaultAsync();

                    if (sytarexCard1 != null)
                    {
                        sytarexCard = sytarexCard1;
                    }

                    // The checks are case-insensitive substring tests run in this order, so a name
                    // containing both "GKP" and "GKG" takes the first branch. A type matching none
                    // of them changes no field, but its card is still saved and linked.
                    if (sytarexType.Name.Contains("GKP", StringComparison.OrdinalIgnoreCase))
                    {
                        sytarexCard.PalmSideSid = result.PalmSideSid;
                    }
                    else if (sytarexType.Name.Contains("VetG", StringComparison.OrdinalIgnoreCase))
                    {
                        sytarexCard.PalmSideSid = result.PalmSideSid;
                    }
                    else if (sytarexType.Name.Contains("GKG", StringComparison.OrdinalIgnoreCase))
                    {
                        // GKG types copy the result's Faults rather than its PalmSideSid.
                        sytarexCard.PalmSidePlayerSid = result.Faults;
                    }

                    if (sytarexCard1 != null)
                    {
                        await _database.UpdateAsync(sytarexCard);
                    }
                    else
                    {
                        // The key fields are set only on a new card, because a matched card
                        // already carries them.
                        sytarexCard.CaliberRowGuid = caliberRowGuid;
                        sytarexCard.SytarexTypeRowGuid = sytarexType.RowGuid;
                        sytarexCard.MemberRowGuid = member.MemberRowGuid;
                        await _database.InsertAsync(sytarexCard);
                    }

                    // This is rewritten once per type, so after all loops the result points at the
                    // card of the last type in `types`.
                    result.SytarexCardRowGuid = sytarexCard.RowGuid;
                    count = await _database.UpdateAsync(result);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Correctly computes the previous session for a given Gun.
    /// </summary>
    /// <param name="subsection"></param>
    /// <param name="discipline"></param>
    /// <param name="gun"></param>
    /// <returns></returns>
    public async Task<ICollection<ICollection<SytarexResults>?>?> GetsPreviousSytarexSession(Subsection subsection, Discipline discipline, Gun gun)
    {
        List<ICollection<SytarexResults>?>? pts;

        // The caliber comes from the discipline, not from the gun.
        Caliber? caliber = await _database.Table<Caliber>()
            .Where(c => c.RowGuid == discipline.CaliberRowGuid)
            .FirstOrDefaultAsync();

        // Return early if caliber is null
        if (caliber is null) return null;

        var types = await _database.Table<SytarexTypes>().ToListAsync();

        // The newest session by CreateDateTime for this subsection and caliber.
        var previousSession = (await _database.Table<SytarexSessions>()
            .Where(ss => ss.SubsectionRowGuid == subsection.RowGuid && ss.CaliberRowGuid == caliber.RowGuid)
            .OrderByDescending(o => o.CreateDateTime)
            .FirstOrDefaultAsync()
        );

        // Return early if session is null
        if (previousSession == null) return null;

        List<SytarexResults>? results = (await _database.QueryAsync<SytarexResults>(
            query: "select * from SytarexResults where SytarexSessionRowGuid = ?",
            previousSession.RowGuid));
        
        // Return early if results is null
        if (results is { Count: 0 } ) return null;

        results = results!.Where(r => r.CaliberRowGuid == caliber.RowGuid).ToList();

        // The order of preference is GKG, then GKP, then VetG, and the first type with any results
        // wins. For example, a session holding only GKP and VetG results returns the GKP ones.
        List<SytarexResults> sytarexResults
            = results.Where(x => x.SytarexMainResult.SytarexType.RowGuid == sytarexConstants.SytarexType_GKG).ToList();

        if (!sytarexResults.Any())
        {
            sytarexResults = results.Where(x => x.SytarexMainResult.SytarexType.RowGuid == sytarexConstants.SytarexType_GKP).ToList();
        }
        
        if (!sytarexResults.Any())
        {
            sytarexResults = results.Where(x => x.SytarexMainResult.SytarexType.RowGuid == sytarexConstants.SytarexType_VetG).ToList();
        }

        // Keeps each member's first complete result; a member with none is left out.
        pts = sytarexResults.GroupBy(g => g.MemberRowGuid)
            .SelectMany(x => x.Where((c, i) => x.FirstOrDefault(cnt => cnt.IsComplete) == c))
            .GroupBy(g => g.MemberRowGuid)
            .Select(c => c.ToList()).ToList();

        // Each inner list holds one member's first complete result; results [incomplete, c1, c2]
        // give [c1]. If no preferred type matched, the outer list is empty, not null.
        return pts;
    }
}
