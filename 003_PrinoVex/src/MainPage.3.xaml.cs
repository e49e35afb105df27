/*
 * Code-behind for the app's start page, which handles PIN login, member search navigation,
 * database backup, restore and rollback, and a list of previous versions fetched from a server.
 * The constructor builds the view model, wires every button and event in AttachEventHandlers, and
 * starts the version download without waiting for it. The HideControls and ShowControls overrides
 * turn four view-model visibility flags off and back on around the base page's own hiding.
 * Handlers reach the view model either through the viewModel field or by casting BindingContext.
 */
using PrinoVex.ControlsMobile;
using PrinoVex.CustomControls;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using Microsoft.Maui.Graphics;
using Plugin.Maui.Biometric;
using Syncfusion.Maui.Picker;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Color = Microsoft.Maui.Graphics.Color;

namespace PrinoVex
{
    public partial class MainPage : BrivevioContentPage
    {
        MainPageViewModel viewModel;
        public MainPage()
        {
            InitializeComponent();
             // The field is set before the handlers are attached, because the login, PIN,
             // data-changed and back handlers read it.
             viewModel = new MainPageViewModel(this);
            this.Shell.BackgroundColor = Colors.Transparent;
            // This cast assumes BindingContext already holds a MainPageViewModel; if it does not,
            // the constructor throws.
            MainPageViewModel vm = (MainPageViewModel)this.BindingContext;
            vm.BackgroundImage = App.Engine.BackgroundImage;

            _ = AttachEventHandlers();
            // The task is discarded, so the constructor returns at once and the previous-versions
            // list appears only after the HTTP request completes.
            _ = LoadPreviousVersionsAsync();
        }


        /// <summary>
        /// Calls the base first and returns its list unchanged, then also clears the four
        /// page-specific flags.
        /// </summary>
        protected override List<String> HideControls(Boolean hideAll = false)
        {
            var controls = base.HideControls(hideAll);
            var viewModel = (MainPageViewModel)this.BindingContext;
            viewModel.IsVisibleBackupRestore = false;
            viewModel.IsVisibleMemberPage = false;
            viewModel.PinCodeEntryControlVisible = false;
            viewModel.IsVisibleFaceID = false;

            return controls;
        }

        protected override void ShowControls(List<String> controls)
        {
            // An "ALL" entry switches all four flags back on, whatever other names the list holds.
            var hideAll = controls.Contains("ALL");
            if (controls.Contains("IsVisibleBackupRestore") || hideAll)
            {
                var viewModel = (MainPageViewModel)this.BindingContext;
                viewModel.IsVisibleBackupRestore = true;
            }

            if (controls.Contains("IsVisibleMemberPage") || hideAll)
            {
                var viewModel = (MainPageViewModel)this.BindingContext;
                viewModel.IsVisibleMemberPage = true;
            }

            if (controls.Contains("PinCodeEntryControlVisible") || hideAll)
            {
                var viewModel = (MainPageViewModel)this.BindingContext;
                viewModel.PinCodeEntryControlVisible = true;
            }

            if (controls.Contains("IsVisibleFaceID") || hideAll)
            {
                var viewModel = (MainPageViewModel)this.BindingContext;
                viewModel.IsVisibleFaceID = true;
            }

            base.ShowControls(controls);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Keeps the image at least 1600/1441 times the page height; with a height of 1441 and
            // a width of 1000 the request is 1600, while a width of 2000 gives 2000.
            backgroundImage.WidthRequest = Math.Max(1600d / 1441d * height, width); // Only required if height is larger than width
        }

