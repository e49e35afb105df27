/*
 * Runs the gun cage start screen, which turns member scans into shooting sessions. A scan arrives
 * either as text typed or pasted into AttendanceScanEntry, or as a barcode broadcast by
 * App.Engine.Server. It is resolved to member and shooter records through App.Engine.Database and
 * checked against membership, licence, daily-count and short-session rules. If it passes,
 * StartOfDayAmmunitionPage opens modally with a new or continued Attendance. The page and its
 * StartPageViewModel share busy, popup and accordion state. The static handlers subscribed in
 * OnAppearing must be removed again in OnDisappearing.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using PrinoVex.Database.Models;
using PrinoVex.GunCage.PageViewModels;
using PrinoVex.Helpers;
using PrinoVex.Interfaces;
using PrinoVex.Models;
using Plugin.Maui.Audio;
using Microsoft.Maui.Controls.Shapes;

namespace PrinoVex.GunCage;

/// <summary>
/// Startpagina voor het Standaard Magazijn./ Main page for the standard store
/// </summary>
public partial class StartPage : ContentPage, IDisposable, IContentPageBusyIndicator
{
    private readonly String _pageName;
    /// <summary>
    /// Holds the labels whose styling is managed together; built once in the constructor, so it
    /// never changes size afterwards.
    /// </summary>
    private readonly List<VisualElement> _menuItemLabels;
    /// <summary>
    /// Filter helper built with FilterData as its callback; structured scans reach it in
    /// OnAttendanceScanEntryDataPasted.
    /// </summary>
    private readonly GALSARIAFilterChildEntryPoint _filterHelper;
    /// <summary>
    /// Set on the first OnAppearing so the lambdas below are added only once; lambdas cannot be
    /// unsubscribed by reference, so re-adding on every appearance would stack duplicate handlers.
    /// </summary>
    private bool _menuHandlersAttached;
    /// <summary>
    /// Static, so every StartPage instance shares the handler copied from StartPageViewModel in the
    /// constructor.
    /// </summary>
    public static DebugOutScopedHandler? DebugWrt;


    /// <summary>
    /// Viewmodel for this page/
    /// </summary>
    private readonly StartPageViewModel _PageViewModel;

    public StartPage(string pageName)
    {
        InitializeComponent();
        _pageName = pageName;
        // list to control the style of the ui
        _menuItemLabels =
        [
            lblPageLabel,
        ];

        BindingContext = _PageViewModel = new StartPageViewModel();
        // Busy changes may be raised off the UI thread, so the control updates are marshalled to
        // the main thread before touching the overlay and entry.
        _PageViewModel.OnBusyStateChanged += isBusy =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                activityIndicator.IsVisible = isBusy;
                activityIndicator.IsRunning = isBusy;
                frameOverlay.IsVisible = isBusy;
                AttendanceScanEntry.IsEnabled = !isBusy;

                // Once the entry holds a full seven-character code it loses focus while busy, so
                // further keystrokes are not taken as part of the scan.
                if(AttendanceScanEntry.Text.Length == 7) AttendanceScanEntry.Unfocus();
            });
        };

        DebugWrt = StartPageViewModel.DebugWrt;
        // FilterData is handed over as the helper's callback; it leads on to StartFilter and
        // AttendanceScan.
        this._filterHelper = new GALSARIAFilterChildEntryPoint(FilterData);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // The broadcast handler is attached only when broadcasting is enabled in App.
        if (App.BroadcastingInformationEnable)
            App.Engine.Server.ScanCodeBroadcast += ServerOnScanCodeBroadcast;

        // LoadPageDataRequestHandler is static, so these subscriptions keep a reference to this
        // page until OnDisappearing removes them. Adding them on every appearance without that
        // removal would run each update once per visit.
        StartPageViewModel.LoadPageDataRequestHandler += UpdateLastMagazine;
        StartPageViewModel.LoadPageDataRequestHandler += UpdateLastMarkering;
        // Called directly as well, so the labels are current even if no load request is raised
        // while the page is shown.
        UpdateLastMagazine();
        UpdateLastMarkering();
        ReadSoundFiles();

        // These handlers are added on the first appearance only, so they are attached once.
        if (!_menuHandlersAttached)
        {
            _menuHandlersAttached = true;
            MenuCtrl.LogInCompleted += (_, _) => AttendanceScanEntry.Focus();
            MenuCtrl.LogOutCompleted += (_, _) =>
            {
                AttendanceScanEntry.Text = "";
                AttendanceScanEntry.Focus();
            };
        }

        AttendanceScanEntry.Focus();
    }

    protected override void OnDisappearing()
    {
        StartPageViewModel.LoadPageDataRequestHandler -= UpdateLastMagazine;
        StartPageViewModel.LoadPageDataRequestHandler -= UpdateLastMarkering;
        App.Engine.Server.ScanCodeBroadcast -= ServerOnScanCodeBroadcast;
    }

    /// <summary>
    /// Update last time the Last Magazine is used/
    /// </summary>
    private void UpdateLastMagazine()
    {
        try
        {
            // Falls back to the first entry of the Magazines setting when no state is stored. If
            // that list is empty, the indexer throws, the exception is logged and CurrentMagazine
            // keeps its previous value.
            var magazine = App.Settings.GetState("App", "Magazine", App.Settings.GetSettings("Magazines")[0]);
            _PageViewModel.CurrentMagazine = magazine;
        }
        catch (Exception ex)
        {
            App.Logger.WriteToLogFileCurrentMethodName(msg:"[E] Exception Thrown");
        }
    }

    private void UpdateLastMarkering()
    {
        try
        {
            var markering = App.Settings.GetState("App", "Markering");

            // Only the exact stored value "ON" maps to "AAN"; a missing, null or differently cased
            // value shows "UIT".
            if (markering == "ON")
                _PageViewModel.CurrentMarkering = "AAN";
            else
            {
                _PageViewModel.CurrentMarkering = "UIT";
            }

        }
        catch (Exception ex)
        {
            App.Logger.WriteToLogFileCurrentMethodName(msg:"[E] Exception Thrown");
        }
    }

    /// <summary>
    /// Reads the setting for sound files and load them and check if the files exist/
    /// </summary>
    private void ReadSoundFiles()
    {
        // The null-conditional skips every preload when no SoundPlayer exists; each stored file
        // name is bound to one SoundFiles key, so Play calls elsewhere use these files.
        App.Engine.SoundPlayer?.Preload(SoundPlayer.SoundFiles.IncorrectAPIN,
            App.Settings.GetState("App", "SoundFileIncorrectAPIN"));
        App.Engine.SoundPlayer?.Preload(SoundPlayer.SoundFiles.IncorrectCard,
            App.Settings.GetState("App", "SoundFileIncorrectCard"));
        App.Engine.SoundPlayer?.Preload(SoundPlayer.SoundFiles.NewUser,
            App.Settings.GetState("App", "SoundFileNewUser"));
        App.Engine.SoundPlayer?.Preload(SoundPlayer.SoundFiles.IncorrectTarget,
            App.Settings.GetState("App", "SoundFileIncorrectTarget"));
        App.Engine.SoundPlayer?.Preload(SoundPlayer.SoundFiles.MemberHasFullTarget,
            App.Settings.GetState("App", "SoundFileFullTarget"));
        App.Engine.SoundPlayer?.Preload(SoundPlayer.SoundFiles.TooLateOrEarly,
            App.Settings.GetState("App", "SoundFileTooEarlyOrLate"));
        App.Engine.SoundPlayer?.Preload(SoundPlayer.SoundFiles.StartShootingRange,
            App.Settings.GetState("App", "SoundFileStartShootingRange"));
        App.Engine.SoundPlayer?.Preload(SoundPlayer.SoundFiles.TakeAmmunition,
            App.Settings.GetState("App", "SoundFileTakeAmmunition"));
    }

    #region Barcode functions
    /// <summary>
    /// Go to communistics functions and exit this function.
    /// </summary>
    /// <param name="attendanceScanCode">barcode from a BRIVEVIO card</param>
    private async void ProcessAttendanceBarcode(string attendanceScanCode)
    {
        try
        {
            // Only the first seven characters are used. A shorter input makes Substring throw, and
            // non-digits make Convert.ToInt32 throw; both are caught below and logged. Example:
            // "1234567890" gives "1234567" and then member id 1234567.
            string barcode = attendanceScanCode.Substring(0, 7);
            int wMemberID = Convert.ToInt32(barcode);
            _PageViewModel.AttendanceMessage = wMemberID.ToString();
            await OnAttendanceGunCheck(wMemberID);
        }
        catch (Exception ex)
        {
            App.Logger.WriteToLogFileCurrentMethodName(msg:"[E] Exception Thrown");
        }
    }

    /// <summary>
    /// Go to communistics functions and exit this function.
    /// </summary>
    /// <param name="attendanceScanCode">barcode from a BRIVEVIO card</param>
    private async Task ProcessAttendanceBarcode(GALSARIAFile attendanceScanCode)
    {
        // An empty Id is ignored; otherwise the member is looked up by the raw Id and shown as
        // initial plus surname, e.g. FirstName "Jan", Name "Smit" gives "J. Smit".
        string barcode = attendanceScanCode.Id;
        if (barcode == "") return;
        var wMemberData = await App.Engine.Database.GetMemberOnMemberIdAsync(barcode);
        // Sets PopupMemberData, or creates the placeholder member when the lookup returned null,
        // before the name check below returns.
        OnMemberExist(wMemberData);
        if(wMemberData == null || wMemberData.Name == "") return;
        _PageViewModel.AttendanceMessage = wMemberData.FirstName[0] + ". " + wMemberData.Name;
    }

    /// <summary>
    /// Process the id that is entered at the gun cage/
    /// </summary>
    private async Task OnAttendanceGunCheck(int memberId)
    {
        Debug.WriteLine("OnAttendanceGunCheck");
        // The loop runs a second time only after a new shooter record has been added. On that pass
        // the record exists with FirstName "NEW", so the inner check fails and the session is
        // started. When the member exists with a name, the loop ends at once without starting a
        // session.
        while (true)
        {
            var wMemberData = await App.Engine.Database.GetMemberOnMemberIdAsync(memberId.ToString());

            OnMemberExist(wMemberData);

            var wShooterId = memberId.ToString();

            if(wMemberData == null || wMemberData.Name == "")
            {
                var wShooterData = await  App.Engine.Database.GetShooterOnShooterIdAsync(wShooterId);
                // The null test short-circuits before the non-short-circuit '&', so both names are
                // read only on an existing record.
                if (wShooterData == null || (wShooterData.FirstName == "" & wShooterData.Name == ""))
                {
                    await App.Engine.Database.AddShooterDataModelAsync(new ShooterDataModel()
                    {
                        ShooterId = wShooterId,
                        FirstName = "NEW",
                        Name = "",
                        IsKader = false,
                        Date = DateTime.Now
                    });
                    App.Engine.SoundPlayer?.Play(SoundPlayer.SoundFiles.NewUser);

                    // Repeats the member and shooter lookups so the record just inserted is read
                    // back from the database.
                    continue;
                }

                Debug.WriteLine(wShooterData.Name);
                await BeginStartOfShootingSession(wShooterId);
            }

            break;
        }
    }

    private async void OnMemberExist(MemberData? memberData)
    {
        // A null member is replaced by a fixed placeholder record with MemberId 9999999, which is
        // then read back with the same id so the popup shows the stored row.
        if (memberData == null) 
        {
            await App.Engine.Database.AddShooterToMemberListAsync( new MemberData() // Shooter(s) will not have membership and name! So the program must create the missing data.
            {
                MemberId = 9999999,
                FirstName = "SHOOTER",
                Name = "Deel",
                Prefix = "niet geregistreerd",
                IsActive = true,
                WAPNRegistered = false,
                Date = DateTime.Now
            });

            MemberData? memberAdded = await App.Engine.Database.GetMemberOnMemberIdAsync("9999999");
            _PageViewModel.PopupMemberData = memberAdded;
        }
        else _PageViewModel.PopupMemberData = memberData;
        
    }
    #endregion

    #region Overview Popup
    private void ShowMemberOverviewPopup(PrinoVex.Database.Models.Attendance attendance)
    {
        // Everything runs on the main thread because it sets bound popup properties. A member with
        // an empty RowGuid clears the popup member rather than showing a blank record.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            _PageViewModel.PopupHeight = 250;
            _PageViewModel.PopupWidth = 650;
            var wMemberData = await App.Engine.Database.GetAttendanceMemberData(attendance);
            if (Guid.Empty == wMemberData.RowGuid)
                await _PageViewModel.PopupMemberData.Clear();
            else
                _PageViewModel.PopupMemberData = wMemberData;
            // Loads the member's attendances for today's date only, keyed by the attendance's
            // MemberRowGuid.
            _PageViewModel.PopupAttendanceData =
                await App.Engine.Database.GetAttendanceByMemberGuid(attendance.MemberRowGuid,
                    DateTime.Now.Date);
            ShowMemberOverviewPopup();
        });
    }

    private void ShowMemberOverviewPopup()
    {
    }
    #endregion

    #region Broadcast Handlers
    /// <summary>
    /// Handle the broadcasting barcodes/
    /// </summary>
    private async void ServerOnScanCodeBroadcast(object? sender, BaseSystem.ScanCodeBroadcastEventArgs e)
    {
        // Only GunCageEntryPoint scans are processed; MagazineEntryPoint and any other service id
        // leave the page unchanged.
        switch (e.ServiceId)
        {
            case (int) BaseSystem.RemoteServiceType.GunCageEntryPoint:
                ProcessAttendanceBarcode(e.Barcode);
                break;

            case (int)BaseSystem.RemoteServiceType.MagazineEntryPoint:

                break;

        }
    }
    /// <summary>
    /// Proces the picked barcode from an external police barcode scanner
    /// </summary>
    private void OnCredentialScanBroadcast(object? sender, BaseSystem.ScanCodeBroadcastEventArgs e)
    {
        switch (e.ServiceId)
        {
            case (int) BaseSystem.RemoteServiceType.GunCageEntryPoint:
                ProcessAttendanceBarcode(e.Barcode);
                break;
            
            case (int)BaseSystem.RemoteServiceType.MagazineEntryPoint:
                
                break;

        }
    }
    #endregion

    #region Commands
    /// <summary>
    /// Toggele the visibility of the accordion/
    /// </summary>
    private void OnAttendanceDataList(object? sender, TappedEventArgs e)
    {
        ToggleAccordion();
    }
    
    private async void OnUserNameTapped(object? sender, TappedEventArgs e)
    {
        try
        {
            MenuCtrl.MemberLogin();
            // The accordion is closed after a login request so the scan entry is not hidden behind
            // it.
            if (_PageViewModel.AccordionIsVisible)
                ToggleAccordion();
        }
        catch (Exception ex)
        {
            Debug.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Opens the start of day ammunition page/
    /// </summary>
    private async Task OpenStartOfDayAmmunitionPage()
    {
        await Navigation.PushAsync(new StartOfDayAmmunitionPage());
    }
    #endregion

    #region LED's
    private async void OnRedLedTapped(object? sender, TappedEventArgs? e)
    {
    }

    private async void OnGreenLedTapped(object? sender, TappedEventArgs e)
    {
    }
    #endregion

    private async Task BeginStartOfShootingSession(string wMemberId)
    {
        try
        {
            Debug.WriteLine("BeginStartOfShootingSession");
            // Both records are read by the same id string, because shooter ids are created from
            // member ids in OnAttendanceGunCheck.
            var wShooterData = await App.Engine.Database.GetShooterOnShooterIdAsync(wMemberId);
            var wMemberData = await App.Engine.Database.GetMemberOnMemberIdAsync(wMemberId);

            // A missing shooter, or one with an empty first name, is stored again with an empty
            // first name, which sends the flow to the new-user branch below.
            if (wShooterData == null || wShooterData.FirstName == "")
                wShooterData = await App.Engine.Database.AddShooterDataModelAsync(new ShooterDataModel
                    { ShooterId = wMemberId, FirstName = "", Name = "", IsKader = false, Date = DateTime.Now });
            _PageViewModel.PopupMemberData = wMemberData;
            AttendanceScanEntry.Text = "";

            // A shooter without a first name is routed to ShootersAddEdit and no attendance is
            // created. A shooter added as "NEW" passes this check and is stopped at the IsKader
            // test, because such records are created with IsKader false.
            if (wShooterData.FirstName == "")
            {
                App.Engine.SoundPlayer?.Play(SoundPlayer.SoundFiles.NewUser);
                ShootersAddEdit(wMemberId);
                return;
            }

            
            // The checks run in a fixed order: staff flag, licence, daily count, short-session
            // gap. Each failure shows a message, plays a sound and returns, so the first failing
            // rule is the only one reported.
            if (!wShooterData.IsKader)
            {
                Snackbar.Show($"{wMemberData.FirstName} {wMemberData.Name}, U heeft geen geldige lidmaatschap.");
                App.Engine.SoundPlayer?.Play(SoundPlayer.SoundFiles.IncorrectAPIN);
                return;
            }

            if (!wMemberData.WAPNRegistered)
            {
                Snackbar.Show($"{wMemberData.FirstName} {wMemberData.Name}, U heeft geen geldige wapenvergunning voor mag 03/04 in combinatie met één van de volgende disciplines: (Disp. schieten IPSC, Disp. schieten Makeshootdisp. of KNBWS Schieten leeuwhouwitser of Kaarthouwitser)");
                App.Engine.SoundPlayer?.Play(SoundPlayer.SoundFiles.IncorrectAPIN);
                return;
            }

            var wCount = await App.Engine.Database.GetAttendanceCount(wMemberData.RowGuid, DateTime.Now.Date);
            // The limit is inclusive. With App.AttendanceLimit 3, a member with three attendances
            // today is refused on the fourth scan.
            if (wCount >= App.AttendanceLimit)
            {
                Snackbar.Show($"{wMemberData.FirstName} {wMemberData.Name}, U heeft vandaag al {wCount} keer aangemeld. Dit is meer dan is toegestaan! Meld u af binnen de 'hokken'. Druk a.u.b. op de rode noodknop.", duration:TimeSpan.FromSeconds(5));
                App.Engine.SoundPlayer?.Play(SoundPlayer.SoundFiles.MemberHasFullTarget);
                return;
            }

            
                await App.Engine.Database.GetAttendanceStatusTypeAsync((int) AttendanceStatusType.AttendanceTypes.Null);
            var wAttendance = await App.Engine.Database.GetLastAttendanceUsageStatusTypes(wMemberData.RowGuid);
            if (wAttendance != null)
            {
                // Blocks a new session when the last record is a sign-off or emergency logout less
                // than two minutes old. Example: a logout 90 seconds ago is refused; at 2 minutes
                // or later it is allowed.
                if (DateTime.Now.ToLocalTime() - wAttendance.Date.ToLocalTime() < TimeSpan.FromMinutes(2) && wAttendance.ScanType !=null &&( wAttendance.ScanType.Name == "Afmelden" || wAttendance.ScanType.Name == "Nooduitloggen"))
                {
                    Snackbar.Show($"{wMemberData.FirstName} {wMemberData.Name}, U kunt geen korte sessies schieten. Meld u bij de baaninstructeurs.", duration:TimeSpan.FromSeconds(5));
                    App.Engine.SoundPlayer?.Play(SoundPlayer.SoundFiles.MemberHasFullTarget);
                    return;
                }
            }

            // A member with no previous record, or whose last record ended with a sign-off or
            // emergency logout, gets a fresh Attendance with the current ammo limit and no source
            // attendance.
            if (wAttendance == null || wAttendance.ScanType?.AttendanceStatusTypeId == (int)AttendanceStatusType.AttendanceTypes.Afmelden || wAttendance.ScanType?.AttendanceStatusTypeId == (int)AttendanceStatusType.AttendanceTypes.Emergency)
            {
                Attendance newAttendance = new()
                {
                    AllowedHits = (int)App.CurrentActiveAmmoLimit,
                    CountDown = false,
                    MemberRowGuid = wMemberData.RowGuid,
                    WeaponName = "",
                    CopiedFromAttendanceId = 0,
                    ScanTypeId = (int)AttendanceStatusType.AttendanceTypes.Aanmelden,
                    Date = DateTime.Now.ToLocalTime()
                };

                App.Logger.WriteToLogFileCurrentMethodName(msg:"Member login [OK]");
                Debug.WriteLine($"{DateTime.Now}; GUNCAGE; BeginStartOfShootingSession; {wMemberData.Name};Login OK");

                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Navigation.PushModalAsync(new StartOfDayAmmunitionPage()
                        { BindingContext = new BasicMagazineAdmControlViewModel(BasicMagazineAdmControlViewModel.EntryType.ShootingOnTheRange, newAttendance) },false);
                });

            }
            else if( wAttendance != null && wAttendance.ScanType?.AttendanceStatusTypeId != (int)AttendanceStatusType.AttendanceTypes.Aanmelden)
            {
                // The last record is neither a sign-off nor a sign-in, so it is copied with
                // 'with'. The copy keeps its other fields, links back through AttendanceOfId and
                // becomes a new sign-in at the current time.
                Attendance newAttendance = wAttendance with
                {
                    AttendanceOfId = wAttendance.AttendanceId,
                    ScanTypeId = (int)AttendanceStatusType.AttendanceTypes.Aanmelden,
                    Date = DateTime.Now.ToLocalTime(),
                    AllowedHits = (int)App.CurrentActiveAmmoLimit,
                };

                App.Logger.WriteToLogFileCurrentMethodName(msg:"Member login [OK]");
                Debug.WriteLine($"{DateTime.Now}; GUNCAGE; BeginStartOfShootingSession; {wMemberData.Name};Login OK");

                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Navigation.PushModalAsync(new StartOfDayAmmunitionPage()
                        { BindingContext = new BasicMagazineAdmControlViewModel(BasicMagazineAdmControlViewModel.EntryType.ShootingOnTheRange, newAttendance) },false);
                });
                
            }
            else
            {
                // The last record is already a sign-in, so the existing attendance is reopened
                // unchanged rather than creating another one.
                MainThread.InvokeOnMainThreadAsync(async () => { await Navigation.PushModalAsync(new StartOfDayAmmunitionPage()
                    { BindingContext = new BasicMagazineAdmControlViewModel(BasicMagazineAdmControlViewModel.EntryType.ShootingOnTheRange, wAttendance) }); });
            }

            // The popup message is fetched in the background so the modal navigation is not
            // delayed; the snackbar is marshalled back to the main thread.
            Task.Run( async() =>
            {
                string wMessage = await App.Engine.Database.GetMessageForPopup();
                if (wMessage != null)
                {
                    
                    MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        Snackbar.Show($"{wMessage}", duration: TimeSpan.FromSeconds(5));
                    });

                    // Preloads a fixed file name for IncorrectAPIN before playing it, replacing
                    // whatever file ReadSoundFiles bound to that key.
                    await App.Engine.SoundPlayer?.Preload(SoundPlayer.SoundFiles.IncorrectAPIN, "PDSIncorrectAPIN.mp3");
                    await App.Engine.SoundPlayer?.Play(SoundPlayer.SoundFiles.IncorrectAPIN);
                }
                
                });
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"EXCEPTION Thrown! {ex.StackTrace}");
            App.Logger.WriteToLogFileCurrentMethodName(msg:"[E] Exception Thrown");
        }

    }

    /// <summary>
    /// true re-enables the entry, clears the message and hides the indicator; false does the
    /// reverse. It is used as a pair so the page is never left disabled.
    /// </summary>
    private void ChangeValue(bool value)
    {
        if(value) _PageViewModel.AttendanceMessage = "";
        AttendanceScanEntry.IsEnabled = value;
        activityIndicator.IsEnabled = !value;
        activityIndicator.IsRunning = !value;
        activityIndicator.IsVisible = !value;
    }

    private async void ShootersAddEdit(string pMemberId, string pShooterId = "")
    {
        try
        {
            ShooterDataModel? wShooter = null;
            MemberData? wMemberData = await App.Engine.Database.GetMemberOnMemberIdAsync(pMemberId);
            ChangeValue(false);
            // When a shooter id is given, the shooter is only fetched and the method returns. The
            // finally block still restores the entry.
            if (pShooterId != "" && pShooterId != null)
            {
                wShooter = await App.Engine.Database.GetShooterOnShooterIdAsync(pShooterId);
                return;
            }

            // Opens the accordion with the member and today's attendances, so the next scan in
            // AttendanceScan is read as a row selection.
            _PageViewModel.AccordionIsVisible = true;
            _PageViewModel.PopupMemberData = wMemberData;
            _PageViewModel.PopupAttendanceData =
                await App.Engine.Database.GetAttendanceByMemberGuid(wMemberData.RowGuid,
                    DateTime.Now.Date);
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"EXCEPTION Thrown! {ex.StackTrace}");
            App.Logger.WriteToLogFileCurrentMethodName(msg:"[E] Exception Thrown");
        }
        finally
        {
            ChangeValue(true);
        }
    }

    /// <summary>
    /// Begin command for the emergency log out neccesary when two members on the range have the same name and a regular logout is impossible/
    /// </summary>
    private void OnEmergencyLogout(object? sender, TappedEventArgs e)
    {
        EmergencyLogOut();
    }

    /// <summary>
    /// perform an emergency log out at the gun cage/
    /// </summary>
    private async void EmergencyLogOut()
    {
        #region Local Function
        // Builds the change for one filtered member: WAPNRegistered becomes false, and
        // IDReminderPublicationYear is set to the current year from month 4 onward, or the
        // previous year before that. Example: month 2 of year N stores N-1; month 4 stores N.
        DataTransaction ChangeDataLocal(GALSARIAFilterModel model)
        {
            DataTransaction wReturn = new(model.Id, EDataState.Changed);
            wReturn.SetFieldValue("WAPNRegistered", false);

            if (DateTime.Now.Month >= 4)
                wReturn.SetFieldValue("IDReminderPublicationYear", DateTime.Now.Year);
            else
            {
                wReturn.SetFieldValue("IDReminderPublicationYear", DateTime.Now.Year - 1);
            }

            return wReturn;
        }
        #endregion
        
        try
        {
            // Works on the member currently shown in the popup, so the emergency logout applies to
            // whoever was last loaded into PopupMemberData.
            var wGALSARIAFilter = _PageViewModel.PopupMemberData.ToGALSARIAFilter();
            wGALSARIAFilter.FieldOperators = new List<EFieldOperator>();

            // Both conditions must describe the row to change: the popup member's MemberId and a
            // currently true WAPNRegistered.
            List<FilterState> wFilterCollection =
            [
                new FilterState("MemberId", _PageViewModel.PopupMemberData.MemberId.ToString()),
                new FilterState("WAPNRegistered", "true")
            ];
            GALSARIAFilterModel wFilter = new(wFilterCollection, EFilterState.FilterAdded);
            
            // The filter selects the rows and ChangeDataLocal is applied to each selected row to
            // build its change.
            DataServicesEntryPoint.RemoveWAPNInMemberData(wFilter,ChangeDataLocal);
        }
        catch (Exception ex)
        {
            Debug.WriteLine(ex.StackTrace);
            App.Logger.WriteToLogFileCurrentMethodName(msg:"[E] Exception Thrown");
        }
        
    }


    /// <summary>
    /// Selects and creates a filter to filter the admin data in the DB/
    /// </summary>
    /// <param name="filter"> piker in filtering the admin data files </param>
    private void FilterData(GALSARIAFilter.GALSARIAFilter filter)
    {
        this.StartFilter(filter);

    }

    public void Dispose()
    {
        
    }

    private void StartFilter(GALSARIAFilter.GALSARIAFilter filter)
    {
        // Fire-and-forget: the filter callback does not wait for the scan to finish.
        _ = AttendanceScan(filter.selectedFilter);
    }

    /// <summary>
    /// Process an attendance scan form the entry!
    /// </summary>
    /// <param name="pFilter"> Selected member </param>
    private async Task AttendanceScan(GALSARIAFile pFilter)
    {
        // An empty Id is ignored. With the accordion open, the Id is read as a Guid and that
        // record's overview is shown; otherwise it is processed as a member scan.
        if (pFilter.Id != "")
        {
            if (_PageViewModel.AccordionIsVisible)
            {
                ShowMemberOverviewPopup(await App.Engine.Database.GetLastAttendanceUsageStatusTypes(pFilter.Id.ToGuid()));
                _PageViewModel.AttendanceMessage = "";
                _PageViewModel.AccordionIsVisible = false;
            }
            else
            {
                await ProcessAttendanceBarcode(pFilter);
                AttendanceScanEntry.Text = "";
            }
              
        }
    }

    private void OnAttendanceScanEntryDataPasted(object? sender, TextChangedEventArgs e)
    {
        Debug.WriteLine($"{e.NewTextValue}");
        // Clearing the entry below raises this event again with empty text; the length guard turns
        // that second call into a no-op.
        if(e.NewTextValue.Length >= 7)
        {
            // Accepts two digits from 01 to 12, a dot, two digits, a dot and then 7 to 10 digits,
            // e.g. "03.24.1234567".
            string pattern = @"^(0[1-9]|1[0-2])\.[0-9]{2}\.[0-9]{7,10}$";
            Regex regex = new Regex(pattern);
            if (regex.IsMatch(e.NewTextValue))
            {
                var wBarcode = e.NewTextValue.Split('.');

                // A pending hidden selection from the filter helper is shown and reset first, so
                // the new scan starts from a cleared accordion.
                if (_filterHelper.GetLastHidedObject() != null)
                {
                    ShowMemberOverviewPopup(_filterHelper.GetLastHidedObject().Attendance);
                    
                    AttendanceScanEntry.Text = "";
                    _PageViewModel.AttendanceMessage = "";
                    _PageViewModel.AccordionIsVisible = false;
                    _filterHelper.ResetData();
                }
                AttendanceScanEntry.Text = "";
                // The regex guarantees 7 to 10 digits, so the parse fits in Int64. Leading zeros
                // are dropped, e.g. "0012345" becomes "12345".
                if (Int64.TryParse(wBarcode[2], out var wMemberId))
                {
                    _filterHelper.HandleFilterRequest(wMemberId.ToString(), (int)BaseSystem.RemoteServiceType.GunCageEntryPoint);
                }
            }
            else
                _ = AttendanceScan(new GALSARIAFile(e.NewTextValue, ""));
        }

    }
}
