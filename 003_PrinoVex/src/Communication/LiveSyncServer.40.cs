using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using EASendMail;
using Newtonsoft.Json;
using HttpResponse = PrinoVex.Communication.Models.HttpResponse;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
    }
}
