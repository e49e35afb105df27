/*
 * Result of saving a weapon: a status from its own enum, starting at not_selected, plus the weapon
 * record.
 */
namespace PrinoVex.Database.Models;

public class SaveWeaponResponse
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

    private Weapons _weapon;

    public eSaveStatus Status { get => _saveStatus; set => _saveStatus = value; }

    public Weapons Weapon { get => _weapon; set => _weapon = value; }
}
