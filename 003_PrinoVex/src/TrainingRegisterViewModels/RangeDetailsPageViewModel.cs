/*
 * Holds the bindable state of the range details page: visibility flags for its controls and
 * buttons, the member and booking in use, two range map strings, range entries and booking times.
 * The toolkit turns each field into a notifying property, and the parameterless constructor passes
 * fresh empty objects to the two-argument one.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Models;

namespace PrinoVex.TrainingRegisterViewModels
{
    internal partial class RangeDetailsPageViewModel : ObservableObject
    {
        [ObservableProperty]
        bool handgunRangeUsageControlIsVisible;

        [ObservableProperty]
        bool rifleRangeUsageControlIsVisible;

        [ObservableProperty]
        bool amountOfRoundsControlIsVisible;

        /// <summary>
        /// MemberOverviewControlViewModel returns this value on each read rather than keeping its
        /// own copy.
        /// </summary>
        [ObservableProperty]
        MemberData memberData;

        [ObservableProperty]
        RangeBooking rangeBooking;

        /// <summary>
        /// This flag and rangeTimeControlIsVisible below become two independent generated
        /// properties, so setting one leaves the other unchanged.
        /// </summary>
        [ObservableProperty]
        bool rangeTimeCtrlIsVisible;

        [ObservableProperty]
        bool rifleCaliberSelectionControlIsVisible;

        [ObservableProperty]
        bool handgunCaliberSelectionControlIsVisible;

        [ObservableProperty]
        bool largeHandgunDisciplineControleIsVisible;

        [ObservableProperty]
        bool smallHandgunDisciplineControleIsVisible;

        [ObservableProperty]
        bool smallRifleDisciplineControleIsVisible;

        [ObservableProperty]
        bool largeRifleDisciplineControleIsVisible;

        [ObservableProperty]
        bool gridRangeSelectionIsVisible;

        [ObservableProperty]
        bool buttonNextIsVisible;

        [ObservableProperty]
        bool buttonBackIsVisible;

        [ObservableProperty]
        string rangeMap;

        [ObservableProperty]
        string rangeMapAdmin;

        [ObservableProperty]
        bool showTimeSelector;

        [ObservableProperty]
        bool showRangeSelector;

        [ObservableProperty]
        bool rangeTimeControlIsVisible;

        [ObservableProperty]
        bool rangeNumberControlIsVisible;

        /// <summary>
        /// Assigning a new list notifies bindings, but adding to or removing from the existing List
        /// does not.
        /// </summary>
        [ObservableProperty]
        List<RangeInfo> rangeInfoList;

        /// <summary>
        /// No constructor sets this or bookingEnd, so both stay DateTime.MinValue until they are
        /// assigned.
        /// </summary>
        [ObservableProperty]
        DateTime bookingStart;

        [ObservableProperty]
        DateTime bookingEnd;

        /// <summary>The member shown in the page's member overview.</summary>
        public MemberData MemberOverviewControlViewModel => MemberData;

        /// <summary>An empty booking for no member yet (the page's layout sets it up first).</summary>
        public RangeDetailsPageViewModel() : this(new RangeBooking(), new MemberData()) { }

        /// <summary>
        /// Stores both arguments through the generated properties, with no null check.
        /// </summary>
        public RangeDetailsPageViewModel(RangeBooking rangeBooking, MemberData memberData)
        {
            RangeBooking = rangeBooking;
            MemberData = memberData;
        }

    }
}
