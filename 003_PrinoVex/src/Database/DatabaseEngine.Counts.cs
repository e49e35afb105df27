using PrinoVex.Database.Models;

namespace PrinoVex.Database;

/// <summary>
/// The counts the training register and the gun-cage menu show (members signed in today, club
/// weapons on loan), and the members the user-tag assignment lists.
/// </summary>
public partial class DatabaseEngine
{
    /// <summary>
    /// The members signed in today (attendance of today still with the status "Aangemeld").
    /// </summary>
    public async Task<int> GetAttendanceCount() => (await GetSignedInMembersAsync()).Count;

    /// <summary>
    /// The attendance rows of the members signed in today (the signed-in members panel).
    /// </summary>
    public async Task<List<Attendance>> GetSignedInMembersAsync()
    {
        AttendanceStatusType signedIn = await GetAttendanceStatusTypeByName("Aangemeld");
        DateTime today = DateTime.Now.Date, tomorrow = today.AddDays(1);
        return await _database.Table<Attendance>()
            .Where(i => !i.IsDeleted && i.StatusTypeRowGuid == signedIn.RowGuid && i.EntryDate >= today && i.EntryDate < tomorrow)
            .ToListAsync();
    }

    /// <summary>
    /// The club weapons whose Available flag equals <paramref name="available"/> (false: on loan).
    /// </summary>
    public async Task<int> GetWeaponsCount(bool available) =>
        await _database.Table<Weapons>().Where(i => i.Available == available && !i.IsDeleted).CountAsync();

    /// <summary>The RowGuids of all members not deleted (the user-tag assignment lists them all).</summary>
    public async Task<List<Guid>> GetAllMemberRowGuids() =>
        (await _database.Table<ShooterDataModel>().Where(i => !i.IsDeleted).ToListAsync()).Select(member => member.RowGuid).ToList();
}
