/*
 * Shows signed-in members as cards in a flex layout and keeps that layout in step with the
 * database engine. The constructor subscribes to attendance, guest and shutdown events on
 * App.Engine.Database. A shutdown unsubscribes from the engine that raised it and clears the
 * layout, so later database events no longer reach this control. Each card's kind follows
 * MemberOverviewType, and changes to the layout's children are posted to the main thread.
 */
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Database;
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;
using PrinoVex.Enums;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.Core;
using TaskExtensions = PrinoVex.Helpers.TaskExtensions;

namespace PrinoVex.Controls;

public partial class SignedInMembersControl : ContentView
{
    /// <summary>
    /// Click handlers receive this control and the clicked member's data, and return a Task.
    /// </summary>
    public delegate Task OnClickedHandler(SignedInMembersControl sender, MemberData memberData);

    /// <summary>
    /// Two-way bindable with a default of None, and every change is routed through
    /// NotifyPropertyChanged.
    /// </summary>
    public static readonly BindableProperty MemberOverviewTypeProperty =
        BindableProperty.Create(nameof(MemberOverviewType), typeof(GlobalDefaults.eMemberOverviewType),
            typeof(SignedInMembersControl), GlobalDefaults.eMemberOverviewType.None,
            BindingMode.TwoWay,
            propertyChanged: NotifyPropertyChanged);

    private readonly ILogger<SignedInMembersControl> _Log = App.Logger.CreateLogger<SignedInMembersControl>();

    private Task? MembersViewTask;
    private Guid _Aangemeld;
    private Guid _Afgemeld;

    public event OnClickedHandler? OnClicked;

    public static readonly BindableProperty BusyIndicatorTitleProperty =
        BindableProperty.Create(nameof(BusyIndicatorTitle), typeof(string),
            typeof(SignedInMembersControl), null, BindingMode.TwoWay);

    public static readonly BindableProperty BusyIndicatorRunningProperty =
        BindableProperty.Create(nameof(BusyIndicatorRunning), typeof(bool),
            typeof(SignedInMembersControl), null, BindingMode.TwoWay);

    public GlobalDefaults.eMemberOverviewType MemberOverviewType
    {
        get => (GlobalDefaults.eMemberOverviewType)GetValue(MemberOverviewTypeProperty);
        set => SetValue(MemberOverviewTypeProperty, value);
    }

    public string BusyIndicatorTitle
    {
        get => (string)GetValue(BusyIndicatorTitleProperty);
        set => SetValue(BusyIndicatorTitleProperty, value);
    }

    public bool BusyIndicatorRunning
    {
        get => (bool)GetValue(BusyIndicatorRunningProperty);
        set => SetValue(BusyIndicatorRunningProperty, value);
    }

    private void RegisterEventHandlers()
    {
        App.Engine.Database.OnAttendanceChanged += Database_OnAttendanceChanged;
        App.Engine.Database.GuestsChanged += Database_OnGuestsChanged;
        App.Engine.Database.OnDatabaseShutdown += Engine_OnDatabaseShutdown;
    }

    /// <summary>
    /// The engine comes from the shutdown event rather than App.Engine, so the handlers are removed
    /// from the exact instance that is shutting down. Clearing is started on a pool thread and not
    /// awaited, so this method returns before the layout is empty.
    /// </summary>
    private void UnregisterEventHandlers(DatabaseEngine database)
    {
        database.OnAttendanceChanged -= Database_OnAttendanceChanged;
        database.GuestsChanged -= Database_OnGuestsChanged;
        database.OnDatabaseShutdown -= Engine_OnDatabaseShutdown;
        TaskExtensions.Forget(Task.Run(new Action(ClearMembersView)));
    }

    public SignedInMembersControl()
    {
        InitializeComponent();
        RegisterEventHandlers();
    }

    /// <summary>
    /// The event's void signature forces async void here; the attendance update is awaited inside
    /// it.
    /// </summary>
    private async void Database_OnAttendanceChanged(DatabaseEngine source, AttendanceChangedEventArgs args) => await UpdateAttendance(args);

    /// <summary>
    /// A guest registered with a member changes that member's card, so the card is built again.
    /// </summary>
    private void Database_OnGuestsChanged(DatabaseEngine source, Guid memberRowGuid) => RefreshMember(memberRowGuid);

    private void Engine_OnDatabaseShutdown(DatabaseEngine source, EventArgs args) => UnregisterEventHandlers(source);

    /// <summary>
    /// This only posts the clear and does not wait, which suits the fire-and-forget call during
    /// shutdown.
    /// </summary>
    private void ClearMembersView() => MainThread.BeginInvokeOnMainThread(() => FlexLayoutCtrl.Children.Clear());

    /// <summary>
    /// Unlike ClearMembersView, the returned Task completes once the children are cleared, so
    /// callers can order later work after it.
    /// </summary>
    private Task ClearFlexControl() => MainThread.InvokeOnMainThreadAsync(() => FlexLayoutCtrl.Children.Clear());

    private Task RemoveFromFlexControl(IView view) => MainThread.InvokeOnMainThreadAsync(() => FlexLayoutCtrl.Children.Remove(view));

    private Task UpdateAttendance(AttendanceChangedEventArgs args) => OnKioskAttendanceChanged(args);

    /// <summary>
    /// This forces the layout to measure again but does not switch threads itself, so it must be
    /// called from the main thread.
    /// </summary>
    private void UpdateLayoutOnMainThread() => ((IView)FlexLayoutCtrl).InvalidateMeasure();

    /// <summary>
    /// Shows a signed-in member as a card of the chosen overview type.
    /// </summary>
    private Task Add(MemberData memberData) => AddMemberViewAsync(GetMemberView(memberData));

    /// <summary>
    /// Name mode shows only the short name in a Label, and GuestMatchShooter gets its own control.
    /// Any other value, including the default None, falls through to a MemberOverviewControl.
    /// </summary>
    private View GetMemberView(MemberData memberData) => MemberOverviewType switch
    {
        GlobalDefaults.eMemberOverviewType.Name => new Label { Text = memberData.ShortName },
        GlobalDefaults.eMemberOverviewType.GuestMatchShooter => new GuestMatchShooterControl { MemberData = memberData },
        _ => new MemberOverviewControl { MemberData = memberData },
    };
}
