using System;
using SQLite;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;

#if WINDOWS
using PrinoVex.Platforms.Windows.Printers;
#endif

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<bool> SetupInformation(string sysAdminPassword)
    {
        var isWorkstation = true;
        await SaveSetting(new Models.Setting
        {
            Key = "IsWorkstation",
            Value = isWorkstation == true ? "1" : "0"
        }, true);

        await SaveSetting(new Models.Setting
        {
            Key = "IsPaymentProcessor",
            Value = isWorkstation == true ? "1" : "0"
        }, true);

        await AddSystemAdministratorAccount(sysAdminPassword);

        await PopulateMemberCategories();
        await PopulateWeaponTypes();
        await PopulateCaliberTypes();
        await PopulateCanteenItems();
        await PopulateWeapons();
        await PopulateUserRoles();
        await PopulateCanteen();

        await _database.DeleteAllAsync<Attendance>();

        await PopulateSytarexTypes();
        await PopulateAmmunition();
        await PopulateUserTagTypes(inUse: true);

        return true;
    }

    public async Task AddManualCanteenItem()
    {
        await SaveCanteenItem(new Models.CanteenItems
        {
            LineItemName = "Handmatige invoer",
            Description = "Deze regel is toegevoegd om het mogelijk te maken om handmatig producten toe te voegen.",
            PricePerItem = 0.001,
            Barcode = "Handmatige invoer",
            KioskMode = false,
            DisplayOrder = 9999999,
            Amount = 0,
            IsDeleted = false,
            SupplierID = string.Empty,
            Favorite = false,
            RowGuid = Guid.NewGuid()
        }, true);
    }
}
