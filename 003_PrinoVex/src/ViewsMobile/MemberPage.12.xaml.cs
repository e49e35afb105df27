/*
 * Code-behind for the member page: it opens and closes the menu bar with animations, builds a
 * trainee membership card PDF from the view model's member data and shows it in a viewer, and
 * saves or cancels member edits. Saving goes through _PageViewModel and confirmation dialogs. A
 * successful save or cancel puts the member data into Session.GedeeldeData, and outcomes are
 * reported through "feedback" messages. The two flags below are shared between menu taps and stop
 * overlapping animations.
 */
using Camera.MAUI;
using PrinoVex.Models;
using PrinoVex.PdfReports;
using PrinoVex.ViewModels;
using PrinoVex.Views;
using Microsoft.Maui.Layouts;
using Syncfusion.Maui.Inputs;


namespace PrinoVex.ViewsMobile
{
    public partial class MemberPage : ContentPage
    {
        /// <summary>
        /// Blocks re-entry while the menu animation runs, so a second tap is ignored rather than
        /// starting an animation that fights the first.
        /// </summary>
        private bool _isAnimatingClick;
        /// <summary>
        /// Changes only after both animation steps finish, so it always describes the state the
        /// menu ended in.
        /// </summary>
        private bool _isMenuOpen;

        public MemberPage()
        {
            InitializeComponent();
        }

        private async void OnHomeMenuPopupClicked(object sender, EventArgs e)
        {
            await CloseMenuAsync(false);
        }

        private async void GenerateTraineeMembershipCard(object sender, TappedEventArgs e)
        {
            // Each card field is copied from MemberData. Date and place of birth are joined with a
            // single space, and so are postal code and city. The KNSA and membership numbers are
            // turned into strings.
            var KnsaCagrdInput = new TraineeMembershipCardDataModel
            {
                Surname = _PageViewModel.MemberData.Naam,
                Firstname = _PageViewModel.MemberData.Voornamen,
                DobAndPlace = _PageViewModel.MemberData.Geb_Dat + " " + _PageViewModel.MemberData.Geb_Plaats,
                Zipcode_City = _PageViewModel.MemberData.PC + " " + _PageViewModel.MemberData.Woonplaats,
                KNSA_number = _PageViewModel.MemberData.KNSA_nr.ToString(),
                Membership_number = _PageViewModel.MemberData.Lid_nr.ToString(),
                Member_foto = _PageViewModel.MemberData.Base64Image,
                Adres = _PageViewModel.MemberData.Adres,
                Date_of_membership = _PageViewModel.MemberData.Dat_Lid
            };

         
            var result = await new TraineeMembershipCard().GenerateFromForm(KnsaCagrdInput);

            // If generation fails, nothing is shown and the user stays on this page.
            if (result.Success)
            {
                
                var viewer = new PdfViewerPage("PDF viewer", "< Terug");
                // The PDF is loaded from the generated file path before the viewer is pushed, so
                // it opens with the card already in place.
                viewer.LoadDocument(result.FileFolderPath);
                await Navigation.PushAsync(viewer);

            }

        }
        private async void OnMenuHomeTapped(object? sender, EventArgs e)
        {
            if (_isAnimatingClick)
                return;

            _isAnimatingClick = true;

            // Opening moves the bar up by its own height and fades it in. Closing moves it back to
            // 0 and fades it out. For a height of 120, opening gives Y = -120 and opacity 1.
            double targetBannerY = _isMenuOpen ? 0 : -menuItems.Height;
            double targetMenuOpacity = _isMenuOpen ? 0.0 : 1.0;

            // A zero height leaves nothing to move. The flag must be cleared here too, or every
            // later tap would be ignored.
            if (menuItems.Height == 0)
            {
                _isAnimatingClick = false;
                return;
            }

            // The slide and the fade run one after the other, 250 ms each, so a toggle takes about
            // 500 ms.
            await menuItems.TranslateToAsync(0, targetBannerY, 250, Easing.CubicInOut);
            await menuItems.FadeToAsync(targetMenuOpacity, 250, Easing.Linear);

            _isMenuOpen = !_isMenuOpen;
            _isAnimatingClick = false;

        }

