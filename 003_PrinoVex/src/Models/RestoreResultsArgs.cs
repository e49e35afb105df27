/*
 * Restore outcome flags; MainPage saves IsGunCage and IsAttendanceKiosk as settings.
 */
namespace PrinoVex.Models;

public partial class RestoreResultsArgs : ConsoleCommand
{
    public bool IsStandAlone { get; set; }
    public bool IsGunCage { get; set; }
    public bool IsAttendanceKiosk { get; set; }
}
