/*
 * Shows a member and, below it, a grid of the guests that member introduced, each as a name label
 * followed by a photo button. Setting MemberData, by binding or directly, rebuilds that grid from
 * the app database. Refresh queues the same rebuild on the main thread, and Clear resets the busy
 * indicator, member data and grid. The busy title and busy state properties are forwarded straight
 * to BusyIndicatorCtrl. ImageFoto_Clicked raises OnMemberClicked with the current MemberData.
 */
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Attendance = PrinoVex.Database.Models.Attendance;

namespace PrinoVex.Controls;

public partial class MemberPictureControl : ContentView, SignedInMembersInterface
{
    /// <summary>
    /// Subscribers receive the control that raised the click together with the member data it held
    /// at that moment.
    /// </summary>
    public delegate void OnClickedHandler(MemberPictureControl source, MemberData memberData);
    public event OnClickedHandler? OnMemberClicked;

    /// <summary>
    /// The default is an empty string, and each change is copied to BusyIndicatorCtrl.Title by
    /// BusyIndicatorTitlePropertyChanged.
    /// </summary>
    public static readonly BindableProperty BusyIndicatorTitleProperty =
        BindableProperty.Create(nameof(BusyIndicatorTitle),
            typeof(string),
            typeof(MemberPictureControl),
            string.Empty,
            BindingMode.OneWay,
            null,
            BusyIndicatorTitlePropertyChanged);

    public static readonly BindableProperty BusyIndicatorIsBusyProperty =
        BindableProperty.Create(nameof(BusyIndicatorIsBusy),
            typeof(bool),
            typeof(MemberPictureControl),
            false,
            BindingMode.OneWay,
            null,
            BusyIndicatorIsBusyPropertyChanged);

    public static readonly BindableProperty MemberDataProperty =
        BindableProperty.Create(nameof(MemberData),
            typeof(MemberData),
            typeof(MemberPictureControl),
            defaultValue: null,
            BindingMode.OneWay,
            propertyChanged: MemberDataPropertyChanged);

    public static readonly BindableProperty AttendanceProperty =
        BindableProperty.Create(nameof(Attendance),
            typeof(Attendance),
            typeof(MemberPictureControl),
            defaultValue: null,
            BindingMode.OneWay,
            propertyChanged: AttendancePropertyChanged);

    public static readonly BindableProperty WalletProperty =
        BindableProperty.Create(nameof(Wallet),
            typeof(Wallet),
            typeof(MemberPictureControl),
            defaultValue: null,
            BindingMode.OneWay,
            propertyChanged: WalletPropertyChanged);

    public static readonly BindableProperty UserTagDataIsVisibleProperty =
        BindableProperty.Create(nameof(UserTagDataIsVisible),
            typeof(bool),
            typeof(MemberPictureControl),
            false,
            BindingMode.OneWay,
            null,
            UserTagDataIsVisiblePropertyChanged);

    public MemberPictureControl()
    {
        InitializeComponent();
    }

    public string BusyIndicatorTitle
    {
        get => (string)GetValue(BusyIndicatorTitleProperty);
        set => SetValue(BusyIndicatorTitleProperty, value);
    }

    public bool BusyIndicatorIsBusy
    {
        get => (bool)GetValue(BusyIndicatorIsBusyProperty);
        set => SetValue(BusyIndicatorIsBusyProperty, value);
    }

    public MemberData MemberData
    {
        get => (MemberData)GetValue(MemberDataProperty);
        set => SetValue(MemberDataProperty, value);
    }

    public Attendance? Attendance
    {
        get => (Attendance?)GetValue(AttendanceProperty);
        set => SetValue(AttendanceProperty, value);
    }

    public Wallet? Wallet
    {
        get => (Wallet?)GetValue(WalletProperty);
        set => SetValue(WalletProperty, value);
    }

    public bool UserTagDataIsVisible
    {
        get => (bool)GetValue(UserTagDataIsVisibleProperty);
        set => SetValue(UserTagDataIsVisibleProperty, value);
    }

    public MemberData GetMemberData()
    {
        return MemberData;
    }

