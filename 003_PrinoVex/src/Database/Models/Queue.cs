/*
 * Queue entry row for a member on a range, with start time, waiting position, progress flags, and
 * Type and Data strings backed by the _queueName and _payload fields.
 */
using PrinoVex.Database.Models.Abstraction;
using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

[Table(nameof(Queue))]
public partial class Queue : DatabaseModelBase,
    IMemberRelation
{
    /// <summary>
    /// New objects get the local construction time; loaded rows get the stored value instead.
    /// </summary>
    public DateTime StartTime { get; set; } = DateTime.Now;
    public int MemberId { get; set; }
    public int RangeId { get; set; }
    public bool InsertQueueDone { get; set; } = false;
    public bool MailSent { get; set; } = false;
    public int WaitingPosition { get; set; }
    public bool OnTheSpot { get; set; }
    public string Type { get => _queueName; set => _queueName = value; }
    public string Data { get => _payload; set => _payload = value; }
}
