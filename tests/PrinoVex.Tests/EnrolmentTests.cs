using Camera.MAUI;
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
    /// <summary>The match shooter page opened by its route, its camera running and seeing <paramref name="frame"/>.</summary>
    private async Task<EnrollMatchShooterPage> OpenMatchShooterPage(byte[] frame)
    {
        await _host.Invoke(() => Views.Routing.GoToAsync("EnrollMatchShooterPage"));
        var page = Assert.IsType<EnrollMatchShooterPage>(_host.Invoke(() => App.Page.Navigation.NavigationStack.LastOrDefault()));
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
}
