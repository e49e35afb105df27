using PrinoVex.Database;
using PrinoVex.Database.Models;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PrinoVex.Models
{
    /// <summary>
    /// AmmunitionModel()
    /// 
    /// This a model class for an ammunition
    /// It has a set of properties and implementes the ObsevableObject from the CommunityToolKit
    /// 
    /// Note that this class is not a straight copy from the ammunition class in de database. The AmmunitioncategoryRowGuid
    /// for example is accompanied by a new property AmmunitionCategory that contains the description of the category.
    /// 
    /// Last updated 28-12-2024
    /// 
    /// </summary>
    public partial class AmmunitionModel : ObservableObject
    {
        [ObservableProperty] private Guid rowGuid;
        [ObservableProperty] private string vendor;
        [ObservableProperty] private Guid caliberRowGuid;
        [ObservableProperty] private string caliber;
        [ObservableProperty] private Guid ammunitionCategoryRowGuid;
        [ObservableProperty] private uint units;
        [ObservableProperty] private string ammunitionCategory;
        [ObservableProperty] private string description;
        [ObservableProperty] private string barcode;
        [ObservableProperty] private double price;
        [ObservableProperty] private uint amount;
        [ObservableProperty] private uint displayOrder;
        [ObservableProperty] private string grain;
        [ObservableProperty] private string receiptDetails;
        [ObservableProperty] private string fullDetails;
        [ObservableProperty] private uint amountPerUnit;

        /// <summary>
        /// Method assigning properties to an Ammunition from the database, with minimal validation and without cheking for strings being
        /// null or white space
        /// 
        /// Last updated 15-01-2025
        /// </summary>
        public static async Task<AmmunitionModel> Convert(Ammunition ammunition)
        {
            // Convert this a new AmmunitionModel
            AmmunitionModel ammunitionModel = new AmmunitionModel();
            ammunitionModel.RowGuid = ammunition.RowGuid;
            ammunitionModel.Vendor = ammunition.Vendor;

            // Strings are copied as they are, so a null Vendor or Grain shows up as an empty gap
            // in the texts built below.
            ammunitionModel.Description = ammunition.Description;                   
            ammunitionModel.Amount = (uint)ammunition.Amount;
            ammunitionModel.Barcode = ammunition.Barcode;
            ammunitionModel.Price = ammunition.Price;
            ammunitionModel.DisplayOrder = (uint)ammunition.DisplayOrder;
            ammunitionModel.Grain = ammunition.Grain;
            ammunitionModel.AmountPerUnit = ammunition.AmountPerUnit;

            // Get the ammunitioncategory
            var ammunitionCategory = await App.Engine.Database.GetAmmunitionCategoryByGuid(ammunition.AmmunitionCategoryRowGuid);

            // The category should be found, but, just in case..
            ammunitionCategory = ammunitionCategory ?? new AmmunitionCategories();
            // The description is taken from the category that was looked up, or from an empty one
            // when none was found, so a missing category never stops the conversion.
            ammunitionModel.AmmunitionCategory = AmmunitionCategoryModel.FromDatabaseModel(ammunitionCategory).FullDetails;
            // This comes from the category that was looked up, not from
            // ammunition.AmmunitionCategoryRowGuid, so it differs from the stored value when the
            // category was replaced.
            ammunitionModel.AmmunitionCategoryRowGuid = ammunitionCategory.RowGuid;

            // Get the caliber
            var caliber = await App.Engine.Database.GetCaliberByRowGuid(ammunition.CaliberRowGuid);

            // The caliber should be found, but, just in case...
            caliber = caliber ?? new Caliber();
            // A caliber that is not found is replaced by an empty Caliber, so the caliber text
            // comes from a blank record and CaliberRowGuid is that record's value, not
            // ammunition.CaliberRowGuid.
            ammunitionModel.Caliber = CaliberModel.ToCaliberModel(caliber).FullDetails;
            ammunitionModel.CaliberRowGuid = caliber.RowGuid;

            // Integer division, so a partial unit is dropped: an Amount of 250 with AmountPerUnit
            // 100 gives 2 units. An AmountPerUnit of zero throws DivideByZeroException, because
            // both operands are integers.
            ammunitionModel.Units = (uint) (ammunition.Amount / ammunition.AmountPerUnit);

            // Refresh the calculated properties
            ammunitionModel.RefreshFullDetails();
            // Both texts read Vendor and Caliber, so these calls must stay after the caliber
            // lookup and the property assignments.
            ammunitionModel.Receipt();

            return ammunitionModel;
        }

        /// <summary>
        /// Method refreshing the full details based on the vendor, caliber, grain and amount
        /// </summary>
        private void RefreshFullDetails()
        {
            // Refresh the fulldetails of the ammunition
            FullDetails = $"{Vendor} {Caliber} {Grain} ( {Amount} )";
        }

        /// <summary>
        ///  Method setting the receipt line properties
        /// </summary> 
        private void Receipt()
        {
            ReceiptDetails = $"{Vendor} {Caliber}";
     
        }
    }
}
