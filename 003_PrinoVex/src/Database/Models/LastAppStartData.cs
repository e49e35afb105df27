
/*
 * Holds the date of the last app start, with no DatabaseModelBase parent.
 */
namespace PrinoVex.Database.Models;

public class LastAppStartData
{
    private DateTime _lastAppStart;
    public DateTime LastAppStartDate { get => _lastAppStart; set => _lastAppStart = value; }
}
