namespace PrinoVex.Database.Models
{
    /// <summary>
    /// Base model for old database records.
    /// </summary>
    public class BaseModelOld
    {
        /// <summary>
        /// Integer id kept beside the Guid Uid; both default to zero or empty values.
        /// </summary>
        public int UId { get; set; } = 0;
        public Guid Uid { get; set; } = new();
        public DateTime LastChanged { get; set; } = new();
        public bool IsDeleted { get; set; } = false;
    }
}
