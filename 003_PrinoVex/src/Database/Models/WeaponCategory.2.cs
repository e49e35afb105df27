/*
 * A named weapon category, with all other columns coming from BaseModelOld.
 */
using PrinoVex.UserControls;
using SQLite;

namespace PrinoVex.Database.Models;

[Serializable]
public class WeaponCategory : BaseModelOld
{
    public string Name { get; set; } = string.Empty;
}
