/*
 * Lets a member identify at a login panel, records their attendance for the day, and checks their
 * roles against the requested AuthorizationType before raising authentication events. A submitted
 * member number or the kiosk button goes through RegisterMember, which loads the member into
 * MemberData, saves an attendance row if none exists for today, shows the status and arms a delay
 * trigger. When that delay completes, Authorize runs on the main thread and either refuses or
 * calls ShowAuthorized. ShowAuthorized holds the message for two seconds, sets the engine's
 * logged-on user, raises both events and then clears the panel for the next member. The visible
 * state lives in two-way bindable properties that the XAML binds to.
 */
using Camera.MAUI.ZXingHelper;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace PrinoVex.ControlsMobile
{
    public partial class AuthenticationControl : ContentView
    {
        private readonly ILogger<AuthenticationControl> _Log;
        /// <summary>
        /// OnDidAuthenticate fires on success with Authenticated true and the member as profile,
        /// and also from Cancel with Authenticated false and no profile, so handlers must check the
        /// flag.
        /// </summary>
        public delegate void OnAuthenticatedHandler(AuthenticationControl source, AuthenticationResponse response);
        public event OnAuthenticatedHandler OnDidAuthenticate;

        /// <summary>
        /// Raised with OnDidAuthenticate on success, with whether privileged access was asked for
        /// (LoginPage routes on it).
        /// </summary>
        public event Action<AuthenticationResponse, bool>? OnAuthenticated;
        /// <summary>
        /// Armed by RegisterMember; its completion starts the authorization.
        /// </summary>
        private readonly TriggerOnDelayCompleted _TriggerOnDelayCompleted;
        /// <summary>
        /// Armed by Restart; its completion calls Reset, which clears the panel.
        /// </summary>
        private readonly TriggerOnDelayCompleted _TriggerOnRestart;

        /// <summary>
        /// The default image is read from Core.Engine.ActivationImage once, when this static field
        /// is initialized.
        /// </summary>
        public static readonly BindableProperty BackgroundImageProperty =
            BindableProperty.Create(nameof(BackgroundImage), typeof(ImageSource), typeof(AuthenticationControl),
                Core.Engine.ActivationImage, BindingMode.TwoWay);
        public static readonly BindableProperty StatusMessageColorProperty =
            BindableProperty.Create(nameof(StatusMessageColor), typeof(Color), typeof(AuthenticationControl),
                Colors.Red, BindingMode.TwoWay);
        public static readonly BindableProperty StatusMessageProperty =
            BindableProperty.Create(nameof(StatusMessage), typeof(string), typeof(AuthenticationControl), "", BindingMode.TwoWay);
        public static readonly BindableProperty MemberDataProperty =
            BindableProperty.Create(nameof(MemberData), typeof(MemberData), typeof(AuthenticationControl), null, BindingMode.TwoWay);
        public static readonly BindableProperty MembersRegisteredProperty =
            BindableProperty.Create(nameof(MembersRegistered), typeof(string), typeof(AuthenticationControl), string.Empty, BindingMode.TwoWay);
        public static readonly BindableProperty RegisterMemberCtrlIsVisibleProperty =
            BindableProperty.Create(nameof(RegisterMemberCtrlIsVisible), typeof(bool), typeof(AuthenticationControl), true, BindingMode.TwoWay);
        public static readonly BindableProperty MemberOverviewCtrlIsVisibleProperty =
            BindableProperty.Create(nameof(MemberOverviewCtrlIsVisible), typeof(bool), typeof(AuthenticationControl), false, BindingMode.TwoWay);
        public static readonly BindableProperty KioskModeIsVisibleProperty =
            BindableProperty.Create(nameof(KioskModeIsVisible), typeof(bool), typeof(AuthenticationControl), false, BindingMode.TwoWay);
        public static readonly BindableProperty GridStatusMessageIsVisibleProperty =
            BindableProperty.Create(nameof(GridStatusMessageIsVisible), typeof(bool), typeof(AuthenticationControl), false, BindingMode.TwoWay);
        /// <summary>
        /// With the empty default, Authorize returns without doing anything until a host sets a
        /// type.
        /// </summary>
        public static readonly BindableProperty AuthorizationTypeProperty =
            BindableProperty.Create(nameof(AuthorizationType), typeof(string), typeof(AuthenticationControl), "", BindingMode.TwoWay);
        /// <summary>
        /// No check in this class reads this flag; it is only passed on with OnAuthenticated.
        /// </summary>
        public static readonly BindableProperty PrivilegedAccessRequiredProperty =
            BindableProperty.Create(nameof(PrivilegedAccessRequired), typeof(bool), typeof(AuthenticationControl), false, BindingMode.TwoWay);

    /// <summary>
    /// The register control hands the identified member on; the buttons log in, cancel or start
    /// kiosk mode. The delay after registering starts the authorization, the one after Restart
    /// clears the panel.
    /// </summary>
    public AuthenticationControl()
    {
        InitializeComponent();
        _Log = App.Logger.CreateLogger<AuthenticationControl>();

        _TriggerOnDelayCompleted = new TriggerOnDelayCompleted();
        // Both trigger callbacks are posted to the main thread, so the authorization and the reset
        // change buttons and bound properties there whatever thread the trigger completes on.
        _TriggerOnDelayCompleted.OnDelayCompleted += () => MainThread.BeginInvokeOnMainThread(StartAuthorization);
        _TriggerOnRestart = new TriggerOnDelayCompleted();
        _TriggerOnRestart.OnDelayCompleted += () => MainThread.BeginInvokeOnMainThread(() => Reset());

        RegisterMemberCtrl.OnMemberIdSubmitted += MemberIdentified;
        ButtonLogin.Clicked += (_, _) => Login();
        ButtonCancel.Clicked += (_, _) => Cancel();
        ButtonKioskMode.Clicked += (_, _) => StartKioskMode();
        // The kiosk border follows KioskModeIsVisible, which EnableCancelAndKioskMode and
        // DisableCancelAndKioskMode set.
        BorderKioskMode.SetBinding(IsVisibleProperty, new Binding(nameof(KioskModeIsVisible), source: this));
    }

    /// <summary>
    /// The Prepare and Finish pairs disable Login while a check runs and Cancel while the
    /// authorized message shows; the Finish calls sit in finally blocks, so the buttons come back
    /// even if a step throws.
    /// </summary>
    private void PrepareForAuthorization() => ButtonLogin.IsEnabled = false;

    private void FinishAuthorization() => ButtonLogin.IsEnabled = true;

    private void PrepareForAuthorized() => ButtonCancel.IsEnabled = false;

    private void FinishAuthorized() => ButtonCancel.IsEnabled = true;

    /// <summary>
    /// A code that identified nobody: the label shows until the restart delay clears the panel.
    /// </summary>
    private void PrepareForRestart() => LabelInvalidCode.IsVisible = true;

    /// <summary>
    /// Returns silently when no type is set or no member is loaded. Administrators are granted
    /// before the switch, so Login is never disabled for them. Example: a Secretary requesting
    /// "financial_management" is neither Treasurer nor administrator, so ShowUnauthorized runs.
    /// </summary>
    private async Task Authorize()
    {
        if (string.IsNullOrWhiteSpace(AuthorizationType))
            return;
        if (MemberData == null)
            return;

        if (MemberData.SystemAdministrator)
        {
            await ShowAuthorized();
            return;
        }

        MainThread.BeginInvokeOnMainThread(PrepareForAuthorization);
        try
        {
            // The labels are matched exactly and case-sensitively, so "settings" falls through to
            // default, where it is logged and refused.
            switch (AuthorizationType)
            {
                case "GunCage":
                    if (MemberData.WeaponsManager || MemberData.SystemAdministrator)
                        await ShowAuthorized();
                    else
                        ShowUnauthorized();
                    break;
                case "Settings":
                    if (MemberData.Secretary || MemberData.Chairman || MemberData.Treasurer || MemberData.AmmunitionManager || MemberData.SystemAdministrator)
                        await ShowAuthorized();
                    else
                        ShowUnauthorized();
                    break;
                case "MemberPage":
                    if (MemberData.Secretary || MemberData.Chairman || MemberData.Treasurer || MemberData.SystemAdministrator)
                        await ShowAuthorized();
                    else
                        ShowUnauthorized();
                    break;
                case "Canteen":
                    // Besides these roles, Canteen also admits member number 987124, the same
                    // number the kiosk button registers.
                    if (MemberData.Secretary || MemberData.Chairman || MemberData.Treasurer || MemberData.WeaponsManager || MemberData.CanteenManager || MemberData.SystemAdministrator || MemberData.Lid_nr == 987124)
                        await ShowAuthorized();
                    else
                        ShowUnauthorized();
                    break;
                case "WeaponsManagement":
                    if (MemberData.Secretary || MemberData.Chairman || MemberData.Treasurer || MemberData.WeaponsManager || MemberData.SystemAdministrator)
                        await ShowAuthorized();
                    else
                        ShowUnauthorized();
                    break;
                case "financial_management":
                    if (MemberData.Treasurer || MemberData.SystemAdministrator)
                        await ShowAuthorized();
                    else
                        ShowUnauthorized();
                    break;
                case "SytarexPage":
                    if (MemberData.WeaponsManager || MemberData.SystemAdministrator)
                        await ShowAuthorized();
                    else
                        ShowUnauthorized();
                    break;
                // KioskMode grants any member who got this far, with no role check.
                case "KioskMode":
                    await ShowAuthorized();
                    break;

                default:
                    {
                        _Log.LogInformation("Authorization type requested is unknown: {auth}", AuthorizationType);
                        ShowUnauthorized();
                    }
                    break;
            }
        }
        finally
        {
            // Login is re-enabled after either outcome.
            MainThread.BeginInvokeOnMainThread(FinishAuthorization);
        }
    }

    /// <summary>
    /// Cancel stays disabled while the green message shows for two seconds; the events fire only
    /// after that pause.
    /// </summary>
    private async Task ShowAuthorized()
    {
        MainThread.BeginInvokeOnMainThread(PrepareForAuthorized);
        try
        {
            StatusMessage = "Geauthorizeerd!";
            StatusMessageColor = Colors.Green;
            GridStatusMessageIsVisible = true;
            await Task.Delay(2000);
            // If MemberData was set to null during the pause, the method returns from inside the
            // try. The finally block still re-enables Cancel, but the Clear call below is skipped
            // and no event fires.
            if (MemberData == null)
                return;
            // LoggedOnUser is set before the event fires so that handlers already see the new
            // user. The panel goes on with a member of its own, so clearing it below leaves the
            // logged-on user as it is.
            MemberData member = MemberData;
            App.Engine.LoggedOnUser = member;
            MemberData = new MemberData();
            AuthenticationResponse response = new() { Authenticated = true, Username = member.FullName, EmployeeProfile = member };
            OnDidAuthenticate?.Invoke(this, response);
            OnAuthenticated?.Invoke(response, PrivilegedAccessRequired);
        }
        finally
        {
            MainThread.BeginInvokeOnMainThread(FinishAuthorized);
        }
        // Clear runs after the handlers, so they see the panel still showing the authorized
        // message.
        await Clear();
    }

    /// <summary>
    /// Unlike ShowAuthorized, this leaves the member and message in place; Login hides the message
    /// and tries again.
    /// </summary>
    private void ShowUnauthorized()
    {
        StatusMessage = "Ongeauthorizeerd!";
        StatusMessageColor = Colors.Red;
        GridStatusMessageIsVisible = true;
    }

    /// <summary>
    /// The colour goes back to red with an empty message, so the next status starts from the
    /// default. The invalid-code label is hidden, and the register control is made ready for new
    /// input.
    /// </summary>
    public async Task Clear()
    {
        StatusMessageColor = Colors.Red;
        StatusMessage = string.Empty;
        if (MemberData != null)
            await MemberData.Clear();
        MembersRegistered = String.Empty;
        RegisterMemberCtrlIsVisible = true;
        MemberOverviewCtrlIsVisible = false;
        GridStatusMessageIsVisible = false;
        LabelInvalidCode.IsVisible = false;
        RegisterMemberCtrl.ClearForUse();
    }

    /// <summary>
    /// The whole body runs on the main thread, because it changes bound properties and may show an
    /// alert.
    /// </summary>
    private async Task RegisterMember(int memberID)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            ShooterDataModel shooter = await App.Engine.Database.GetMemberDataByMemberID(memberID, true);
            // A missing MemberData is created on first use; after that the same instance is
            // updated with each new member.
            if (MemberData == null)
                MemberData = new MemberData();
            await MemberData.Update(shooter);
            RegisterMemberCtrlIsVisible = false;
            MemberOverviewCtrlIsVisible = true;

            // A member already present today gets no second attendance row; the trigger is armed
            // with a delay of 1 instead of 2000, so a repeat scan goes on to authorization almost
            // at once.
            if (await App.Engine.Database.IsAttendanceRegistered(shooter.RowGuid, DateTime.Now.Date))
            {
                _TriggerOnDelayCompleted.SetDelay(1);
                return;
            }

            Attendance attendance = await App.Engine.Database.SaveAttendance(new Attendance
            {
                MemberRowGuid = shooter.RowGuid,
                EntryDate = DateTime.Now,
                StatusTypeRowGuid = (await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld")).RowGuid
            }, false);

            // An ID of 0 is treated as a failed save: the alert shows and no trigger is armed, so
            // the panel stays on the overview until Cancel or Reset clears it.
            if (attendance.ID == 0)
            {
                await App.Page.DisplayAlertAsync("Schutter niet aangemeld.", "Neem contact op met het bestuur of de beheerder; er is iets fout gegaan bij het aanmelden", "Okay");
                return;
            }

            // The success path shows the saved attendance's status in green before the longer
            // delay starts the authorization.
            StatusMessage = await App.Engine.Database.GetAttendanceStatus(attendance);
            StatusMessageColor = Colors.Green;
            GridStatusMessageIsVisible = true;
            _TriggerOnDelayCompleted.SetDelay(2000);
        });
    }

    /// <summary>
    /// Kiosk mode counts as ready when looking up ID 987124 returns a shooter whose Lid_NR is that
    /// same number.
    /// </summary>
    private async Task<bool> IsKioskModeReady()
    {
        return (await App.Engine.Database.GetShooterDataByID(987124)).Lid_NR == 987124;
    }

    /// <summary>
    /// The delay trigger calls this, so authorization follows registration without a button press.
    /// </summary>
    public async void StartAuthorization()
    {
        await Authorize();
    }

    public async void Login()
    {
        // Any earlier Unauthorized message is hidden before the check runs again.
        GridStatusMessageIsVisible = false;
        await Authorize();
    }

    /// <summary>
    /// The panel is cleared before the event, so handlers get a reset panel together with
    /// Authenticated false.
    /// </summary>
    public async void Cancel()
    {
        await Clear();
        OnDidAuthenticate?.Invoke(this, new AuthenticationResponse { Authenticated = false });
    }

    /// <summary>
    /// clearEntryStatus is not read; every call does the same full Clear.
    /// </summary>
    public async void Reset(bool clearEntryStatus = true)
    {
        await Clear();
    }

    /// <summary>
    /// Calls Reset with its default argument.
    /// </summary>
    public void ResetAndEraseUsernameAndPassword() => Reset();

    public async void StartKioskMode()
    {
        // Registers member 987124 through the same path as a scanned code, including attendance
        // and the delayed authorization.
        await RegisterMember(987124);
    }

    /// <summary>
    /// Handler for the register control's OnMemberIdSubmitted event.
    /// </summary>
    public async void MemberIdentified(int MemberID)
    {
        await RegisterMember(MemberID);
    }

    /// <summary>
    /// The invalid-code label shows at once; after the delay, Reset runs Clear, which hides it
    /// again.
    /// </summary>
    public void Restart()
    {
        MainThread.BeginInvokeOnMainThread(PrepareForRestart);
        _TriggerOnRestart.SetDelay(2000);
    }

    public void SetFocus()
    {
        RegisterMemberCtrl.SetFocus();
    }

    public void EnableCancel()
    {
        ButtonCancel.IsEnabled = true;
        ButtonCancel.IsVisible = true;
    }

    public void DisableCancel()
    {
        ButtonCancel.IsEnabled = false;
        ButtonCancel.IsVisible = false;
    }

    /// <summary>
    /// Cancel appears at once, but the kiosk border shows only after the database check completes
    /// and only when it succeeds.
    /// </summary>
    public async void EnableCancelAndKioskMode()
    {
        ButtonCancel.IsVisible = true;
        ButtonCancel.IsEnabled = true;
        KioskModeIsVisible = await IsKioskModeReady();
    }

    public void DisableCancelAndKioskMode()
    {
        ButtonCancel.IsEnabled = false;
        ButtonCancel.IsVisible = false;
        KioskModeIsVisible = false;
    }

    public ImageSource BackgroundImage
    {
        get { return (ImageSource)GetValue(BackgroundImageProperty); }
        set { SetValue(BackgroundImageProperty, value); }
    }
    public string StatusMessage
    {
        get { return (string)GetValue(StatusMessageProperty); }
        set { SetValue(StatusMessageProperty, value); }
    }
    public Color StatusMessageColor
    {
        get { return (Color)GetValue(StatusMessageColorProperty); }
        set { SetValue(StatusMessageColorProperty, value); }
    }
    /// <summary>
    /// Nullable here, so Authorize, ShowAuthorized, Clear and RegisterMember each check it or
    /// create it before use.
    /// </summary>
    public MemberData? MemberData
    {
        get { return (MemberData?)GetValue(MemberDataProperty); }
        set { SetValue(MemberDataProperty, value); }
    }
    public string MembersRegistered
    {
        get { return (string)GetValue(MembersRegisteredProperty); }
        set { SetValue(MembersRegisteredProperty, value); }
    }
    public bool RegisterMemberCtrlIsVisible
    {
        get { return (bool)GetValue(RegisterMemberCtrlIsVisibleProperty); }
        set { SetValue(RegisterMemberCtrlIsVisibleProperty, value); }
    }
    public bool MemberOverviewCtrlIsVisible
    {
        get { return (bool)GetValue(MemberOverviewCtrlIsVisibleProperty); }
        set { SetValue(MemberOverviewCtrlIsVisibleProperty, value); }
    }
    public bool KioskModeIsVisible
    {
        get { return (bool)GetValue(KioskModeIsVisibleProperty); }
        set { SetValue(KioskModeIsVisibleProperty, value); }
    }
    public bool GridStatusMessageIsVisible
    {
        get { return (bool)GetValue(GridStatusMessageIsVisibleProperty); }
        set { SetValue(GridStatusMessageIsVisibleProperty, value); }
    }

    public string? AuthorizationType
    {
        get { return (string?)GetValue(AuthorizationTypeProperty); }
        set { SetValue(AuthorizationTypeProperty, value); }
    }
    public bool PrivilegedAccessRequired
    {
        get { return (bool)GetValue(PrivilegedAccessRequiredProperty); }
        set { SetValue(PrivilegedAccessRequiredProperty, value); }
    }
    }
}
