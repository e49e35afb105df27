/*
 * Holds a stored weapon category as an observable model for UI binding; the toolkit generates a
 * change-notifying public property for each private field, and FromEntity fills all four from one
 * record.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
namespace PrinoVex.Models
{
    public partial class WeaponCategoryModel : ObservableObject
    {
        [ObservableProperty] 
        private string? name;
        [ObservableProperty] 
        private int experienceLevel;
        [ObservableProperty] 
        private string? description;
        [ObservableProperty] 
        private Guid rowGuid;
        /// <summary>
        /// Copies the values once, so later edits to the returned model do not change w.
        /// </summary>
        public static WeaponCategoryModel FromEntity(WeaponCategory w)
        {
            return new WeaponCategoryModel
            {
                Name = w.Name,
                Description = w.Description,
                ExperienceLevel = w.ExperienceLevel,
                RowGuid = w.RowGuid
            };
        }
    }
}
