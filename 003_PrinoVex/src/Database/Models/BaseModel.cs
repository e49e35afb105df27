using SQLite;
using System;
using System.Xml.Serialization;

namespace PrinoVex.Database.Models
{
    public class DatabaseModelBase
    {
        /// <summary>
        /// Assigned by SQLite on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        /// <summary>
        /// Defaults to an empty Guid until a caller assigns one.
        /// </summary>
        [Indexed]
        public Guid RowGuid { get; set; } = Guid.Empty;
        public DateTime LastChangeDate { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Set on a record received from another device, so it is not sent back as a local change.
        /// </summary>
        public bool Synced { get; set; }

        /// <summary>
        /// The key under the spelling part of the code uses; not a column of its own.
        /// </summary>
        [Ignore]
        public int Id { get => ID; set => ID = value; }

        /// <summary>
        /// The host name new records carry (Attendance.HostLocation).
        /// </summary>
        protected const string BrivevioLocation = "Brivevio";
    }
}
