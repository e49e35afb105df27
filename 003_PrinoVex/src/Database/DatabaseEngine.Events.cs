using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;

namespace PrinoVex.Database;

// The change events the engine raises as On...?.Invoke(this, ...) and the screens subscribe to.
public partial class DatabaseEngine
{
  public event StartCompleted? OnStartCompleted;
  public event UserTagChangedHandler? UserTagChanged;
  public event DatabaseShutdownHandler? OnDatabaseShutdown;
  public event DbIsObsoleteHandler? OnDbIsObsolete;
  public event AmmunitionChanged? OnAmmunitionChanged;
  public event CanteenItemsChanged? OnCanteenItemsChanged;
  public event SalesDataChanged? OnSalesDataChanged;
  public event EventHandler<WeaponsHandoutHistory>? OnWeaponsHandoutHistoryChanged;
  public event EventHandler<Setting>? OnSettingsChanged;
  public event EventHandler? OnTargetsChanged;

  /// <summary>
  /// The engine's status messages under the name the app engine subscribes to.
  /// </summary>
  public event StatusMessageChangedHandler? dbStatusMessageChanged
  {
    add => StatusMessageChanged += value;
    remove => StatusMessageChanged -= value;
  }

  private enum KnockSwitches
  {
    Member,
    Attendance
  }

  /// <summary>
  /// Tells the listeners of one kind of record that it changed: members through MembersChanged,
  /// attendance through OnAttendanceChanged.
  /// </summary>
  private void knockKnocks(KnockSwitches what, Attendance? attendance)
  {
    if (what == KnockSwitches.Member) MembersChanged?.Invoke();
    else OnAttendanceChanged?.Invoke(this, new AttendanceChangedEventArgs { Attendance = attendance });
  }
}
