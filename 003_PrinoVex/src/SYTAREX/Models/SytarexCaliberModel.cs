/*
 * Wraps a caliber as an observable view-model, built either straight from a Caliber or from a
 * score card by loading that card's caliber from the app database. FullDetails follows Name
 * through the generated change hook.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using System;
using System.Threading.Tasks;

namespace PrinoVex.SYTAREX.Models;

public partial class SytarexCaliberModel : ObservableObject
{
    [ObservableProperty]
    private string _name;
    [ObservableProperty]
    private string _description;
    [ObservableProperty]
    private Guid _rowGuid;
    [ObservableProperty]
    private Guid _sytarexCardRowGuid;
    [ObservableProperty]
    private string fullDetails;

    /// <summary>
    /// An empty SytarexCardRowGuid marks an entry that is not tied to a score card.
    /// </summary>
    public static async Task<SytarexCaliberModel> FromCaliber(Caliber caliber)
    {
        return new SytarexCaliberModel
        {
            Name = caliber.Name,
            Description = caliber.Description,
            RowGuid = caliber.RowGuid,
            SytarexCardRowGuid = System.Guid.Empty
        };
    }

    public static async Task<SytarexCaliberModel> FromSytarexCard(SytarexCards sytarexCard)
    {
        Guid sytarexCardRowGuid = sytarexCard.RowGuid;
        // The card's own RowGuid, read above, becomes SytarexCardRowGuid, while the caliber fields
        // come from this lookup.
        var caliber = await App.Engine.Database.GetCaliberByRowGuid(sytarexCard.CaliberRowGuid);
        return new SytarexCaliberModel
        {
            Name = caliber.Name,
            Description = caliber.Description,
            RowGuid = caliber.RowGuid,
            SytarexCardRowGuid = sytarexCardRowGuid
        };
    }

    /// <summary>
    /// The generated setter calls this only when Name changes, so assigning Name in either
    /// factory's initializer also fills FullDetails.
    /// </summary>
    partial void OnNameChanged(string value)
    {
        CreateFullDetails();
    }

    public void CreateFullDetails()
    {
        FullDetails = Name;
    }
}
