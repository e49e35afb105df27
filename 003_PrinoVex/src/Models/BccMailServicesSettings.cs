namespace PrinoVex.Models
{
    /// <summary>
    /// Holds the single address used for blind-copy mail settings.
    /// </summary>
    public class BccMailServicesSettings
    {
        /// <summary>
        ///     Gets or sets the email address
        /// </summary>
        public string BccAddress { get; set; }
    }
}
