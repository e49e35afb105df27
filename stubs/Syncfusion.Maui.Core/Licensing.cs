// Stand-in for Syncfusion.Maui.Core (not served here): the controls' licence check. No key can be
// validated here, so every control counts as unlicensed and says so on the trace; it still works.
using System.Diagnostics;

namespace Syncfusion.Maui.Core
{
    public static class LicenseHelper
    {
        public static bool ValidateLicense(Element element, bool isTrial, Syncfusion.Licensing.Platform platform, string version)
        {
            var key = Syncfusion.Licensing.SyncfusionLicenseProvider.RegisteredKey;
            Trace.TraceWarning($"{element.GetType().Name}: {(key is null ? "no licence key is registered" : "the registered licence key is not valid")} for {platform}.");
            return false;
        }
    }
}
