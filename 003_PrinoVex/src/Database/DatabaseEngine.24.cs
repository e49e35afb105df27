using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        private async Task<bool> DeleteAmmunitionCategoryAsync(Guid rowGuid)
        {
            var category = await GetAmmunitionCategoryByGuid(rowGuid);
            // Only a category that was found and carries a non-empty RowGuid is marked; otherwise
            // false is returned and nothing is written.
            if (category != null && Guid.Empty != category.RowGuid)
            {
                category.IsDeleted = true;
                // Soft delete: the row stays with IsDeleted set, and sendToQueue: false keeps this
                // change off the message queue.
                await SaveAmmunitionCategory(category, sendToQueue: false);
                return true;
            }
            return false;
        }
    }
}
