/*
 * Keeps a member id, a name and a range number for the pistol range report, starting as zero, an
 * empty string and zero until set.
 */
using System;

namespace PrinoVex.PdfReports.Models
{
    namespace PistolRangeReport
    {
        internal partial class ReportData
        {
            int memberid = 0;
            public int MemberId
            { get => memberid; set => memberid = value; }

            string name = "";
            public string Name
            { get => name; set => name = value; }

            int range = 0;
            public int Range
            { get => range; set => range = value; }
        }
    }
}
