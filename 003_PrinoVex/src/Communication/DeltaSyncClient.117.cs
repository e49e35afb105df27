using PrinoVex.Communication.Models;
using Newtonsoft.Json;
using System.Net.Http;
using PrinoVex.helper;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using PrinoVex.Database.Models;
using Newtonsoft.Json.Linq;
using PrinoVex.Hardware;
using PrinoVex.Views;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
    }
}
