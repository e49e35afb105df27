/*
 * Sends a client a full snapshot of the local data: the selected members, followed by every
 * reference, history and settings table the database query layer returns. The work splits into two
 * phases. First it loads everything into memory with awaited queries, one after another. Then it
 * pushes one response envelope per table through the server's Send method. Every envelope echoes
 * the caller's member and operation date and carries a Request value that tells the receiver which
 * table the serialized Data holds.
 */
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers.Cache;
using Newtonsoft.Json;
using System.Net.Sockets;
using UdpMessage = PrinoVex.Communication.Models.RequestDeltaSyncClientConnect;

namespace PrinoVex.Communication;

internal partial class DeltaSyncServer
{
    /// <summary>
    /// Builds and sends 26 responses for one client request. The first carries the members; the
    /// other 25 each carry one whole table. Each table list is serialized with JsonConvert into the
    /// envelope's Data string, and then the envelope itself is serialized again. The receiver must
    /// therefore deserialize twice: once for the envelope and once for Data. The clientIPAddress
    /// parameter plays no part in the body; delivery goes through deltaSyncServer.Send.
    /// </summary>
    private static async Task SendAllDataToClient(
        DeltaSyncServer deltaSyncServer,
        string clientIPAddress,
        IEnumerable<MemberChangedDateResponse> data,
        ClientServerRequest clientServerRequest)
    {

        // Collects full shooter records for the members the client asked about. An empty data
        // sequence leaves this list empty, and the first response then carries the JSON text "[]".
        List<ShooterDataModel> members = new List<ShooterDataModel>();

        // ToList materializes data once before the loop, so a lazily evaluated sequence is
        // enumerated a single time here.
        foreach (var m in data.ToList())
        {
            // Each GetShooter call is awaited before the next one starts, so lookups run one at a
            // time in the order of data. A member listed twice produces two entries in members,
            // because nothing here removes duplicates.
            members.Add(await QueryDatabase.GetShooter(m.Id, m.Firstname, m.Lastname));
        }

        // All 25 table loads below finish before the first Send. An exception from any query
        // therefore ends the method before the client receives anything. With three entries in
        // data, for example, the method awaits 3 shooter lookups plus these 25 table queries, then
        // sends 26 messages.
        List<Target> targets = await QueryDatabase.GetAllTargets();
        List<Weapons> weapons = await QueryDatabase.GetAllWeapons();
        List<WeaponCategory> wepcategory = await QueryDatabase.GetAllWeaponCategories();
        List<WeaponTypes> wepType = await QueryDatabase.GetAllWeaponTypes();
        List<Ammunition> ammos = await QueryDatabase.GetAllAmmunitions();
        List<AmmunitionCategories> ammoCats = await QueryDatabase.GetAllAmmunitionCategories();
        List<Caliber> calibers = await QueryDatabase.GetAllCalibers();
        List<CaliberTypes> caliberTypes = await QueryDatabase.GetAllCaliberTypes();
        List<Attendance> attendances = await QueryDatabase.GetAllAttendances();
        List<WalletTransactionHistory> walletTransactionHistory = await QueryDatabase.GetWalletHistory();
        List<AttendanceStatusType> attendanceStatusTypes = await QueryDatabase.GetAllAttendanceStatusTypes();
        List<UserRoles> userRoles = await QueryDatabase.GetAllUserRoles();
        List<MemberCategories> memberCategories = await QueryDatabase.GetAllMemberCategories();
        List<UserTags> userTags = await QueryDatabase.GetAllUserTags();
        List<UserTagTypes> usertagTypes = await QueryDatabase.GetAllUserTagTypes();
        List<SytarexCards> sytarexCards = await QueryDatabase.GetAllSytarexCards();
        List<SytarexTypes> sytarexTypes = await QueryDatabase.GetAllSytarexTypes();
        List<SytarexResults> sytarexResults = await QueryDatabase.GetAllSytarexResults();
        List<SalesDataHistory> sales = await QueryDatabase.GetAllSalesData();
        List<WeaponsHandoutHistory> weaponshandouts = await QueryDatabase.GetAllWeaponHandouts();
        List<AttendanceHistory> attendancehist = await QueryDatabase.GetAllAttendancesHistory();
        List<CanteenItems> cantitems = await QueryDatabase.GetAllCanteens();
        List<IntroduceeRegister> introduceeRegister = await QueryDatabase.GetAllIntroducees();
        List<Setting> settings = await QueryDatabase.GetAllSettings();
        // Settings and user settings are loaded last, yet settings go out second and user settings
        // go out last. Loading order and sending order are independent, because nothing is sent
        // until every list is in memory.
        List<UserSettings> usersettings = await QueryDatabase.GetAllUserSettings();

        // The first envelope reuses the caller's own Request value instead of a GetAllData type.
        // This lets the client match the member data to the request it made. ResponseStatus is set
        // to SUCCESS as an int here and in every later envelope; no failure status is produced
        // anywhere in this method.
        var clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = clientServerRequest.Request,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(members)
        };

