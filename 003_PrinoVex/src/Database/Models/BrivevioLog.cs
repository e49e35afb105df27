/*
 * Log row storing a user name, a member id, a description and when the event happened; it declares
 * IMemberRelation.
 */
using PrinoVex.Database.Models.Abstraction;
using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

[Table(nameof(BrivevioLog))]
public partial class BrivevioLog : DatabaseModelBase, IMemberRelation
{
    public string UserName { get; set; }
    public int MemberId { get; set; }
    public string Description { get; set; }
    public DateTime EventDate { get; set; }
}
