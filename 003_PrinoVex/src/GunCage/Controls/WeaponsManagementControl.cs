/*
 * Loads weapons, calibers, categories, weapon types and caliber types from the weapons repository,
 * fetching every set before converting and appending each entry to its list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Logics.GunCage;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponsManagementControl : global::Microsoft.Maui.Controls.ContentView, INotifyPropertyChanged
{
    /// <summary>
    /// Items are added to whatever the lists already hold, since nothing is cleared first.
    /// </summary>
    public async Task get_all_async()
    {
        // The five fetches run one after another, each awaited before the next starts.
        List<Weapons> weapons = (await _weaponsRepository.get_all_async()).ToList();
        List<Caliber> calibers = (await _weaponsRepository.get_calibers()).ToList();
        List<WeaponCategory> categories = (await _weaponsRepository.get_categories()).ToList();
        List<WeaponTypes> types = (await _weaponsRepository.get_weapon_types()).ToList();
        List<CaliberTypes> calibertypes = (await _weaponsRepository.get_calibertype()).ToList();
        // Each weapon conversion is awaited in turn, so weapons keep the repository's order.
        foreach (Weapons weapon in weapons)
            WeaponsList.Add(await WeaponsModel.Convert(weapon));
        foreach (Caliber caliber in calibers)
            CaliberList.Add(CaliberModel.ToCaliberModel(caliber));
        foreach (WeaponCategory category in categories)
            WeaponCategoryList.Add(WeaponCategoryModel.Convert(category));
        // Weapon types and caliber types are added as fetched, without conversion.
        foreach (WeaponTypes type in types)
            WeaponTypeList.Add(type);
        foreach (CaliberTypes caliber in calibertypes)
            CalibreTypeList.Add(caliber);
    }
}
