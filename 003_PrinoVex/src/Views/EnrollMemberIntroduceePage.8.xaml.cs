/*
 * Lets a logged-in member look up a guest by typed row guid, check whether that guest may be
 * introduced, and then register the guest's attendance for the member. The constructor starts a
 * background check that sends the user back to the enroll page once the member already has two
 * registered introducees. LookingForMemberData fills the guest labels and view-model flags, and
 * stores _introduceeRegister only when every check passes. Both button handlers read that field,
 * so a successful lookup must come first. Registering then restarts the camera and clears earlier
 * scan results, and saving writes an attendance row before closing the modal.
 */
using Camera.MAUI;
using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.ViewModels;
using Microsoft.Maui.Controls.PlatformConfiguration;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    /// <summary>
    /// Left null until a looked-up participant passes every check; the handlers dereference it, so
    /// without a prior successful lookup their catch blocks show the error alert instead.
    /// </summary>
    PrinoVex.Database.Models.IntroduceeRegister _introduceeRegister;

    /// <summary>
    /// Constructor; kijkt of het panel geladen mag worden, omdat alleen gemachtdigden van schutters dit mogen zien
    /// Wanneer dit het geval is, laden we een nieuwe pagina voor het introduceren van een nieuwe schutter 
    /// </summary>
    public EnrollMemberIntroduceePage()
    {
        InitializeComponent();

        // Fire-and-forget lookup that runs alongside the bindings below; the alert and navigation
        // are marshalled to the main thread. For example, a count of 2 shows the alert and
        // navigates to EnrollMemberPage, while a count of 1 leaves the page open.
        _ = Task.Run(async () =>
        {
            var introducees = await App.Engine.Database.GetRegisteredIntroducees(_PageViewModel.MemberData.RowGuid);

            if (introducees.Count >= 2)
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await DisplayAlertAsync("Maximum gemachtigden bereikt", "Je hebt reeds het maximale van 2 te introduceren gasten bereikt.", "Oké");
                    await Shell.Current.GoToAsync(CoreApp.GetRoute(AllPages.EnrollMemberPage));
                });
            }
        });

        // Each of the four member labels binds to the same MemberData object, so they show the
        // fields of the member who is doing the introducing.
        ZVBKNRlabel.BindingContext = _PageViewModel.MemberData;
        MemberNameLabel.BindingContext = _PageViewModel.MemberData;
        LastNameLabel.BindingContext = _PageViewModel.MemberData;
        SchuttersnummerLabel.BindingContext = _PageViewModel.MemberData;
    }

    /// <summary>
    /// Verwerk de ingevoerde rowguid (schuttersnummer) wanneer dit wordt ingevuld; 
    /// vervolgens kijken we of de schutter aangemeld mag worden 
    /// </summary>
    private async void LookingForMemberData(string rowGuid)
    {
        try
        {
            // Returns silently when the text is not a valid Guid, or when it equals the member's
            // own row guid, so a member cannot enter themselves as the guest.
            Guid shooterData = Guid.Empty;
            bool canProceed = Guid.TryParse(rowGuid, out shooterData);

            if (!canProceed || _PageViewModel.MemberData.RowGuid == shooterData) 
                return;

            // When no community matches the configured name, participant stays a freshly
            // constructed model and its ID then decides the not-found branch below.
            var _community = await App.Engine.Database.GetCommunityByNameAsync(CoreApp.CommunityName);
            PrinoVex.Database.Models.ShooterDataModel participant = new();

            if (_community != null)
                participant = await PrinoVex.Database.Models.ShooterDataModel.GetParticipantDetailsAsync(_community.Id, shooterData);

            // The labels and flags are set before the ID checks, so the save button is already
            // disabled and the guest grid visible on every early return that follows.
            introduceeName.Text = participant.FullName;
            introduceeLastName.Text = participant.Lastname;
            introduceeSchuttersNr.Text = participant.Number;
            _PageViewModel.AttendanceIsRegistered = false;
            _PageViewModel.SaveIntroduceeButtonIsEnabled = false;
            _PageViewModel.GridGetGuestDetailsIsVisible = true;

            // An ID of 0 is treated as no match for the entered number.
            if (participant.ID == 0)
            {
                await DisplayAlertAsync("Schutter niet gevonden.", "Er kon geen lid worden gevonde met het opgegeven nummer ", "OK");
                return;
            }

            var member = _PageViewModel.MemberData;
            // The member model decides eligibility; a refusal also disables the enroll field, so
            // another guest can't be entered from this state.
            bool IntroduceeCanEnroll = await member.CanBeIntroducedToBeEnrollable(participant.ID);

            if (!IntroduceeCanEnroll)
            {
                await DisplayAlertAsync("Schutter niet aangemeld.", "Schutter  "+ participant.ID + "  staat op de blackListedShooters of heeft al een aanmelding", "OK");
                _PageViewModel.SaveIntroduceeButtonIsEnabled = false;
                introduceeVeldInschrijven.IsEnabled = false;
                return;
            }

            // This ID is rejected and the three guest labels are cleared. Because the message
            // reads introduceeSchuttersNr before the clearing, it still shows the entered number.
            if(participant.ID == 1)
            {
                await DisplayAlertAsync("Gast geblokkeerd.", "De opgegeven schutter ("+ introduceeSchuttersNr.Text + ") is niet gemachtigd om in te schrijven als gast. Neem contact op met het bestuur of een beheerder.", "Okay");
                introduceeName.Text = introduceeLastName.Text = introduceeSchuttersNr.Text = null;
                return;
            }

            _introduceeRegister = new IntroduceeRegister()
            {
                MemberRowGuid = _PageViewModel.MemberData.RowGuid,
                IntroduceeRowGuid = participant.RowGuid,
                IntroduceeId = participant.ID
            };
            
            // Only this success path enables saving and swaps the member overview for the
            // registration control.
            _PageViewModel.SaveIntroduceeButtonIsEnabled = true;
            _PageViewModel.MemberOverviewCtrlIsVisible = false;
            _PageViewModel.RegisterMemberCtrlIsVisible = true;
        }
        catch(Exception ex)
        {
            await DisplayAlertAsync("Schutter niet aangemeld.", "Neem contact op met het bestuur of de beheerder; er is iets fout gegaan bij het aanmelden", "Okay");
        }
    }
    #region Handlers

    /// <summary>
    /// Callback om door te geven dat we de aanwezigheid gaan registreren voor de te introduceren gast
    /// </summary>
    private async void OnRegisterNewContactButtonClicked()
    {
        try
        {
            // Visibility is switched before the awaited check, so the overview is already shown
            // when the already-registered alert appears.
            _PageViewModel.RegisterMemberCtrlIsVisible = false;
            _PageViewModel.MemberOverviewCtrlIsVisible = true;
            _PageViewModel.GridGetGuestDetailsIsVisible = true;

            // Compares against today's local date; a match sets AttendanceIsRegistered and stops
            // before any camera work.
            bool alreadyRegistered = await App.Engine.Database.IsAttendanceRegistered(_introduceeRegister.IntroduceeRowGuid, DateTime.Now.Date);

            if (alreadyRegistered)
            {
                _PageViewModel.AttendanceIsRegistered = true;
                await DisplayAlertAsync("Al aangemeld?", "Deze schutter heeft zich vandaag al aangemeld.", "OK");
                return;
            }

            _IsoCountryCodes = CodeConverters.GetCountriesIsoCodesAsync();
            var _mobileApp = Core.CoreApp._variables;
            var _scanSession = _mobileApp.ScanPage;

            // Resets the scan session's document type so the new scan starts with no type chosen.
            _scanSession.DocumentType = IDScanDocumentTypes.None;
            // Restarts the camera through the helper; the camera control is made visible whatever
            // the helper returns.
            var hasPermission = await _RequestCameraPermission();
            _PageViewModel.CameraCtrlIsVisible = true;
            _PageViewModel.MemberOverviewCtrlIsVisible = false;

            // Both result images go back to the embedded placeholder, and the face and fingerprint
            // signatures become empty arrays, so data from an earlier scan is not carried into
            // this one.
            FirstResultImage.Source = ImageSource.FromResource(
                "PrinoVex.Images.ResultImage.png",
                    typeof(EnrollMemberIntroduceePage).Assembly);

            SecondResultImage.Source = ImageSource.FromResource(
                "PrinoVex.Images.ResultImage.png",
                    typeof(EnrollMemberIntroduceePage).Assembly);

            if (FullFaceImage is not null)
                FullFaceImage.Source = ImageSource.FromFile(string.Empty);

            FaceImageSignature.Signatures = Array.Empty<byte>();
            FingerPrintSignature.Signatures = Array.Empty<byte>();
        }
        catch (Exception ex)
        {
            await DisplayAlertAsync("Aangemeld?", $"Deze schutter kan niet aangemeld worden, neem contact op met het bestuur {ex.Message}.", "OK");
        }
    }

    private async void SaveIntroduceeButtonOnClicked(object? sender, EventArgs e)
    {
        try
        {
            PrinoVex.Database.DatabaseEngine sqliteDatabase = App.Engine.Database;
            // The attendance row is keyed to the guest's row guid and stamped with the full local
            // time, whereas the duplicate check above compares dates only.
            Attendance attendance = new() { MemberRowGuid = _introduceeRegister.IntroduceeRowGuid, EntryDate = DateTime.Now };
            // The status is fetched by its display name, so the row gets whichever status type is
            // stored under that name.
            AttendanceStatusType statusType = await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld");
            attendance.StatusType = statusType;

            IDScanPageViewModel dataEngine = new IDScanPageViewModel();
            // A throwaway IDScanPageViewModel performs the save; its returned message is only
            // assigned to that instance.
            string resultMessage = await dataEngine.SavePartAttendanceAsync(attendance);
            dataEngine.StatusMessage = resultMessage;
            dataEngine = null;

            // Recomputes whether the member may still bring a guest, then registers and closes the
            // modal.
            _PageViewModel._AllowedGuest = await _PageViewModel.IsMemberAllowedToHaveAnIntroducee(_PageViewModel.MemberData);
            await AllowedToAddIntroducee();
        }
        catch (Exception ex)
        {
            await DisplayAlertAsync("Schutter niet aangemeld.", "Neem contact op met het bestuur of de beheerder; er is iets fout gegaan bij het aanmelden", "Okay");
        }
    }

    /// <summary>
    /// Stops and then starts the camera to restart the preview; it alerts and returns false at the
    /// first failed result or when no barcode decoder is set, enables barcode detection if it is
    /// off, and otherwise returns true.
    /// </summary>
    private async Task<bool> _RequestCameraPermission()
    {
        if(MainPageCameraView is null)
            await DisplayAlertAsync("Camera", "Niet gevonden", "OK");

        CameraResult result = await MainPageCameraView.StopCameraAsync();

        if (result != CameraResult.Success)
        {
            await DisplayAlertAsync("Camera", $"Could not stop camera preview. Result was {result}", "OK");
            return false;
        }

        result = await MainPageCameraView.StartCameraAsync();

        if (result != CameraResult.Success)
        {
            await DisplayAlertAsync("Camera", $"Camera permission was not allowed. Result was {result}", "OK");
            return false;
        }

        if (MainPageCameraView.BarCodeDecoder == null)
        {
            await DisplayAlertAsync("BarCodeDecoder", "Has to be initialized before the START PREVIEW button is pressed.", "OK");
            return false;
        }

        if (MainPageCameraView.BarCodeDetectionEnabled == false)
        {
            MainPageCameraView.BarCodeDetectionEnabled = true;
        }

        return true;
    }

    private async Task AllowedToAddIntroducee()
    {
        try
        {
            // The confirmation dialog appears only when popping the modal returned a page; any
            // exception is logged rather than shown to the user.
            await RegisterAttendanceToMemberIntroducee();

            if ((await AppShell.Current.Navigation.PopModalAsync()) != null)
                await _DialogAndAction("Schutter aangemeld", "De schutter is succesvol aangemeld", false);
        }
        catch (Exception ex)
        {
            Syncfusion.Maui.Core.Extensions.ExceptionService.Logger("MaskedEntryPageViewModel > AllowedToAddIntroducee {0}", this.ToString(), ex);
        }
    }

    /// <summary>
    /// Stop de camera als we weggaan
    /// </summary>
    protected override async void OnDisappearing()
    {
        // The camera is stopped before the base call and the returned status is not checked.
        CameraResult cameraStatus = await MainPageCameraView.StopCameraAsync();
        base.OnDisappearing();
    }

    #endregion

}
