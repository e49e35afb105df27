using SQLite;
using System;
using System.Xml.Serialization;

namespace PrinoVex.Database.Models
{
    public class BaseModel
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
    }
}
