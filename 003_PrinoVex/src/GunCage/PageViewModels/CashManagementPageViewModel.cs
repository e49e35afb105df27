/*
 * Holds the state of a cash management page: which of the member registration, member overview and
 * cash management panels is shown, a status message, and the register's money figures. Changing
 * the sales total, either cash correction, the start amount or the previous report's start amount
 * runs UpdateTotal, so TotalCashInRegister is recomputed on each such change without the view
 * having to ask for it. ResetSessionAsync returns all of this to the starting state for a new
 * session.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Models;
using System.Security.Cryptography;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.ListView;

namespace PrinoVex.GunCage.PageViewModels;

internal partial class CashManagementPageViewModel : ObservableObject
{
    [ObservableProperty]
    public partial string StatusMessage { get; set; }
    [ObservableProperty]
    public partial MemberData MemberData { get; set; }
    [ObservableProperty]
    public partial bool RegisterMemberCtrlIsVisible { get; set; }
    [ObservableProperty]
    public partial bool MemberOverviewCtrlIsVisible { get; set; }
    [ObservableProperty]
    public partial bool GridStatusMessageIsVisible { get; set; }

    [ObservableProperty]
    public partial bool CashManagementIsVisible { get; set; }
    [ObservableProperty]
    public partial string TotalMembersRegistered { get; set; }
    [ObservableProperty]
    public partial string MembersRegistered { get; set; }
    [ObservableProperty]
    public partial Color StatusMessageColor { get; set; }
    [ObservableProperty]
    public partial double SalesTotal { get; set; }
    
    partial void OnSalesTotalChanged(double value)
    {
        UpdateTotal();
    }
    [ObservableProperty]
    public partial double TotalCashInRegister { get; set; }
    [ObservableProperty]
    public partial double CreditSalesTotal { get; set; }
    [ObservableProperty]
    public partial double IdealSalesTotal { get; set; }
    [ObservableProperty]
    public partial double StartAmount { get; set; }
    partial void OnStartAmountChanged(double value)
    {
        UpdateTotal();
    }
    [ObservableProperty]
    public partial double StartAmountPreviousReport { get; set; }
    partial void OnStartAmountPreviousReportChanged(double value)
    {
        UpdateTotal();
    }
    [ObservableProperty]
    public partial double CashCorrectionSOB { get; set; }
    partial void OnCashCorrectionSOBChanged(double value)
    {
        UpdateTotal();
    }
    [ObservableProperty]
    public partial double CashCorrectionEOB { get; set; }
    partial void OnCashCorrectionEOBChanged(double value)
    {
        UpdateTotal();
    }
    [ObservableProperty]
    public partial Guid MemberRowGuid { get; set; }

    /// <summary>
    /// Starts with only the registration panel shown; the other visibility flags keep their default
    /// of false.
    /// </summary>
    public CashManagementPageViewModel()
    {
        MemberData = new MemberData();
        RegisterMemberCtrlIsVisible = true;
        StatusMessageColor = Colors.White;
    }

    internal async Task ResetSessionAsync()
    {
        // The member data is cleared and awaited before any panel or figure is reset.
        await MemberData.Clear();

        // 1. Reset UI visibility between different sessions.
        RegisterMemberCtrlIsVisible = true;
        MemberOverviewCtrlIsVisible = false;
        CashManagementIsVisible = false;

        // 2. Reset values in the view model to prevent "data leakage" between sessions.
        SalesTotal = 0;
        // Each zero given to a summand fires its change handler and recomputes the total, so
        // TotalCashInRegister may be set again by the lines below; it still ends at zero because
        // all of its summands do. A summand that is already zero fires no handler.
        TotalCashInRegister = 0;
        CreditSalesTotal = 0;
        IdealSalesTotal = 0;
        StartAmount = 0;
        StartAmountPreviousReport = 0;
        CashCorrectionSOB = 0;
        CashCorrectionEOB = 0;
        MemberRowGuid = Guid.Empty;
    }

    /// <summary>
    /// Adds sales, both cash corrections and the previous report's start amount. For example, 120 +
    /// (-5) + 10 + 50 gives 175.
    /// </summary>
    private void UpdateTotal()
    {
        // This method should only calculate the total.
        TotalCashInRegister = SalesTotal + CashCorrectionEOB + CashCorrectionSOB + StartAmountPreviousReport;
    }
}
