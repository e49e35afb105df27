/*
 * Code-behind handlers for a step-by-step range selection page. Each handler records the user's
 * choice on the booking held by `_PageViewModel.RangeBooking`. Depending on the choice it sets a
 * range type, and for handgun or not_set choices it looks up a weapon type record in
 * `App.Engine.Database` and stores that record's `RowGuid`. It then sets `_ePos` to a page
 * position and calls `MoveNext`, so `_ePos` must be assigned before `MoveNext` runs. Helper
 * methods paint groups of named controls gray as a selection highlight.
 */
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using System.Threading.Tasks;
using View = Microsoft.Maui.Controls.View;

namespace PrinoVex.TrainingRegister;

public partial class RangeDetailsPage : ContentPage
{
    /// <summary>
    /// Resets the booking's range type to Unknown and pops this page off the navigation stack,
    /// leaving the page without advancing the selection flow.
    /// </summary>
    private async void TextControl()
    {
        if (_PageViewModel.RangeBooking != null)
        {
            _PageViewModel.RangeBooking.RangeType = EnumRangeType.Unknown;
        }
        await Navigation.PopAsync();
    }

    /// <summary>
    /// Chooses the 15 m rifle range. If there is no booking, the range type is skipped, but the
    /// position still becomes range_selected and the page advances.
    /// </summary>
    private async void Control()
    {
        if (_PageViewModel.RangeBooking != null)
        {
            _PageViewModel.RangeBooking.RangeType = EnumRangeType.Rifle15Mtr;
        }
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        MoveNext();
    }

    /// <summary>
    /// Saves the current booking through the engine's `AddOrUpdateRangeBooking` call and completes
    /// when that call completes.
    /// </summary>
    private async Task CreateRangeBooking()
    {
        await App.Engine.Database.AddOrUpdateRangeBooking(_PageViewModel.RangeBooking);
    }

    /// <summary>
    /// Chooses the handgun range. It also links the booking to the weapon type record found for
    /// Pistool by storing that record's `RowGuid`. With no booking, both assignments are skipped
    /// but the page still advances.
    /// </summary>
    private async Task HandGunSelected()
    {
        if (_PageViewModel.RangeBooking != null)
        {
            _PageViewModel.RangeBooking.RangeType = EnumRangeType.Handgun;
            var rangeBooking = _PageViewModel.RangeBooking;
            // The result is dereferenced on the next line, so the lookup must return a record for
            // Pistool.
            var weaponType = await App.Engine.Database.GetWeaponTypeByName(EnumWeaponTypes.Pistool);
            rangeBooking.WeaponTypeRowGuid = weaponType.RowGuid;
        }
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        MoveNext();
    }

    private async void Control1()
    {
        if (_PageViewModel.RangeBooking != null)
        {
            _PageViewModel.RangeBooking.RangeType = EnumRangeType.Rifle25Mtr;
        }
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        MoveNext();
    }

    /// <summary>
    /// Changes only the page position, to rifle_selected; the booking is untouched, and `MoveNext`
    /// decides what follows from that position.
    /// </summary>
    private async Task RiflePressed()
    {
        _ePos = EnumRangeDetailsPagePosition.rifle_selected;
        MoveNext();
    }

    /// <summary>
    /// Sets the position back to schietbaan and lets `MoveNext` redisplay that step.
    /// </summary>
    private async Task Back3_Pressed()
    {
        _ePos = EnumRangeDetailsPagePosition.schietbaan;
        MoveNext();
    }

    private async Task ShepheadPressed()
    {
        _ePos = EnumRangeDetailsPagePosition.shephead_selected;
        MoveNext();
    }

    /// <summary>
    /// `iPadOtherControl` and `WindowsTrainingCell` below change only the position, to
    /// not_determined_by_shephead and i_not_know respectively.
    /// </summary>
    private async void iPadOtherControl()
    {
        _ePos = EnumRangeDetailsPagePosition.not_determined_by_shephead;
        MoveNext();
    }

    private async void WindowsTrainingCell()
    {
        _ePos = EnumRangeDetailsPagePosition.i_not_know;
        MoveNext();
    }

