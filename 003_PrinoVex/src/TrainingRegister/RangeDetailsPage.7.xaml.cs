/*
 * Handles one button on the range details page: it resets the page's controls, stores the rifle
 * weapon type on the current booking, then gives the rifle range button a green border. It also
 * declares two callback signatures and the page's position states.
 */
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Serialization;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Maui.Graphics;
namespace PrinoVex.TrainingRegister;

public partial class RangeDetailsPage : ContentPage
{
    private async Task ButtonPrice_Clicked(object? sender, EventArgs? e)
    {
        ResetControls();

        var rangeBooking = _PageViewModel.RangeBooking;

        // Awaited, so the booking is updated and the button highlighted only after the lookup
        // returns.
        var weaponType = await App.Engine.Database.GetWeaponTypeByName(EnumWeaponTypes.Geweer);

        rangeBooking.WeaponTypeRowGuid = weaponType.RowGuid;

        ButtonRifleRange.BorderWidth = 4;
        ButtonRifleRange.BorderColor = Colors.Green;
    }
    public delegate void RangeDetailsCompletedHandler(RangeDetailsPage source, int amount);
    public delegate void SignOutHandler(RangeDetailsPage source, RangeBooking rangeBooking);

    /// <summary>
    /// States for positions in the page
    /// </summary>
    private enum EnumRangeDetailsPagePosition
    {
        /// <summary>
        /// Being first, not_set is the enum's default value 0; the remaining states pair each
        /// selection step with its selected state.
        /// </summary>
        not_set,
        range_selection,
        range_selected,
        range_number_selection,
        range_number_selected,
        time_selection,
        time_selected,
        caliber_selection,
        caliber_selected,
        discipline_selection,
        discipline_selected,
        amount_selection,
        amount_selected
    }
}
