namespace PrinoVex.Database.Models
{
    /// <summary>
    /// Base database model with common fields.
    /// </summary>
    public class BaseDbModel
    {
        /// <summary>
        /// new() on Guid gives Guid.Empty, not a fresh id; callers must assign a real Uid.
        /// </summary>
        public Guid Uid { get; set; } = new();
        public DateTime LastChanged { get; set; } = new();
        public bool IsDeleted { get; set; }
    }
}
