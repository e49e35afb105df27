namespace PrinoVex.Communication;

public class CommunicationParameters
{
    /// <summary>
    /// NetMQReceiveTimeout is the time in milliseconds that the NetMQ socket will wait for a response before giving up.
    /// </summary>
    public static int NetMQReceiveTimeoutMs { get; set; } = 5000;
    /// <summary>
    /// Fixed 300000 ms, five minutes, apart from the adjustable 5000 ms default above.
    /// </summary>
    public const int ConstNetMQReceiveTimeout = 300000;
}
