namespace PrinoVex.Database.Models
{
    /// <summary>
    /// Model for a caliber.
    /// </summary>
    public class Caliber : BaseModelOld
    {
        /// <summary>
        /// Defaults to an empty string, so an unset code is "" rather than null.
        /// </summary>
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
    }
}
