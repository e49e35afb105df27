/*
 * Adds a plain naam text value to the partial AttendanceStatusType model.
 */
namespace PrinoVex.Database.Models
{
    public partial class AttendanceStatusType
    {
        private string _naam;
        public string naam { get { return _naam; } set { _naam = value; } }
    }
}