    private async void iPadOtherType()
    {
        if (_PageViewModel.RangeBooking != null)
        {
            _PageViewModel.RangeBooking.RangeType = EnumRangeType.Rifle15Mtr;
        }
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        MoveNext();
    }

    /// <summary>
    /// These highlight helpers are declared async but contain no await, so each runs to completion
    /// synchronously before returning, even when callers do not await it.
    /// </summary>
    private async Task SetRifleRangeHighlight()
    {
        highLr1.BackgroundColor = Colors.Gray;
        highLr2.BackgroundColor = Colors.Gray;
        highLr3.BackgroundColor = Colors.Gray;
    }

    private async Task SetHandgunRangeHighlight()
    {
        hgl1.BackgroundColor = Colors.Gray;
        hgl2.BackgroundColor = Colors.Gray;
        hgl3.BackgroundColor = Colors.Gray;
        hgl4.BackgroundColor = Colors.Gray;
    }

    private async Task SetJustForCoffeeHighlight()
    {
        hjfc1.BackgroundColor = Colors.Gray;
        hjfc2.BackgroundColor = Colors.Gray;
        hjfc3.BackgroundColor = Colors.Gray;
        hjfc5.BackgroundColor = Colors.Gray;
        hjfc6.BackgroundColor = Colors.Gray;
        hjfc7.BackgroundColor = Colors.Gray;
    }

    /// <summary>
    /// Grays the handgun group, then does the same Pistool lookup as `HandGunSelected`. There is no
    /// null check here, so `RangeBooking` must already exist.
    /// </summary>
    private async void Handgun_Pressed()
    {
        SetHandgunRangeHighlight();
        _PageViewModel.RangeBooking.RangeType = EnumRangeType.Handgun;
        var rangeBooking = _PageViewModel.RangeBooking;
        var weaponType = await App.Engine.Database.GetWeaponTypeByName(EnumWeaponTypes.Pistool);
        rangeBooking.WeaponTypeRowGuid = weaponType.RowGuid;
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        MoveNext();
    }

    /// <summary>
    /// Grays the rifle group and selects the 25 m rifle range; it also requires an existing
    /// booking.
    /// </summary>
    private async void Control11()
    {
        SetRifleRangeHighlight();
        _PageViewModel.RangeBooking.RangeType = EnumRangeType.Rifle25Mtr;
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        MoveNext();
    }

    private async Task SetRifleRangeHandGun()
    {
        hrangelr1.BackgroundColor = Colors.Gray;
        hrangelr2.BackgroundColor = Colors.Gray;
        hrangelr3.BackgroundColor = Colors.Gray;
        hrangelr4.BackgroundColor = Colors.Gray;
    }

    /// <summary>
    /// Grays the `hrangelr` group and selects the 15 m rifle range.
    /// </summary>
    private async void ControlLR15Mtr()
    {
        SetRifleRangeHandGun();
        _PageViewModel.RangeBooking.RangeType = EnumRangeType.Rifle15Mtr;
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        MoveNext();
    }

    private async void Handgun_Pressed1()
    {
        _PageViewModel.RangeBooking.RangeType = EnumRangeType.Handgun;
        var rangeBooking = _PageViewModel.RangeBooking;
        var weaponType = await App.Engine.Database.GetWeaponTypeByName(EnumWeaponTypes.Pistool);
        rangeBooking.WeaponTypeRowGuid = weaponType.RowGuid;
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        MoveNext();
    }

    /// <summary>
    /// `LR15Mtr1` and `LR25Mtr1` below set the range type and advance without any highlight.
    /// </summary>
    private async void LR15Mtr1()
    {
        _PageViewModel.RangeBooking.RangeType = EnumRangeType.Rifle15Mtr;
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        MoveNext();
    }

    private async void LR25Mtr1()
    {
        _PageViewModel.RangeBooking.RangeType = EnumRangeType.Rifle25Mtr;
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        MoveNext();
    }

