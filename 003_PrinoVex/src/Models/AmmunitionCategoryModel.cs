using CommunityToolkit.Mvvm.ComponentModel;

namespace PrinoVex.Models;

/// <summary>
/// Observable model for AmmunitionCategories to support data binding in views.
/// </summary>
public partial class AmmunitionCategoryModel : ObservableObject {
    [ObservableProperty]
    private System.Guid rowGuid;

    [ObservableProperty]
    private string name = string.Empty;

    [ObservableProperty]
    private string description = string.Empty;

    [ObservableProperty]
    private bool isForSale;

    /// <summary>
    /// The guid of the caliber of this category.
    /// </summary>
    [ObservableProperty]
    private System.Guid caliberRowGuid;

    [ObservableProperty]
    private string fullDetails = string.Empty;

    [ObservableProperty]
    private int stockLevel;

    [ObservableProperty]
    private int selectedCaliberIndex;
    
    /// <summary>
    /// Converts AmmunitionCategories database model to AmmunitionCategoryModel.
    /// </summary>
    public static AmmunitionCategoryModel FromDatabaseModel(PrinoVex.Database.Models.AmmunitionCategories category) {
        // FullDetails is still filled here, because each property set in the initializer fires its
        // change hook; with IsForSale true and Name "9mm" it becomes "9mm (Voor de verkoop: Ja)".
        return new AmmunitionCategoryModel {
            RowGuid = category.RowGuid,
            Name = category.Name,
            Description = category.Description,
            IsForSale = category.IsForSale,
            CaliberRowGuid = category.CaliberRowGuid,
            StockLevel = category.StockLevel
        };
    }

    /// <summary>
    /// Updates this model with values from another model.
    /// </summary>
    public void UpdateFromModel(AmmunitionCategoryModel category) {
        // RowGuid and CaliberRowGuid are left untouched, so the updated model keeps its own
        // identity and caliber link.
        Name = category.Name;
        Description = category.Description;
        IsForSale = category.IsForSale;
        StockLevel = category.StockLevel;
    }

    /// <summary>
    /// Creates a full details string for the ListView.
    /// </summary>
    public void CreateFullDetails() {
        FullDetails = $"{Name} (Voor de verkoop: {(IsForSale ? "Ja" : "Nee")})";
    }

    partial void OnNameChanged(string value) {
        CreateFullDetails();
    }

    /// <summary>
    /// Description is not part of FullDetails, so this only repeats the current text.
    /// </summary>
    partial void OnDescriptionChanged(string value) {
        CreateFullDetails();
    }

    partial void OnIsForSaleChanged(bool value) {
        CreateFullDetails();
    }

    partial void OnStockLevelChanged(int value) {
        // FullDetails only shows Name and IsForSale, so a stock change rebuilds an identical
        // string; the call keeps every edited field funnelled through one refresh.
        CreateFullDetails();
    }
}
