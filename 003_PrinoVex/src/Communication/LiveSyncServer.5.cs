using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Database.REST_API;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Printing.Controllers;
using EASendMail;
using FluentFTP;
using Microsoft;
using Microsoft.Extensions.Logging;
using Makaretu.Dns;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using Syncfusion.Maui.Themes;
using Syncfusion.Pdf;
using WinRT;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
}
