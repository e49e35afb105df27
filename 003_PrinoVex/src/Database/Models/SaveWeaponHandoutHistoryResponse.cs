
/*
 * Result of saving a weapon handout history entry: a save status from its own enum, plus the saved
 * entry.
 */
namespace PrinoVex.Database.Models;

public class SaveWeaponHandoutHistoryResponse
{
    public enum eSaveStatus
    {
        not_selected,
        updated,
        new_registration,
        failed,
        no_changes
    }

    private eSaveStatus _saveStatus;

    private WeaponsHandoutHistory _handoutHistory;

    /// <summary>
    /// Leaves Status at not_selected, the enum's zero value, until a caller sets it.
    /// </summary>
    public SaveWeaponHandoutHistoryResponse()
    {
    }

    public SaveWeaponHandoutHistoryResponse(eSaveStatus status) => _saveStatus = status;

    public eSaveStatus Status { get => _saveStatus; set => _saveStatus = value; }

    public WeaponsHandoutHistory WeaponHandout { get => _handoutHistory; set => _handoutHistory = value; }
}
