/*
 * Part of the cash management page: the constructor builds the XAML layout, and a member-change
 * handler clears the grid status message and shows the cash management section only when a member
 * is selected.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database;
using PrinoVex.Files;
using PrinoVex.GunCage.Controls;
using PrinoVex.GunCage.PageViewModels;
using PrinoVex.Models;
using PrinoVex.TrainingRegister.Controls;
using Microsoft.Maui.Controls;
using System.Security.Cryptography.X509Certificates;
using ControlMemberData = PrinoVex.TrainingRegister.Controls.RegisterMemberControl.MemberData;
using Microsoft.Maui.Graphics;
using PrinoVex.Database.Models;
using static Microsoft.Maui.ApplicationModel.Permissions;
using View = Microsoft.Maui.Controls.View;
using static Microsoft.Maui.Controls.Element;

namespace PrinoVex.GunCage;

/// <summary>
/// Beheer kassa
/// </summary>
public partial class CashManagementPage : ContentPage
{
    public CashManagementPage()
    {
        InitializeComponent();
    }

    private void RegisterMemberCtrl_MemberIDChanged(object sender, ControlMemberData e)
    {
        _PageViewModel.GridStatusMessageIsVisible = false;
        // The section shows only for a member ID above zero, so an ID of 0 or less hides it; the
        // ID comes from the view model, not from the event argument e.
        _PageViewModel.CashManagementIsVisible = _PageViewModel.MemberData.ID > 0;
    }
}
