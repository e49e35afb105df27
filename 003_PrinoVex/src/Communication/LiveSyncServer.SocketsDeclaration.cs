using System.Net.Sockets;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer;
