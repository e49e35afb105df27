/*
 * Drives a settings page for picking SYTAREX types and calibers in two sets, a working set and an
 * all-types set, sending files to a NAS share, saving the configuration and printing a shooting
 * data sheet. Handlers for the message queue, the menu control, the type selection control and two
 * delay triggers are attached when a platform handler is set and detached when it changes, both on
 * the main thread. Each long step raises the view model's busy indicator with a title, clears it
 * through main-thread dispatch and reports failure as a toast. The view model is the shared state:
 * selections, popup flags and the IP address are written there for the XAML bindings.
 */
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.SYTAREX.Controls;
using PrinoVex.SYTAREX.Models;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.Settings.ViewModels;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Maui.Alerts;

namespace PrinoVex.Settings;

public partial class SettingsSYTAREXPage : ContentPage, IDisposable
{
    private readonly ILogger<SettingsSYTAREXPage> _Log;
	private readonly SettingsSYTAREXPageViewModel _PageViewModel;

    /// <summary>
    /// Delay trigger whose completion handler is attached in OnHandlerChanged; it is cancelled and
    /// detached in OnHandlerChanging.
    /// </summary>
    private readonly TriggerOnDelayCompleted _TriggerOnDelayCompleted;
    /// <summary>
    /// Started by ShowMemberOverviewPopup with a 3000 ms delay; when it completes,
    /// TriggerPopupHide_OnDelayCompleted hides the member overview popup.
    /// </summary>
    private readonly TriggerOnDelayCompleted _TriggerPopupHide;

    public event CloseHandler? OnClose;

    public SettingsSYTAREXPage()
	{
		InitializeComponent();
                
		// The view model is created before BindingContext is set, so bindings resolve against it
		// from the start.
		_PageViewModel = new SettingsSYTAREXPageViewModel();
		BindingContext = _PageViewModel;

        // Built from the engine's log factory, so App.Engine must already exist when the page is
        // constructed.
        _Log = new Logger<SettingsSYTAREXPage>(App.Engine.LogFactory);

        // Two separate triggers, so the popup timer and the other delay can be cancelled
        // independently.
        _TriggerPopupHide = new TriggerOnDelayCompleted();
        
        _TriggerOnDelayCompleted = new TriggerOnDelayCompleted();
    }

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();

