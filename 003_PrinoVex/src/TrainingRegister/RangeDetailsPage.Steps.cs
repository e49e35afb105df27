using PrinoVex.Models;

namespace PrinoVex.TrainingRegister;

/// <summary>
/// The steps of the booking flow that MoveNext and the buttons call and no file holds: the range
/// type chosen, the calibre selection, the range selection and the back button.
/// </summary>
public partial class RangeDetailsPage
{
    /// <summary>
    /// Stores the range chosen and moves on; "Terug" (Undefined) cancels the booking and hands it
    /// back as cancelled.
    /// </summary>
    private void SetRangeType(EnumRangeType rangeType)
    {
        _PageViewModel.RangeBooking.RangeType = rangeType;
        if (rangeType == EnumRangeType.Undefined)
        {
            _PageViewModel.RangeBooking.Cancelled = true;
            RangeDetailsCompleted?.Invoke(_PageViewModel.RangeBooking);
            return;
        }
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        MoveNext();
    }

    /// <summary>
    /// Shows the calibre choice of the range: the handgun calibres on the handgun range, the rifle
    /// calibres otherwise.
    /// </summary>
    private void ShowCaliberSelection()
    {
        _ePos = EnumRangeDetailsPagePosition.caliber_selection;
        HideAll();
        _PageViewModel.ButtonBackIsVisible = true;
        if (_PageViewModel.RangeBooking.RangeType == EnumRangeType.Handgun)
            _PageViewModel.HandgunCaliberSelectionControlIsVisible = true;
        else
            _PageViewModel.RifleCaliberSelectionControlIsVisible = true;
    }

    private void ShowRangeSelection() => RangeSelection();

    /// <summary>"Vorige": back to the choice of the range.</summary>
    private void ButtonBack_Clicked(object? sender, EventArgs e) => RangeSelection();
}
