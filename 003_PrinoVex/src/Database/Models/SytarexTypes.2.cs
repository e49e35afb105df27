namespace PrinoVex.Database.Models
{
    /// <summary>
    /// SytarexTypes model.
    /// </summary>
    public class SytarexTypes : BaseDbModel
    {
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
        /// <summary>
        /// Guid.Empty here means no parent has been set.
        /// </summary>
        public Guid LinkToParentUid { get; set; } = new();
        public bool Obsolete { get; set; } = false;
    }
}
