/*
 * Sets up delta-mode synchronisation. It reuses the inherited SendData flow and supplies the
 * tables that flow works on, each marked for delta sync with either an Entity or a List data
 * format. After the base send completes, it also updates the profile-image sync timestamp, and
 * failures there are logged rather than thrown.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Logic;
using PrinoVex.Settings;
using System.Threading.Tasks;
using PrinoVex.Dictionaries;
using PrinoVex.Utils;

namespace PrinoVex.Communication;

internal class DeltaSyncClient : SyncClient, IClient
{
    public DeltaSyncClient(BottomBarNotificationHandler notificationHandler) : base(notificationHandler)
    {
    }

    public override async Task SendData()
    {
        // Exceptions from the base send are not caught here, so they reach the caller and the
        // timestamp step is skipped.
        await base.SendData();
        try
        {
            // Runs only after the base send has finished without throwing.
            await SetLastProfileImageSyncTimestamp();
        }
        catch (Exception e)
        {
            // The exception is swallowed here. Only its message is logged, with no stack trace, so
            // SendData still completes normally for the caller.
            Log.Error("{error} : {message}", nameof(DeltaSyncClient), e.Message);
        }
    }

    /// <summary>
    /// All 24 entries use the delta sync type and differ only in table name and in whether their
    /// format is Entity or List. Because nameof yields the bare identifier, renaming one of these
    /// types changes the name string passed to TableInfo.
    /// </summary>
    protected override List<TableInfo> tablesToSync { get; set; } = new()
    {
        new TableInfo(nameof(Settings), Endpoints.SyncTypeDelta, SyncDataFormat
            .Entity),
        new TableInfo(nameof(CaliberTypes), Endpoints.SyncTypeDelta, SyncDataFormat
            .List),
        new TableInfo(nameof(Caliber), Endpoints.SyncTypeDelta, SyncDataFormat
            .Entity),
        new TableInfo(nameof(UserSettings), Endpoints.SyncTypeDelta, SyncDataFormat
            .Entity),
        new TableInfo(nameof(WalletTransactionHistory), Endpoints.SyncTypeDelta, SyncDataFormat
            .Entity),
        new TableInfo(nameof(AmmunitionCategories), Endpoints.SyncTypeDelta, SyncDataFormat
            .List),
        new TableInfo(nameof(Ammunition), Endpoints.SyncTypeDelta, SyncDataFormat
            .Entity),
        new TableInfo(nameof(SalesDataHistory), Endpoints.SyncTypeDelta, SyncDataFormat
            .Entity),
        new TableInfo(nameof(AttendanceStatusType), Endpoints.SyncTypeDelta, SyncDataFormat
            .Entity),
        new TableInfo(nameof(AttendanceHistory), Endpoints.SyncTypeDelta, SyncDataFormat
            .Entity),
        new TableInfo(nameof(MemberCategories), Endpoints.SyncTypeDelta, SyncDataFormat
            .List),
        new TableInfo(nameof(Target), Endpoints.SyncTypeDelta, SyncDataFormat
            .Entity),
        new TableInfo(nameof(UserRoles), Endpoints.SyncTypeDelta, SyncDataFormat
            .List),
        new TableInfo(nameof(WeaponCategory), Endpoints.SyncTypeDelta, SyncDataFormat.List),
        new TableInfo(nameof(WeaponTypes), Endpoints.SyncTypeDelta, SyncDataFormat.List),
        new TableInfo(nameof(UserTagTypes), Endpoints.SyncTypeDelta, SyncDataFormat.Entity),
        new TableInfo(nameof(UserTags), Endpoints.SyncTypeDelta, SyncDataFormat.Entity),
        new TableInfo(nameof(Weapons), Endpoints.SyncTypeDelta, SyncDataFormat.Entity),
        new TableInfo(nameof(CanteenItems), Endpoints.SyncTypeDelta, SyncDataFormat.Entity),
        new TableInfo(nameof(WeaponsHandoutHistory), Endpoints.SyncTypeDelta, SyncDataFormat.Entity),
        new TableInfo(nameof(IntroduceeRegister), Endpoints.SyncTypeDelta, SyncDataFormat.Entity),
        new TableInfo(nameof(SytarexTypes), Endpoints.SyncTypeDelta, SyncDataFormat.Entity),
        new TableInfo(nameof(SytarexCards), Endpoints.SyncTypeDelta, SyncDataFormat.Entity),
        new TableInfo(nameof(SytarexResults), Endpoints.SyncTypeDelta, SyncDataFormat.Entity),
    };
}
