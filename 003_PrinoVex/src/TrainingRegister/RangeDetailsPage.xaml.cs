/*
 * Walks the user through booking a range session one step at a time, filling in a RangeBooking
 * held by the view model: range type, caliber, time slot, discipline, number of rounds and lane
 * number. A position value records the current step. Child-control events and the Next button
 * update the booking, set that position and call MoveNext, which dispatches to a Show method. Each
 * Show method first calls HideAll and then reveals only the controls for its step. The lane step
 * loads gun cage reservations from the local training repository and builds the lane list.
 * RangeDetailsCompleted is raised with the booking when a lane number arrives or when the time
 * control reports the range closed; the first step is started from the constructor on a
 * thread-pool task.
 */
using Azure;
using PrinoVex.Controls;
using PrinoVex.Models;
using PrinoVex.Repositories;
using PrinoVex.TrainingRegister.Controls;
using PrinoVex.TrainingRegisterViewModels;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.TrainingRegister;

public partial class RangeDetailsPage : ContentPage
{
    /// <summary>
    /// Used only null-conditionally in the time-range parser, so a parse failure is logged only
    /// when an instance is present.
    /// </summary>
    private readonly Microsoft.Extensions.Logging.ILogger<RangeDetailsPage> _log;
    /// <summary>
    /// Steps in rising numeric order, from start (0) to range_number_selected (12).
    /// ButtonNext_Clicked advances by incrementing this value, so inserting or reordering members
    /// changes where Next leads.
    /// </summary>
    public enum EnumRangeDetailsPagePosition
    {
        start,
        range_selection,
        range_selected,
        time_selection,
        time_selected,
        caliber_selection,
        caliber_selected,
        discipline_selection,
        discipline_selected,
        amount_selection,
        amount_selected,
        range_number_selection,
        /// <summary>
        /// Highest value, 12. SetWindowByPosition builds image names only for values below 13, so a
        /// member added after this one would leave RangeMap empty.
        /// </summary>
        range_number_selected,

    }
    /// <summary>
    /// Raised with the view model's booking both when the final step completes and when the time
    /// control reports the range closed.
    /// </summary>
    public delegate void RangeDetailsCompletedHandler(PrinoVex.Models.RangeBooking rangeBooking);
    public delegate void SignOutHandler();
    /// <summary>
    /// Current step. It is written by the step handlers and by RangeSelection, ShowTimeSelection,
    /// ShowAmountSelection, ShowDiscipline and ShowRangeNumber, and read by MoveNext and the Next
    /// button.
    /// </summary>
    EnumRangeDetailsPagePosition _ePos; 
    /// <summary>
    /// Holds the booking being built and the visibility flags that the controls bind to; every step
    /// method reads and writes it.
    /// </summary>
    private readonly RangeDetailsPageViewModel _PageViewModel;
    /// <summary>
    /// Constructor of RangeDetailsPage class
    /// </summary>
    public RangeDetailsPage(PrinoVex.Models.RangeBooking rangeBooking, Models.MemberData mem)
    {
        InitializeComponent();
        _PageViewModel = new RangeDetailsPageViewModel(rangeBooking, mem);
        BindingContext = _PageViewModel;
        // The member overview control gets its own sub view model instead of inheriting the page's
        // binding context.
        MemberOverviewCtrl.BindingContext = _PageViewModel.MemberOverviewControlViewModel;
        // Starting here makes the first MoveNext show the range-type buttons.
        _ePos = EnumRangeDetailsPagePosition.range_selection;
        // A handgun caliber choice leads on to time selection, while a rifle caliber choice,
        // below, goes straight to discipline selection.
        HandgunCaliberSelectionCtrl.OnCaliberSelected += (source, caliber, caliberType) => HandgunRangeUsageCtrl_Completed(caliber, caliberType);
        RifleCaliberSelectionCtrl.CaliberSelected += (source, caliber, caliberType) => RifleRangeUsageCtrl_Completed(caliber, caliberType);
        // The lambda calls whichever RangeTimeCtrl_Completed overload matches the type of the
        // event's time-slot argument.
        RangeTimeCtrl.OnTimeSelected += (source, timeSlot) => RangeTimeCtrl_Completed(timeSlot);
        // Closing the range completes the page at once with the booking as it stands, whatever
        // step is active.
        RangeTimeCtrl.RangeClosed += (source, e) => RangeDetailsCompleted?.Invoke(_PageViewModel.RangeBooking);
        // All four discipline controls feed one handler, which records the discipline and moves on
        // to amount selection.
        SmallHandgunDisciplineCtrl.DisciplineSelected += (source, discipline) => DisciplineControle_Completed(discipline);
        LargeHandgunDisciplineCtrl.OnDisciplineSelected += (source, discipline) => DisciplineControle_Completed(discipline);
        SmallRifleDisciplineCtrl.DisciplineSelected += (source, discipline) => DisciplineControle_Completed(discipline);
        LargeRifleDisciplineCtrl.SelectedDisciplineHandler += (source, discipline) => DisciplineControle_Completed(discipline);
        // A lane picked in either usage control only stores the number; it neither changes the
        // step nor calls MoveNext.
        HandgunRangeUsageCtrl.HandgunRangeSelected += (source, rangeNumber) => _PageViewModel.RangeBooking.RangeNumber = rangeNumber;
        RifleRangeUsageCtrl.HandlerRiffleRangeSelected += (source, rangeNumber) => _PageViewModel.RangeBooking.RangeNumber = rangeNumber;
        // Runs on a thread-pool thread.
        Task.Run(MoveNext);
    }
    /// <summary>
    /// Event sign out handler
    /// </summary>
    public event SignOutHandler? SignOut;
    /// <summary>
    /// Event request completed handler
    /// </summary>
    public event RangeDetailsCompletedHandler? RangeDetailsCompleted;
    /// <summary>
    /// Moves on to the next fase based upon current window position
    /// </summary>
    public void MoveNext()
    {
        // Exceptions from any step are caught and discarded, so a failing Show method leaves the
        // page in whatever state it had reached and skips the leaving trace.
        try
        {
            Console.WriteLine("Entered MoveNext2 " + _ePos.ToString());
            // The Next button increments the position before calling here. For example,
            // time_selection (3) becomes time_selected (4), which opens discipline selection.
            switch(_ePos)
            {
                case EnumRangeDetailsPagePosition.range_selection:
                    RangeSelection();
                    break;
                case EnumRangeDetailsPagePosition.range_selected:
                    Console.WriteLine("Entered CASE EnumRangeDetailsPagePosition.range_selected " + _PageViewModel.RangeBooking.RangeType.ToString());
                    // check if we have a hangun or rifle range we need to select a caliber
                    switch (_PageViewModel.RangeBooking.RangeType)
                    {
                        case PrinoVex.Models.EnumRangeType.Handgun:
                            Console.WriteLine("Entered case PrinoVex.Models.EnumRangeType.Handgun: " + _PageViewModel.RangeBooking.RangeType.ToString());
                            ShowCaliberSelection();
                            break;
                        case PrinoVex.Models.EnumRangeType.Rifle:
                        case PrinoVex.Models.EnumRangeType.RifleAndHandGun:
                            Console.WriteLine("Entered case PrinoVex.Models.EnumRangeType.Rifle:: " + _PageViewModel.RangeBooking.RangeType.ToString());
                            ShowCaliberSelection();
                            break;
                        // A coffee visit skips caliber and discipline and goes straight to the
                        // time slot.
                        case PrinoVex.Models.EnumRangeType.JustForCoffee:
                            Console.WriteLine("Entered break;: " + _PageViewModel.RangeBooking.RangeType.ToString());
                            ShowTimeSelection();
                            break;
                        default:
                            break;
                    }
                    break;
                case EnumRangeDetailsPagePosition.time_selection:
                    ShowTimeSelection();
                    break;
                case EnumRangeDetailsPagePosition.time_selected:
                    Console.WriteLine("Entered EnumRangeDetailsPagePosition time_selected:: " + _PageViewModel.RangeBooking.RangeType.ToString());
                    ShowDiscipline();
                    break;
                case EnumRangeDetailsPagePosition.caliber_selection:
                    Console.WriteLine("Entered EnumRangeDetailsPagePosition caliber_selection:: " + _PageViewModel.RangeBooking.RangeType.ToString());
                    ShowCaliberSelection();
                    break;
                // After a caliber is chosen this way, the flow jumps to lane selection.
                case EnumRangeDetailsPagePosition.caliber_selected:
                    Console.WriteLine("Entered EnumRangeDetailsPagePosition caliber_selected:: " + _PageViewModel.RangeBooking.RangeType.ToString());
                    ShowRangeNumber();
                    break;
                // For this position MoveNext shows caliber selection again, whereas
                // SetWindowByPosition shows discipline selection.
                case EnumRangeDetailsPagePosition.discipline_selection:
                    Console.WriteLine("Entered EnumRangeDetailsPagePosition discipline_selection:: " + _PageViewModel.RangeBooking.RangeType.ToString());
                    ShowCaliberSelection();
                    break;
                case EnumRangeDetailsPagePosition.discipline_selected:
                    Console.WriteLine("Entered EnumRangeDetailsPagePosition discipline_selected:: " + _PageViewModel.RangeBooking.RangeType.ToString());
                    ShowAmountSelection();
                    break;
                // Both amount positions open lane selection. ShowRangeNumber returns a Task that
                // is not awaited here, so MoveNext returns before the lane list is built.
                case EnumRangeDetailsPagePosition.amount_selection:
                    Console.WriteLine("Entered EnumRangeDetailsPagePosition amount_selection:: " + _PageViewModel.RangeBooking.RangeType.ToString());
                    ShowRangeNumber();
                    break;
                case EnumRangeDetailsPagePosition.amount_selected:
                    Console.WriteLine("Entered EnumRangeDetailsPagePosition amount_selected:: " + _PageViewModel.RangeBooking.RangeType.ToString());
                    ShowRangeNumber();
                    break;
                case EnumRangeDetailsPagePosition.range_number_selection:
                    Console.WriteLine("Entered EnumRangeDetailsPagePosition range_number_selection:: " + _PageViewModel.RangeBooking.RangeType.ToString());
                    ShowRangeSelection();
                    break;
                // Final step: the summary goes only to debug output, and then the completion event
                // carries the booking out.
                case EnumRangeDetailsPagePosition.range_number_selected:
                    // Placeholder {5} is the line break. Date and Start both format
                    // RangeStartTime, and "hh ... tt" gives a 12-hour clock with an AM/PM
                    // designator.
                    string? sSomeText = string.Format("Member: {0}{5}Range: {1}{5}Date: {2}{5}Start: {3}{5}End: {4}"
                        , this._PageViewModel.RangeBooking.MemberName, this._PageViewModel.RangeBooking.RangeTypeDescription
                        , this._PageViewModel.RangeBooking.RangeStartTime.ToString("dd-MM-yyyy hh:mm:ss tt")
                        , this._PageViewModel.RangeBooking.RangeStartTime.ToString("dd-MM-yyyy hh:mm:ss tt")
                        , this._PageViewModel.RangeBooking.RangeEndTime.ToString("dd-MM-yyyy hh:mm:ss tt")
                        , Environment.NewLine);
                    System.Diagnostics.Debug.WriteLine(sSomeText);
                    RangeDetailsCompleted?.Invoke(this._PageViewModel.RangeBooking);
                    break;
            }
            Console.WriteLine("Leaving MoveNext2 " + _ePos.ToString());
        }
        catch (Exception ex)
        {

        }
    }
    /// <summary>
    /// Method to set all controls to hidden state on the form
    /// </summary>
    private void HideAll()
    {
        // Every Show method calls this first, so only the flags set after the call decide what is
        // visible.
        _PageViewModel.LargeHandgunDisciplineControleIsVisible = false;
        _PageViewModel.SmallHandgunDisciplineControleIsVisible = false;
        _PageViewModel.LargeRifleDisciplineControleIsVisible = false;
        _PageViewModel.SmallRifleDisciplineControleIsVisible = false;
        _PageViewModel.AmountOfRoundsControlIsVisible = false;
        _PageViewModel.RifleRangeUsageControlIsVisible = false;
        _PageViewModel.HandgunRangeUsageControlIsVisible = false;
        _PageViewModel.HandgunCaliberSelectionControlIsVisible = false;
        _PageViewModel.RifleCaliberSelectionControlIsVisible = false;
        _PageViewModel.GridRangeSelectionIsVisible = false;
        _PageViewModel.ButtonNextIsVisible = false;
        _PageViewModel.ButtonBackIsVisible = false;
        _PageViewModel.RangeTimeControlIsVisible = false;
        // Clearing RangeMap matters because ShowTimeSelection reads it right after calling
        // HideAll.
        _PageViewModel.RangeMap = string.Empty;
        this._PageViewModel.ShowTimeSelector = false;
        this._PageViewModel.ShowRangeSelector = false;
    }
    /// <summary>
    /// Method to set the caliber and caliber type of the booking
    /// </summary>
    private void SetCaliber(string strCaliber, PrinoVex.Models.EnumCaliberType caliberType)
    {
        // Caliber and type are stored together because ShowDiscipline chooses its control from
        // CaliberType combined with RangeType.
        this._PageViewModel.RangeBooking.Caliber = strCaliber;
        this._PageViewModel.RangeBooking.CaliberType = caliberType;
    }
    /// <summary>
    /// Method to handle next button click
    /// </summary>
    private void ButtonNext_Clicked(object? sender, EventArgs e)
    {
        // Incrementing relies on the enum order. From range_number_selected (12) the value becomes
        // 13, which no MoveNext case matches, so nothing happens.
        _ePos++;
        this.MoveNext();
    }
    /// <summary>
    /// Method to handel range button clicked
    /// </summary>
    private void ButtonRanges_Clicked(object? sender, EventArgs e)
    {
        // Stays NoneSelected when the sender matches none of the buttons. Cancel maps to
        // Undefined, which later makes ShowAmountSelection show no amount control.
        PrinoVex.Models.EnumRangeType enumRangeType = PrinoVex.Models.EnumRangeType.NoneSelected;
        if (ReferenceEquals(sender, this.ButtonHandGunRange))
            enumRangeType = PrinoVex.Models.EnumRangeType.Handgun;
        else
            if (ReferenceEquals(sender, this.ButtonRifleRange))
            enumRangeType = PrinoVex.Models.EnumRangeType.Rifle;
        else
                if (ReferenceEquals(sender, this.ButtonRifleRangeHandGun))
            enumRangeType = PrinoVex.Models.EnumRangeType.RifleAndHandGun;
        else
                    if (ReferenceEquals(sender, this.ButtonJustForCoffe))
            enumRangeType = PrinoVex.Models.EnumRangeType.JustForCoffee;
        else
            if (ReferenceEquals(sender, this.ButtonCancel))
            enumRangeType = PrinoVex.Models.EnumRangeType.Undefined;
        this.SetRangeType(enumRangeType);
    }
    /// <summary>
    /// Method to handle Handgun range Usage selection Completed
    /// </summary>
    private void HandgunRangeUsageCtrl_Completed(string strCaliber, PrinoVex.Models.EnumCaliberType caliberType)
    {
        this.SetCaliber(strCaliber, caliberType);
        // Handgun path: after the caliber comes the time slot.
        _ePos = EnumRangeDetailsPagePosition.time_selection;
        MoveNext();
    }
    /// <summary>
    /// Method to handle Rifle range Usage selection Completed
    /// </summary>
    private void RifleRangeUsageCtrl_Completed(string strCaliber, PrinoVex.Models.EnumCaliberType caliberType)
    {
        this.SetCaliber(strCaliber, caliberType);
        // MoveNext is not called here. ShowDiscipline overwrites this position with
        // discipline_selection straight away.
        _ePos = EnumRangeDetailsPagePosition.range_selected;
        ShowDiscipline();
    }
    /// <summary>
    /// Method to determine the form content (position) based upon active window part
    /// </summary>
    private void SetWindowByPosition()
    {
        string? newValue = string.Empty;
        System.Diagnostics.Debug.WriteLine("SetWindowByPosition " + _ePos.ToString());

        try
        {
            // Only the five "_selection" positions show a control here; any other position just
            // updates the map image.
            switch (_ePos)
            {
                case EnumRangeDetailsPagePosition.time_selection:
                    ShowTimeSelection();
                    break;
                case EnumRangeDetailsPagePosition.caliber_selection:
                    ShowCaliberSelection();
                    break;
                case EnumRangeDetailsPagePosition.discipline_selection:
                    ShowDiscipline();
                    break;
                case EnumRangeDetailsPagePosition.amount_selection:
                    ShowAmountSelection();
                    break;
                case EnumRangeDetailsPagePosition.range_number_selection:
                    ShowRangeNumber();
                    break;
            }
            // The "000" format pads to three digits. For example, time_selection (3) gives
            // "EnumRangeDetailsPagePosition.Position_003.png".
            int value = (int)this._ePos;
            // Every defined member is below 13. Any other value leaves newValue empty, which
            // clears the map.
            if (value < 13)
                newValue = $"EnumRangeDetailsPagePosition.Position_{value:000}.png";
            this._PageViewModel.RangeMap = newValue;
        }
        catch (Exception ex)
        {
            // Failures are written only to debug output; the page state stays as it was when the
            // exception occurred.
            System.Diagnostics.Debug.WriteLine("SetWindowByPosition EXCEPTION\r\n" + ex.Message);
        }
    }
    /// <summary>
    /// Method to update the database with the selected and valid range datat object
    /// </summary>
    private async void FileUsageUpdate(PrinoVex.Models.RangeBooking rangeBooking)
    {
        try
        {
            // The method is async void, so a caller cannot await the save. Any exception it throws
            // is caught and discarded, so no caller learns that it failed.
            await PrinoVex.Repositories.LocalTrainingRepository.SaveBookingRequest(rangeBooking);
        }
        catch (Exception ex)
        {

        }
    }
    /// <summary>
    /// Method to set the amount of rounds to fire
    /// </summary>
    private void AmountOfRoundsCtrl_Completed(int iValue)
    {
        // Setting amount_selected before MoveNext leads on to lane selection.
        _PageViewModel.RangeBooking.AmountOfRounds = iValue;
        _ePos = EnumRangeDetailsPagePosition.amount_selected;
        MoveNext();
    }
    /// <summary>
    /// Method set the RangeNumbers and starts the next step
    /// </summary>
    private void RangeTimeCtrl_Completed(int iRangeNumber)
    {
        // The lane number is the last input. range_number_selected makes MoveNext build the
        // summary and raise RangeDetailsCompleted.
        _PageViewModel.RangeBooking.RangeNumber = iRangeNumber;
        _ePos = EnumRangeDetailsPagePosition.range_number_selected;
        MoveNext();
    }
    /// <summary>
    /// Method to set the trainingDiscipline text to the view model datat object
    /// </summary>
    private void DisciplineControle_Completed(string strDiscipline)
    {
        _PageViewModel.RangeBooking.Discipline = strDiscipline;
        // discipline_selected makes MoveNext open the amount step.
        _ePos = EnumRangeDetailsPagePosition.discipline_selected;
        MoveNext();
    }
    /// <summary>
    /// Method to set the starting and ending times of the selected time range to the view model datat object
    /// </summary>
    private void RangeTimeCtrl_Completed(string strTimeRange)
    {
        // The position is set before parsing, so even a rejected time range still leads on to
        // discipline selection.
        _ePos = EnumRangeDetailsPagePosition.time_selected;
        // Expects "start-end". For example, "09:00-10:30" splits into two parts, each parsed as a
        // time on today's date. Input with one part, or with an extra hyphen, leaves both times at
        // default(DateTime).
        string[] strings = strTimeRange.Split('-');
        DateTime dStart = default;
        DateTime dEnd = default;
        if (strings.Length == 2)
        {
            try
            {
                dStart = DateTime.Parse(strings[0]);
                dEnd = DateTime.Parse(strings[1]);
            }
            catch (Exception ex)
            {
                // When only the end fails to parse, the start keeps its parsed value and the end
                // stays at default.
                _log?.LogError(ex, "Invalid time range {TimeRange}", strTimeRange);
            }
        }
        _PageViewModel.RangeBooking.RangeStartTime = dStart;
        _PageViewModel.RangeBooking.RangeEndTime = dEnd;
        MoveNext();
    }
    /// <summary>
    /// Method to show the first window with buttons to select the type of training requested
    /// <para>The View Model datat object <see cref="Models.RangeBooking.RangeType"/> is set to the selected type of training.</para>
    /// </summary>
    public void RangeSelection()
    {
        System.Diagnostics.Debug.WriteLine("Entered RangeSelection " + _ePos.ToString());
        HideAll();
        _PageViewModel.GridRangeSelectionIsVisible = true;
        // While RangeType is still NoneSelected, only the type buttons are offered and Next stays
        // hidden.
        _PageViewModel.ButtonNextIsVisible = _PageViewModel.RangeBooking.RangeType != PrinoVex.Models.EnumRangeType.NoneSelected;
        _ePos = EnumRangeDetailsPagePosition.range_selection;
    }
    /// <summary>
    /// Method to show the time selection controle on the form, starts with trainingnumber.
    /// <para>Based upon choices during the process, specific trainingnumbers might not be visible or even selectable.</para>
    /// </summary>
    public void ShowTimeSelection()
    {
        _PageViewModel.ShowTimeSelector = true;
        this.HideAll();
        this._PageViewModel.ButtonBackIsVisible = true;
        this._PageViewModel.RangeTimeControlIsVisible = true;
        // RangeMap is read as "start-end". With no hyphen in it, the end string is empty.
        string[] strings = _PageViewModel.RangeMap.Split('-');
        string? vsStartTime = strings[0];
        string? vsEndTime = strings.Length > 1 ? strings[1] : string.Empty;
        _ePos = EnumRangeDetailsPagePosition.time_selection;
        DateTime vDateTime;
        DateTime nextVDateTime;
        try
        {
            vDateTime = DateTime.Parse(vsStartTime);
            nextVDateTime = DateTime.Parse(vsEndTime);
        }
        catch (Exception ex)
        {
            // The fallback slot is today from 09:00 for 90 minutes, ending at 10:30.
            vDateTime = DateTime.Now.Date.AddHours(9);
            nextVDateTime = vDateTime.AddMinutes(90);
        }
        this._PageViewModel.RangeBooking.RangeStartTime = vDateTime;
        this._PageViewModel.RangeBooking.RangeEndTime = nextVDateTime;
    }
    /// <summary>
    /// Method to show the amount to select controle on the form
    /// <para>Set's the viewmodel datat "AmountOfRounds" property</para>
    /// </summary>
    public void ShowAmountSelection()
    {
        // With this position, a Next press reaches amount_selected (10) and opens lane selection.
        this._ePos = EnumRangeDetailsPagePosition.amount_selection;
        this.HideAll();
        this._PageViewModel.ShowRangeSelector = false;
        // For Undefined (the Cancel button) nothing beyond HideAll's state is shown.
        if (this._PageViewModel.RangeBooking.RangeType != PrinoVex.Models.EnumRangeType.Undefined)
        {
            // A new handler is attached on every call that reaches this branch, and nothing in
            // this class detaches it.
            AmountOfRoundsCtrl.AmountOfRounds += (source, amount) => this.AmountOfRoundsCtrl_Completed(amount);
            this._PageViewModel.AmountOfRoundsControlIsVisible = true;
            this._PageViewModel.ButtonBackIsVisible = true;
            // The booking window shown on this step is copied from the time control's RangeStart
            // and RangeEnd.
            this._PageViewModel.BookingStart = this.RangeTimeCtrl.RangeStart;
            this._PageViewModel.BookingEnd = this.RangeTimeCtrl.RangeEnd;
            ButtonBack.IsVisible = true;
        }
    }
    /// <summary>
    /// Method to show the training discipline selection controle on the form
    /// <para>Set's the viewmodel datat "Discipline" property</para>
    /// </summary>
    public void ShowDiscipline()
    {
        // From this position, Next reaches discipline_selected and opens the amount step.
        this._ePos = EnumRangeDetailsPagePosition.discipline_selection;
        this.HideAll();
        this._PageViewModel.ButtonBackIsVisible = true;
        this._PageViewModel.ShowRangeSelector = false;
        // Only small_caliber and large_caliber are handled. Any other caliber type leaves just the
        // Back button visible.
        switch (this._PageViewModel.RangeBooking.CaliberType)
        {
            case PrinoVex.Models.EnumCaliberType.small_caliber:
                switch (this._PageViewModel.RangeBooking.RangeType)
                {
                    case PrinoVex.Models.EnumRangeType.Handgun:
                        this._PageViewModel.SmallHandgunDisciplineControleIsVisible = true;
                        this._PageViewModel.LargeHandgunDisciplineControleIsVisible = false;
                        this._PageViewModel.SmallRifleDisciplineControleIsVisible = false;
                        this._PageViewModel.LargeRifleDisciplineControleIsVisible = false;
                        break;
                    case PrinoVex.Models.EnumRangeType.Rifle:
                        this._PageViewModel.SmallRifleDisciplineControleIsVisible = true;
                        this._PageViewModel.LargeRifleDisciplineControleIsVisible = false;
                        this._PageViewModel.LargeHandgunDisciplineControleIsVisible = false;
                        this._PageViewModel.SmallHandgunDisciplineControleIsVisible = false;
                        break;
                    // RifleAndHandGun and all other range types have no discipline control here,
                    // so they go straight to amount selection.
                    default:
                        this._ePos = EnumRangeDetailsPagePosition.amount_selection;
                        this.ShowAmountSelection();
                        break;
                }
                break;
            case PrinoVex.Models.EnumCaliberType.large_caliber:
                switch (this._PageViewModel.RangeBooking.RangeType)
                {
                    case PrinoVex.Models.EnumRangeType.Handgun:
                        this._PageViewModel.LargeHandgunDisciplineControleIsVisible = true;
                        this._PageViewModel.SmallHandgunDisciplineControleIsVisible = false;
                        this._PageViewModel.SmallRifleDisciplineControleIsVisible = false;
                        this._PageViewModel.LargeRifleDisciplineControleIsVisible = false;
                        break;
                    case PrinoVex.Models.EnumRangeType.Rifle:
                        this._PageViewModel.LargeRifleDisciplineControleIsVisible = true;
                        this._PageViewModel.SmallRifleDisciplineControleIsVisible = false;
                        this._PageViewModel.LargeHandgunDisciplineControleIsVisible = false;
                        this._PageViewModel.SmallHandgunDisciplineControleIsVisible = false;
                        break;
                    default:
                        this._ePos = EnumRangeDetailsPagePosition.amount_selection;
                        this.ShowAmountSelection();
                        break;
                }
                break;
        }

    }
    /// <summary>
    /// Method to show the trainingnumber selection control on the form, starts with trainingnumber.
    /// <para>Based upon choices during the process, specific trainingnumbers might not be visible or even selectable.</para>
    /// </summary>
    public async Task ShowRangeNumber()
    {
        // The lane-building work runs on a thread-pool task. The continuation runs after it
        // whether or not that work succeeded, because the inner exceptions are swallowed.
        await Task.Run(async () => 
        {
            _ePos = EnumRangeDetailsPagePosition.range_number_selection;
            HideAll();
            // The rifle usage control is shown for every range type except Handgun.
            _PageViewModel.HandgunRangeUsageControlIsVisible = _PageViewModel.RangeBooking.RangeType == PrinoVex.Models.EnumRangeType.Handgun;
            _PageViewModel.RifleRangeUsageControlIsVisible = !_PageViewModel.HandgunRangeUsageControlIsVisible;
            ButtonBack.IsVisible = true;
            List<RangeInfo> colRangeInfo = new List<RangeInfo>();
            try
            {
                IEnumerable<GunCageReservation> coGunCageReservation = await LocalTrainingRepository.GetGunCageReservationAsync();
                // iLow is the first lane number and iOffset the highest. Handgun covers lanes 1 to
                // 9. Rifle starts at 9 with iOffset 1, so it yields only lane 9. RifleAndHandGun
                // keeps iOffset 9 and covers lanes 1 to 9.
                int iLow = 1, iOffset = 9;
                switch (_PageViewModel.RangeBooking.RangeType)
                {
                    case PrinoVex.Models.EnumRangeType.Handgun:
                        iLow = 1;
                        _PageViewModel.RangeMapAdmin = "HandGunRange.png";
                        iOffset = 9;
                        break;
                    case PrinoVex.Models.EnumRangeType.Rifle:
                        iLow = 9;
                        iOffset = 1;
                        _PageViewModel.RangeMapAdmin = "Rifle.png";
                        break;
                    case PrinoVex.Models.EnumRangeType.RifleAndHandGun:
                        _PageViewModel.RangeMapAdmin = "RifleHandGunRange.png";
                        iLow = 1;
                        break;
                }
                // The list is published only when the repository returns at least one record. An
                // empty result leaves RangeInfoList and RangeNumberControlIsVisible unchanged.
                if (coGunCageReservation.Count() > 0)
                {
                    int Key = 1;
                    foreach (PrinoVex.Models.GunCageReservation oInfo in coGunCageReservation)
                    {
                        // Each reservation record adds its own block of lanes. Two records for
                        // Handgun yield 18 entries, with lanes 1 to 9 appearing twice.
                        RangeInfo rangeInfo = new RangeInfo { OutOfOrder = false, Available = true, RangeNumber = iLow };
                        if (_PageViewModel.RangeBooking.RangeType == PrinoVex.Models.EnumRangeType.RifleAndHandGun)
                        {
                            // MaxReservation becomes iOffset (9) only when the record's combined
                            // maximum lies between 1 and 9. Otherwise it keeps the RangeInfo
                            // default.
                            rangeInfo.MaxReservation = oInfo.RifleAndHandGunMaxReservation > 0 && oInfo.RifleAndHandGunMaxReservation <= iOffset
                                ? iOffset : rangeInfo.MaxReservation;
                            if (oInfo.RifleAndHandGunOutOfOrder) 
                                rangeInfo.OutOfOrder = true;
                        }
                        if (_PageViewModel.RangeBooking.RangeType != PrinoVex.Models.EnumRangeType.RifleAndHandGun)
                        {
                            switch (_PageViewModel.RangeBooking.RangeType)
                            {
                                case PrinoVex.Models.EnumRangeType.Handgun:
                                    // A record whose handgun maximum is 0 or less is skipped by
                                    // continue and contributes no lanes.
                                    if (oInfo.HandGunRangeMaxReservation <= 0)
                                        continue;
                                    // With iOffset 9, a maximum of 4 sets MaxReservation to 9,
                                    // while a maximum of 12 keeps the default.
                                    if (oInfo.HandGunRangeMaxReservation <= iOffset)
                                        rangeInfo.MaxReservation = iOffset;
                                    if (oInfo.HandGunRangeOutOfOrder)
                                        rangeInfo.OutOfOrder = true;
                                    rangeInfo.Hand = true;
                                    rangeInfo.Available = true;
                                    rangeInfo.RangeNumber = iLow;
                                    rangeInfo.Description = $"#{rangeInfo.RangeNumber} Hand";
                                    break;
                                case PrinoVex.Models.EnumRangeType.Rifle:
                                    if (oInfo.RifleRangeMaxReservation <= 0)
                                        continue;
                                    // For Rifle, iOffset is 1, so only a maximum of exactly 1 sets
                                    // MaxReservation to 1.
                                    if (oInfo.RifleRangeMaxReservation <= iOffset)
                                        rangeInfo.MaxReservation = iOffset;
                                    if (oInfo.RifleRangeOutOfOrder)
                                        rangeInfo.OutOfOrder = true;
                                    rangeInfo.Rifle = true;
                                    rangeInfo.RangeNumber = iLow;
                                    rangeInfo.Available = true;
                                    rangeInfo.Description = $"#{rangeInfo.RangeNumber} Riffle";
                                    break;
                            }
                        }
                        else
                        {
                            rangeInfo.Hand = true;
                            rangeInfo.Rifle = true;
                            rangeInfo.Available = true;
                            rangeInfo.RangeNumber = iLow;
                            rangeInfo.Description = $"#{rangeInfo.RangeNumber} Hand / riffel";
                        }
                        colRangeInfo.Add(rangeInfo);
                        // Filler lanes copy the first entry's flags. For Rifle the loop would
                        // start at 10, which is above iOffset 1, so no fillers are added.
                        for (int lane = rangeInfo.RangeNumber + 1; lane <= iOffset; lane++)
                        {
                            RangeInfo hlpRangeInfo = new RangeInfo();
                            hlpRangeInfo.RangeNumber = lane;
                            hlpRangeInfo.MaxReservation = rangeInfo.MaxReservation;
                            hlpRangeInfo.OutOfOrder = rangeInfo.OutOfOrder;
                            hlpRangeInfo.Hand = rangeInfo.Hand;
                            hlpRangeInfo.Rifle = rangeInfo.Rifle;
                            hlpRangeInfo.Available = true;
                            string strDescription = $"#{hlpRangeInfo.RangeNumber} Riffle";
                            // Fillers are labelled "Hand" when the block's first lane is 1 or 2,
                            // and "Riffle" otherwise. For example, a Handgun block starting at 1
                            // labels lanes 2 to 9 "Hand".
                            if (rangeInfo.RangeNumber > 0 && rangeInfo.RangeNumber < 3)
                                hlpRangeInfo.Description = $"#{hlpRangeInfo.RangeNumber} Hand";
                            else
                                hlpRangeInfo.Description = strDescription;
                            // For combined ranges this label replaces the one chosen above.
                            if (_PageViewModel.RangeBooking.RangeType == PrinoVex.Models.EnumRangeType.RifleAndHandGun)
                                hlpRangeInfo.Description = $"#{hlpRangeInfo.RangeNumber} Hand / riffel";
                            colRangeInfo.Add(hlpRangeInfo);
                        }
                    }
                    _PageViewModel.RangeInfoList = colRangeInfo;
                    _PageViewModel.RangeNumberControlIsVisible = true;
                    // A 250 ms pause before the continuation runs.
                    await Task.Delay(250);
                }
            }
            catch (Exception ex)
            {

            }
        }).ContinueWith((t) => 
        {
            // The value passed to SetRangeType is 9 for Handgun, 1 for Rifle or RifleAndHandGun,
            // and 9 for any other type.
            int i = 9;
            switch (_PageViewModel.RangeBooking.RangeType)
            {
                case PrinoVex.Models.EnumRangeType.Handgun:
                    i = 9;
                    break;
                case PrinoVex.Models.EnumRangeType.Rifle:
                    i = 1;
                    break;
                case PrinoVex.Models.EnumRangeType.RifleAndHandGun:
                    i = 1;
                    break;
            }
            // Each call adds another handler. A lane-number change goes to the
            // RangeTimeCtrl_Completed overload that matches its argument type, which for the
            // integer overload completes the page.
            RangeTimeCtrl.OnRangeNumberChanged += (source, rangeNumber) => RangeTimeCtrl_Completed(rangeNumber);
            RangeTimeCtrl.SetRangeType(_PageViewModel.RangeBooking.RangeType, i);
            // Next is hidden, so this step ends through a lane-number event rather than through
            // the Next button.
            ButtonNext.IsVisible = false;
        });
    }
}
