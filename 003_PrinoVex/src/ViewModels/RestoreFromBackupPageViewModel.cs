/*
 * Observable form state for restoring from a backup. Each generated property setter raises a
 * change notification for bound views. No validation or restore logic runs here.
 */
namespace PrinoVex.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;


internal partial class RestoreFromBackupPageViewModel : ObservableObject
{
	[ObservableProperty]
	public partial string FileName { get; set; }

	[ObservableProperty]
	public partial string Password1 { get; set; }

	[ObservableProperty]
	public partial string Password2 { get; set; }

	[ObservableProperty]
	public partial string Crc { get; set; }

	/// <summary>
	/// The three mode flags are separate values, and nothing in this class keeps them mutually
	/// exclusive, so any combination can be set.
	/// </summary>
	[ObservableProperty]
	public partial bool IsAttendanceKiosk { get; set; }

	[ObservableProperty]
	public partial bool IsGunCage { get; set; }

	[ObservableProperty]
	public partial bool IsStandAlone { get; set; }

}
