/*
 * Drives the training-register menu: the control listens to the database's attendance and weapons
 * change events, copies the current counts and sets FullMenu, and its buttons show or enable
 * themselves through bindings to the control's own properties. Simple buttons only raise
 * OnMenuClicked with a menu item for the host to handle. The ammunition and end-of-day buttons run
 * async sequences of their own. When the database shuts down, the attendance and weapons handlers
 * are detached.
 */
using PrinoVex.Enums;
using PrinoVex.GunCage;
using PrinoVex.Helpers;
using PrinoVex.Models;

namespace PrinoVex.TrainingRegister.Controls;

public partial class MenuControl : ContentView
{
    public MenuControl()
    {
        InitializeComponent();
        // These two handlers are removed again in Engine_OnDatabaseShutdown, which is the only
        // place the control unhooks from the database.
        App.Engine.Database.OnAttendanceChanged += Database_OnAttendanceChanged;
        App.Engine.Database.OnWeaponsChanged += Database_OnWeaponsChanged;
        App.Engine.Database.OnDatabaseShutdown += Engine_OnDatabaseShutdown;

        // Each binding uses source: this, so the button follows the control's own property and not
        // its BindingContext; here the button is visible only with FullMenu and enabled only with
        // IsMatchDay.
        this.ButtonHandoutMunition.SetBinding(Button.IsVisibleProperty, static (MenuControl v) => v.FullMenu, source: this);
        this.ButtonHandoutMunition.SetBinding(Button.IsEnabledProperty, static (MenuControl v) => v.IsMatchDay, source: this);
        // PropertyChanged fires for any button property, including IsEnabled changes pushed by the
        // binding above, so the highlight colour is recomputed whenever the enabled state flips.
        this.ButtonHandoutMunition.PropertyChanged += delegate { ColorHelper.SetHighlightButtonColor(ButtonHandoutMunition); };

        this.ButtonEndOfDay.SetBinding(Button.IsVisibleProperty, static (MenuControl v) => v.FullMenu, source: this);
        // End of day and cash management are enabled only while WeaponsManager is true.
        this.ButtonEndOfDay.SetBinding(Button.IsEnabledProperty, static (MenuControl v) => v.WeaponsManager, source: this);
        this.ButtonEndOfDay.PropertyChanged += delegate { ColorHelper.SetHighlightButtonColor(ButtonEndOfDay); };

        this.ButtonCashManagement.SetBinding(Button.IsVisibleProperty, static (MenuControl v) => v.FullMenu, source: this);
        this.ButtonCashManagement.SetBinding(Button.IsEnabledProperty, static (MenuControl v) => v.WeaponsManager, source: this);
        this.ButtonCashManagement.PropertyChanged += delegate { ColorHelper.SetHighlightButtonColor(ButtonCashManagement); };

        this.ButtonOpenWeaponsModal.SetBinding(Button.IsVisibleProperty, static (MenuControl v) => v.FullMenu, source: this);
        this.ButtonOpenTargetsSpeedModal.SetBinding(Button.IsVisibleProperty, static (MenuControl v) => v.FullMenu, source: this);
        this.ButtonOpenMembersModal.SetBinding(Button.IsVisibleProperty, static (MenuControl v) => v.FullMenu, source: this);
        this.ButtonHandoutTargets.SetBinding(Button.IsVisibleProperty, static (MenuControl v) => v.FullMenu, source: this);
        this.ButtonHandoutMunition.SetBinding(Button.IsVisibleProperty, static (MenuControl v) => v.FullMenu, source: this);
        this.ButtonCashManagement.SetBinding(Button.IsVisibleProperty, static (MenuControl v) => v.FullMenu, source: this);
        this.ButtonEndOfDay.SetBinding(Button.IsVisibleProperty, static (MenuControl v) => v.FullMenu, source: this);

        // Reset stays hidden until EOD_ReportPrinted becomes true.
        this.ButtonReset.SetBinding(Button.IsVisibleProperty, static (MenuControl v) => v.EOD_ReportPrinted, source: this);
    }

    public string Title { get { return (string)GetValue(WeaponsRegisteredProperty); } set { SetValue(WeaponsRegisteredProperty, value); } }

    public class OnMenuClickEventArgs
    {
        public EnumTrainingMenuItems MenuItem { get; set; }
    }
    /// <summary>
    /// The handler receives the menu item directly rather than an OnMenuClickEventArgs instance.
    /// </summary>
    public delegate void OnMenuClickedHandler(object sender, EnumTrainingMenuItems menuItem);

    public delegate void OnStartBusyIndicatorHandler(object sender, string message);
    /// <summary>
    /// Raised before each end-of-day step with a status text, so a listener can show progress.
    /// </summary>
    public event OnStartBusyIndicatorHandler OnStartBusyIndicator;

    public delegate void OnStopBusyIndicatorHandler(object sender, string message);
    public event OnStopBusyIndicatorHandler OnStopBusyIndicator;

