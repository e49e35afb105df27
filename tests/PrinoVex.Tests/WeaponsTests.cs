using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.WeaponsManagement;
using PrinoVex.WeaponsManagement.Controls;

namespace PrinoVex.Tests;

/// <summary>
/// The weapons management (weapon cleaning) through its page and controls, on the app engine's own
/// database (StartedProgramTest).
/// </summary>
[Collection(nameof(StartTests))]
public sealed class WeaponsTests : StartedProgramTest
{
    /// <summary>A club weapon handed out <paramref name="uses"/> times and not cleaned since.</summary>
    private static async Task<Weapons> WeaponUsed(int clubNumber, int uses, bool available = true)
    {
        var weapon = new Weapons { Name = "Clubwapen", WeaponClubNumber = clubNumber, WeaponVendor = "Glock", WeaponModel = "17", Available = available, RowGuid = Guid.NewGuid() };
        await App.Engine.Database.SaveWeapon(weapon, false);
        for (int i = 0; i < uses; i++)
            await App.Engine.Database.SaveWeaponsHandoutHistory(new WeaponsHandoutHistory { WeaponsRowGuid = weapon.RowGuid, MemberRowGuid = Guid.NewGuid(), HandoutDate = DateTime.Now, RowGuid = Guid.NewGuid() }, false);
        return weapon;
    }

    private List<WeaponsModel> Listed(WeaponCleaningControl cleaning) => _host.Invoke(() => cleaning.WeaponsList.ToList());

    /// <summary>
    /// The weapons management opens by the login page's route and lists the club weapons with
    /// their uses since cleaning; marking one cleaned stores the cleaning of all its hand-outs
    /// (the count goes to 0) and leaves the other weapon's hand-outs uncleaned.
    /// </summary>
    [Fact]
    public async Task Weapon_MarkedCleaned_StoresCleaning()
    {
        Weapons weapon = await WeaponUsed(7, 2);
        Weapons other = await WeaponUsed(8, 1);

        await _host.Invoke(() => Views.Routing.GoToAsync("WeaponsManagementPage"));
        var page = Assert.IsType<WeaponsManagementPage>(_host.Invoke(() => App.Page.Navigation.NavigationStack.LastOrDefault()));
        var cleaning = _host.Invoke(() => page.FindByName<WeaponCleaningControl>("WeaponCleaningCtrl"));
        await Until(() => Task.FromResult(Listed(cleaning).Count == 2));
        WeaponsModel listed = Listed(cleaning).Single(w => w.RowGuid == weapon.RowGuid);
        Assert.Equal(2, listed.UsageCount);
        Assert.Equal(" #007 - Glock 17 ( )", listed.FullWeaponDetail);

        bool cleaned = false;
        _host.Invoke(() =>
        {
            var control = new WeaponCleaningRowControl { SelectedWeapon = listed };
            control.OnWeaponCleaned += (_, _) => cleaned = true;
            control.FindByName<Button>("ButtonWeaponIsCleaned").SendClicked();
            return control;
        });
        await Until(() => Task.FromResult(cleaned));

        Assert.Equal(0, listed.UsageCount);
        Assert.Equal(0, await App.Engine.Database.GetWeaponNotCleanedCount(weapon.RowGuid));
        Assert.All(await App.Engine.Database.GetWeaponsHandoutHistoryByWeaponRowGuid(weapon.RowGuid), h => Assert.True(h.IsCleaned));
        Assert.Equal(1, await App.Engine.Database.GetWeaponNotCleanedCount(other.RowGuid));
    }

    /// <summary>
    /// The cleaning list puts weapons that are not available first, then the most used since
    /// cleaning; a new hand-out of a listed weapon raises its count in its row.
    /// </summary>
    [Fact]
    public async Task CleaningList_OrderAndCountFollowHandouts()
    {
        Weapons little = await WeaponUsed(1, 1);
        Weapons much = await WeaponUsed(2, 3);
        Weapons away = await WeaponUsed(3, 0, available: false);

        var cleaning = _host.Invoke(() => new WeaponCleaningControl());
        await Until(() => Task.FromResult(Listed(cleaning).Count == 3));
        Assert.Equal([away.RowGuid, much.RowGuid, little.RowGuid], Listed(cleaning).Select(w => w.RowGuid));

        WeaponsModel listed = Listed(cleaning)[2];
        _host.Invoke(() => new WeaponCleaningRowControl { SelectedWeapon = listed });
        await App.Engine.Database.SaveWeaponsHandoutHistory(new WeaponsHandoutHistory { WeaponsRowGuid = little.RowGuid, HandoutDate = DateTime.Now, RowGuid = Guid.NewGuid() }, false);
        await Until(() => Task.FromResult(_host.Invoke(() => listed.UsageCount) == 2));
    }
}
