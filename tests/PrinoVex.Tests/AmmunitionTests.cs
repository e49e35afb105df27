using PrinoVex.Database.Models;
using PrinoVex.GunCage.Controls;
using PrinoVex.Models;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.ListView;

namespace PrinoVex.Tests;

/// <summary>
/// The ammunition management of the settings page, on the started program (the start sets the
/// process-wide platform parts, so these run with StartTests).
/// </summary>
[Collection(nameof(StartTests))]
public sealed class AmmunitionTests : StartedProgramTest
{
    /// <summary>
    /// The ammunition management of the settings page as the login's SettingsPage route opens
    /// it, once its caliber, category and ammunition lists are loaded.
    /// </summary>
    private async Task<(AmmunitionManagementControl control, Caliber caliber)> OpenControl(Ammunition? stock)
    {
        Caliber caliber = await App.Engine.Database.SaveCaliber(new Caliber { RowGuid = Guid.NewGuid(), Name = "9mm" }, false);
        var category = await App.Engine.Database.SaveAmmunitionCategory(new AmmunitionCategories { RowGuid = Guid.NewGuid(), Name = "Patronen", CaliberRowGuid = caliber.RowGuid, IsForSale = true }, false);
        if (stock != null)
        {
            stock.CaliberRowGuid = caliber.RowGuid;
            stock.AmmunitionCategoryRowGuid = category.RowGuid;
            await App.Engine.Database.SaveAmmunition(stock, false);
        }

        await _host.Invoke(() => Views.Routing.GoToAsync("SettingsPage"));
        var control = _host.Invoke(() => Assert.IsType<Settings.SettingsPage>(App.Page.Navigation.NavigationStack.Last()).FindByName<AmmunitionManagementControl>("AmmunitionManagementCtrl"));
        await Until(() => _host.Invoke(() => control.CaliberList.Count == 1 && control.AmmunitionList.Count == (stock == null ? 0 : 1)));
        return (control, caliber);
    }

    private static void Type(AmmunitionManagementControl control, string entry, string text) => control.FindByName<Entry>(entry).Text = text;

    private void Save(AmmunitionManagementControl control) =>
        _host.Invoke(() => { control.FindByName<ImageButton>("ButtonSave").SendClicked(); return true; });

    /// <summary>
    /// A stock correction: the ammunition picked from the list fills the form, the counted amount
    /// typed over it is saved onto that same row, which the list then shows; the form starts a new item.
    /// </summary>
    [Fact]
    public async Task StockCorrection_SavesTheCountOnTheChosenAmmunition()
    {
        var stock = new Ammunition { RowGuid = Guid.NewGuid(), Description = "FMJ", Vendor = "Geco", Grain = "124", Amount = 100, AmountPerUnit = 50, Price = 12.5, DisplayOrder = 1 };
        var (control, caliber) = await OpenControl(stock);

        _host.Invoke(() =>
        {
            control.FindByName<SfListView>("AmmunitionListView").SelectedItem = control.AmmunitionList[0];
            control.FindByName<SfComboBox>("comboBoxCaliber").SelectedItem = control.CaliberList[0];
            return true;
        });
        Assert.Equal("100", _host.Invoke(() => control.FindByName<Entry>("EntryAmmunitionAmmount").Text));
        _host.Invoke(() => { Type(control, "EntryAmmunitionAmmount", "150"); return true; });
        Save(control);

        await Until(() => App.Engine.Database.GetAmmunitionByGuid(stock.RowGuid).Result.Amount == 150);
        Ammunition stored = Assert.Single(await App.Engine.Database.GetAmmunition());
        Assert.Equal(("FMJ", "Geco", 50u, 12.5, caliber.RowGuid), (stored.Description, stored.Vendor, stored.AmountPerUnit, stored.Price, stored.CaliberRowGuid));
        await Until(() => _host.Invoke(() => control.AmmunitionList.Single().Amount == 150 && control.AmmunitionStock.RowGuid == Guid.Empty));
    }
    /// <summary>
    /// A new ammunition is stored only with a caliber chosen and numbers that parse: without the
    /// caliber, or with a price that is not a number, nothing is stored; then it is stored as a
    /// new row of its own.
    /// </summary>
    [Fact]
    public async Task NewAmmunition_NeedsCaliberAndNumbers()
    {
        var (control, caliber) = await OpenControl(null);
        _host.Invoke(() =>
        {
            foreach (var (entry, text) in new[] { ("EntryAmmunitionDescription", "Match"), ("EntryPrice", "14"), ("EntryAmmunitionAmmount", "200"), ("EntryQuantityPerUnit", "50"), ("EntryDisplayOrder", "2") })
                Type(control, entry, text);
            return true;
        });
        Save(control);
        await Task.Delay(300);
        Assert.Empty(await App.Engine.Database.GetAmmunition());

        _host.Invoke(() => { control.FindByName<SfComboBox>("comboBoxCaliber").SelectedItem = control.CaliberList[0]; Type(control, "EntryPrice", "veertien"); return true; });
        Save(control);
        await Task.Delay(300);
        Assert.Empty(await App.Engine.Database.GetAmmunition());

        _host.Invoke(() => { Type(control, "EntryPrice", "14"); return true; });
        Save(control);
        await Until(() => App.Engine.Database.GetAmmunition().Result.Count == 1);
        Ammunition stored = Assert.Single(await App.Engine.Database.GetAmmunition());
        Assert.Equal(("Match", 200, 14.0, caliber.RowGuid), (stored.Description, stored.Amount, stored.Price, stored.CaliberRowGuid));
        Assert.NotEqual(Guid.Empty, stored.RowGuid);
    }
}
