using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Document.Models;
using PrinoVex.Iec;
using PrinoVex.Iec.Models;
using PrinoVex.Mqtt;
using PrinoVex.Mqtt.Models;
using PrinoVex.Printers.Models;
using PrinoVex.Shared;
using PrinoVex.Shared.Models;
using PrinoVex.Sync;
using PrinoVex.Utils;
using PrinoVex.WhatsApp;
using PrinoVex.WhatsApp.Models;
using Newtonsoft.Json;
using System.Net.Sockets;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
    }
}
