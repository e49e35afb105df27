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
    /// <summary>
    /// Milliseconds between two keep-alive requests of a connected sync client.
    /// </summary>
    public const int ConstKeepAliveInterval = 10000;

    /// <summary>
    /// The NetMQ endpoint a server binds: this station's sync address (its setting) and the
    /// service's port.
    /// </summary>
    public static string ServerEndpoint(System.Net.IPAddress address, int port) => "@tcp://" + address + ":" + port;
}