        /// <summary>
        /// Asks only when the view model reports changes. Answering "Nee" leaves the data unsaved,
        /// and a failed save shows an alert without trying again.
        /// </summary>
        private async Task AskToSaveChangesAsync()
        {
            if (_PageViewModel.DataChanged)
            {
                bool confirm = await DisplayAlertAsync("Gegevens gewijzigd", "De gegevens zijn gewijzigd. Wil je deze gegevens opslaan?", "Ja", "Nee");

                if (confirm)
                {
                    if (await _PageViewModel.SaveToDB() == false)
                    {
                        await DisplayAlertAsync(
                         "Gegevens NIET opgeslagen",
                        "De gegevens zijn niet weggeschreven naar de database?\r" + "\r" + "b\r\nWeet u zeker dat u geen dubbel lid nummer heeft ingevoerd?",
                         "Probeer opnieuw");
                    }
                }
            }
        }

        private async Task HideMenuItemsAsync()
        {
            // Moves the menu 2000 units to the right and sets Y back to 0. Opacity and _isMenuOpen
            // are left as they are.
            await menuItems.TranslateToAsync(2000, 0, 250);
        }

        private async void OnCancelMemberClicked(object sender, EventArgs e)
        {
            // The page navigates back whatever OnCancelMember did, including when the postal code
            // is invalid.
            await OnCancelMember();
            await Shell.Current.GoToAsync("..");
        }

        private async void OnSaveMemberClicked(object sender, EventArgs e)
        {
            await OnSaveMember();
        }

        private async Task OnCancelMember()
        {
            // With an invalid postal code, the shared session data is left untouched.
            if (_PageViewModel.IsPostalCodeValid == false)
            {

                return;
            }
            Session.GedeeldeData = _PageViewModel.MemberData;
        }

        private async Task TimeoutSaveDBconnect()
        {
            await DisplayAlertAsync(
             "Gegevens NIET opgeslagen",
            "De gegevens zijn niet weggeschreven naar de database?\r" + "\r" + "b\r\nWeet u zeker dat u geen dubbel lid nummer heeft ingevoerd?",
             "Probeer opnieuw");
        }

        /// <summary>
        /// If the postal code is invalid, this reports an error and stops. Changed data needs
        /// confirmation, and declining exits without saving. Unchanged data is saved without a
        /// prompt.
        /// </summary>
        private async Task OnSaveMember()
        {
            if (_PageViewModel.IsPostalCodeValid == false)
            {
                // The boolean is false for this error and true in the success messages below.
                MessagingCenter.Send(new FeedbackMessage("Error!!", _PageViewModel.MemberData.Naam + " heeft geen correcte postcode ingevoerd!!", false), "feedback");
                return;
            }
            try
            {

                if (_PageViewModel.DataChanged)
                {
                    bool confirm = await DisplayAlertAsync("Gegevens gewijzigd", "De gegevens zijn gewijzigd. Wil je deze gegevens opslaan?", "Ja", "Nee");

                    if (confirm)
                    {
                        if (await _PageViewModel.SaveToDB() == true)
                        {
                            // The session gets the member data only after the database write
                            // succeeds.
                            Session.GedeeldeData = _PageViewModel.MemberData;
                            MessagingCenter.Send(new FeedbackMessage("Succes!!", _PageViewModel.MemberData.Naam + "\ts Gegevens zijn weggeschreven!!", true), "feedback");
                        }
                        else
                        {
                            await TimeoutSaveDBconnect();
                        }
                    }
                    else
                    {

                        return;
                    }
                }
                else
                {
                    if (await _PageViewModel.SaveToDB() == true)
                    {
                        Session.GedeeldeData = _PageViewModel.MemberData;
                        MessagingCenter.Send(new FeedbackMessage("Succes!!", _PageViewModel.MemberData.Naam + "\ts Gegevens zijn weggeschreven!!", true), "feedback");
                    }
                    else
                        await TimeoutSaveDBconnect();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the dialogs or the save are only logged, and the user gets no
                // feedback.
                PrinoVex.Data.AppLog.Error("JusticiaCirculation.OnSaveMember", ex.Message, ex);
            }

           
        }
    }

}
