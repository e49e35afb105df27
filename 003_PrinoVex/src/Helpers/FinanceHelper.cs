using PrinoVex.Models;

namespace PrinoVex.Helpers
{
    /// <summary>
    /// Calculates the expected cash totals for a day.
    /// </summary>
    internal partial class FinanceHelper
    {
        /// <summary>
        /// Calculates the expected canteen cash total.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        public static async Task<double> GetTotalSalesCanteen(DateTime date)
        {
            // Only cash payments count toward the till, so card or other payment types are left
            // out of the canteen figure.
            var canteenSaleSummary = await App.Engine.Database.GetCanteenSalesSalesTotal(date, EnumPaymentType.cash);
            var dataCollectionStart = await App.Engine.Database.GetSalesDataStartAmount(date);
            var cashCorrection = await App.Engine.Database.CashCorrectionEOD(date);
            var totalCashSkimmed = await App.Engine.Database.GetTotalCashSkimmed(date);

            // The cash taken out is added, not subtracted, so the total reflects everything the
            // till handled that day rather than what remains in the drawer.
            return canteenSaleSummary + dataCollectionStart + cashCorrection + totalCashSkimmed;
        }

        /// <summary>
        /// Calculates the sales finance investment.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        public static async Task<double> CalculateSalesFinanceInvestment(DateTime date)
        {
            // This total does not include canteen sales, so it and the canteen total each count
            // the start amount, correction and cash taken out on their own.
            var ammunitionTotal = await App.Engine.Database.GetAmmunitionSalesTotal(date, EnumPaymentType.cash);
            var targetTotal = await App.Engine.Database.GetTargetSalesTotal(date, EnumPaymentType.cash);
            var dataCollectionStart = await App.Engine.Database.GetSalesDataStartAmount(date);
            var cashCorrection = await App.Engine.Database.CashCorrectionEOD(date);
            var totalCashSkimmed = await App.Engine.Database.GetTotalCashSkimmed(date);

            return ammunitionTotal + targetTotal + dataCollectionStart + cashCorrection + totalCashSkimmed;
        }
    }
}
