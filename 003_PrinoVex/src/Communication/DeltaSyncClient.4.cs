/*
 * Declares DeltaSyncClient as an internal SyncClient subclass implementing IClient, with an empty
 * class body here.
 */
using System.Timers;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Resources.Languages;
using PrinoVex.Services;
using Syncfusion.Maui.Core;
using Common = PrinoVex.Services.Common;

namespace PrinoVex.Communication
{
    internal class DeltaSyncClient : SyncClient, IClient
    {
    }
}
