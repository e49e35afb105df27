using PrinoVex.Models;

namespace PrinoVex.Helpers
{
    internal partial class FinanceHelper
    {
        /// <summary>What the day's sales (system bookings left out) brought in, paid the given way.</summary>
        public static async Task<double> GetTotalSoldByDateRange(DateTime date, EnumPaymentType paymentType) =>
            (await App.Engine.Database.GetSalesData(date.Date, true)).Where(i => i.PaymentType == paymentType).Sum(i => i.TotalPrice);
    }
}
