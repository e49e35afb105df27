/*
 * Answers a full sync request by building one JSON response of changed members, deleted entries,
 * recently touched attendances, changed settings and complete lookup tables, then stamping the
 * caller's client records. The client is identified by the "uuid" query value, and one client row
 * exists per pair of that value and a shooter, created on first contact. The login timestamps in
 * those rows set the change window, and they are advanced to the current time before the response
 * is sent, so the next request only sees later changes.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using PrinoVex.CalendarConnection;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Messaging;
using PrinoVex.Settings;

namespace PrinoVex.Communication;

internal partial class DeltaSyncServer
{
    private async Task ProcessRequestFull(HttpListenerContext context, string connectionId, CancellationToken token)
    {
        try
        {

            var query = context.Request.QueryString;
            // A missing or unparsable "uuid" falls back to Guid.Empty, and the request is then
            // handled like any other client with that id.
            var uuid = Guid.TryParse(query["uuid"], out var g) ? g : Guid.Empty;

            var allShooters = await DatabaseManager.Shooters.GetAllShooters();
            var changedUsers = new List<MemberChangedDateResponse>();
            Clients client = null;
            var clients = new List<Clients>();

            foreach (var user in allShooters)
            {
                client = DatabaseManager.Clients.GetByUuidAndServerId(uuid, user.Uuid);
                // The first request from a client creates its record with a login date 50 days
                // back, so that client receives roughly the last 50 days of changes.
                if (client == null)
                {
                    var newClient = new Clients
                    {
                        Uuid = uuid,
                        Name = "Unknown changed id",
                        MacAdress = "",
                        Status = "",
                        StartDate = null,
                        EndDate = null,
                        UserEntityUuid = user.Uuid,
                        LastLoginDate = DateTime.Now.AddDays(-50)
                    };
                    DatabaseManager.Clients.Add(newClient);
                    client = newClient;
                }
                clients.Add(client);
                // A shooter is included only when the check reports a change since this client's
                // last login, using the 50-day fallback when the stored date is null.
                var value = DatabaseManager.Shooters.HasChangedModifyDat(client.LastLoginDate ?? DateTime.Now.AddDays(-50), user.Uuid);
                if (value)
                {
                    // The creator's display name is empty when there is no creator id or no
                    // shooter exists for it.
                    var createdbyusr = user.CreatedByUuid.HasValue ? ((await DatabaseManager.Shooters.GetByUuid(user.CreatedByUuid.Value))?.DisplayName ?? "") : "";
                    changedUsers.Add(new MemberChangedDateResponse(user, createdbyusr));
                }
            }

            // The variable `client` holds the record from the final loop iteration, so the window
            // comes from the last shooter's client row. With no shooters it is null and the window
            // falls back to 50 days.
            var lastLoginDate = client?.LastLoginDate ?? DateTime.Now.AddDays(-50);

            // Entries deleted for this client are added to the same shooter list with the deleted
            // flag set, so the receiver can remove them.
            var deletedEntries = DatabaseManager.Shooters.GetDeletetEntries(uuid);
            {
                foreach (var deletedEntry in deletedEntries)
                {
                    changedUsers.Add(new MemberChangedDateResponse(true, deletedEntry));
                }
            }

            var attendances = await DatabaseManager.Attendance.GetAttendancesAsync();
            var caliber = await DatabaseManager.DatabaseLookups.GetCalibersAsync();
            var caliberTypes = await DatabaseManager.DatabaseLookups.GetCaliberTypesAsync();
            var ammunitionCategories = await DatabaseManager.DatabaseLookups.GetAmmunitionCategoriesAsync();
            var ammunition = await DatabaseManager.DatabaseLookups.GetAmmunitionAsync();
            var walletTransHis = await DatabaseManager.Shooters.GetWalletTransactionHistory();
            var salesDatHis = await DatabaseManager.Shooters.GetSalesDataHistory();

            var attendancesHistory = await DatabaseManager.Attendance.GetAttendanceHistoriesAsync();
            {
                var updatedAttendances = new List<PrinoVex.Database.Models.Attendance>();
                foreach (var attendance in attendances)
                {
                    // An attendance is kept when the newest date among its history entries is at
                    // or after the window start. For example, with a window starting 50 days back,
                    // an attendance last touched 30 days ago is sent, but after this call advances
                    // the stamp it is not sent again unless a new history entry appears.
                    if (attendancesHistory.Where(x => x.AttendanceUuid == attendance.Uuid)
                        .Max(x => x.Date) >= lastLoginDate)
                        updatedAttendances.Add(attendance);
                }
                attendances = updatedAttendances;
            }
            
            // These lookup and register tables are sent in full on every request, with no
            // filtering by the window.
            var attendanceStatusTypes = await DatabaseManager.DatabaseLookups.GetAttendanceStatusTypesAsync();
            var memCat = await DatabaseManager.DatabaseLookups.GetMemberCategoriesAsync();
            var targets = await DatabaseManager.DatabaseLookups.GetTargetsAsync();
            var userRoles = await DatabaseManager.DatabaseLookups.GetUserRolesAsync();
            var weaponCat = await DatabaseManager.DatabaseLookups.GetWeaponCategoriesAsync();
            var sytarexResults = await DatabaseManager.DatabaseLookups.GetSytarexResultsAsync();
            var weaponTypes = await DatabaseManager.DatabaseLookups.GetWeaponTypesAsync();
            var userTagTypes = await DatabaseManager.Shooters.GetUserTagTypeAwaitAsync();
            var userTags = await DatabaseManager.Shooters.GetAllUserTagsAsync();
            var weapons = await DatabaseManager.Shooters.GetWeaponsAsync();
            var canteenItems = await DatabaseManager.Money.GetCanteenItemsAsync();
            var introduceeRegister = await DatabaseManager.ProspectMembers.GetIntroduceesAsync();
            var weaponsHandoutHistory = await DatabaseManager.Shooters.GetWeaponsHandoutHistoryAsync();
            var memberSytarexTypes = await DatabaseManager.DatabaseLookups.GetMemberSytarexTypesAsync();
            var sytarexCards = await DatabaseManager.DatabaseLookups.GetSytarexCardsAsync();
            // Only settings and user settings are filtered by last-modified time against the same
            // window start.
            var settings = await DatabaseManager.Settings.GetAllByLastModified(lastLoginDate);
            var userSettings = await DatabaseManager.Settings.GetUserSettingsByLastModified(lastLoginDate);

            var changeResponse = new MemberChangedResponse
            {
                Shooters = changedUsers,
                Attendances = attendances,
                Calibers = caliber,
                CaliberTypes = caliberTypes,
                AmmunitionCategories = ammunitionCategories,
                Ammunitions = ammunition,
                WalletTransactionHistory = walletTransHis,
                SalesDataHistory = salesDatHis,
                AttendanceHistory = attendancesHistory,
                AttendanceStatusTypes = attendanceStatusTypes,
                MemberCategories = memCat,
                Targets = targets,
                UserRoles = userRoles,
                WeaponCategories = weaponCat,
                SytarexResults = sytarexResults,
                WeaponTypes = weaponTypes,
                UserTagTypes = userTagTypes,
                UserTags = userTags,
                Weapons = weapons,
                CanteenItems = canteenItems,
                IntroduceeRegister = introduceeRegister,
                WeaponsHandoutHistory = weaponsHandoutHistory,
                SytarexTypes = memberSytarexTypes,
                SytarexCards = sytarexCards,
                Settings = settings,
                UserSettings = userSettings,
            };

            // Every client row touched in the loop is stamped with the current time, including
            // rows created during this request. Stamping happens before the response is written.
            foreach (var c in clients)
            {
                c.LastLoginDate = DateTime.Now;


                DatabaseManager.Clients.Update(c);
            }

            await SendJson(context, changeResponse, connectionId, token);
        }
        catch (Exception ex)
        {
            // Failures are reported through the message display, and nothing is written to the
            // response from this method.
            Message.ShowError(ex.Message);
        }
    }
}
