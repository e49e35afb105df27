/*
 * Runs one client-side sync pass against the server and returns the asset states the server
 * reported. The order is fixed: check the session, load ghost cards, fetch asset states from the
 * candidate addresses, announce each ghost card alias, and post a new-client request built from
 * attendance change dates. It then hands each local table to the inherited TransmitList helper in
 * turn, and finally uploads whole tables as JSON where ShouldEndPointBeRunnedAsync allows. One
 * DatabaseManager, the resolved server IP, the port and AuthenticationHelper.SessionToken are
 * shared by every step, and any exception thrown along the way ends the pass.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Database;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using System.Text;

namespace PrinoVex.Communication;
internal class DeltaSyncClient : SyncClient, IClient
{
    public async Task<IReadOnlyList<SyncAssetState>?> RunSyncAsync(DateTime? lastSuccessfulSyncUtc, ISyncProgress? progress, CancellationToken cancellationToken, bool performFullSync)
    {
        // The IP is resolved once and reused for every URI built in this method, so every request
        // in the pass targets the same host.
        string ipAddress = await SyncHelpers.GetServerIp();
        // This single manager serves every database read below, including the loader lambdas
        // handed to TransmitList.
        DatabaseManager manager = new DatabaseManager();

        // Every GetServerUris call in this method receives this same port.
        int port = 5137;
        // The check runs before ghost cards are loaded or any server is contacted. Every request
        // below sends "Tcp " plus this token as its Authorization header.
        if (AuthenticationHelper.SessionToken == null)
            throw new Exception("Sync impossible, because the user is not authenticated");

        // Ghost cards are read before the server is contacted but used only after asset states
        // arrive. The error callback turns a failed query into an exception that stops the sync.
        List<SytarexCards> allGhostCards = await manager.List<SytarexCards>("SELECT * FROM SytarexCards WHERE Ghost = TRUE", e => throw new Exception("Failed to load ghost cards while attempting to apply concepts to the server"));

        // GetServerUris receives the scheme, host, port, a flag and the path segments "Sync",
        // "Asset" and "State", and returns the candidate addresses tried in the loop below.
        Uri[] stateUris = SyncHelpers.GetServerUris("https", ipAddress, port, true, "Sync", "Asset", "State");
        IReadOnlyList<SyncAssetState>? states = null;

        // Every candidate URI is queried in turn, and states keeps whatever the last URI returned.
        // A network failure from GetAsync or ReadAsStringAsync skips that address and moves on
        // to the next one.
        foreach (Uri item in stateUris)
        {
            // A separate client is built for each candidate address, carrying the device id and
            // the session token as default headers.
            HttpClient client = new HttpClient()
            {
                DefaultRequestHeaders = {
                        {
                            "ClientDeviceId",
                            await AuthenticationHelper.GetDeviceIdAsync()
                        },
                        {
                            "Authorization",
                            "Tcp " + AuthenticationHelper.SessionToken
                        }
                    }
            };

            // The filter catches only HttpRequestException and TaskCanceledException, so a JSON
            // deserialization error still propagates and aborts the whole sync.
            try
            {
                HttpResponseMessage response = await client.GetAsync(item);
                string json = await response!.Content.ReadAsStringAsync(cancellationToken);

                states = JsonConvert.DeserializeObject<IReadOnlyList<SyncAssetState>>(json)!;
            }
            catch (Exception ex) when (ex is HttpRequestException || (ex is TaskCanceledException && !cancellationToken.IsCancellationRequested))
            {
                continue;
            }
        }

        // This is reached as null when every address failed, or when the returned JSON was the
        // literal null, because the ! operator does not change the value.
        if (states is null)
            throw new Exception("Unable to connect to given server");

        // The device id is fetched once here and placed in the path of every alias request.
        string clientDeviceId = await AuthenticationHelper.GetDeviceIdAsync();

        // Each ghost card gets one GET per candidate address. No exception filter surrounds these
        // calls, so a network failure here aborts the sync.
        foreach (var item in allGhostCards)
        {
            // With device id "D1" and alias "A7", this gives
            // "api/SytarexCard/AliasToBrivevioCard/BRIVEVIO/D1/A7".
            string endPoint = string.Format("api/SytarexCard/AliasToBrivevioCard/{0}/{1}/{2}", ["BRIVEVIO", clientDeviceId, item.Alias]);
            Uri[] uris = SyncHelpers.GetServerUris("https", ipAddress, port, true, endPoint);

            // One client serves all addresses for a card and is disposed once they have all been
            // contacted.
            using (HttpClient client = new())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Tcp " + AuthenticationHelper.SessionToken);
                client.DefaultRequestHeaders.Add("ClientDeviceId", await AuthenticationHelper.GetDeviceIdAsync());

                foreach (var uri in uris)
                {
                    string addr = uri.AbsoluteUri;

                    // The response is discarded, and every address is called even after an earlier
                    // one answers.
                    await client.GetAsync(addr);
                }
            }
        }

        // TransmitList receives the full-sync flag, a sync key, and a loader that forwards its
        // argument to the manager's unsynced query. It also gets two id selectors, one for the
        // server response and one for the local row. Here the response type is
        // SaveWeaponHandoutHistoryResponse, so the server id is read through its Response
        // property.
        List<WeaponsHandoutHistory> weaponHandoutHistories = await TransmitList<WeaponsHandoutHistory, SaveWeaponHandoutHistoryResponse>(
            performFullSync,
            SyncHelpers.WeaponHandoutHistorySync,
            async same => await manager.WeaponsHandoutHistoryManager!.GetUnsyncedWeaponHandoutHistory(same),
            getServerId: e => e.Response!.WeaponsHandoutHistoryId,
            getClientId: e => e.WeaponsHandoutHistoryId
        );

        // The error callback turns a failed query into an exception, so the new-client request is
        // never sent with partial data.
        List<ChangedAttendanceWithMemberLastDate> memberChangedDates = await manager.Get<List<ChangedAttendanceWithMemberLastDate>>(
            SqlFactory.GetChangedAttendanceWithLastDate(),
            e => throw new Exception("Unable to successfully retrieve the GetCombinedFilesWithLastDate")
        );

        List<MemberChangedDateResponse> memberChangedDate = [];
        MemberResponse? memberRequest = null;

        // With no changed dates, memberRequest stays null and CombineResults receives an empty
        // list.
        if (memberChangedDates.Count != 0)
        {
            // Each row must carry a CreatedAt value, because .Value on an empty nullable throws
            // InvalidOperationException.
            memberChangedDate = memberChangedDates.Select(e =>
            new MemberChangedDateResponse
            {
                LastDate = e.CreatedAt!.Value,
                AccessId = e.AccessId
            }).ToList();

            string uuid = await AuthenticationHelper.GetUuidFromTokenAsync();
            
            DateTime? creationDate = await manager.GetCreationDateAsync();
            
            int? accessId = await manager.GetAccessIdAsync();

            // The access id and creation date from the manager must not be null here, because the
            // .Value calls would throw InvalidOperationException.
            memberRequest = new MemberResponse
            {
                AccessToken = await AuthenticationHelper.SessionToken!.GetAccessToken(),
                RefreshToken = await AuthenticationHelper.SessionToken!.GetRefreshToken(),
                AccessId = accessId!.Value,
                Uuid = uuid,
                creationDate = creationDate!.Value
            };
        }

        NewClientRequest clientRequest = new NewClientRequest()
        {
            ClientDeviceId = await AuthenticationHelper.GetDeviceIdAsync(),
            CombinedResult = Auxiliary.CombineResults(memberChangedDate),
            member = memberRequest
        };

        // The body is serialized once, and the same content object is posted to every candidate
        // address.
        var content = new StringContent(JsonConvert.SerializeObject(clientRequest), Encoding.UTF8, "application/json");

        // string.Format with no arguments returns the literal path unchanged.
        string nextEndpoint = string.Format("api/Sync/NewClientEndPoint");

        Uri[] newClientUri = SyncHelpers.GetServerUris("https", ipAddress, port, true, nextEndpoint);

        NewClientResponse? resp = null;

        // As with the asset states, every address is posted to and resp keeps the last answer.
        // Here, though, no exception is caught, and the caller's cancellation token is passed
        // through.
        foreach (var uri in newClientUri)
        {
            string addr = uri.AbsoluteUri;

            using (HttpClient client = new())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Tcp " + AuthenticationHelper.SessionToken);
                client.DefaultRequestHeaders.Add("ClientDeviceId", await AuthenticationHelper.GetDeviceIdAsync());

                HttpResponseMessage response = await client.PostAsync(addr, content, cancellationToken);
                string json = await response!.Content.ReadAsStringAsync(cancellationToken);

                resp = JsonConvert.DeserializeObject<NewClientResponse>(json)!;
            }
        }

        // The same TransmitList pattern repeats for each table in this fixed order. Where the
        // response type equals the entity type, both id selectors read the same property.
        List<Attendance> attendace = await TransmitList<Attendance, Attendance>(
            performFullSync,
            SyncHelpers.AttendanceSync,
            async same => await manager.GetUnsyncedAttendance(same),
            getServerId: e => e.AttendanceId,
            getClientId: e => e.AttendanceId
        );

        List<Caliber> calibers = await TransmitList<Caliber, Caliber>(
            performFullSync,
            SyncHelpers.CaliberSync,
            async same => await manager.GetUnsyncedCalibers(same),
            getServerId: e => e.CaliberId,
            getClientId: e => e.CaliberId
        );

        List<CaliberTypes> caliberTypes = await TransmitList<CaliberTypes, CaliberTypes>(
            performFullSync,
            SyncHelpers.CaliberTypesSync,
            async same => await manager.GetUnsyncedCaliberTypes(same),
            getServerId: e => e.CaliberTypeId,
            getClientId: e => e.CaliberTypeId
        );

        List<AmmunitionCategories> ammunitionCategories = await TransmitList<AmmunitionCategories, AmmunitionCategories>(
            performFullSync,
            SyncHelpers.AmmunitionCategoriesSync,
            async same => await manager.GetUnsyncedAmmunitionCategories(same),
            getServerId: e => e.AmmunitionCategoryId,
            getClientId: e => e.AmmunitionCategoryId
        );

        List<Ammunition> ammunition = await TransmitList<Ammunition, Ammunition>(
            performFullSync,
            SyncHelpers.AmmunitionSync,
            async same => await manager.GetUnSyncedAmmunition(same),
            getServerId: e => e.AmmunitionId,
            getClientId: e => e.AmmunitionId
        );

        List<WalletTransactionHistory> wallets = await TransmitList<WalletTransactionHistory, WalletTransactionHistory>(
            performFullSync,
            SyncHelpers.WalletHistorySync,
            async same => await manager.GetUnsyncedWalletTransactionHistory(same),
            getServerId: e => e.WalletTransactionHistoryId,
            getClientId: e => e.WalletTransactionHistoryId
        );

        List<SalesDataHistory> walletHistory = await TransmitList<SalesDataHistory, SalesDataHistory>(
            performFullSync,
            SyncHelpers.SalesHistorySync,
            async same => await manager.GetUnsyncedSalesDataHistory(same),
            getServerId: e => e.SalesId,
            getClientId: e => e.SalesId
        );

        List<AttendanceHistory> attendaceHistories = await TransmitList<AttendanceHistory, AttendanceHistory>(
            performFullSync,
            SyncHelpers.AttendanceHistorySync,
            async same => await manager.GetUnsyncedAttendanceHistory(same),
            getServerId: e => e.AttendanceHistoryId,
            getClientId: e => e.AttendanceHistoryId
        );

        List<AttendanceStatusType> attendanceStatusTypes = await TransmitList<AttendanceStatusType, AttendanceStatusType>(
            performFullSync,
            SyncHelpers.AttendanceStatusTypeSync,
            async same => await manager.GetUnsyncedAttendanceStatusTypes(same),
            getServerId: e => e.AttendanceStatusTypeId,
            getClientId: e => e.AttendanceStatusTypeId
        );

        List<MemberCategories> memberCategories = await TransmitList<MemberCategories, MemberCategories>(
            performFullSync,
            SyncHelpers.MemberCategorySync,
            async same => await manager.GetUnsyncedMemberCategories(same),
            getServerId: e => e.MemberCategoryId,
            getClientId: e => e.MemberCategoryId
        );

        List<Target> targets = await TransmitList<Target, Target>(
            performFullSync,
            SyncHelpers.TargetSync,
            async same => await manager.GetUnsyncedTargets(same),
            getServerId: e => e.TargetId,
            getClientId: e => e.TargetId
        );

        List<UserRoles> roles = await TransmitList<UserRoles, UserRoles>(
            performFullSync,
            SyncHelpers.RolesSync,
            async same => await manager.GetUnsyncedRoles(same),
            getServerId: e => e.Id,
            getClientId: e => e.Id
        );

        List<WeaponCategory> weaponCategories = await TransmitList<WeaponCategory, WeaponCategory>(
            performFullSync,
            SyncHelpers.WeaponCategorySync,
            async same => await manager.GetUnsyncedWeaponCategories(same),
            getServerId: e => e.WeaponCategoryId,
            getClientId: e => e.WeaponCategoryId
        );

        List<WeaponTypes> weaponTypes = await TransmitList<WeaponTypes, WeaponTypes>(
            performFullSync,
            SyncHelpers.WeaponTypeSync,
            async same => await manager.GetUnsyncedWeaponTypes(same),
            getServerId: e => e.WeaponTypeId,
            getClientId: e => e.WeaponTypeId
        );

        List<UserTagTypes> tagTypes = await TransmitList<UserTagTypes, UserTagTypes>(
            performFullSync,
            SyncHelpers.TagTypeSync,
            async same => await manager.GetUnsyncedUserTagTypes(same),
            getServerId: e => e.UserTagTypeId,
            getClientId: e => e.UserTagTypeId
        );

        List<UserTags> tags = await TransmitList<UserTags, UserTags>(
            performFullSync,
            SyncHelpers.UserTagSync,
            async same => await manager.GetUnsyncedUserTags(same),
            getServerId: e => e.UserTagId,
            getClientId: e => e.UserTagId
        );

        // Weapons use SaveWeaponResponse, so the server id comes from Response.WeaponId, while the
        // client id is the local WeaponId.
        List<Weapons> weapons = await TransmitList<Weapons, SaveWeaponResponse>(
            performFullSync,
            SyncHelpers.WeaponSync,
            async same => await manager.GetUnsyncedWeapons(same),
            getServerId: e => e.Response!.WeaponId,
            getClientId: e => e.WeaponId
        );

        List<CanteenItems> canteenItems = await TransmitList<CanteenItems, CanteenItems>(
            performFullSync,
            SyncHelpers.CanteenItemSync,
            async same => await manager.GetUnsyncedCanteenItems(same),
            getServerId: e => e.CanteenItemId,
            getClientId: e => e.CanteenItemId
        );

        // Weapon handout history is passed to TransmitList again here, after weapons, with the
        // same sync key, loader and selectors as the earlier call.
        List<WeaponsHandoutHistory> weaponsHandoutHistories = await TransmitList<WeaponsHandoutHistory, SaveWeaponHandoutHistoryResponse>(
            performFullSync,
            SyncHelpers.WeaponHandoutHistorySync,
            async same => await manager.WeaponsHandoutHistoryManager.GetUnsyncedWeaponHandoutHistory(same),
            getServerId: e => e.Response!.WeaponsHandoutHistoryId,
            getClientId: e => e.WeaponsHandoutHistoryId
        );

        List<IntroduceeRegister> registers = await TransmitList<IntroduceeRegister, IntroduceeRegister>(
            performFullSync,
            SyncHelpers.IntroduceeRegisterSync,
            async same => await manager.GetUnsyncedIntroduceeRegisters(same),
            getServerId: e => e.IntroduceeRegisterId,
            getClientId: e => e.IntroduceeRegisterId
        );

        List<SytarexTypes> sytarexTypes = await TransmitList<SytarexTypes, SytarexTypes>(
            performFullSync,
            SyncHelpers.SytarexTypesSync,
            async same => await manager.GetUnsyncedSytarexTypes(same),
            getServerId: e => e.SytarexTypeId,
            getClientId: e => e.SytarexTypeId
        );

        // Ghost cards fetched at the start are a subset of this table's rows, selected by Ghost =
        // TRUE.
        List<SytarexCards> cards = await TransmitList<SytarexCards, SytarexCards>(
            performFullSync,
            SyncHelpers.SytarexCardsSync,
            async same => await manager.GetUnsyncedSytarexCards(same),
            getServerId: e => e.SytarexCardId,
            getClientId: e => e.SytarexCardId
        );

        List<SytarexResults> sytarexResults = await TransmitList<SytarexResults, SytarexResults>(
            performFullSync,
            SyncHelpers.SytarexResultsSync,
            async same => await manager.GetUnsyncedSytarexResults(same),
            getServerId: e => e.SytarexResultId,
            getClientId: e => e.SytarexResultId
        );

        List<Setting> settings = await TransmitList<Setting, Setting>(
            performFullSync,
            SyncHelpers.SettingSync,
            async same => await manager.GetUnsyncedSettings(same),
            getServerId: e => e.SettingId,
            getClientId: e => e.SettingId
        );

        List<UserSettings> userSettings = await TransmitList<UserSettings, UserSettings>(
            performFullSync,
            SyncHelpers.UserSettingSync,
            async same => await manager.GetUnsyncedUserSettings(same),
            getServerId: e => e.UserSettingId,
            getClientId: e => e.UserSettingId
        );

        // The endpoint check decides only whether the upload runs. The table is read on the next
        // line whatever the check returns.
        bool controlCheck = await ShouldEndPointBeRunnedAsync("CanteenExpenses");
        // All canteen items are read in CanteenItemId order, and a failed query throws.
        var row = await manager.GetRowsAsync<CanteenItems>("SELECT * FROM CanteenItem ORDER BY CanteenItemId", e => throw new Exception("Unable to retrieve all kantine items for storing it into a local json"));

        // The upload runs only when at least one row exists and the endpoint check returned true.
        if (row != null && row!.Count > 0 && controlCheck == true)
        {
            // The serialization, the file write and the upload all run through the current
            // thread's dispatcher, and this method waits for that work to finish.
            await Dispatcher.GetForCurrentThread()!.DispatchAsync(async () =>
            {
                var data = JsonConvert.SerializeObject(row);
                // GetServerIp is called with 2, and its string form is written below.
                var server = FileHandler.GetServerIp(2)!;

                string path = FileHandler.ToDataDirectory("الحائط") + "/server.txt";

                // File.WriteAllText overwrites server.txt in that data directory on every upload,
                // and this happens before the JSON is sent.
                File.WriteAllText(path, server!.ToString());
                // The serialized rows are sent with the name "CanteenItems", which identifies the
                // table to the upload helper.
                await SyncHelpers.SyncingJsonFilesToServerAsync(data, "CanteenItems");
            });
        }

        // Wallets follow the same check, read, serialize, write and upload steps, reusing
        // controlCheck for the new endpoint name.
        controlCheck = await ShouldEndPointBeRunnedAsync("Wallets");
        var rows = await manager.GetRowsAsync<Wallets>("SELECT * FROM Wallet ORDER BY WalletId", e => throw new Exception("Unable to retrieve all kantine items for storing it into a local json"));

        if (rows != null && rows!.Count > 0 && controlCheck == true)
        {
            await Dispatcher.GetForCurrentThread()!.DispatchAsync(async () =>
            {
                var data = JsonConvert.SerializeObject(rows);
                var server = FileHandler.GetServerIp(2)!;

                string path = FileHandler.ToDataDirectory("الحائط") + "/server.txt";

                File.WriteAllText(path, server!.ToString());
                await SyncHelpers.SyncingJsonFilesToServerAsync(data, "Wallets");
            });
        }


        // TargetFrequency
        var targetFrequencyCheck = await ShouldEndPointBeRunnedAsync("TargetFrequency");
        // Target frequency rows follow the same pattern, read in TargetFrequencyId order and
        // uploaded under "TargetFrequency".
        var targetFrequency = await manager.GetRowsAsync<TargetFrequency>("SELECT * FROM TargetFrequency ORDER BY TargetFrequencyId", e => throw new Exception("Unable to retrieve all kantine items for storing it into a local json"));

        if (targetFrequency != null && targetFrequency!.Count > 0 && targetFrequencyCheck == true)
        {
            await Dispatcher.GetForCurrentThread()!.DispatchAsync(async () =>
            {
                var data = JsonConvert.SerializeObject(targetFrequency);
                var server = FileHandler.GetServerIp(2)!;

                string path = FileHandler.ToDataDirectory("الحائط") + "/server.txt";

                File.WriteAllText(path, server!.ToString());
                await SyncHelpers.SyncingJsonFilesToServerAsync(data, "TargetFrequency");
            });
        }


        // Announcements
        var announcementsCheck = await ShouldEndPointBeRunnedAsync("Announcements");
        // Announcements follow the same pattern, read in AnnouncementId order and uploaded under
        // "Announcements".
        var announcementss = await manager.GetRowsAsync<Announcements>("SELECT * FROM Announcements ORDER BY AnnouncementId", e => throw new Exception("Unable to retrieve all kantine items for storing it into a local json"));

        if (announcementss != null && announcementss!.Count > 0 && announcementsCheck == true)
        {
            await Dispatcher.GetForCurrentThread()!.DispatchAsync(async () =>
            {
                var data = JsonConvert.SerializeObject(announcementss);
                var server = FileHandler.GetServerIp(2)!;

                string path = FileHandler.ToDataDirectory("الحائط") + "/server.txt";

                File.WriteAllText(path, server!.ToString());
                await SyncHelpers.SyncingJsonFilesToServerAsync(data, "Announcements");
            });
        }
        // Only the asset states from the first request are returned. Every later step acts through
        // the database, files and server calls.
        return states;
    }
}
