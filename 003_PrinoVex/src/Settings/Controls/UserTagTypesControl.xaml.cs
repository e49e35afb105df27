/*
 * A MAUI settings view lets the user browse, edit, save and delete user tag type records, and
 * switch whether user tags are shown. Bindable properties hold the list, the selected record and
 * two flags. Load refills the list from the database on the main thread, filtered by
 * ShowDeletedItems, and copies the engine's ShowUserTags value back. Save writes the selected
 * record, stores the show-tags flag as a setting, then resets the selection and reloads. A
 * one-slot semaphore stops overlapping loads from mixing their clear and fill steps.
 */
using Syncfusion.Maui.ListView;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.ApplicationModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using PrinoVex.Database.Models;

namespace PrinoVex.Settings.Controls
{
	public partial class UserTagTypesControl : ContentView
    {
        #region " Public Fields - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - "

        /// <summary>
        /// The default collection is created once here, so any control that never sets this
        /// property shares that one instance.
        /// </summary>
        public static readonly BindableProperty UserTagTypeListProperty = BindableProperty.Create("UserTagTypeList", typeof(ObservableCollection<Models.UserTagTypeModel>), typeof(UserTagTypesControl), new ObservableCollection<Models.UserTagTypeModel>(), BindingMode.TwoWay);
        /// <summary>
        /// An empty model stands for "nothing selected"; Reset, delete and deselection all assign a
        /// fresh empty model rather than null.
        /// </summary>
        public static readonly BindableProperty SelectedUserTagTypeProperty = BindableProperty.Create("SelectedUserTagType", typeof(Models.UserTagTypeModel), typeof(UserTagTypesControl), new Models.UserTagTypeModel(), BindingMode.TwoWay);
        /// <summary>
        /// Read only when Load runs, where it is negated into FilterDeletedItems, so true means
        /// deleted rows are included.
        /// </summary>
        public static readonly BindableProperty ShowDeletedItemsProperty = BindableProperty.Create("ShowDeletedItems", typeof(bool), typeof(UserTagTypesControl), false, BindingMode.TwoWay);
        public static readonly BindableProperty ShowUserTagsProperty = BindableProperty.Create("ShowUserTags", typeof(bool), typeof(UserTagTypesControl), false, BindingMode.TwoWay);

		#endregion

		#region " Private Fields - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - "

		/// <summary>
		/// Initial count 1 lets only one Load body run at a time.
		/// </summary>
		private readonly SemaphoreSlim _SempaphoreSlim_Load = new(1);

		#endregion

		#region " Constructors - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - "

		public UserTagTypesControl()
        {
            InitializeComponent();
        }

		#endregion

		#region " Events - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - "

		private void UserTagTypesControl_Loaded(object sender, EventArgs e)
		{
            this.Load();
        }

        private async void UserTagsCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            await this.SaveShowUserTag();
        }

        private async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            // Disabling the button prevents a second save from starting while the first is still
            // awaiting; the finally block re-enables it even if Save throws.
            ButtonSave.IsEnabled = false;

