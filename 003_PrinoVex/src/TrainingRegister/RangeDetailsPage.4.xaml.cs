/*
 * Code-behind for a range-booking detail page that connects its child controls to `_PageViewModel`
 * and `_PageViewModel.RangeBooking`. On each load for a member who is not a new member, it clears
 * the discipline, passes the booked range to `RangeCtrl` and syncs control visibility from stored
 * booking values. On the first such load it also subscribes handlers that copy control selections
 * into the booking and switch visibility and label text by range number and discipline string.
 * Member data arrives as JSON through `_valueSubscriber` and is stored on both the view model and
 * `App.Engine`. Both exit paths hand the booking to `OnSignOutHandler` before popping the
 * navigation stack.
 */
using System.Text.Json;
using PrinoVex.Models;
using PrinoVex.Services;

namespace PrinoVex.TrainingRegister;
public partial class RangeDetailsPage : ContentPage
{
   /// <summary>
   /// Builds the XAML tree first, so every named control used by the Loaded handler and the
   /// subscriber callback exists when they run.
   /// </summary>
   public RangeDetailsPage()
    {
        InitializeComponent();


        // The reset and visibility steps run on every load, but the event subscriptions run only
        // on the first load that passes the member check, because `_handlersWired` is set then;
        // without that guard each reload would add another copy of every handler and each event
        // would be handled several times.
        this.Loaded += (s, e) =>
        {
            // With no member data, or a new member, nothing below runs, including handler wiring,
            // so a later load with a qualifying member still wires the handlers.
            if (App.Engine.MemberData == null ||  App.Engine.MemberData.MembershipType == EnumMembershipType.NewMember) return; 
            System.Diagnostics.Debug.WriteLine($"- Type Discipline 1: {_PageViewModel.RangeBooking.Discipline}");
            // Clearing the discipline on each load means none of the discipline string comparisons
            // in the handlers below can match until `DisciplineSelectionCtrl` reports a new
            // choice.
            _PageViewModel.RangeBooking.Discipline = string.Empty;
            System.Diagnostics.Debug.WriteLine($"- Type Discipline 2: {_PageViewModel.RangeBooking.Discipline}");
            // The range is copied to `RangeCtrl` before visibility is computed, so both work from
            // the same booked range.
            RangeCtrl.Range = _PageViewModel.RangeBooking.Range;
            DetermineIfRequiredControlsAreVisible();
            if (_handlersWired) return;
            _handlersWired = true;

            // Every branch sets the same seven flags, so one group ends up shown: rifle calibre
            // and rifle discipline controls, handgun calibre and handgun discipline controls, or
            // only the rounds control for shotgun; any other enum value leaves the flags as they
            // were.
            TypeOfDisciplineSelectionControl.OnDisciplineTypeSelected += (s , e) =>
            {
                if (e== DisciplineTypeSelectedEnums.RifleDiscipline)
                {
                    _PageViewModel.HandgunCaliberSelectionControlIsVisible = false;
                    _PageViewModel.LargeHandgunDisciplineControleIsVisible = false;
                    _PageViewModel.SmallHandgunDisciplineControleIsVisible = false;
                    _PageViewModel.AmountOfRoundsControlIsVisible = false;
                    _PageViewModel.RifleCaliberSelectionControlIsVisible = true;
                    _PageViewModel.SmallRifleDisciplineControleIsVisible = true;
                    _PageViewModel.LargeRifleDisciplineControleIsVisible = true;
                }

                if (e == DisciplineTypeSelectedEnums.HandgunDiscipline)
                {
                    _PageViewModel.RifleCaliberSelectionControlIsVisible = false;
                    _PageViewModel.SmallRifleDisciplineControleIsVisible = false;
                    _PageViewModel.LargeRifleDisciplineControleIsVisible = false;
                    _PageViewModel.HandgunCaliberSelectionControlIsVisible = true;
                    _PageViewModel.SmallHandgunDisciplineControleIsVisible = true;
                    _PageViewModel.LargeHandgunDisciplineControleIsVisible = true;
                    _PageViewModel.AmountOfRoundsControlIsVisible = false;
                }

                if (e == DisciplineTypeSelectedEnums.ShotgunDiscipline)
                {
                    _PageViewModel.RifleCaliberSelectionControlIsVisible = false;
                    _PageViewModel.SmallRifleDisciplineControleIsVisible = false;
                    _PageViewModel.LargeRifleDisciplineControleIsVisible = false;
                    _PageViewModel.HandgunCaliberSelectionControlIsVisible = false;
                    _PageViewModel.SmallHandgunDisciplineControleIsVisible = false;
                    _PageViewModel.LargeHandgunDisciplineControleIsVisible = false;
                    _PageViewModel.AmountOfRoundsControlIsVisible = true;
                }

            };

            // The placed row Guid is stored on the booking;
            // `DetermineIfRequiredControlsAreVisible` later treats `Guid.Empty` as nothing placed
            // when setting `WeaponIsDisplayed`.
            WeaponHandInCtrl.OnWeaponHandInPlaced += (s, e) =>
            {
                _PageViewModel.RangeBooking.WeaponHandInRow = e.Guid;
            };

            WeaponHandOutCtrl.OnWeaponHandOutPlaced += (s, e) =>
            {
                _PageViewModel.RangeBooking.WeaponHandOutRow = e.Guid;
            };

            // Row Guid and description are stored together; a non-empty description is what makes
            // `HandgunCalibreSelectionClctrl` visible on the next load.
            HandgunCalibreSelectionCtrl.OnHandgunCalibreSelected += (s, e) =>
            {
                _PageViewModel.RangeBooking.HandgunCaliberSelectionRow = e.Guid;
                _PageViewModel.RangeBooking.HandgunCalibreSelectionDescription = e.Calibre;
            };

            RifleCalibreSelectionCtrl.OnRifleCalibreSelected += (s, e) =>
            {
                _PageViewModel.RangeBooking.RifleCaliberSelectionRow = e.Guid;
                _PageViewModel.RangeBooking.RifleCalibreSelectionDescription = e.Calibre;
            };

            // Sends only the member's Guid and `MemberModifications`, taken from
            // `_PageViewModel.MemberData`, wrapped in a `ModMemberModel`.
            MemberOverviewCtrl.OnMemberDataChanged += async (s, md) =>
            {
                await App.Engine.Database.GetMemberDataByMemberGuid(App.Engine.MemberData.Guid);
                ModMemberModel myModMemberModel = new()
                { Guid = _PageViewModel.MemberData.Guid, MemberModifications = _PageViewModel.MemberData.MemberModifications };
                await App.Engine.API.PostModifiedMemberDataAsync(myModMemberModel);
            };

            DisciplineSelectionCtrl.OnDisciplineChanged += async (s, e) =>
            {
                // Awaiting the delay returns to the UI context, so the visibility and label
                // changes below still run on the UI thread.
                await Task.Delay(300);//speed optimization
                _PageViewModel.SmallDisciplinesControlToVisible();
                // The rounds control shows for ranges 1223 and 1523 with any discipline, and for
                // 823 only with "KK-Sport Precisie" or "FITASC Discipline"; for example, 823 with
                // "Laaghangend Wild Overdag" hides it.
                if (
                (_PageViewModel.RangeBooking.Range == 1223) ||
                (_PageViewModel.RangeBooking.Range == 823 && (_PageViewModel.RangeBooking.Discipline == "KK-Sport Precisie" || _PageViewModel.RangeBooking.Discipline == "FITASC Discipline")) ||
                (_PageViewModel.RangeBooking.Range == 1523)
                )
                {
                    _PageViewModel.AmountOfRoundsControlIsVisible = true;
                    AmountOfRoundsCtrlLbl.Text = "Aantal Ronden";
                }
                else
                {
                    AmountOfRoundsCtrlLbl.Text = "Aantal Ronden";
                    _PageViewModel.AmountOfRoundsControlIsVisible = false;
                }

                // The hand-in layout is recomputed only while no hand-in weapon is displayed; once
                // one is, every later discipline change just shows the handgun partial.
                if (WeaponHandInCtrl.WeaponIsDisplayed != true)
                {
                    // Ranges 1223 and 1523 always take the handgun layout, whatever the
                    // discipline.
                    if (_PageViewModel.RangeBooking.Range == 1223 || _PageViewModel.RangeBooking.Range == 1523)
                    {
                        _PageViewModel.HandGunSelectionPartialControlIsVisible = true;
                        WeaponHandInBorderLbl.Text = "Geef Handwapen In";
                        WeaponHandInHeaderLbl.Text = "Met deze Maksimaal 4 Handwapen";
                        WeaponHandInHeaderNotificationLbl.Text = "Het Aantal uit te geven wapens stemt [b]NIET[/b] overeen met het aantal in te geven wapens.";
                    }

                    if (_PageViewModel.RangeBooking.Range == 823)
                    {
                        // Range 823 splits on six discipline strings: these get the rifle partial
                        // and rifle wording on both the hand-in and hand-out borders, and any
                        // other discipline falls to the handgun layout.
                        if (_PageViewModel.RangeBooking.Discipline == "KK-Sport Precisie" || _PageViewModel.RangeBooking.Discipline == "FITASC Discipline" || _PageViewModel.RangeBooking.Discipline == "KK-Langeafstand Precisie Kleinkaliber" || _PageViewModel.RangeBooking.Discipline == "SLM-Snel Vuur Halfautomatisch (SLM-S)" || _PageViewModel.RangeBooking.Discipline == "Laaghangend Wild Overdag" || _PageViewModel.RangeBooking.Discipline == "Laaghangend Wild 's Nachts")
                        {
                            _PageViewModel.HandGunSelectionPartialControlIsVisible = false;
                            _PageViewModel.RifleSelectionPartialControlIsVisible = true;
                            _PageViewModel.RifleSelectionPartialControlIsVisible = true;
                            WeaponHandInBorderLbl.Text = "Haal Geweer op";
                            WeaponHandOutBorderLbl.Text = "Geef Geweer In";
                            WeaponHandInHeaderLbl.Text = "Met dit Geweer";
                            WeaponHandInHeaderNotificationLbl.Text = "Moet u het Aantal uit te geven en het Aantal in te geven wapens wel overeen laten stemmen.";
                        }
                        else
                        {
                            // Setting this flag sends every later discipline change on this page
                            // to the else branch, which keeps the handgun partial visible.
                            WeaponHandInCtrl.WeaponIsDisplayed = true;
                            _PageViewModel.HandGunSelectionPartialControlIsVisible = true;
                            WeaponHandInBorderLbl.Text = "Geef Handwapen In";
                            WeaponHandInHeaderLbl.Text = "Met deze Maksimaal 4 Handwapen";
                            WeaponHandInHeaderNotificationLbl.Text = "Het Aantal uit te geven wapens en het Aantal in te geven wapens MOETEN overeen stemmen.";
                        }
                    }
                }
                else _PageViewModel.HandGunSelectionPartialControlIsVisible = true;
            };

            // Converts the round count into `AmountOfRounds` by range and discipline, then passes
            // it on as the number of weapons the hand-in control requires.
            AmountOfRoundsCtrl.OnRoundCountChanged += async (s, e) =>
            {
                await Task.Delay(300);//speed optimization
                if (_PageViewModel.RangeBooking.Range == 1223 || (_PageViewModel.RangeBooking.Range == 1523 && _PageViewModel.RangeBooking.Discipline == "Pistolet en Revolver TSV"))
                {
                    // For range 1223, or 1523 with "Pistolet en Revolver TSV", the count collapses
                    // to 1 or 2: `RoundCount` 5 gives 2 and shows the trip label, while 3 gives 1
                    // and clears it.
                    _PageViewModel.RangeBooking.AmountOfRounds = AmountOfRoundsCtrl.RoundCount > 3 ? 2 : 1;
                    TripAmountOfRoundsLbl.Text = AmountOfRoundsCtrl.RoundCount > 3 ? "extra reis nodig? Dit is toegestaan." : "";
                }

                // For 1523 with any other discipline, or 823 with the two listed disciplines, the
                // raw count is used, so `RoundCount` 5 gives 5.
                if ((_PageViewModel.RangeBooking.Range == 1523 && _PageViewModel.RangeBooking.Discipline != "Pistolet en Revolver TSV") ||
                (_PageViewModel.RangeBooking.Range == 823 && (_PageViewModel.RangeBooking.Discipline == "KK-Sport Precisie" || _PageViewModel.RangeBooking.Discipline == "FITASC Discipline")))
                {
                    _PageViewModel.RangeBooking.AmountOfRounds = AmountOfRoundsCtrl.RoundCount;
                }

                // Runs in every case, so a range matching neither rule pushes the unchanged
                // previous `AmountOfRounds` to `WeaponHandInCtrl`.
                WeaponHandInCtrl.RequiredWeaponsAmount = _PageViewModel.RangeBooking.AmountOfRounds;
            };

            // This handler, the rifle handler below and the rounds handler above all write
            // `AmountOfRounds`, so whichever event fires last sets the value and the required
            // weapon count.
            HandgunCalibreSelectionCtrl.OnAmountOfRoundsChanged += async (s, e) =>
            {
                await Task.Delay(300);//speed optimization
                _PageViewModel.RangeBooking.AmountOfRounds = HandgunCalibreSelectionCtrl.HandgunAmountOfRounds;
                WeaponHandInCtrl.RequiredWeaponsAmount = _PageViewModel.RangeBooking.AmountOfRounds;
            };

            RifleCalibreSelectionCtrl.OnAmountOfRoundsChanged += async (s, e) =>
            {
                await Task.Delay(300);//speed optimization
                _PageViewModel.RangeBooking.AmountOfRounds = RifleCalibreSelectionCtrl.RifleAmountOfRounds;
                WeaponHandInCtrl.RequiredWeaponsAmount = _PageViewModel.RangeBooking.AmountOfRounds;
            };
        };

        // Deserialize only if a valid string is received
        _valueSubscriber = ((string sData) =>
        {
            // Empty input and the literal text "null" are both skipped, so no deserialization is
            // attempted for them.
            if (!string.IsNullOrEmpty(sData) && sData != @"null")
            {
                MemberData memberData = JsonSerializer.Deserialize<MemberData>(sData);
                if (memberData != null)
                {
                    // Storing the same object in both places means the Loaded check and the
                    // member-changed handler, which read `App.Engine.MemberData`, see this update.
                    _PageViewModel.MemberData = memberData;
                    App.Engine.MemberData = memberData;
                }
            }
        }
        );
    }

