/*
 * Answers a client's sync request with a full snapshot of the server database, serialized as one
 * snake_case JSON payload inside a response keyed to the request. Before the data is read, member
 * records whose introducee-register entries changed more recently than the member itself get a new
 * ChangedDate and are saved, so the snapshot carries refreshed timestamps. Settings can be stamped
 * with the current engine version on startup requests without being written back here. A helper
 * locates the caller through a broadcast lookup and opens a TCP connection back to it.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Database.Options;
using PrinoVex.Logic;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using SQLite;

namespace PrinoVex.Communication;

internal class DeltaSyncServer
{
    /// <summary>
    /// Returns the response JSON with a success flag and error code, which are always true and 0
    /// when the method completes; failures from deserialization or database calls surface as
    /// exceptions instead.
    /// </summary>
    internal async Task<(string, bool, int)> GetRemotingConfiguration(string syncRequest)
    {
        ClientServerRequest? clientServerRequest = Common.Common.DeserializeFromString<ClientServerRequest>(syncRequest);
        // The response ID is the request name prefixed with "Response_", which lets the caller
        // match it to its request.
        ClientServerRequestResponse clientServerRequestResponse = new(App.Engine.CommunicationsPassword) { RequestID = "Response_" + clientServerRequest.Request };

        List<UserTags> userTags = await App.Engine.Database.GetUserTags(new UserTagsFilterOptions() { FilterDeletedItems = false });
        // A null IsDeleted counts as not deleted, so only users flagged true are dropped.
        List<User> users = (await App.Engine.Database.GetUsers()).Where(x => x.IsDeleted is null or false).ToList();
        List<ShooterDataModel> shooterMemberModels = await App.Engine.Database.GetFullShooterData();
        // Yields one row per member with that member's latest register change; for example,
        // register rows changed on the 1st and the 5th give the 5th.
        List<MemberChangedDateResponse> memberChangedDates = await App.Engine.Database.Query<MemberChangedDateResponse>("SELECT DISTINCT MemberGuid, MAX(ChangedDate) AS ChangedDate FROM IntroduceeRegister GROUP BY MemberGuid ORDER BY ChangedDate;");

        for (int x = 0; x < shooterMemberModels.Count; x++)
        {
            ShooterDataModel item = shooterMemberModels[x];
            // Linear search of the per-member dates for every member; members with no register
            // rows get null.
            MemberChangedDateResponse? foundDate = memberChangedDates.FirstOrDefault(k => k.MemberGuid == item.MemberGuid);
            DateTime? lastOUpdate = null;

            if (foundDate is not null)
            {
                lastOUpdate = foundDate.ChangedDate;
            }

            // A null lastOUpdate makes this lifted comparison false, so members without register
            // rows are never touched.
            if (item.ChangedDate < lastOUpdate)
            {
                Console.WriteLine("Changing ChangedDate to " + lastOUpdate);
                // The stored value is the current time rather than the register date, so the
                // member becomes newer than any of its register entries and is not bumped again on
                // the next request unless the register changes.
                item.ChangedDate = DateTime.Now;
                await App.Engine.Database.UpdateItem(item, true);
            }
        }

        List<Attendance> attendance = await App.Engine.Database.GetUserAttendance();
        List<Caliber> caliber = await App.Engine.Database.Query<Caliber>("SELECT * FROM Caliber", new string[] { });
        List<CaliberTypes> caliberTypes = await App.Engine.Database.Query<CaliberTypes>("SELECT * FROM CaliberTypes", new string[] { });
        List<AmmunitionCategories> ammunitionCategories = await App.Engine.Database.Query<AmmunitionCategories>("SELECT * FROM AmmunitionCategories", new string[] { });
        List<Ammunition> ammunition = await App.Engine.Database.Query<Ammunition>("SELECT * FROM Ammunition", new string[] { });
        List<WalletTransactionHistory> walletTransactionHistories = await App.Engine.Database.GetWalletTransactionHistory();
        List<SalesDataHistory> salesDataHistories = await App.Engine.Database.GetSalesDataHistory();
        List<AttendanceHistory> allAttendance = await App.Engine.Database.GetAllAttendance();
        int attCount = await App.Engine.Database.Table<Attendance>().CountAsync();
        List<AttendanceStatusType> attendanceStatusTypes = await App.Engine.Database.GetAttendanceStatusType();
        List<MemberCategories> userCategory = await App.Engine.Database.GetMemberCategory();
        List<Target> targets = await App.Engine.Database.GetTargets();
        List<UserRoles> userRoles = await App.Engine.Database.Query<UserRoles>("SELECT * FROM UserRoles", new string[] { });
        List<WeaponCategory> weaponCategories = await App.Engine.Database.GetWeaponCategory();
        List<SytarexResults> sytarexResults = await App.Engine.Database.Query<SytarexResults>("SELECT * FROM SYTAREXResults", new string[] { });
        List<WeaponTypes> weaponTypes = await App.Engine.Database.GetWeaponTypes();
        List<UserTagTypes> userTagTypes = await App.Engine.Database.Query<UserTagTypes>("SELECT * FROM UserTagTypes", new string[] { });
        List<UserTags> userTagsTags = await App.Engine.Database.GetUserTags();
        List<Weapons> weapons = await App.Engine.Database.GetWeapons();
        List<CanteenItems> canteenItems = await App.Engine.Database.GetCanteenItemsAll();
        List<IntroduceeRegister> introduceeRegisters = await App.Engine.Database.GetIntroduceeRegisters();
        List<WeaponsHandoutHistory> weaponsHandoutHistories = await App.Engine.Database.GetWeaponsHandoutHistory();
        List<SytarexTypes> sytarexTypes = await App.Engine.Database.GetSYTAREXTypes();
        List<SytarexCards> sytarexCards = await App.Engine.Database.GetSYTAREXCards();
        List<Setting> settings = await App.Engine.Database.GetSettings();
        // Checks the raw request text, so it matches only this exact spacing of the IsStartup
        // flag.
        if (syncRequest.Contains("\"IsStartup\":true"))
        {
            // Only in-memory copies are stamped with the engine version; the settings rows
            // themselves are not updated by this method.
            if (App.Engine.Config.ServerSettings!.SetRemotingConfiguration is true)
            {
                settings.ForEach(x =>
                {
                    x.EngineVersion = Common.Common.EngineVersion;
                });
            }
        }

        List<UserSettings> userSettings = await App.Engine.Database.GetUserSettings();
        // OverrideSpecifiedNames makes the snake_case strategy rename even properties that carry
        // an explicit JSON name, and ignoring reference loops drops back-references instead of
        // throwing during serialization.
        clientServerRequestResponse.Response = JsonConvert.SerializeObject(new RequestDeltaSyncClientConnect()
        {
            UserSettings = userSettings,
            Users = users,
            ShooterDataModel = shooterMemberModels,
            UserTags = userTags,
            Attendance = attendance,
            Caliber = caliber,
            CaliberTypes = caliberTypes,
            AmmunitionCategories = ammunitionCategories,
            Ammunition = ammunition,
            WalletTransactionHistories = walletTransactionHistories,
            SalesDataHistories = salesDataHistories,
            AttendanceHistories = allAttendance,
            AttendanceStatusType = attendanceStatusTypes,
            MemberCategories = userCategory,
            MemberChangedDateResponses = memberChangedDates,
            Targets = targets,
            UserRoles = userRoles,
            WeaponCategory = weaponCategories,
            SytarexResults = sytarexResults,
            WeaponTypes = weaponTypes,
            UserTagTypes = userTagTypes,
            UserTagsList = userTagsTags,
            Weapons = weapons,
            CanteenItems = canteenItems,
            IntroduceeRegisters = introduceeRegisters,
            WeaponsHandoutHistories = weaponsHandoutHistories,
            SytarexTypes = sytarexTypes,
            SytarexCards = sytarexCards,
            Settings = settings,
        }, new JsonSerializerSettings()
        {
            ContractResolver = new DefaultContractResolver()
            {
                NamingStrategy = new SnakeCaseNamingStrategy()
                {
                    ProcessDictionaryKeys = true,
                    OverrideSpecifiedNames = true,
                }
            },
            Formatting = Formatting.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        });

        return (clientServerRequestResponse.GetJsonString(), true, 0);
    }

    /// <summary>
    /// Returns null when the broadcast lookup reports failure; otherwise returns a client already
    /// connected to the caller.
    /// </summary>
    private async Task<TcpClient?> LookForMyCaller()
    {
        Console.WriteLine("BlindingUnspokenKingdomsResignedChimToYak");
        (IPEndPoint? remoteEndPoint, bool success, int errorCode) = await BroadcastRemoting.GetCallerIpAddress();
        if (success is false)
        {
            return null;
        }
        // The address is mapped to IPv4 so an IPv4-mapped IPv6 endpoint connects over IPv4; this
        // constructor connects synchronously and throws if the caller does not accept on
        // SendPortSend.
        TcpClient tcpClient = new(remoteEndPoint!.Address.MapToIPv4().ToString(), BroadcastRemoting.SendPortSend);
        Console.WriteLine("CraftsmanshipBallyhooDecembrists");
        return tcpClient;
    }
}
