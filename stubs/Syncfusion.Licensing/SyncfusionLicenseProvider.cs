// Stand-in for Syncfusion.Licensing (not served here): the app registers its key; the controls'
// licence check (Syncfusion.Maui.Core's LicenseHelper) validates none.
namespace Syncfusion.Licensing
{
    public enum Platform
    {
        MAUI,
    }

    public static class SyncfusionLicenseProvider
    {
        public static string? RegisteredKey { get; private set; }

        public static void RegisterLicense(string licenseKey) => RegisteredKey = licenseKey;
    }
}
