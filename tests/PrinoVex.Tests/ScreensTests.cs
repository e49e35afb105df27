using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using PrinoVex.ControlsMobile;
using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Host;
using PrinoVex.Models;
using PrinoVex.ViewModels;

namespace PrinoVex.Tests;

/// <summary>
/// The app as the host starts it (no licence, so no background services), with its database as
/// the engine opens it (Documents/Brivevio/BrivevioAdmin.db3 with the database password), in a
/// temporary home folder.
/// The home folder is process-wide, so these tests run in the start's collection.
/// </summary>
public sealed class ScreensDatabase : IAsyncLifetime
{
    private readonly string? _home = Environment.GetEnvironmentVariable("HOME");
    public HostPlatform Host => _host;

    private readonly string _folder = Path.Combine(Path.GetTempPath(), "PrinoVexScreens-" + Guid.NewGuid());
    private HostPlatform _host = null!;

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("HOME", _folder);
        _host = new HostPlatform(DevicePlatform.WinUI);
        Directory.CreateDirectory(Engine.GetBrivevioPath);
        File.Create(Path.Combine(Engine.GetBrivevioPath, "BrivevioAdmin.db3")).Dispose();
        _host.Start();
        App.Engine.InstantiateNew();
        await App.Engine.Database.StartDatabase();
        await App.Engine.Database.CreateAdministrationData();
    }

    public Task DisposeAsync()
    {
        _host.Dispose();
        Environment.SetEnvironmentVariable("HOME", _home);
        return Task.CompletedTask;
    }
}

[Collection(nameof(StartTests))]
public class ScreensTests(ScreensDatabase database) : IClassFixture<ScreensDatabase>
{
    private static MemberPageViewModel NewViewModel() => new(NullLogger<MemberPageViewModel>.Instance);

    private static async Task<MemberPageViewModel> SavedMember(string name)
    {
        MemberPageViewModel viewModel = NewViewModel();
        await viewModel.NewMember();
        viewModel.MemberData.Naam = name;
        viewModel.MemberData.Geb_Dat = "31-12-1980";
        Assert.True(await viewModel.SaveToDB());
        return viewModel;
    }

    /// <summary>
    /// Start-up (job 2): the login page opens the member administration by its route.
    /// </summary>
    [Fact]
    public async Task LoginRoute_OpensTheMemberPage()
    {
        await database.Host.Invoke(() => PrinoVex.Views.Routing.GoToAsync("MemberPage"));

        Page? page = database.Host.Invoke(() => App.Page.Navigation.NavigationStack.LastOrDefault());
        Assert.IsType<PrinoVex.Views.MemberPage>(page);
    }

    /// <summary>
    /// Member administration (jobs 10, 11): a new member on the member page takes the first free
    /// member number and is saved through the page's view model.
    /// </summary>
    [Fact]
    public async Task MemberPage_NewMemberIsSavedUnderAFreeNumber()
    {
        MemberPageViewModel viewModel = await SavedMember("Jansen");
        int number = viewModel.MemberData.Lid_nr;

        ShooterDataModel stored = await App.Engine.Database.GetMemberDataByMemberID(number);
        Assert.Equal("Jansen", stored.Naam);
        Assert.Equal(new DateTime(1980, 12, 31), stored.Geb_Dat);
        Assert.DoesNotContain(number, await App.Engine.Database.GetAvailableMemberIDs());

        MemberPageViewModel next = await SavedMember("Bakker");
        Assert.NotEqual(number, next.MemberData.Lid_nr);
    }

    /// <summary>
    /// Undo (job 12) loads the stored member again; delete and reactivate (job 13) mark the row,
    /// and a deleted member is left out of browsing unless deleted members are shown.
    /// </summary>
    [Fact]
    public async Task MemberPage_UndoDeleteAndReactivate()
    {
        MemberPageViewModel viewModel = await SavedMember("De Vries");
        Guid rowGuid = viewModel.MemberData.RowGuid;
        int number = viewModel.MemberData.Lid_nr;

        viewModel.MemberData.Naam = "Gewijzigd";
        await viewModel.CancelUpdates();
        Assert.Equal("De Vries", viewModel.MemberData.Naam);

        Assert.True(await App.Engine.Database.DeleteMemberData(rowGuid));
        Assert.True((await App.Engine.Database.GetMemberDataByMemberID(number)).IsDeleted);
        Assert.NotEqual(number, (await App.Engine.Database.GetNextMember(number - 1)).Lid_NR);
        Assert.Equal(number, (await App.Engine.Database.GetNextMember(number - 1, true)).Lid_NR);

        Assert.True(await App.Engine.Database.ReactivateMemberData(rowGuid));
        Assert.False((await App.Engine.Database.GetMemberDataByMemberID(number)).IsDeleted);
        Assert.False(await App.Engine.Database.ReactivateMemberData(Guid.NewGuid()));
    }

    /// <summary>
    /// E-mail (job 75): the BCC address the settings control saves is the one the contribution
    /// letters read (BccMailServicesSettings.BccAddress), and a new control loads it back.
    /// </summary>
    [Fact]
    public async Task BccMailSettings_SavedAddressIsReadByTheMailAndTheControl()
    {
        BccMailSettingsControl control = new() { BccAddress = "kopie@club.test" };
        await control.Save();

        Setting setting = await App.Engine.Database.LoadSetting(nameof(BccMailServicesSettings));
        Assert.Equal("kopie@club.test", JsonConvert.DeserializeObject<BccMailServicesSettings>(setting.Value)!.BccAddress);

        BccMailSettingsControl reopened = new();
        for (int i = 0; i < 50 && reopened.BccAddress != "kopie@club.test"; i++)
            await Task.Delay(100);
        Assert.Equal("kopie@club.test", reopened.BccAddress);
    }

    /// <summary>
    /// PIN reset (job 7): the reset code is Base64 text; a code that is not Base64 decodes to
    /// nothing rather than failing.
    /// </summary>
    [Fact]
    public void PinReset_CodeDecodes_AndAWrongCodeGivesNothing()
    {
        Assert.Equal("abc", Encryption.Decrypt("YWJj"));
        Assert.Equal(string.Empty, Encryption.Decrypt("not base64!"));
    }
}
