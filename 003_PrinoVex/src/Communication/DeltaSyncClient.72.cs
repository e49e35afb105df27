using PrinoVex.Database.Models;
using PrinoVex.Communication.Models;
using PrinoVex.Views.Util;
using Makaretu.Dns;
using Microsoft.Extensions.Logging;
using System.Net.Sockets;
using PrinoVex.Common.Logging;
using PrinoVex.Database;
using System.Security.Cryptography;
using PrinoVex.Common;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient: SyncClient, IClient
    {
    }
}