            try
            {
                await this.Save();
            }
            finally
            {
                ButtonSave.IsEnabled = true;
            }
        }

        private void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            // Cancel throws away unsaved edits by replacing the selection with an empty model,
            // then reloads the list from the database.
            this.Reset();
            this.Load();
        }

        private async void CloseUserTagTypes(object sender, EventArgs e)
        {
            await App.Page.Navigation.PopToRootAsync();
        }

        private async void DeleteUserTagType(object sender, EventArgs e)
        {
            bool ok = await App.Page.DisplayAlertAsync("Weet je zeker....", "De volgende bewerking is onomkeerbaar...", "Ja", "Nee");

            // Answering "Nee" leaves the record and the selection untouched.
            if (!ok) { return; }

            var getUserTagType = await App.Engine.Database.GetUserTagTypeByGuid(this.SelectedUserTagType.RowGuid);

            _ = await App.Engine.Database.DeleteUserTagType(getUserTagType);

            // The selection is replaced so the editor no longer shows the deleted record.
            this.SelectedUserTagType = new Models.UserTagTypeModel();
            this.Load();
        }

        private void UserTagTypesCtrl_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            if (sender is SfListView listView)
            {
                // Deselecting gives a null SelectedItem, and the fallback keeps
                // SelectedUserTagType non-null.
                this.SelectedUserTagType = listView.SelectedItem as Models.UserTagTypeModel ?? new Models.UserTagTypeModel();
            }
        }

        private void AssignUserTagTypes(object sender, EventArgs e)
        {
            var ctl = new Controls.UserTagAssignmentControl();
            var page = new ContentPage
            {
                Title = "Toewijzen: gebruikers tags...",
                Content = ctl
            };

            // The push is not awaited, so this handler returns before navigation completes.
            _ = App.Page.Navigation.PushAsync(page);
        }

		#endregion

		#region " Methods - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - "

        private void Load()
        {
            // Runs on the main thread, as the list and the checkbox are bound, and is not awaited,
            // so callers return before the list is refilled.
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await this.LockLoad();

                try
                {
                    // The clear happens inside the lock, so a second Load waits until this one has
                    // finished filling the list.
                    this.UserTagTypeList.Clear();

                    var settingsList = await App.Engine.Database.GetUserTagTypesAsync(new Database.Options.UserTagTypesFilterOptions
                    {
                        FilterDeletedItems = !this.ShowDeletedItems,
                    });

                    foreach (var settingValue in settingsList)
                    {
                        this.UserTagTypeList.Add(Models.UserTagTypeModel.Bind(settingValue));
                    }

                    // Brings the bound checkbox back in line with the engine's current value.
                    this.ShowUserTags = App.Engine.ShowUserTags;
                }
                finally
                {
                    this.UnlockLoad();
                }
            });
        }

        private void Reset()
        {
            this.SelectedUserTagType = new Models.UserTagTypeModel();
        }

        private async Task Save()
        {
            await this.SaveUserTagType();
            // The flag is saved even when the tag type failed validation, because SaveUserTagType
            // only shows an alert and does not throw. Reset and reload then run in either case.
            await this.SaveShowUserTag();

            this.Reset();
            this.Load();
        }

        private async Task SaveShowUserTag()
        {
            App.Engine.SetShowUserTags(this.ShowUserTags);

            var getSetting = await App.Engine.Database.LoadSetting("ShowUserTags");

            // An empty RowGuid means the setting was not found, so the key is filled in before the
            // record is saved.
            if (Guid.Empty == getSetting.RowGuid)
            {
                getSetting.Key = "ShowUserTags";
            }

            // Stored as the text "1" or "0", not as a bool.
            getSetting.Value = this.ShowUserTags ? "1" : "0";

            _ = await App.Engine.Database.SaveSetting(getSetting, false);
        }

        private async Task SaveUserTagType()
        {
            // Fetches the stored record for the selected guid. Bind then copies the edited
            // fields onto it, and that record is what gets saved.
            var getUserTagType = await App.Engine.Database.GetUserTagTypeByGuid(this.SelectedUserTagType.RowGuid);

            // Bind copies the edited fields onto the stored record. Validity is then checked on
            // the selected model, not on the bound record.
            Models.UserTagTypeModel.Bind(getUserTagType, this.SelectedUserTagType);

            if (this.SelectedUserTagType.IsValid())
            {
                _ = await App.Engine.Database.SaveUserTagTypes(getUserTagType, false);
            }
            else
            {
                await App.Page.DisplayAlertAsync("Onvoldoende gegevens", "Voor het toevoegen of aanpassen van een gebruikers tag dient er tenminste de volgende gegevens ingevoerd te zijn:\r\n\r\n* Afkorting\r\n* Omschrijving", "Okay");
            }
        }

        private async Task LockLoad()
        {
            // Wait(1) gives up after 1 ms instead of blocking. Each failed try yields for 100 ms
            // through Task.Delay, so the main thread keeps running while another load holds the
            // slot.
            while (!this._SempaphoreSlim_Load.Wait(1))
            {
                await Task.Delay(100);
            }
        }

        private void UnlockLoad()
        {
            // Must be paired with exactly one successful LockLoad; Load ensures this by calling it
            // from a finally block.
            this._SempaphoreSlim_Load.Release();
        }

		#endregion

		#region " Properties - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - "

		public ObservableCollection<Models.UserTagTypeModel> UserTagTypeList
        {
            get { return (ObservableCollection<Models.UserTagTypeModel>)this.GetValue(UserTagTypeListProperty); }
            set { this.SetValue(UserTagTypeListProperty, value); }
        }

        public Models.UserTagTypeModel SelectedUserTagType
        {
			get { return (Models.UserTagTypeModel)this.GetValue(SelectedUserTagTypeProperty); }
			set { this.SetValue(SelectedUserTagTypeProperty, value); }
        }

        public bool ShowDeletedItems
        {
            get { return (bool)this.GetValue(ShowDeletedItemsProperty); }
            set { this.SetValue(ShowDeletedItemsProperty, value); }
        }

        public bool ShowUserTags
        {
			get { return (bool)this.GetValue(ShowUserTagsProperty); }
			set { this.SetValue(ShowUserTagsProperty, value); }
        }

		#endregion
	}
}
