using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using static System.Net.WebRequestMethods;
using static Microsoft.Maui.ApplicationModel.Permissions;
using static Microsoft.Maui.ApplicationModel.Permissions.StorageRead;
using Microsoft.Extensions.Logging;
using System.Net.Mail;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
}