        // The subscriptions run through InvokeOnMainThreadAsync, which is not awaited, so this
        // method can return before they are attached. Each += here has a matching -= in
        // OnHandlerChanging; if the handler is set again without that match, the events would call
        // the page twice.
        Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
        {
            // The message queue belongs to the app-wide engine, so this subscription holds a
            // reference to the page until OnHandlerChanging removes it.
            App.Engine.MessageQueue.AttendanceDataChanged += MessageQueue_AttendanceDataChanged;

            MenuCtrl.OnMenuClicked += MenuCtrl_OnMenuClickded;

            MenuCtrl.OnClose += MenuCtrl_OnClose;

            _TriggerOnDelayCompleted.OnDelayCompleted += TriggerOnDelayCompleted_OnDelayCompleted;

            SytarexTypeSelectionCtrl.OnSytarexTypeChanged += SytarexTypeSelectionCtrl_OnSytarexTypeChanged;

            _TriggerPopupHide.OnDelayCompleted += TriggerPopupHide_OnDelayCompleted;

        });
    }

    protected override void OnHandlerChanging(HandlerChangingEventArgs args)
    {
        base.OnHandlerChanging(args);

        Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
        {
            App.Engine.MessageQueue.AttendanceDataChanged -= MessageQueue_AttendanceDataChanged;

            MenuCtrl.OnMenuClicked -= MenuCtrl_OnMenuClickded;

            MenuCtrl.OnClose -= MenuCtrl_OnClose;

            // Cancelling before detaching means a pending delay cannot complete once the page has
            // lost its handler.
            _TriggerOnDelayCompleted.Cancel();

            _TriggerOnDelayCompleted.OnDelayCompleted -= TriggerOnDelayCompleted_OnDelayCompleted;

            SytarexTypeSelectionCtrl.OnSytarexTypeChanged -= SytarexTypeSelectionCtrl_OnSytarexTypeChanged;

            _TriggerPopupHide.Cancel();

            _TriggerPopupHide.OnDelayCompleted -= TriggerPopupHide_OnDelayCompleted;


        });
    }

    /// <summary>
    /// Runs fire-and-forget from TaskTransfer. The 2500 ms wait gives the transfer time to progress
    /// before the database change time is read. The busy indicator is then hidden here; TaskTransfer
    /// hides it only when it does not call this method.
    /// </summary>
    private async void SetLastWriteTime(string fileName)
    {
        await Task.Delay(2500);

        using SqliteService db = SqliteService.GetDb();

        // The change time is read only after the delay and is stored under the prefix plus the
        // given path. A path "share\a" gives the key "SettingsSYTAREXPage_LastWriteTime_share\a",
        // so each remote file keeps its own time.
        DateTime timeOfLastChange = db.GetTimeOfLastChange();

        // After the await the code may no longer run on the UI thread, so the bound busy flag is
        // set through the main thread.
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
        {
            _PageViewModel.BusyIndicatorIsVisible = false;

            Preferences.Set("SettingsSYTAREXPage_LastWriteTime_" + fileName, timeOfLastChange);
        });
    }

    private async void GetBuffers()
    {
        // Only shows the indicator with a processing title; nothing in this method hides it again.
        _PageViewModel.BusyIndicatorTitle = "Bestanden verwerken...";

        _PageViewModel.BusyIndicatorIsVisible = true;
    }

    private void MessageQueue_AttendanceDataChanged(Core.MessageQueue source, Database.Models.Attendance attendance)
    {
        // The event can arrive off the UI thread. When the attendance belongs to the member shown
        // in the view model, the registration control is reset and the member overview is shown.
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (attendance.MemberRowGuid == _PageViewModel.MemberData.RowGuid)
            {
                RegisterMemberCtrl.Reset();

                _PageViewModel.MemberOverviewCtrlIsVisible = true;
            }
        });
    }

    private void SytarexTypeSelectionCtrl_OnSytarexTypeChanged(SytarexTypeModel model)
    {
        // The working-set controls write SytarexType and SytarexCaliber, and the all-types
        // controls below write NewSytarexType and NewSytarexCaliber, so the two sets stay separate
        // in the view model.
        _PageViewModel.SytarexType = model;
    }

    private void SytarexCalibersSelectionCtrl_OnCaliberChanged(SytarexCalibersSelectionControl source, SytarexCaliberModel model)
    {
        _PageViewModel.SytarexCaliber = model;
    }

    private void AllSytarexTypeSelectionCtrl_OnSytarexTypeChanged(SytarexTypeModel model)
    {
        _PageViewModel.NewSytarexType = model;
    }

    private void AllSytarexCalibersSelectionCtrl_OnCaliberChanged(SytarexCalibersSelectionControl source, SytarexCaliberModel model)
    {
        _PageViewModel.NewSytarexCaliber = model;
    }

    private void SelectMember(MemberData memberData)
    {
        RegisterMemberCtrl.SetMemberID(memberData.Lid_nr);
    }

    private void ResetPopupSize()
    {
        _PageViewModel.PopupHeight = 0;

        _PageViewModel.PopupWidth = 0;
    }

    private void ShowMemberOverviewPopup()
    {
        // The popup is shown through dispatch, but the 3000 ms hide timer starts right away on the
        // calling thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _PageViewModel.MemberOverviewPopupCtrlIsVisible = true;
        });

        _TriggerPopupHide.SetDelay(3000);
    }

    private async Task TaskTransfer(System.Net.IPAddress nasIpAddress, string sharePath, string localFilePath)
    {
        _PageViewModel.BusyIndicatorTitle = "Bestanden uitwisselen...";

        _PageViewModel.BusyIndicatorIsVisible = true;

        string userName;

        // The message starts as the share-access error and is replaced by the folder-open error
        // once the share opens, so the final toast names the stage that was reached.
        string message = "Het is niet mogelijk om de map op de NAS te benaderen. Controleer de netwerkverbinding.";

        string password;

        bool writeTimePending = false;

        await SytarexSettingsService.GetUserNamePassWord(out userName, out password);

        // One retry: each attempt to open the share is followed by a 1 second wait, so a failed
        // share costs about 2 seconds before the toast.
        var result = SmbShareController.Windows.OpenNetworkShare(nasIpAddress, userName, password, sharePath);

        await Task.Delay(1000);

        if (result == false)
        {
            result = SmbShareController.Windows.OpenNetworkShare(nasIpAddress, userName, password, sharePath);

            await Task.Delay(1000);
        }

        if (result == true)
        {
            message = "Het is niet mogelijk om de map te openen op de NAS. Controleer de netwerkverbinding.";

            string remoteFilePath = string.Empty;

            // The remote name depends on the active menu item: gf items map to AcdFileName, pf
            // items to EcpFileName, work items to ExeFileName and all_types_select to
            // SytarexFileName, each joined to sharePath with a backslash. Any other item leaves
            // the path empty and skips the upload, while result stays true, so no toast appears
            // and the indicator is cleared below.
            var menuItem = _PageViewModel.ActiveMenuItem;

            if (menuItem == EnumSytarexMenuItems.type_select_caliber_select_gf)
            {
                remoteFilePath = string.Concat(sharePath, @"\", SytarexTypeModel.AcdFileName);
            }
            else if (menuItem == EnumSytarexMenuItems.type_select_caliber_select_pf)
            {
                remoteFilePath = string.Concat(sharePath, @"\", SytarexTypeModel.EcpFileName);
            }
            else if (menuItem == EnumSytarexMenuItems.type_select_caliber_select_work)
            {
                remoteFilePath = string.Concat(sharePath, @"\", SytarexTypeModel.ExeFileName);
            }
            else if (menuItem == EnumSytarexMenuItems.all_types_select)
            {
                remoteFilePath = string.Concat(sharePath, @"\", SytarexTypeModel.SytarexFileName);
            }
            else if (menuItem == EnumSytarexMenuItems.all_types_select_caliber_new_gf)
            {
                remoteFilePath = string.Concat(sharePath, @"\", SytarexTypeModel.AcdFileName);
            }
            else if (menuItem == EnumSytarexMenuItems.all_types_select_caliber_new_pf)
            {
                remoteFilePath = string.Concat(sharePath, @"\", SytarexTypeModel.EcpFileName);
            }
            else if (menuItem == EnumSytarexMenuItems.all_types_select_caliber_new_work)
            {
                remoteFilePath = string.Concat(sharePath, @"\", SytarexTypeModel.ExeFileName);
            }
            else if (menuItem == EnumSytarexMenuItems.all_types_select_caliber_old_work)
            {
                remoteFilePath = string.Concat(sharePath, @"\", SytarexTypeModel.ExeFileName);
            }

            // Both a local file and a remote name are needed before anything is compared or
            // uploaded.
            if (string.IsNullOrEmpty(localFilePath) == false && string.IsNullOrEmpty(remoteFilePath) == false)
            {
                await Task.Delay(1000);

                using var db = SqliteService.GetDb();

                DateTime changed = db.GetTimeOfLastChange();

                // Set before SetLastWriteTime starts, so the block at the end leaves the busy
                // indicator to that method, which clears it about 2.5 s later.
                writeTimePending = true;

                // Not awaited; as an async void it runs on its own while the upload continues.
                SetLastWriteTime(remoteFilePath);

                var localChanged = await PreferencesService.Instance.GetSetting<DateTime>(PreferenceSetting.SettingsFileNameChanged);
                
                // The upload runs only when the database change time differs from the stored
                // SettingsFileNameChanged setting. Equal times count as success without any
                // transfer.
                if (changed != localChanged)
                {
                    result = await SynCallFtpService.Instance.UploadFile(localFilePath, remoteFilePath);
                }
                else
                {
                    result = true;
                }

                if (result == true)
                {
                    // After a successful work-caliber transfer the working caliber list is
                    // reloaded. That method shows its own toast on failure, and its bool is not
                    // used here.
                    if (menuItem == EnumSytarexMenuItems.type_select_caliber_select_work)
                    {
                        await GetSytarexCalibersList(SytarexStoreView.Work);
                    }
                }
            }
        }

        if (writeTimePending == false)
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                _PageViewModel.BusyIndicatorIsVisible = false;
            });
        }

        if(result == false)
        {
            // The toast is shown without awaiting it, and the method ends right after.
            var toast = Toast.Make(message);

            toast.Show();
        }
    }

    private async Task GetSytarexTypeList(SytarexStoreView storeView)
    {
        _PageViewModel.BusyIndicatorTitle = "SYTAREX configuratie bestand ophalen...";

        _PageViewModel.BusyIndicatorIsVisible = true;

        var result = await SytarexSettingsService.GetConfigurationFile();

        // The indicator is hidden before the result is checked, so it goes away on both success
        // and failure.
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            _PageViewModel.BusyIndicatorIsVisible = false;
        });

        if (result == false)
        {
            var toast = Toast.Make("Het is niet gelukt om het configuratie bestand te downloaden.");

            await toast.Show();

            return;
        }

        // Only Work reloads the working type control. All and WorkAndAll both go to the else
        // branch and reload only the all-types control.
        if (storeView == SytarexStoreView.Work)
        {
            SytarexTypeSelectionCtrl.ReloadSYTAREXLists();
        }
        else
        {
            AllSytarexTypeSelectionCtrl.ReloadSYTAREXLists();
        }

    }

    private async Task GetSytarexCalibers(int sytarexTypeID, SytarexStoreView sytarexStoreView)
    {
        _PageViewModel.BusyIndicatorTitle = "SYTAREX calibers laden...";

        _PageViewModel.BusyIndicatorIsVisible = true;

        var result = await SytarexSettingsService.GetSytarexCalibers(sytarexTypeID, sytarexStoreView);

        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            _PageViewModel.BusyIndicatorIsVisible = false;
        });

        if (result == false)
        {
            var toast = Toast.Make("Het is niet gelukt om de calibers op te halen.");

            await toast.Show();

            return;
        }

        // As above, WorkAndAll takes the else branch, so only AllSytarexCalibersSelectionCtrl is
        // reloaded. That is the case when SaveSYTAREXSettings calls this method.
        if(sytarexStoreView == SytarexStoreView.Work)
        {
            SytarexCalibersSelectionCtrl.ReloadSYTAREXLists();
        }
        else
        {
            AllSytarexCalibersSelectionCtrl.ReloadSYTAREXLists();
        }

       
    }

    /// <summary>
    /// Empty; event subscriptions are released in OnHandlerChanging instead.
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// Runs four steps in order: save types, download the configuration, load calibers for the
    /// selected type, then apply the configuration. Any failure hides the indicator, shows a toast
    /// and returns, so the later steps do not run.
    /// </summary>
    private async void SaveSYTAREXSettings()
    {
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            _PageViewModel.BusyIndicatorTitle = "Bestanden verwerken...";

            _PageViewModel.BusyIndicatorIsVisible = true;
        });

        bool result;

        // The database is closed explicitly once the save succeeds. On the early return, the using
        // declaration disposes it.
        using var db = SqliteService.GetDb();

        result = await SytarexSettingsService.SaveSYTAREXTypes();

        if (result == false)
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                _PageViewModel.BusyIndicatorIsVisible = false;
            });

            var toast = Toast.Make("Er is geen verbinding met de data opslag.");

            await toast.Show();

            return;
        }

        db.CloseDb();

        result = await SytarexSettingsService.GetConfigurationFile();

        // The IP address is copied to the view model before the download result is checked, so it
        // is updated even when the download failed.
        string storeViewIp = SytarexSettingsService.IpAddress;

        _PageViewModel.IpAddress = storeViewIp;

        if (result == false)
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                _PageViewModel.BusyIndicatorIsVisible = false;
            });

            var toast = Toast.Make("Het is niet gelukt om het configuratie bestand te downloaden.");

            await toast.Show();

            return;
        }

        // Uses the type currently selected in the view model. SytarexType must therefore be set before
        // saving.
        await GetSytarexCalibers(_PageViewModel.SytarexType.RowID, SytarexStoreView.WorkAndAll);

        // GetSytarexCalibers sets its own title and hides the indicator when it finishes, so the
        // indicator is off while this step runs.
        result = await SytarexSettingsService.UsageSytarexConfigurationFile();

        if (result == false)
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                _PageViewModel.BusyIndicatorIsVisible = false;
            });

            var toast2 = Toast.Make("Het is niet gelukt om de instellingen op te slaan.");

            await toast2.Show();

            return;
        }

        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            _PageViewModel.BusyIndicatorIsVisible = false;
        });
    }

    private async Task<bool> GetSytarexCalibersList(SytarexStoreView storeView)
    {
        // Work and WorkAndAll download the configuration first; a failed download returns false
        // before any reload, including the all-types reload below. All alone reloads without
        // downloading.
        if(storeView == SytarexStoreView.Work || storeView == SytarexStoreView.WorkAndAll)
        {
            bool isAvailable = await SytarexSettingsService.GetConfigurationFile();

            if (isAvailable == false)
            {
                var toast2 = Toast.Make("Het is niet gelukt om de SYTAREX informatie op te halen.");

                await toast2.Show();

                return false;
            }

            SytarexCalibersSelectionCtrl.ReloadSYTAREXLists();
        }

        if (storeView == SytarexStoreView.All || storeView == SytarexStoreView.WorkAndAll)
        {
            AllSytarexCalibersSelectionCtrl.ReloadSYTAREXLists();
        }

        return true;
    }

    

    /// <summary>
    /// Looks up the card for the selected type's RowGuid, then that card's type record, and calls
    /// SytarexTypes.Set with the ShootingData values and that record's RowID. The print step
    /// afterwards does not depend on whether the lookup found anything. The model parameter only
    /// feeds the RowID guard.
    /// </summary>
    private async Task SaveShootingDataSheet(SytarexTypeModel model)
    {
        using var sqlite = SqliteService.GetDb();

        int? RowID = model.RowID;

        // This while(true) never repeats. Every path ends in a break, so the loop acts as a block
        // that can be left early when RowID or SytarexType is missing, or when a lookup finds no
        // record.
        while (true)
        {
            if (RowID.HasValue == false || _PageViewModel.SytarexType == null)
            {
                break;
            }

            var result = sqlite.GetRecordFromGuid( typeof(SytarexCards), _PageViewModel.SytarexType.RowGuid);

            if(result is SytarexCards card)
            {
                while (true)
                {
                    var result2 = sqlite.GetRecordFromGuid(typeof(SytarexTypes), card.SytarexTypeRowGuid);

                    if(result2 is SytarexTypes types)
                    {
                        // RowID is read with the null-forgiving operator, so a stored SytarexTypes
                        // record is expected to have one.
                        SytarexTypes.Set(ShootingData.Tkn, ShootingData.Ser, types.RowID!.Value);

                        break;
                    }
                    break;
                }
                break;
            }
            break;
        }

        // Printing uses the picker's selected item, not the model parameter. It needs an IList as
        // ItemsSource and an index other than -1, which means nothing is selected.
        var picker = SytarexTypeSelectionCtrl.SytarexTypePicker;

        if(picker != null)
        {
            while (true)
            {
                if (picker.ItemsSource is System.Collections.IList list)
                {
                    int index = picker.SelectedIndex;

                    if(index != -1)
                    {
                        if (list[index] is SytarexTypeModel sytarexTypeModel)
                        {
                            // The barcode service is disposed as soon as this block ends, after
                            // printing. MemberData is passed with the null-forgiving operator, so
                            // a member is expected to be loaded.
                            using var barcodeService = new BarcodeService();

                            var printResult = barcodeService.PrintShootingData(_PageViewModel.MemberData! , sytarexTypeModel);

                            if (printResult == false)
                            {
                                await Toast.Make("Het is niet gelukt om het schrotschijff te printen.").Show();
                            }
                        }
                    }
                    break;
                }
                break;
            }
        }


    }

    private void TriggerPopupHide_OnDelayCompleted()
    {
        // Cancels the trigger before hiding the popup through the main thread, because completion
        // may arrive off the UI thread.
        _TriggerPopupHide.Cancel();

        MainThread.BeginInvokeOnMainThread(() =>
        {
            _PageViewModel.MemberOverviewPopupCtrlIsVisible = false;
        });
    }
}