        private async Task AttachEventHandlers()
        {
             // Login Button Event Teachers/Ledenwerving
            this.ButtonLogin.Clicked += async (sender, e) =>
            {
                // The login button and the PIN entry's command below both go through the same
                // ResolveFieldAsync call, so either way of submitting is handled alike.
                await viewModel.ResolveFieldAsync(this, this.viewModel);
            };

            this.viewModel.DataChangedEvent += async (sender, e) =>
            {
                // When the view model reports changed data, the page navigates to
                // LedenwervingSearchPage through the shared router.
                var router = this.viewModel.GetReference<ViewModelRouter>("ViewModelRouter");
                await router.GoToPage("LedenwervingSearchPage");
            };

            this.PinCodeEntryControl.Command = new Command(async (o) =>
            {
                await viewModel.ResolveFieldAsync(this, this.viewModel);
            });

            // Backup
            this.ButtonBackupDatabase.Clicked += async (sender, e) =>
            {
                var viewmodel = (MainPageViewModel)this.BindingContext;
                // Each of the backup, restore and rollback handlers sets BackupVisible on and
                // IsVisible off before starting its operation.
                viewmodel.BackupVisible = true;
                viewmodel.IsVisible = false;

                await viewmodel.BackupDatabase();
            };
            // Restore from file system
            this.ButtonRestoreDatabase.Clicked += (sender, e) =>
            {
                var viewmodel = (MainPageViewModel)this.BindingContext;
                viewmodel.BackupVisible = true;
                viewmodel.IsVisible = false;

                // Restore passes the page, while rollback below calls the overload without it.
                viewmodel.RestoreDatabase(this);
            };

            this.ButtonRollback.Clicked += (sender, e) =>
            {
                var viewmodel = (MainPageViewModel)this.BindingContext;
                viewmodel.BackupVisible = true;
                viewmodel.IsVisible = false;

                viewmodel.RestoreDatabase();
            };


            // Back
            this.ButtonBack.Clicked += async (s, e) =>
            {
                // ConfigureAwait(false) lets any continuation run off the UI thread; nothing
                // follows the await here.
                await this.viewModel.GoToMainPage().ConfigureAwait(continueOnCapturedContext: false);
            };
        }


        async void GoToMainPage()
        {
            // Dispatched because it touches the combo box, which must be changed on the UI thread.
            this.Dispatcher.Dispatch(() =>
            {
                this.ComboBoxPreviousVersions.Text = "";
                // Text is cleared and the index set to -1 so that no entry stays selected, and the
                // bound list is replaced with an empty one.
                this.ComboBoxPreviousVersions.SelectedIndex = -1;
                viewModel.PreviousVersions = new System.Collections.ObjectModel.ObservableCollection<SearchType>();
            });
        }


        public async void RestoreDatabase(RestoreResultsArgs e)
        {
            // Stores the three mode flags from the restore result as "1" or "0", one after
            // another, before the restart prompt.
            var setting = new Setting()
            {
                Key = "StandAloneMode",
                Value = e.IsStandAlone ? "1" : "0"
            };
            await App.Engine.Database.SaveSetting(setting);

            setting = new Setting()
            {
                Key = "IsGunCage",
                Value = e.IsGunCage ? "1" : "0"
            };
            await App.Engine.Database.SaveSetting(setting);

            setting = new Setting()
            {
                Key = "IsAttendanceKiosk",
                Value = e.IsAttendanceKiosk ? "1" : "0"
            };
            await App.Engine.Database.SaveSetting(setting);

            await this.DisplayAlertAsync("App afsluiten", "Database is succesvol teruggezet. U dient de applicatie te sluiten en opnieuw op te starten. Swipe de applicatie nu weg.", "Okay");
            // The window is closed by code only on Windows; on other platforms the alert asks the
            // user to swipe the app away.
            if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
            {
                Application.Current?.CloseWindow(this.Window);
            }
        }


        private async Task LoadPreviousVersionsAsync()
        {
            var previousVersions = new ObservableCollection<SearchType>();
            var baseUrl = App.CurrentDevice.GetRestoreUrl(BaseUrl.Data[App.Server]);
            // For example, a restore base URL ending in /api gives /api/{DwhId}/previousversions.
            var url = $"{baseUrl}/{App.DwhId}/previousversions";

            var results = await PrinoVex.Helpers.HttpService.Get(url, null);
            if (results != null)
            {
                // Each PreviousVersion becomes a SearchType whose id is PreviousVersionId and
                // whose name is VersionNummer; JSON that does not parse makes this call throw, and
                // the list is then never assigned.
                var versions = System.Text.Json.JsonSerializer.Deserialize<ObservableCollection<PreviousVersion>>(results);
                if (versions != null && versions.Count > 0)
                {
                    foreach (var item in versions)
                    {
                        previousVersions.Add(new SearchType()
                        {
                            SearchTypeId = item.PreviousVersionId,
                            Name = item.VersionNummer,
                        });
                    }
                }
                else
                {
                    // A null response or an empty list both yield one placeholder entry with id
                    // "-1", so the picker never shows an empty list.
                    previousVersions.Add(new SearchType()
                    {
                        SearchTypeId = "-1",
                        Name = "Geen laatst gebruikte omgevingen gevonden...",
                    });
                }
            }
            else
            {
                previousVersions.Add(new SearchType()
                {
                    SearchTypeId = "-1",
                    Name = "Geen laatst gebruikte omgevingen gevonden...",
                });
            }

            // The whole collection is replaced at once rather than filled in place.
            viewModel.PreviousVersions = previousVersions;
        }
    }
}
