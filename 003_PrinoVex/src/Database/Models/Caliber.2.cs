namespace PrinoVex.Database.Models
{
    /// <summary>
    /// Model for a caliber.
    /// </summary>
    public class Caliber : BaseModelOld
    {
        public string Name { get; set; } = "";
    }
}
