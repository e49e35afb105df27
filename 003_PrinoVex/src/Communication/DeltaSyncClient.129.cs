using PrinoVex.Validation;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using System.Text.Json;
using static System.Net.WebRequestMethods;
using PrinoVex.Database.Services;
using PrinoVex.Database.Helpers;
using System.Data.Common;
using System.Diagnostics.Metrics;


namespace PrinoVex.Communication
{
    partial class DeltaSyncClient : SyncClient, IClient
    {
    }
}
