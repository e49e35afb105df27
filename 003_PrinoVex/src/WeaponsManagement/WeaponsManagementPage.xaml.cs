using PrinoVex.CageRegistrationService;
using PrinoVex.Containers;
using PrinoVex.DatabaseService;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Net8;
using PrinoVex.WeaponsManagement.Controls;
using PrinoVex.WeaponsManagement.Models;
using PrinoVex.WeaponsManagementViewModels;
using Syncfusion.Maui.Popup;

namespace PrinoVex.WeaponsManagement;

public partial class WeaponsManagementPage : ContentPage
{
}
