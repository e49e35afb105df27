/*
 * Holds application-wide static state (start time, flags, database engine, settings, biometric
 * service, logged-in member) and opens a window hosting AppShell. The constructor copies the
 * injected biometric service into a static property.
 */
using System.Diagnostics;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Scanner;
using Plugin.Maui.Biometric;

namespace PrinoVex;

public partial class App : Application
{
	public static DateTime           Start { get; }           = DateTime.UtcNow;
	public static AppFlags           Flags { get; internal set; }           = AppFlags.None;

	/// <summary>
	/// Starts as null! so callers see it as non-nullable, which means it must be assigned before
	/// first use.
	/// </summary>
	public static DatabaseEngine     Engine { get; set; }		= null!;
	public static Database_Settings? Settings { get; set; }     = null;


	public         CancellationTokenSource      CancellationTokenSource { get; } = new();
	public static IBiometricAuthentication?     BiometricService        { get; private set; }

	public static string LoggedInMember_User_MemberId { get; set; } = null!;


	public static Member? LoggedInMember { get; set; } = null;
	/// <summary>
	/// False when no member is logged in, because the null-conditional gives null and null is not
	/// true.
	/// </summary>
	public static bool IsAdmin => LoggedInMember?.IsAdmin is true;


    public App(IBiometricAuthentication? biometricService = null)
	{
		BiometricService = biometricService;
		InitializeComponent();
    }

	protected override Window CreateWindow(IActivationState? activationState)
		=> new Window(new AppShell());


	#region Code

	public static void LogMessage(DateTime time, string message)
		=> Debug.WriteLine(time + ": " + message);

	#endregion
}
