using Newtonsoft.Json;
using PrinoVex.Core;
using PrinoVex.Models;

namespace PrinoVex.Repositories;

/// <summary>
/// The training register's local store: the range bookings made at sign-out, and the lane
/// reservation limits the range number choice reads.
/// </summary>
public static class LocalTrainingRepository
{
    /// <summary>Appends the booking as one JSON line to this day's range usage file.</summary>
    public static async Task SaveBookingRequest(RangeBooking rangeBooking)
    {
        string folder = Path.Combine(Engine.GetBrivevioPath, "RangeUsage");
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, $"{DateTime.Now:yyyy-MM-dd}.json");
        await File.AppendAllTextAsync(file, JsonConvert.SerializeObject(rangeBooking) + Environment.NewLine);
    }

    /// <summary>
    /// The lane limits saved under the setting "GunCageReservation" (a JSON list); without it, one
    /// record with the lane counts the range choice uses: 9 handgun lanes, 1 rifle lane, 9 combined.
    /// </summary>
    public static async Task<IEnumerable<GunCageReservation>> GetGunCageReservationAsync()
    {
        var setting = await App.Engine.Database.LoadSetting("GunCageReservation");
        if (!string.IsNullOrWhiteSpace(setting?.Value))
            return JsonConvert.DeserializeObject<List<GunCageReservation>>(setting.Value) ?? new List<GunCageReservation>();
        return new List<GunCageReservation> { new GunCageReservation { HandGunRangeMaxReservation = 9, RifleRangeMaxReservation = 1, RifleAndHandGunMaxReservation = 9 } };
    }
}
