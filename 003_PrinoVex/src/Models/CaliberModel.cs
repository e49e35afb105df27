using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls;

namespace PrinoVex.Models
{
    public partial class CaliberModel : ObservableObject
    {
        #region Database properties

        /// <summary>
        ///     Gets or sets the name
        /// </summary>
        [ObservableProperty] private string name;

        /// <summary>
        ///     Gets or sets the description
        /// </summary>
        [ObservableProperty] private string description;

        /// <summary>
        ///     Gets or sets the row guid
        /// </summary>
        [ObservableProperty] private Guid rowGuid;

        /// <summary>
        ///     Gets or sets the caliber full name
        /// </summary>
        [ObservableProperty] private string fullDetails;

        #endregion

        /// <summary>
        ///     Create the full details string
        /// </summary>
        private void CreateFullDetails()
        {
            // FullDetails mirrors Name only; Description is not part of it.
            FullDetails = Name;
        }

        /// <summary>
        /// Generated hook for the Name setter, so FullDetails follows every rename, including the
        /// one in the initializer.
        /// </summary>
        partial void OnNameChanged(string value)
        {
            // Raises its own change notice for FullDetails, so bindings update without extra
            // calls.
            CreateFullDetails();
        }

        /// <summary>
        ///     From database model
        /// </summary>
        /// <returns>
        ///     The caliber model
        /// </returns>
        public static CaliberModel ToCaliberModel(PrinoVex.Database.Models.Caliber model)
        {
            // Setting Name through the initializer fills FullDetails, so it is never copied from
            // the database model.
            return new CaliberModel
            {
                Name = model.Name,
                Description = model.Description,
                RowGuid = model.RowGuid
            };
        }
    }
}
