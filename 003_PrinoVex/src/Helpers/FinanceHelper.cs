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
            var cashTopUps = await App.Engine.Database.GetCashTopupTotalByMetaDataRowGuid(date, EnumPaymentType.cash);

            // The cash taken out is booked as a negative amount, so adding it leaves what remains
            // in the drawer; the wallet top-ups paid in cash are in the drawer too.
            return canteenSaleSummary + dataCollectionStart + cashCorrection + totalCashSkimmed + cashTopUps;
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
