/*
 * Stores and reads attendance records and their status types through the shared SQLite connection
 * in _database. Saving writes the record first, then reads back every row with the same RowGuid
 * and reconciles them: duplicates are brought into line, or a single row with a different Id is
 * removed. Each change raises OnAttendanceChanged and signals through knockKnocks. Status-type
 * lookups return an empty AttendanceStatusType instead of null. The day-history queries load whole
 * tables and filter them in memory.
 */
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using System.Linq;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        public async Task SaveAttendanceAsync(Attendance attendance)
        {
            // The write comes before the RowGuid check, so a record with an empty RowGuid is still
            // stored, but no reconciliation or notification follows.
            await _database.InsertOrReplaceAsync(attendance);
            if (attendance == null || attendance.RowGuid == Guid.Empty)
                return;

            // This read-back includes the row that was just written, so a normal save finds at
            // least one match.
            var result = await _database.Table<Attendance>()
                               .Where(i => i.RowGuid == attendance.RowGuid)
                               .ToListAsync();

            if (result.Count == 0)
                return;

            // Several rows sharing the GUID are kept, not deleted. Each copy that differs in any
            // of the six compared fields is overwritten with the saved values, so all copies end
            // up agreeing. For example, two rows where only one has an older ExitDate cause one
            // UpdateAsync.
            if (result.Count > 1)
            {
                foreach (var doubleAtt in result)
                {
                    if (doubleAtt.EntryDate != attendance.EntryDate ||
                        doubleAtt.ExitDate != attendance.ExitDate ||
                        doubleAtt.IsDeleted != attendance.IsDeleted ||
                        doubleAtt.StatusTypeRowGuid != attendance.StatusTypeRowGuid ||
                        doubleAtt.MemberRowGuid != attendance.MemberRowGuid ||
                        doubleAtt.Discipline != attendance.Discipline)
                    {
                        doubleAtt.EntryDate = attendance.EntryDate;
                        doubleAtt.ExitDate = attendance.ExitDate;
                        doubleAtt.IsDeleted = attendance.IsDeleted;
                        doubleAtt.StatusTypeRowGuid = attendance.StatusTypeRowGuid;
                        doubleAtt.MemberRowGuid = attendance.MemberRowGuid;
                        doubleAtt.Discipline = attendance.Discipline;
                        await _database.UpdateAsync(doubleAtt);
                    }
                }

                // The event carries the caller's object, not the updated copies, and it fires even
                // when no copy needed an update.
                var argsOrg = new AttendanceChangedEventArgs { Attendance = attendance };
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation($"{attendance}: {attendance.RowGuid}", argsOrg);
                knockKnocks(KnockSwitches.Member, null);
                OnAttendanceChanged?.Invoke(this, argsOrg);
                return;
            }

            // This loop runs only when exactly one row matches the GUID.
            foreach (var att in result)
            {
                // A match whose Id differs from the saved object's Id is deleted and reported as a
                // change. A matching Id instead forwards the record to the message queue and
                // knocks the Attendance switch rather than the Member switch.
                if (att.Id != attendance.Id)
                {
                    await _database.DeleteAsync(att);
                    var args = new AttendanceChangedEventArgs { Attendance = att };
                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation($"{att}: {att.RowGuid}", args);
                    knockKnocks(KnockSwitches.Member, null);

                    OnAttendanceChanged?.Invoke(this, args);
                }
                else
                {
                    App.Engine.MessageQueue.AttendanceDataUpdated(attendance);
                    knockKnocks(KnockSwitches.Attendance, null);
                }
            }
        }

        /// <summary>
        /// Gets the attendance status type data.
        /// </summary>
        /// <param name="rowGuid">The row unique identifier.</param>
        /// <returns>AttendanceStatusType object.</returns>
        public async Task<AttendanceStatusType> GetAttendanceStatusTypeAsync(Guid rowGuid)
        {
            try
            {
                var results = await _database!.Table<AttendanceStatusType>().Where(i => i.RowGuid == rowGuid).ToListAsync();

                // Duplicate GUIDs are only logged; the lookup still returns the first row.
                if (results.Count > 1 && _Log.IsEnabled(LogLevel.Information))
                {
                    _Log.LogInformation("Duplicate GUID's detected in AttendanceStatusType database.");
                }

                // Callers never get null here; an unmatched GUID yields a new
                // AttendanceStatusType.
                return results.FirstOrDefault() ?? new AttendanceStatusType();
            }
            // ReSharper disable once CatchAllClause
            catch (Exception exception)
            {
                _Log.LogError(exception, "");
            }

            return new AttendanceStatusType();
        }

        /// <summary>
        /// Gets the attendance status type data.
        /// </summary>
        /// <returns>List of AttendanceStatusType objects.</returns>
        public async Task<List<AttendanceStatusType>> GetAttendanceStatusTypeListAsync()
        {
            return await _database!.Table<AttendanceStatusType>().ToListAsync();
        }

        /// <summary>
        /// Gets the attendance status type by name.
        /// </summary>
        /// <param name="search">The search.</param>
        /// <returns>AttendanceStatusType object.</returns>
        public async Task<AttendanceStatusType?> GetAttendanceStatusTypeByNameAsync(string? search)
        {
            try
            {
                // The match is exact equality on Description. Both the no-match path and the
                // exception path return a new object, so the nullable return type never carries
                // null from this code.
                return (await _database!.Table<AttendanceStatusType>().Where(i => i.Description == search).ToListAsync()).FirstOrDefault() ?? new AttendanceStatusType();
            }
            // ReSharper disable once CatchAllClause
            catch (Exception exception)
            {
                _Log.LogError(exception, "GetAttendanceStatusTypeByName resulted in an exception.");
            }

            return new AttendanceStatusType();
        }

        public async Task<string> GetAttendanceStatusDescription(PrinoVex.Database.Models.Attendance attendance)
        {
            // When no status type matches StatusTypeRowGuid, this returns the Description of a
            // newly constructed AttendanceStatusType.
            return (await _database.Table<PrinoVex.Database.Models.AttendanceStatusType>().FirstOrDefaultAsync(m => m.RowGuid == attendance.StatusTypeRowGuid) ?? new AttendanceStatusType()).Description;
        }

        public async Task DeleteAttendance(Attendance attendance)
        {
            var records = await _database.Table<Attendance>().Where(r => r.RowGuid.Equals(attendance.RowGuid)).ToListAsync();
            // The null-conditional guards treat a null list as zero rows.
            if ((records?.Count ?? 0) > 1)
            {
                _Log.LogInformation("DeleteAttendance() - More then 1 record found for RowGuid: {rowGuid}", attendance.RowGuid);
                foreach (var record in records!)
                    await _database.DeleteAsync(record);
            }
            // If no row matched, a new Attendance is passed on, so DeleteAsync always receives an
            // object.
            Attendance attendanceRecord = records?.FirstOrDefault() ?? new Attendance();
            await _database.DeleteAsync(attendanceRecord);
        }

        public async Task<List<Attendance>> GetAttendanceHistoryForTheDay(DateTime date)
        {
            var results = await _database.Table<Attendance>().ToListAsync();
            // The cutoff is inclusive and has no upper bound. With date set to midnight today,
            // every row entered at or after midnight is returned, including rows from later days.
            results = results.Where(i => i.EntryDate >= date).ToList();
            return results;
        }
        public async Task<List<AttendanceHistory>> GetHistoryForTheDay(DateTime date)
        {
            var results = await _database.Table<AttendanceHistory>().ToListAsync();
            results = results.Where(j => j.EntryDate >= date).ToList();
            return results;
        }
        public async Task<List<Attendance>> GetAttendance()
        {
            // Returns every row without filtering, including rows with IsDeleted set.
            return await _database.Table<Attendance>().ToListAsync();
        }

        public async Task<List<AttendanceHistory>> GetAttendanceHistory()
        {
            return await _database.Table<AttendanceHistory>().ToListAsync();
        }
    }
}
