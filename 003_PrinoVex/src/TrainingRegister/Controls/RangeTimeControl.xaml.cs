/*
 * A grid that shows the rifle or handgun time-slot list for today's weekday and re-raises changes
 * from a bound RangeBooking as typed events. Setting RangeBooking moves a PropertyChanged handler
 * from the old booking to the new one, and that handler switches on the changed property's name. A
 * RangeType change hides all six slot lists and shows the one matching the range type and today's
 * Tuesday, Thursday or Saturday; on other days it raises RangeClosed instead. Other property
 * changes raise the matching event with the booking's current value, and time picks from any slot
 * list are forwarded through OnTimeSelected.
 */
using System.ComponentModel;
using PrinoVex.Models;

namespace PrinoVex.TrainingRegister.Controls;

public partial class RangeTimeControl : Grid
{
    /// <summary>
    /// Defaults to one-way binding, and each change of value runs RangeBookingPropertyChanged,
    /// which is the only place the booking subscription is moved.
    /// </summary>
    public static readonly BindableProperty RangeBookingProperty =
        BindableProperty.Create(
            nameof(RangeBooking),
            typeof(RangeBooking),
            typeof(RangeTimeControl),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: RangeBookingPropertyChanged);

    /// <summary>
    /// Holds the handler attached to the bound booking, or null when none is attached; it is kept
    /// in a field because a lambda can only be unsubscribed through the same delegate instance.
    /// </summary>
    private PropertyChangedEventHandler _rangeBookingChangedHandler;

    public RangeTimeControl()
    {
        InitializeComponent();
        // All six slot lists feed this control's TimeSelected, so listeners get one event
        // whichever list is visible; the inner control's sender is dropped, and this control
        // becomes the event's source.
        TuesdayHandgunTimeSlotsCtrl.TimeSelected += (source, timeSlot) => TimeSelected(timeSlot);
        ThursdayHandgunTimeSlotsCtrl.TimeSelected += (source, timeSlot) => TimeSelected(timeSlot);
        SaturdayHandgunTimeSlotsCtrl.TimeSelected += (source, timeSlot) => TimeSelected(timeSlot);
        TuesdayRifleTimeSlotsCtrl.TimeSelected += (source, timeSlot) => TimeSelected(timeSlot);
        ThursdayRifleTimeSlotsCtrl.TimeSelected += (source, timeSlot) => TimeSelected(timeSlot);
        SaturdayRifleTimeSlotsCtrl.TimeSelected += (source, timeSlot) => TimeSelected(timeSlot);
    }

    private static void RangeBookingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // The callback is static, so the instance comes from the bindable argument; any other type
        // makes it return without doing anything.
        var control = bindable as RangeTimeControl;
        if (control == null)
            return;

        // The previous booking's subscription is always removed first.
        if (oldValue is RangeBooking oldBooking && control._rangeBookingChangedHandler != null)
            oldBooking.PropertyChanged -= control._rangeBookingChangedHandler;
        // Reset even when the old value was not a booking, so a stale handler can never be
        // detached from a later booking by mistake.
        control._rangeBookingChangedHandler = null;

        // A null new value leaves the control with no subscription, so later booking changes raise
        // none of its events.
        if (newValue is not RangeBooking rangeBooking)
            return;

