/*
 * Lets a member enter a member ID, records that member's attendance for today if it is not already
 * recorded, and shows the member and the cash management section.
 * RegisterMemberCtrl_OnMemberIdSubmitted hands the ID to CLTNotifyEventCallback, which fills the
 * shared view model on the main thread and then calls Load. Load decides whether the cash section
 * is visible, and the delay trigger calls Load again after a successful registration. When the
 * cash control reports a sales change, the page reloads the sales totals and cash corrections into
 * the same view model.
 */
using PrinoVex.Database.Models;
using PrinoVex.GunCage.PageViewModels;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.TrainingRegister;

namespace PrinoVex.Canteen;

public partial class CashManagementPage : ContentPage
{
    private readonly CashManagementPageViewModel _PageViewModel;
    /// <summary>
    /// Fires TriggerOnDelayCompleted_OnTriggered, which re-runs Load; it is armed with a 2000 delay
    /// only after an attendance is saved.
    /// </summary>
    private readonly TriggerOnDelayCompleted _TriggerOnDelayCompleted;

    private bool CashManagementIsValid { get; set; }

    public CashManagementPage()
    {
        InitializeComponent();

        // All three sections start hidden until a member has been submitted.
        _PageViewModel = new CashManagementPageViewModel
        {
            MemberOverviewCtrlIsVisible = false,
            GridStatusMessageIsVisible = false,
            CashManagementIsVisible = false
        };

        BindingContext = _PageViewModel;

        _TriggerOnDelayCompleted = new TriggerOnDelayCompleted(0, TriggerOnDelayCompleted_OnTriggered);
    }

    private async void CLTNotifyEventCallback(int MemberID)
    {
        await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // The session is reset before the new member's data is copied in, so values from the
            // previous member are replaced.
            ShooterDataModel _MemberData = await App.Engine.Database.GetMemberDataByMemberID(MemberID, true);

            await _PageViewModel.ResetSessionAsync();
            await _PageViewModel.MemberData.Update(_MemberData);
            _PageViewModel.MemberRowGuid = _MemberData.RowGuid;

            // Immediately proceed with the presentation.
            _PageViewModel.RegisterMemberCtrlIsVisible = false;
            _PageViewModel.MemberOverviewCtrlIsVisible = true;

            // The check uses the member's row guid and today's date, so this page creates at most
            // one attendance per member per day.
            var _AttendanceRegistered = await App.Engine.Database.IsAttendanceRegistered(_MemberData.RowGuid, DateTime.Now.Date);

            // Check if it already exists.
            if (_AttendanceRegistered == false)
            {
                var _DatabaseEngine = App.Engine.Database;
                var _Attendance = new Attendance()
                {
                    MemberRowGuid = _MemberData.RowGuid,
                    EntryDate = DateTime.Now
                };

                // The status type is looked up by its name, and its row guid is stored on the
                // attendance.
                AttendanceStatusType _AttendanceStatusType =
                    await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld");
                _Attendance.StatusTypeRowGuid = _AttendanceStatusType.RowGuid;

                _Attendance = await _DatabaseEngine.SaveAttendance(_Attendance, false);

                // An ID of 0 after saving is treated as a failed save and shows the alert instead.
                if (_Attendance.ID != 0)
                {
                    _PageViewModel.StatusMessage = await App.Engine.Database.GetAttendanceStatus(_Attendance);
                    // The message grid is shown only when the status text is not blank.
                    _PageViewModel.GridStatusMessageIsVisible = !string.IsNullOrWhiteSpace(_PageViewModel.StatusMessage);
                    _PageViewModel.StatusMessageColor = Colors.Green;
                    _TriggerOnDelayCompleted.SetDelay(2000);
                }
                else
                {
                    await DisplayAlertAsync("Schutter niet aangemeld.", "Neem contact op met het bestuur of de beheerder; er is iets fout gegaan bij het aanmelden",
                        "Okay");
                }
            }
        });

        // Runs after the main-thread block has finished, whether or not an attendance was created.
        await Load();
    }

    /// <summary>
    /// Contains no awaits, so it completes synchronously.
    /// </summary>
    private async Task Load()
    {
        _PageViewModel.GridStatusMessageIsVisible = false;
        // A member ID above 0 shows the cash section; for example, an ID of 0 keeps it hidden.
        _PageViewModel.CashManagementIsVisible = _PageViewModel.MemberData.ID > 0;
    }

    private async void TriggerOnDelayCompleted_OnTriggered()
    {
        await Load();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
    }

    #region Page Events

    private async void ButtonClose_Clicked(object? sender, EventArgs e)
    {
        await Navigation.PopAsync();
        CashManagementIsValid = true;
    }

    #endregion Page Events

    #region RegisterMemberControl Events

    private void RegisterMemberCtrl_OnMemberIdSubmitted(int MemberID)
    {
        CLTNotifyEventCallback(MemberID);
    }

    #endregion RegisterMemberControl Events

    #region CashManagementControl Events

    private void CashManagementControl_OnSalesChanged(GunCage.Controls.CashManagementControl source, EventArgs args)
    {
        // The task is discarded, and the handler returns before the totals arrive. Each query is
        // awaited in turn, one after another.
        _ = Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
        {
            _PageViewModel.SalesTotal = await App.Engine.Database.GetSalesAmountByType(EnumPaymentType.cash);
            _PageViewModel.IdealSalesTotal = await App.Engine.Database.GetSalesAmountByType(EnumPaymentType.ideal);
            _PageViewModel.CreditSalesTotal = await App.Engine.Database.GetSalesAmountByType(EnumPaymentType.credit);
            // The end-of-day and start corrections, plus both start amounts, are all queried with
            // the current date and time.
            _PageViewModel.CashCorrectionEOB = await App.Engine.Database.CashCorrectionEOD(DateTime.Now);
            _PageViewModel.CashCorrectionSOB = await App.Engine.Database.CashCorrection(DateTime.Now);
            _PageViewModel.StartAmountPreviousReport = await App.Engine.Database.GetStartAmountPreviousReport(DateTime.Now);
            _PageViewModel.StartAmount = await App.Engine.Database.GetSalesDataStartAmount(DateTime.Now);
        });
    }

    #endregion CashManagementControl Events
}
