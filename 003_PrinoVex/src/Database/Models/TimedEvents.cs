/*
 * Timed event row with an eTimedEvents EventID, an int TypeOfEvent, a delayed execution date, a
 * last-shown date and a TimeSpan MaxAge.
 */
using PrinoVex.Models;
using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

[Table(nameof(TimedEvents))]
public class TimedEvents : DatabaseModelBase
{
    public int TypeOfEvent { get; set; }
    public DateTime DelayedDateOfExecution { get; set; }
    public VolatileDataModel.eTimedEvents EventID { get; set; }
    public DateTime EventLastShown { get; set; }
    public TimeSpan MaxAge { get; set; }
}
