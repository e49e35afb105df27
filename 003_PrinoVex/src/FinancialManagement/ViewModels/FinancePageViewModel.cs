using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using PrinoVex.FinancialManagement.Models;
using PrinoVex.Models;

namespace PrinoVex.FinancialManagement.ViewModels;

/// <summary>
/// ViewModel for the Finance Page, holding navigation and popup state across the finance views.
/// </summary>
internal partial class FinancePageViewModel : ObservableObject
{
    /// <summary>
    /// Gets or sets the currently active menu item in the finance page navigation.
    /// </summary>
    [ObservableProperty]
    EnumFinanceMenuItems activeMenuItem;

    /// <summary>
    /// Gets or sets a value indicating whether the finance manager option is enabled.
    /// </summary>
    [ObservableProperty]
    bool financeManager;

    /// <summary>
    /// Gets or sets the currently selected member data for attendance editing.
    /// </summary>
    [ObservableProperty]
    MemberData popupMemberData;

    /// <summary>
    /// Gets or sets the currently selected attendance record for editing.
    /// </summary>
    [ObservableProperty]
    Attendance popupAttendanceData;

    /// <summary>
    /// Gets or sets the popup width for display purposes.
    /// </summary>
    [ObservableProperty]
    double popupWidth;

    /// <summary>
    /// Gets or sets the popup height for display purposes.
    /// </summary>
    [ObservableProperty]
    double popupHeight;
}
