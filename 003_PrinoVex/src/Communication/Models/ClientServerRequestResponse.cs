namespace PrinoVex.Communication.Models;

/// <summary>
/// Server reply that names the user and host the request came from.
/// </summary>
internal class ClientServerRequestResponse
{
    public ClientServerRequestResponse(string authenticationToken)
    {
        AuthenticationToken = authenticationToken;
    }

    public string AuthenticationToken { get; set; }

    /// <summary>
    /// "Response_" plus the request name, which the client switches on.
    /// </summary>
    public string RequestID { get; set; } = string.Empty;

    public string Data { get; set; } = string.Empty;

    public string Response { get; set; }

    public string RequestUserName { get; set; }

    public string RequestHostName { get; set; }
}
