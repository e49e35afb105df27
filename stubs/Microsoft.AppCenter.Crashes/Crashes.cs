// Crash reporting stand-in for App Center's Crashes: there is no crash reporting service here, so
// a tracked error is written to the trace.
namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception) =>
            System.Diagnostics.Trace.TraceError(exception.ToString());
    }
}
