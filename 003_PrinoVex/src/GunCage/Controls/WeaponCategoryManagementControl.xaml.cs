/*
 * Lets the user browse, edit, add and delete weapon categories. Load fills the bound list from the
 * database, and choosing a list item copies it into three entry fields. Save on success, Delete
 * and Cancel each call Reset. Reset clears the entries, sets a fresh empty selection and reloads
 * the list, so the list matches the database after each of these actions.
 */
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.ListView;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace PrinoVex.GunCage.Controls
{
    public partial class WeaponCategoryManagementControl : ContentView
    {
        private readonly ILogger<WeaponCategoryManagementControl> _Log;
        /// <summary>
        /// Both bindable properties are two-way and registered under the names of the wrapper
        /// properties below. The list defaults to an empty collection and the selection to an empty
        /// model.
        /// </summary>
        public static readonly BindableProperty WeaponCategoryModelListProperty = BindableProperty.Create("WeaponCategoryList", typeof(ObservableCollection<WeaponCategoryModel>), typeof(WeaponCategoryManagementControl), new ObservableCollection<WeaponCategoryModel>(), BindingMode.TwoWay);
        public static readonly BindableProperty WeaponCategoryModelProperty = BindableProperty.Create("SelectedWeaponCategory", typeof(WeaponCategoryModel), typeof(WeaponCategoryManagementControl), new WeaponCategoryModel(), BindingMode.TwoWay);

        public WeaponCategoryManagementControl()
        {
            InitializeComponent();
            _Log = App.Logger.CreateLogger<WeaponCategoryManagementControl>();
            // Loading starts on the UI thread, so the bound collection is filled there.
            MainThread.BeginInvokeOnMainThread(() => Load());
        }

        private async Task Load()
        {
            // Clearing first keeps repeated loads, one per Reset, from duplicating rows. Each
            // database entity is converted into a model before it is added.
            WeaponCategoryList.Clear();

            var categories = await App.Engine.Database.getWeaponCategoryList();
            foreach (var item in categories)
            {
                WeaponCategoryList.Add(PrinoVex.Models.WeaponCategoryModel.FromEntity(item));
            }

        }

        private void ListViewWeaponCategory_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            var listView = sender as SfListView;
            if (listView != null)
            {
                // With nothing selected, the selection falls back to a new empty model, so the
                // entry fields below read from it without a null check.
                this.SelectedWeaponCategory = listView.SelectedItem as WeaponCategoryModel ?? new WeaponCategoryModel();
                this.EntryCategoryNumber.Text = this.SelectedWeaponCategory.ExperienceLevel.ToString();
                this.EntryDescription.Text = this.SelectedWeaponCategory.Description;
                this.EntryCategory.Text = this.SelectedWeaponCategory.Name;
            }
        }

        private async void Save(object sender, EventArgs e)
        {
            // int.Parse throws on empty or non-numeric text such as "abc". The catch logs it and
            // Reset is skipped, so the user's entries stay in place.
            try
            {
                // The chosen category is changed in place; with none chosen a new one is made.
                var category = await App.Engine.Database.getWeaponCategory(SelectedWeaponCategory.RowGuid);
                (category.Description, category.Name, category.ExperienceLevel) = (EntryDescription.Text, EntryCategory.Text, int.Parse(EntryCategoryNumber.Text));
                await App.Engine.Database.SaveWeaponCategory(category, false);
                Reset();

            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
            }
        }
        private async void Delete(object sender, EventArgs e)
        {
            // The row is picked by the RowGuid of the current selection, which after Reset belongs
            // to a freshly made model.
            await App.Engine.Database.DeleteWeaponCategory(this.SelectedWeaponCategory.RowGuid);
            Reset();
        }

        private void Cancel(object sender, EventArgs e)
        {
            Reset();
        }
        
        /// <summary>
        /// Reset starts Load without awaiting it, so the entries are cleared at once while the list
        /// refills afterward.
        /// </summary>
        private void Reset()
        {
            this.EntryDescription.Text = string.Empty;
            this.EntryCategory.Text = string.Empty;
            this.EntryCategoryNumber.Text = string.Empty;
            this.SelectedWeaponCategory = new WeaponCategoryModel();
            Load();
        }

        public ObservableCollection<WeaponCategoryModel> WeaponCategoryList
        {
            // The getters cast the stored value to the type given at registration.
            get { return (ObservableCollection<WeaponCategoryModel>)GetValue(WeaponCategoryModelListProperty); }
            set { SetValue(WeaponCategoryModelListProperty, value); }
        }
        
        public WeaponCategoryModel SelectedWeaponCategory
        {
            get { return (WeaponCategoryModel)GetValue(WeaponCategoryModelProperty); }
            set { SetValue(WeaponCategoryModelProperty, value); }
        }
    }
}
