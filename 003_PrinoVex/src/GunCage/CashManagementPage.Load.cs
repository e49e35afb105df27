/*
 * Fills the page's view model with sales totals for cash, ideal and credit payments, plus
 * correction and start-amount values queried from the app database for the current time.
 */
using PrinoVex.GunCage.PageViewModels;
using System.Threading.Tasks;

namespace PrinoVex.GunCage;

public partial class CashManagementPage : ContentPage
{

    public delegate void NextHandler(CashManagementPage source, EventArgs args);

    /// <summary>
    /// Each query is awaited before the next starts, so properties fill in order, and an exception
    /// stops all later assignments.
    /// </summary>
    private async Task Load()
    {
        _PageViewModel.SalesTotal = await App.Engine.Database.GetSalesAmountByType(PrinoVex.Models.EnumPaymentType.cash);
        _PageViewModel.IdealSalesTotal = await App.Engine.Database.GetSalesAmountByType(PrinoVex.Models.EnumPaymentType.ideal);
        _PageViewModel.CreditSalesTotal = await App.Engine.Database.GetSalesAmountByType(PrinoVex.Models.EnumPaymentType.credit);

        // DateTime.Now is read anew for each call, so these queries may receive slightly different
        // times.
        _PageViewModel.CashCorrectionEOB = await App.Engine.Database.CashCorrectionEOD(DateTime.Now);
        _PageViewModel.CashCorrectionSOB = await App.Engine.Database.CashCorrection(DateTime.Now);

        _PageViewModel.StartAmountPreviousReport = await App.Engine.Database.GetStartAmountPreviousReport(DateTime.Now);
        _PageViewModel.StartAmount = await App.Engine.Database.GetSalesDataStartAmount(DateTime.Now);
    }
}
