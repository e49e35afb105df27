using PrinoVex.Models;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexCardControl : ContentView
{
    #region BindableProperty
    private GunCageShoppingBasketModel GunCageShoppingBasket { get; set; }
    /// <summary>
    /// Defaults to false, so the card starts outside sale mode.
    /// </summary>
    private bool SaleMode { get; set; }

    /// <summary>
    /// Holds Guid.Empty until assigned.
    /// </summary>
    private System.Guid SytarexCardRowGuid { get; set; }

    #endregion
}
