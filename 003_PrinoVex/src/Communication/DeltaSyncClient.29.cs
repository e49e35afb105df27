/*
 * Pulls newer data from the peer on a network connection into the local database, one table at a
 * time, in answer to a manifest-hash command. The request body is read as JSON whose Ignore flags
 * switch single tables off. The peer is then asked once for its last-change date per table. Each
 * enabled table compares that date with a local timestamp and, when CheckIfDatabaseIsNewer agrees,
 * fetches the peer's rows and saves them. Two history tables first stream entries over the
 * connection, and weapons, weapon handouts and introducee registers also send data back. Four
 * closing exchanges ignore the flags, and any exception ends the whole sequence with only a debug
 * message.
 */
using System.Diagnostics;
using PrinoVex.Communication.Interfaces;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;

using Newtonsoft.Json.Linq;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Every step runs on the one connection in request-then-reply order: each SendAsync is
        /// followed by its ReceiveTextAsync before the next request goes out, so blocks cannot be
        /// reordered or interleaved without pairing replies with the wrong request. The method
        /// returns no value. Its effect is the rows saved through DatabaseHandler and the messages
        /// sent to the peer.
        /// </summary>
        private async Task ManifestHashCommand(NetworkConnection connection, string request)
        {
            // Any failure below, such as a malformed request, a missing JSON property dereferenced
            // with !, an unparseable date or a failed save, jumps to the single catch at the end.
            // All tables after the failing step are then left unprocessed for this call.
            try
            {
                // The first two lines of the request are dropped and the rest is rejoined as the
                // JSON body. For "CMD", "meta", "{...}" joined by Environment.NewLine, only
                // "{...}" is parsed. A one-line request makes the range throw, and a two-line
                // request leaves an empty body that the deserializer rejects. A request with other
                // line endings than the platform's does not split and fails like a one-line
                // request.
                ManifestHashRequest? manifestHashRequest = System.Text.Json.JsonSerializer.Deserialize<ManifestHashRequest>(string.Join(Environment.NewLine, request.Split(Environment.NewLine)[2..]));
                // Only a body that is the JSON literal null gives null here. In that case nothing
                // is sent to the peer and the method ends without any message.
                if (manifestHashRequest is not null)
                {
                    // Holds the peer's last-change date per table, filled once from the CCCDS
                    // reply and read by every dated table block below.
                    List<MemberChangedDateResponse> memberDates = [];
                    // Asks the peer for its per-table dates. This exchange must come before all
                    // table blocks, because their comparisons read memberDates.
                    await connection.SendAsync("CCCDS");
                    string receivedText = await connection.ReceiveTextAsync();
                    JObject jsonReceived = JObject.Parse(receivedText);
                    // Only the Response_CCDTAS command fills the list. Any other command leaves it
                    // empty, so every table then compares against the placeholder entry with no
                    // date. A reply without a header object throws into the catch.
                    switch (jsonReceived["header"]!.Value<string>("command"))
                    {
                        case "Response_CCDTAS":
                            foreach (JToken token in jsonReceived["bodies"]!)
                            {
                                // Each body supplies an rid, a table name and an optional
                                // lastRecordDateTime. A missing or null date is stored as null.
                                // Otherwise DateTime.Parse reads it with the current culture, and
                                // a malformed value throws, which abandons every table.
                                memberDates.Add(new MemberChangedDateResponse(token.Value<int>("rid"), (token.Value<string>("lastRecordDateTime") is null ? null : DateTime.Parse(token.Value<string>("lastRecordDateTime")!)), token.Value<string>("tableName")!));
                            }
                            break;
                    }
                    // Every dated block has the same shape: skip if its flag is set, find the
                    // peer's date for the table, take a local timestamp, then fetch and save the
                    // peer's rows only if CheckIfDatabaseIsNewer returns true. Blocks run in this
                    // fixed order, each fully awaited before the next starts.
                    if (!manifestHashRequest.IgnoreCaliberData)
                    {
                        // Takes the first entry whose TableName equals DatabaseTables.Calibers;
                        // later duplicates for the same table are ignored. If the peer sent none,
                        // a placeholder with rid -1 and a null date stands in.
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.Calibers) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.Calibers)! : new MemberChangedDateResponse(-1, null, DatabaseTables.Calibers);
                        // The parameterless overload supplies the local record whose
                        // LastRecordDateTime forms the local side of the comparison.
                        Caliber? caliber = await DatabaseHandler.GetDatabase().GetCaliberAsync();
                        // With no local record the current time is used, so an empty local table
                        // is compared as if it had just changed.
                        DateTime osPDateTime = caliber is not null ? caliber.LastRecordDateTime : DateTime.Now;
                        // The peer's date, which may be null, is passed first and the local date
                        // second. Every block below keeps this argument order.
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            // Rows come from GetCaliberData and each is saved by its own awaited
                            // call. A failure partway therefore leaves earlier rows saved and
                            // later ones unsaved.
                            foreach (Caliber newEntry in await GetCaliberData())
                            {
                                Caliber? dbEntry = await DatabaseHandler.GetDatabase().GetCaliberAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveCaliberAsync(newEntry);
                            }
                        }
                    }
                    // Caliber types follow the same pattern as calibers, keyed on
                    // DatabaseTables.CaliberTypes, with GetCaliberTypeAsync giving the local
                    // timestamp.
                    if (!manifestHashRequest.IgnoreCaliberTypeData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.CaliberTypes) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.CaliberTypes)! : new MemberChangedDateResponse(-1, null, DatabaseTables.CaliberTypes);
                        CaliberTypes? caliberType = await DatabaseHandler.GetDatabase().GetCaliberTypeAsync();
                        DateTime osPDateTime = caliberType is not null ? caliberType.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (CaliberTypes newEntry in await GetCaliberTypeData())
                            {
                                CaliberTypes? dbEntry = await DatabaseHandler.GetDatabase().GetCaliberTypeAsync(newEntry.Id);
                                // Each save is awaited before the next entry, so rows are written
                                // one at a time in the order GetCaliberTypeData returns them.
                                await DatabaseHandler.GetDatabase().SaveCaliberTypeAsync(newEntry);
                            }
                        }
                    }
                    // Ammunition categories are handled before the ammunition block. Both use the
                    // same lookup-compare-save pattern with their own table key.
                    if (!manifestHashRequest.IgnoreAmmunitionCategoryData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.AmmunitionCategories) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.AmmunitionCategories)! : new MemberChangedDateResponse(-1, null, DatabaseTables.AmmunitionCategories);
                        AmmunitionCategories? ammunitionCategory = await DatabaseHandler.GetDatabase().GetAmmunitionCategoryAsync();
                        DateTime osPDateTime = ammunitionCategory is not null ? ammunitionCategory.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (AmmunitionCategories newEntry in await GetAmmunitionCategoryData())
                            {
                                AmmunitionCategories? dbEntry = await DatabaseHandler.GetDatabase().GetAmmunitionCategoryAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveAmmunitionCategoryAsync(newEntry);
                            }
                        }
                    }
                    // Ammunition uses DatabaseTables.Ammunition for the peer date and the newest
                    // local Ammunition record's LastRecordDateTime for the local date.
                    if (!manifestHashRequest.IgnoreAmmunitionData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.Ammunition) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.Ammunition)! : new MemberChangedDateResponse(-1, null, DatabaseTables.Ammunition);
                        Ammunition? ammunition = await DatabaseHandler.GetDatabase().GetAmmunitionAsync();
                        DateTime osPDateTime = ammunition is not null ? ammunition.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (Ammunition newEntry in await GetAmmunitionData())
                            {
                                Ammunition? dbEntry = await DatabaseHandler.GetDatabase().GetAmmunitionAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveAmmunitionAsync(newEntry);
                            }
                        }
                    }
                    // Unlike the reference tables, this block does not read its local date from
                    // the database. It takes it from history entries that the peer streams back in
                    // reply to a request carrying the peer's own date for this table.
                    if (!manifestHashRequest.IgnoreWalletTransactionHistoryData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.WalletTransactionHistory) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.WalletTransactionHistory)! : new MemberChangedDateResponse(-1, null, DatabaseTables.WalletTransactionHistory);
                        // Collects the streamed entries. Only the last one is read afterwards, and
                        // only for its TransactionTime.
                        List<WalletTransactionHistory> walletTransactionHistories = [];
                        // When the server gave no date for this table, including when the fallback
                        // entry was used, the earliest possible date is sent instead.
                        await connection.SendAsync(JObject.FromObject(new INewerHistoryRequest { LastUpdate = memberDate.LastDate ?? DateTime.MinValue }).ToString(), "CINWTRSCTNHSTRY");
                        // One ReceiveTextAsync result may carry several JSON messages. Each read
                        // is split and every piece is handled before the loop checks the flag and
                        // reads again.
                        bool receivedCompleteMessage = false;
                        while (!receivedCompleteMessage)
                        {
                            string message = await connection.ReceiveTextAsync();
                            // Pieces are cut by _lineSplittingRegex and empty ones are dropped, so
                            // a trailing separator does not produce a blank message to parse.
                            // Every remaining piece must be a complete JSON object, or
                            // JObject.Parse throws into the catch.
                            IEnumerable<string> messages = _lineSplittingRegex.Split(message).Where(s => s.Length > 0);
                            foreach (string text in messages)
                            {
                                JObject? response = JObject.Parse(text);
                                // Commands other than the three cases fall through the switch with
                                // no effect and do not end the loop.
                                switch (response["header"]!.Value<string>("command")!)
                                {
                                    case "Response_WTRSCTNHSTRY":
                                        // Builds an entry from eight body fields in constructor
                                        // order. A field absent from the body reads as its type's
                                        // default, such as 0 or false. The ! operators only
                                        // silence nullability warnings and do nothing at runtime.
                                        walletTransactionHistories.Add(new
                                        (
                                            response["body"]!.Value<int>("Id"),
                                            response["body"]!.Value<int>("RecordId"),
                                            response["body"]!.Value<int>("SalesDataHistoryId"),
                                            response["body"]!.Value<int>("Status"),
                                            response["body"]!.Value<int>("WalletTransactionHistoryType"),
                                            response["body"]!.Value<int>("UserId")!,
                                            response["body"]!.Value<DateTime>("TransactionTime")!,
                                            response["body"]!.Value<bool>("IsEdited")!
                                        ));
                                        break;
                                    // The loop ends on the finished marker or on any
                                    // confirmTransaction. If neither arrives, ReceiveTextAsync
                                    // keeps waiting and the method does not return.
                                    case "Response_WTRSCTNHSTRY_Finished":
                                        // Setting the flag does not stop the foreach. Pieces after
                                        // the marker in the same read are still parsed, and
                                        // entries among them are still added.
                                        receivedCompleteMessage = true;
                                        break;
                                    case "confirmTransaction":
                                        // Any status, success or failure, ends the loop.
                                        receivedCompleteMessage = true;
                                        break;
                                }
                            }
                        }
                        // Uses the last entry in arrival order, not the latest by time: entries at
                        // 10:00 then 09:00 give 09:00. With no entries the current time is used,
                        // as for an empty local table.
                        DateTime osPDateTime = walletTransactionHistories.Any() ? walletTransactionHistories.Last().TransactionTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            // The rows saved come from GetWalletTransactionHistoryData, not from
                            // the streamed list, which serves only to supply the date.
                            foreach (WalletTransactionHistory newEntry in await GetWalletTransactionHistoryData())
                            {
                                WalletTransactionHistory? dbEntry = await DatabaseHandler.GetDatabase().GetWalletTransactionHistoryAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveWalletTransactionHistoryAsync(newEntry);
                            }
                        }
                    }
                    // Repeats the wallet exchange: it sends the same CINWTRSCTNHSTRY command and
                    // reacts to the same three response commands, but uses the peer's
                    // SalesDataHistory date in the request and the comparison.
                    if (!manifestHashRequest.IgnoreSalesDataHistoryData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.SalesDataHistory) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.SalesDataHistory)! : new MemberChangedDateResponse(-1, null, DatabaseTables.SalesDataHistory);
                        // The list holds SalesDataHistory objects built from the same eight body
                        // fields as the wallet entries. Only the last entry's TransactionTime is
                        // read.
                        List<SalesDataHistory> walletTransactionHistories = [];
                        // The same rule applies here: a missing server date for
                        // SalesDataHistory sends the earliest possible date.
                        await connection.SendAsync(JObject.FromObject(new INewerHistoryRequest { LastUpdate = memberDate.LastDate ?? DateTime.MinValue }).ToString(), "CINWTRSCTNHSTRY");
                        bool receivedCompleteMessage = false;
                        // This loop ends under the same conditions as the wallet loop and handles
                        // multi-message reads in the same way.
                        while (!receivedCompleteMessage)
                        {
                            string message = await connection.ReceiveTextAsync();
                            IEnumerable<string> messages = _lineSplittingRegex.Split(message).Where(s => s.Length > 0);
                            foreach (string text in messages)
                            {
                                JObject? response = JObject.Parse(text);
                                switch (response["header"]!.Value<string>("command")!)
                                {
                                    case "Response_WTRSCTNHSTRY":
                                        walletTransactionHistories.Add(new
                                        (
                                            response["body"]!.Value<int>("Id"),
                                            response["body"]!.Value<int>("RecordId"),
                                            response["body"]!.Value<int>("SalesDataHistoryId"),
                                            response["body"]!.Value<int>("Status"),
                                            response["body"]!.Value<int>("WalletTransactionHistoryType"),
                                            response["body"]!.Value<int>("UserId")!,
                                            response["body"]!.Value<DateTime>("TransactionTime")!,
                                            response["body"]!.Value<bool>("IsEdited")!
                                        ));
                                        break;
                                    case "Response_WTRSCTNHSTRY_Finished":
                                        receivedCompleteMessage = true;
                                        break;
                                    case "confirmTransaction":
                                        receivedCompleteMessage = true;
                                        break;
                                }
                            }
                        }
                        // Last-in-arrival order decides the local date here too, and an empty
                        // stream falls back to the current time.
                        DateTime osPDateTime = walletTransactionHistories.Any() ? walletTransactionHistories.Last().TransactionTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            // Rows are fetched through GetSalesDataHistoryData and saved one by
                            // one, independent of what was streamed above.
                            foreach (SalesDataHistory newEntry in await GetSalesDataHistoryData())
                            {
                                SalesDataHistory? dbEntry = await DatabaseHandler.GetDatabase().GetSalesDataHistoryAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveSalesDataHistoryAsync(newEntry);
                            }
                        }
                    }
                    // Attendance history is keyed on DatabaseTables.AttendanceHistory.
                    if (!manifestHashRequest.IgnoreAttendanceHistoryData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.AttendanceHistory) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.AttendanceHistory)! : new MemberChangedDateResponse(-1, null, DatabaseTables.AttendanceHistory);
                        AttendanceHistory? attendanceHistory = await DatabaseHandler.GetDatabase().GetAttendanceHistoryAsync();
                        // The local date comes from the record's TimeStamp rather than
                        // LastRecordDateTime, unlike the other dated tables in this method.
                        DateTime osPDateTime = attendanceHistory is not null ? attendanceHistory.TimeStamp : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (AttendanceHistory newEntry in await GetAttendanceHistoryData())
                            {
                                AttendanceHistory? dbEntry = await DatabaseHandler.GetDatabase().GetAttendanceHistoryAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveAttendanceHistoryAsync(newEntry);
                            }
                        }
                    }
                    // Attendance status types use the standard pattern with
                    // DatabaseTables.AttendanceStatusType and GetAttendanceStatusTypeAsync.
                    if (!manifestHashRequest.IgnoreAttendanceStatusTypeData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.AttendanceStatusType) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.AttendanceStatusType)! : new MemberChangedDateResponse(-1, null, DatabaseTables.AttendanceStatusType);
                        AttendanceStatusType? attendanceStatusType = await DatabaseHandler.GetDatabase().GetAttendanceStatusTypeAsync();
                        DateTime osPDateTime = attendanceStatusType is not null ? attendanceStatusType.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (AttendanceStatusType newEntry in await GetAttendanceStatusTypeData())
                            {
                                AttendanceStatusType? dbEntry = await DatabaseHandler.GetDatabase().GetAttendanceStatusTypeAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveAttendanceStatusTypeAsync(newEntry);
                            }
                        }
                    }
                    // Member categories are keyed on DatabaseTables.MemberCategory, and the local
                    // timestamp comes from GetMemberCategoryAsync.
                    if (!manifestHashRequest.IgnoreMemberCategoryData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.MemberCategory) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.MemberCategory)! : new MemberChangedDateResponse(-1, null, DatabaseTables.MemberCategory);
                        MemberCategories? memberCategories = await DatabaseHandler.GetDatabase().GetMemberCategoryAsync();
                        DateTime osPDateTime = memberCategories is not null ? memberCategories.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (MemberCategories newEntry in await GetMemberCategoryData())
                            {
                                MemberCategories? dbEntry = await DatabaseHandler.GetDatabase().GetMemberCategoryAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveMemberCategoryAsync(newEntry);
                            }
                        }
                    }
                    // Targets use the standard comparison with DatabaseTables.Target as the lookup
                    // key.
                    if (!manifestHashRequest.IgnoreTargetData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.Target) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.Target)! : new MemberChangedDateResponse(-1, null, DatabaseTables.Target);
                        Target? target = await DatabaseHandler.GetDatabase().GetTargetAsync();
                        DateTime osPDateTime = target is not null ? target.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (Target newEntry in await GetTargetData())
                            {
                                Target? dbEntry = await DatabaseHandler.GetDatabase().GetTargetAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveTargetAsync(newEntry);
                            }
                        }
                    }
                    // User roles are compared on DatabaseTables.UserRole, and their rows are saved
                    // through SaveUserRoleAsync.
                    if (!manifestHashRequest.IgnoreUserRoleData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.UserRole) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.UserRole)! : new MemberChangedDateResponse(-1, null, DatabaseTables.UserRole);
                        UserRoles? userRole = await DatabaseHandler.GetDatabase().GetUserRoleAsync();
                        DateTime osPDateTime = userRole is not null ? userRole.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (UserRoles newEntry in await GetUserRoleData())
                            {
                                UserRoles? dbEntry = await DatabaseHandler.GetDatabase().GetUserRoleAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveUserRoleAsync(newEntry);
                            }
                        }
                    }
                    // Weapon categories use the database calls GetCategoryAsync and
                    // SaveCategoryAsync together with the DatabaseTables.WeaponCategories key.
                    if (!manifestHashRequest.IgnoreWeaponCategoryData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.WeaponCategories) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.WeaponCategories)! : new MemberChangedDateResponse(-1, null, DatabaseTables.WeaponCategories);
                        WeaponCategory? weaponCategory = await DatabaseHandler.GetDatabase().GetCategoryAsync();
                        DateTime osPDateTime = weaponCategory is not null ? weaponCategory.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (WeaponCategory newEntry in await GetWeaponCategoryData())
                            {
                                WeaponCategory? dbEntry = await DatabaseHandler.GetDatabase().GetCategoryAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveCategoryAsync(newEntry);
                            }
                        }
                    }
                    // Weapon types are keyed on DatabaseTables.WeaponTypes. This block runs after
                    // weapon categories and before weapons in the sequence.
                    if (!manifestHashRequest.IgnoreWeaponTypeData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.WeaponTypes) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.WeaponTypes)! : new MemberChangedDateResponse(-1, null, DatabaseTables.WeaponTypes);
                        WeaponTypes? weaponTypes = await DatabaseHandler.GetDatabase().GetWeaponTypeAsync();
                        DateTime osPDateTime = weaponTypes is not null ? weaponTypes.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (WeaponTypes newEntry in await GetWeaponTypeData())
                            {
                                WeaponTypes? dbEntry = await DatabaseHandler.GetDatabase().GetWeaponTypeAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveWeaponTypeAsync(newEntry);
                            }
                        }
                    }
                    // User tag types are compared and saved before the user tags block that
                    // follows.
                    if (!manifestHashRequest.IgnoreUserTagTypeData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.UserTagTypes) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.UserTagTypes)! : new MemberChangedDateResponse(-1, null, DatabaseTables.UserTagTypes);
                        UserTagTypes? userTagTypes = await DatabaseHandler.GetDatabase().GetUserTagTypeAsync();
                        DateTime osPDateTime = userTagTypes is not null ? userTagTypes.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (UserTagTypes newEntry in await GetUserTagTypeData())
                            {
                                UserTagTypes? dbEntry = await DatabaseHandler.GetDatabase().GetUserTagTypeAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveUserTagTypeAsync(newEntry);
                            }
                        }
                    }
                    // User tags use DatabaseTables.UserTags with the standard lookup, comparison
                    // and save.
                    if (!manifestHashRequest.IgnoreUserTagData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.UserTags) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.UserTags)! : new MemberChangedDateResponse(-1, null, DatabaseTables.UserTags);
                        UserTags? userTags = await DatabaseHandler.GetDatabase().GetUserTagAsync();
                        DateTime osPDateTime = userTags is not null ? userTags.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (UserTags newEntry in await GetUserTagData())
                            {
                                UserTags? dbEntry = await DatabaseHandler.GetDatabase().GetUserTagAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveUserTagAsync(newEntry);
                            }
                        }
                    }
                    // Weapons follow the standard comparison, but saving can also send data back
                    // to the peer, so this block both writes locally and sends on the connection.
                    if (!manifestHashRequest.IgnoreWeaponData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.Weapons) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.Weapons)! : new MemberChangedDateResponse(-1, null, DatabaseTables.Weapons);
                        Weapons? weapons = await DatabaseHandler.GetDatabase().GetWeaponAsync();
                        DateTime osPDateTime = weapons is not null ? weapons.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (Weapons newEntry in await GetWeaponData())
                            {
                                Weapons? dbEntry = await DatabaseHandler.GetDatabase().GetWeaponAsync(newEntry.Id);
                                // SaveWeaponAsync returns a response wrapping the saved weapon.
                                // That weapon's Modified value decides whether it is reported to
                                // the peer.
                                SaveWeaponResponse result = await DatabaseHandler.GetDatabase().SaveWeaponAsync(newEntry);
                                // A saved weapon with a null Modified is sent to the peer as JSON
                                // under CINCHTEM. Weapons with a Modified value are only saved
                                // locally.
                                if (result.Weapon.Modified is null)
                                {
                                    await connection.SendAsync(JObject.FromObject(result.Weapon).ToString(), "CINCHTEM");
                                    // One reply is awaited for each weapon sent before the loop
                                    // moves on, so the next request goes out only after the peer
                                    // has answered.
                                    string s = await connection.ReceiveTextAsync();
                                }
                            }
                        }
                    }
                    if (!manifestHashRequest.IgnoreCanteenItemData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.CanteenItems) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.CanteenItems)! : new MemberChangedDateResponse(-1, null, DatabaseTables.CanteenItems);
                        CanteenItems? canteenItems = await DatabaseHandler.GetDatabase().GetCanteenItemAsync();
                        DateTime osPDateTime = canteenItems is not null ? canteenItems.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (CanteenItems newEntry in await GetCanteenItemData())
                            {
                                CanteenItems? dbEntry = await DatabaseHandler.GetDatabase().GetCanteenItemAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveCanteenItemAsync(newEntry);
                            }
                        }
                    }
                    // Weapons handout history is compared like the reference tables. After saving,
                    // it can also report rows back to the peer, as weapons do.
                    if (!manifestHashRequest.IgnoreWeaponsHandoutHistoryData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.WeaponsHandoutHistory) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.WeaponsHandoutHistory)! : new MemberChangedDateResponse(-1, null, DatabaseTables.WeaponsHandoutHistory);
                        WeaponsHandoutHistory? weaponsHandoutHistory = await DatabaseHandler.GetDatabase().GetWeaponsHandoutHistoryAsync();
                        DateTime osPDateTime = weaponsHandoutHistory is not null ? weaponsHandoutHistory.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (WeaponsHandoutHistory newEntry in await GetWeaponsHandoutHistoryData())
                            {
                                WeaponsHandoutHistory? dbEntry = await DatabaseHandler.GetDatabase().GetWeaponsHandoutHistoryAsync(newEntry.Id);
                                SaveWeaponHandoutHistoryResponse result = await DatabaseHandler.GetDatabase().SaveWeaponsHandoutHistoryAsync(newEntry);
                                // A null Modified on the saved handout history sends it to the
                                // peer under CIWHSTRY, and one reply is awaited before the next
                                // entry.
                                if (result.WeaponsHandoutHistory.Modified is null)
                                {
                                    await connection.SendAsync(JObject.FromObject(result.WeaponsHandoutHistory).ToString(), "CIWHSTRY");
                                    string s = await connection.ReceiveTextAsync();
                                }
                            }
                        }
                    }
                    // This block uses no dates and no comparison. Unless its flag is set, every
                    // register from GetIntroduceeRegistersAsync is sent under CIINTRODUCEEREG,
                    // with one reply awaited each. An empty list sends nothing.
                    if (!manifestHashRequest.IgnoreSalesDataIntoxicatedPerson)
                    {
                        List<IntroduceeRegister> introduceeRegisters = await DatabaseHandler.GetDatabase().GetIntroduceeRegistersAsync();
                        foreach (IntroduceeRegister introduceeRegister in introduceeRegisters)
                        {
                            await connection.SendAsync(JObject.FromObject(introduceeRegister).ToString(), "CIINTRODUCEEREG");
                            string s = await connection.ReceiveTextAsync();

                        }
                    }
                    // Sytarex types use the standard pattern with DatabaseTables.SytarexTypes and
                    // GetSytarexTypeAsync.
                    if (!manifestHashRequest.IgnoreSytarexTypeData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.SytarexTypes) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.SytarexTypes)! : new MemberChangedDateResponse(-1, null, DatabaseTables.SytarexTypes);
                        SytarexTypes? sytarexTypes = await DatabaseHandler.GetDatabase().GetSytarexTypeAsync();
                        DateTime osPDateTime = sytarexTypes is not null ? sytarexTypes.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (SytarexTypes newEntry in await GetSytarexTypeData())
                            {
                                SytarexTypes? dbEntry = await DatabaseHandler.GetDatabase().GetSytarexTypeAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveSytarexTypeAsync(newEntry);
                            }
                        }
                    }
                    // Sytarex cards are keyed on DatabaseTables.SytarexCards, and their rows are
                    // fetched through GetSYTAREXCardData.
                    if (!manifestHashRequest.IgnoreSytarexCardData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.SytarexCards) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.SytarexCards)! : new MemberChangedDateResponse(-1, null, DatabaseTables.SytarexCards);
                        SytarexCards? sytarexCards = await DatabaseHandler.GetDatabase().GetSytarexCardAsync();
                        DateTime osPDateTime = sytarexCards is not null ? sytarexCards.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (SytarexCards newEntry in await GetSYTAREXCardData())
                            {
                                SytarexCards? dbEntry = await DatabaseHandler.GetDatabase().GetSytarexCardAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveSytarexCardAsync(newEntry);
                            }
                        }
                    }
                    // Sytarex results use the standard comparison with
                    // DatabaseTables.SytarexResults.
                    if (!manifestHashRequest.IgnoreSytarexResultData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.SytarexResults) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.SytarexResults)! : new MemberChangedDateResponse(-1, null, DatabaseTables.SytarexResults);
                        SytarexResults? sytarexResults = await DatabaseHandler.GetDatabase().GetSytarexResultAsync();
                        DateTime osPDateTime = sytarexResults is not null ? sytarexResults.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (SytarexResults newEntry in await GetSytarexResultData())
                            {
                                SytarexResults? dbEntry = await DatabaseHandler.GetDatabase().GetSytarexResultAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveSytarexResultAsync(newEntry);
                            }
                        }
                    }
                    // Settings are compared on DatabaseTables.Setting, with the newest local
                    // Setting record as the local date.
                    if (!manifestHashRequest.IgnoreSettingData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.Setting) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.Setting)! : new MemberChangedDateResponse(-1, null, DatabaseTables.Setting);
                        Setting? setting = await DatabaseHandler.GetDatabase().GetSettingAsync();
                        DateTime osPDateTime = setting is not null ? setting.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (Setting newEntry in await GetSettingData())
                            {
                                Setting? dbEntry = await DatabaseHandler.GetDatabase().GetSettingAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveSettingAsync(newEntry);
                            }
                        }
                    }
                    // User settings form the last dated table. After this block only the four
                    // unconditional exchanges remain.
                    if (!manifestHashRequest.IgnoreUserSettingData)
                    {
                        MemberChangedDateResponse memberDate = memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.UserSettings) is not null ? memberDates.FirstOrDefault(f => f.TableName == DatabaseTables.UserSettings)! : new MemberChangedDateResponse(-1, null, DatabaseTables.UserSettings);
                        UserSettings? userSetting = await DatabaseHandler.GetDatabase().GetUserSettingAsync();
                        DateTime osPDateTime = userSetting is not null ? userSetting.LastRecordDateTime : DateTime.Now;
                        if (CheckIfDatabaseIsNewer(memberDate.LastDate, osPDateTime))
                        {
                            foreach (UserSettings newEntry in await GetUserSettingData())
                            {
                                UserSettings? dbEntry = await DatabaseHandler.GetDatabase().GetUserSettingAsync(newEntry.Id);
                                await DatabaseHandler.GetDatabase().SaveUserSettingAsync(newEntry);
                            }
                        }
                    }
                    // The four exchanges from here on run for every request that passed the null
                    // check, whatever the Ignore flags say. Each sends LastRecordDateTime set to
                    // the current time. Requests are built with Newtonsoft, and replies are read
                    // with System.Text.Json.
                    ShootersRequest request2 = new ShootersRequest { LastRecordDateTime = DateTime.Now };
                    await connection.SendAsync(JToken.FromObject(request2).ToString(), "CINShooters");
                    // A reply that deserializes to null throws at the status check below, so the
                    // remaining exchanges are skipped through the catch.
                    ShootersResponse? response2 = System.Text.Json.JsonSerializer.Deserialize<ShootersResponse>(await connection.ReceiveTextAsync());
                    // Any status code other than Failed leads to a save, not only an explicit
                    // success code.
                    if (response2!.Header.Status.StatusCode != (int)Status.Failed)
                    {
                        await SaveShooterData(response2!.Data, true);
                    }
                    AttendanceRequest request3 = new AttendanceRequest { LastRecordDateTime = DateTime.Now };
                    // Attendance is requested under CINAttendee and read as an AttendeeResponse.
                    // Its Data is saved only when the status is not Failed.
                    await connection.SendAsync(JToken.FromObject(request3).ToString(), "CINAttendee");
                    AttendeeResponse? response3 = System.Text.Json.JsonSerializer.Deserialize<AttendeeResponse>(await connection.ReceiveTextAsync());
                    if (response3!.Header.Status.StatusCode != (int)Status.Failed)
                    {
                        await SaveAttendanceData(response3!.Data, true);
                    }
                    AmmunitionHistoryRequest request4 = new AmmunitionHistoryRequest { LastRecordDateTime = DateTime.Now };
                    // Ammunition history is requested under CINAmmunitionHistory. Its Data goes to
                    // SaveAmmunitionHistoryData under the same status rule.
                    await connection.SendAsync(JToken.FromObject(request4).ToString(), "CINAmmunitionHistory");
                    AmmunitionHistoryResponse? response4 = System.Text.Json.JsonSerializer.Deserialize<AmmunitionHistoryResponse>(await connection.ReceiveTextAsync());
                    if (response4!.Header.Status.StatusCode != (int)Status.Failed)
                    {
                        await SaveAmmunitionHistoryData(response4!.Data);
                    }
                    WeaponHandoutRequest request8 = new WeaponHandoutRequest { LastRecordDateTime = DateTime.Now };
                    // Weapon handouts are the last exchange, requested under CINWHS.
                    // SaveWeaponHandoutHistory runs only when the status is not Failed.
                    await connection.SendAsync(JToken.FromObject(request8).ToString(), "CINWHS");
                    WeaponHandoutHistoryResponse? response8 = System.Text.Json.JsonSerializer.Deserialize<WeaponHandoutHistoryResponse>(await connection.ReceiveTextAsync());
                    if (response8!.Header.Status.StatusCode != (int)Status.Failed)
                    {
                        await SaveWeaponHandoutHistory(response8!.Data);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message goes to debug output. The peer gets no error reply,
                // and the method completes normally, so a caller awaiting it cannot tell a full
                // run from an aborted one.
                Debug.WriteLine(ex.Message);
            }
        }
    }
}
