using System.Diagnostics;
using Camera.MAUI;
using PrinoVex.Controls;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.TrainingRegister;
using PrinoVex.TrainingRegister.Controls;
using PrinoVex.TrainingRegisterViewModels;
using PrinoVex.Views;
using SkiaSharp;

namespace PrinoVex.Tests;

/// <summary>
/// The training register, range usage and enrolment from the start (issue 20): each job entered
/// through LoginPage's area button, on the app engine's own database.
/// </summary>
[Collection(nameof(StartTests))]
public sealed class RegisterStartTests : StartedProgramTest
{
    private static async Task<ShooterDataModel> Member(int number, string? role = null)
    {
        var member = new ShooterDataModel { Lid_NR = number, Naam = "Lid " + number, S_Lid = "lid", RowGuid = Guid.NewGuid() };
        if (role is not null)
            typeof(ShooterDataModel).GetProperty(role)!.SetValue(member, true);
        return (await App.Engine.Database.SaveMember(member, false))!;
    }

    private Page TopPage() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last());

    /// <summary>A member number typed on a page's member identification and ended with Enter.</summary>
    private void Type(Page page, string text) => _host.Invoke(() =>
    {
        var entry = page.FindByName<RegisterMemberControl>("RegisterMemberCtrl").FindByName<Entry>("MemberNumber");
        entry.Text = text;
        entry.SendCompleted();
        return true;
    });

    private void Click(Button button) => _host.Invoke(() => { button.SendClicked(); return true; });

    /// <summary>The attendance kiosk as LoginPage's kiosk button opens it, with range-usage reporting as asked.</summary>
    private async Task<(SignInOutPage Page, SignInOutPageViewModel ViewModel)> OpenKiosk(bool reportRangeUsage, int memberNumber)
    {
        PutBackStationRoles([false, true, true, true, true, false, true]);
        App.Engine.SetReportRangeUsage(reportRangeUsage);
        var page = Assert.IsType<SignInOutPage>(await LoginThrough("ImageButtonKioskMode", memberNumber));
        return (page, (SignInOutPageViewModel)page.BindingContext);
    }

    private async Task Run(Func<Task> test)
    {
        // The database as activation populates it (the attendance status types among it).
        await App.Engine.Database.CreateAdministrationData();
        bool[] roles = StationRoles();
        bool reporting = App.Engine.ReportRangeUsage;
        try
        {
            await test();
        }
        finally
        {
            PutBackStationRoles(roles);
            App.Engine.SetReportRangeUsage(reporting);
        }
    }

    /// <summary>A member's card scanned at the kiosk, until the kiosk has taken the scan.</summary>
    private async Task Scan(SignInOutPage page, SignInOutPageViewModel viewModel, ShooterDataModel member)
    {
        Type(page, member.Lid_NR.ToString());
        await Until(() => _host.Invoke(() => viewModel.LastMemberRowIDScanned) == member.RowGuid);
    }

    private static async Task<bool> SignedIn(ShooterDataModel member) =>
        await App.Engine.Database.GetAttendanceByMemberRowGuid(member.RowGuid, DateTime.Now.Date, (await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld")).RowGuid) is not null;

    private static async Task<Attendance?> SignedOut(ShooterDataModel member) =>
        await App.Engine.Database.GetAttendanceByMemberRowGuid(member.RowGuid, DateTime.Now.Date, (await App.Engine.Database.GetAttendanceStatusTypeByName("Afgemeld")).RowGuid);

    /// <summary>
    /// Point 1: the member who logged in at the kiosk is signed in, a second member scans in (a
    /// second scan within 20 seconds is refused); the first signs out, the second, with a club
    /// weapon on loan, is refused at sign-out with the alarm sound played.
    /// </summary>
    [Fact]
    public Task Kiosk_SignOutWithClubWeaponOnLoan_IsRefusedWithAlarm() => Run(async () =>
    {
        ShooterDataModel borrower = await Member(5101), other = await Member(5102);
        await App.Engine.Database.SaveWeapon(new Weapons { Name = "Glock 17", Available = false, MemberRowGuid = borrower.RowGuid }, false);
        var (page, viewModel) = await OpenKiosk(false, 5102);
        var audio = (Plugin.Maui.Audio.AudioManager)Plugin.Maui.Audio.AudioManager.Current;
        int players = audio.Players.Count;

        await Scan(page, viewModel, borrower);
        Assert.True(await SignedIn(borrower) && await SignedIn(other));
        Type(page, "5101");
        await Until(() => (_host.Invoke(() => viewModel.StatusMessage) ?? "").StartsWith("U heeft te snel"));
        Type(page, "5102");
        await Until(async () => await SignedOut(other) is not null);

        _host.Invoke(() => viewModel.LastMemberRowIDScannedTime = DateTime.Now.AddMinutes(-1));
        Type(page, "5101");
        await Until(() => _host.Invoke(() => viewModel.StatusMessage) == "Het clubwapen dient eerst teruggegeven te worden.");
        await Until(() => audio.Players.Count > players);
        Plugin.Maui.Audio.AudioPlayer alarm = audio.Players[players];
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "weapon_handedout_alarm.mp3")), alarm.Sound);
        Assert.Equal(1, alarm.PlayCount);
        Assert.True(await SignedIn(borrower));
    });

    /// <summary>
    /// A member who signed out today and scans again is told so, and the kiosk goes back to the
    /// scan.
    /// </summary>
    [Fact]
    public Task Kiosk_ScanAfterSignOut_IsToldAndBackToTheScan() => Run(async () =>
    {
        ShooterDataModel member = await Member(5104);
        var (page, viewModel) = await OpenKiosk(false, 5104);
        _host.Invoke(() => viewModel.LastMemberRowIDScannedTime = DateTime.Now.AddMinutes(-1));
        Type(page, "5104");
        await Until(async () => await SignedOut(member) is not null);

        Type(page, "5104");
        await Until(() => _host.Invoke(() => viewModel.StatusMessage) == "U bent vandaag al afgemeld.");
        await Until(() => _host.Invoke(() => viewModel.RegisterMemberCtrlIsVisible));
    });

    /// <summary>
    /// Point 2: with range-usage reporting on, the member who logged in at the kiosk signs out
    /// and reports the range, a large calibre, time slot, discipline, rounds and lane, stored with
    /// the attendance. A second member's second scan within 20 seconds is refused, and that member
    /// stays signed in. The range is open on Tuesday, Thursday and Saturday by the clock
    /// (RangeTimeControl), so the flow runs in a child process of this assembly whose clock
    /// libfaketime moves to the next open day.
    /// </summary>
    [Fact]
    public void Kiosk_RangeUsage_IsStoredWithTheSignOut()
    {
        int days = Enumerable.Range(0, 7).First(d => DateTime.Now.AddDays(d).DayOfWeek is DayOfWeek.Tuesday or DayOfWeek.Thursday or DayOfWeek.Saturday);
        using var child = Process.Start(new ProcessStartInfo("faketime", ["-f", $"+{days}d", "dotnet", typeof(SyncStation).Assembly.Location, "--range-day"]) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        Task<string> output = child.StandardOutput.ReadToEndAsync(), error = child.StandardError.ReadToEndAsync();
        bool exited = child.WaitForExit(TimeSpan.FromMinutes(3));
        if (!exited) child.Kill(true);
        Assert.True(exited && child.ExitCode == 0, output.Result + error.Result);
    }

    /// <summary>The range-usage flow in the child (SyncStation.Main's --range-day): 0 when it passes, else the exception printed and 1.</summary>
    internal static async Task<int> RangeDay()
    {
        try
        {
            using var test = new RegisterStartTests();
            await test.Run(test.RangeUsageOnAnOpenDay);
            return 0;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            return 1;
        }
    }

    private async Task RangeUsageOnAnOpenDay()
    {
        ShooterDataModel other = await Member(5201), shooter = await Member(5202);
        var (page, viewModel) = await OpenKiosk(true, 5202);
        await Scan(page, viewModel, other);
        Assert.True(await SignedIn(shooter) && await SignedIn(other));
        Type(page, "5201");
        await Until(() => (_host.Invoke(() => viewModel.StatusMessage) ?? "").StartsWith("U heeft te snel"));

        Type(page, "5202");
        await Until(() => TopPage() is RangeDetailsPage);
        var range = (RangeDetailsPage)TopPage();
        T Step<T>() where T : View => range.GetVisualTreeDescendants().OfType<T>().Single();
        Button Shown(Element view, string text) => view.GetVisualTreeDescendants().OfType<Button>().First(b => b.Text == text && b.IsVisible);

        await Until(() => _host.Invoke(() => range.GetVisualTreeDescendants().OfType<Button>().Any(b => b.Text == "Pistoolbaan" && ((View)b.Parent.Parent.Parent).IsVisible)));
        Click(_host.Invoke(() => Shown(range, "Pistoolbaan")));
        await Until(() => _host.Invoke(() => Step<HandgunCaliberSelectionControl>().IsVisible));
        Click(_host.Invoke(() => Shown(Step<HandgunCaliberSelectionControl>(), "9mm Luger")));
        await Until(() => _host.Invoke(() => Step<RangeTimeControl>().IsVisible));
        View slots = _host.Invoke(() => Step<RangeTimeControl>().Children.OfType<View>().Single(v => v.IsVisible));
        Button slot = _host.Invoke(() => slots.GetVisualTreeDescendants().OfType<Button>().First(b => b.Text.Contains(':')));
        Click(slot);
        await Until(() => _host.Invoke(() => Step<LargeHandgunDisciplineControle>().IsVisible));
        Click(_host.Invoke(() => Shown(Step<LargeHandgunDisciplineControle>(), "Sportpistool zwaar")));
        await Until(() => _host.Invoke(() => Step<AmountOfRoundsControl>().IsVisible));
        Click(_host.Invoke(() => Shown(Step<AmountOfRoundsControl>(), "10")));
        await Until(() => _host.Invoke(() => Step<HandgunRangeUsageControl>().IsVisible));
        await Task.Delay(800);
        Click(_host.Invoke(() => Shown(Step<HandgunRangeUsageControl>(), "Baan 3")));

        await Until(async () => await SignedOut(shooter) is not null);
        Attendance attendance = (await SignedOut(shooter))!;
        Assert.Equal((EnumRangeType.Handgun, "9mm Luger", "Sportpistool zwaar", 10, 3), (attendance.RangeType, attendance.Caliber, attendance.Discipline, attendance.Amount, attendance.RangeNumber));
        Assert.Equal(DateTime.Parse(slot.Text.Split('-')[0]), attendance.RangeStartTime);
        await Until(() => TopPage() == page);
        Assert.True(await SignedIn(other));
    }

    /// <summary>
    /// With range-usage reporting on, the sign-out scan of the member who logged in at the kiosk
    /// opens the range details page; leaving it with "Terug" cancels: the member stays signed in.
    /// </summary>
    [Fact]
    public Task Kiosk_RangeDetailsLeftWithTerug_KeepsTheMemberSignedIn() => Run(async () =>
    {
        ShooterDataModel shooter = await Member(5203);
        var (page, viewModel) = await OpenKiosk(true, 5203);

        Type(page, "5203");
        await Until(() => TopPage() is RangeDetailsPage);
        Page range = TopPage();
        Button back = _host.Invoke(() => range.GetVisualTreeDescendants().OfType<Button>().First(b => b.Text == "Terug"));
        await Until(() => _host.Invoke(() => back.IsVisible && ((View)back.Parent.Parent).IsVisible));
        Click(back);

        await Until(() => _host.Invoke(() => viewModel.StatusMessage) == "Geannuleerd");
        await Until(() => TopPage() == page);
        Assert.True(await SignedIn(shooter));
    });

    /// <summary>
    /// Point 3: on the canteen's cash page (opened from the canteen's menu by its manager) a card
    /// typed wrong is ignored, and a member who identifies is signed in.
    /// </summary>
    [Fact]
    public Task CanteenCashPage_MemberIdentifies_IsSignedIn() => Run(async () =>
    {
        await Member(5301, "CanteenManager");
        ShooterDataModel member = await Member(5302);
        PutBackStationRoles([false, true, true, true, true, false, true]);
        var canteen = Assert.IsType<Canteen.CanteenPage>(await LoginThrough("ImageButtonCanteen", 5301));
        var menu = _host.Invoke(() => canteen.FindByName<Canteen.Controls.MenuControl>("MenuCtrl"));
        Click(_host.Invoke(() => menu.FindByName<Button>("ButtonCashManagement")));
        await Until(() => TopPage() is Canteen.CashManagementPage);
        var cash = TopPage();
        Assert.True(_host.Invoke(() => cash.FindByName<RegisterMemberControl>("RegisterMemberCtrl").IsVisible));

        Type(cash, "53O2");
        await Task.Delay(300);
        Assert.False(await SignedIn(member));
        Type(cash, "5302");
        await Until(() => SignedIn(member));
    });

    /// <summary>An enrolment page opened from the kiosk's menu, its camera running and seeing <paramref name="frame"/>.</summary>
    private async Task<TPage> OpenFromKioskMenu<TPage>(int memberNumber, string menuButton, byte[] frame) where TPage : Page
    {
        var (kiosk, _) = await OpenKiosk(false, memberNumber);
        Click(_host.Invoke(() => kiosk.FindByName<MenuControl>("MenuCtrl").FindByName<Button>(menuButton)));
        await Until(() => TopPage() is TPage);
        var page = (TPage)TopPage();
        var camera = _host.Invoke(() => page.FindByName<CameraView>("CameraViewCtrl"));
        camera.Camera = new CameraInfo { Name = "ID", Position = CameraPosition.Back };
        await camera.StartCameraAsync();
        camera.ShowFrame(frame);
        return page;
    }

    /// <summary>A picture of the two machine-readable rows of a Dutch passport, each as a QR code.</summary>
    private static byte[] PassportPicture(string row1, string row2)
    {
        var writer = new ZXing.QrCode.QRCodeWriter();
        using var picture = new SKBitmap(660, 330);
        using (var canvas = new SKCanvas(picture))
            canvas.Clear(SKColors.White);
        int x = 10;
        foreach (string row in new[] { row1, row2 })
        {
            ZXing.Common.BitMatrix code = writer.encode(row, ZXing.BarcodeFormat.QR_CODE, 300, 300);
            for (int i = 0; i < 300; i++)
                for (int j = 0; j < 300; j++)
                    picture.SetPixel(x + i, 15 + j, code[i, j] ? SKColors.Black : SKColors.White);
            x += 330;
        }
        return picture.Encode(SKEncodedImageFormat.Png, 100).ToArray();
    }

    /// <summary>
    /// Point 4: an introducee with a passport photo, from the kiosk's menu: a member number typed
    /// wrong finds nobody, the member who brings the guest identifies, and the ID number entry is
    /// filled from the picture through the ID-card layouts the page loaded.
    /// </summary>
    [Fact]
    public Task Introducee_PassportPhoto_FillsTheIdNumber() => Run(async () =>
    {
        await Member(5401);
        var page = await OpenFromKioskMenu<EnrollMemberIntroduceePage>(5401, "ButtonIntroduceeRegistration",
            PassportPicture("P<NLDJANSEN<<JAN<<<<<<<<<<<<<<<<<<<<<<<<<<<<", "XN12345670NLD8001014F3001011<<<<<<<<<<<<<<02"));

        Type(page, "9999");
        await Task.Delay(300);
        Assert.False(_host.Invoke(() => page.FindByName<IdCardSelectorControl>("IdCardSelectorCtrl").IsVisible));
        Type(page, "5401");
        await Until(() => _host.Invoke(() => page.FindByName<IdCardSelectorControl>("IdCardSelectorCtrl").IsVisible));
        _host.Invoke(() =>
        {
            var selector = page.FindByName<IdCardSelectorControl>("IdCardSelectorCtrl");
            selector.IsPasportChecked = true;
            selector.FindByName<Button>("ButtonOkay").SendClicked();
            return true;
        });
        Click(_host.Invoke(() => page.FindByName<Button>("ButtonTakePhoto")));

        await Until(() => _host.Invoke(() => page.FindByName<Entry>("EntryIdNumber").Text) == "XN1234567");
    });

    /// <summary>A passport photo of which only the row with the number is read machine-readable still fills the ID number.</summary>
    [Fact]
    public Task Introducee_PassportPhotoWithOneRowRead_FillsTheIdNumber() => Run(async () =>
    {
        await Member(5402);
        var page = await OpenFromKioskMenu<EnrollMemberIntroduceePage>(5402, "ButtonIntroduceeRegistration",
            PassportPicture("PASPOORT", "XN12345670NLD8001014F3001011<<<<<<<<<<<<<<02"));
        Type(page, "5402");
        await Until(() => _host.Invoke(() => page.FindByName<IdCardSelectorControl>("IdCardSelectorCtrl").IsVisible));
        Click(_host.Invoke(() => page.FindByName<Button>("ButtonTakePhoto")));

        await Until(() => _host.Invoke(() => page.FindByName<Entry>("EntryIdNumber").Text) == "XN1234567");
    });

    /// <summary>
    /// Point 5: the training register menu opens the guest match shooter enrolment; a shooter
    /// enrolled there is stored as a guest match shooter.
    /// </summary>
    [Fact]
    public Task MatchShooter_FromTheKioskMenu_IsEnrolled() => Run(async () =>
    {
        await Member(5501);
        var page = await OpenFromKioskMenu<EnrollMatchShooterPage>(5501, "ButtonMatchShooterRegistration", [0xFF, 0xD8, 0xFF, 0xE0, 5, 5, 1]);
        Click(_host.Invoke(() => page.FindByName<Button>("ButtonTakePhoto")));
        var viewModel = (ViewModels.IDScanPageViewModel)_host.Invoke(() => page.BindingContext);
        await Until(() => File.Exists(viewModel.IdPhotoFilePath ?? ""));

        _host.Invoke(() =>
        {
            page.FindByName<Entry>("EntryGuestName").Text = "K. de Vries";
            page.FindByName<Entry>("EntryIdType").Text = "Paspoort";
            page.FindByName<Entry>("EntryIdNumber").Text = "NV7654321";
            page.FindByName<Entry>("EntryCityOfResidence").Text = "Deventer";
            page.FindByName<Entry>("EntryKnsaNumber").Text = "7654321";
            return true;
        });
        Click(_host.Invoke(() => page.FindByName<Button>("ButtonRegisterGuest")));
        await Until(async () => await App.Engine.Database.GetMemberData(7654321, false) is { IsGuestMatchShooter: true });
    });
}
