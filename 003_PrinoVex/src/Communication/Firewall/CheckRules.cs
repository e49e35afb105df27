// Windows firewall rules for the sync ports: the Windows host's (NetFwTypeLib), built only there.
#if WINDOWS
namespace PrinoVex.Communication.Firewall;

using PrinoVex.Communication.Models;
using PrinoVex.Helpers;

using Microsoft.Extensions.Logging;

using static PrinoVex.Helpers.FirewallManager;

internal class CheckRules {
    /// <summary>
    /// The static constructor runs once, on first use of this type, and hands the checks to a
    /// background task that nobody awaits, so startup never waits on firewall queries.
    /// </summary>
    static CheckRules() => Task.Run(() => {
        // The checks run one after another on that task. Only AddPort is guarded, so an exception
        // from IsFirewallEnabled or PortExists ends the task and skips every later check.
        CheckDeltaSync();
        CheckLiveSync();
        CheckPaymentProcessorSync();
        CheckMobileAnnounce();
    });

    /// <summary>Engine.Start calls this; the first use of the type runs the checks above.</summary>
    public static void Start() { }

    private static void CheckDeltaSync() {
        // Each check reads the firewall state again. When the firewall is off, nothing is added or
        // logged.
        if (IsFirewallEnabled()) {
            App.Engine.Logger.LogInformation("Firewall is enabled.");
            // The match is on protocol and port only, so an existing rule under any name counts
            // and prevents a duplicate.
            if (PortExists(Protocol.TCP, CommunicationPorts.DeltaSyncPort) is false) {
                try {
                    AddPort("PrinoVex (Delta Sync)", Protocol.TCP, CommunicationPorts.DeltaSyncPort, true);
                } catch (Exception ex) {
                    // A failure is logged and swallowed so the remaining ports are still checked.
                    App.Engine.Logger.LogError(ex, "");
                    App.Engine.Logger.LogInformation("Unable to create firewall rule for delta sync message bus.");
                }
            } else {
                App.Engine.Logger.LogInformation($"TCP:{CommunicationPorts.DeltaSyncPort} detected in the firewall rules.");
            }
        }
    }

    private static void CheckLiveSync() {
        if (IsFirewallEnabled()) {
            App.Engine.Logger.LogInformation("Firewall is enabled.");
            if (PortExists(Protocol.TCP, CommunicationPorts.LiveSyncPort) is false) {
                try {
                    AddPort("PrinoVex (Live Sync)", Protocol.TCP, CommunicationPorts.LiveSyncPort, true);
                } catch (Exception ex) {
                    App.Engine.Logger.LogError(ex, "");
                    App.Engine.Logger.LogInformation("Unable to create firewall rule for live sync message bus.");
                }
            } else {
                App.Engine.Logger.LogInformation($"TCP:{CommunicationPorts.LiveSyncPort} detected in the firewall rules.");
            }
        }
    }

    private static void CheckPaymentProcessorSync() {
        if (IsFirewallEnabled()) {
            App.Engine.Logger.LogInformation("Firewall is enabled.");
            if (PortExists(Protocol.TCP, CommunicationPorts.PaymentProcessorPort) is false) {
                try {
                    AddPort("PrinoVex (Payment Processor)", Protocol.TCP, CommunicationPorts.PaymentProcessorPort, true);
                } catch (Exception ex) {
                    App.Engine.Logger.LogError(ex, "");
                    App.Engine.Logger.LogInformation("Unable to create firewall rule for payment processor sync message bus.");
                }
            } else {
                App.Engine.Logger.LogInformation($"TCP:{CommunicationPorts.PaymentProcessorPort} detected in the firewall rules.");
            }
        }
    }

    private static void CheckMobileAnnounce() {
        if (IsFirewallEnabled()) {
            App.Engine.Logger.LogInformation("Firewall is enabled.");

            if (PortExists(Protocol.TCP, CommunicationPorts.MobileAnnouncePort) is false) {
                try {
                    AddPort("PrinoVex (Mobile Announce)", Protocol.TCP, CommunicationPorts.MobileAnnouncePort, true);
                } catch (Exception ex) {
                    App.Engine.Logger.LogError(ex, "");
                    App.Engine.Logger.LogInformation("Unable to create firewall rule for Mobile Announce message bus.");
                }
            } else {
                App.Engine.Logger.LogInformation($"TCP:{CommunicationPorts.MobileAnnouncePort} detected in the firewall rules.");
            }
        }
    }
}
#endif
