using System.Net;
using Newtonsoft.Json;

namespace PrinoVex.Communication.Models;

/// <summary>
/// Request details a client sends to the server, including both its own and the server's address.
/// </summary>
internal class ClientServerRequest
{
    public ClientServerRequest(string authenticationToken, IPAddress? remoteIP = null, IPAddress? localIP = null)
    {
        AuthenticationToken = authenticationToken;
        RemoteIP = remoteIP ?? IPAddress.None;
        LocalIP = localIP ?? IPAddress.None;
    }

    /// <summary>
    /// The communications password of the sender; the receiver refuses a request whose token
    /// differs from its own.
    /// </summary>
    public string AuthenticationToken { get; set; }

    public string Request { get; set; } = string.Empty;

    public string Data { get; set; } = string.Empty;

    /// <summary>
    /// Shown in the status bar while the request is sent; it is not sent to the server's
    /// handlers.
    /// </summary>
    public string StatusMessage { get; set; } = string.Empty;

    /// <summary>
    /// The sender's app version, set when the request leaves the queue.
    /// </summary>
    public string Version { get; set; } = string.Empty;

    public string UserName { get; set; }

    public string HostName { get; set; }

    public string IpAddress { get; set; }

    public string OsInfo { get; set; }

    public string Argumenten { get; set; }

    [JsonConverter(typeof(IPAddressJsonConverter))]
    public IPAddress RemoteIP { get; set; }

    [JsonConverter(typeof(IPAddressJsonConverter))]
    public IPAddress LocalIP { get; set; }
}

/// <summary>
/// Writes an address as its text form; Newtonsoft cannot write an IPAddress itself.
/// </summary>
internal class IPAddressJsonConverter : JsonConverter<IPAddress>
{
    public override void WriteJson(JsonWriter writer, IPAddress? value, JsonSerializer serializer)
        => writer.WriteValue(value?.ToString());

    public override IPAddress? ReadJson(JsonReader reader, Type objectType, IPAddress? existingValue, bool hasExistingValue, JsonSerializer serializer)
        => reader.Value is string text && IPAddress.TryParse(text, out var address) ? address : IPAddress.None;
}