    private static void BusyIndicatorTitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not MemberPictureControl control) return;
        // A null value, or one that is not a string, becomes an empty string, so the indicator's
        // Title is never set to null.
        control.BusyIndicatorCtrl.Title = newValue as string ?? string.Empty;
    }

    private static void BusyIndicatorIsBusyPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not MemberPictureControl control) return;
        // The property is declared as bool, so the bindable system only passes bool values and the
        // unboxing cast holds.
        control.BusyIndicatorCtrl.IsRunning = (bool)newValue;
    }

    /// <summary>
    /// Any change, including setting null, starts a rebuild through UpdateGuests; because that
    /// method is async void, the grid is filled after this callback returns.
    /// </summary>
    private static void MemberDataPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((MemberPictureControl)bindable).UpdateGuests();
    }

    private static void AttendancePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    private static void WalletPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    private static void UserTagDataIsVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    private void ImageFoto_Clicked(object? sender, EventArgs e)
    {
        // Copying the event to a local means a subscriber removed after the null check cannot
        // leave a null delegate to invoke.
        var handlers = OnMemberClicked;
        if (handlers != null)
        {
            handlers(this, MemberData);
        }
    }

    private void RefreshView() => UpdateGuests();

    public void Refresh()
    {
        // The rebuild touches grid children, so it is queued onto the UI thread; Refresh returns
        // before the rebuild has run.
        MainThread.BeginInvokeOnMainThread(RefreshView);
    }

    /// <summary>
    /// Steps run in order: the busy indicator is reset, then the member's data is cleared and
    /// awaited, and only then are the grid's children, rows and columns removed.
    /// </summary>
    public async Task Clear()
    {
        BusyIndicatorTitle = string.Empty;
        BusyIndicatorIsBusy = false;
        await MemberData.Clear();
        GridGuests.Clear();
        GridGuests.RowDefinitions.Clear();
        GridGuests.ColumnDefinitions.Clear();
        Attendance = null;
    }

    /// <summary>
    /// The grid is emptied before the database is queried, so the previous guests disappear while
    /// the query is pending.
    /// </summary>
    private async void UpdateGuests()
    {
        GridGuests.Clear();
        GridGuests.RowDefinitions.Clear();
        GridGuests.ColumnDefinitions.Clear();

        var introducees = await App.Engine.Database.GetIntroduceeRegister(MemberData, DateTime.MinValue);
        if (introducees.Count == 0)
        {
            // No guests, hide the whole control
            GridGuests.IsVisible = false;
            // With no guests the grid stays hidden and has no rows or columns until the next
            // rebuild.
            return;
        }

        GridGuests.IsVisible = true;
        // Make sure we have the Rows Available
        GridGuests.AddRowDefinition(new RowDefinition { Height = GridLength.Auto });
        // A single auto-width column holds every label and image.
        GridGuests.AddColumnDefinition(new ColumnDefinition { Width = GridLength.Auto });

        // Each guest uses two rows: the label goes in the last existing row, then a row is added
        // for the image, then another for the next label. With two guests, the labels are in rows
        // 0 and 2 and the images in rows 1 and 3, and an empty row 4 is left at the end. Each
        // image comes from the guest's Base64 PhotoID and is capped at 150 units high.
        foreach (var guest in introducees)
        {
            // The carriage return and line feed put the guest's first name and surname on a second
            // line under the heading.
            string text = "Introducee:\r\n";
            text += guest.FirstName + " " + guest.SurName;

            // Add the label
            GridGuests.Add(new Label() { Text = text }, 0, GridGuests.RowDefinitions.Count - 1);

            // Add a new row to allow for the Image
            GridGuests.AddRowDefinition(new RowDefinition { Height = GridLength.Auto });

            // Add the Image to the now next available Row
            GridGuests.Add(new ImageButton
                {
                    Source = ConversionHelper.ConvertBase64ToImage(guest.PhotoID),
                    BackgroundColor = Colors.LightGray,
                    Aspect = Aspect.AspectFill,
                    Opacity = 1.0,
                    CornerRadius = 0,
                    MaximumHeightRequest = 150,
                },
                0,
                GridGuests.RowDefinitions.Count - 1);

            // Add a new row for the next guest's label
            GridGuests.AddRowDefinition(new RowDefinition { Height = GridLength.Auto });
        }
    }
}