    /// <summary>
    /// Takes the member text from try_member_text and lets the Signed flag decide FullMenu. Any
    /// exception is caught and ignored, so values set before a failing step stay in place.
    /// </summary>
    private void Database_OnAttendanceChanged(object sender, PrinoVex.Database.DatabaseEngine.BrivevioDbAttendanceChanged brivevioDbAttendanceChanged)
    {
        try
        {
            MembersRegistered = try_member_text.Text;
            FullMenu = brivevioDbAttendanceChanged.Signed;
            Invalidate();

        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Both change handlers write FullMenu, so whichever event arrived last decides whether the
    /// full menu shows; here it follows WeaponReturned.
    /// </summary>
    private void Database_OnWeaponsChanged(object sender, PrinoVex.Database.DatabaseEngine.BrivevioDBWeaponsChanged brivevioDbWeaponsChanged)
    {
        try
        {
            WaeponsRegistered = try_weapons_text.Text;
            FullMenu = brivevioDbWeaponsChanged.WeaponReturned;
            Invalidate();
        }
        catch (Exception ex)
        {
        }
    }

    private void Engine_OnDatabaseShutdown(object sender)
    {
        try
        {
            App.Engine.Database.OnAttendanceChanged -= Database_OnAttendanceChanged;
            App.Engine.Database.OnWeaponsChanged -= Database_OnWeaponsChanged;
        }
        catch (Exception ex)
        {
        }
    }

    private void ButtonOpenWeaponsModal_Clicked(object sender, EventArgs e)
    {
        // The menu-item handlers only raise OnMenuClicked; the subscriber decides what to open.
        OnMenuClicked?.Invoke(this, EnumTrainingMenuItems.open_weapons_modal);
    }

    private void ButtonOpenTargetsSpeedModal_Clicked(object sender, EventArgs e)
    {
        OnMenuClicked?.Invoke(this, EnumTrainingMenuItems.open_targets_modal);
    }

    private void ButtonOpenMembersModal_Clicked(object sender, EventArgs e)
    {
        OnMenuClicked?.Invoke(this, EnumTrainingMenuItems.open_members_modal);
    }

    private void ButtonHandoutTargets_Clicked(object sender, EventArgs e)
    {
        OnMenuClicked?.Invoke(this, EnumTrainingMenuItems.handout_targets);
    }

    private async void ButtonHandoutMunition_Clicked(object sender, EventArgs e)
    {
        // OnFinished is attached once PushAsync has completed; a selection whose RegisterId is -1
        // ends without raising handout_ammo.
        var page = new StartOfDayAmmunitionPage();
        
        await Navigation.PushAsync(page);

        page.OnFinished += (object sender, StartOfDayAmmunitionPage.FinishedHandler e) => {
            if (e.SelectedAmmunition.RegisterId == -1)
                return;

            OnMenuClicked?.Invoke(this, EnumTrainingMenuItems.handout_ammo);

        };
    }

    private async void ButtonCashManagement_Clicked(object sender, EventArgs e)
    {
        // Runs the ammunition check with the EOD type and awaits it before returning.
        await StartAmmunitionCheck(GlobalDefaults.eChashManagementTypes.EOD);
    }
    
    private async void ButtonEndOfDay_Clicked(object sender, EventArgs e)
    {
        // The steps are awaited one after another: ammunition check, sign out all attendees, sign
        // out the weapons manager, then print reports. Only after all of them is the busy
        // indicator stopped with an empty message.
        await StartAmmunitionCheck(GlobalDefaults.eChashManagementTypes.EOD);

        OnStartBusyIndicator?.Invoke(this, "Afmelden schutters");
        await App.Engine.SignoutAllAttendees();

        OnStartBusyIndicator?.Invoke(this, "Afmelden beheerder");
        await App.Engine.SignOutWeaponsManager();

        OnStartBusyIndicator?.Invoke(this, "Rapporten genereren");
        await PrintPortraitReports();

        OnStopBusyIndicator?.Invoke(this, string.Empty);
    }

    /// <summary>
    /// Forwards the date to DatabaseOperations.BackupDatabase.
    /// </summary>
    private static async Task BackupDataBase(DateTime date)
    {
        await DatabaseOperations.BackupDatabase(date);
    }

    /// <summary>
    /// Each allocated manager is signed out before printing and signed in again afterwards with the
    /// stored register id, competition number and date. The reason text is trimmed along the way:
    /// for a Reden of 10 characters, Substring(4) leaves 6 and Remove(5) keeps 5, so the first four
    /// and the last character are dropped. A final attendance-changed event makes the change
    /// handlers refresh the menu.
    /// </summary>
    private async Task PrintPortraitReports()
    {
        // Uitvragen wie we mogen verwerken...
        var crm = DatabaseOperations.Check_Managers_Allocated_List();

        // .. en verwijder hun weer
        foreach (var cr in crm)
            await App.Engine.SignOutWeaponsManager(cr.Id);

        // Afdrukken van de rapporten EOD + CashManagement
        await ReportPrinter.Portrait(ReportPrinter.ReportTypesEnum.EOD_and_Cash_Rapport);
        // The signed EOD report is printed second, still while the managers are signed out.
        await ReportPrinter.Portrait(ReportPrinter.ReportTypesEnum.EOD_Gesigneerd);

        // nu alle rapporten verwerkt
        foreach (var cr in crm)
            await App.Engine.SignInWeaponsManager(cr.AttendeeRegisterId, cr.CompetitionNumber, cr.Reden.Substring(4).Remove(cr.Reden.Length - 5), cr.Date, true);

        // Terug naar start
        await App.Engine.TriggerAttendanceChangedEvent();
    }
}
