/*
 * Answers a client's sync requests by name. Each request opens its own database context, reads
 * rows, serializes them with Newtonsoft.Json and sends them back through Send under a tag made of
 * "Response_" plus the request name. Member data comes in three forms: a limited batch from
 * GetMemberDataBlock10, a list of member numbers with their change dates, and full member records
 * changed after a cutoff. Every other table returns the rows whose ModifiedDate is strictly after
 * a tick count sent as text. Inside each case, a caught exception is answered with an empty
 * payload under the same tag, and no case keeps state between requests.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Controls;
using PrinoVex.Database.Models;
using PrinoVex.Views.Communication;
using Makaretu.Dns;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;

namespace PrinoVex.Communication;

internal partial class DeltaSyncServer
{
    /// <summary>
    /// Handles one decoded request. The Request string picks the case, and the cutoff comes from
    /// Data, or from Date for the two member-date cases. Results go only through Send; nothing is
    /// returned to the caller beyond task completion.
    /// </summary>
    private async Task ProcessSyncRequestAsync(ClientServerRequest receivedData)
    {
        // Matching is an exact, case-sensitive string comparison, and there is no default branch.
        // A request name not listed here passes through the switch without any reply, so a client
        // waiting on its Response_ tag receives nothing.
        switch (receivedData.Request)
        {
            case "GetMemberDataBlock10":
                // Parsing happens before the try. A payload that cannot be deserialized throws out
                // of this method instead of producing the empty-data reply, and the same holds for
                // the two member cases that follow.
                var deltaSyncServerConnect = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(receivedData.Data);

                try
                {
                    // The context is declared with await using inside the try, so it is disposed
                    // when the try block ends, whether it succeeds or an exception is caught. No
                    // context outlives one request.
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    // Only the first MainTables entry is read. Its LastSyncDate is a raw tick
                    // count turned into a DateTime, and Limit and BCalc are passed through
                    // unchanged. An empty or null MainTables, or a payload that deserialized to
                    // null, throws here inside the try and so leads to the empty reply.
                    var returnData = await GetMemberDataBlock10(new DateTime(deltaSyncServerConnect.MainTables[0].LastSyncDate), deltaSyncServerConnect.MainTables[0].Limit, deltaSyncServerConnect.BCalc, dbContext);
                    // The member list is serialized to a string before it goes into the anonymous
                    // object. The object is then serialized again, and the whole response once
                    // more, so a client must decode shooterDataModels as a JSON string nested in
                    // JSON rather than as an array.
                    var returnItem = new
                    {
                        returnData.IsCompleteBatch,
                        returnData.MemberChanged,
                        shooterDataModels = JsonConvert.SerializeObject(returnData.ShooterDataModels)
                    };

                    // Status "Data" is used on success and on failure alike, so only the payload
                    // tells a client whether the request worked.
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(returnItem));
                    // The tag echoes the request name, so "GetMemberDataBlock10" is answered under
                    // "Response_GetMemberDataBlock10" and the client can pair the reply with its
                    // request.
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    // On a caught exception the payload is an empty string rather than JSON. A
                    // successful reply is always serialized JSON, even for no rows ("[]"), so a
                    // client can tell failure from "nothing changed" by testing for the empty
                    // string.
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            case "GetMemberChangedDates":
                // There is no var here because all switch sections share one declaration space.
                // This assigns the variable declared in the first case; declaring it again would
                // not compile.
                deltaSyncServerConnect = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(receivedData.Data);

                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    // The whole table is loaded as member number plus change date, sorted
                    // ascending by MemberChanged. The cutoff is applied only after the list is in
                    // memory.
                    List<MemberChangedDateResponse> shooterDataModels = await dbContext.ShooterDataModels
                        .Select(model => new MemberChangedDateResponse()
                        {
                            MemberNumber = model.MemberNumber,
                            MemberChanged = model.MemberChanged
                        }).OrderBy(model => model.MemberChanged).ToListAsync();

                    // Rows changed at or before the client's Date are removed. With a cutoff of
                    // 10:00 and rows at 09:00, 10:00 and 11:00, only the 11:00 row remains.
                    shooterDataModels.RemoveAll(model => model.MemberChanged <= new DateTime(receivedData.Date.Ticks));

                    // The remaining entries keep their ascending order, so the last one carries
                    // the newest change date. If nothing changed, the list is sent as "[]".
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(shooterDataModels));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }

            case "GetMemberDataBlock10SequentialSync":
                deltaSyncServerConnect = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(receivedData.Data);

                // Collects full member records, filled in the same ascending change-date order as
                // the filtered date list below.
                List<ShooterDataModel> shooterDataModels2 = [];

                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    List<MemberChangedDateResponse> shooterDataModels = await dbContext.ShooterDataModels
                        .Select(model => new MemberChangedDateResponse()
                        {
                            MemberNumber = model.MemberNumber,
                            MemberChanged = model.MemberChanged
                        }).OrderBy(model => model.MemberChanged).ToListAsync();

                    // This is the same inclusive-removal cutoff as GetMemberChangedDates, so both
                    // requests select the same members for the same Date.
                    shooterDataModels.RemoveAll(model => model.MemberChanged <= new DateTime(receivedData.Date.Ticks));

                    // Records are fetched with one query per member, each awaited before the next,
                    // which keeps the shared context to one operation at a time as a DbContext
                    // requires. Nothing limits the count: every member changed after the cutoff
                    // goes into this single reply.
                    foreach (var item in shooterDataModels)
                    {
                        shooterDataModels2.Add(await dbContext.GetShooterDataModelByIdAsync(item.MemberNumber));
                    }

                    // The shooterDataModels field holds a string-encoded list, like the
                    // GetMemberDataBlock10 reply. There are no IsCompleteBatch or MemberChanged
                    // fields, because the whole set is sent at once.
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(new { shooterDataModels = JsonConvert.SerializeObject(shooterDataModels2) }));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    // If any single lookup throws, the records already collected are dropped and
                    // only the empty payload is sent.
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }

            // Every case from here on follows one pattern. Data holds a tick count as decimal
            // text, rows with a strictly later ModifiedDate are selected, and the list is sent as
            // a JSON array. Unlike the member cases, the filter is part of the query, so only
            // matching rows are loaded, and no ordering is applied.
            case "GetAttendance":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    // Convert.ToInt64 returns 0 for a null string, which gives DateTime.MinValue
                    // and so selects every row with a later ModifiedDate. Non-numeric text, or a
                    // tick count outside the DateTime range, throws inside the try and produces
                    // the empty reply. Because the test is strict, a client that sends the
                    // ModifiedDate of its newest row does not get that row back.
                    var data = await dbContext.Attendances.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    // No match serializes as "[]", which differs from the empty-string failure
                    // payload.
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    // The exception itself is not sent; the client sees only the empty payload.
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // Reads the Calibers set. The tag is Response_GetCaliber, built from the request name
            // rather than the set name.
            case "GetCaliber":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.Calibers.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // This is a separate request from GetCaliber, with its own context and cutoff, so the
            // two lists can reflect different moments of the database.
            case "GetCaliberTypes":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.CaliberTypes.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // With Data "0" the cutoff is DateTime.MinValue, so every category with a later
            // ModifiedDate is returned.
            case "GetAmmunitionCategories":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.AmmunitionCategories.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // Rows come back in whatever order the query yields, since no OrderBy is applied.
            case "GetAmmunition":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.Ammunition.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // Every matching transaction goes into one reply. No batch limit applies, unlike the
            // Limit passed for member batches.
            case "GetWalletTransactions":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.WalletTransactions.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // A row edited after the cutoff is sent in full, not as a list of changed fields.
            case "GetSales":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.Sales.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // The request name ends in Data, but the set queried is AttendanceHistory. The tag
            // still follows the request: Response_GetAttendanceHistoryData.
            case "GetAttendanceHistoryData":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.AttendanceHistory.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // The request name is singular, the set AttendanceStatusTypes is plural, and the tag
            // is Response_GetAttendanceStatusType.
            case "GetAttendanceStatusType":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.AttendanceStatusTypes.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // A failure here affects only this reply; other tables are requested and answered on
            // their own.
            case "GetMemberCategories":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.MemberCategories.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // The set queried is Targets. Because the test is strictly later, a row is sent again
            // only if its ModifiedDate moves past the client's cutoff.
            case "GetTarget":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.Targets.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // A role whose ModifiedDate equals the cutoff tick exactly is left out.
            case "GetUserRoles":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.UserRoles.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // Context creation is inside the try too, so a database that cannot be opened also
            // produces the empty reply.
            case "GetWeaponCategory":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.WeaponCategories.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // Weapons and WeaponTypes are served by separate requests, each reading its own
            // context at its own time.
            case "GetWeaponTypes":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.WeaponTypes.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // Rows are serialized with the default JsonConvert settings, as in every other case
            // here.
            case "GetUserTagTypes":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.UserTagTypes.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // Selection depends only on ModifiedDate, so a change that leaves ModifiedDate
            // untouched is not picked up by this request.
            case "GetUserTags":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.UserTags.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // Each case parses Data on its own, so a malformed tick string fails only the request
            // that carried it.
            case "GetWeapons":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.Weapons.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // Only existing rows can match the query, so the reply lists changed or added items
            // and carries nothing about removed ones.
            case "GetCanteenItems":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.CanteenItems.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // The request name is the only key the switch uses, so client and server must spell it
            // identically.
            case "GetIntroduceeRegister":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.IntroduceeRegister.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // The request GetWeaponsHandoutHistory reads the WeaponHandoutHistory set, and the tag
            // keeps the request's spelling.
            case "GetWeaponsHandoutHistory":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.WeaponHandoutHistory.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // Companion to GetSytarexCards; see the note there on the order of the two requests.
            case "GetSytarexTypes":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.SytarexTypes.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            case "GetSytarexCards":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    // SytarexCards and SytarexTypes are sent by separate requests, so a client may receive
                    // cards before the types they refer to, depending on the order of its
                    // requests.
                    var data = await dbContext.SytarexCards.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // A setting untouched since the cutoff is not part of the reply.
            case "GetSettings":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.Settings.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // UserSettings comes from its own request with its own cutoff, separate from
            // GetSettings.
            case "GetUserSettings":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.UserSettings.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
            // This is the last case. After its break, control leaves the switch and the method
            // completes without returning data to its caller.
            case "GetSytarexResults":
                try
                {
                    await using var dbContext = await Database.ApplicationDbContextFactory.CreateDbContextAsync();
                    var data = await dbContext.SytarexResults.Where(model => model.ModifiedDate > new DateTime(Convert.ToInt64(receivedData.Data))).ToListAsync();
                    var returnReceivedData = new ClientServerRequestResponse("Data", JsonConvert.SerializeObject(data));
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
                catch (Exception ex)
                {
                    var returnReceivedData = new ClientServerRequestResponse("Data", "");
                    Send(JsonConvert.SerializeObject(returnReceivedData), $"Response_{receivedData.Request}");
                    break;
                }
        }
    }
}
