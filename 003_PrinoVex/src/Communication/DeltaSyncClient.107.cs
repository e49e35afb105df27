/*
 * Pulls every kind of synced record by awaiting one fetch method after another in a fixed order,
 * so each fetch finishes before the next starts and an exception from any of them stops the rest
 * of the run. The cancellation token reaches only the settings fetch; the other fetches take no
 * token.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Communication;
using PrinoVex.Database.Models;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    #region Methods

    /// <summary>
    /// Entry point of the delta sync; the token is not checked between steps, so cancelling does
    /// not skip fetches that have not started yet.
    /// </summary>
    public async Task Run(CancellationToken cancellationToken)
    {
        await FetchAttendances();
        await FetchAttendanceHistories();
        await FetchAttendanceStatusTypesHistories();
        await FetchAmmunition();
        await FetchAmmunitionCategories();
        await FetchCalibers();
        await FetchCaliberTypes();
        await FetchDevices();
        await FetchSytarexCards();
        await FetchSytarexResults();
        await FetchSytarexTypes();
        await FetchIntroduceeRegisters();
        await FetchMemberCategories();
        await FetchCanteenItems();
        await FetchMembers();
        await FetchMembersHistory();
        await FetchMemberWalletTransactionHistories();
        await FetchRoles();
        await FetchSales();
        await FetchSalesHistory();
        await FetchSettings(cancellationToken);
        await FetchUserRoles();
        await FetchUserSettings();
        await FetchTargets();
        await FetchUserTags();
        await FetchUserTagTypes();
        await FetchUserTagRegesterHistories();
        await FetchWeaponCategories();
        await FetchWeapons();
        await FetchWeaponTypes();
        await FetchWeaponsHandoutHistories();
    }

    #endregion
}
