// Telemetry stand-in for the New Relic MAUI plug-in: there is no telemetry service here, so the
// agent starts nothing and the events the app records go nowhere.
namespace NewRelic.MAUI
{
    public static class Api
    {
        public static void RecordCustomEvent(string eventType, IDictionary<string, object?>? attributes = null)
        {
        }
    }
}

namespace NewRelic.MAUI.Plugin
{
    public enum LogLevel
    {
        WARNING,
    }

    /// <summary>The agent's start settings, taken as the app passes them and not used.</summary>
    public class AgentStartConfiguration
    {
        public AgentStartConfiguration(params object[] settings)
        {
        }
    }

    public interface INewRelicMethods
    {
        void HandleUncaughtException(bool shouldThrowFormattedException = true);
        void Start(string applicationToken, AgentStartConfiguration? agentConfig = null);
    }

    public static class CrossNewRelic
    {
        public static INewRelicMethods Current { get; } = new Agent();

        private sealed class Agent : INewRelicMethods
        {
            public void HandleUncaughtException(bool shouldThrowFormattedException = true)
            {
            }

            public void Start(string applicationToken, AgentStartConfiguration? agentConfig = null)
            {
            }
        }
    }

    public static class NewRelic
    {
        public static void RecordCustomEvent(string eventType, IDictionary<string, object> attributes)
        {
        }
    }
}

namespace NewRelic.MAUIPlugin
{
    public static class NewRelic
    {
        /// <summary>No toast service here: the message goes to the trace log.</summary>
        public static void ShowToast(string message) => System.Diagnostics.Trace.WriteLine($"NewRelic: {message}");
    }
}
