/*
 * Hosts a scores page whose view model starts on the caliber choice menu item, and wires the
 * engine's message queue, the menu control, the type selection control and two delay triggers to
 * the page's handlers. Closing through the menu, or Dispose, removes the same set of handlers,
 * cancels both triggers and raises OnClose. Attendance changes and the first trigger's completion
 * are marshalled onto the main thread before they touch controls or the view model.
 */
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.SYTAREX.Models;
using PrinoVex.SYTAREX.PageViewModels;
using PrinoVex.Models;
using PrinoVex.Core;
using PrinoVex.Database;
using FluentFTP;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Syncfusion.XlsIO.Implementation.XmlSerialization;

namespace PrinoVex.SYTAREX;

public partial class SytarexScoresPage : ContentPage, IDisposable
{
    readonly ILogger<SytarexScoresPage> _Log;

    readonly SytarexScoresPageViewModel _PageViewModel;
    readonly TriggerOnDelayCompleted _TriggerOnDelayCompleted;
    /// <summary>
    /// Cancelled whenever the first trigger completes, so a pending popup hide is stopped before
    /// the active menu item is replayed.
    /// </summary>
    readonly TriggerOnDelayCompleted _TriggerPopupHide;

    public event CloseHandler? OnClose;

    public SytarexScoresPage()
    {
        _Log = App.Logger.CreateLogger<SytarexScoresPage>();

        _Log.LogDebug("Starting..");

        InitializeComponent();

        _PageViewModel = new SytarexScoresPageViewModel();
        _TriggerOnDelayCompleted = new TriggerOnDelayCompleted();
        _TriggerPopupHide = new TriggerOnDelayCompleted();

        this.BindingContext = _PageViewModel;

        // Starting menu item, which the first trigger's completion later replays through the menu
        // click handler.
        _PageViewModel.ActiveMenuItem = EnumSytarexMenuItems.sytarexCaliberKeuze;

        // Each subscription below has a matching removal in MenuCtrl_OnClose; one left attached
        // keeps the page referenced by the message queue after it closes.
        App.Engine.MessageQueue.AttendanceDataChanged += MessageQueue_AttendanceDataChanged;

        MenuCtrl.OnMenuClicked += MenuCtrl_OnMenuClickded;
        MenuCtrl.OnClose += MenuCtrl_OnClose;
        MenuCtrl.OnKeyPressed += MenuCtrl_OnKeyPressed;
        MenuCtrl.OnBackSpace += MenuCtrl_OnBackSpace;
        _TriggerOnDelayCompleted.OnDelayCompleted += TriggerOnDelayCompleted_OnDelayCompleted;

        SytarexTypeSelectionCtrl.OnSytarexTypeChanged += SytarexTypeSelectionCtrl_OnSytarexTypeChanged;

        _TriggerPopupHide.OnDelayCompleted += TriggerPopupHide_OnDelayCompleted;
    }

    #region Window handling

    /// <summary>
    /// Cleared on the first OnAppearing; later appearances find it false and do nothing further.
    /// </summary>
    bool WindowIsJustDisplayed = true;

    protected override void OnAppearing()
    {
        if (WindowIsJustDisplayed)
        {
            WindowIsJustDisplayed = false;
            return;
        }
    }

    #endregion

    #region Button Handling

    /// <summary>
    /// The order of checks matters: an INSERT refreshes member IDs even with no member selected,
    /// Lid_nr 0 then stops everything else, a DELETE also resets member settings, and any other
    /// change refreshes only for the selected member. With member 7 selected, an untagged change
    /// for member 12 does nothing.
    /// </summary>
    private void MessageQueue_AttendanceDataChanged(Attendance attendance)
    {
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            try
            {
                if (attendance.Settings.Contains(DataSettingTags.INSERT.ToString()))
                {
                    SignedInMembersCtrl.SetMemberIDs(true);
                    return;
                }

                if (_PageViewModel.MemberData.Lid_nr == 0)
                    return;

                if (attendance.Settings.Contains(DataSettingTags.DELETE.ToString()))
                {
                    SignedInMembersCtrl.SetMemberIDs(true);
                    SignedInMembersCtrl.ResetMemberSettings();
                    return;
                }

                if (attendance.MemberId == _PageViewModel.MemberData.Lid_nr)                
                    SignedInMembersCtrl.SetMemberIDs(true);           
            }
            finally
            {
            }
        });
    }

    /// <summary>
    /// Detaches every handler attached in the constructor and cancels both triggers before raising
    /// OnClose.
    /// </summary>
    private void MenuCtrl_OnClose()
    {
        App.Engine.MessageQueue.AttendanceDataChanged -= MessageQueue_AttendanceDataChanged;

        MenuCtrl.OnMenuClicked -= MenuCtrl_OnMenuClickded;
        MenuCtrl.OnClose -= MenuCtrl_OnClose;       
        MenuCtrl.OnKeyPressed -= MenuCtrl_OnKeyPressed;
        MenuCtrl.OnBackSpace -= MenuCtrl_OnBackSpace;
        _TriggerOnDelayCompleted.Cancel();
        _TriggerOnDelayCompleted.OnDelayCompleted -= TriggerOnDelayCompleted_OnDelayCompleted;

        SytarexTypeSelectionCtrl.OnSytarexTypeChanged -= SytarexTypeSelectionCtrl_OnSytarexTypeChanged;

        _TriggerPopupHide.Cancel();
        _TriggerPopupHide.OnDelayCompleted -= TriggerPopupHide_OnDelayCompleted;

        OnClose?.Invoke(this, EventArgs.Empty);
    }

    private void TriggerOnDelayCompleted_OnDelayCompleted()
    {
        _TriggerPopupHide.Cancel();

        // When the binding context is the view model, ActiveMenuItem is assigned its own value and
        // replayed. Otherwise the tuple becomes default, which sets ActiveMenuItem to the enum's
        // default value, and result is false, so nothing is replayed.
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            (_PageViewModel.ActiveMenuItem, bool result) = this.BindingContext is SytarexScoresPageViewModel vm ? (vm.ActiveMenuItem, true) : default;

            if (result)
                MenuCtrl_OnMenuClickded(_PageViewModel.ActiveMenuItem);
        });
    }

    /// <summary>
    /// Makes the score card grid visible before storing the newly chosen type.
    /// </summary>
    private void SytarexTypeSelectionCtrl_OnSytarexTypeChanged(SytarexTypeModel sytarexType)
    {
        _PageViewModel.GridSytarexScoreCardCtrlIsVisible = true;
        _PageViewModel.SytarexType = sytarexType;
    }

    #endregion

    /// <summary>Detaches the page from the message queue, the menu and the triggers, as closing does.</summary>
    public void Dispose() => MenuCtrl_OnClose();
}
