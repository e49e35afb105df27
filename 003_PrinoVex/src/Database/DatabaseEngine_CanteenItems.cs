using PrinoVex.Database.Models;
using System;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        #region Reset

        /// <summary>
        /// Adds the four favourite drinks, coffee and tea at 1.00 and soft drink and beer at 1.50.
        /// Each save's result is discarded. Each item gets a new RowGuid, so repeated calls create
        /// new identities rather than matching earlier rows.
        /// </summary>
        public async Task ResetCanteenItems()
        {
            _ = await SaveCanteenItem(new CanteenItems()
            {
                LineItemName = "Koffie",
                PricePerItem = 1.00,
                Favorite = true,
                RowGuid = Guid.NewGuid()
            }, true);

            _ = await SaveCanteenItem(new CanteenItems()
            {
                LineItemName = "Thee",
                PricePerItem = 1.00,
                Favorite = true,
                RowGuid = Guid.NewGuid()
            }, true);

            _ = await SaveCanteenItem(new CanteenItems()
            {
                LineItemName = "Frisdrank",
                PricePerItem = 1.50,
                Favorite = true,
                RowGuid = Guid.NewGuid()
            }, true);

            _ = await SaveCanteenItem(new CanteenItems()
            {
                LineItemName = "Bier",
                PricePerItem = 1.50,
                Favorite = true,
                RowGuid = Guid.NewGuid()
            }, true);
        }
        #endregion Reset

    }
}
