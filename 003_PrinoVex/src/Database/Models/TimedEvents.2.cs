/*
 * Records when a timed event last ended, in UTC, and how long it ran. A new instance defaults to
 * TimedEvent1_8am, the current time and a zero duration.
 */
using PrinoVex.Models.VolatileDataModel;
using SQLite;

namespace PrinoVex.Database.Models;

[Serializable]
public class TimedEvents : BaseModelOld
{
    public eTimedEvents TimedEvent { get; set; } = eTimedEvents.TimedEvent1_8am;
    public DateTime LastEndedTimeUtc { get; set; } = DateTime.UtcNow;
    public TimeSpan Duration { get; set; } = TimeSpan.Zero;
}
