using Camera.MAUI;
using PrinoVex.Controls;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.TrainingRegister;
using PrinoVex.TrainingRegister.Controls;
using PrinoVex.ViewModels;
using PrinoVex.Views;

namespace PrinoVex.Tests;

/// <summary>
/// Enrolment of guests (issue 7, shared/JOBS.md section 3) through the enrolment pages, on the app
/// engine's own database (StartedProgramTest).
/// </summary>
[Collection(nameof(StartTests))]
public sealed class EnrolmentTests : StartedProgramTest
{
    /// <summary>
    /// The match shooter page pushed as the training register menu's handler pushes it
    /// (MenuControl.Buttons's WedstrijdSchutterInschrijvenClick), its camera running and seeing <paramref name="frame"/>.
    /// </summary>
    private async Task<EnrollMatchShooterPage> OpenMatchShooterPage(byte[] frame)
    {
        var page = _host.Invoke(() => new EnrollMatchShooterPage());
        await _host.Invoke(() => App.Page.Navigation.PushAsync(page));
        var camera = _host.Invoke(() => page.FindByName<CameraView>("CameraViewCtrl"));
        camera.Camera = new CameraInfo { Name = "ID", Position = CameraPosition.Back };
        await camera.StartCameraAsync();
        camera.ShowFrame(frame);
        return page;
    }

    private void Enter(Page page, string entry, string text) => _host.Invoke(() => page.FindByName<Entry>(entry).Text = text);

    /// <summary>
    /// A guest match shooter enrols on the page: the ID photo is taken from the camera, the entries
    /// filled, and Aanmelden stores the shooter as a guest match shooter under the KNSA number, with
    /// the photo; the page is then emptied for the next shooter.
    /// </summary>
    [Fact]
    public async Task MatchShooter_Enrolled_IsStoredAsGuestWithPhoto()
    {
        byte[] photo = [0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4];
        EnrollMatchShooterPage page = await OpenMatchShooterPage(photo);
        var viewModel = Assert.IsType<IDScanPageViewModel>(_host.Invoke(() => page.BindingContext));

        _host.Invoke(() => { page.FindByName<Button>("ButtonTakePhoto").SendClicked(); return true; });
        await Until(() => File.Exists(viewModel.IdPhotoFilePath ?? ""));

        Enter(page, "EntryGuestName", "J. Jansen");
        Enter(page, "EntryIdType", "Paspoort");
        Enter(page, "EntryIdNumber", "NX12345678");
        Enter(page, "EntryCityOfResidence", "Utrecht");
        Enter(page, "EntryKnsaNumber", "1234567");
        _host.Invoke(() => { page.FindByName<Button>("ButtonRegisterGuest").SendClicked(); return true; });

        await Until(async () => await App.Engine.Database.GetMemberData(1234567, false) is { Lid_NR: 1234567 });
        var shooter = (await App.Engine.Database.GetMemberData(1234567, false))!;
        Assert.True(shooter.IsGuestMatchShooter);
        Assert.Equal("J. Jansen", shooter.Naam);
        Assert.Equal("NX12345678", shooter.Nummer_ID);
        Assert.Equal("Paspoort", shooter.Paspoort_ID_kaart_Rijbewijs);
        Assert.Equal("Utrecht", shooter.Woonplaats);
        Assert.Equal(Convert.ToBase64String(photo), shooter.Afbeelding);
        await Until(() => _host.Invoke(() => viewModel.KnsaNumber == 0 && string.IsNullOrEmpty(viewModel.GuestName)));
    }

    /// <summary>
    /// A KNSA number of fewer than four digits is no complete entry: Aanmelden stores nothing, and
    /// the page is emptied as after every Aanmelden.
    /// </summary>
    [Fact]
    public async Task MatchShooter_ShortKnsaNumber_IsNotStored()
    {
        EnrollMatchShooterPage page = await OpenMatchShooterPage([0xFF, 0xD8, 1]);
        var viewModel = Assert.IsType<IDScanPageViewModel>(_host.Invoke(() => page.BindingContext));
        _host.Invoke(() => { page.FindByName<Button>("ButtonTakePhoto").SendClicked(); return true; });
        await Until(() => File.Exists(viewModel.IdPhotoFilePath ?? ""));

        Enter(page, "EntryGuestName", "P. Pietersen");
        Enter(page, "EntryIdType", "Rijbewijs");
        Enter(page, "EntryIdNumber", "5012345678");
        Enter(page, "EntryCityOfResidence", "Zwolle");
        Enter(page, "EntryKnsaNumber", "999");
        _host.Invoke(() => { page.FindByName<Button>("ButtonRegisterGuest").SendClicked(); return true; });

        await Until(() => _host.Invoke(() => string.IsNullOrEmpty(viewModel.GuestName)));
        Assert.Null(await App.Engine.Database.GetMemberData(999, false));
    }

