// Stand-in for the control vendor's licence registration (Syncfusion.Licensing). It is the vendor's
// registration of its own key, not the app's licence check: it checks nothing and grants nothing.
namespace Syncfusion.Licensing;

public static class SyncfusionLicenseProvider
{
    /// <summary>Takes the key the app registers at start-up and does nothing with it.</summary>
    public static void RegisterLicense(string licenseKey)
    {
    }
}