        // Subscribes to the new booking only; the handler is kept so it can be removed later.
        control._rangeBookingChangedHandler = async (_, e) =>
        {
            // Matched against literal property names; a property not listed here, or one renamed
            // on RangeBooking, is ignored without error.
            switch (e.PropertyName)
            {
                case "RangeType":
                    // Only a RangeType change alters the visible UI; the other cases just forward
                    // a value.
                    await control.RangeTypeChanged();
                    break;
                case "RangeNumber":
                    control.RangeNumberChanged();
                    break;
                case "AmountOfRounds":
                    control.AmountOfRoundsChanged();
                    break;
                case "Caliber":
                    control.CaliberChanged();
                    break;
                case "CaliberType":
                    control.CaliberTypeChanged();
                    break;
                case "Discipline":
                    control.DisciplineChanged();
                    break;
                case "RangeStartTime":
                // Start and end share one event that carries both times, so a change to either
                // reports the full pair.
                case "RangeEndTime":
                    control.RangeTimeChanged();
                    break;
            }
        };
        rangeBooking.PropertyChanged += control._rangeBookingChangedHandler;
    }

    public RangeBooking RangeBooking
    {
        get
        {
            return (RangeBooking)GetValue(RangeBookingProperty);
        }

        set
        {
            SetValue(RangeBookingProperty, value);
        }
    }

    public delegate void RangetimeChangedHandler(RangeTimeControl source, DateTime rangeTimeStart, DateTime rangeTimeEnd);

    public event RangetimeChangedHandler RangetimeChanged;

    public delegate void TimeSelectedHandler(RangeTimeControl source, string timeSlot);

    public event TimeSelectedHandler OnTimeSelected;

    public delegate void RangeNumberHandler(RangeTimeControl source, int rangeNumber);
    public event RangeNumberHandler OnRangeNumberChanged;

    public delegate void AmountOfRoundsHandler(RangeTimeControl source, int amountOfRounds);
    public event AmountOfRoundsHandler OnAmountOfRoundsChanged;

    public delegate void CaliberChangedHandler(RangeTimeControl source, string caliber);
    public event CaliberChangedHandler OnCaliberChanged;

    public delegate void CaliberTypeChangedHandler(RangeTimeControl source, EnumCaliberType caliberType);
    public event CaliberTypeChangedHandler OnCaliberTypeChanged;

    public delegate void DisciplineChangedHandler(RangeTimeControl source, string discipline);
    public event DisciplineChangedHandler OnDisciplineChanged;

    public delegate void RangeClosedHandler(RangeTimeControl source, EventArgs eventArgs);
    public event RangeClosedHandler RangeClosed;

    /// <summary>
    /// Public, so a caller can raise OnTimeSelected directly as well as through the slot lists.
    /// </summary>
    public void TimeSelected(string timeSlot)
    {
        OnTimeSelected?.Invoke(this, timeSlot);
    }

    private void RangeTimeChanged()
    {
        // Reads both times from the booking when the event is raised, not from the change
        // notification.
        RangetimeChanged?.Invoke(this, RangeBooking.RangeStartTime, RangeBooking.RangeEndTime);
    }

    private void RangeNumberChanged()
    {
        OnRangeNumberChanged?.Invoke(this, RangeBooking.RangeNumber);
    }

    private void AmountOfRoundsChanged()
    {
        OnAmountOfRoundsChanged?.Invoke(this, RangeBooking.AmountOfRounds);
    }

    private void CaliberChanged()
    {
        OnCaliberChanged?.Invoke(this, RangeBooking.Caliber);
    }

    private void CaliberTypeChanged()
    {
        OnCaliberTypeChanged?.Invoke(this, RangeBooking.CaliberType);
    }

    private void DisciplineChanged()
    {
        OnDisciplineChanged?.Invoke(this, RangeBooking.Discipline);
    }

    private async Task RangeTypeChanged()
    {
        // Guards against a notification arriving while no booking is bound; a RangeType other than
        // Rifle or Handgun leaves visibility unchanged.
        if (RangeBooking == null)
            return;

        switch (RangeBooking.RangeType)
        {
            case EnumRangeType.Rifle:
                await ShowRifleTimeSlots();
                break;
            case EnumRangeType.Handgun:
                await ShowHandgunTimeSlots();
                break;
        }
    }

    public async Task ShowRifleTimeSlots()
    {
        // Hiding everything first keeps at most one list visible; for example, switching from
        // Handgun to Rifle on a Thursday hides the Thursday handgun list and shows the Thursday
        // rifle list.
        HideAll();

        // Uses the device's local clock, so the day can differ from the range's own time zone.
        switch (DateTime.Now.DayOfWeek)
        {
            case DayOfWeek.Tuesday:
                TuesdayRifleTimeSlotsCtrl.IsVisible = true;
                break;
            case DayOfWeek.Thursday:
                ThursdayRifleTimeSlotsCtrl.IsVisible = true;
                break;
            case DayOfWeek.Saturday:
                SaturdayRifleTimeSlotsCtrl.IsVisible = true;
                break;
            // On any day other than Tuesday, Thursday or Saturday, listeners are told the range is
            // closed; the page that hosts this control ends the booking.
            default:
                RangeClosed?.Invoke(this, EventArgs.Empty);
                break;
        }
    }

    public async Task ShowHandgunTimeSlots()
    {
        // On a Sunday, for instance, all six lists stay hidden and RangeClosed is raised.
        HideAll();

        switch (DateTime.Now.DayOfWeek)
        {
            case DayOfWeek.Tuesday:
                TuesdayHandgunTimeSlotsCtrl.IsVisible = true;
                break;
            case DayOfWeek.Thursday:
                ThursdayHandgunTimeSlotsCtrl.IsVisible = true;
                break;
            case DayOfWeek.Saturday:
                SaturdayHandgunTimeSlotsCtrl.IsVisible = true;
                break;
            default:
                RangeClosed?.Invoke(this, EventArgs.Empty);
                break;
        }
    }

    private void HideAll()
    {
        TuesdayRifleTimeSlotsCtrl.IsVisible = false;
        ThursdayRifleTimeSlotsCtrl.IsVisible = false;
        SaturdayRifleTimeSlotsCtrl.IsVisible = false;

        TuesdayHandgunTimeSlotsCtrl.IsVisible = false;
        ThursdayHandgunTimeSlotsCtrl.IsVisible = false;
        SaturdayHandgunTimeSlotsCtrl.IsVisible = false;
    }

    public void Clear()
    {
        // Assumes a booking is bound; with none, this call would throw before any selection is
        // cleared.
        RangeBooking.Clear();

        // Selections are cleared in all six lists, not only the visible one, so a later change of
        // range type or day shows no leftover pick.
        TuesdayRifleTimeSlotsCtrl.ClearSelection();
        ThursdayRifleTimeSlotsCtrl.ClearSelection();
        SaturdayRifleTimeSlotsCtrl.ClearSelection();

        TuesdayHandgunTimeSlotsCtrl.ClearSelection();
        ThursdayHandgunTimeSlotsCtrl.ClearSelection();
        SaturdayHandgunTimeSlotsCtrl.ClearSelection();
    }
}
