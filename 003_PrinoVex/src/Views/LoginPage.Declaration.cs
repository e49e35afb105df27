using Microsoft.Maui.Controls;
using PrinoVex.Controls;
using PrinoVex.CustomControls;
using PrinoVex.Interfaces;
using Microsoft.Win32;
using System.Net.Http;

using PrinoVex.Services;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace PrinoVex.Views
{
    public partial class LoginPage : BrivevioContentPage, IContentPageBusyIndicator
    {
    }
}
