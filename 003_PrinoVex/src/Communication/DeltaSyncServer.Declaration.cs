using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PrinoVex.Communication;

/// <summary>
/// Delta Sync server.
/// </summary>
internal partial class DeltaSyncServer
{
}
