using PrinoVex.Controls;
using PrinoVex.CustomControls;
using PrinoVex.Interfaces;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Views;

public partial class LoginPage : BrivevioContentPage, IContentPageBusyIndicator
{
    private readonly ILogger<LoginPage> _Logger;
    /// <summary>
    /// Where an area button sends the member who passed the login; each opens its own page.
    /// </summary>
    public enum EnumLoginDestination
    {
        GunCage,
        MemberPage,
        SytarexPage,
        Settings,
        financial_management,
        WeaponsManagement,
        KioskMode,
        GunCageDisplay,
        Canteen
    }
    private EnumLoginDestination _loginDestination = EnumLoginDestination.GunCage;
    private readonly LoginPageViewModel _PageViewModel;

    #region all code here will only be used when the kiosk is started as GunCage. All other code further below will only be used in any other situation

    /// <summary>
    /// The form MainWindow opens: the page's logger comes from the app's logger factory.
    /// </summary>
    public LoginPage() : this(App.Logger.CreateLogger<LoginPage>())
    {
    }

    public LoginPage(ILogger<LoginPage> logger)
    {
        InitializeComponent();
        _Logger = logger;
        // Must run after InitializeComponent, because the XAML sets the binding context. Any other
        // binding context type stops construction here.
        _PageViewModel = (BindingContext as LoginPageViewModel) ?? throw new ArgumentNullException($"{nameof(BindingContext)} is not of type {nameof(LoginPageViewModel)}");

        AuthenticationCtrl.OnAuthenticated += AuthenticationCtrl_OnAuthenticated;
        AuthenticationCtrl.OnDidAuthenticate += AuthenticationCtrl_OnDidAuthenticate;

        // The engine is renewed before this page subscribes, so the handlers below attach to the
        // new instance.
        App.Engine.InstantiateNew();
        App.Engine.OnRolesChanged += Engine_OnRolesChanged;
        App.Engine.OnEngineStarted += Engine_OnEngineStarted;
        App.Engine.OnDeltaSyncStatusUpdate += Engine_OnDeltaSyncStatusUpdate;
        App.Engine.OnDbStatusMessageChanged += Engine_OnDbStatusMessageChanged;
        App.Engine.OnStartBusyIndicator += Engine_OnStartBusyIndicator;
        App.Engine.OnStopBusyIndicator += Engine_OnStopBusyIndicator;

        // only applicable on mobile devices
        if (DeviceInfo.Current.Platform == DevicePlatform.Android || DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            CommunicationStatusCtrl.IsVisible = true;
        }

        OnDispose += LoginPage_OnDispose;

        // Seeds the role flags once; later changes arrive through OnRolesChanged.
        UpdateRoles();
    }

    private void UpdateRoles()
    {
        // Copies every role flag, so the view model shows the same roles as the engine.
        _PageViewModel.IsGunCage = App.Engine.IsGunCage;
        _PageViewModel.IsAttendanceKiosk = App.Engine.IsAttendanceKiosk;
        _PageViewModel.IsCanteen = App.Engine.IsCanteen;
        _PageViewModel.IsWorkstation = App.Engine.IsWorkstation;
        _PageViewModel.IsGunCageDisplay = App.Engine.IsGunCageDisplay;
    }
    
    /// <summary>
    /// Gun cage login needs no privileged access, unlike members, competitions, weapons and
    /// finance.
    /// </summary>
    private async void ImageButtonGunCage_Clicked(object? sender, EventArgs e)
    {
        AuthenticationCtrl.PrivilegedAccessRequired = false;
        AuthenticationCtrl.KioskModeIsVisible = false;
        _PageViewModel.GridAuthenticationIsVisible = true;
        AuthenticationCtrl.SetFocus();
        _PageViewModel.GridButtonsIsVisible = false;
        _loginDestination = EnumLoginDestination.GunCage;
        _PageViewModel.AuthorizationType = _loginDestination.ToString();
    }

    private async void ImageButtonMemberPage_Clicked(object? sender, EventArgs e)
    {
        AuthenticationCtrl.PrivilegedAccessRequired = true;
        AuthenticationCtrl.KioskModeIsVisible = false;
        _PageViewModel.GridAuthenticationIsVisible = true;
        AuthenticationCtrl.SetFocus();
        _PageViewModel.GridButtonsIsVisible = false;
        _loginDestination = EnumLoginDestination.MemberPage;
        _PageViewModel.AuthorizationType = _loginDestination.ToString();
    }

