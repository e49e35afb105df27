/*
 * Checks that a bulk handout transaction holds at least one weapon, ammunition, canteen or
 * shooting-card record, and that each record names both an administrator and a recipient. The
 * check only reads the transaction and returns a boolean.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.IO.Hashing;
using System.Net.Sockets;
using BarcodeLib;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Hubs.Models;
using PrinoVex.Managers.FileManagement;
using PrinoVex.Models;
using Newtonsoft.Json;
using Syncfusion.Pdf;
using Wallet = PrinoVex.Database.Models.Wallet;

namespace PrinoVex.Communication;

internal class LiveSyncServer
{

    /// <summary>
    /// Returns false at the first broken rule, and true only after every non-empty list has passed.
    /// </summary>
    private bool ValidateHandoutTransaction(WeaponHandoutHistoryTransactionBulk data)
    {
        // A null transaction is rejected, as is one whose four lists all have no records.
        if(data == null || (data.WeaponHandoutHistory.NullOrEmpty() && data.AmmunitionHandoutHistory.NullOrEmpty() && data.CanteenHandoutHistory.NullOrEmpty()
                            && data.ShootingCardHandoutHistory.NullOrEmpty())) return false;

        if(!data.WeaponHandoutHistory.NullOrEmpty())
        {
            // Either side may be identified by UUID or by wallet ID. A record fails only when both
            // fields for one side are empty, so an empty AdministratedByUUID with a set
            // AdministratedByWalletID passes.
            foreach(WeaponHandoutHistory weaponHandout in data.WeaponHandoutHistory) if((weaponHandout.AdministratedByUUID.IsNullOrEmpty() && weaponHandout.AdministratedByWalletID.IsNullOrEmpty()) || (weaponHandout.HandedOutUUID.IsNullOrEmpty() && weaponHandout.HandedOutWalletID.IsNullOrEmpty())) return false;
        }

        if(!data.AmmunitionHandoutHistory.NullOrEmpty())
        {
            // Same administrator and recipient rule as for weapons.
            foreach(AmmunitionHandoutHistory ammunitionHandout in data.AmmunitionHandoutHistory) if((ammunitionHandout.AdministratedByUUID.IsNullOrEmpty() && ammunitionHandout.AdministratedByWalletID.IsNullOrEmpty()) || (ammunitionHandout.HandedOutUUID.IsNullOrEmpty() && ammunitionHandout.HandedOutWalletID.IsNullOrEmpty())) return false;
        }

        if(!data.CanteenHandoutHistory.NullOrEmpty())
        {
            foreach(CanteenHandoutHistory canteenHandout in data.CanteenHandoutHistory) if((canteenHandout.AdministratedByUUID.IsNullOrEmpty() && canteenHandout.AdministratedByWalletID.IsNullOrEmpty()) || (canteenHandout.HandedOutUUID.IsNullOrEmpty() && canteenHandout.HandedOutWalletID.IsNullOrEmpty())) return false;
        }

        if(!data.ShootingCardHandoutHistory.NullOrEmpty())
        {
            foreach(ShootingCardHandoutHistory shootingCardHandout in data.ShootingCardHandoutHistory) if((shootingCardHandout.AdministratedByUUID.IsNullOrEmpty() && shootingCardHandout.AdministratedByWalletID.IsNullOrEmpty()) || (shootingCardHandout.HandedOutUUID.IsNullOrEmpty() && shootingCardHandout.HandedOutWalletID.IsNullOrEmpty())) return false;
        }

        // Reached only when some list had records and none of them broke the rule.
        return true;
    }
}
