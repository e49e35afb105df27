/*
 * Records one result that links a caliber type, caliber and user by Guid, with bath and Total
 * values and an operation date.
 */
namespace PrinoVex.Database.Models
{
    /// <summary>
    /// Model for SYTAREX results.
    /// </summary>
    public partial class SytarexResults
    {
        public Guid CaliberTypeUid { get; set; } = new();
        public Guid CaliberUid { get; set; } = new();
        public uint bath { get; set; } = 0;
        public uint Total { get; set; } = 0;
        public Guid UserUid { get; set; } = new();
        public DateTime OperationDate { get; set; } = new();
    }
}