    /// <summary>
    /// Unlike the `HJFC` handlers, this one looks up the not_set weapon type before painting the
    /// highlight. The booking ends in the same state: BeveiligingToernooi with the not_set weapon
    /// type.
    /// </summary>
    private async void HG1LJFCIsPressed()
    {
        var rangeBooking = _PageViewModel.RangeBooking;
        var weaponType = await App.Engine.Database.GetWeaponTypeByName(EnumWeaponTypes.not_set);
        rangeBooking.WeaponTypeRowGuid = weaponType.RowGuid;
        await SetJustForCoffeeHighlight();
        _PageViewModel.RangeBooking.RangeType = EnumRangeType.BeveiligingToernooi;
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        MoveNext();
    }

    /// <summary>
    /// Paints the group gray, sets BeveiligingToernooi, and links the booking to the not_set weapon
    /// type record. `HJFC2`, `HJFC3` and `HJFC6` repeat this body exactly.
    /// </summary>
    private async void HJFC1_Pressed()
    {
        await SetJustForCoffeeHighlight();
        _PageViewModel.RangeBooking.RangeType = EnumRangeType.BeveiligingToernooi;
        var rangeBooking = _PageViewModel.RangeBooking;
        var weaponType = await App.Engine.Database.GetWeaponTypeByName(EnumWeaponTypes.not_set);
        rangeBooking.WeaponTypeRowGuid = weaponType.RowGuid;
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        MoveNext();
    }

    private async void HJFC2_Pressed()
    {
        await SetJustForCoffeeHighlight();
        _PageViewModel.RangeBooking.RangeType = EnumRangeType.BeveiligingToernooi;
        var rangeBooking = _PageViewModel.RangeBooking;
        var weaponType = await App.Engine.Database.GetWeaponTypeByName(EnumWeaponTypes.not_set);
        rangeBooking.WeaponTypeRowGuid = weaponType.RowGuid;
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        MoveNext();
    }

    private async void HJFC3_Pressed()
    {
        await SetJustForCoffeeHighlight();
        _PageViewModel.RangeBooking.RangeType = EnumRangeType.BeveiligingToernooi;
        var rangeBooking = _PageViewModel.RangeBooking;
        var weaponType = await App.Engine.Database.GetWeaponTypeByName(EnumWeaponTypes.not_set);
        rangeBooking.WeaponTypeRowGuid = weaponType.RowGuid;
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        MoveNext();
    }

    /// <summary>
    /// Differs from its sibling handlers only in the range type, BeveiligingTraining instead of
    /// BeveiligingToernooi.
    /// </summary>
    private async void HJFC5_Pressed()
    {
        await SetJustForCoffeeHighlight();
        _PageViewModel.RangeBooking.RangeType = EnumRangeType.BeveiligingTraining;
        var rangeBooking = _PageViewModel.RangeBooking;
        var weaponType = await App.Engine.Database.GetWeaponTypeByName(EnumWeaponTypes.not_set);
        rangeBooking.WeaponTypeRowGuid = weaponType.RowGuid;
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        MoveNext();
    }

    private async void HJFC6_Pressed()
    {
        await SetJustForCoffeeHighlight();
        _PageViewModel.RangeBooking.RangeType = EnumRangeType.BeveiligingToernooi;
        var rangeBooking = _PageViewModel.RangeBooking;
        var weaponType = await App.Engine.Database.GetWeaponTypeByName(EnumWeaponTypes.not_set);
        rangeBooking.WeaponTypeRowGuid = weaponType.RowGuid;
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        MoveNext();
    }

    /// <summary>
    /// Has the standard event-handler signature, so it can be wired directly to a control event;
    /// its body matches `HJFC1_Pressed`.
    /// </summary>
    private async void DOH7_Pressed(object? sender, EventArgs e)
    {
        await SetJustForCoffeeHighlight();
        _PageViewModel.RangeBooking.RangeType = EnumRangeType.BeveiligingToernooi;
        var rangeBooking = _PageViewModel.RangeBooking;
        var weaponType = await App.Engine.Database.GetWeaponTypeByName(EnumWeaponTypes.not_set);
        rangeBooking.WeaponTypeRowGuid = weaponType.RowGuid;
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        MoveNext();
    }
}
