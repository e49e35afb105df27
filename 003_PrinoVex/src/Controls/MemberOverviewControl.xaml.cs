/*
 * Displays one member in a MAUI view: a status text and colour, a busy indicator and a grid of the
 * member's introducees loaded from the database. Setting MemberData drives everything: it queues a
 * reload of the introducee grid, rebuilds Status and MemberStatusColor from S_Lid and the current
 * Attendance, and copies the engine's user-tag flag. Changing Attendance redoes only the status
 * and colour, and only once MemberData is set. The busy indicator properties are forwarded
 * straight to BusyIndicatorCtrl. ImageFoto_Clicked raises OnClicked with the current member.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.Controls;

public partial class MemberOverviewControl : ContentView, SignedInMembersInterface
{
    #region Properties
    /// <summary>
    /// Its change callback does nothing; UpdateUserTags assigns it from App.Engine.ShowUserTags
    /// each time MemberData changes.
    /// </summary>
    public static readonly BindableProperty UserTagDataIsVisibleProperty = BindableProperty.Create(
        nameof(UserTagDataIsVisible),
        typeof(bool),
        typeof(MemberOverviewControl),
        default(bool),
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: UserTagDataIsVisiblePropertyChanged);

    /// <summary>
    /// The change callback copies this text into BusyIndicatorCtrl.Title.
    /// </summary>
    public static readonly BindableProperty BusyIndicatorTitleProperty = BindableProperty.Create(
        nameof(BusyIndicatorTitle),
        typeof(string),
        typeof(MemberOverviewControl),
        "",
        BindingMode.OneWay,
        propertyChanged: BusyIndicatorTitlePropertyChanged);

    /// <summary>
    /// The change callback copies this flag into BusyIndicatorCtrl.IsRunning.
    /// </summary>
    public static readonly BindableProperty BusyIndicatorIsBusyProperty = BindableProperty.Create(
        nameof(BusyIndicatorIsBusy),
        typeof(bool),
        typeof(MemberOverviewControl),
        false,
        BindingMode.OneWay,
        propertyChanged: BusyIndicatorIsBusyPropertyChanged);

    /// <summary>
    /// Every change to this property refreshes the guests, status, colour and user-tag visibility.
    /// </summary>
    public static readonly BindableProperty MemberDataProperty = BindableProperty.Create(
            "MemberData",
            typeof(MemberData),
            typeof(MemberOverviewControl),
            default(MemberData),
            BindingMode.OneWay,
            propertyChanged: MemberDataPropertyChanged);

    /// <summary>
    /// Supplies the Discipline used by UpdateStatus and UpdateColors; null means the status shows
    /// S_Lid alone in dark gray.
    /// </summary>
    public static readonly BindableProperty AttendanceProperty = BindableProperty.Create(
        "Attendance", typeof(Attendance),
        typeof(MemberOverviewControl),
        default(Attendance),
        BindingMode.OneWay,
        propertyChanged: AttendancePropertyChanged);

    public static readonly BindableProperty WalletProperty = BindableProperty.Create(
        "Wallet",
        typeof(Wallet),
        typeof(MemberOverviewControl),
        default(Wallet),
        BindingMode.OneWay,
        propertyChanged: WalletPropertyChanged);

    /// <summary>
    /// LoadGridGuests sets this to 150 per introducee, so three introducees give 450; its callback
    /// does nothing.
    /// </summary>
    public static readonly BindableProperty GridHeightGuestsProperty = BindableProperty.Create(
        "GridHeightGuests",
        typeof(int),
        typeof(MemberOverviewControl),
        default(int),
        BindingMode.OneWay,
        propertyChanged: GridHeightGuestsPropertyChanged);

    /// <summary>
    /// Defaults to dark gray, the same colour UpdateColors picks when there is no discipline.
    /// </summary>
    public static readonly BindableProperty MemberStatusColorProperty = BindableProperty.Create(
        "MemberStatusColor",
        typeof(Color),
        typeof(MemberOverviewControl),
        Colors.DarkGray,
        BindingMode.OneWay,
        propertyChanged: MemberStatusColorPropertyChanged);

    public static readonly BindableProperty StatusProperty = BindableProperty.Create(
        "Status",
        typeof(string),
        typeof(MemberOverviewControl),
        default(string),
        BindingMode.OneWay,
        propertyChanged: StatusPropertyChanged);
    #endregion

    public bool BusyIndicatorIsBusy
    {
        get => (bool)GetValue(BusyIndicatorIsBusyProperty);
        set => SetValue(BusyIndicatorIsBusyProperty, value);
    }

    public MemberData GetMemberData() => MemberData;

    public MemberData? MemberData
    {
        get => (MemberData?)GetValue(MemberDataProperty);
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

    public int GridHeightGuests
    {
        get => (int)GetValue(GridHeightGuestsProperty);
        set => SetValue(GridHeightGuestsProperty, value);
    }
    
    public Color MemberStatusColor
    {
        get => (Color)GetValue(MemberStatusColorProperty);
        set => SetValue(MemberStatusColorProperty, value);
    }

    public string? Status
    {
        get => (string?)GetValue(StatusProperty);
        set => SetValue(StatusProperty, value);
    }

    public bool UserTagDataIsVisible
    {
        get => (bool)GetValue(UserTagDataIsVisibleProperty);
        set => SetValue(UserTagDataIsVisibleProperty, value);
    }

    public string BusyIndicatorTitle
    {
        get => (string)GetValue(BusyIndicatorTitleProperty);
        set => SetValue(BusyIndicatorTitleProperty, value);
    }
    #region Delegates
    /// <summary>
    /// Subscribers receive the control that was clicked together with its current member data.
    /// </summary>
    public delegate void OnClickedHandler(MemberOverviewControl source, MemberData memberData);

    public event OnClickedHandler? OnClicked;
    #endregion

    #region Constructor(s)
    public MemberOverviewControl()
	{
		InitializeComponent();
	}
    #endregion
    #region Property Changed
    private static void UserTagDataIsVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    private static void BusyIndicatorTitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is MemberOverviewControl control)
        {
            // A null title is shown as an empty string.
            control.BusyIndicatorCtrl.Title = newValue as string ?? string.Empty;
        }
    }

    private static void BusyIndicatorIsBusyPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is MemberOverviewControl control)
        {
            control.BusyIndicatorCtrl.IsRunning = (bool)newValue;
        }
    }

    private static void MemberDataPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // The cast holds because this callback is registered only on this control's own property.
        var control = (MemberOverviewControl)bindable;

        // Status and colour depend on both MemberData and Attendance, so a change to either
        // refreshes them.
        control.UpdateGuests();
        // UpdateGuests only queues the grid load on the main thread, so status and colour are set
        // before the introducees appear.
        control.UpdateStatus();
        control.UpdateColors();
        control.UpdateUserTags();
    }

    private static void AttendancePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (MemberOverviewControl)bindable;

        // UpdateStatus dereferences MemberData unconditionally; an Attendance set before
        // MemberData is picked up when MemberData later changes.
        if (control.MemberData is null)
        {
            return;
        }

        control.UpdateStatus();
        control.UpdateColors();
    }

    /// <summary>
    /// Wallet, GridHeightGuests, MemberStatusColor and Status have change callbacks that do nothing
    /// in this control.
    /// </summary>
    private static void WalletPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    private static void GridHeightGuestsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    private static void MemberStatusColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    private static void StatusPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }
    #endregion
    #region Public Methods
    /// <summary>
    /// Resets the busy indicator, empties the member data and drops the attendance, in that order.
    /// </summary>
    public async Task Clear()
    {
        BusyIndicatorTitle = string.Empty;
        BusyIndicatorIsBusy = false;

        // The object is cleared in place and the property keeps the same reference, so
        // MemberDataPropertyChanged is not raised and the guest grid is not reloaded.
        await MemberData!.Clear();

        // If Attendance held a value, its callback runs and rewrites Status from the cleared
        // member data and resets the colour to dark gray.
        Attendance = null;
    }

    /// <summary>
    /// Runs the same introducee query as LoadGridGuests, with DateTime.MinValue as the date
    /// argument, and returns only the count.
    /// </summary>
    public async Task<int> GetIntroduceeCount()
    {
        return (await App.Engine.Database.GetIntroduceeRegister(MemberData, DateTime.MinValue)).Count;
    }
    #endregion
    #region Private Methods
    private void ImageFoto_Clicked(object? sender, EventArgs e)
    {
        OnClicked?.Invoke(this, MemberData!);
    }

    [SuppressMessage("Blocker Code Smell", "S7493:\"async\" methods should return \"Task\" instead of \"void\"", Justification = "<Pending>")]
    private async void LoadGridGuests()
    {
        // Children and definitions are cleared first so a reload for another member does not
        // append to the previous rows.
        GridGuests.Clear();
        GridGuests.RowDefinitions.Clear();
        GridGuests.ColumnDefinitions.Clear();

        // Load Introducees
        //
        List<IntroduceeRegister> itl = await App.Engine.Database.GetIntroduceeRegister(MemberData, DateTime.MinValue);

        // if there are no Introducees, hide the grid and return
        //
        if (itl.Count is 0)
        {
            GridGuests.IsVisible = false;
            return;
        }

        // Resize GridGuests to fit
        //
        GridHeightGuests = 150 * itl.Count();

        GridGuests.IsVisible = true;
        // One auto-sized column and one starting row; each introducee then uses two rows, so two
        // introducees give rows 0 to 3 plus a trailing empty row 4.
        GridGuests.AddColumnDefinition(new ColumnDefinition() { Width = GridLength.Auto });
        GridGuests.AddRowDefinition(new RowDefinition() { Height = GridLength.Auto });

        // add introducee rows
        //
        foreach (IntroduceeRegister item in itl)
        {
            // The line break puts the introducee's first name and surname on the label's second
            // line.
            var text1 = "Introducee:\r\n";

            text1 += item.FirstName + " " + item.SurName;

            // The label goes in the last defined row, the photo in the row added after it, and a
            // further row is then added for the next guest.
            GridGuests.Add(
                new Label() { Text = text1 }, 
                0, 
                GridGuests.RowDefinitions.Count - 1);

            GridGuests.AddRowDefinition(
                new RowDefinition() { 
                    Height = GridLength.Auto });

            // The photo is decoded from the base64 text in PhotoID and capped at 100 by 150.
            GridGuests.Add(
                new ImageButton()
                {
                    Source = Helpers.ConversionHelper.ConvertBase64ToImage(item.PhotoID),
                    BackgroundColor = Colors.LightGray,
                    Aspect = Aspect.AspectFill,
                    Opacity = 1,
                    CornerRadius = 0,
                    MaximumWidthRequest = 100,
                    MaximumHeightRequest = 150
                },
                0,
                GridGuests.RowDefinitions.Count - 1);

            // This row receives the next introducee's label, or stays empty after the last one.
            GridGuests.AddRowDefinition(
                new RowDefinition() { 
                    Height = GridLength.Auto });
        }
    }
    #endregion
    #region Internal Methods
    internal void UpdateUserTags()
    {
        // The flag is read only at this moment, so a later change to ShowUserTags shows only after
        // the next MemberData change.
        UserTagDataIsVisible = App.Engine.ShowUserTags;
    }

    internal void UpdateGuests()
    {
        // LoadGridGuests changes the grid's children and awaits the database, so it is started on
        // the main thread.
        MainThread.BeginInvokeOnMainThread(LoadGridGuests);
    }

    internal void UpdateStatus()
    {
        // Without attendance Status is just S_Lid; with it, a Discipline "A" and S_Lid "gastlid"
        // give "A(gastlid)".
        if (Attendance is null)
        {
            Status = MemberData!.S_Lid;
            return;
        }

        Status = $"{Attendance.Discipline}({MemberData!.S_Lid})";
    }

    internal void UpdateColors()
    {
        // A null Attendance or a null, empty or whitespace Discipline gives dark gray whatever
        // S_Lid holds.
        if(string.IsNullOrWhiteSpace(Attendance?.Discipline))
        {
            MemberStatusColor = Colors.DarkGray;
            return;
        }

        // Matching is exact and case-sensitive; a null S_Lid matches no case and falls to the
        // default branch.
        switch (MemberData!.S_Lid)
        {
            case "aspirant":
                MemberStatusColor = Colors.DarkGray;
                break;
            case "gastlid":
                MemberStatusColor = Color.FromRgb(30, 96, 145);
                break;
            case "inschrijf":
                MemberStatusColor = Color.FromRgb(129, 140, 148);
                break;
            case "hoofdlid":
                MemberStatusColor = Color.FromRgb(67, 101, 90);
                break;
            // An empty S_Lid is shown red when a discipline is present.
            case "":
                MemberStatusColor = Colors.Red;
                break;
            default:
                // Any other S_Lid value stops an attached debugger here, then is shown yellow.
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                MemberStatusColor = Colors.Yellow;
                break;
        }
    }
    #endregion
}
