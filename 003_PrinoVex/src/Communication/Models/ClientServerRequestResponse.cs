namespace PrinoVex.Communication.Models;

/// <summary>
/// Server reply that names the user and host the request came from.
/// </summary>
internal class ClientServerRequestResponse
{
    public string Response { get; set; }

    public string RequestUserName { get; set; }

    public string RequestHostName { get; set; }
}
