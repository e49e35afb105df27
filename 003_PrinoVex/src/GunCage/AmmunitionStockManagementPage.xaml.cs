/*
 * Runs the ammunition stock screen: a member ID from the register control loads that member and
 * turns away anyone who is neither ammunition manager nor system administrator. For an accepted
 * member it records today's attendance if none exists and shows any status message. A delay
 * trigger later hides the message and shows stock management when the loaded member's ID is
 * positive. Both buttons pop the page and raise Next; only Close logs the user off.
 */
using PrinoVex.Database.Models;
using PrinoVex.GunCage.Controls;
using PrinoVex.GunCage.PageViewModels;
using PrinoVex.Helpers;
using PrinoVex.Models;

namespace PrinoVex.GunCage;

public partial class AmmunitionStockManagementPage : ContentPage {
  public delegate void NextHandler(AmmunitionStockManagementPage source, EventArgs args);

  public event NextHandler Next;

  private readonly AmmunitionStockManagementPageViewModel _PageViewModel;
  private readonly TriggerOnDelayCompleted _TriggerOnDelayCompleted;

  public AmmunitionStockManagementPage() {
    InitializeComponent();
    // The XAML supplies the view model as BindingContext, so this cast must follow
    // InitializeComponent.
    _PageViewModel = (AmmunitionStockManagementPageViewModel)BindingContext;
    _PageViewModel.MemberData = new MemberData();
    _PageViewModel.RegisterMemberCtrlIsVisible = true;
    // The delay ends on the timer's thread; the page changes on the main thread.
    _TriggerOnDelayCompleted = new TriggerOnDelayCompleted(0, () => MainThread.BeginInvokeOnMainThread(OnDelayCompleted));
  }

  private void RegisterMemberCtrl_OnMemberIdSubmitted(int memberId) => LoadMemberData(memberId);

  /// <summary>
  /// Alerts and view model changes run in one main-thread block; the flag carries a refusal out,
  /// since the lambda's return exits only the lambda.
  /// </summary>
  public async void LoadMemberData(int MemberID) {
    var AccessRefused = false;
    await MainThread.InvokeOnMainThreadAsync(async () => {
      var ShooterData = await App.Engine.Database.GetMemberDataByMemberID(MemberID, true);

      if (!ShooterData.AmmunitionManager && !ShooterData.SystemAdministrator) {
        await DisplayAlertAsync("Geen toegang", "Deze gebruiker heeft geen toegang tot de munitie administratie.", "Okay");
        AccessRefused = true;
        return;
      }

      await _PageViewModel.Update();
      await _PageViewModel.MemberData.Update(ShooterData);

      _PageViewModel.MemberRowGuid = ShooterData.RowGuid;
      _PageViewModel.RegisterMemberCtrlIsVisible = false;
      _PageViewModel.MemberOverviewCtrlIsVisible = true;

      // Attendance is saved at most once per member per calendar day; a repeat login skips the
      // save and keeps the previous StatusMessage.
      if (!await App.Engine.Database.IsAttendanceRegistered(ShooterData.RowGuid, DateTime.Now.Date)) {
        var DatabaseEngine = App.Engine.Database;
        var AttendanceEntry = new Attendance() {
          MemberRowGuid = ShooterData.RowGuid,
          EntryDate = DateTime.Now
        };

        var AttendanceStatusType = await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld");
        AttendanceEntry.StatusTypeRowGuid = AttendanceStatusType.RowGuid;

        var result = await DatabaseEngine.SaveAttendance(AttendanceEntry, false);

        // An ID of 0 counts as a failed save; returning here skips the delay, so the stock control
        // stays hidden.
        if (result.ID == 0) {
          await DisplayAlertAsync("Schutter niet aangemeld.", "Neem contact op met het bestuur of de beheerder; er is iets fout gegaan bij het aanmelden", "Okay");
          return;
        }

        _PageViewModel.StatusMessage = await App.Engine.Database.GetAttendanceStatus(result);
      }

      _PageViewModel.GridStatusMessageIsVisible = !string.IsNullOrWhiteSpace(_PageViewModel.StatusMessage);
      _PageViewModel.StatusMessageColor = Colors.Green;
      // For example, 2000 ms after a successful load OnDelayCompleted hides the message and
      // reveals stock management.
      _TriggerOnDelayCompleted.SetDelay(2000);
    });

    // A refused member is not logged on. Runs even when the attendance save returned early inside
    // the main-thread block; MemberData then holds the member just loaded.
    if (AccessRefused) return;
    App.Engine.LoggedOnUser = _PageViewModel.MemberData;
    await Load();
  }

  private async Task Load() {
    await AmmoStockManagementCtrl.UpdateCaliberList();
  }

  private void OnDelayCompleted() {
    _PageViewModel.GridStatusMessageIsVisible = false;
    _PageViewModel.AmmoStockManagementIsVisible = _PageViewModel.MemberData.ID > 0;
  }

  /// <summary>
  /// Close logs the user off before leaving; Return leaves the user logged on.
  /// </summary>
  private async void ButtonClose_Clicked(object sender, EventArgs e) {
    App.Engine.RemoveLoggedOnUser(App.Engine.LoggedOnUser);
    await Navigation.PopAsync();
    Next?.Invoke(this, null);
  }

  private async void ButtonReturn_Clicked(object sender, EventArgs e) {
    await Navigation.PopAsync();
    Next?.Invoke(this, null);
  }
}
