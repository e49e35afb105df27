using PrinoVex.Models;

namespace PrinoVex.TrainingRegister.Controls;

/// <summary>
/// The members the range details page calls: the times of the chosen slot, and the slots shown
/// for the range type.
/// </summary>
public partial class RangeTimeControl
{
    public DateTime RangeStart => RangeBooking?.RangeStartTime ?? default;

    public DateTime RangeEnd => RangeBooking?.RangeEndTime ?? default;

    /// <summary>
    /// Stores the range type on the booking and shows its time slots: the handgun slots for the
    /// handgun range, the rifle slots otherwise. The page passes the range's lane count.
    /// </summary>
    public async void SetRangeType(EnumRangeType rangeType, int lanes)
    {
        if (RangeBooking != null)
            RangeBooking.RangeType = rangeType;
        if (rangeType == EnumRangeType.Handgun)
            await ShowHandgunTimeSlots();
        else
            await ShowRifleTimeSlots();
    }
}
