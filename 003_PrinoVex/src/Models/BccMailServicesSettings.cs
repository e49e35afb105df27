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

        /// <summary>
        /// The settings a stored "BccMailServicesSettings" row holds (its value in JSON); empty
        /// when the row holds none.
        /// </summary>
        public static explicit operator BccMailServicesSettings(Database.Models.Setting setting) =>
            (string.IsNullOrEmpty(setting.Value) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<BccMailServicesSettings>(setting.Value)) ?? new BccMailServicesSettings();
    }
}
