/*
 * Holds one caliber type record on top of DatabaseModelBase: a code, names, a description and two
 * EnumCaliberType values.
 */
using PrinoVex.Models;

namespace PrinoVex.Database.Models
{
    /// <summary>
    /// Caliber type model.
    /// </summary>
    public class CaliberTypes : DatabaseModelBase
    {
        public string CaliberCode { get; set; } = "";
        public string CalibeName { get; set; } = "";
        public EnumCaliberType CaliberType { get; set; }
        /// <summary>
        /// Name and Description have no initializer, so they start as null, unlike CaliberCode and
        /// CalibeName.
        /// </summary>
        public string Name { get; set; }
        public string Description { get; set; }
    public PrinoVex.Models.EnumCaliberType CaliberTypeEnum { get; set; }
    }
}
