using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.WeaponsManagement.Models;
using PrinoVex.WeaponsManagement.Controls;
using PrinoVex.WeaponsManagementViewModels;
using Syncfusion.Maui.Popup;

namespace PrinoVex.WeaponsManagement;

public partial class WeaponsManagementPage : ContentPage
{
    public WeaponsManagementPage()
    {
        InitializeComponent();
        BindingContext = new WeaponsManagementPageViewModel();
    }
}
