/*
 * Wraps a database SytarexTypes record in an observable model for UI binding. The async factory
 * copies the record's fields, then queries the caliber whose row guid is the record's default
 * caliber and stores that caliber's name. FullDetails is not copied but derived from Name through
 * the generated change hook.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Database.Models;

namespace PrinoVex.SYTAREX.Models
{
    public partial class SytarexTypeModel : ObservableObject
    {
        [ObservableProperty]
        public partial string Name { get; set; }

        /// <summary>
        /// Runs on every Name change, including the initializer in FromSytarexTypeAsync, so FullDetails
        /// tracks Name without being set separately.
        /// </summary>
        partial void OnNameChanged(string value)
        {
            CreateFullDetails();
        }

        /// <summary>
        /// Not on the record itself; only the factory fills it, from the caliber lookup.
        /// </summary>
        [ObservableProperty]
        public partial string CaliberName { get; set; }

        [ObservableProperty]
        public partial string FullDetails { get; set; }

        [ObservableProperty]
        public partial string Description { get; set; }

        [ObservableProperty]
        public partial Guid RowGuid { get; set; }

        [ObservableProperty]
        public partial Guid DefaultSytarexCaliber { get; set; }

        [ObservableProperty]
        public partial bool MultipleCalibersAllowed { get; set; }

        /// <summary>
        /// FullDetails currently mirrors Name exactly, so any Name assignment overwrites it.
        /// </summary>
        void CreateFullDetails()
        {
            FullDetails = Name;
        }

        public static async Task<SytarexTypeModel> FromSytarexTypeAsync(SytarexTypes sytarexType)
        {
            // Initializer assignments go through the generated setters, so setting Name here
            // already fills FullDetails.
            var result = new SytarexTypeModel()
            {
                Name = sytarexType.Name,
                Description = sytarexType.Description,
                RowGuid = sytarexType.RowGuid,
                RowID = sytarexType.ID,
                DefaultSytarexCaliber = sytarexType.DefaultSytarexCaliber,
                MultipleCalibersAllowed = sytarexType.MultipleCalibersAllowed,
            };

            // The caliber name needs a second awaited query, so the model is complete only once
            // this task finishes.
            var defaultCaliberInfo = await App.Engine.Database.GetCaliberByRowGuid(sytarexType.DefaultSytarexCaliber);
            result.CaliberName = defaultCaliberInfo.Name;

            return result;
        }
    }
}
