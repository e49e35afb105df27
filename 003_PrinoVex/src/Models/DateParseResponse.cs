using System;

namespace PrinoVex.Models
{
    /// <summary>
    /// Carries a parsed date together with a fixed day-month-year text form.
    /// </summary>
    public class DateParseResponse
    {
        public DateTime dt { get; set; }

        /// <summary>The date as read ("yyyy-MM-dd"), or "error" when none was found.</summary>
        public string Data { get; set; } = string.Empty;

        /// <summary>
        /// For example 5 March 1990 gives "05-03-1990"; the default DateTime gives "01-01-0001".
        /// </summary>
        public string BirthDateString1 => dt.ToString("dd-MM-yyyy");
    }
}
