#nullable disable warnings

using PrinoVex.Database.Models;
using System.Net.Sockets;
using System.Text.Json;
using PrinoVex.Classes;
using PrinoVex.Communication.Models;
using PrinoVex.Communication.Models.BaseModels;
using PrinoVex.Services;
using PrinoVex.Services.Registry;
using PrinoVex.Classes.Pages.About;
using EASendMail;
using bpac;
using System.Net.NetworkInformation;
using PrinoVex.Classes.Pages.Member.Details.BusinessCard;
using PrinoVex.Database;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
    }
}
