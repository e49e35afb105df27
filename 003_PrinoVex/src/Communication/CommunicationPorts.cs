/*
 * Read-only static port numbers for the mobile announce, payment processor, delta sync and live
 * sync services.
 */
namespace PrinoVex.Communication;

internal class CommunicationPorts
{
    public static ushort MobileAnnouncePort { get; } = 5014;

    public static ushort PaymentProcessorPort { get; } = 5012;

    public static ushort DeltaSyncPort { get; } = 5013;

    public static ushort LiveSyncPort { get; } = 5015;
}
