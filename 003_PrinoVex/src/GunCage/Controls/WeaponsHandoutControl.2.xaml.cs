namespace PrinoVex.GunCage.Controls;

using PrinoVex.Database.Enums;
using PrinoVex.Database.Models;
using PrinoVex.GunCage.Pages;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Views;

public partial class WeaponsHandoutControl : ContentView
{
    // ------------------------
    // Load available weapons
    // ------------------------
    async Task LoadAvailableWeapons()
    {
        // Cleared before the awaited load, so the list is empty while the database call runs and a
        // second call cannot duplicate entries.
        AvailableWeapons.Clear();

        var weapons = await App.Engine.Database.GetAvailableWeapons();

        // Sorted by club number so the list shows weapons in club order whatever order the
        // database returns.
        foreach (var weapon in weapons.OrderBy(w => w.WeaponClubNumber).ToList())
        {
            AvailableWeapons.Add(await WeaponsModel.Convert(weapon));
        }
    }

    // ---------------------------
    // For a weapon of the member
    // ---------------------------
    private async void ButtonMember_Clicked(object sender, EventArgs e)
    {
        //  Reset shot count to member in case a different person
        Member = null;
        WeaponsLicense = null;
        ShotsCount = null;
        WeaponClubNumber = null;

        // A handout to a member needs a started session; the receiver fields are already cleared
        // above, so an earlier choice cannot carry over after the error.
        if (Started == false)
        {
            PlaySound(AppConstants.SoundError);

            await Dispatcher.DispatchAsync(async () =>
            {
                await DisplayAlertAsync(AppLabels.Session_Required, AppLabels.Session_Start_Info, AppLabels.Ok_Action);
            });

            return;
        }

        //-- show list
        var page = new EoDViewerPage(this, Database.Enums.EoDViewerPageStyle.Member);

        App.GetTopPage().ShowPopup(page);

        // Close popup when an item has been selected
        page.onItemSelected += async (s, e) =>
        {
            // The last member and weapon are stored only when both a weapon and a club number are
            // set, so an empty choice never overwrites the remembered one.
            if (WeaponClubNumber != null && !string.IsNullOrEmpty(ClubNumber))
            {
                App.Engine.Database.UpdateConstant(AppConstants.SettingLastMember, ClubNumber);
                App.Engine.Database.UpdateConstant(AppConstants.SettingLastWeapon, WeaponClubNumber);
            }

            // The ID card check runs after the selection has filled ClubNumber, since it looks up
            // cards by that number.
            await SytarexCardIsRequired();

            // The popup is submitted and disposed only after the card check has finished.
            MenuCtrl.Submit();
            page.Dispose();
        };
    }

    private async void ButtonClub_Clicked(object sender, EventArgs e)
    {
        // Show list of clubs
        var page = new EoDViewerPage(this, Database.Enums.EoDViewerPageStyle.Club);

        App.GetTopPage().ShowPopup(page);

        // Close popup when an item has been selected
        page.onItemSelected += async (s, e) =>
        {
            // Clear input fields as it's going to be an OCI handout
            ClubNumber = null;
            Building = null;
            Unit = null;
            AccountName = null;
            LastName = null;

            AvailableWeapons.Clear();

            // Reset shot count to member in case a different person
            Member = null;
            WeaponsLicense = null;
            ShotsCount = null;
            WeaponClubNumber = null;

            var weapons = await App.Engine.Database.GetAvailableWeaponsForClubHandout();

            // A null result leaves the list empty after the fields were cleared above.
            if (weapons == null)
            {
                MenuCtrl.Submit();
                page.Dispose();
                return;
            }

            foreach (var weapon in weapons.OrderBy(w => w.WeaponClubNumber).ToList())
            {
                AvailableWeapons.Add(await WeaponsModel.Convert(weapon));
            }

            // ClubNumber was set to null above, so this store is skipped unless the selection
            // handler set it again.
            if (WeaponClubNumber != null && !string.IsNullOrEmpty(ClubNumber))
            {
                App.Engine.Database.UpdateConstant(AppConstants.SettingLastMember, ClubNumber);
                App.Engine.Database.UpdateConstant(AppConstants.SettingLastWeapon, WeaponClubNumber);
            }

            await SytarexCardIsRequired();

            MenuCtrl.Submit();
            page.Dispose();
        };
    }

    // ----------------
    // Check SYTAREX Cards 
    // ----------------
    async Task SytarexCardIsRequired()
    {
        // Default display is false
        ButtonSytarexCardIsVisible = false;

        if (App.Engine.Settings.SytarexCardAuthentication == true)
        {
            var clubNumber = ClubNumber;

            // A setting of 1 asks for the card whenever the member has one; any other value asks
            // for it only when L1_24_IsChecked is true.
            var constant = App.Engine.Database.GetConstant(AppConstants.DoubleSytarexCard);

            // int.Parse throws when the stored setting is not a whole number.
            if (constant != null && int.Parse(constant.Settings) == 1)
            {
                var sytarexCards = App.Engine.Database.GetSytarexCardsByMemberClubNumber(clubNumber);

                // Check if member has been initialized with an SYTAREX Card
                ButtonSytarexCardIsVisible = sytarexCards.Count > 0;
            }
            else
            {
                // Check if weapon is a Handgun
                if (L1_24_IsChecked == true)
                {
                    var sytarexCards = App.Engine.Database.GetSytarexCardsByMemberClubNumber(clubNumber);

                    // Check if member has been initialized with an SYTAREX Card
                    ButtonSytarexCardIsVisible = sytarexCards.Count > 0;
                }
            }
        }
    }
}
