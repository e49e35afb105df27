using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Communication.Models;
using PrinoVex.Controls;
using PrinoVex.Database.Models;
using PrinoVex.Database.Services;
using PrinoVex.Helpers;
using PrinoVex.Pages.ViewModels;
using static PrinoVex.Helpers.EnumDescription;
using Application = Microsoft.Maui.Controls.Application;
using AttendanceState = PrinoVex.Database.Models.AttendanceState;

namespace PrinoVex.Pages;

public partial class ShooterDetails
{

}
