namespace PrinoVex.Database.Models
{
    /// <summary>
    /// SytarexTypes model.
    /// </summary>
    public class SytarexTypes : BaseDbModel
    {
        public string Name { get; set; } = "";
    }
}