    /// <summary>
    /// Holds the callback built in the constructor; whoever receives it supplies member data as a
    /// JSON string.
    /// </summary>
    public ValueSubscriber _valueSubscriber;

    /// <summary>
    /// Set by the first Loaded pass that reaches the wiring code, and never cleared in the code
    /// shown.
    /// </summary>
    private bool _handlersWired;

/// <summary>
/// After the view model computes its own flags, this derives each weapon control's
/// `WeaponIsDisplayed` from whether its booking row is non-empty, for example `WeaponHandInRow`
/// equal to `Guid.Empty` gives false.
/// </summary>
private void DetermineIfRequiredControlsAreVisible()
{
    _PageViewModel.DetermineIfRequiredControlsAreVisible();
    {
        WeaponHandInCtrl.WeaponIsDisplayed = _PageViewModel.RangeBooking.WeaponHandInRow != Guid.Empty;
        WeaponHandOutCtrl.WeaponIsDisplayed = _PageViewModel.RangeBooking.WeaponHandOutRow != Guid.Empty;
    }

    {
        WeaponHandInCtrl.WeaponIsDisplayed = _PageViewModel.RangeBooking.WeaponHandInRow != Guid.Empty;
        // The rifle calibre summary shows whenever a rifle calibre description has been stored on
        // the booking.
        RifleCalibreSelectionClctrl.IsVisible = _PageViewModel.RangeBooking.RifleCalibreSelectionDescription != string.Empty;
        WeaponHandOutCtrl.WeaponIsDisplayed = _PageViewModel.RangeBooking.WeaponHandOutRow != Guid.Empty;
    }

    {
        WeaponHandOutCtrl.WeaponIsDisplayed = _PageViewModel.RangeBooking.WeaponHandOutRow != Guid.Empty;
        // The handgun calibre summary shows whenever a handgun calibre description has been
        // stored.
        HandgunCalibreSelectionClctrl.IsVisible = _PageViewModel.RangeBooking.HandgunCalibreSelectionDescription != string.Empty;
    }

    {
        WeaponHandInCtrl.WeaponIsDisplayed = _PageViewModel.RangeBooking.WeaponHandInRow != Guid.Empty;
        WeaponHandOutCtrl.WeaponIsDisplayed = _PageViewModel.RangeBooking.WeaponHandOutRow != Guid.Empty;
    }
}

/// <summary>
/// Runs only when the range control has a selection and a discipline is set; the cast throws
/// `InvalidCastException` if `RangeSelectionControl` is not a `RangeSelectionCtrl`.
/// </summary>
private void determineIfWeaponHandInControlsAreVisible()
{
    if (((RangeSelectionCtrl)_PageViewModel.RangeSelectionControl).RangeSelection != null && _PageViewModel.RangeBooking.Discipline != string.Empty)
    {
        if (_PageViewModel.RangeBooking.Range == 1223)
        {
            _PageViewModel.HandGunSelectionPartialControlIsVisible = true;
            WeaponHandInBorderLbl.Text = "Geef Handwapen In";
            WeaponHandInHeaderLbl.Text = "Met deze Maksimaal 4 Handwapen";
            WeaponHandInHeaderNotificationLbl.Text = "Het Aantal uit te geven wapens stemt NIET overeen met het aantal in te geven wapens.";
        }
        if (_PageViewModel.RangeBooking.Range == 1523)
        {
            _PageViewModel.HandGunSelectionPartialControlIsVisible = true;
            WeaponHandInBorderLbl.Text = "Geef Handwapen In";
            WeaponHandInHeaderLbl.Text = "Met deze Maksimaal 4 Handwapen";
            WeaponHandInHeaderNotificationLbl.Text = "Het Aantal uit te geven wapens stemt NIET overeen met het aantal in te geven wapens.";
        }

        if (_PageViewModel.RangeBooking.Range == 823)
        {
            // Uses the same six discipline strings as the discipline-change handler to choose
            // between the rifle and handgun layouts for range 823.
            if (_PageViewModel.RangeBooking.Discipline == "KK-Sport Precisie" || _PageViewModel.RangeBooking.Discipline == "FITASC Discipline" || _PageViewModel.RangeBooking.Discipline == "KK-Langeafstand Precisie Kleinkaliber" || _PageViewModel.RangeBooking.Discipline == "SLM-Snel Vuur Halfautomatisch (SLM-S)" || _PageViewModel.RangeBooking.Discipline == "Laaghangend Wild Overdag" || _PageViewModel.RangeBooking.Discipline == "Laaghangend Wild 's Nachts")
            {
                _PageViewModel.HandGunSelectionPartialControlIsVisible = false;
                _PageViewModel.RifleSelectionPartialControlIsVisible = true;
                _PageViewModel.RifleSelectionPartialControlIsVisible = true;
                WeaponHandInBorderLbl.Text = "Haal Geweer op";
                WeaponHandOutBorderLbl.Text = "Geef Geweer In";
                WeaponHandInHeaderLbl.Text = "Met dit Geweer";
                WeaponHandInHeaderNotificationLbl.Text = "Moet u het Aantal uit te geven en het Aantal in te geven wapens wel overeen laten stemmen.";
            }
            else
            {
                _PageViewModel.HandGunSelectionPartialControlIsVisible = true;
                WeaponHandInBorderLbl.Text = "Geef Handwapen In";
                WeaponHandInHeaderLbl.Text = "Met deze Maksimaal 4 Handwapen";
                WeaponHandInHeaderNotificationLbl.Text = "Het Aantal uit te geven wapens en het Aantal in te geven wapens MOETEN overeen stemmen.";
            }
        }
        else _PageViewModel.HandGunSelectionPartialControlIsVisible = false;
    }
    else return;
}

private static void SetIfPageHeaderIsQuestionMarkOrResponsibilityFormLbl()
{
}

public ImageSource Img { get; set; }

