/*
 * Drives a member edit page: loading a member by ID or reserving a new one, tracking whether the
 * user has edited it, filling the header and handling the save, cancel and toggle commands.
 * LoadData detaches both PropertyChanged handlers and loads the data under a temporary handler. It
 * then clears DataChanged and attaches MemberDataChanged, so only later edits count as changes.
 * DataChanged, IsVisibleSave, BusyIndicatorRunning and DebugMessageInformation are shared between
 * the steps. Cancel relies on the exact DebugMessageInformation text that
 * DebugMessageInformationCollection writes while loading.
 */
using Azure;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.ControlsMobile;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.GunCage.Controls;
using PrinoVex.Models;
using PrinoVex.XlsReports;
using PrinoVex.XlsReports.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Syncfusion.Maui.Popup;
using System.ComponentModel;
using System.Diagnostics;

namespace PrinoVex.ViewModels
{
    public partial class MemberPageViewModel : ObservableObject
    {
        public MemberData MemberData => gjk;
        /// <summary>
        /// Each listed property name marks the page dirty, and any other name is only logged. The
        /// method has no await, so a caller that does not await it still sees it finish before
        /// returning. OnPropertyChanged with no argument raises the change under this method's own
        /// name, "DataChanges", through CallerMemberName.
        /// </summary>
        private async Task DataChanges(PropertyChangedEventArgs e)
        {
            Debug.WriteLine($"DataChanges {GuiHelpers.CurrentMethodCalledName()} {MemberData.ID}");
            switch (e.PropertyName)
            {
                case "ID":
                case "Adres":
                case "Plaats":
                case "Datum_inschrijven":
                case "Telnr":
                case "E_Mail":
                case "Postcode":
                case "Afdeling":
                case "Adres_Actief":
                case "Dat_Lid":
                case "D_A_LID":
                case "MollieID":
                case "Bet_Dat":
                case "Bet_Bedrag":
                case "Bet_Wijze":
                case "Bet_Rente":
                case "Incasso_Mandaat":
                case "QUOTA":
                case "Aftekeningsdatum":
                case "A_Contributie":
                case "HasChanged":
                case "Geb_Dat":
                case "flags":
                case "GebJaar":
                case "LId_vd_dag":
                case "Insertdate":
                case "ModifiedDate":
                case "Email_Dspl":
                case "Bnnr":
                case "DontSendCancelations":
                case "DontSendKnivesShootingBulletin":
                case "DontSendNewsletter":
                case "DontSendSms":
                case "nawEmpty":
                case "DBHit":
                    // Setting this goes through the generated setter into OnDataChangedChanging,
                    // which shows the Save button.
                    DataChanged = true;
                    if (_Log.IsEnabled(LogLevel.Debug))
                        _Log.LogDebug(e.FormatLogMessage(sender: MemberData));
                    break;
                default:
                    if (_Log.IsEnabled(LogLevel.Debug))
                        _Log.LogDebug(e.FormatLogMessage(sender: MemberData));
                    break;
            }
            OnPropertyChanged();
        }
        [RelayCommand]
        private async Task ToggleComboBoxesVisibility()
        {
            // The two flags are flipped together, so if they start opposite, exactly one ID
            // control is visible at a time.
            ComboMemberIDVisible = !ComboMemberIDVisible;
            EntryMemberIDVisible = !EntryMemberIDVisible;
            // The popup is 820 wide with the combo box showing and 560 with the entry showing.
            PopupWidth = ComboMemberIDVisible ? 820 : 560;
        }
        [RelayCommand]
        private async Task Save() => await CommonOperations.ValidateData(MemberData);
        [RelayCommand]
        private async Task Cancel()
        {
            if (!App.DEBUG_SQLITE_PRODUCTION)
                await GoogleRecaptcha.StopListenerAsync();
            // Navigation happens only when VerifyDataChanges returns true; otherwise the user
            // stays on the page and only the busy indicator is cleared.
            if (await CommonOperations.VerifyDataChanges(DataChanged))
            {
                BusyIndicatorRunning = true;
                var navigationPage = new MemberOverview();
                // This text must match the string that DebugMessageInformationCollection assigns
                // for ID 0, so that the record reserved for a new member is cancelled before
                // leaving.
                if (DebugMessageInformation.Equals("Info - new member opened"))
                {
                    await SQLiteDataOperations.CancelMemberSubscription(MemberData);
                }
                await Shell.Current.Navigation.PushAsync(navigationPage);
            }
            BusyIndicatorRunning = false;
        }
        private async Task OSDataString()
        {
            await Task.Delay(5);

            // The localisation part falls back to an empty string when the OSLOCALISATION
            // preference is unset.
            OSData = $"Mobile {DeviceInfo.Current.Platform} {Preferences.Default.Get("OSLOCALISATION", "")} V{DeviceInfo.Current.Version.ToString()}";
        }
        [RelayCommand]
        async Task LoadData(int? memberID)
        {
            await Task.Delay(5);
            // Both handlers are detached first, so that resetting the ID and loading do not count
            // as user edits and repeated loads do not stack handlers.
            UnsubscribeFromMemberDataEvents();

            MemberData.ID = 0;
            // This temporary handler marks the page dirty and shows Save for every change raised
            // during loading, and it is removed again once loading has finished.
            PropertyChangedEventHandler handler = EmptyNoteDataChanged;
            MemberData.PropertyChanged += handler;
            // A null, zero or negative ID takes the new-member path. For example, 42 is validated
            // and then loaded, while 0 fetches a fresh ID.
            if (memberID.HasValue && memberID.Value > 0)
            {
                memberID = HelperMethods.ValidateValueBeforeProcessing(memberID.Value);
                await LoadMemberDataAsync(memberID.Value);
            }
            else
            {
                MemberData.ApplyChanges(
                    await SQLiteDataOperations.GetNewMemberID());
                MemberData.ApplyChanges(false);
            }
            MemberData.PropertyChanged -= handler;
            // This runs after the temporary handler is removed, so it hides Save again and the
            // page starts clean, whatever changes loading raised.
            DataChanged = false;
            // From here on only MemberDataChanged reacts, so only edits made after loading mark
            // the page dirty.
            SubscribeToMemberDataEvents();
            BusyIndicatorRunning = false;
        }
        private void SubscribeToMemberDataEvents()
        {
            PropertyChangedEventHandler handler = MemberDataChanged;
            MemberData.PropertyChanged += handler;
        }
        private void UnsubscribeFromMemberDataEvents()
        {
            // A new delegate instance can remove the attached one because delegate equality
            // compares target and method; removing a handler that was never attached does nothing.
            PropertyChangedEventHandler handler = EmptyNoteDataChanged;
            MemberData.PropertyChanged -= handler;
            MemberData.PropertyChanged -= MemberDataChanged;
        }
        async void EmptyNoteDataChanged(object? sender, PropertyChangedEventArgs e)
        {
            DataChanged = true;
            await Task.CompletedTask;
            IsVisibleSave = true;
            MemberData.ApplyChanges(false);
        }
        private void MemberDataChanged(object? sender, PropertyChangedEventArgs e)
        {
            // DBHit changes are ignored here, so they never mark the page dirty.
            if (e.PropertyName.Equals("DBHit"))
            {
            }
            else
            {
                DataChanges(e);
            }
        }
        async Task RefreshHeader()
        {
            if (!HelperMethods.IsWindowsPlatform())
                await GoogleRecaptcha.StopListenerAsync();

            #region *** LeaveHeaderAlignments RULE is used here and in MemberOverviewPage ***

            // For ID 0 the busy popup is shown, and the wait on its handle runs on a pool thread
            // so the calling thread is not blocked while it is open.
            if (MemberData.ID == 0)
            {
                await Task.Run(() =>
                {
                    BusyIndicatorTitle = AppConstants.BusyIndicatorTitle;
                });
                var waitHandle = InformationPopup.PopupToAppearOnOpening(BusyIndicatorTitle, HeaderView);
                await Task.Run(() => waitHandle.WaitOne());
            }

            #endregion *** LeaveHeaderAlignments RULE is used here and in MemberOverviewPage ***

            // Header controls are updated on the main thread.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await SetHeaderValues();
            });
        }
        partial void OnDataChangedChanging(bool value)
        {
            IsVisibleSave = value;
        }
        #region ** Connect wiring **
        /// <summary>
        /// This is async void, so LoadMemberDataAsync continues once the lookup yields, and
        /// RootItemId and AvailableMemberId may be set later. If LoadAsync returned null, a fresh
        /// MemberData is passed and its default ID is used.
        /// </summary>
        private async void SetFocusMembersCombo(MemberData memberData)
        {
            RootMemberId = memberData.ID;
            RootItemId = await SQLiteDataOperations.GetRootItemId(RootMemberId);
            AvailableMemberId = RootItemId;
        }
        private async Task SetHeaderValues()
        {
            #region *** LeaveHeaderAlignments RULE is used here and in MemberOverviewPage ***

            if (HeaderView is not null)
            {
                HeaderView.CurrentMemberName = MemberData.Naam;
                HeaderView.CurrentMemberId = MemberData.DBlidnummer;
                HeaderView.CurrentMemberNameVisible = !MemberData.Naam.Equals(string.Empty);
                // The builder info line shows only when Datum_info is later than the date parsed
                // from AppConstants.EmptyDate.
                HeaderView.BuilderInfoTextVisible = MemberData.Datum_info > DateTime.Parse(AppConstants.EmptyDate);
                HeaderView.BuilderInfoText = $"{AppConstants.CustomUpdatedInformationText} {MemberData.Datum_info}";
                HeaderView.IsBusy = BusyIndicatorRunning;
                HeaderView.BusyIndicatorTitle = AppConstants.BusyIndicatorTitle;
                HeaderView.BusyIndicatorTitleColor = AppColors.BarTextColor;
                HeaderView.LocalTimeNow = AppConstants.LocalTimeNow;
                // Server time is shown only when a nonzero TIMEZONE preference is stored.
                if (Preferences.Default.Get<int>("TIMEZONE", 0) != 0)
                    HeaderView.ServerTimeNow = AppConstants.ServerTimeNow;
            }

            #endregion *** LeaveHeaderAlignments RULE is used here and in MemberOverviewPage ***
            await Task.CompletedTask;
        }
        private async Task LoadMemberDataAsync(int memberID)
        {
            if (_Log.IsEnabled(LogLevel.Debug))
                _Log.LogDebug($"Data loading: {true}");
            BusyIndicatorRunning = true;
            SetFocusMembersCombo(await MemberData.LoadAsync(memberID) ?? new MemberData());
            await DebugMessageInformationCollection();
            await RefreshHeader();
            var waitHandle = InformationPopup.AttemptClosurePopupWaitHandle();
            // Unlike the wait in RefreshHeader, this blocks the current thread until the popup
            // closure handle is signalled.
            waitHandle.WaitOne();
            BusyIndicatorRunning = false;
            if (_Log.IsEnabled(LogLevel.Debug))
                _Log.LogDebug($"Data loading: {false}");
        }

        #endregion ** Connect wiring **
        private async Task DebugMessageInformationCollection()
        {
            // ID 0 means a new member, and Cancel compares against this exact text. Only an
            // existing member is copied into LoadedData and gets the OS description.
            if (MemberData.ID.Equals(0))
            {
                DebugMessageInformation = "Info - new member opened";
            }
            else
            {
                DebugMessageInformation = "Info - existing member opened";
                LoadedData = MemberData;
                await OSDataString();
            }
            await Task.CompletedTask;
        }
    }
}