    private static async Task<ShooterDataModel> Member(int number, string category = "lid", bool guestMatchShooter = false)
    {
        var member = new ShooterDataModel { RowGuid = Guid.NewGuid(), Lid_NR = number, Naam = "Lid " + number, S_Lid = category, IsGuestMatchShooter = guestMatchShooter };
        await App.Engine.Database.SaveMember(member, false);
        return member;
    }

    private Page? TopPage() => _host.Invoke(() => App.Page.Navigation.NavigationStack.LastOrDefault());

    /// <summary>
    /// The introducee registration opened from the attendance kiosk's menu, its camera seeing an ID, and
    /// the member of <paramref name="memberNumber"/> identified as the one who brings the guest.
    /// </summary>
    private async Task<(EnrollMemberIntroduceePage Page, IDScanPageViewModel ViewModel)> OpenIntroduceePage(int memberNumber)
    {
        await _host.Invoke(() => Views.Routing.GoToAsync("AttendanceKioskPage"));
        var kiosk = Assert.IsType<SignInOutPage>(TopPage());
        _host.Invoke(() => { kiosk.FindByName<MenuControl>("MenuCtrl").FindByName<Button>("ButtonIntroduceeRegistration").SendClicked(); return true; });
        await Until(() => TopPage() is EnrollMemberIntroduceePage);
        var page = (EnrollMemberIntroduceePage)TopPage()!;
        var viewModel = Assert.IsType<IDScanPageViewModel>(_host.Invoke(() => page.BindingContext));

        var camera = _host.Invoke(() => page.FindByName<CameraView>("CameraViewCtrl"));
        camera.Camera = new CameraInfo { Name = "ID", Position = CameraPosition.Back };
        await camera.StartCameraAsync();
        camera.ShowFrame([0xFF, 0xD8, 0xFF, 0xE0, 9, 8, 7]);

        _host.Invoke(() => { page.FindByName<RegisterMemberControl>("RegisterMemberCtrl").SetMemberID(memberNumber); return true; });
        return (page, viewModel);
    }

    /// <summary>The guest's passport chosen and photographed and the guest's details entered.</summary>
    private async Task EnterGuest(EnrollMemberIntroduceePage page, IDScanPageViewModel viewModel, string firstNames, string surname, string idNumber)
    {
        _host.Invoke(() =>
        {
            var selector = page.FindByName<IdCardSelectorControl>("IdCardSelectorCtrl");
            selector.IsPasportChecked = true;
            selector.FindByName<Button>("ButtonOkay").SendClicked();
            return true;
        });
        await Until(() => _host.Invoke(() => viewModel.IdTypeString == "Paspoort"));
        _host.Invoke(() => { page.FindByName<Button>("ButtonTakePhoto").SendClicked(); return true; });
        await Until(() => File.Exists(viewModel.IdPhotoFilePath ?? ""));

        Enter(page, "EntryGuestName", firstNames);
        Enter(page, "EntryMemberName", surname);
        Enter(page, "EntryCityOfResidence", "Amersfoort");
        Enter(page, "EntryIdNumber", idNumber);
    }

    /// <summary>
    /// A member brings a guest: opened from the kiosk's menu, the member identifies, the guest's
    /// passport is photographed and the details entered; Registreren stores the guest in the
    /// introducee register under the member, with the photo, and closes the page.
    /// </summary>
    [Fact]
    public async Task Introducee_Registered_IsStoredUnderTheMember()
    {
        ShooterDataModel member = await Member(4711);
        var (page, viewModel) = await OpenIntroduceePage(4711);
        await Until(() => _host.Invoke(() => viewModel.MemberData?.RowGuid == member.RowGuid));

        await EnterGuest(page, viewModel, "Jan Piet", "Jansen", "NX1234567");
        _host.Invoke(() => { page.FindByName<Button>("ButtonRegisterGuest").SendClicked(); return true; });

        await Until(() => TopPage() is SignInOutPage);
        IntroduceeRegister guest = Assert.Single(await App.Engine.Database.GetRegisteredIntroducees(DateTime.Today));
        Assert.Equal(member.RowGuid, guest.MemberRowGuid);
        Assert.Equal(("Jansen", "Jan Piet", "J.P.", "Amersfoort"), (guest.SurName, guest.FirstName, guest.Initials, guest.CityOfResidence));
        Assert.Equal(("Paspoort", "NX1234567"), (guest.IdType, guest.IdNumber));
        Assert.Equal(Convert.ToBase64String([0xFF, 0xD8, 0xFF, 0xE0, 9, 8, 7]), guest.IdFrontPage);
    }

