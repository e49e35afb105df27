/*
 * Holds the bindable state of the SYTAREX scores page: the active menu item, the loaded member and
 * the popup member, popup size, busy indicator and which child controls are visible. Each property
 * goes through SetProperty, so bound views hear of a change only when the value really differs.
 * Loading a member reads it from the database by row GUID, converts it and notifies the gun cage
 * display at once, while clearing a member notifies the display only after a five-second delay.
 * The shared cancellation source links the two, so a load within those five seconds stops the late
 * clear notice from going out.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Database.Models;
using PrinoVex.SYTAREX.Models;
using PrinoVex.Models;

namespace PrinoVex.SYTAREX.PageViewModels
{
    internal class SytarexScoresPageViewModel : ObservableObject
    {
        string membersRegistered;
        EnumSytarexMenuItems activeMenuItem;
        int popupHeight;
        int popupWidth;
        /// <summary>
        /// Both member objects start as empty instances, so Clear can be awaited on them before any
        /// member is loaded; popupAttendanceData stays null until ShowMemberLogin assigns it.
        /// </summary>
        MemberData popupMemberData = new();
        Attendance popupAttendanceData;
        MemberData memberData = new();
        bool isSignedInMembersVisible;
        bool registerMemberCtrlIsVisible;
        bool memberOverviewCtrlIsVisible;
        bool memberOverviewPopupCtrlIsVisible;
        bool quickLinkCheckoutCtrlIsVisible;
        bool sytarexScoreCardCtrlIsVisible;
        bool sytarexTypesSelectionCtrlIsVisible;
        bool isBusy;
        string busyTitle;
        SytarexTypeModel selectedSytarexType;
        SytarexCaliberModel selectedSytarexCaliber;

        /// <summary>
        /// Null until the first clear or load; only the latest source is kept, and both the delayed
        /// clear notice and a member load cancel whatever source is pending.
        /// </summary>
        private CancellationTokenSource? _cts;
        public SytarexScoresPageViewModel()
        {

        }

        public SytarexCaliberModel SytarexCaliber
        {
            get => selectedSytarexCaliber;
            set => this.SetProperty(ref this.selectedSytarexCaliber, value);
        }
        public SytarexTypeModel SytarexType
        {
            get => selectedSytarexType;
            set => this.SetProperty(ref this.selectedSytarexType, value);
        }
        public bool BusyIndicatorIsBusy
        {
            get => isBusy;
            set => this.SetProperty(ref this.isBusy, value);
        }
        public string BusyIndicatorTitle
        {
            get { return busyTitle; }
            set { this.SetProperty(ref this.busyTitle, value); }
        }
        public bool SytarexTypesSelectionCtrlIsVisible
        {
            get => sytarexTypesSelectionCtrlIsVisible;
            set => this.SetProperty(ref this.sytarexTypesSelectionCtrlIsVisible, value);
        }
        public bool GridSytarexScoreCardCtrlIsVisible
        {
            get => sytarexScoreCardCtrlIsVisible;
            set => this.SetProperty(ref this.sytarexScoreCardCtrlIsVisible, value);
        }
        public bool MemberOverviewPopupCtrlIsVisible
        {
            get => memberOverviewPopupCtrlIsVisible;
            set => this.SetProperty(ref this.memberOverviewPopupCtrlIsVisible, value);
        }
        public bool QuickLinkCheckoutCtrlIsVisible
        {
            get => quickLinkCheckoutCtrlIsVisible;
            set => this.SetProperty(ref this.quickLinkCheckoutCtrlIsVisible, value);
        }
        public bool MemberOverviewCtrlIsVisible
        {
            get => memberOverviewCtrlIsVisible;
            set => this.SetProperty(ref this.memberOverviewCtrlIsVisible, value);
        }
        public bool RegisterMemberCtrlIsVisible
        {
            get => registerMemberCtrlIsVisible;
            set => this.SetProperty(ref this.registerMemberCtrlIsVisible, value);
        }
        public bool SignedInMembersIsVisible
        {
            get => isSignedInMembersVisible;
            set => this.SetProperty(ref this.isSignedInMembersVisible, value);
        }
        public MemberData PopupMemberData
        {
            get => popupMemberData;
            set => this.SetProperty(ref this.popupMemberData, value);
        }
        public MemberData MemberData
        {
            get => memberData;
            set => this.SetProperty(ref this.memberData, value);
        }
        public Attendance PopupAttendanceData
        {
            get => popupAttendanceData;
            set => this.SetProperty(ref this.popupAttendanceData, value);
        }
        public int PopupWidth
        {
            get => popupWidth;
            set => this.SetProperty(ref this.popupWidth, value);
        }
        public int PopupHeight
        {
            get => popupHeight;
            set => this.SetProperty(ref this.popupHeight, value);
        }
        public EnumSytarexMenuItems ActiveMenuItem
        {
            get => activeMenuItem;
            set => this.SetProperty(ref this.activeMenuItem, value);
        }
        public string MembersRegistered
        {
            get => membersRegistered;
            set => this.SetProperty(ref this.membersRegistered, value);
        }

        /// <summary>
        /// Schedules the display update that follows a clear on a background task, so the caller
        /// returns at once.
        /// </summary>
        void SendClearMemberData()
        {
            
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            // The token cancels at six seconds, one second after the five-second delay would end,
            // so an uncancelled notice still goes out; a cancel from elsewhere before then ends
            // the delay early and the send is skipped.
            _cts.CancelAfter(TimeSpan.FromSeconds(6)); // disattiva dopo 6 secondi

            _ = Task.Run(async () =>
            {
                await Task.Delay(5000, _cts.Token); // attende 5 secondi

                // The row GUID is read when the delay ends, so the display gets whatever
                // MemberData holds at that moment, not at the moment of the clear.
                App.Engine.MessageQueue.UpdateGunCageDisplayMemberData(MemberData.RowGuid);
            });
        }
        async Task MemberDataClear()
        {
            // The member is cleared first, so the notice scheduled next reports the cleared state.
            await MemberData.Clear();

            SendClearMemberData();
        }
        async Task MemberDataLoad(Guid rowGuid)
        {

            var shooterData = await App.Engine.Database.GetMemberByRowGuid(rowGuid);

            await MemberDataUpdate(shooterData);
        }
        internal async Task MemberDataUpdate(ShooterDataModel shooterDataModel)
        {

            // Cancelling here drops a pending clear notice, so the display is not sent a stale
            // update after the new member is shown.
            _cts?.Cancel();

            // The converted data is a new MemberData assigned through the property, so bound views
            // are notified of the replaced member.
            MemberData memberData = await MemberData.Convert(shooterDataModel);
            MemberData = memberData;

            App.Engine.MessageQueue.UpdateGunCageDisplayMemberData(MemberData.RowGuid);
        }
        /// <summary>The page's reset: back to the member login, with no member loaded.</summary>
        internal Task Clear() => ShowMemberLogin();

        internal Task SetMemberByRowGuid(Guid rowGuid) => MemberDataLoad(rowGuid);

        /// <summary>The FTP settings the page uploads SYTAREX PDFs with.</summary>
        internal FtpSettings FtpSettings { get; } = new();

        internal Task<bool> CheckFtpSettingsAsync() => FtpSettings.IsValidForSYTAREX();

        /// <summary>
        /// Resets the page in order: menu item, popup member and attendance, then the loaded
        /// member, and only then switches from the overview control to the register control.
        /// </summary>
        async Task ShowMemberLogin()
        {
            ActiveMenuItem = EnumSytarexMenuItems.member_login;

            await PopupMemberData.Clear();

            PopupAttendanceData = new Attendance();

            await MemberDataClear();

            RegisterMemberCtrlIsVisible = true;
            MemberOverviewCtrlIsVisible = false;
        }

    }
}
