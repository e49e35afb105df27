using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.GunCage.PageViewModels;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Models.Enums;
using PrinoVex.TrainingRegister.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Microsoft.Extensions.Logging;
using PrinoVex.Interfaces;
using PrinoVex.Serialization;
using NewRelic.MAUI.Plugin;
using PrinoVex.BaseApplication.Interop;
using Entry = Microsoft.Maui.Controls.Entry;

namespace PrinoVex.GunCage;

public partial class StartPage : ContentPage, IDisposable, IContentPageBusyIndicator
{
    private readonly ILogger<StartPage> _Log;
    private readonly StartPageViewModel _PageViewModel;
    private readonly TriggerOnDelayCompleted _TriggerOnDelayCompleted;
    private readonly TriggerOnDelayCompleted _TriggerPopupHide;

    /// <summary>
    /// Dispose detaches every handler this page registered and cancels both delay triggers, so the
    /// app-wide message queue and the menu control no longer hold a reference to the page or call
    /// into it after disposal.
    /// </summary>
    public void Dispose()
    {
        App.Engine.MessageQueue.AttendanceDataChanged -= new MessageQueue.AttendanceDataChangedHandler(MessageQueue_AttendanceDataChanged);
        MenuCtrl.OnMenuClickded -= new TrainingRegister.Controls.MenuControl.OnMenuClickedHandler(MenuCtrl_OnMenuClickded);
        MenuCtrl.OnStartBusyIndicator -= new TrainingRegister.Controls.MenuControl.OnStartBusyIndicatorHandler(MenuCtrl_OnStartBusyIndicator);
        MenuCtrl.OnStopBusyIndicator -= new TrainingRegister.Controls.MenuControl.OnStopBusyIndicatorHandler(MenuCtrl_OnStopBusyIndicator);
        // Cancel comes before unsubscribing so a pending delay cannot complete and fire its
        // handler while the page is being torn down.
        _TriggerOnDelayCompleted.Cancel();
        _TriggerOnDelayCompleted.OnDelayCompleted -= new TriggerOnDelayCompleted.DelayCompletedHandler(TriggerOnDelayCompleted_OnDelayCompleted);
        _TriggerPopupHide.Cancel();
        _TriggerPopupHide.OnDelayCompleted -= new TriggerOnDelayCompleted.DelayCompletedHandler(TriggerPopupHide_OnDelayCompleted);
        // Suppresses finalization because all cleanup is done here.
        GC.SuppressFinalize(this);
    }
}