        // The second argument is built from the incoming request type, not from the envelope's
        // Request. For a request of type X, all 26 sends in this method pass "Response_X". Only
        // the Request field inside the JSON tells the payloads apart.
        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        // The variable is reassigned to a fresh envelope for each table, and the previous one has
        // already been serialized by then. Member and OperationDate are copied from the request
        // every time, so all 26 envelopes share the same identity and timestamp.
        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAllDataSetting,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(settings)
        };

        // Settings are sent right after the members and before any reference table, so the client
        // has them early in the stream.
        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        // From here to the SYTAREX results, each block follows the same pattern: set a fixed
        // RequestType, serialize the matching list, and send it. To add a table, load it above
        // with the other queries and insert a block at the point in this sequence where the client
        // should receive it.
        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAllDataTarget,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(targets)
        };

        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAllDataWeapons,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(weapons)
        };

        // Weapons are sent before weapon types and weapon categories, so the lists they may refer
        // to arrive after them.
        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAllDataWeaponTypes,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(wepType)
        };

        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAllDataWeaponCategory,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(wepcategory)
        };

        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAllDataAmmunitions,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(ammos)
        };

        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAllDataAmmunitionCategory,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(ammoCats)
        };

        // Ammunition categories follow ammunitions, and calibers with caliber types follow those,
        // keeping each related group of weapon and ammunition tables together in one run.
        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAllDataCalibers,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(calibers)
        };

        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAllDataCaliberType,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(caliberTypes)
        };

        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAllDataAttendances,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(attendances)
        };

        // Attendances are sent before their status types, which come in the next envelope. A
        // client that resolves status references as each message arrives would see attendances
        // first.
        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAllAttendanceStatusTypes,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(attendanceStatusTypes)
        };

        // Attendance status types use RequestType.GetAllAttendanceStatusTypes, without the
        // GetAllData prefix used by their neighbours. The Request value the client switches on has
        // to match this exact name.
        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAllDataUserRoles,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(userRoles)
        };

        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAllDataMemberCategories,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(memberCategories)
        };

        // Member categories, user roles and user tags are sent one after another between the
        // attendance data and the SYTAREX tables.
        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAllDataUserTags,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(userTags)
        };

        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAllDataSytarexCards,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(sytarexCards)
        };

        // The three SYTAREX lists (cards, types, results) are sent one after another in that
        // order. Each is serialized whole, with no filter by member, so every row goes to every
        // client that triggers this method.
        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAllDataSytarexTypes,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(sytarexTypes)
        };

        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAllDataSytarexResults,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(sytarexResults)
        };

        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        // User tag types are sent after the SYTAREX results rather than next to the user tags, so tags
        // arrive several messages before their type list.
        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAllDataUserTagTypes,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(usertagTypes)
        };

        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        // The history tables (sales, wallet, weapon handouts, attendance history) come after all
        // reference tables they can point to.
        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetSalesHistory,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(sales)
        };

        // Sales history is loaded with GetAllSalesData and sent as GetSalesHistory. The query name
        // and the request type differ, and neither can be found by searching for the other.
        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetWalletHistory,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(walletTransactionHistory)
        };

        // Wallet history comes from GetWalletHistory, called with no arguments, and is sent in
        // full in the same way as the other history tables.
        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetWeaponsHandoutHistory,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(weaponshandouts)
        };

        // Weapon handout history is sent after the weapons list, which went out earlier in the
        // stream.
        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetAttendancesHist,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(attendancehist)
        };

        // Attendance history uses RequestType.GetAttendancesHist, and its list came from
        // GetAllAttendancesHistory.
        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        // Canteen items, the introducee register and user settings follow the history tables and
        // close out the stream.
        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetCanteenData,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(cantitems)
        };

        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetIntroduceeRegister,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(introduceeRegister)
        };

        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");

        clientServerRequestResponse = new ClientServerRequestResponse()
        {
            Member = clientServerRequest.Member,
            Request = RequestType.GetUserSettings,
            OperationDate = clientServerRequest.OperationDate,
            ResponseStatus = (int)DeltaSyncServerResponse.SUCCESS,
            Data = JsonConvert.SerializeObject(usersettings)
        };

        // This final send for user settings ends the snapshot. The method then returns without
        // sending any closing marker, so the receiver cannot tell from the stream alone when the
        // last table has arrived, except by counting the 26 envelopes.
        deltaSyncServer.Send(JsonConvert.SerializeObject(clientServerRequestResponse), $"Response_{clientServerRequest.Request}");
    }
}
