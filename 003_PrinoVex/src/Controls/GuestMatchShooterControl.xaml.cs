/*
 * A MAUI view that shows one member record, reports taps on the member's photo, and lists any
 * introducees recorded against that member. Assigning MemberData runs UpdateGuests, which queries
 * the database and rebuilds GridGuests. The two busy-indicator properties pass their values
 * straight to the BusyIndicatorCtrl child. ClearAsync resets the indicator, the member data, the
 * grid and Attendance together. Attendance and Wallet are only stored, because their change
 * callbacks do nothing.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Syncfusion.Maui.Core;

namespace PrinoVex.Controls
{
    /// <summary>
    /// Shows a shooter - mainly used to show guests but can be used for any MemberData
    /// </summary>
    public partial class GuestMatchShooterControl : ContentView, SignedInMembersInterface
    {
        /// <summary>
        /// Inform of a click on the photo of the member
        /// </summary>
        /// <param name="source"></param>
        /// <param name="memberData"></param>
        public delegate void OnClickedHandler(GuestMatchShooterControl source, MemberData memberData);
        /// <summary>
        /// Raised on the main thread with the control itself and its current MemberData. With no
        /// subscribers, the null-conditional invoke skips the call.
        /// </summary>
        public event OnClickedHandler? OnClicked;

        #region Member Data
        public static readonly BindableProperty BusyIndicatorTitleProperty = BindableProperty.Create(nameof(BusyIndicatorTitle), typeof(string), typeof(GuestMatchShooterControl),
            "", BindingMode.OneWay, null, BusyIndicatorTitlePropertyChanged);

        /// <summary>
        /// A null or non-string new value becomes an empty title on the child indicator.
        /// </summary>
        static void BusyIndicatorTitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is GuestMatchShooterControl control)
                control.BusyIndicatorCtrl.Title = newValue as string ?? string.Empty;
        }

        public string BusyIndicatorTitle
        {
            get => (string)GetValue(BusyIndicatorTitleProperty);
            set => SetValue(BusyIndicatorTitleProperty, value);
        }

        public static readonly BindableProperty BusyIndicatorIsBusyProperty = BindableProperty.Create(nameof(BusyIndicatorIsBusy), typeof(bool), typeof(GuestMatchShooterControl),
            false, BindingMode.OneWay, null, BusyIndicatorIsBusyPropertyChanged);

        /// <summary>
        /// The cast is sound because the property is registered as bool with a default of false.
        /// </summary>
        static void BusyIndicatorIsBusyPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is GuestMatchShooterControl control)
                control.BusyIndicatorCtrl.IsRunning = (bool)newValue;
        }

        public bool BusyIndicatorIsBusy
        {
            get => (bool)GetValue(BusyIndicatorIsBusyProperty);
            set => SetValue(BusyIndicatorIsBusyProperty, value);
        }

        //*
        //* Member Data and Methods
        //*
        public static readonly BindableProperty MemberDataProperty = BindableProperty.Create("MemberData", typeof(MemberData), typeof(GuestMatchShooterControl),
            default(MemberData), BindingMode.OneWay, null, MemberDataPropertyChanged);

        /// <summary>
        /// UpdateGuests is async void, so this callback returns before the guest query finishes and
        /// the grid is filled later.
        /// </summary>
        static void MemberDataPropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((GuestMatchShooterControl)bindable).UpdateGuests();

        public MemberData MemberData
        {
            get => (MemberData)GetValue(MemberDataProperty);
            set => SetValue(MemberDataProperty, value);
        }

        //*
        //* Attendence Data and Methods
        //*
        public static readonly BindableProperty AttendanceProperty = BindableProperty.Create("Attendance", typeof(Attendance), typeof(GuestMatchShooterControl),
            default(Attendance), BindingMode.OneWay, null, AttendancePropertyChanged);

        /// <summary>
        /// The no-op callback means a new Attendance is stored without changing anything on screen.
        /// </summary>
        static void AttendancePropertyChanged(BindableObject bindable, object oldValue, object newValue) { }

        public Attendance? Attendance
        {
            get => (Attendance)GetValue(AttendanceProperty);
            set => SetValue(AttendanceProperty, value);
        }

        //*
        //* Wallet Data and Methods
        //*
        public static readonly BindableProperty WalletProperty = BindableProperty.Create("Wallet", typeof(Wallet), typeof(GuestMatchShooterControl),
            default(Wallet), BindingMode.OneWay, null, WalletPropertyChanged);

        /// <summary>
        /// As with Attendance, a new Wallet is stored without updating the view.
        /// </summary>
        static void WalletPropertyChanged(BindableObject bindable, object oldValue, object newValue) { }

        public Wallet? Wallet
        {
            get => (Wallet)GetValue(WalletProperty);
            set => SetValue(WalletProperty, value);
        }
        #endregion Member Data

        public GuestMatchShooterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The lambda reads MemberData when it runs on the main thread, not when the photo was
        /// clicked.
        /// </summary>
        void ImageFoto_Clicked(object sender, EventArgs e) =>
            MainThread.BeginInvokeOnMainThread(() => OnClicked?.Invoke(this, MemberData));

        #region Guests
        /// <summary>
        /// Clear the member data and the guests
        /// </summary>
        /// <returns></returns>
        public async Task ClearAsync()
        {
            BusyIndicatorTitle = string.Empty;
            BusyIndicatorIsBusy = false;
            // Clear changes the existing MemberData object without assigning a new one, so
            // MemberDataPropertyChanged does not fire. The grid therefore has to be emptied by the
            // lines that follow. MemberData must be non-null here.
            await MemberData.Clear();
            GridGuests.Clear();
            GridGuests.RowDefinitions.Clear();
            GridGuests.ColumnDefinitions.Clear();
            Attendance = null;
        }

        public async void UpdateGuests()
        {
            #region Working
            //
            // Reset Grid
            //
            GridGuests.Clear();
            // Removing the definitions as well as the children stops each refresh from adding one
            // more row and column to those already there.
            GridGuests.RowDefinitions.Clear();
            GridGuests.ColumnDefinitions.Clear();

            //
            // Have a look if theres any guests associated with this MemberData
            //
            List<IntroduceeRegister> guests = await App.Engine.Database.GetIntroduceeRegister(MemberData, DateTime.MinValue);
            // With no introducees the grid stays empty and is hidden, so it takes no space in the
            // layout.
            if (guests.Count == 0)
            {
                GridGuests.IsVisible = false;
                return;
            }

            //
            // Add to Grid
            //
            GridGuests.IsVisible = true;
            // Only one auto-sized row and one auto-sized column are created, because every guest
            // goes into a single label.
            GridGuests.AddRowDefinition(new RowDefinition { Height = GridLength.Auto });
            GridGuests.AddColumnDefinition(new ColumnDefinition { Width = GridLength.Auto });
            string sInfo = string.Empty;
            // For guests "Ann Lee" and "Bo Kim", the first pass sets the header and adds the first
            // name. The second pass adds a line break and the next name. The result is
            // "Introducee:\r\nAnn Lee\r\nBo Kim".
            foreach (IntroduceeRegister guestMemberData in guests)
            {
                //
                // Collate Information
                //
                if (string.IsNullOrWhiteSpace(sInfo))
                    sInfo = "Introducee:\r\n";
                else
                    sInfo += "\r\n";
                sInfo += guestMemberData.FirstName + " " + guestMemberData.SurName;
            }
            // The row argument is RowDefinitions.Count, which is 1 after the single row added
            // above, and the column is 0.
            GridGuests.Add(new Label { Text = sInfo }, 0, GridGuests.RowDefinitions.Count);
            #endregion
        }
        #endregion Guests

        /// <summary>
        /// Returns the bound MemberData for callers that use the SignedInMembersInterface.
        /// </summary>
        public MemberData GetMemberData() => MemberData;
    }
}