    private async void ImageButtonSytarex_Clicked(object? sender, EventArgs e)
    {
        AuthenticationCtrl.PrivilegedAccessRequired = true;
        AuthenticationCtrl.KioskModeIsVisible = false;
        _PageViewModel.GridAuthenticationIsVisible = true;
        AuthenticationCtrl.SetFocus();
        _PageViewModel.GridButtonsIsVisible = false;
        _loginDestination = EnumLoginDestination.SytarexPage;
        _PageViewModel.AuthorizationType = _loginDestination.ToString();
    }

    private async void ImageButtonKioskMode_Clicked(object? sender, EventArgs e)
    {
        AuthenticationCtrl.PrivilegedAccessRequired = false;
        AuthenticationCtrl.KioskModeIsVisible = true;
        _PageViewModel.GridAuthenticationIsVisible = true;
        AuthenticationCtrl.SetFocus();
        _PageViewModel.GridButtonsIsVisible = false;
        _loginDestination = EnumLoginDestination.KioskMode;
        _PageViewModel.AuthorizationType = _loginDestination.ToString();
    }

    private async void ImageButtonGunCageDisplay_Clicked(object? sender, EventArgs e)
    {
        AuthenticationCtrl.PrivilegedAccessRequired = false;
        AuthenticationCtrl.KioskModeIsVisible = false;
        _PageViewModel.GridAuthenticationIsVisible = true;
        AuthenticationCtrl.SetFocus();
        _PageViewModel.GridButtonsIsVisible = false;
        // The display is a kiosk: any identified member may open it.
        _loginDestination = EnumLoginDestination.GunCageDisplay;
        _PageViewModel.AuthorizationType = EnumLoginDestination.KioskMode.ToString();
    }

    private async void ImageButtonCanteen_Clicked(object? sender, EventArgs e)
    {
        AuthenticationCtrl.PrivilegedAccessRequired = false;
        AuthenticationCtrl.KioskModeIsVisible = false;
        // Only the canteen button resets the control before showing it.
        AuthenticationCtrl.Reset();
        _PageViewModel.GridAuthenticationIsVisible = true;
        AuthenticationCtrl.SetFocus();
        _PageViewModel.GridButtonsIsVisible = false;
        _loginDestination = EnumLoginDestination.Canteen;
        _PageViewModel.AuthorizationType = _loginDestination.ToString();
    }

    private async void ImageButtonWeaponsManagement_Clicked(object? sender, EventArgs e)
    {
        AuthenticationCtrl.PrivilegedAccessRequired = true;
        AuthenticationCtrl.KioskModeIsVisible = false;
        _PageViewModel.GridAuthenticationIsVisible = true;
        AuthenticationCtrl.SetFocus();
        _PageViewModel.GridButtonsIsVisible = false;
        _loginDestination = EnumLoginDestination.WeaponsManagement;
        _PageViewModel.AuthorizationType = _loginDestination.ToString();
    }

    private async void ImageButtonFinancialManagement_Clicked(object? sender, EventArgs e)
    {
        AuthenticationCtrl.PrivilegedAccessRequired = true;
        AuthenticationCtrl.KioskModeIsVisible = false;
        _PageViewModel.GridAuthenticationIsVisible = true;
        AuthenticationCtrl.SetFocus();
        _PageViewModel.GridButtonsIsVisible = false;
        _loginDestination = EnumLoginDestination.financial_management;
        _PageViewModel.AuthorizationType = _loginDestination.ToString();
    }

    private async void ImageButtonShutdownApp_Clicked(object? sender, EventArgs e)
    {
        // Closes the whole application, not just this page.
        await ((App)App.Current).ShutdownApplication();
    }

    #endregion
    
    // Kiosk mode indicating the change/update/steps of the database
    private void Engine_OnDbStatusMessageChanged(object source, string message)
    {
        // Database status messages reuse the busy indicator; an empty message hides it.
        IndicateBusy(message);
    }

    private void Engine_OnStopBusyIndicator(Core.Engine source, string title)
    {
        // Engine events may arrive off the UI thread, so the view model change is dispatched.
        Dispatcher.Dispatch(() =>
        {
            _PageViewModel.BusyIndicatorRunning = false;
        });
    }

    /// <summary>
    /// Just generalizing the actions required when the authentication was successful
    /// </summary>
    private void EngineStarted()
    {
        // after Engine is instantiated when markings are uploaded and start the Engine again
        Engine_OnEngineStarted(App.Engine, EventArgs.Empty);
    }

    /// <summary>
    /// The login panel closes and the area buttons come back after every result, so the page
    /// shows its buttons again after a cancel or on the way back from an area.
    /// </summary>
    private void AuthenticationCtrl_OnDidAuthenticate(ControlsMobile.AuthenticationControl source, AuthenticationResponse response)
    {
        _PageViewModel.GridAuthenticationIsVisible = false;
        _PageViewModel.GridButtonsIsVisible = true;
    }

