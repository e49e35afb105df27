#pragma warning disable

namespace PrinoVex;

public partial class AppShell : global::Microsoft.Maui.Controls.Shell
{
	private static nint[] RsaFullPkcs;

	/// <summary>
	/// Runs once before first use of AppShell, leaving RsaFullPkcs as an empty array rather than
	/// null.
	/// </summary>
	static AppShell() => getAbbreviatedMonthNamesgetCanBeCanceled();

	private static void getAbbreviatedMonthNamesgetCanBeCanceled() => RsaFullPkcs = [];

	public AppShell()
	{
		int first = 0, result = 0, third = 0;
		setWindowLeftThisCall(ref first, ref result, ref third, this);
	}

	private static void setWindowLeftThisCall(ref int first, ref int result, ref int third, AppShell instance)
	{
		// Builds the shell's content from the XAML registered for the AppShell type and applies it
		// to the given instance.
		global::Microsoft.Maui.Controls.Xaml.Extensions.LoadFromXaml(instance, typeof(AppShell));
		result = 0;
	}
}
