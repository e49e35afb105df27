/*
 * Stores a four-part database version with a table version and schema timestamp, prints it in
 * dotted form and orders versions part by part.
 */
namespace PrinoVex.Database.Models
{
    /// <summary>
    /// Database version database model, older database version are not removed.
    /// </summary>
    public partial class DatabaseVersion : IComparable
    {
        public int MajorVersion { get; set; } = 0;
        public int MinorVersion { get; set; } = 0;
        public int MaintenanceVersion { get; set; } = 0;
        public int HotfixVersion { get; set; } = 0;
        public int tableversion { get; set; } = 0;
        public DateTime Schemaversion { get; set; } = new();

        public string Print()
        {
            return MajorVersion + "." + MinorVersion + "." + MaintenanceVersion + "." + HotfixVersion;
        }

        public int CompareTo(object? obj)
        {
            if (obj == null) return -1;

            // Null, or any type other than exactly DatabaseVersion (subclasses included), sorts as
            // smaller.
            if (obj.GetType() != typeof(DatabaseVersion)) return -1;

            DatabaseVersion that = obj as DatabaseVersion ?? new DatabaseVersion();

            if (MajorVersion > that.MajorVersion) return 1;
            else if (MajorVersion < that.MajorVersion) return -1;

            if (MinorVersion > that.MinorVersion) return 1;
            else if (MinorVersion < that.MinorVersion) return -1;

            if (MaintenanceVersion > that.MaintenanceVersion) return 1;
            else if (MaintenanceVersion < that.MaintenanceVersion) return -1;

            if (HotfixVersion > that.HotfixVersion) return 1;
            else if (HotfixVersion < that.HotfixVersion) return -1;


            // tableversion and Schemaversion take no part, so versions that differ only there
            // compare as equal.
            return 0;
        }

    }
}