    /// <summary>
    /// Runs when the authentication control reports success: the member passed the authorization
    /// the area button asked for, and the chosen destination's page opens.
    /// </summary>
    private async void AuthenticationCtrl_OnAuthenticated(AuthenticationResponse response, bool privilegedAccess)
    {
        // The user is assigned before the target page opens, because it depends on the
        // logged-on user.
        await App.Engine.AssignLoggedOnUser(response.EmployeeProfile, response.AccessToken!); // initiate PIN processing, and continue with the after authenticate steps

        _PageViewModel.BusyIndicatorRunning = false;

        switch (_loginDestination)
        {
            case EnumLoginDestination.GunCage:

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    Routing.GoToAsync("HomePage", new Dictionary<string, object>
                    {
                        [nameof(LoginPageViewModel.IsGunCage)] = App.Engine.IsGunCage,
                        [nameof(LoginPageViewModel.IsAttendanceKiosk)] = App.Engine.IsAttendanceKiosk,
                        [nameof(LoginPageViewModel.IsCanteen)] = App.Engine.IsCanteen,
                        [nameof(LoginPageViewModel.IsWorkstation)] = App.Engine.IsWorkstation,
                        [nameof(LoginPageViewModel.IsGunCageDisplay)] = App.Engine.IsGunCageDisplay
                    });
                });
                _PageViewModel.BusyIndicatorRunning = false;
                // Each successful path clears the entry status, so a return to this page
                // starts with an empty status.
                AuthenticationCtrl.Reset(clearEntryStatus: true);
                break;

