/*
 * Archives the attendances whose status type is found by the name "pending": each is logged as
 * JSON, converted to a history record, saved, then deleted.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task ArchiveAttendances()
        {
            PrinoVex.Database.Models.AttendanceStatusType statusType = await GetAttendanceStatusType("pending");
            foreach (PrinoVex.Database.Models.Attendance attendance in await GetAttendances(statusType: statusType))
            {
                // The IsEnabled check skips JSON serialization when Information logging is off.
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("{json}", JsonConvert.SerializeObject(attendance));
                // History is saved before the delete, so if the save throws, the delete is never
                // reached.
                await SaveAttendanceHistory(PrinoVex.Database.Models.AttendanceHistory.Convert(attendance), false);
                await DeleteAttendance(attendance, false);
            }
        }
    }
}
