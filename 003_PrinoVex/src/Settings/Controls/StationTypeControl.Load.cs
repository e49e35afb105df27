/*
 * Reads the station's role flags from stored settings into the control's properties and then
 * decides whether the upgrade prompt is visible. The constructor subscribes to the app-wide
 * station type event and starts a first load, and every later event runs the same load again.
 */
using PrinoVex.Database.Models;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Settings.Controls;

public partial class StationTypeControl : ContentView
{
  public StationTypeControl()
  {
    InitializeComponent();
    App.StationTypeChangedEvent += StationTypeChangedEvent;
    // A constructor cannot await, so the first load is started and left to finish on its own.
    _ = LoadControl();
  }

  /// <summary>Above 0 while LoadControl sets the stored roles, which are then not saved again.</summary>
  private int _loading;

  private async void StationTypeChangedEvent()
  {
    App.Engine.Logger.LogDebug($"STATION TYPE CHANGED ON STATIONTYPECONTROL");
    await LoadControl();
  }

  public async Task LoadControl()
  {
    // A counter rather than a flag keeps overlapping loads covered: if the constructor's load and
    // an event's load run together, it goes 1, 2, then 1 after the first ends, and it only reaches
    // 0 when both are done.
    _loading++;
    var standAloneSetting = await App.Engine.Database.LoadSetting("StandAloneMode");
    // An empty RowGuid means the setting was never stored, so the property keeps its value. Only
    // the exact text "1" counts as true; "0" or "true" give false.
    if (standAloneSetting.RowGuid != Guid.Empty)
      IsStandAlone = standAloneSetting.Value == "1";
    var gunCageSetting = await App.Engine.Database.LoadSetting("IsGunCage");
    if (gunCageSetting.RowGuid != Guid.Empty)
      IsGunCage = gunCageSetting.Value == "1";
    var attendanceKioskSetting = await App.Engine.Database.LoadSetting("IsAttendanceKiosk");
    if (attendanceKioskSetting.RowGuid != Guid.Empty)
      IsAttendanceKiosk = attendanceKioskSetting.Value == "1";
    var canteenSetting = await App.Engine.Database.LoadSetting("IsCanteen");
    if (canteenSetting.RowGuid != Guid.Empty)
      IsCanteen = canteenSetting.Value == "1";
    var gunCageDisplaySetting = await App.Engine.Database.LoadSetting("IsGunCageDisplay");
    if (gunCageDisplaySetting.RowGuid != Guid.Empty)
      IsGunCageDisplay = gunCageDisplaySetting.Value == "1";
    var paymentProcessorSetting = await App.Engine.Database.LoadSetting("IsPaymentProcessor");
    if (paymentProcessorSetting.RowGuid != Guid.Empty)
      IsPaymentProcessor = paymentProcessorSetting.Value == "1";
    var workstationSetting = await App.Engine.Database.LoadSetting("IsWorkstation");
    if (workstationSetting.RowGuid != Guid.Empty)
      IsWorkstation = workstationSetting.Value == "1";
    _loading--;
    IsUpgradeVisible = await IsUpgradeNeeded();
  }

  async Task<bool> IsUpgradeNeeded()
  {
    // A value of 0 or below means the sync step has not run, so this returns true without checking
    // any marker rows.
    var updateSetting = (await App.Engine.Database.LoadSetting("_sync_1_4")).ToInt();
    if (updateSetting <= 0)
      return true;

    // Settings
    var dbGuidSetting = await App.Engine.Database.LoadSetting("_1_3_r_1");
    // Each marker only has to exist, and the first one missing returns true.
    if (dbGuidSetting.RowGuid == Guid.Empty)
      return true;
    // VehicleInspection
    var dbGuidVehicleInspection = await App.Engine.Database.LoadSetting("_1_3_0_1");
    if (dbGuidVehicleInspection.RowGuid == Guid.Empty)
      return true;
    // WeaponHandIn
    var dbGuidWeaponHandIn = await App.Engine.Database.LoadSetting("_1_3_0_2");
    if (dbGuidWeaponHandIn.RowGuid == Guid.Empty)
      return true;
    // AmmunitionUsages
    var dbGuidAmmunitionUsage = await App.Engine.Database.LoadSetting("_1_3_1_1");
    if (dbGuidAmmunitionUsage.RowGuid == Guid.Empty)
      return true;
    // Items
    var dbGuidItems = await App.Engine.Database.LoadSetting("_1_3_2_0");
    if (dbGuidItems.RowGuid == Guid.Empty)
      return true;
    // BankNoteCount
    var dbGuidBankNoteCount = await App.Engine.Database.LoadSetting("_1_4_3_11");
    if (dbGuidBankNoteCount.RowGuid == Guid.Empty)
      return true;

    // Reached only when the sync value is positive and all six marker settings exist.
    return false;
  }
}
