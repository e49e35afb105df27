using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Database.DbEventArgs;

namespace PrinoVex.TrainingRegister.Controls;

/// <summary>
/// The menu items that MenuControl.xaml.cs raised through its (left out) obfuscated blocks, and the
/// members MenuControl.Events calls: each button raises its item through OnMenuClickded, or opens its page.
/// </summary>
public partial class MenuControl
{
    /// <summary>Starts a member login, as the member login button does.</summary>
    public void MemberLogin() => ButtonMemberLogin_Clicked(this, EventArgs.Empty);

    void ButtonHandoutWeapon_Clicked(object sender, EventArgs e) => OnMenuClickded?.Invoke(this, EnumTrainingMenuItems.handout_weapon);

    void ButtonHandinWeapon_Clicked(object sender, EventArgs e) => OnMenuClickded?.Invoke(this, EnumTrainingMenuItems.handin_weapon);

    void ButtonTopUpBalance_Clicked(object sender, EventArgs e) => OnMenuClickded?.Invoke(this, EnumTrainingMenuItems.top_up_balance);

    void ButtonAddAmmo_Clicked(object sender, EventArgs e) => OnMenuClickded?.Invoke(this, EnumTrainingMenuItems.ammo_management);

    void ButtonSytarexScores_Clicked(object sender, EventArgs e) => OnMenuClickded?.Invoke(this, EnumTrainingMenuItems.sytarex_scores);

    /// <summary>Opens the introducee registration (moved from MenuControl.5).</summary>
    private async void ButtonIntroduceeRegistration_Clicked(object sender, EventArgs e)
    {
        bool isEnabled = ButtonIntroduceeRegistration.IsEnabled;

        ButtonIntroduceeRegistration.IsEnabled = false;

        try
        {
            await Navigation.PushAsync(new Views.EnrollMemberIntroduceePage());
        }
        finally
        {
            ButtonIntroduceeRegistration.IsEnabled = isEnabled;
        }
    }

    /// <summary>Opens the guest match shooter enrolment (moved from MenuControl.6).</summary>
    private async void WedstrijdSchutterInschrijvenClick(object? sender, EventArgs e)
    {
        Views.EnrollMatchShooterPage page = new Views.EnrollMatchShooterPage();
        page.OnMatchShooterAdded += Page_OnMatchShooterAdded;
        await Navigation.PushAsync(page);
    }

    /// <summary>A guest match shooter was enrolled: the menu's count of members signed in is read again.</summary>
    void Page_OnMatchShooterAdded(Views.EnrollMatchShooterPage source, uint knsaNumber) => UpdateAttendance();

    public void HandoutTargets() => OnMenuClickded?.Invoke(this, EnumTrainingMenuItems.handout_targets);

    public void Submit() => OnMenuClickded?.Invoke(this, EnumTrainingMenuItems.submit);

    async void UpdateAttendance() => MembersRegistered = (await App.Engine.Database.GetAttendanceCount()).ToString();

    async void UpdateWeapons(Weapons weapon) => WaeponsRegistered = (await App.Engine.Database.GetWeaponsCount(false)).ToString();

    void RegisterEventHandlers() => App.Engine.Database.OnAttendanceChanged += Database_OnAttendanceChanged;

    void UnregisterEventHandlers(DatabaseEngine eventSource) => eventSource.OnAttendanceChanged -= Database_OnAttendanceChanged;

    void Database_OnAttendanceChanged(DatabaseEngine source, AttendanceChangedEventArgs args) => DbEngine_OnAttendanceUpdatedHandler();
}
