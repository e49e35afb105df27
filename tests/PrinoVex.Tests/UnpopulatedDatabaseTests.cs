using PrinoVex.Database.Models;
using PrinoVex.TrainingRegister;
using PrinoVex.TrainingRegister.Controls;

namespace PrinoVex.Tests;

/// <summary>
/// A database that activation did not populate: its tables stand, its administration data does
/// not (these run with StartTests).
/// </summary>
[Collection(nameof(StartTests))]
public sealed class UnpopulatedDatabaseTests : StartedProgramTest
{
    /// <summary>
    /// The database's start tells the engine that it needs its administration data; the engine's
    /// start (as once the licence has passed) reads the station's standalone choice, makes the
    /// data and opens the attendance kiosk, where a member signing in is stored as signed in.
    /// </summary>
    [Fact]
    public async Task EngineStart_ReadsTheStandaloneChoice_MakesTheAdministrationData_SoAKioskSignInIsStoredSignedIn()
    {
        bool[] roles = StationRoles();
        try
        {
            PutBackStationRoles([true, false, true, false, false, false, false]);
            await App.Engine.Database.SaveSetting(new Setting { Key = "StandAloneMode", Value = "0" }, false);
            await App.Engine.Database.SaveSetting(new Setting { Key = "LocalIP", Value = $"127.{Random.Shared.Next(1, 255)}.{Random.Shared.Next(0, 256)}.1" }, false);
            var member = (await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 4802, Name = "Jansen", RowGuid = Guid.NewGuid() }, false))!;

            await App.Engine.Start();
            Assert.False(App.Engine.IsStandAlone);
            await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) is SignInOutPage);
            var kiosk = (SignInOutPage)_host.Invoke(() => App.Page.Navigation.NavigationStack.Last());
            var entry = kiosk.FindByName<RegisterMemberControl>("RegisterMemberCtrl").FindByName<Entry>("MemberNumber");
            _host.Invoke(() => { entry.Text = "4802"; entry.SendCompleted(); return true; });

            Guid signedIn = Guid.Empty;
            await Until(async () => (signedIn = (await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld")).RowGuid) != Guid.Empty);
            await Until(async () => await App.Engine.Database.GetAttendanceByMemberRowGuid(member.RowGuid, DateTime.Now.Date, signedIn) is not null);

            // The kiosk returns to its scan view after its status delay; the database stays open until then.
            var viewModel = (TrainingRegisterViewModels.SignInOutPageViewModel)kiosk.BindingContext;
            await Until(() => _host.Invoke(() => viewModel.GridStatusMessageIsVisible));
            await Until(() => _host.Invoke(() => viewModel.RegisterMemberCtrlIsVisible && !viewModel.GridStatusMessageIsVisible));
            await Task.Delay(500);
        }
        finally
        {
            await App.Engine.MessageQueue.Suspend(false);
            await StopEngineMailPump();
            PutBackStationRoles(roles);
        }
    }
}
