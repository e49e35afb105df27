/*
 * Fills the page's view model with sales totals from the database the first time the page loads,
 * and leaves the page when a button handler finds every entry complete. Both button handlers pop
 * the page before raising Next.
 */
using PrinoVex.Core;
using PrinoVex.Models;

namespace PrinoVex.GunCage;

public partial class CashManagementPage : ContentPage
{
    /// <summary>
    /// Lets Load query the database only once for this page instance.
    /// </summary>
    bool firstEntry = true;
    private async void SetPayIphone(BrivevioButton button)
    {
        if (await AllEntriesComplete())
        {
            // Next is raised only after the pop finishes.
            await Navigation.PopAsync();
            Next?.Invoke(this, null);
        }
    }

    private async void EnterArchery(BrivevioButton button)
    {
        if (await AllEntriesComplete())
        {
            await Navigation.PopAsync();
            Next?.Invoke(this, null);
        }
    }

    private async void ContentPage_Loaded(object sender, EventArgs e)
    {
        await Load();
    }

    private async Task Load()
    {
        if (!firstEntry)
            return;

        // Cleared before the awaits, so a second Loaded arriving during the queries returns early.
        firstEntry = false;
        _PageViewModel.SalesTotal = await App.Engine.Database.GetSalesTotal();
        _PageViewModel.IdealSalesTotal = await App.Engine.Database.GetSalesAmountByType(EnumPaymentType.ideal);
        _PageViewModel.CreditSalesTotal = await App.Engine.Database.GetSalesAmountByType(EnumPaymentType.credit);
        // Both fields receive the same query result.
        _PageViewModel.CashCorrectionSOB = await App.Engine.Database.GetStartAmountPreviousReport(DateTime.Now);
        _PageViewModel.StartAmount = await App.Engine.Database.GetStartAmountPreviousReport(DateTime.Now);
    }
}
