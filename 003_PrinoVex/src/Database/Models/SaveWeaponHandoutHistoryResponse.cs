using PrinoVex.Helper;

namespace PrinoVex.Database.Models;

public class SaveWeaponHandoutHistoryResponse
{
    /// <summary>
    /// Same status values as SaveWeaponResponse.eSaveStatus, but the two are separate types.
    /// </summary>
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
}