    private void Register(EnrollMemberIntroduceePage page) => _host.Invoke(() => { page.FindByName<Button>("ButtonRegisterGuest").SendClicked(); return true; });

    /// <summary>
    /// The guest entered on a newly opened page for member 4711 and Registreren clicked; a stored guest
    /// closes the page. A refused one leaves it open behind the alert (which no one answers here), and
    /// it is closed by hand.
    /// </summary>
    private async Task RegisterGuest(string firstNames, string surname, bool refused = false)
    {
        var (page, viewModel) = await OpenIntroduceePage(4711);
        await Until(() => _host.Invoke(() => viewModel.MemberData != null));
        await EnterGuest(page, viewModel, firstNames, surname, "NX7654321");
        Register(page);
        if (refused)
        {
            await Until(() => _host.Invoke(() => page.FindByName<ProgressBar>("ProgressBar").IsVisible));
            await _host.Invoke(() => page.Navigation.PopAsync());
        }
        await Until(() => TopPage() is SignInOutPage);
    }

    /// <summary>
    /// Two guests of one member on one day are both stored; the first guest registered again that day
    /// is refused. (The guest after the refused one also shows that the refused one was not stored
    /// later: the checks and the save go through the database in turn.)
    /// </summary>
    [Fact]
    public async Task Introducees_OfOneDay_AreEachStoredOnce()
    {
        await Member(4711);
        await RegisterGuest("Jan", "Jansen");
        await RegisterGuest("Jan", "Jansen", refused: true);
        await RegisterGuest("Els", "Bakker");

        List<IntroduceeRegister> guests = await App.Engine.Database.GetRegisteredIntroducees(DateTime.Today);
        Assert.Equal(["Bakker", "Jansen"], guests.Select(g => g.SurName).Order());
    }

    /// <summary>A guest who came three times in the last year is refused a fourth visit; another guest is not.</summary>
    [Fact]
    public async Task Introducee_FourthVisitInAYear_IsRefused()
    {
        ShooterDataModel member = await Member(4711);
        foreach (int daysAgo in new[] { 20, 100, 300 })
            await App.Engine.Database.SaveIntroduceeRegister(new IntroduceeRegister { RowGuid = Guid.NewGuid(), MemberRowGuid = member.RowGuid, EntryDate = DateTime.Today.AddDays(-daysAgo), FirstName = "Jan", SurName = "Jansen", Initials = "J." }, false);

        await RegisterGuest("Jan", "Jansen", refused: true);
        await RegisterGuest("Els", "Bakker");

        Assert.Equal(["Bakker"], (await App.Engine.Database.GetRegisteredIntroducees(DateTime.Today)).Select(g => g.SurName));
    }

    /// <summary>
    /// Without a member who brings the guest nothing is stored; once the member identified, the same
    /// entry is stored under that member.
    /// </summary>
    [Fact]
    public async Task Introducee_WithoutTheMemberWhoBringsThem_IsNotStored()
    {
        ShooterDataModel member = await Member(4711);
        var (page, viewModel) = await OpenIntroduceePage(999);
        await EnterGuest(page, viewModel, "Jan", "Jansen", "NX1234567");
        Register(page);
        Assert.IsType<EnrollMemberIntroduceePage>(TopPage());

        _host.Invoke(() => { page.FindByName<RegisterMemberControl>("RegisterMemberCtrl").SetMemberID(4711); return true; });
        await Until(() => _host.Invoke(() => viewModel.MemberData != null));
        Register(page);

        await Until(() => TopPage() is SignInOutPage);
        Assert.Equal(member.RowGuid, Assert.Single(await App.Engine.Database.GetRegisteredIntroducees(DateTime.Today)).MemberRowGuid);
    }

    /// <summary>An aspirant member and a guest match shooter may not bring a guest: the page does not take them as the member.</summary>
    [Theory]
    [InlineData("aspirant", false)]
    [InlineData("lid", true)]
    public async Task Member_WhoMayNotBringAGuest_IsNotTaken(string category, bool guestMatchShooter)
    {
        await Member(4712, category, guestMatchShooter);
        ShooterDataModel allowed = await Member(4711);
        var (page, viewModel) = await OpenIntroduceePage(4712);
        var taken = new List<Guid>();
        viewModel.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(viewModel.MemberData) && viewModel.MemberData != null) taken.Add(viewModel.MemberData.RowGuid); };

        _host.Invoke(() => { page.FindByName<RegisterMemberControl>("RegisterMemberCtrl").SetMemberID(4711); return true; });
        await Until(() => _host.Invoke(() => viewModel.MemberData?.RowGuid == allowed.RowGuid));
        Assert.Equal([allowed.RowGuid], taken);
    }
}
