/*
 * Holds the data behind a weapons management view as bindable properties: collections of weapons,
 * calibers, categories, weapon types and caliber types, plus a selected weapon, a photo and two
 * selection indices. LoadGroups empties all five collections and then refills them from DBEngine
 * queries. Weapons are converted one at a time with an await, calibers are converted
 * synchronously, categories are rebuilt from their names, and the two type lists take the database
 * rows unchanged.
 */
using CommunityToolkit.Mvvm.Messaging;

using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.Messaging;
using PrinoVex.Models;
using PrinoVex.Translation;

using System;
using System.Collections.ObjectModel;

namespace PrinoVex.GunCage.Controls
{
    /// <summary>
    ///     Control for Weapons Management
    /// </summary>
    public partial class WeaponsManagementControl : ContentView
    {
        /// <summary>
        /// The default collection is created once, when the static field is initialised, so every
        /// control instance that never gets its own value starts with that same collection object.
        /// </summary>
        public static readonly BindableProperty WeaponsModelProperty = BindableProperty.Create(
       "WeaponsList",
       typeof(ObservableCollection<WeaponsModel>),
       typeof(WeaponsManagementControl),
       new ObservableCollection<WeaponsModel>());

        public static readonly BindableProperty CaliberModelProperty = BindableProperty.Create(
       "CaliberList",
       typeof(ObservableCollection<CaliberModel>),
       typeof(WeaponsManagementControl),
       new ObservableCollection<CaliberModel>());

        public static readonly BindableProperty WeaponCategoryModelProperty = BindableProperty.Create(
     "WeaponCategoryList",
     typeof(ObservableCollection<WeaponCategoryModel>),
     typeof(WeaponsManagementControl),
     new ObservableCollection<WeaponCategoryModel>());

        public static readonly BindableProperty WeaponTypeListProperty = BindableProperty.Create(
        "WeaponTypeList",
        typeof(ObservableCollection<WeaponTypes>),
        typeof(WeaponsManagementControl),
        new ObservableCollection<WeaponTypes>());

        public static readonly BindableProperty CaliberTypeListProperty = BindableProperty.Create(
        "CaliberTypeList",
        typeof(ObservableCollection<CaliberTypes>),
        typeof(WeaponsManagementControl),
        new ObservableCollection<CaliberTypes>());

        public static readonly BindableProperty WeaponModelProperty = BindableProperty.Create(
      "SelectedWeapon",
      typeof(WeaponsModel),
      typeof(WeaponsManagementControl),
      new WeaponsModel());

        public static readonly BindableProperty WeaponPhotoProperty = BindableProperty.Create(
      "WeaponPhoto",
     typeof(ImageSource),
     typeof(WeaponsManagementControl),
     default(ImageSource)
     );

        /// <summary>
        /// No default value is passed, so the index starts at default(int), which is 0 and points
        /// at the first item.
        /// </summary>
        public static readonly BindableProperty SelectedCaliberIndexProperty = BindableProperty.Create(
        "SelectedCaliberIndex",
        typeof(int),
        typeof(WeaponsManagementControl));

        public static readonly BindableProperty WeaponCategoryIndexProperty = BindableProperty.Create(
    "WeaponCategoryIndex",
    typeof(int),
    typeof(WeaponsManagementControl));

        /// <summary>
        ///     Asynchronously loads weapons from the database and updates the UI with the weapon information.
        /// </summary>
        /// <remarks>This method clears the existing weapon, caliber, category, weapon type, and caliber
        /// type lists, retrieves the latest data from the database, and populates the UI with the retrieved information.</remarks>
        public async Task LoadGroups()
        {
            ////Clear the current list items's
            WeaponsList.Clear();
            // All lists are emptied before any database read, so calling LoadGroups again replaces
            // the contents instead of appending duplicates. Bound views see the lists empty first
            // and then refill item by item.
            CaliberList.Clear();
            CaliberTypeList.Clear();
            WeaponTypeList.Clear();
            WeaponCategoryList.Clear();

            //Populate the list items'.
            List<PrinoVex.Database.Models.Weapons> weapons = DBEngine.GetWeapons();
            // Every query is a synchronous call. Within this method, only the weapon conversion
            // below is awaited.
            List<PrinoVex.Database.Models.Caliber> calibers = DBEngine.GetCaliber();
            List<PrinoVex.Database.Models.WeaponCategory> categories = DBEngine.GetWeaponCategories();
            List<PrinoVex.Database.Models.WeaponTypes> weaponTypes = DBEngine.GetWeaponTypes();
            List<PrinoVex.Database.Models.CaliberTypes> caliberTypes = DBEngine.GetAllCaliberTypes();

            // Caliber types and weapon types are added as the database objects themselves, with no
            // model conversion.
            foreach (var types in caliberTypes)
            {
                CaliberTypeList.Add(types);
            }

            foreach (var types in weaponTypes)
            {
                WeaponTypeList.Add(types);
            }

            //Load the different weapons.
            foreach (Weapons weaponItem in weapons)
            {
                // Each conversion is awaited before the next one starts, so WeaponsList keeps the
                // order returned by GetWeapons. For example, rows A, B, C end up as models A, B,
                // C.
                WeaponsList.Add(await WeaponsModel.Convert(weaponItem));
            }

            //Load the different Caliber's.
            foreach (Caliber caliberType in calibers)
            {
                CaliberList.Add(PrinoVex.Models.CaliberModel.Convert(caliberType));
            }

            //Load the different weapon's categories.
            foreach (WeaponCategory weaponCategory in categories)
            {
                // Only CategoryName is set on the new model. It comes from parsing the stored name
                // string into WeaponCategoryName, and no other category field is copied.
                WeaponCategoryList.Add(new WeaponCategoryModel
                {
                    CategoryName = weaponCategory.WeaponCategoryName.ToEnum<WeaponCategoryName>()
                });
            }
        }
    }
}
