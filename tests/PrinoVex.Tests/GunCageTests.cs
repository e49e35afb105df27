using Microsoft.Maui.Devices;
using PrinoVex.Database.Models;
using PrinoVex.GunCage.Controls;
using PrinoVex.Host;
using PrinoVex.Models;

namespace PrinoVex.Tests;

/// <summary>
/// The gun cage's jobs through its controls, on the app engine's own database (a data folder of
/// the test's own; the start sets the process-wide platform parts, so these run with StartTests).
/// </summary>
[Collection(nameof(StartTests))]
public sealed class GunCageTests : IDisposable
{
    private readonly string? _home = Environment.GetEnvironmentVariable("HOME");
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "PrinoVexGunCage-" + Guid.NewGuid());
    private readonly HostPlatform _host;

    public GunCageTests()
    {
        Directory.CreateDirectory(_folder);
        Environment.SetEnvironmentVariable("HOME", _folder);
        _host = new HostPlatform(DevicePlatform.WinUI);
        _host.Start();

        // The database the engine opens once the licence has passed (Engine.Start: InstantiateNew).
        string dbFile = Path.Combine(Directory.CreateDirectory(Core.Engine.GetBrivevioPath).FullName, "BrivevioAdmin.db3");
        File.WriteAllBytes(dbFile, []);
        App.Engine.InstantiateNew();
        App.Engine.Database.StartDatabase().GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        App.Engine.LockDbForBackup().GetAwaiter().GetResult();
        App.Engine.ReleaseDbForBackup();
        _host.Dispose();
        Environment.SetEnvironmentVariable("HOME", _home);
        Directory.Delete(_folder, true);
    }

    private static async Task Until(Func<Task<bool>> condition)
    {
        for (int i = 0; i < 100 && !await condition(); i++)
            await Task.Delay(50);
        Assert.True(await condition());
    }

    private static async Task<(ShooterDataModel member, Weapons weapon)> MemberAndClubWeapon()
    {
        ShooterDataModel member = (await App.Engine.Database.SaveMember(new ShooterDataModel { Lid_NR = 4711, Name = "Visser", RowGuid = Guid.NewGuid() }, false))!;
        var weapon = new Weapons { Name = "Clubpistool", WeaponClubNumber = 7, Available = true, Status = "Beschikbaar", RowGuid = Guid.NewGuid() };
        await App.Engine.Database.SaveWeapon(weapon, false);
        return (member, weapon);
    }

    /// <summary>
    /// The weapon is typed in by its club number and handed out: its hand-out is stored (the save
    /// answers new_registration) and the weapon is lent to the member; the hand-in control then
    /// takes it back from the member's list.
    /// </summary>
    [Fact]
    public async Task Weapon_HandedOut_ThenHandedIn()
    {
        var (member, weapon) = await MemberAndClubWeapon();
        var basket = _host.Invoke(() => new GunCageShoppingBasketModel { MemberRowGuid = member.RowGuid });
        bool next = false;

        var handout = _host.Invoke(() =>
        {
            var control = new WeaponsHandoutControl { GunCageShoppingBasket = basket };
            control.OnNext += (_, _) => next = true;
            control.WeaponNumber = "7";
            return control;
        });
        await Until(() => Task.FromResult(_host.Invoke(() => handout.SelectedWeapon.RowGuid) == weapon.RowGuid));
        _host.Invoke(() => { handout.FindByName<Button>("ButtonHandoutWeapon").SendClicked(); return true; });
        await Until(async () => !(await App.Engine.Database.GetWeaponByGuid(weapon.RowGuid)).Available);

        Weapons lent = await App.Engine.Database.GetWeaponByGuid(weapon.RowGuid);
        Assert.Equal(member.RowGuid, lent.MemberRowGuid);
        Assert.Equal("Uitgeleend", lent.Status);
        Assert.Equal(lent.WeaponsHandoutHistoryRowGuid, (await App.Engine.Database.GetWeaponHandoutHistoryByWeaponRowGuid(weapon.RowGuid)).RowGuid);
        Assert.True(await App.Engine.Database.HasLoanedWeapon(member.RowGuid));
        await Until(() => Task.FromResult(next));

        var handIn = _host.Invoke(() => new WeaponHandInControl { GunCageShoppingBasket = basket });
        _host.Invoke(() => { handIn.ReloadData(); return true; });
        await Until(() => Task.FromResult(_host.Invoke(() => handIn.FindByName<CollectionView>("lvWeapons").ItemsSource is List<Weapons> { Count: 1 })));
        _host.Invoke(() => { var list = handIn.FindByName<CollectionView>("lvWeapons"); list.SelectedItem = ((List<Weapons>)list.ItemsSource).Single(); return true; });
        await Until(() => Task.FromResult(_host.Invoke(() => handIn.SelectedWeapon.RowGuid) == weapon.RowGuid));
        _host.Invoke(() => { handIn.FindByName<Button>("ButtonNext").SendClicked(); return true; });
        await Until(async () => (await App.Engine.Database.GetWeaponByGuid(weapon.RowGuid)).Available);

        Assert.False(await App.Engine.Database.HasLoanedWeapon(member.RowGuid));
        Assert.Equal(Guid.Empty, (await App.Engine.Database.GetWeaponHandoutHistoryByWeaponRowGuid(weapon.RowGuid)).RowGuid);
    }
}
