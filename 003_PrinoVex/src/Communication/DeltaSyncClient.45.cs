/*
 * Resolves a conflict between a local and a server attendance record by keeping the later-changed
 * one and logging which side won.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Microsoft.Maui.Storage;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Ties go to the server: equal DateChanged values fail the strict comparison and take the else
    /// branch.
    /// </summary>
    private async Task SyncAttendance(Attendance localrecord, Attendance? serverrecord)
    {
        // vergelijk datum / tijd van wijzigingen
        if (localrecord.DateChanged > serverrecord.DateChanged)
        {
            App.Engine.Log($"Lokale registratie {localrecord.Id} gewijzigd op {localrecord.DateChanged} is nieuwer dan server registratie {serverrecord.Id} gewijzigd op {serverrecord.DateChanged}", CommLogTarget, nameof(SyncClient), nameof(SyncAttendance));
            // The local record is newer, so it is saved as the server record.
            await SaveLocaleAttendanceAsServerAttendance(localrecord);
        }
        else
        {
            App.Engine.Log($"Server registratie {serverrecord.Id} gewijzigd op {serverrecord.DateChanged} is nieuwer dan lokale registratie {localrecord.Id} gewijzigd op {localrecord.DateChanged}", CommLogTarget, nameof(SyncClient), nameof(SyncAttendance));
            // The server record is newer or equally recent, so its data is saved locally.
            await SaveServerAttendanceAsLocaleAttendance(localrecord, serverrecord);
        }
    }
}
