using Microsoft.Maui.Controls;
using PrinoVex.Controls;
using PrinoVex.CustomControls;
using PrinoVex.Gun;
using PrinoVex.Gun.Services;
using PrinoVex.Helpers.Base;
using PrinoVex.Interfaces;
using Microsoft.Win32;
using System.Net.Http;

using PrinoVex.Services;
using PrinoVex.Service;
using PrinoVex.Gun.Models;
using Microsoft.Maui.Networking;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Networking.Connectivity;
using Windows.Security.Cryptography.Certificates;
using Microsoft.Maui.Storage;

namespace PrinoVex.Views
{
    public partial class LoginPage : BrivevioContentPage, IContentPageBusyIndicator
    {
    }
}
