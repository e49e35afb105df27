using PrinoVex.Database.Models;

namespace PrinoVex.Database;

// The introducee register's checks the introducee enrolment makes (EnrollMemberIntroduceePage), moved
// from DatabaseEngine.100 (left out), and the register's entries since a day they read.
public partial class DatabaseEngine
{
    #region BRIVEVIO Dagbasis records

    /// <summary>
    /// Check whether the introducee has visited three times or more within the given period
    /// </summary>
    /// <returns>true if the introducee (by first name) was registered at least three times since the start of the period.</returns>
    public async Task<bool> VisitLimitReached(TimeSpan timeSpan, IntroduceeRegister introduceeRegister)
    {
        var dateToShow = DateTime.Now;
        dateToShow = dateToShow.Subtract(timeSpan);
        // Truncating to midnight makes the period start at the beginning of that day; with a
        // 30-day span at 15:00 on the 31st, every record from midnight on the 1st counts.
        var dateNow = dateToShow.Date;

        List<IntroduceeRegister>? registeredIntroducees = await GetRegisteredIntroducees(dateNow);

        int visits = 0;

        foreach (IntroduceeRegister registered in registeredIntroducees!)
        {
            // Only first names are compared, so different people who share a first name count
            // toward the same limit. The loop stops as soon as the third match is found.
            if (registered.FirstName!.AsSpan().CompareTo(introduceeRegister.FirstName.AsSpan(), StringComparison.OrdinalIgnoreCase) == 0)
            {
                visits++;
                if (visits >= 3)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Check for duplicate registered introducees
    /// </summary>
    /// <returns>true if the introducee has already been registered today.</returns>
    public async Task<bool> AlreadyRegistered(IntroduceeRegister introduceeRegister)
    {
        // The filter includes everything from midnight today onward, so future-dated entries count
        // as today.
        List<IntroduceeRegister>? registeredIntroducees = await _database.Table<IntroduceeRegister>().Where(p => p.EntryDate >= DateTime.Now.Date).ToListAsync();

        foreach (IntroduceeRegister registered in registeredIntroducees)
        {
            // A duplicate needs first name, surname and initials all to match, ignoring case.
            if (registered.FirstName.AsSpan().CompareTo(introduceeRegister.FirstName.AsSpan(), StringComparison.OrdinalIgnoreCase) == 0 &&
                registered.SurName!.AsSpan().CompareTo(introduceeRegister.SurName!.AsSpan(), StringComparison.OrdinalIgnoreCase) == 0
                && registered.Initials.AsSpan().CompareTo(introduceeRegister.Initials.AsSpan(), StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }

        }

        return false;
    }

    #endregion

    /// <summary>The introducees registered from the given moment on.</summary>
    public async Task<List<IntroduceeRegister>> GetRegisteredIntroducees(DateTime from) =>
        await _database.Table<IntroduceeRegister>().Where(p => p.EntryDate >= from).ToListAsync();
}
