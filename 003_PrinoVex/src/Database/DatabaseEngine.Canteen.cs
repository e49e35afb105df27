using Microsoft.Extensions.Logging;
using PrinoVex.Database.Models;
using PrinoVex.Database.Options;
using PrinoVex.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        /// <summary>
        /// Get canteen items with filters applied
        /// </summary>
        public async Task<List<CanteenItems>> GetCanteenItemsAsync(CanteenItemsFilterOptions filterOptions)
        {
            try
            {
                // The filter gets the query by ref, so it may replace it with a narrowed one;
                // unlike the parameterless overload, deleted items are excluded only if the filter
                // does so.
                var query = _database.Table<CanteenItems>();

                // Apply filters
                filterOptions.ApplyFilter(ref query);

                // Order by display order
                return await query.OrderBy(i => i.DisplayOrder).ToListAsync();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new List<CanteenItems>();
            }
        }

        /// <summary>
        /// The day's sales of one payment type and one kind of line (canteen, ammunition, targets).
        /// </summary>
        private async Task<double> GetSalesTotal(DateTime date, EnumPaymentType type, ReceiptItem.eItemType itemType) =>
            (await GetSalesData(date.Date, true)).Where(i => i.PaymentType == type && i.ItemType == itemType).Sum(i => i.TotalPrice);

        public Task<double> GetCanteenSalesSalesTotal(DateTime date, EnumPaymentType type) => GetSalesTotal(date, type, ReceiptItem.eItemType.canteen_sales);

        /// <summary>
        /// The system lines of one name (start amount, corrections, skimmed cash) booked on that day.
        /// </summary>
        private async Task<double> GetSystemLinesTotal(DateTime date, string lineItemName)
        {
            DateTime nextDay = date.Date.AddDays(1);
            List<SalesData> lines = await _database.Table<SalesData>()
                .Where(i => i.MemberRowGuid == _SystemRowGuid && i.LineItemName == lineItemName && !i.IsDeleted
                            && i.LastChangeDate >= date.Date && i.LastChangeDate < nextDay)
                .ToListAsync();
            return lines.Sum(i => i.TotalPrice);
        }

        /// <summary>
        /// The cash in the till at the start of that day, as the day's start was booked.
        /// </summary>
        public Task<double> GetSalesDataStartAmount(DateTime date) => GetSystemLinesTotal(date, "Start - contant in kas");

        /// <summary>
        /// The start-of-day cash corrections of that day.
        /// </summary>
        public Task<double> CashCorrection(DateTime date) => GetSystemLinesTotal(date, "!!Kas correctie (begin dag)!!");

        /// <summary>
        /// The start amount of the last day before this one that had one booked.
        /// </summary>
        public async Task<double> GetStartAmountPreviousReport(DateTime date)
        {
            DateTime day = date.Date;
            SalesData previous = await _database.Table<SalesData>()
                .Where(i => i.MemberRowGuid == _SystemRowGuid && i.LineItemName == "Start - contant in kas" && !i.IsDeleted && i.LastChangeDate < day)
                .OrderByDescending(i => i.LastChangeDate)
                .FirstOrDefaultAsync();
            return previous?.TotalPrice ?? 0;
        }

        /// <summary>
        /// The member whose number a member card's barcode carries (as the register control reads a
        /// scan); null when it is no member number or no member has it.
        /// </summary>
        public async Task<MemberData?> GetSingleMemberFromBarcodeAsync(string barcode)
        {
            if (!int.TryParse(barcode?.Trim(), out int memberID))
                return null;
            ShooterDataModel member = await GetMemberDataByMemberID(memberID);
            return member == null || member.RowGuid == Guid.Empty ? null : await MemberData.Convert(member);
        }
    }
}
