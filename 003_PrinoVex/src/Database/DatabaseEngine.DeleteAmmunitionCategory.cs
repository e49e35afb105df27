using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        public async Task<bool> DeleteAmmunitionCategory(Guid rowGuid)
        {
            var category = await GetAmmunitionCategoryByGuid(rowGuid);
            // Only a category that was found and carries a non-empty RowGuid is marked; otherwise
            // false is returned and nothing is written.
            if (category != null && Guid.Empty != category.RowGuid)
            {
                category.IsDeleted = true;
                // Soft delete: the row stays with IsDeleted set, and FromNetMQ: true keeps this
                // change off the message queue.
                await SaveAmmunitionCategory(category, FromNetMQ: true);
                return true;
            }
            return false;
        }
    }
}
