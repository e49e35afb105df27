using SQLite;
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
      
        // ============================================================
        // === ADVANCED QUERIES =======================================
        // ============================================================

        #region HandicapCard

        /// <summary>
        /// Gets sales totals by payment type for a specific date
        /// </summary>
        public async Task<double> GetSalesForDateAsync(EnumPaymentType type, DateTime date)
        {
            var salesData = await GetSalesData(date, true);

            // Only sales with this payment method count. Materializing with a collection
            // expression lets the same variable be reused as a list.
            salesData = [.. salesData.Where(x => x.PaymentType == type)];

            // When no sale matches, Sum over the empty sequence returns 0, so callers get 0 rather
            // than an error.
            return salesData.Sum(x => x.TotalPrice);
        }



        /// <summary>
        /// Gets the shooters with card authorization that are not deleted, ordered by name
        /// </summary>
        public async Task<List<ShooterDataModel>> GetShootersWithLicenseAsync()
        {
            // SQLite evaluates both the filter and the ordering, so only matching rows are loaded.
            return await _database.Table<ShooterDataModel>()
                .Where(i => i.CardAuthorization == true && !i.IsDeleted)
                .OrderBy(i => i.Naam)
                .ToListAsync();
        }

        #endregion

        #region SYTAREX_Cards
        /// <summary>
        /// Gets the SYTAREX cards of a member for a type, caliber and year that are not deleted
        /// </summary>
        public async Task<List<SytarexCards>> GetSytarexCardsAsync(Guid sytarexTypeRowGuid, Guid memberRowGuid, Guid sytarexCaliberRowGuid, int sytarexYear)
        {
            // All five conditions must hold. Several cards can match, and an empty list is
            // returned when none do.
            return await _database.Table<SytarexCards>()
                .Where(i => i.SytarexTypeRowGuid == sytarexTypeRowGuid &&
                           i.MemberRowGuid == memberRowGuid &&
                           i.CaliberRowGuid == sytarexCaliberRowGuid &&
                           i.SytarexYear == sytarexYear &&
                           !i.IsDeleted)
                .ToListAsync();
        }


        #endregion
    }
}