    /// <summary>
    /// Both exit methods copy this delegate and do nothing further when it is null, so the page is
    /// not popped in that case.
    /// </summary>
    private SignOutHandler? OnSignOutHandler;

private void OnSignOutPlaced(object sender, RangeBookingModel rangeBookingModel)
{
}

/// <summary>
/// Marshals to the main thread because it awaits the database and then assigns to
/// `MemberOverviewCtrl`. The view model's existing `MemberData` object is updated in place from the
/// loaded record.
/// </summary>
public void UpdateMemberOverview(Guid memberRowGuid)
{
    MainThread.BeginInvokeOnMainThread(async () =>
    {
        MemberData memberData = _PageViewModel.MemberData;
        await memberData.Update(await App.Engine.Database.GetMemberDataByMemberGuid(memberRowGuid));
        MemberOverviewCtrl.MemberData = _PageViewModel.MemberData;
    });
}

/// <summary>
/// The handler receives the booking before the page is popped.
/// </summary>
public async void OnRangeDetailsPageBackButtonClicked()
{
    SignOutHandler? handler = OnSignOutHandler;
    if (handler is null)
    {
        return;
    }

    handler(this, _PageViewModel.RangeBooking);
    await Shell.Current.Navigation.PopAsync();
}

/// <summary>
/// Marks the booking as cancelled with a fixed discipline text and outlines the button in red
/// before checking for a handler, so the visual change appears even when there is no handler and
/// the page stays open.
/// </summary>
public async void OnJustForCoffeBelowNavbarButtonClicked()
{
    _PageViewModel.RangeBooking.Cancelled = true;
    _PageViewModel.RangeBooking.RangeType = EnumRangeType.Cancelled;
    _PageViewModel.RangeBooking.Discipline = "Afgebroken.";
    ButtonJustForCoffe.BorderWidth = 4;
    ButtonJustForCoffe.BorderColor = Colors.Red;
    SignOutHandler? handler = OnSignOutHandler;
    if (handler is null)
    {
        return;
    }

    handler(this, _PageViewModel.RangeBooking);
    await Shell.Current.Navigation.PopAsync();
    return;
}

private async Task NavigateToPage(Page page)
{
    // Pushes onto the current Shell's navigation stack, so the pushed page can be left with the
    // same `PopAsync` the exit methods use.
    await Shell.Current.Navigation.PushAsync(page);
}

private static double DistanceInMeters(Location point1, Location point2)
{
    // `Distance.BetweenPoints` returns a `Distance` value, and `.Meters` converts it to meters.
    return Distance.BetweenPoints(point1, point2).Meters;
}
}
