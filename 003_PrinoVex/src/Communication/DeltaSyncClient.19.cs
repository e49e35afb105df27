using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Messages;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

/// <summary>
/// Declares no members of its own, so all behaviour comes from SyncClient.
/// </summary>
internal partial class DeltaSyncClient : SyncClient, IClient
{
}
