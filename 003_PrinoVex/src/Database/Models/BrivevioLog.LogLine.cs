namespace PrinoVex.Database.Models
{
    /// <summary>
    /// Log entry model with timestamp, level, and message.
    /// </summary>
    public partial class BrivevioLog
    {
        /// <summary>
        /// A field, not a property, unlike the other members here.
        /// </summary>
        public DateTime LogDateTime = new();
        public string LogString { get; set; } = "";
        public eMessageLevel MessageLevel { get; set; } = eMessageLevel.Informational;

        public string Print()
        {
            // Hyphens in the time, e.g. 2024-01-05 13-45-07.1234; tab-separated and ends with
            // CRLF.
            return LogDateTime.ToString("yyyy-MM-dd HH-mm-ss.ffff") + "\t" + MessageLevel + "\t" + LogString + "\r\n";
        }
    }
}
