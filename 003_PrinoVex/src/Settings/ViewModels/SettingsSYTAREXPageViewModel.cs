/*
 * Holds the bindable state of the SYTAREX settings page: the current member, the popup member and
 * attendance data, the type and caliber selections, and the visibility flags of its controls, each
 * raising change notification through ObservableObject.SetProperty. Loading a member converts a
 * ShooterDataModel and tells the gun cage display at once. Clearing the member sends the cleared
 * data to the display only after a five-second delay. Both paths share one
 * CancellationTokenSource, so a load that arrives during that delay cancels the pending update and
 * the display keeps the new member.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using PrinoVex.SYTAREX.Models;
using PrinoVex.Models;

namespace PrinoVex.Settings.ViewModels;

internal partial class SettingsSYTAREXPageViewModel : ObservableObject
{
    // privates //
    private string _membersRegistered;
    private EnumSytarexMenuItems _activeMenuItem;
    private int _popupHeight;
    private int _popupWidth;
    private MemberData _popupMemberData = new();
    private Attendance _popupAttendanceData;
    private MemberData _memberData = new();
    private bool _signedInMembersIsVisible;
    private bool _registerMemberCtrlIsVisible;
    private bool _sytarexTypesSelectionCtrlIsVisible;
    private bool _memberOverviewCtrlIsVisible;
    private bool _memberOverviewPopupCtrlIsVisible;
    private bool _busyIndicatorIsBusy;
    private string _busyIndicatorTitle;
    private bool _quickLinkCheckoutCtrlIsVisible;
    private SytarexTypeModel _sytarexType;
    private SytarexCaliberModel _sytarexCaliber;
    private SytarexTypeModel _newSytarexType;
    private SytarexCaliberModel _newSytarexCaliber;

    /// <summary>
    /// Shared by LoadMemberDataAsync and RestartDisplayTimer, and cancelling it drops a pending
    /// delayed display update. It is replaced on every restart, so only the latest timer can fire.
    /// </summary>
    CancellationTokenSource _cts = new();


    // publics //
    public string BusyIndicatorTitle { get => _busyIndicatorTitle; set => SetProperty(ref _busyIndicatorTitle, value); }
    public EnumSytarexMenuItems ActiveMenuItem { get => _activeMenuItem; set => SetProperty(ref _activeMenuItem, value); }
    public int PopupHeight { get => _popupHeight; set => SetProperty(ref _popupHeight, value); }
    public int PopupWidth { get => _popupWidth; set => SetProperty(ref _popupWidth, value); }
    public MemberData MemberData { get => _memberData; set => SetProperty(ref _memberData, value); }
    public Attendance PopupAttendanceData { get => _popupAttendanceData; set => SetProperty(ref _popupAttendanceData, value); }
    public MemberData PopupMemberData { get => _popupMemberData; set => SetProperty(ref _popupMemberData, value); }
    public bool SignedInMembersIsVisible { get => _signedInMembersIsVisible; set => SetProperty(ref _signedInMembersIsVisible, value); }
    public bool MemberOverviewPopupCtrlIsVisible { get => _memberOverviewPopupCtrlIsVisible; set => SetProperty(ref _memberOverviewPopupCtrlIsVisible, value); }
    public bool MemberOverviewCtrlIsVisible { get => _memberOverviewCtrlIsVisible; set => SetProperty(ref _memberOverviewCtrlIsVisible, value); }
    public string MembersRegistered { get => _membersRegistered; set => SetProperty(ref _membersRegistered, value); }
    public bool RegisterMemberCtrlIsVisible { get => _registerMemberCtrlIsVisible; set => SetProperty(ref _registerMemberCtrlIsVisible, value); }
    public bool SytarexTypesSelectionCtrlIsVisible { get => _sytarexTypesSelectionCtrlIsVisible; set => SetProperty(ref _sytarexTypesSelectionCtrlIsVisible, value); }
    public bool BusyIndicatorIsBusy { get => _busyIndicatorIsBusy; set => SetProperty(ref _busyIndicatorIsBusy, value); }
    public bool QuickLinkCheckoutCtrlIsVisible { get => _quickLinkCheckoutCtrlIsVisible; set => SetProperty(ref _quickLinkCheckoutCtrlIsVisible, value); }
    public SytarexTypeModel SytarexType { get => _sytarexType; set => SetProperty(ref _sytarexType, value); }
    public SytarexCaliberModel SytarexCaliber { get => _sytarexCaliber; set => SetProperty(ref _sytarexCaliber, value); }
    public SytarexTypeModel NewSytarexType { get => _newSytarexType; set => SetProperty(ref _newSytarexType, value); }
    public SytarexCaliberModel NewSytarexCaliber { get => _newSytarexCaliber; set => SetProperty(ref _newSytarexCaliber, value); }
    /// <summary>The busy indicator's flag under the name the page's transfer steps use.</summary>
    public bool BusyIndicatorIsVisible { get => BusyIndicatorIsBusy; set => BusyIndicatorIsBusy = value; }
    /// <summary>The address of the NAS the SYTAREX configuration came from.</summary>
    public string IpAddress { get => _ipAddress; set => SetProperty(ref _ipAddress, value); }
    private string _ipAddress;

    /// <summary>
    /// Loads a member as the page's current member (the display is told at once).
    /// </summary>
    public Task MemberDataUpdate(ShooterDataModel shooterDataModel) => LoadMemberDataAsync(shooterDataModel);

    /// <summary>
    /// Forgets the member and the SYTAREX choices, ready for the next member.
    /// </summary>
    public async Task Clear()
    {
        // The selections are reset before the member data, whose clear also starts the delayed
        // display update.
        SytarexType = null;
        SytarexCaliber = null;
        NewSytarexType = null;
        NewSytarexCaliber = null;
        await ClearMemberDataAsync();
    }


    private async Task LoadMemberDataAsync(ShooterDataModel shooterDataModel)
    {
        // Cancels any delayed update left by an earlier clear. Otherwise a clear at 0 s followed
        // by this load at 2 s would show the cleared member again at 5 s.
        _cts.Cancel();
        MemberData = await MemberData.Convert(shooterDataModel);
        App.Engine.MessageQueue.UpdateGunCageDisplayMemberData(MemberData.RowGuid);
    }

    private async Task RefreshMemberDataAsync(Guid rowGuid)
    {
        // Rereads the member from the database and goes through the normal load path, so the
        // display is also updated at once.
        var shooter = await App.Engine.Database.GetMemberByRowGuid(rowGuid);
        await MemberDataUpdate(shooter);
    }

    private void RestartDisplayTimer()
    {
        // Cancelling the old source stops its pending Task.Delay, so repeated clears leave only
        // one update waiting.
        _cts.Cancel();

        _cts = new CancellationTokenSource();
        // The 6-second cancellation falls after the 5-second delay has ended, so on its own it
        // does not stop the update; only a later load or restart does.
        _cts.CancelAfter(6000);

        _ = Task.Run(async () =>
        {
            // When the token is cancelled, Task.Delay throws inside this discarded task, so the
            // display call below is skipped.
            await Task.Delay(5000, _cts.Token);

            App.Engine.MessageQueue.UpdateGunCageDisplayMemberData(MemberData.RowGuid);
        });
    }

    private async Task ClearMemberDataAsync()
    {
        // The member is cleared in place, and the display update is scheduled rather than sent
        // now.
        await MemberData.Clear();
        RestartDisplayTimer();
    }

    private async Task ShowRegisterMemberAsync()
    {
        // Switches to the member login item, resets the popup member and attendance to empty
        // objects and clears the current member, then shows the registration control instead of
        // the overview.
        ActiveMenuItem = EnumSytarexMenuItems.member_login;
        await PopupMemberData.Clear();
        PopupAttendanceData = new();
        await ClearMemberDataAsync();

        RegisterMemberCtrlIsVisible = true;
        MemberOverviewCtrlIsVisible = false;
    }
}
