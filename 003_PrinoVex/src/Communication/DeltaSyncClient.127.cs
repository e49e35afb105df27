/*
 * Reads sync responses from native buffers, decodes each one by its response type, writes the
 * records into the local database and updates the matching request objects on a shared Client.
 * SyncDatabase runs a background loop that takes one buffer at a time, passes it to ReadResponse
 * and frees it afterwards. ReadResponse picks a branch from the first eight characters of the
 * response key together with the numeric type. Most branches load the stored rows that match the
 * current request, save the incoming rows with SaveInChunks, and then move that request's
 * Timestamp, Continue and Skips. Member responses go through ReadMember and SaveItem, which merge
 * incoming fields into stored members under the member table lock. SendAll serializes a Client and
 * sends it together with a comma-joined bag of identifiers.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.RegularExpressions;
using Attendance = PrinoVex.Database.Models.Attendance;

namespace PrinoVex.Communication;

/// <summary>
/// Derives from SyncClient and implements IClient. Every direct SaveItem call in this class runs
/// inside a lock taken from App.Engine.Locker for the matching MainTable value.
/// </summary>
internal class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Merges one incoming member record into the stored member with the given id, creating a bare
    /// row first when none exists. The id is added to identifiers once the merge finishes without
    /// an exception. A nullable argument that is null means no value was sent, so the stored field
    /// is left as it was and this path cannot clear a field.
    /// </summary>
    private async Task SaveItem(string? name, string id, string? email, DateTime? birthDate, string? residence,
        byte[]? profilePicture, DateTime? membershipEndDate, string? category, DateTime? expirationDate,
        string? gradedTarget, bool? shootWithoutPermit, bool? firearmCheck, bool? shootPermitRegion,
        string? shootPermitNumber, DateTime? memberSince, DateTime? modDbSince, DateTime? modShootPermitDate,
        DateTime? modShootingResultDate, DateTime? modAttendanceDate, DateTime? modWalletDate,
        decimal? walletBalance, decimal? walletIncome, decimal? walletExpenses, bool? foodSafetyCheck,
        byte? bonusOffset, byte? age, byte? timesGraded, byte? shootingResult,
        byte? shootingResultAttendance, string? timeSinceGraded, ConcurrentBag<string> identifiers)
    {
        try
        {
            // The member-saving migration is checked before anything is read, but a false result
            // only raises a warning and the merge still goes ahead.
            if (!await App.Engine.Database.MigrateColumnsIfNeededAsync(MigrationStatus.SaveMembers))
                Alert.Warning("Opslaan van leden data kan niet worden uitgevoerd.", Strings.Error_Import_Database_Outdated);

            // Holds the stored member, or the new bare one, and receives every incoming change;
            // once the lock block below has run it is never null.
            Member? preMigration = null;
            Member? postMigration;

            // Lookup and creation of a missing row happen under one lock, so the existence check
            // and the insert run as a single step for any other code that holds the same member
            // lock.
            lock (App.Engine.Locker.Lock(MainTable.Member))
            {
                preMigration = App.Engine.Database.GetMember(id);
                if (preMigration == null)
                {
                    // A missing member is stored at once with only Id set, so the read-back
                    // further down finds a row to compare the merged copy against.
                    preMigration = new Member { Id = id };
                    App.Engine.Database.SaveItem(preMigration, false);
                }
            }

            // Name and picture are replaced only when they were sent; the fields below follow the
            // same rule through the null-coalescing operator.
            if (name != null)
                preMigration.Name = name;

            if (profilePicture != null)
                preMigration.ProfilePicture = profilePicture;

            // Receiving a record always clears the soft-delete flag and stamps the member with
            // this client's Version, even for a member deleted earlier.
            preMigration.IsDeleted = false;
            preMigration.Version = Version;

            // False only when no end date was sent and the category upper-cases to B or E. For
            // example, a null end date with category "e" or "B" gives false, while a set end date,
            // a null category or category "A" gives true.
            preMigration.IsMembershipManuallySet = !(membershipEndDate == null && (category != null && (category.ToUpper() == "B" || category.ToUpper() == "E")));
            // True when a real modDbSince was sent (any value other than MinValue) or when
            // gradedTarget is null. Only an absent modDbSince together with a gradedTarget that
            // was sent gives false.
            preMigration.IsDisciplineTargetManuallySet = (modDbSince != null && modDbSince != DateTime.MinValue) || gradedTarget == null;
            // The grading-target and shoot-permit flags share one rule: they are marked manually
            // set whenever no real ModDbSince was sent, and null and MinValue both count as
            // absent. Both flags come from the argument, not from the stored value.
            preMigration.IsGradingTargetManuallySet = modDbSince == null || modDbSince == DateTime.MinValue;
            preMigration.IsShootPermitManuallySet = modDbSince == null || modDbSince == DateTime.MinValue;

            // From here on, each field takes the incoming value when present and keeps the stored
            // one otherwise. For example, walletBalance null with a stored 12.50 keeps 12.50.
            preMigration.MembershipEndDate = membershipEndDate ?? preMigration.MembershipEndDate;
            preMigration.ExpirationDate = expirationDate ?? preMigration.ExpirationDate;
            preMigration.Category = category ?? preMigration.Category;
            preMigration.GradedTarget = gradedTarget ?? preMigration.GradedTarget;
            preMigration.ShootWithoutPermit = shootWithoutPermit ?? preMigration.ShootWithoutPermit;
            preMigration.FirearmCheck = firearmCheck ?? preMigration.FirearmCheck;
            preMigration.ShootPermitRegion = shootPermitRegion ?? preMigration.ShootPermitRegion;
            preMigration.ShootPermitNumber = shootPermitNumber ?? preMigration.ShootPermitNumber;
            preMigration.MemberSince = memberSince ?? preMigration.MemberSince;
            // The merged ModDbSince can still be null here; it is filled with the current time
            // only on the save path below.
            preMigration.ModDbSince = modDbSince ?? preMigration.ModDbSince;
            preMigration.ModShootPermitDate = modShootPermitDate ?? preMigration.ModShootPermitDate;
            preMigration.ModShootingResultDate = modShootingResultDate ?? preMigration.ModShootingResultDate;
            preMigration.ModAttendanceDate = modAttendanceDate ?? preMigration.ModAttendanceDate;
            preMigration.ModWalletDate = modWalletDate ?? preMigration.ModWalletDate;
            preMigration.WalletBalance = walletBalance ?? preMigration.WalletBalance;
            preMigration.WalletIncome = walletIncome ?? preMigration.WalletIncome;
            preMigration.WalletExpenses = walletExpenses ?? preMigration.WalletExpenses;
            preMigration.FoodSafetyCheck = foodSafetyCheck ?? preMigration.FoodSafetyCheck;
            preMigration.BonusOffset = bonusOffset ?? preMigration.BonusOffset;
            preMigration.Age = age ?? preMigration.Age;
            preMigration.TimesGraded = timesGraded ?? preMigration.TimesGraded;
            preMigration.ShootingResult = shootingResult ?? preMigration.ShootingResult;
            preMigration.ShootingResultAttendance = shootingResultAttendance ?? preMigration.ShootingResultAttendance;
            preMigration.TimeSinceGraded = timeSinceGraded ?? preMigration.TimeSinceGraded;
            // Rebuilt on every merge from id, email, category and the merged name, and null parts
            // become empty text. For example, id "42" with no email, category "B" and name "N"
            // gives "42  B N", with two spaces.
            preMigration.SearchBag = $"{id} {email} {category} {preMigration.Name}";

            // The migration check runs a second time, this time by blocking on the async call, and
            // again a false result only warns.
            if (!App.Engine.Database.MigrateColumnsIfNeededAsync(MigrationStatus.SaveMembers).GetAwaiter().GetResult())
                Alert.Warning("Opslaan van leden data kan niet worden uitgevoerd.", Strings.Error_Import_Database_Outdated);

            // Re-reads the stored row under the member lock so it can be compared with the merged
            // copy.
            lock (App.Engine.Locker.Lock(MainTable.Member))
                postMigration = App.Engine.Database.GetMember(id);

            // The stored row is written only when it differs from the changed copy. The changed
            // copy is what gets saved, with ModDbSince filled with the current time if it was
            // empty.
            if (preMigration != null && postMigration != null && !preMigration.Equals(postMigration))
            {
                postMigration = preMigration;
                // Fills ModDbSince only when neither the incoming record nor the stored row had a
                // value.
                preMigration.ModDbSince ??= DateTime.Now;
                lock (App.Engine.Locker.Lock(MainTable.Member))
                    App.Engine.Database.SaveItem(preMigration, false);
            }

            // The id is recorded whether or not a write took place, as long as nothing above
            // threw.
            identifiers.Add(id);
        }
        catch (Exception error)
        {
            // A failure while merging this member is logged and swallowed, so it does not fault
            // the Task.WhenAll in ReadMember, and the id is not added to identifiers.
            Alert.ErrorLog("[DeltaSyncClient.SaveMember]: ", error);
        }
    }

    /// <summary>
    /// Saves incoming SYTAREX types and updates the types request on client. It returns false only
    /// when SaveInChunks fails, and in that case the request is left untouched; every other path
    /// returns true.
    /// </summary>
    private bool SaveSytarexTypes(List<SytarexTypes> existingTypes, List<SytarexTypes> toSaveTypes, Client client)
    {
        if (!SaveInChunks(existingTypes, toSaveTypes, null, App.Engine.Database.SaveSytarexType))
            return false;

        // existingTypes is the stored set matching the current request, which the caller reads
        // before this method runs.
        int count = existingTypes.Count;

        if (count > 0)
        {
            // Timestamp moves to the newest stored timestamp, and Continue is true only when the
            // stored count equals the current Skips. For example, 3 rows with Skips 3 give
            // Continue true and Skips 4, while 2 rows give false and still Skips 4. With no stored
            // rows these three fields stay unchanged.
            client.GetPrimarySytarexTypesRequest.Timestamp = existingTypes.Max(i => i.Timestamp);
            client.GetPrimarySytarexTypesRequest.Continue = count == client.GetPrimarySytarexTypesRequest.Skips;
            client.GetPrimarySytarexTypesRequest.Skips++;
        }

        // The highest update code in the database, read after SaveInChunks has run.
        int updateCounter = App.Engine.Database.GetSytarexTypesMaxUpdateCodeAsync().GetAwaiter().GetResult();

        // When no incoming type has a code above that maximum, including when toSaveTypes is
        // empty, UpdateCodeOffset becomes the incoming count (0 for an empty list) and UpdateCode
        // is left unchanged.
        if (!toSaveTypes.Any(i => i.UpdateCode > updateCounter))
        {
            client.GetPrimarySytarexTypesRequest.UpdateCodeOffset = toSaveTypes.Count;
            return true;
        }

        // All stored types are loaded once, and each newer incoming type is then looked up in them
        // by Id.
        var sytarexTypes = App.Engine.Database.GetSytarexTypesAsync().GetAwaiter().GetResult();

        foreach (var toSaveType in toSaveTypes.Where(i => i.UpdateCode > updateCounter))
        {
            // A newer incoming type with no stored counterpart is skipped here, so its only write
            // is the one made by SaveInChunks.
            if (sytarexTypes.FirstOrDefault(i => i.Id == toSaveType.Id) is not { } type)
                continue;

            // The incoming compatible-caliber list is replaced by the stored one and the type is
            // saved again, so the stored caliber links are kept through the update.
            toSaveType.CompatibleCaliberIds.Clear();
            toSaveType.CompatibleCaliberIds.AddRange(type.CompatibleCaliberIds);
            App.Engine.Database.SaveSytarexType(toSaveType);
        }

        // toSaveTypes has at least one item at this point because the Any check passed, so Max
        // does not throw on an empty sequence.
        int codeOffset = toSaveTypes.Max(i => i.UpdateCode);
        // SkipWhile stops at the first newer code and counts that item and every item after it,
        // whatever their codes. For example, codes [1, 5, 2] with a counter of 3 give 2.
        int updateCodeOffset = toSaveTypes.SkipWhile(i => i.UpdateCode <= updateCounter).Count();

        // The previous offset is replaced here rather than added to.
        client.GetPrimarySytarexTypesRequest.UpdateCodeOffset = updateCodeOffset;
        client.GetPrimarySytarexTypesRequest.UpdateCode = codeOffset;
        return true;
    }

    /// <summary>
    /// Follows the same flow as SaveSytarexTypes, but for cards, where the stored CardIds list is
    /// copied into each newer incoming card.
    /// </summary>
    private bool SaveSytarexCards(List<SytarexCards> existingCards, List<SytarexCards> toSaveCards, Client client)
    {
        if (!SaveInChunks(existingCards, toSaveCards, null, App.Engine.Database.SaveSytarexCard))
            return false;

        int count = existingCards.Count;
        if (count > 0)
        {
            client.GetPrimarySytarexCardsRequest.Timestamp = existingCards.Max(i => i.Timestamp);
            client.GetPrimarySytarexCardsRequest.Continue = count == client.GetPrimarySytarexCardsRequest.Skips;
            client.GetPrimarySytarexCardsRequest.Skips++;
        }

        // Like the types path, the maximum is read after the chunked save.
        int updateCounter = App.Engine.Database.GetSytarexCardsMaxUpdateCodeAsync().GetAwaiter().GetResult();

        if (!toSaveCards.Any(i => i.UpdateCode > updateCounter))
        {
            // On this path the offset is overwritten with the incoming count, while the newer-code
            // path below adds to it.
            client.GetPrimarySytarexCardsRequest.UpdateCodeOffset = toSaveCards.Count;
            return true;
        }

        // Stored cards are loaded once and matched to each newer incoming card by Id.
        var sytarexCards = App.Engine.Database.GetSytarexCardsAsync().GetAwaiter().GetResult();

        foreach (var toSaveCard in toSaveCards.Where(i => i.UpdateCode > updateCounter))
        {
            if (sytarexCards.FirstOrDefault(i => i.Id == toSaveCard.Id) is not { } card)
                continue;

            // The stored card ids replace the incoming list before the card is saved again.
            toSaveCard.CardIds.Clear();
            toSaveCard.CardIds.AddRange(card.CardIds);
            App.Engine.Database.SaveSytarexCard(toSaveCard);
        }

        // At least one card is above the counter here, so Max does not throw; SkipWhile counts
        // from the first newer card to the end.
        int codeOffset = toSaveCards.Max(i => i.UpdateCode);
        int updateCodeOffset = toSaveCards.SkipWhile(i => i.UpdateCode <= updateCounter).Count();

        // Unlike the types path, the offset here grows across responses. For example, an offset of
        // 4 plus 2 newer cards gives 6.
        client.GetPrimarySytarexCardsRequest.UpdateCodeOffset += updateCodeOffset;
        client.GetPrimarySytarexCardsRequest.UpdateCode = codeOffset;
        return true;
    }

    /// <summary>
    /// Takes no incoming list. With stored rows it advances Timestamp, Continue and Skips by the
    /// shared rule; with none it resets the results request.
    /// </summary>
    private bool SaveSytarexResults(List<SytarexResults> existingResults, Client client)
    {
        if (existingResults.Count > 0)
        {
            client.GetPrimarySytarexResultsRequest.Timestamp = existingResults.Max(result => result.Timestamp);
            client.GetPrimarySytarexResultsRequest.Continue = existingResults.Count == client.GetPrimarySytarexResultsRequest.Skips;
            client.GetPrimarySytarexResultsRequest.Skips++;
        }
        else
        {
            // A first run with no stored rows (Timestamp still MinValue) starts one minute before
            // now, instead of the one day used by the ReadResponse branches; a Timestamp that is
            // already set is kept.
            client.GetPrimarySytarexResultsRequest.Timestamp = client.GetPrimarySytarexResultsRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddMinutes(-1) : client.GetPrimarySytarexResultsRequest.Timestamp;
            client.GetPrimarySytarexResultsRequest.Continue = false;
            client.GetPrimarySytarexResultsRequest.Skips = 0;
        }

        return true;
    }

    /// <summary>
    /// Saves user settings and moves the user-settings request forward through Offset and Amount
    /// instead of by timestamp.
    /// </summary>
    private bool SaveUserSettings(List<UserSettings> existingUsers, List<UserSettings> toSaveUserSettings, Client client)
    {
        // The projection passed to SaveInChunks builds a new UserSettings that carries only
        // RegisterTerminalToApp from each item.
        if (!SaveInChunks(existingUsers, toSaveUserSettings, u => new UserSettings { RegisterTerminalToApp = u.RegisterTerminalToApp }, App.Engine.Database.SaveUserSetting))
            return false;

        int count = existingUsers.Count;

        // Continue is true when the incoming count equals the stored count, for example 20
        // incoming and 20 stored.
        client.GetPrimaryUserSettingsRequest.Continue = toSaveUserSettings.Count == count;
        // Skips grows by the stored count, then Offset grows by the last Amount before Amount is
        // cleared. For example, Offset 100 and Amount 50 become 150 and 0. Timestamp is reset to
        // MinValue on every call.
        client.GetPrimaryUserSettingsRequest.Skips += count;
        client.GetPrimaryUserSettingsRequest.Offset += client.GetPrimaryUserSettingsRequest.Amount;
        client.GetPrimaryUserSettingsRequest.Amount = 0;
        client.GetPrimaryUserSettingsRequest.Timestamp = DateTime.MinValue;
        return true;
    }

    /// <summary>
    /// Decodes a member response and then either soft-deletes one member or merges a list of
    /// members concurrently through SaveItem.
    /// </summary>
    private async Task ReadMember(IntPtr buffer, uint type, ConcurrentBag<string> identifiers)
    {
        // If the member migration does not succeed, the whole response is dropped, unlike in
        // SaveItem, which only warns.
        if (!await App.Engine.Database.MigrateColumnsIfNeededAsync(MigrationStatus.SaveMembers))
            return;

        // A null response ends handling, with nothing saved and nothing recorded.
        var response = GetAndPrintError<MemberResponse>(buffer, type);

        if (response == null)
            return;

        // The "Deleted" modification carries a single DeleteMember object in Data rather than a
        // list.
        if (response.Modification == "Deleted")
        {
            // A body that deserializes to null ends handling silently.
            DeleteMember? deletedMember = JsonSerializer.Deserialize(response.Data, ExtendedJsonContext.Default.DeleteMember);
            if (deletedMember == null)
                return;

            Member? member;

            // The member is read under the lock, its flags are set outside the lock, and the save
            // then takes the lock again.
            lock (App.Engine.Locker.Lock(MainTable.Member))
                member = App.Engine.Database.GetMember(deletedMember.Id);

            // Deleting an id that is not stored does nothing, and the id is not recorded.
            if (member == null)
                return;

            // The row is kept and only flagged, and both DeletedAtVersion and Version take this
            // client's Version.
            member.IsDeleted = true;
            member.DeletedAtVersion = Version;
            member.Version = Version;

            lock (App.Engine.Locker.Lock(MainTable.Member))
                App.Engine.Database.SaveItem(member, false);

            // Only a deletion that found a stored member and saved it records the id.
            identifiers.Add(deletedMember.Id);
            return;
        }

        // Any other modification value is read as a list of MemberResult entries.
        List<MemberResult>? members = JsonSerializer.Deserialize(response.Data, ExtendedJsonContext.Default.ListMemberResult);

        if (members == null)
            return;

        List<Task> saveMemberTasks = [];

        foreach (var outerMember in members)
        {
            // Only the first Info entry of each result is used, and a result with an empty Info
            // list is skipped.
            var member = outerMember.Info.FirstOrDefault();
            if (member == null)
                continue;

            // The pattern is unanchored and case-sensitive, so any category containing an
            // upper-case E maps to "E": "E", "E2" and "BE" all become "E", while "e2" and null
            // pass through unchanged.
            Regex rxGraded = new(@"E[\d]?");
            var category = member.Category != null && rxGraded.Match(member.Category).Success ? "E" : member.Category;

            // Each SaveItem call is started without being awaited, so the merges run concurrently
            // and all of them add to the same ConcurrentBag.
            saveMemberTasks.Add(SaveItem(member.Name, member.Id, member.Email, member.BirthDate, member.Residence, member.ProfilePicture,
                member.MembershipEndDate, category, member.ExpirationDate, member.GradedTarget, member.ShootWithoutPermit,
                member.FirearmCheck, member.ShootPermitRegion, member.ShootPermitNumber, member.MemberSince, member.ModDbSince,
                member.ModShootPermitDate, member.ModShootingResultDate, member.ModAttendanceDate, member.ModWalletDate,
                member.WalletBalance, member.WalletIncome, member.WalletExpenses, member.FoodSafetyCheck,
                member.BonusOffset, member.Age, member.TimesGraded, member.ShootingResult, member.ShootingResultAttendance,
                member.TimeSinceGraded, identifiers));
        }

        // Completes only after every merge that was started has finished; SaveItem catches its own
        // exceptions, so failures are logged there rather than thrown here.
        await Task.WhenAll(saveMemberTasks);
    }

    /// <summary>
    /// Handles one decoded response chosen by key prefix and type, writes its data and updates the
    /// matching request object on request. caliberTypeId is read only by the weapons branch.
    /// </summary>
    private async Task ReadResponse(IntPtr buffer, uint responseType, Client request, ConcurrentBag<string> identifiers,
        string? caliberTypeId = null, string? ammunitionCategoryId = null)
    {
        // Error responses get no key, so their subKey is null.
        string? key = responseType != Constants.ErrorResponse ? GetResponse(responseType) : null;
        // The range needs a key of at least eight characters; a shorter key throws
        // ArgumentOutOfRangeException, which the catch in SyncDatabase logs.
        var subKey = key?[0..8];

        // Cases are matched in order, so every specific ("Response", type) case has to stay above
        // the ("Response", _) catch-all that sends the response to ReadMember.
        switch (subKey, responseType)
        {
            case (null, Constants.ErrorResponse):
                // The decoded error is not used any further; nothing is saved and no request
                // changes.
                var errorResponse = GetAndPrintError<ErrorResponse>(buffer, responseType);
                break;
            case ("Members_", Constants.IsNewerRecordFeb2025Response):
                // The decoded result is discarded, and no request field changes.
                _ = GetResponseData<IsNewerRecordResponse>(buffer, responseType);
                break;
            case ("Changed_", Constants.OldestChangedRecordResponse):
                var memberChangedDate = GetResponseData<MemberChangedDateResponse>(buffer, responseType);
                // The next member fetch starts half a second before the oldest changed record. For
                // example, 10:00:00.700 gives 10:00:00.200. Skips then rises by one and Offset
                // restarts at 0.
                request.GetMembers.ModDbSince = memberChangedDate.Timestamp.AddMilliseconds(-500);
                request.GetMembers.Skips++;
                request.GetMembers.Offset = 0;
                break;
            case ("Response", Constants.GetAttendancesResponse):
                // Attendance here is the database model, through the alias at the top.
                var attendances = GetResponseData<Attendance[]>(buffer, responseType);
                // Stored rows matching the current request are read before the save, and their
                // count and timestamps drive the request update below, not the incoming array.
                var existingAttendances = await App.Engine.Database.DeltaGetAttendance(request.GetAttendanceRequest);
                // The projection keeps only the Id of each attendance.
                SaveInChunks(existingAttendances, attendances, a => new Attendance() { Id = a.Id });

                // This is the rule most branches share. With stored rows, Timestamp moves to their
                // newest value, Continue is true only when the row count equals Skips, and Skips
                // rises by one. For example, Skips 2 with 2 rows gives Continue true and Skips 3;
                // with 1 row, Continue is false and Skips is still 3.
                if (existingAttendances.Count > 0)
                {
                    request.GetAttendanceRequest.Timestamp = existingAttendances.Max(i => i.Timestamp);
                    request.GetAttendanceRequest.Continue = existingAttendances.Count == request.GetAttendanceRequest.Skips;
                    request.GetAttendanceRequest.Skips++;
                    break;
                }

                // With no stored rows the request resets: a Timestamp at MinValue becomes one day
                // before now and a set one is kept, Continue turns false and Skips goes back to 0.
                request.GetAttendanceRequest.Timestamp = request.GetAttendanceRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetAttendanceRequest.Timestamp;
                request.GetAttendanceRequest.Continue = false;
                request.GetAttendanceRequest.Skips = 0;
                break;
            case ("Response", Constants.GetCaliberResponse):
                // Calibers are saved without a projection, and GetCaliberRequest is updated by the
                // same two-way rule.
                var calibers = GetResponseData<Caliber[]>(buffer, responseType);
                var existingCalibers = await App.Engine.Database.DeltaGetCaliber(request.GetCaliberRequest);
                SaveInChunks(existingCalibers, calibers);

                if (existingCalibers.Count > 0)
                {
                    request.GetCaliberRequest.Timestamp = existingCalibers.Max(i => i.Timestamp);
                    request.GetCaliberRequest.Continue = existingCalibers.Count == request.GetCaliberRequest.Skips;
                    request.GetCaliberRequest.Skips++;
                    break;
                }

                request.GetCaliberRequest.Timestamp = request.GetCaliberRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetCaliberRequest.Timestamp;
                request.GetCaliberRequest.Continue = false;
                request.GetCaliberRequest.Skips = 0;
                break;
            case ("Response", Constants.GetCaliberTypesResponse):
                // Caliber types follow the same save-then-update sequence on
                // GetCaliberTypeRequest, and the later branches up to weapons repeat it for their
                // own request objects.
                var caliberTypes = GetResponseData<CaliberTypes[]>(buffer, responseType);
                var existingCaliberTypes = await App.Engine.Database.DeltaGetCaliberTypes(request.GetCaliberTypeRequest);
                SaveInChunks(existingCaliberTypes, caliberTypes);

                if (existingCaliberTypes.Count > 0)
                {
                    request.GetCaliberTypeRequest.Timestamp = existingCaliberTypes.Max(i => i.Timestamp);
                    request.GetCaliberTypeRequest.Continue = existingCaliberTypes.Count == request.GetCaliberTypeRequest.Skips;
                    request.GetCaliberTypeRequest.Skips++;
                    break;
                }

                request.GetCaliberTypeRequest.Timestamp = request.GetCaliberTypeRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetCaliberTypeRequest.Timestamp;
                request.GetCaliberTypeRequest.Continue = false;
                request.GetCaliberTypeRequest.Skips = 0;
                break;
            case ("Response", Constants.GetAmmunitionCategoriesResponse):
                var ammunitionCategories = GetResponseData<AmmunitionCategories[]>(buffer, responseType);
                var existingAmmunitionCategories = await App.Engine.Database.DeltaGetAmmunitionCategories(request.GetAmmunitionCategoriesRequest);
                SaveInChunks(existingAmmunitionCategories, ammunitionCategories);

                if (existingAmmunitionCategories.Count > 0)
                {
                    request.GetAmmunitionCategoriesRequest.Timestamp = existingAmmunitionCategories.Max(i => i.Timestamp);
                    request.GetAmmunitionCategoriesRequest.Continue = existingAmmunitionCategories.Count == request.GetAmmunitionCategoriesRequest.Skips;
                    request.GetAmmunitionCategoriesRequest.Skips++;
                    break;
                }

                request.GetAmmunitionCategoriesRequest.Timestamp = request.GetAmmunitionCategoriesRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetAmmunitionCategoriesRequest.Timestamp;
                request.GetAmmunitionCategoriesRequest.Continue = false;
                request.GetAmmunitionCategoriesRequest.Skips = 0;
                break;
            case ("Response", Constants.GetAmmunitionResponse):
                var ammunition = GetResponseData<Ammunition[]>(buffer, responseType);
                var existingAmmunition = await App.Engine.Database.DeltaGetAmmunition(request.GetAmmunitionRequest);
                SaveInChunks(existingAmmunition, ammunition);

                if (existingAmmunition.Count > 0)
                {
                    request.GetAmmunitionRequest.Timestamp = existingAmmunition.Max(i => i.Timestamp);
                    request.GetAmmunitionRequest.Continue = existingAmmunition.Count == request.GetAmmunitionRequest.Skips;
                    request.GetAmmunitionRequest.Skips++;
                    break;
                }

                request.GetAmmunitionRequest.Timestamp = request.GetAmmunitionRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetAmmunitionRequest.Timestamp;
                request.GetAmmunitionRequest.Continue = false;
                request.GetAmmunitionRequest.Skips = 0;
                break;
            case ("Response", Constants.GetShootingResultsResponse):
                // Shooting results are decoded but neither saved nor used to update any request.
                var shootingResults = GetResponseData<ShootingResult[]>(buffer, responseType);
                break;
            case ("Response", Constants.GetWalletTransactionHistoryResponse):
                var transactions = GetResponseData<WalletTransactionHistory[]>(buffer, responseType);
                // Wallet transactions are saved as they arrive, and only the stored matches decide
                // how GetWalletTransactionHistoryRequest moves.
                var existingTransactions = await App.Engine.Database.DeltaGetTransactionHistory(request.GetWalletTransactionHistoryRequest);
                SaveInChunks(existingTransactions, transactions);

                if (existingTransactions.Count > 0)
                {
                    request.GetWalletTransactionHistoryRequest.Timestamp = existingTransactions.Max(i => i.Timestamp);
                    request.GetWalletTransactionHistoryRequest.Continue = existingTransactions.Count == request.GetWalletTransactionHistoryRequest.Skips;
                    request.GetWalletTransactionHistoryRequest.Skips++;
                    break;
                }

                request.GetWalletTransactionHistoryRequest.Timestamp = request.GetWalletTransactionHistoryRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetWalletTransactionHistoryRequest.Timestamp;
                request.GetWalletTransactionHistoryRequest.Continue = false;
                request.GetWalletTransactionHistoryRequest.Skips = 0;
                break;
            case ("Response", Constants.GetSalesDataHistoryResponse):
                var salesData = GetResponseData<SalesDataHistory[]>(buffer, responseType);
                var existingSalesData = await App.Engine.Database.DeltaGetSalesDataHistory(request.GetSalesDataHistoryRequest);
                SaveInChunks(existingSalesData, salesData);

                if (existingSalesData.Count > 0)
                {
                    request.GetSalesDataHistoryRequest.Timestamp = existingSalesData.Max(i => i.Timestamp);
                    request.GetSalesDataHistoryRequest.Continue = existingSalesData.Count == request.GetSalesDataHistoryRequest.Skips;
                    request.GetSalesDataHistoryRequest.Skips++;
                    break;
                }

                request.GetSalesDataHistoryRequest.Timestamp = request.GetSalesDataHistoryRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetSalesDataHistoryRequest.Timestamp;
                request.GetSalesDataHistoryRequest.Continue = false;
                request.GetSalesDataHistoryRequest.Skips = 0;
                break;
            case ("Response", Constants.GetAttendanceHistoryResponse):
                var attendanceHistories = GetResponseData<AttendanceHistory[]>(buffer, responseType);
                var existingAttendanceHistories = await App.Engine.Database.DeltaGetAttendanceHistory(request.GetAttendanceHistoryRequest);
                SaveInChunks(existingAttendanceHistories, attendanceHistories);

                if (existingAttendanceHistories.Count > 0)
                {
                    request.GetAttendanceHistoryRequest.Timestamp = existingAttendanceHistories.Max(i => i.Timestamp);
                    request.GetAttendanceHistoryRequest.Continue = existingAttendanceHistories.Count == request.GetAttendanceHistoryRequest.Skips;
                    request.GetAttendanceHistoryRequest.Skips++;
                    break;
                }

                request.GetAttendanceHistoryRequest.Timestamp = request.GetAttendanceHistoryRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetAttendanceHistoryRequest.Timestamp;
                request.GetAttendanceHistoryRequest.Continue = false;
                request.GetAttendanceHistoryRequest.Skips = 0;
                break;
            case ("Response", Constants.GetAttendanceStatusTypesResponse):
                var attendanceStatusTypes = GetResponseData<AttendanceStatusType[]>(buffer, responseType);
                var existingAttendanceStatusTypes = await App.Engine.Database.DeltaGetAttendanceStatusTypes(request.GetAttendanceStatusTypeRequest);
                SaveInChunks(existingAttendanceStatusTypes, attendanceStatusTypes);

                if (existingAttendanceStatusTypes.Count > 0)
                {
                    request.GetAttendanceStatusTypeRequest.Timestamp = existingAttendanceStatusTypes.Max(i => i.Timestamp);
                    request.GetAttendanceStatusTypeRequest.Continue = existingAttendanceStatusTypes.Count == request.GetAttendanceStatusTypeRequest.Skips;
                    request.GetAttendanceStatusTypeRequest.Skips++;
                    break;
                }

                request.GetAttendanceStatusTypeRequest.Timestamp = request.GetAttendanceStatusTypeRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetAttendanceStatusTypeRequest.Timestamp;
                request.GetAttendanceStatusTypeRequest.Continue = false;
                request.GetAttendanceStatusTypeRequest.Skips = 0;
                break;
            case ("Response", Constants.GetMemberCategoriesResponse):
                var memberCategory = GetResponseData<MemberCategories[]>(buffer, responseType);
                var existingMemberCategory = await App.Engine.Database.DeltaGetMemberCategories(request.GetMemberCategoriesRequest);
                SaveInChunks(existingMemberCategory, memberCategory);

                if (existingMemberCategory.Count > 0)
                {
                    request.GetMemberCategoriesRequest.Timestamp = existingMemberCategory.Max(i => i.Timestamp);
                    request.GetMemberCategoriesRequest.Continue = existingMemberCategory.Count == request.GetMemberCategoriesRequest.Skips;
                    request.GetMemberCategoriesRequest.Skips++;
                    break;
                }

                request.GetMemberCategoriesRequest.Timestamp = request.GetMemberCategoriesRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetMemberCategoriesRequest.Timestamp;
                request.GetMemberCategoriesRequest.Continue = false;
                request.GetMemberCategoriesRequest.Skips = 0;
                break;
            case ("Response", Constants.GetTargetsResponse):
                var targets = GetResponseData<Target[]>(buffer, responseType);
                var existingTargets = await App.Engine.Database.DeltaGetTargets(request.GetTargetRequest);
                SaveInChunks(existingTargets, targets);

                if (existingTargets.Count > 0)
                {
                    request.GetTargetRequest.Timestamp = existingTargets.Max(i => i.Timestamp);
                    request.GetTargetRequest.Continue = existingTargets.Count == request.GetTargetRequest.Skips;
                    request.GetTargetRequest.Skips++;
                    break;
                }

                request.GetTargetRequest.Timestamp = request.GetTargetRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetTargetRequest.Timestamp;
                request.GetTargetRequest.Continue = false;
                request.GetTargetRequest.Skips = 0;
                break;
            case ("Response", Constants.GetUserRolesResponse):
                var userRoles = GetResponseData<UserRoles[]>(buffer, responseType);
                var existingUserRoles = await App.Engine.Database.DeltaGetUserRoles(request.GetUserRolesRequest);
                SaveInChunks(existingUserRoles, userRoles);

                if (existingUserRoles.Count > 0)
                {
                    request.GetUserRolesRequest.Timestamp = existingUserRoles.Max(i => i.Timestamp);
                    request.GetUserRolesRequest.Continue = existingUserRoles.Count == request.GetUserRolesRequest.Skips;
                    request.GetUserRolesRequest.Skips++;
                    break;
                }

                request.GetUserRolesRequest.Timestamp = request.GetUserRolesRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetUserRolesRequest.Timestamp;
                request.GetUserRolesRequest.Continue = false;
                request.GetUserRolesRequest.Skips = 0;
                break;
            case ("Response", Constants.GetWeaponCategoriesResponse):
                var weaponCategories = GetResponseData<WeaponCategory[]>(buffer, responseType);
                var existingWeaponCategories = await App.Engine.Database.DeltaGetWeaponCategories(request.GetWeaponCategoriesRequest);
                SaveInChunks(existingWeaponCategories, weaponCategories);

                if (existingWeaponCategories.Count > 0)
                {
                    request.GetWeaponCategoriesRequest.Timestamp = existingWeaponCategories.Max(i => i.Timestamp);
                    request.GetWeaponCategoriesRequest.Continue = existingWeaponCategories.Count == request.GetWeaponCategoriesRequest.Skips;
                    request.GetWeaponCategoriesRequest.Skips++;
                    break;
                }

                request.GetWeaponCategoriesRequest.Timestamp = request.GetWeaponCategoriesRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetWeaponCategoriesRequest.Timestamp;
                request.GetWeaponCategoriesRequest.Continue = false;
                request.GetWeaponCategoriesRequest.Skips = 0;
                break;
            case ("Response", Constants.GetWeaponTypesResponse):
                var weaponTypes = GetResponseData<WeaponTypes[]>(buffer, responseType);
                var existingWeaponTypes = await App.Engine.Database.DeltaGetWeaponTypes(request.GetWeaponTypesRequest);
                SaveInChunks(existingWeaponTypes, weaponTypes);

                if (existingWeaponTypes.Count > 0)
                {
                    request.GetWeaponTypesRequest.Timestamp = existingWeaponTypes.Max(i => i.Timestamp);
                    request.GetWeaponTypesRequest.Continue = existingWeaponTypes.Count == request.GetWeaponTypesRequest.Skips;
                    request.GetWeaponTypesRequest.Skips++;
                    break;
                }

                request.GetWeaponTypesRequest.Timestamp = request.GetWeaponTypesRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetWeaponTypesRequest.Timestamp;
                request.GetWeaponTypesRequest.Continue = false;
                request.GetWeaponTypesRequest.Skips = 0;
                break;
            case ("Response", Constants.GetUserTagTypesResponse):
                var userTagTypes = GetResponseData<UserTagTypes[]>(buffer, responseType);
                var existingUserTagTypes = await App.Engine.Database.DeltaGetUserTagTypes(request.GetUserTagTypesRequest);
                SaveInChunks(existingUserTagTypes, userTagTypes);

                if (existingUserTagTypes.Count > 0)
                {
                    request.GetUserTagTypesRequest.Timestamp = existingUserTagTypes.Max(i => i.Timestamp);
                    request.GetUserTagTypesRequest.Continue = existingUserTagTypes.Count == request.GetUserTagTypesRequest.Skips;
                    request.GetUserTagTypesRequest.Skips++;
                    break;
                }

                request.GetUserTagTypesRequest.Timestamp = request.GetUserTagTypesRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetUserTagTypesRequest.Timestamp;
                request.GetUserTagTypesRequest.Continue = false;
                request.GetUserTagTypesRequest.Skips = 0;
                break;
            case ("Response", Constants.GetUserTagsResponse):
                var userTags = GetResponseData<UserTags[]>(buffer, responseType);
                var existingUserTags = await App.Engine.Database.DeltaGetUserTags(request.GetUserTagsRequest);
                SaveInChunks(existingUserTags, userTags);

                if (existingUserTags.Count > 0)
                {
                    request.GetUserTagsRequest.Timestamp = existingUserTags.Max(i => i.Timestamp);
                    request.GetUserTagsRequest.Continue = existingUserTags.Count == request.GetUserTagsRequest.Skips;
                    request.GetUserTagsRequest.Skips++;
                    break;
                }

                request.GetUserTagsRequest.Timestamp = request.GetUserTagsRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetUserTagsRequest.Timestamp;
                request.GetUserTagsRequest.Continue = false;
                request.GetUserTagsRequest.Skips = 0;
                break;
            case ("Response", Constants.GetWeaponsResponse):
                var weapons = GetResponseData<Weapons[]>(buffer, responseType);
                var existingWeapons = await App.Engine.Database.DeltaGetWeapons(request.GetWeaponsRequest);
                // Only the literal value "isLost" turns on the owner messages below; SyncDatabase
                // passes the value it reads along with each buffer.
                var isLostRequest = caliberTypeId == "isLost";
                // Here the third argument is a statement lambda that looks up the owner of each
                // weapon and may send messages; it builds no object.
                SaveInChunks(existingWeapons, weapons, weapon =>
                {
                    // The owner is fetched once per weapon by blocking on the async lookup.
                    var user = App.Engine.Database.GetFromIdAsync<Member>(weapon.User).GetAwaiter().GetResult();
                    var returnDate = weapon.ReturnDate?.Date;
                    var today = DateTime.Now.Date;

                    // Sent when WeaponLost is false or null, provided the owner exists and the
                    // request is a lost-weapons one.
                    if (user != null && isLostRequest && weapon.WeaponLost != true)
                        User.SendMessageToSelected($"Het zoekprofiel met de volgende details is gevonden:\n$ Wapen naam: {weapon.Name}\n Kaliber naam: {weapon.CaliberName}\n$ Label: {weapon.Tag}\n$Eigendom van: {user.Name}.", "Vermist wapen gevonden", [user]);

                    // A second message is sent when the return date is before today, and a null
                    // ReturnDate makes the comparison false. Both messages can go out for the same
                    // weapon.
                    if (user != null && isLostRequest && returnDate?.Date < today)
                        User.SendMessageToSelected($"Het zoekprofiel met de volgende details is gevonden:\n$ Wapen naam: {weapon.Name}\n Kaliber naam: {weapon.CaliberName}\n$ Label: {weapon.Tag}\n$Is eigendom van: {user.Name}.", "Uitgeleend wapen gevonden", [user]);
                });

                if (existingWeapons.Count > 0)
                {
                    request.GetWeaponsRequest.Timestamp = existingWeapons.Max(i => i.Timestamp);
                    request.GetWeaponsRequest.Continue = existingWeapons.Count == request.GetWeaponsRequest.Skips;
                    request.GetWeaponsRequest.Skips++;
                    break;
                }

                request.GetWeaponsRequest.Timestamp = request.GetWeaponsRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetWeaponsRequest.Timestamp;
                request.GetWeaponsRequest.Continue = false;
                request.GetWeaponsRequest.Skips = 0;
                break;
            case ("Response", Constants.SaveWeaponResponse):
                var resultWeaponResponse = GetResponseData<SaveWeaponResponse>(buffer, responseType);
                // The id is recorded before the "D" check, so "D" itself is added as well.
                identifiers.Add(resultWeaponResponse.SaveWeaponId);

                // For the id "D", nothing is looked up or saved.
                if (resultWeaponResponse.SaveWeaponId == "D")
                    break;

                var weapon = await App.Engine.Database.GetFromIdIncludeReadOnlyAsync<Weapons>(resultWeaponResponse.SaveWeaponId);
                // The stored weapon only takes the Version from the response and is saved again
                // under the weapon table lock.
                weapon.Version = resultWeaponResponse.Version;

                lock (App.Engine.Locker.Lock(MainTable.Weapon))
                    App.Engine.Database.SaveItem(weapon, false);
                break;
            case ("Response", Constants.GetCanteenItemsResponse):
                var canteenItems = GetResponseData<CanteenItems[]>(buffer, responseType);
                var existingCanteenItems = await App.Engine.Database.DeltaGetCanteenItems(request.GetCanteenItemRequest);
                SaveInChunks(existingCanteenItems, canteenItems);

                if (existingCanteenItems.Count > 0)
                {
                    request.GetCanteenItemRequest.Timestamp = existingCanteenItems.Max(i => i.Timestamp);
                    request.GetCanteenItemRequest.Continue = existingCanteenItems.Count == request.GetCanteenItemRequest.Skips;
                    request.GetCanteenItemRequest.Skips++;
                    break;
                }

                request.GetCanteenItemRequest.Timestamp = request.GetCanteenItemRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetCanteenItemRequest.Timestamp;
                request.GetCanteenItemRequest.Continue = false;
                request.GetCanteenItemRequest.Skips = 0;
                break;
            case ("Response", Constants.GetWeaponsHandoutHistoryResponse):
                var weaponsHandoutHistoryResponse = GetResponseData<WeaponsHandoutHistory[]>(buffer, responseType);
                // Handout records are turned into weapon-history rows with ToWeaponHistory before
                // saving, so the stored lookup and the request update below both work on weapon
                // histories.
                var weaponsHistories = weaponsHandoutHistoryResponse.Select(i => i.ToWeaponHistory()).ToArray();
                var existingWeaponsHistories = await App.Engine.Database.DeltaGetWeaponHistories(request.GetWeaponsHistoryRequest);
                SaveInChunks(existingWeaponsHistories, weaponsHistories);

                if (existingWeaponsHistories.Count > 0)
                {
                    request.GetWeaponsHistoryRequest.Timestamp = existingWeaponsHistories.Max(i => i.Timestamp);
                    request.GetWeaponsHistoryRequest.Continue = existingWeaponsHistories.Count == request.GetWeaponsHistoryRequest.Skips;
                    request.GetWeaponsHistoryRequest.Skips++;
                    break;
                }

                request.GetWeaponsHistoryRequest.Timestamp = request.GetWeaponsHistoryRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetWeaponsHistoryRequest.Timestamp;
                request.GetWeaponsHistoryRequest.Continue = false;
                request.GetWeaponsHistoryRequest.Skips = 0;
                break;
            case ("Response", Constants.SaveWeaponHandoutHistoryResponse):
                var saveWeaponHandoutHistoryResponse = GetResponseData<SaveWeaponHandoutHistoryResponse>(buffer, responseType);
                // The single saved handout is rebuilt from the response, converted, stamped with
                // the response's Version and saved directly rather than through SaveInChunks.
                var weaponsHandoutHistory = new WeaponsHandoutHistory(saveWeaponHandoutHistoryResponse);
                var weaponsHistory = weaponsHandoutHistory.ToWeaponHistory();
                weaponsHistory.Version = saveWeaponHandoutHistoryResponse.Version;
                lock (App.Engine.Locker.Lock(MainTable.WeaponHistory))
                    App.Engine.Database.SaveItem(weaponsHistory, false);
                identifiers.Add(weaponsHistory.Id);
                break;
            case ("Response", Constants.GetIntroduceeRegistersResponse):
                var introduceeRegister = GetResponseData<IntroduceeRegister[]>(buffer, responseType);
                var existingIntroduceeRegister = await App.Engine.Database.DeltaGetIntroduceeRegister(request.GetIntroduceeRegisterRequest);
                SaveInChunks(existingIntroduceeRegister, introduceeRegister);

                if (existingIntroduceeRegister.Count > 0)
                {
                    request.GetIntroduceeRegisterRequest.Timestamp = existingIntroduceeRegister.Max(i => i.Timestamp);
                    request.GetIntroduceeRegisterRequest.Continue = existingIntroduceeRegister.Count == request.GetIntroduceeRegisterRequest.Skips;
                    request.GetIntroduceeRegisterRequest.Skips++;
                    break;
                }

                request.GetIntroduceeRegisterRequest.Timestamp = request.GetIntroduceeRegisterRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetIntroduceeRegisterRequest.Timestamp;
                request.GetIntroduceeRegisterRequest.Continue = false;
                request.GetIntroduceeRegisterRequest.Skips = 0;
                break;
            case ("Response", Constants.GetSytarexTypesResponse):
                var sytarexTypes = GetResponseData<List<SytarexTypes>>(buffer, responseType);
                var existingSytarexTypes = await App.Engine.Database.DeltaGetSytarexTypes(request.GetPrimarySytarexTypesRequest);
                // The bool returned by SaveSytarexTypes is ignored, so a failed chunked save only
                // leaves the types request unchanged.
                SaveSytarexTypes(existingSytarexTypes, sytarexTypes, request);
                break;
            case ("Response", Constants.GetSytarexCards):
                var sytarexCards = GetResponseData<List<SytarexCards>>(buffer, responseType);
                var existingSytarexCards = await App.Engine.Database.DeltaGetSytarexCards(request.GetPrimarySytarexCardsRequest);
                // As with types, the result is ignored, and a failed save leaves the cards request
                // as it was.
                SaveSytarexCards(existingSytarexCards, sytarexCards, request);
                break;
            case ("Response", Constants.GetSytarexResults):
                var sytarexResults = GetResponseData<List<SytarexResults>>(buffer, responseType);
                var existingSytarexResults = await App.Engine.Database.DeltaGetSytarexResults(request.GetPrimarySytarexResultsRequest);
                // Every incoming SYTAREX result is saved one at a time, before SaveSytarexResults runs.
                // SaveSytarexResults only moves the paging cursor and always returns true.
                foreach (var sytarexResult in sytarexResults)
                    await App.Engine.Database.SaveSytarexResult(sytarexResult, true);
                SaveSytarexResults(existingSytarexResults, request);
                break;
            case ("Response", Constants.GetSettings):
                var settings = GetResponseData<Setting[]>(buffer, responseType);
                var existingSettings = await App.Engine.Database.DeltaGetSettings(request.GetPrimarySettingsRequest);
                SaveInChunks(existingSettings, settings);

                if (existingSettings.Count > 0)
                {
                    request.GetPrimarySettingsRequest.Timestamp = existingSettings.Max(s => s.Timestamp);
                    request.GetPrimarySettingsRequest.Continue = existingSettings.Count == request.GetPrimarySettingsRequest.Skips;
                    request.GetPrimarySettingsRequest.Skips++;
                    // Unlike the other requests, the settings request also resets Offset to 0,
                    // whichever branch runs.
                    request.GetPrimarySettingsRequest.Offset = 0;
                    break;
                }

                request.GetPrimarySettingsRequest.Timestamp = request.GetPrimarySettingsRequest.Timestamp == DateTime.MinValue ? DateTime.Now.AddDays(-1) : request.GetPrimarySettingsRequest.Timestamp;
                request.GetPrimarySettingsRequest.Continue = false;
                request.GetPrimarySettingsRequest.Skips = 0;
                request.GetPrimarySettingsRequest.Offset = 0;
                break;
            case ("Response", Constants.GetUserSettingsResponse):
                var userSettings = GetResponseData<List<UserSettings>>(buffer, responseType);
                var existingUserSettings = await App.Engine.Database.DeltaGetUserSettings(request.GetPrimaryUserSettingsRequest);
                // The return value is ignored; the Offset and Amount bookkeeping happens inside
                // SaveUserSettings.
                SaveUserSettings(existingUserSettings, userSettings, request);
                break;
            case ("Response", _):
                // Every other "Response" type is handled as a member response.
                await ReadMember(buffer, responseType, identifiers);
                break;
            default:
                // An unmatched pair, such as a "Members_" key with a different type, raises an
                // error alert that shows the full key; a null key raises nothing.
                if (key != null)
                    Alert.Error(key);
                break;
        }
    }

    /// <summary>
    /// Starts a background task that drains the pending buffers and returns a task that has already
    /// completed, so the caller learns neither when draining ends nor whether it failed.
    /// </summary>
    public Task SyncDatabase(Client requestClient)
    {
        _ = Task.Run(async () =>
        {
            try
            {
                // Runs until ReadBuffer reports no more data. Each response is fully handled
                // before the next buffer is read, so within this loop requestClient is never
                // updated by two responses at once.
                while (ReadBuffer(out IntPtr buffer, out uint responseType, out string identifiers, out string caliberTypeId))
                {
                    // The identifier string is split on single spaces, so an empty string gives
                    // one empty identifier. The caliberTypeId read from the buffer is passed on,
                    // so the lost-weapons branch can fire from this loop.
                    await ReadResponse(buffer, responseType, requestClient, identifiers.Split(" ").ToConcurrentBag(), caliberTypeId);
                    // The native buffer is released only after ReadResponse returns, because the
                    // handlers read from it.
                    FreeMemory(new UIntPtr((ulong)buffer));
                }
            }
            catch (Exception error)
            {
                // Any exception ends the loop for this run and is logged here.
                Alert.ErrorLog($"[DeltaSyncClient.SyncDatabase]: ", error);
            }
        });
        return Task.CompletedTask;
    }

    /// <summary>
    /// Static, so a single value is shared by every instance.
    /// </summary>
    public static bool Downgrade { get; set; }

    /// <summary>
    /// Serializes client with ParseToRot28Response and passes it to SendItem with the identifiers
    /// joined by commas. The work runs synchronously, and the returned task is already complete.
    /// </summary>
    public Task SendAll(Client client, ConcurrentBag<string> identifiers)
    {

        string clientJsonformat = ParseToRot28Response(client);
        SendItem(clientJsonformat, identifiers.ToCommaSeparatedString());
        return Task.CompletedTask;
    }
}
