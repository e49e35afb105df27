using PrinoVex.Database.Models;

namespace PrinoVex.Models
{
    public partial class AmmunitionModel
    {
        /// <summary>
        /// Books a stock movement of this ammunition: the count is added to the stock or taken
        /// from it, and the stock is saved.
        /// </summary>
        public async Task WriteStockMovement(bool addToStock, int count)
        {
            Ammunition ammunition = await App.Engine.Database.GetAmmunitionByGuid(RowGuid);
            if (ammunition.RowGuid == Guid.Empty)
                return;

            ammunition.Amount = Math.Max(0, ammunition.Amount + (addToStock ? count : -count));
            await App.Engine.Database.SaveAmmunition(ammunition, false);
            Amount = (uint)ammunition.Amount;
        }
    }
}
