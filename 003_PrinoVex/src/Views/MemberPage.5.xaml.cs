/*
 * Code-behind for a member check-in page. A member number is looked up in the database, a lesson
 * type name is mapped to its number, and then an attendance record is saved and the member is
 * checked in through the armory interface. All handlers read and write the shared _PageViewModel,
 * so it must be assigned before any event fires. Every handler passes its errors to
 * App.HandleException instead of letting them escape.
 */
using PrinoVex.Models;
using PrinoVex.Database.Models;
using PrinoVex.ViewModels;
using Plugin.Maui.Biometric;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.Popup;
using Microsoft.Maui.Graphics;
using Syncfusion.Pdf.Parsing;
using Plugin.Maui.Audio;
using Camera.MAUI;
using PrinoVex.XlsReports;
using Syncfusion.Pdf.Security;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{
    #region Class variables

    #endregion

    #region Constructor
    public MemberPage()
    {
        // If InitializeComponent throws, the exception is reported and the constructor still
        // returns, leaving a page whose named controls may be missing.
        try
        {
            // Initialize the XAML page
            InitializeComponent();
        }
        catch (Exception ex)
        {
            // Handle the exception for any error that might arise
            App.HandleException(ex, nameof(MemberPage));
        }
    }
    #endregion

    #region private Methods

    protected override async void OnAppearing()
    {
        // Runs every time the page appears, so showing this page always returns the navigation
        // stack to its root page.
        await App.Page.Navigation.PopToRootAsync();
    }
    #endregion

    #region BindingContext
    /// <summary>
    /// Starts as null! and is used by every handler without a null check, so it has to be set
    /// before any entry or tap event arrives.
    /// </summary>
    public MemberPageViewModel _PageViewModel { get; set; } = null!;
    #endregion

#region Events
    private async void EntryAsync_Lid_nrCompleted(object sender, EventArgs e)
    {
        try
        {
            MemberData temporaryData = await App.Engine.Database.GetrecordByLid_nrAsync(_PageViewModel.EnteredLid_nr).ConfigureAwait(false);
            // A record with an empty RowGuid marks a failed lookup; any other RowGuid is treated
            // as a found member.
            if (Guid.Empty != temporaryData.RowGuid)
            {
                _PageViewModel.MemberData = temporaryData; // Update member data if found.
                return;
            }

            // If we reach this point, member data was not found. Give the user
            // a chance to re-enter a valid Lid_nr.  User is warned only
            // after 3 attempts at entering a correct Lid_nr, the second
            // attempt is ignored.
            // We then clear the MemberData property and reset EnteredLid_nr,

            if (++_PageViewModel.Lid_nrChangedCount == 3)
            {
                await Shell.Current.DisplayAlertAsync(Translations.GetText("MemberPage.WrongLidNrTitle"), Translations.GetText("MemberPage.WrongLidNrMessage"), Translations.GetText("BrivevioOk")).ConfigureAwait(false);
            }
            // The failed number is cleared and the member data is reset to an initialized blank
            // record, so stale details from an earlier member are not shown.
            _PageViewModel.MemberData = new MemberData().Initialize();
            _PageViewModel.EnteredLid_nr = 0;
            EntryLid_nr.Focus(); // Focus the entry field for the member number.

            // After retry.
            temporaryData = await App.Engine.Database.GetrecordByLid_nrAsync(_PageViewModel.EnteredLid_nr).ConfigureAwait(false);
            if (Guid.Empty != temporaryData.RowGuid)
            {
                _PageViewModel.MemberData = temporaryData; // Update member data if found.
                return;
            }
            _PageViewModel.MemberData = new MemberData().Initialize();
            _PageViewModel.EnteredLid_nr = 0;
            EntryLid_nr.Focus(); // Focus the entry field for the member number.
        }
        catch (Exception ex)
        {
            App.HandleException(ex, nameof(MemberPage));
        }
    }

    private void EntryAsync_LessonNrCompleted(object sender, EventArgs e)
    {
        try
        {
            // The first collection entry whose Name equals the entered text wins. If nothing
            // matches, First throws, the handler reports the error, and LessonTypeNr keeps its
            // previous value.
            SearchType type = App.SearchTypeCollection.First(SearchType => SearchType.Name.CompareTo(_PageViewModel.EnteredLessonType) == 0);
            _PageViewModel.LessonTypeNr = type.Nr;
            EntryTime.Focus();
        }
        catch (Exception ex)
        {
            App.HandleException(ex, nameof(MemberPage));
        }
    }

    private async void CheckInAsync(object sender, TappedEventArgs e)
    {
        try
        {
            // CheckIn is possible only if first 3 data entry fields are completed.
            if ((_PageViewModel.EnteredLesson > 0) &&
                (_PageViewModel.EnteredLid_nr > 0) &&
                _PageViewModel.LessonTypeNr > 0)
            {
                // Check-in is disabled while the record is being saved and the armory call runs,
                // then it is enabled again below.
                _PageViewModel.CheckInReady = false;
                {
                    // Zero ticks is DateTime's default value, meaning no time was entered, so the
                    // current local time is used instead.
                    if (_PageViewModel.EnteredTime.Ticks == 0)
                    {
                        _PageViewModel.EnteredTime = DateTime.Now;
                    }
                    Attendance notSaved = new Attendance()
                    {
                        LessonType = _PageViewModel.LessonTypeNr,
                        Lid_NR = _PageViewModel.EnteredLid_nr,
                        Lesson = _PageViewModel.EnteredLesson,
                        Time = _PageViewModel.EnteredTime,
                        FullName = _PageViewModel.MemberData.Displayname,
                        SubmittedBy = _PageViewModel.SubmittedBy
                    };
                    // The attendance row is saved first, then the welcome alert is shown, and only
                    // after the alert is closed is the armory check-in called.
                    await App.Engine.Database.SaveAttendanceAsync(notSaved).ConfigureAwait(false);
                    await Shell.Current.DisplayAlert(Translations.GetText("You have been entered"), Translations.GetText("Welcome"), Translations.GetText("BrivevioOk")).ConfigureAwait(false);
                    await App.Engine.ArmoryInterface.CheckInToArmory(_PageViewModel.EnteredLid_nr, _PageViewModel.LessonTypeNr);


                    _PageViewModel.CheckInReady = true;
                    // The member number, the lesson and the member data are cleared for the next
                    // person, but LessonTypeNr and EnteredTime are kept.
                    _PageViewModel.EnteredLid_nr = 0;
                    _PageViewModel.EnteredLesson = 0;
                    _PageViewModel.MemberData = new MemberData().Initialize();
                }
                _PageViewModel.CheckInReady = true;
                return;
            }

            // Handle the case where required fields are not completed.
            if (_PageViewModel.EnteredLid_nr == 0)
            {
                await Shell.Current.DisplayAlert(Translations.GetText("HoldOn"), Translations.GetText("MissingLid_nr"), Translations.GetText("BrivevioOk")).ConfigureAwait(false);
                _PageViewModel.CheckInReady = true;
                EntryLid_nr.Focus();
                return;
            }

            if (_PageViewModel.EnteredLesson == 0)
            {
                await Shell.Current.DisplayAlert(Translations.GetText("HoldOn"), Translations.GetText("MissingLessonNr"), Translations.GetText("BrivevioOk")).ConfigureAwait(false);
                _PageViewModel.CheckInReady = true;
                EntryLesson.Focus();
                return;
            }

            if (_PageViewModel.LessonTypeNr == 0)
            {
                await Shell.Current.DisplayAlert(Translations.GetText("HoldOn"), Translations.GetText("MissingLessonType"), Translations.GetText("BrivevioOk")).ConfigureAwait(false);
                _PageViewModel.CheckInReady = true;
                EntryLessonType.Focus();
                return;
            }
            _PageViewModel.CheckInReady = true;
        }
        catch (Exception ex)
        {
            App.HandleException(ex, nameof(MemberPage));
        }
    }

    #endregion Events

    private void AskForPassword()
    {
        try
        {
            // The text is cleared on every call, whether the prompt is being shown or hidden.
            PasowordEntry.Text = String.Empty;
            // Each call flips visibility, so two calls in a row bring the prompt back to its
            // earlier state.
            _PageViewModel.AskForPasswordVisible = !_PageViewModel.AskForPasswordVisible;
        }
        catch (Exception ex)
        {
            App.HandleException(ex, nameof(MemberPage));
        }
    }
}
