using System.Security.Cryptography.X509Certificates;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Database.Services;
using PrinoVex.Helpers;
using PrinoVex.Pages;
using PrinoVex.Pages.ViewModels;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using static PrinoVex.Helpers.EnumDescription;
using Formatting = Newtonsoft.Json.Formatting;

namespace PrinoVex.Communication;

/// <summary>
///     A HTTP Server implementation that handles client-server delta synchronization.
/// </summary>
internal partial class DeltaSyncServer
{
}
