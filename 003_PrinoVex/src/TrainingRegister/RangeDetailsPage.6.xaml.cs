/*
 * Click handlers for the range-choice buttons. Each one resets the controls, writes a weapon type
 * and a range type onto the view model's booking, and highlights the pressed button with a green
 * border of width 4. It then pops the page off the navigation stack. The coffee button skips the
 * weapon lookup and instead raises SignedOut with the booking.
 */
namespace PrinoVex.TrainingRegister;

public partial class RangeDetailsPage : ContentPage
{
    private async void ButtonRifleRangeHandGun_Clicked(object sender, EventArgs e)
    {
        // The reset runs before the border is set, so the highlight set below is the last style
        // applied.
        this.ResetControls();
        var booking = this._PageViewModel.RangeBooking;
        // This handler stores the pistol weapon type but a Rifle range type: a handgun shot on the
        // rifle range.
        var wt = await App.Engine.Database.GetWeaponTypeByName(Models.EnumWeaponTypes.Pistool);
        booking.WeaponTypeRowGuid = wt.RowGuid;
        booking = null;
        _PageViewModel.RangeBooking.RangeType = Models.EnumRangeType.Rifle;

        this.ButtonRifleRangeHandGun.BorderWidth = 4;
        this.ButtonRifleRangeHandGun.BorderColor = Colors.Green;

        // The position is recorded before the pop, so it holds the page's state when it is left.
        this._ePos = EnumRangeDetailsPagePosition.range_selected;
        await Navigation.PopAsync();
    }

    private async void ButtonRifleRange_Clicked(System.Object sender, EventArgs e)
    {
        this.ResetControls();
        var booking = this._PageViewModel.RangeBooking;
        var wt = await App.Engine.Database.GetWeaponTypeByName(Models.EnumWeaponTypes.Geweer);
        booking.WeaponTypeRowGuid = wt.RowGuid;
        booking = null;

        this.ButtonRifleRange.BorderWidth = 4;
        this.ButtonRifleRange.BorderColor = Colors.Green;
        _PageViewModel.RangeBooking.RangeType = Models.EnumRangeType.Rifle;
        
        this._ePos = EnumRangeDetailsPagePosition.range_selected;
        await Navigation.PopAsync();
    }

    private async void ButtonHandGunRange_Clicked(System.Object sender, EventArgs e)
    {
        this.ResetControls();
        var booking = this._PageViewModel.RangeBooking;
        var wt = await App.Engine.Database.GetWeaponTypeByName(Models.EnumWeaponTypes.Pistool);
        booking.WeaponTypeRowGuid = wt.RowGuid;
        booking = null;
        this.ButtonHandGunRange.BorderWidth = 4;
        this.ButtonHandGunRange.BorderColor = Colors.Green;
        _PageViewModel.RangeBooking.RangeType = Models.EnumRangeType.HandGun;

        await SetRange();
        async Task SetRange()
        {
            // Moet er een gun cage of kluis  aan het schietterrein bijgevoegd worden?
            if (_PageViewModel.ucl_GunCageOrPick is not null)
            {
                // The cage GUID is written only when a gun cage picker is present; otherwise the
                // booking's existing value stays.
                _PageViewModel.RangeBooking.ConfiscatedWeaponsCageRowGUID = await this._PageViewModel.ucl_GunCageOrPick.GetSelectedWeaponsCageGuid();
            }
            // This repeats the HandGun assignment already made before SetRange was called.
            _PageViewModel.RangeBooking.RangeType = Models.EnumRangeType.HandGun;
            _ePos = EnumRangeDetailsPagePosition.range_selected;
            await Navigation.PopAsync();
        }
    }

    private async void ButtonJustForCoffe_Clicked(System.Object sender, EventArgs e)
    {
        this.ResetControls();
        _PageViewModel.RangeBooking.RangeType = Models.EnumRangeType.JustForCoffee;
        _PageViewModel.RangeBooking.Discipline = "Niet geschoten.";
        ButtonJustForCoffe.BorderWidth = 4;
        ButtonJustForCoffe.BorderColor = Colors.Green;
        // The booking reaches the SignedOut subscribers; if there are none, nothing is called.
        // This path leaves _ePos unchanged.
        SignedOut?.Invoke(this,_PageViewModel.RangeBooking);
        await Navigation.PopAsync();
    }
}
