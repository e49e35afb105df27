/*
 * Handles a tap on a member in the introducee list: the page swaps its visible controls, checks
 * whether that member already has an attendance today, and may ask again through a
 * platform-specific yes/no dialog. It then stores a new Attendance record whose fields depend on
 * which type is selected in the view model. The page's controls are driven by three visibility
 * flags on _PageViewModel, which are set together on entry, on cancel and by the back handler. A
 * separate photo method hides the manual-entry control while the camera runs.
 */
using Camera.MAUI;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using System.Threading.Tasks;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    public EnrollMemberIntroduceePage()
    {
    }

    private async Task registerAttendance(ShooterDataModel member)
    {
        // The three flags are switched before any await, so the overview and guest-details grid
        // appear while the database check runs.
        this._PageViewModel.RegisterMemberCtrlIsVisible = false;
        this._PageViewModel.MemberOverviewCtrlIsVisible = true;
        this._PageViewModel.GridGetGuestDetailsIsVisible = true;

        // Registreer de aanwezigheid van deze gast.
        bool isAlreadyRegistered = await App.Engine.Database.IsAttendanceRegistered(member.RowGuid, DateTime.Now.Date);
        if (isAlreadyRegistered)
        {
            // Starts at 0, so on a platform other than Android or WinUI no dialog is shown and the
            // code takes the same path as a result of 0.
            uint attendanceRegistration = uint.MinValue;
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                attendanceRegistration = await Util.MessageBox.YesNoNo(Resource.Data.Member_EnrollMemberIntroduceePage,
                                                            "Aanwezigheid reeds geregistreerd", "HelaasRegistreren", "WelRegistreren", null, $"Aanwezigheid voor {member.DisplayName} is eerder vandaag geregistreerd. Wilt u deze nogmaals registreren?");
            }
            else if (DeviceInfo.Platform == DevicePlatform.WinUI)
            {
                attendanceRegistration = await UI.Data.MessageBox.YesNoNo(Resource.Data.Member_EnrollMemberIntroduceePage,
                                                "Aanwezigheid reeds geregistreerd", "HelaasRegistreren", "WelRegistreren", null, $"Aanwezigheid voor {member.DisplayName} is eerder vandaag geregistreerd. Wilt u deze nogmaals registreren?");
            }
            // A result of 0 restores the three flags to their state before the tap and saves
            // nothing; any other value goes on to record a second attendance for today.
            if (attendanceRegistration == 0)
            {
                // Bent u er zeker van dat u niet nogmaals aanwezigheid wilt registeren? Ok, goede keus. We stoppen ermee. Registreren doen we dus niet meer...
                this._PageViewModel.RegisterMemberCtrlIsVisible = true;
                this._PageViewModel.MemberOverviewCtrlIsVisible = false;
                this._PageViewModel.GridGetGuestDetailsIsVisible = false;
                return;
            }
        }

        // DateOfVisit keeps the full timestamp, while the duplicate check above used only the
        // date.
        Attendance attendance = new Attendance();
        attendance.MemberShooterMainNumber = member.ShooterMainNumber;
        attendance.MemberRowGuid = member.RowGuid;
        attendance.DateOfVisit = DateTime.Now;

        // The selections are checked in order: type-spec, then gen-only, then all others. Only the
        // type-spec path sets StatusTypeRowGuid, taken from the selected status type.
        if (this._PageViewModel.GetIsTypeSpecSelected())
        {
            AttendanceStatusType statusType = await this._PageViewModel.GetTypeSpec();
            attendance.StatusTypeRowGuid = statusType.RowGuid;
            attendance = await App.Engine.Database.SaveAttendance(attendance, false);
        }
        else if (this._PageViewModel.GetIsTypeGenOnlySelected())
        {
            attendance = await App.Engine.Database.SaveAttendance(attendance, false);
        }
        else
        {
            if (this._PageViewModel.GetIsTypeMemOnlySelected())
            {
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    uint attendanceRegistration = await Util.MessageBox.YesNoNo(Resource.Data.Member_EnrollMemberIntroduceePage,
                                                                "Aanwezigheidsregistratie", "betalendlid", "gratislid", null, $"Register deze aanwezigheid als bezoek voor een betalend lid of als een gratis lid. Wilt u dit als een betalend lid registreren?");
                }
                else if (DeviceInfo.Platform == DevicePlatform.WinUI)
                {
                    uint attendanceRegistration = await UI.Data.MessageBox.YesNoNo(Resource.Data.Member_EnrollMemberIntroduceePage,
                                                                "Aanwezigheidsregistratie", "betalendlid", "gratislid", null, $"Register deze aanwezigheid als bezoek voor een betalend lid of als een gratis lid. Wilt u dit als een betalend lid registreren?");
                }
            }
            // Reached for every case that is neither type-spec nor gen-only, with
            // StatusTypeRowGuid left unset.
            attendance = await App.Engine.Database.SaveAttendance(attendance, false);
        }
    }

    private async Task automicRegisterEnroll(ShooterDataModel member)
    {
        // The manual-entry control stays hidden unless the photo result is not Success, in which
        // case it is shown again.
        this.bnvManuelEntries.IsVisible = false;

        CameraResult result = await App.Engine.CameraPhoto.TakePhotoAsync();
        if (result != CameraResult.Success)
        {
            this.bnvManuelEntries.IsVisible = true;
            return;
        }
    }

    /// <summary>
    /// Sets the same three flags as the cancel path in registerAttendance, returning to the
    /// registration control.
    /// </summary>
    private void OnEnrollMemberBackPage(object? sender, ItemTappedEventArgs e)
    {
        this._PageViewModel.RegisterMemberCtrlIsVisible = true;
        this._PageViewModel.MemberOverviewCtrlIsVisible = false;
        this._PageViewModel.GridGetGuestDetailsIsVisible = false;
    }

    private async void OnEnrollMemberIntroduceeTapped(object? sender, Syncfusion.Maui.ListView.ItemTappedEventArgs e)
    {
        // The tapped row's DataItem is cast to a MemberOverview, whose own DataItem holds the
        // member.
        Editors.MemberOverview? tappedCtrl = e.DataItem as Editors.MemberOverview;
        ShooterDataModel? member = tappedCtrl.DataItem;
        await this.registerAttendance(member);
        // Runs once registerAttendance returns, including when it returned early after a result of
        // 0.
        await this._PageViewModel.MemberData.Update(member);
    }
}