            case EnumLoginDestination.MemberPage:

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    Routing.GoToAsync("MemberPage");
                });
                _PageViewModel.BusyIndicatorRunning = false;
                AuthenticationCtrl.Reset(clearEntryStatus: true);
                break;

            case EnumLoginDestination.SytarexPage:

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    Routing.GoToAsync("SytarexPage");
                });
                _PageViewModel.BusyIndicatorRunning = false;
                AuthenticationCtrl.Reset(clearEntryStatus: true);
                break;

            case EnumLoginDestination.Settings:

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    Routing.GoToAsync("SettingsPage");
                });
                _PageViewModel.BusyIndicatorRunning = false;
                AuthenticationCtrl.Reset(clearEntryStatus: true);
                break;

            case EnumLoginDestination.financial_management:

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    Routing.GoToAsync("FinancialManagementPage");
                });
                _PageViewModel.BusyIndicatorRunning = false;
                AuthenticationCtrl.Reset(clearEntryStatus: true);
                break;

            case EnumLoginDestination.WeaponsManagement:
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    Routing.GoToAsync("WeaponsManagementPage");
                });
                _PageViewModel.BusyIndicatorRunning = false;
                AuthenticationCtrl.Reset(clearEntryStatus: true);
                break;

            case EnumLoginDestination.GunCageDisplay:
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    Routing.GoToAsync("DisplayGunCagePage");
                });
                _PageViewModel.BusyIndicatorRunning = false;
                AuthenticationCtrl.Reset(clearEntryStatus: true);
                break;

            case EnumLoginDestination.Canteen:
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    Routing.GoToAsync("CanteenPage");
                });
                _PageViewModel.BusyIndicatorRunning = false;
                AuthenticationCtrl.Reset(clearEntryStatus: true);
                break;

            // KioskModePage
            case EnumLoginDestination.KioskMode:
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    Routing.GoToAsync("KioskModePage");
                });
                _PageViewModel.BusyIndicatorRunning = false;
                // Unlike the other exits, this clears the typed username and password, so
                // nothing stays filled in after entering kiosk mode.
                AuthenticationCtrl.ResetAndEraseUsernameAndPassword();
                break;
        }
    }
    
    void IContentPageBusyIndicator.ShutDownMessages(string title) => IndicateBusy(title);

    private void IndicateBusy(string title)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _PageViewModel.BusyIndicatorTitle = title;
            // An empty or whitespace title stops the indicator, so an engine message of that kind
            // clears the busy state.
            _PageViewModel.BusyIndicatorRunning =
                !string.IsNullOrWhiteSpace(_PageViewModel.BusyIndicatorTitle);
        });
    }

    private async void Engine_OnStartBusyIndicator(Core.Engine source, string title)
    {
        IndicateBusy(title);
    }

    /// <summary>
    /// Update Upgrade progress
    /// </summary>
    private async void Engine_OnDeltaSyncStatusUpdate(Core.Engine source, string message)
    {
        // The engine reports each step as a line of text, shown with the busy indicator.
        IndicateBusy(message);
    }
    
    private async void Engine_OnEngineStarted(Core.Engine source, EventArgs args)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // Only the login page of the app's window answers; the page of a window that has
            // closed stays subscribed to the engine.
            if (App.Page.Navigation.NavigationStack.FirstOrDefault() != this)
                return;
            // cannot start further without go connection
            if (App.Engine.ConnectionInformation != null)
            {
                // Prepopulating takes precedence; the upgrade runs only when no prepopulation is
                // needed and it has not completed yet.
                if (App.Engine.DbPrepopulateDataNeeded)
                {
                    PopupUpgradeDb.IsOpen = true;
                    // Gives the upgrade popup 200 ms to appear before the data creation starts.
                    await Task.Delay(200); // need a delay to give the popup some time to show
                    App.Engine.CreateAdministrationData();
                }
                else if (!App.Engine.DbUpgradeCompleted)
                {
                    await App.Engine.UpgradeDb();
                }
            
                // Gun cage 
                if (App.Engine.IsGunCage)
                {
                    // Gun cage opens the home page; every other role opens the attendance kiosk
                    // here, whatever its flags say.
                    Routing.GoToAsync("HomePage");
                    UpdateRoles();
                    AuthenticationCtrl.Reset(clearEntryStatus: true);
                }
                // attendance kiosk
                else
                {
                    Routing.GoToAsync("AttendanceKioskPage");
                }
            }
        });        
    }
    
    /// <summary>
    /// Roles, thus GunCage, kiosk, canteen, workstation etc, may have changed. Load pages according to the information of this record
    /// </summary>
    private void Engine_OnRolesChanged(Core.Engine source, EventArgs args)
    {
        UpdateRoles();

        // Only the login page the window shows routes: a role changed elsewhere (the settings
        // page's station roles) opens no page on top of that page.
        if (App.Page.Navigation.NavigationStack.LastOrDefault() == this)
            LoadPageIfSinglePurpose();
    }

    private void LoginPage_OnDispose(BrivevioContentPage page, EventArgs args)
    {
        // The communication status control is disposed together with the page.
        CommunicationStatusCtrl.Dispose();
    }

    private async void LoadPageIfSinglePurpose()
    {
        // Writes the tenant and kiosk name to the console for each role change.
        Console.WriteLine($"\t{nameof(LoginPage)}.{nameof(LoadPageIfSinglePurpose)} {App.Engine.TenantContext.TenantName}:{App.Engine.KioskName}");
        
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // Pages open only once the database needs no prepopulation and its upgrade is done;
            // otherwise this page stays.
            if (!App.Engine.DbPrepopulateDataNeeded && App.Engine.DbUpgradeCompleted)
            {
                // Gun cage 
                if (App.Engine.IsGunCage)
                {
                    Routing.GoToAsync("HomePage");
                }
                // attendance kiosk
                else if(App.Engine.IsAttendanceKiosk)
                {
                    Routing.GoToAsync("AttendanceKioskPage");
                }
                // Canteen kiosk
                else if(App.Engine.IsCanteen)
                {
                    Routing.GoToAsync("CanteenPage");
                }
                // Workstation
                else if(App.Engine.IsWorkstation)
                {
                    Routing.GoToAsync("WorkstationPage");
                }
                // Gun cage Display
                else if(App.Engine.IsGunCageDisplay)
                {
                    // hack a bit to maximize the Display Guncage
                    AppVersionCtrl.ToggleFullScreen();
                    // The second toggle undoes the first; the pair is used to make the display go
                    // full size.
                    AppVersionCtrl.ToggleFullScreen();
                    Routing.GoToAsync("DisplayGunCagePage");
                }
            }
        });

        // workaround for UI thread not set properly
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            GridFullPage.IsEnabled = true;
            PopupUpgradeDb.Dismiss();
            PopupUpgradeDb.IsOpen = false;
            SettingsRowCtrl.IsEnabled = true;
        });

    }
}

/// <summary>
/// The route navigation the login page uses: a route registered with MAUI's
/// Microsoft.Maui.Controls.Routing.RegisterRoute opens its page on top of the current navigation
/// stack, and the parameters go to the page or its view model when it takes query attributes.
/// </summary>
internal static class Routing
{
    public static async Task GoToAsync(string route, IDictionary<string, object>? parameters = null)
    {
        if (Microsoft.Maui.Controls.Routing.GetOrCreateContent(route) is not Page page)
        {
            App.Logger.CreateLogger(nameof(Routing)).LogWarning("No page is registered for route '{Route}'.", route);
            return;
        }

        if (parameters is not null)
        {
            (page as IQueryAttributable ?? page.BindingContext as IQueryAttributable)?.ApplyQueryAttributes(parameters);
        }

        await App.Page.Navigation.PushAsync(page);
    }
}
