/*
 * Loads weapon lookup lists and weapons with their owners into this control's pickers and grid,
 * and fills the edit form for one weapon. LadeWapentypes reads each list from weaponRepository,
 * binds the non-empty ones to the pickers, then builds WeaponAndOwners, looking up each owner
 * through usersRepository. BindEditWeaponInformation depends on the picker ItemsSource values
 * already being set, because it scans them to select matching entries. Changing IsReady broadcasts
 * a StartLoadWeaponsMessage through WeakReferenceMessenger.
 */
using Azure;
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using WPF.Database.Repositories.Interfaces;
using PrinoVex.WPF.Models;


namespace PrinoVex.GunCage.Controls
{
    public partial class WeaponsManagementControl : ContentView
    {
        /// <summary>
        /// Any exception from the repositories or the binding is caught and shown in an alert.
        /// Because the method is async void, callers cannot await it or see a failure.
        /// </summary>
        private async void LadeWapentypes()
        {
            try
            {
                var allWeaponsWithNfc = weaponRepository.GetAllWithNFC();
                var caliberTypes = weaponRepository.GetCaliberTypes();
                var weaponTypes = weaponRepository.GetWeaponTypes();
                var weaponCategories = weaponRepository.GetWeaponCategories();
                var calibers = weaponRepository.GetCalibers();
                // An empty or null list leaves the picker's earlier ItemsSource in place.
                if (weaponCategories?.Count > 0 && weaponCategories is not null)
                {
                    cbxWeaponCategory.ItemsSource = weaponCategories;
                }

                if (calibers?.Count > 0 && calibers is not null)
                {
                    cbxWeaponCaliber.ItemsSource = calibers;
                }

                if (weaponTypes?.Count > 0 && weaponTypes is not null)
                {
                    cbxWeaponType.ItemsSource = weaponTypes;
                }

                // The weapon grid is rebuilt only when caliberTypes has entries. Otherwise
                // WeaponAndOwners and the grid keep their earlier content.
                if (caliberTypes?.Count > 0 && caliberTypes is not null)
                {
                    // Clearing first stops a repeated load from adding the same rows twice.
                    WeaponAndOwners.Clear();
                    foreach (var weapon in allWeaponsWithNfc)
                    {
                        UsersModel user = null;
                        // A weapon with no owner ID gets a null user. Every owned weapon costs one
                        // usersRepository call.
                        if (weapon.ownerPersonID is not null)
                        {
                            user = usersRepository.GetAllDetails(weapon.ownerPersonID.Value);
                        }

                        WeaponAndOwners.Add(new WeaponsModel()
                        {
                            weapon = weapon,
                            user = user
                        });
                    }

                    DataGridWeapon.ItemsSource = WeaponAndOwners;
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Fout", $"Fout bij laden gegevens wapens: {ex.Message}", "OK");
            }
        }

        /// <summary>
        /// The picker ItemsSource values must be set before this runs. cbxWeaponType's ItemsSource
        /// must be a List&lt;WeaponTypes&gt;, or the cast yields null and the index lookup throws.
        /// </summary>
        private async Task BindEditWeaponInformation(Weapons weapon)
        {
            foreach (var item in cbxWeaponCategory.ItemsSource)
            {
                if (item is WeaponCategory selectedCategory &&
                    selectedCategory.CategoryID == weapon.weaponCategoryID)
                {
                    cbxWeaponCategory.SelectedItem = selectedCategory;
                    break;
                }
            }

            foreach (var item in cbxWeaponCaliber.ItemsSource)
            {
                if (item is Caliber selectedCaliber &&
                    selectedCaliber.CaliberID == weapon.weaponCaliber)
                {
                    cbxWeaponCaliber.SelectedItem = selectedCaliber;
                    break;
                }
            }

            // FindIndex returns -1 when no type ID matches, which leaves no type selected.
            cbxWeaponType.SelectedIndex = ((cbxWeaponType.ItemsSource as List<WeaponTypes>).FindIndex(x => x.WeaponTypesID == weapon.weaponTypeID));
            // A null owner or a null name field leaves the field empty.
            txtFirstName.Text = weapon.owner?.voornaam ?? String.Empty;
            txtLastName.Text = weapon.owner?.achternaam ?? String.Empty;
            var tempgunUsers = await usersRepository.GetAllAsync();
            var gunUsers = new ObservableCollection<GunUsersModel>(
                tempgunUsers.Select(u => new GunUsersModel
                {
                    gunUser = u
                }));

            // Koppel de gunUsers aan dgvResponsiblePeople
            bool foundUser = false;
            // If a user's PersonID equals the weapon's ownerPersonID, the grid shows only that one
            // user. Otherwise it lists every user. A weapon with a null ownerPersonID never
            // matches, so all users are shown.
            foreach (var user in gunUsers)
            {
                if (user.gunUser.PersonID is not null && user.gunUser.PersonID == weapon.ownerPersonID)
                {
                    foundUser = true;
                    dgvResponsiblePeople.ItemsSource = new ObservableCollection<GunUsersModel>() { user };
                    break;
                }
            }

            if (!foundUser)
            {
                dgvResponsiblePeople.ItemsSource = gunUsers;
            }

            txtInitials.Text = weapon.owner?.initialen ?? String.Empty;
            txtZipCode.Text = weapon.owner?.postcode ?? String.Empty;
            txtCity.Text = weapon.owner?.woonplaats ?? String.Empty;
            txtStreet.Text = weapon.owner?.straat ?? String.Empty;
            ResponsibleTxtHouseNumber.Text = weapon.owner?.nummer ?? String.Empty;
            ResponsiblePostBus.Text = weapon.owner?.busnummer ?? String.Empty;
            txtWeaponBrand.Text = weapon.weapon.merk;
            txtWeaponType.Text = weapon.weaponType.weaponTypesID.ToString();
            txtWeaponModel.Text = weapon.weapon.model;
            txtWeaponSerial.Text = weapon.weapon.serienummer;
            // NFCRfid takes priority, then a nonzero tag ID, and otherwise the field is left
            // empty. Only the tag branch also makes the field visible.
            if (weapon.NFCRfid is not null)
            {
                txtWeaponRfid.Text = weapon.NFCRfid;
            }
            else if (weapon.tag is not null && weapon.tag.TagID != 0)
            {
                txtWeaponRfid.Text = weapon.tag.TagID.ToString();
                txtWeaponRfid.IsVisible = true;
            }
            else
            {
                txtWeaponRfid.Text = string.Empty;
            }
        }

        private bool _isReady;
        public bool IsReady
        {
            get => _isReady;
            set
            {
                // The message is sent and the change is raised only when the value really changes.
                // Setting true twice sends one message.
                if (_isReady != value)
                {
                    _isReady = value;
                    WeakReferenceMessenger.Default.Send(new StartLoadWeaponsMessage(value));
                    OnPropertyChanged(nameof(IsReady));
                }
            }
        }
        public ObservableCollection<WeaponTypes> weaponTypes { get; set; }
        public ObservableCollection<CaliberTypes> caliberTypes { get; set; }
        public ObservableCollection<WeaponCategory> weaponCategory { get; set; }
        public ObservableCollection<Caliber> weaponCaliber { get; set; }
        /// <summary>
        /// LadeWapentypes fills this collection and assigns it as the grid's ItemsSource, so later
        /// Clear and Add calls reach the grid.
        /// </summary>
        public ObservableCollection<WeaponsModel> WeaponAndOwners { get; set; }
    }
}
