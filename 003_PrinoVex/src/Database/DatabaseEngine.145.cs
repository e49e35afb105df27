/*
 * Runs a start-of-day routine. It reads the stored last-start record, refreshes it, and returns if
 * that record's date is today or later. Otherwise it passes each of today's attendances a status
 * type chosen from its last history entry, rolls over the year when the year differs, and saves
 * the StartOfDayRoutine setting.
 */
using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {

        private async Task YearSetupInformation()
        {
            // It falls back to a default record when deserialization yields null, and it is read
            // before the update so the check below compares the previous start.
            LastAppStartData lastStartData = Newtonsoft.Json.JsonConvert.DeserializeObject<LastAppStartData>((await LoadSetting("LastAppStartData")).Value) ?? new LastAppStartData();

            await UpdateLastStartData();

            if (lastStartData.LastAppStartDate.Date >= DateTime.Now.Date)
                return;

            await RollOverNewDayAttendance();

            // A new day within the same year needs nothing beyond the attendance step above.
            if (lastStartData.LastAppStartDate.Year == DateTime.Now.Year)
            {
                // new day
            }
            else
            {
                // new year
                await RollOverNewYear(lastStartData);

            }


            await SaveSetting(new Setting() { Key = "StartOfDayRoutine", Value = "True" }, true);
        }

        private async Task RollOverNewDayAttendance()
        {
            List<Attendance> attendances = await getTodayAttendances();

            foreach (Attendance tempattendance in attendances)
            {
                AttendanceHistory? lastHistory = await getHistory(tempattendance.Id);

                // No history gives Ontime, Ontime gives GenalAbsent and GenalAbsent gives
                // LongAbsent; any other type is skipped.
                if (lastHistory is null)
                {
                    AttendanceStatusType ontime = await getTypeByTypeName("Ontime");
                    refactedDatabaseVerfy1(tempattendance, ontime);
                }
                else if (lastHistory.Type.TypeName == "Ontime")
                {
                    AttendanceStatusType generaladbsent = await getTypeByTypeName("GenalAbsent");
                    resobarsoutlackendbreak(tempattendance, generaladbsent);
                }
                else if (lastHistory.Type.TypeName == "GenalAbsent")
                {
                    AttendanceStatusType LongAbsentName = await getTypeByTypeName("LongAbsent");
                    SetTomorrowValuesbool(tempattendance, LongAbsentName);
                }
            }

            readNewDatabase();
        }
    }
}
