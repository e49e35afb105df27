using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Communication.Models;
using PrinoVex.Controls;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Application = Microsoft.Maui.Controls.Application;

namespace PrinoVex.Pages;

public partial class ShooterDetails
{

}
