using System.Net.Sockets;
using Azure;
using Azure.AI.Vision.ImageAnalysis;
using PrinoVex.Enums;
using PrinoVex.GunCage;
using PrinoVex.Helpers;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace PrinoVex.Views;

public partial class EnrollMatchShooterPage : ContentPage
{
}
