using PrinoVex.Database.Models;

namespace PrinoVex.Database;

/// <summary>
/// The counts the training register and the gun-cage menu show: members signed in today and club
/// weapons on loan.
/// </summary>
public partial class DatabaseEngine
{
    /// <summary>
    /// The members signed in today (attendance of today still with the status "Aangemeld").
    /// </summary>
    public async Task<int> GetAttendanceCount()
    {
        AttendanceStatusType signedIn = await GetAttendanceStatusTypeByName("Aangemeld");
        DateTime today = DateTime.Now.Date, tomorrow = today.AddDays(1);
        return await _database.Table<Attendance>()
            .Where(i => !i.IsDeleted && i.StatusTypeRowGuid == signedIn.RowGuid && i.EntryDate >= today && i.EntryDate < tomorrow)
            .CountAsync();
    }

    /// <summary>
    /// The club weapons whose Available flag equals <paramref name="available"/> (false: on loan).
    /// </summary>
    public async Task<int> GetWeaponsCount(bool available) =>
        await _database.Table<Weapons>().Where(i => i.Available == available && !i.IsDeleted).CountAsync();
}
