/*
 * Describes one range booking as ten observable fields: range type and number, rounds, caliber,
 * discipline, caliber type, start and end times, weapon type ID and a cancelled flag. The
 * CommunityToolkit source generator turns each field into a public property that raises change
 * events. Static parts read, write or compare single fields. Set parts wrap the write between
 * OnPropertyChanging and OnPropertyChanged, compare parts encode equality into state, and hook
 * parts only reset next. StartResetPart builds and starts the nested ResetStateMachine, whose
 * parts load the owner, clear most booking values through the generated properties, and then
 * complete or fault the async void builder.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using PrinoVex.Models;

namespace PrinoVex.Models;

public partial class RangeBooking : ObservableObject
{
    /// <summary>
    /// Each [ObservableProperty] field gets a generated public property with the first letter
    /// upper-cased, so rangeType becomes RangeType, and its setter raises changing and changed
    /// events. The static parts below work on the fields directly instead.
    /// </summary>
    [ObservableProperty]
    private EnumRangeType rangeType;
    [ObservableProperty]
    private int rangeNumber;
    [ObservableProperty]
    private int amountOfRounds;
    [ObservableProperty]
    private string? caliber;
    [ObservableProperty]
    private string? discipline;
    [ObservableProperty]
    private EnumCaliberType caliberType;
    [ObservableProperty]
    private DateTime rangeStartTime;
    [ObservableProperty]
    private DateTime rangeEndTime;
    [ObservableProperty]
    private Guid weaponTypeRowGuid;
    /// <summary>
    /// cancelled is the last observable field and, unlike all the others, ResetPart does not touch
    /// it.
    /// </summary>
    [ObservableProperty]
    private bool cancelled;
    /// <summary>
    /// Reads the field directly, not the generated property, and like most get parts writes 0 to
    /// next.
    /// </summary>
    private static int GetRangeNumberPart(ref int state, ref int next, ref int branch, RangeBooking model)
    {
        int value = model.rangeNumber;
        next = 0;
        return value;
    }

    /// <summary>
    /// Takes a DateTime but ignores it, along with model, state and branch; its only effect is next
    /// = 0. The other hook parts below behave the same way for their own value types.
    /// </summary>
    private static void DateTimeHookPart1(ref int state, ref int next, ref int branch, RangeBooking model, DateTime value)
    {
        next = 0;
    }

    /// <summary>
    /// Writes 35 to state when the weapon type ID equals value and 34 when it differs. It leaves
    /// next as it was, as every compare part does.
    /// </summary>
    private static void CompareWeaponTypeRowGuidPart(ref int state, ref int next, ref int branch, RangeBooking model, Guid value)
    {
        int result = (EqualityComparer<Guid>.Default.Equals(model.weaponTypeRowGuid, value) ? 1 : 0) + 34;
        state = result;
    }

    private static DateTime GetRangeEndTimePart(ref int state, ref int next, ref int branch, RangeBooking model)
    {
        DateTime value = model.rangeEndTime;
        next = 0;
        return value;
    }

    private static void SetAmountOfRoundsPart(ref int state, ref int next, ref int branch, RangeBooking model, int value)
    {
        // Raises PropertyChanging with the toolkit's cached event args before the write, so
        // listeners can still read the old value, then raises PropertyChanged after it. This part
        // writes and notifies even when value equals the current field.
        model.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.AmountOfRounds);
        model.amountOfRounds = value;
        model.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.AmountOfRounds);
        next = 0;
    }

    private static void CompareRangeStartTimePart(ref int state, ref int next, ref int branch, RangeBooking model, DateTime value)
    {
        // Equality uses EqualityComparer<DateTime>.Default, which compares ticks only, so two
        // times with the same ticks but a different Kind count as equal. A match gives state 27;
        // otherwise state is 26.
        int result = (EqualityComparer<DateTime>.Default.Equals(model.rangeStartTime, value) ? 1 : 0) + 26;
        state = result;
    }

    private static void CompareCaliberTypePart(ref int state, ref int next, ref int branch, RangeBooking model, EnumCaliberType value)
    {
        // Enums compare by value: state is 23 when the caliber type matches and 22 otherwise.
        int result = (EqualityComparer<EnumCaliberType>.Default.Equals(model.caliberType, value) ? 1 : 0) + 22;
        state = result;
    }

    private static void SetCancelledPart(ref int state, ref int next, ref int branch, RangeBooking model, bool value)
    {
        model.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.Cancelled);
        model.cancelled = value;
        model.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.Cancelled);
        next = 0;
    }

    private static void SetRangeStartTimePart(ref int state, ref int next, ref int branch, RangeBooking model, DateTime value)
    {
        model.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.RangeStartTime);
        model.rangeStartTime = value;
        model.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.RangeStartTime);
        next = 0;
    }

    private static void CompareRangeTypePart(ref int state, ref int next, ref int branch, RangeBooking model, EnumRangeType value)
    {
        // All compare parts use one formula, base plus 1 on a match. The bases are 2 for range
        // type, 6 for range number, 10 for rounds, 14 for caliber, 18 for discipline, 22 for
        // caliber type, 26 for start, 30 for end, 34 for weapon type ID and 38 for cancelled. They
        // step by 4 in field order, so each field gets its own pair of values; for example, a
        // matching range type gives 2 + 1 = 3.
        int result = (EqualityComparer<EnumRangeType>.Default.Equals(model.rangeType, value) ? 1 : 0) + 2;
        state = result;
    }

    private static string? GetCaliberPart(ref int state, ref int next, ref int branch, RangeBooking model)
    {
        string? value = model.caliber;
        next = 0;
        return value;
    }

    private static void SetRangeTypePart(ref int state, ref int next, ref int branch, RangeBooking model, EnumRangeType value)
    {
        model.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.RangeType);
        model.rangeType = value;
        model.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.RangeType);
        next = 0;
    }

    private static void RunOnMainThreadPart(ref int state, ref int next, ref int branch, RangeBooking model)
    {
        // The queued call may run after this part returns, so next is reset before knq can be
        // assumed to have finished.
        MainThread.BeginInvokeOnMainThread(new Action(model.knq));
        next = 0;
    }

    private static void CompareRangeNumberPart(ref int state, ref int next, ref int branch, RangeBooking model, int value)
    {
        int result = (EqualityComparer<int>.Default.Equals(model.rangeNumber, value) ? 1 : 0) + 6;
        state = result;
    }

    private static void StringHookPart1(ref int state, ref int next, ref int branch, RangeBooking model, string? value)
    {
        next = 0;
    }

    private static void CompareCancelledPart(ref int state, ref int next, ref int branch, RangeBooking model, bool value)
    {
        int result = (EqualityComparer<bool>.Default.Equals(model.cancelled, value) ? 1 : 0) + 38;
        state = result;
    }

    private static void StartResetPart(ref int state, ref int next, ref int branch, ref RangeBooking.ResetStateMachine machine, RangeBooking model)
    {
        // AsyncVoidMethodBuilder.Create also tells the current SynchronizationContext, if there is
        // one, that an operation has started; SetResult or SetException later reports that it
        // finished.
        machine.builder = AsyncVoidMethodBuilder.Create();
        machine.owner = model;
        // builder.Start calls the machine's MoveNext at once on the current thread, so builder,
        // owner and currentState must be set before it. currentState starts at -1, and the fail
        // and complete parts later set it to -2.
        machine.currentState = -1;
        machine.builder.Start(ref machine);
        next = 0;
    }

    private static void BoolHookPart(ref int state, ref int next, ref int branch, RangeBooking model, bool value)
    {
        next = 0;
    }

    private static void SetWeaponTypeRowGuidPart(ref int state, ref int next, ref int branch, RangeBooking model, Guid value)
    {
        model.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.WeaponTypeRowGuid);
        model.weaponTypeRowGuid = value;
        model.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.WeaponTypeRowGuid);
        next = 0;
    }

    private static void CompareDisciplinePart(ref int state, ref int next, ref int branch, RangeBooking model, string? value)
    {
        // Strings compare by ordinal content, and null equals only null, so a null discipline and
        // an empty one differ. A match gives state 19; otherwise state is 18.
        int result = (EqualityComparer<string?>.Default.Equals(model.discipline, value) ? 1 : 0) + 18;
        state = result;
    }

    private static Guid GetWeaponTypeRowGuidPart(ref int state, ref int next, ref int branch, RangeBooking model)
    {
        Guid value = model.weaponTypeRowGuid;
        next = 0;
        return value;
    }

    private static void SetDisciplinePart(ref int state, ref int next, ref int branch, RangeBooking model, string? value)
    {
        model.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.Discipline);
        model.discipline = value;
        model.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.Discipline);
        next = 0;
    }

    private static bool GetCancelledPart(ref int state, ref int next, ref int branch, RangeBooking model)
    {
        bool value = model.cancelled;
        next = 0;
        return value;
    }

    private static void DateTimeHookPart2(ref int state, ref int next, ref int branch, RangeBooking model, DateTime value)
    {
        next = 0;
    }

    private static int GetAmountOfRoundsPart(ref int state, ref int next, ref int branch, RangeBooking model)
    {
        int value = model.amountOfRounds;
        next = 0;
        return value;
    }

    private static void CompareAmountOfRoundsPart(ref int state, ref int next, ref int branch, RangeBooking model, int value)
    {
        int result = (EqualityComparer<int>.Default.Equals(model.amountOfRounds, value) ? 1 : 0) + 10;
        state = result;
    }

    private static void SetRangeEndTimePart(ref int state, ref int next, ref int branch, RangeBooking model, DateTime value)
    {
        model.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.RangeEndTime);
        model.rangeEndTime = value;
        model.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.RangeEndTime);
        next = 0;
    }

    private static void RangeTypeHookPart(ref int state, ref int next, ref int branch, RangeBooking model, EnumRangeType value)
    {
        next = 0;
    }

    private static void SetCaliberPart(ref int state, ref int next, ref int branch, RangeBooking model, string? value)
    {
        model.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.Caliber);
        model.caliber = value;
        model.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.Caliber);
        next = 0;
    }

    private static void GuidHookPart(ref int state, ref int next, ref int branch, RangeBooking model, Guid value)
    {
        next = 0;
    }

    private static void SetCaliberTypePart(ref int state, ref int next, ref int branch, RangeBooking model, EnumCaliberType value)
    {
        model.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.CaliberType);
        model.caliberType = value;
        model.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.CaliberType);
        next = 0;
    }

    private static void CompareCaliberPart(ref int state, ref int next, ref int branch, RangeBooking model, string? value)
    {
        int result = (EqualityComparer<string?>.Default.Equals(model.caliber, value) ? 1 : 0) + 14;
        state = result;
    }

    private static EnumCaliberType GetCaliberTypePart(ref int state, ref int next, ref int branch, RangeBooking model)
    {
        EnumCaliberType value = model.caliberType;
        next = 0;
        return value;
    }

    private static void CompareRangeEndTimePart(ref int state, ref int next, ref int branch, RangeBooking model, DateTime value)
    {
        int result = (EqualityComparer<DateTime>.Default.Equals(model.rangeEndTime, value) ? 1 : 0) + 30;
        state = result;
    }

    /// <summary>
    /// This is the only get part here that writes 1 to next rather than 0.
    /// </summary>
    private static EnumRangeType GetRangeTypePart(ref int state, ref int next, ref int branch, RangeBooking model)
    {
        EnumRangeType value = model.rangeType;
        next = 1;
        return value;
    }

    private static void CaliberTypeHookPart(ref int state, ref int next, ref int branch, RangeBooking model, EnumCaliberType value)
    {
        next = 0;
    }

    private static string? GetDisciplinePart(ref int state, ref int next, ref int branch, RangeBooking model)
    {
        string? value = model.discipline;
        next = 0;
        return value;
    }

    private static DateTime GetRangeStartTimePart(ref int state, ref int next, ref int branch, RangeBooking model)
    {
        DateTime value = model.rangeStartTime;
        next = 0;
        return value;
    }

    private static void IntHookPart1(ref int state, ref int next, ref int branch, RangeBooking model, int value)
    {
        next = 0;
    }

    private static void IntHookPart2(ref int state, ref int next, ref int branch, RangeBooking model, int value)
    {
        next = 0;
    }

    private static void StringHookPart2(ref int state, ref int next, ref int branch, RangeBooking model, string? value)
    {
        next = 0;
    }

    private static void SetRangeNumberPart(ref int state, ref int next, ref int branch, RangeBooking model, int value)
    {
        model.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.RangeNumber);
        model.rangeNumber = value;
        model.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.RangeNumber);
        next = 0;
    }

    static RangeBooking() => CreatorGroupServerSidObjectUser();
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
    private partial struct ResetStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine
    {
        /// <summary>
        /// These are public fields so the parts can take the struct by ref and change it in place;
        /// changes made to a copy would not reach the builder that Start is running.
        /// </summary>
        public int currentState;
        public AsyncVoidMethodBuilder builder;
        public RangeBooking owner;
        private static void SetStateMachinePart(ref int state, ref int next, ref int branch, ref RangeBooking.ResetStateMachine machine, IAsyncStateMachine stateMachine)
        {
            // Passes the machine on to the builder and then clears next; currentState is left
            // untouched.
            machine.builder.SetStateMachine(stateMachine);
            next = 0;
        }

        private static void LoadOwnerPart(ref int state, ref int next, ref int branch, Exception exception, ref RangeBooking booking, ref DateTime time, ref Exception caught, ref RangeBooking.ResetStateMachine machine)
        {
            // Copies owner into the by-ref booking so that ResetPart can use it. It sets state to
            // 1 and leaves next unchanged.
            RangeBooking target = machine.owner;
            booking = target;
            state = 1;
        }

        private static void FailPart(ref int state, ref int next, ref int branch, Exception exception, ref RangeBooking booking, ref DateTime time, ref Exception caught, ref RangeBooking.ResetStateMachine machine)
        {
            // Records the exception, marks the machine finished with -2 and hands the exception to
            // the builder. For an async void builder, that rethrows it on the
            // SynchronizationContext captured at Create, or on the thread pool if there was none,
            // never to the caller. next becomes 9 and branch becomes 4.
            Exception error = exception;
            caught = error;
            machine.currentState = -2;
            machine.builder.SetException(caught);
            next = 9;
            branch = 4;
        }

        private static void LeavePart(ref int state, ref int next, ref int branch, Exception exception, ref RangeBooking booking, ref DateTime time, ref Exception caught, ref RangeBooking.ResetStateMachine machine)
        {
            // Only sets next to 5; state, branch and the machine are untouched.
            next = 5;
        }

        private static void CompletePart(ref int state, ref int next, ref int branch, Exception exception, ref RangeBooking booking, ref DateTime time, ref Exception caught, ref RangeBooking.ResetStateMachine machine)
        {
            // Sets the same finished value, -2, that FailPart uses, then reports success to the
            // builder; next becomes 5.
            machine.currentState = -2;
            machine.builder.SetResult();
            next = 5;
        }

        private static void ResetPart(ref int state, ref int next, ref int branch, Exception exception, ref RangeBooking booking, ref DateTime time, ref Exception caught, ref RangeBooking.ResetStateMachine machine)
        {
            // Clears the booking through the generated properties, not the fields, so each change
            // raises PropertyChanging and PropertyChanged. It needs booking to have been set by
            // LoadOwnerPart first. Caliber and Discipline become string.Empty rather than null,
            // both times become default(DateTime), that is DateTime.MinValue, and Cancelled keeps
            // its value.
            booking.RangeType = EnumRangeType.not_set;
            booking.RangeNumber = 0;
            booking.AmountOfRounds = 0;
            booking.Caliber = string.Empty;
            booking.Discipline = string.Empty;
            booking.CaliberType = EnumCaliberType.not_set;
            // time is a by-ref slot, so default(DateTime) is stored there first and the property
            // on the local copy of booking then takes its value from time.
            RangeBooking target = booking;
            time = default(DateTime);
            target.RangeStartTime = time;
            RangeBooking other = booking;
            time = default(DateTime);
            other.RangeEndTime = time;
            booking.WeaponTypeRowGuid = Guid.Empty;
            // After the reset, next is 9 and branch is 3, while FailPart sets 9 and 4, so branch
            // alone tells the two outcomes apart.
            next = 9;
            branch = 3;
        }

        static ResetStateMachine() => StringToHGlobalAnsieventMessage();
    }
}
