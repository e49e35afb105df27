namespace PrinoVex.Communication;

/// <summary>
/// Fixed ports; each service needs its own, so values must stay distinct and match on client and
/// server.
/// </summary>
internal class CommunicationPorts
{
    public static ushort PoortPcBrilelor { get; } = 5014;

    public static ushort PoortCas { get; } = 5012;

    public static ushort PoortBrilelorBasis { get; } = 5013;

    public static ushort PoortPcEventlog { get; } = 5015;
}
