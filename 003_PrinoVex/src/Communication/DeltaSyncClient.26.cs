/*
 * Drives one upload run of the local tables to the server and returns how many table posts
 * reported success. SendData first decides which tables need syncing. On an incremental run it
 * asks the server which tables changed since LastSyncDateAll, through SetForIncrementalUpdate. On
 * a full run, or when that answer is empty, it queries each table's change state through
 * GetTablesToSynch. It then refreshes member categories, pads the list with a fixed set of tables,
 * appends the transaction and member tables, and posts each entry in list order through a
 * name-based switch, with SalesData handled in a separate pass at the end; tablesToSync is the one
 * list all helpers append to.
 */
using PrinoVex.AppFunctions;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using WinRT;
using IsNewerRecordResponse = PrinoVex.Database.Models.IsNewerRecordResponse;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Only SendData is public here; the private helpers append to the tablesToSync list that
    /// SendData passes them and compare server change dates against LastSyncDateAll.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Returns the number of post calls that returned true, not the number of distinct tables:
        /// a name queued twice, or SalesDataHistory posted both in the main loop and in the
        /// SalesData pass, counts once per success. A return of 0 means either that table discovery
        /// failed and nothing was posted, or that every post returned false.
        /// </summary>
        public async Task<int> SendData()
        {
            // The order of this list is the order tables are posted in, and it can hold the same
            // name more than once, because only the fixed-list pass below checks for names already
            // queued.
            var tablesToSync = new List<MemberChangedDateResponse>();
            Log("clear syncStatus table");
            // Runs before any status row of this run is saved, so the clear cannot remove entries
            // written by the steps below.
            await ServiceLocator.SyncStatus.ClearAllRecords();
            await SaveSyncStatusToDatabase("ClearAllRecords", 270, 100);

            Log("generate tablesToSync");
            // Set only on the full-update path and on the incremental fallback; when the server's
            // change list is used directly it stays false and ApplyMemberCategories at the end is
            // skipped.
            bool refreshMemberCategories = false;
            /*
            howToAddNewTableToSyncProcess
            step 8 get data from server to see if it is a member table
            */
            if (await ServiceLocator.WeaponTypes.GetChangedDateOnWeb() > LastSyncDateMember)
            {
                // WeaponTypes is compared with LastSyncDateMember rather than LastSyncDateAll, and
                // SetForIncrementalUpdate skips it unless the server sets getAllData, so on an
                // incremental run this check is what normally queues it.
                tablesToSync.Add(new MemberChangedDateResponse { tableName = "WeaponTypes", AllowReplaceEntireTable = true, orderBy = "" });
            }

            // incremental update lastSaveDate is filled
            if(LastSyncDateAll != DateTime.MinValue)
            {
                Log("incremental update");
                // A false result means the server's change list was empty, not that a request
                // failed; the run then falls back to querying each table as a full update does,
                // but with LastSyncDateAll set, so only tables changed after it or with a
                // non-empty Item2 are queued.
                if (await SetForIncrementalUpdate(tablesToSync) == false)
                {
                    Log("incremental - don't have tablechangedInformation from last fullUpdate");
                    await SaveSyncStatusToDatabase("Incremental - don't have tablechangedInformation from last fullUpdate", 280, 30);

                    if ((await GetTablesToSynch(tablesToSync)) == false)
                    {
                        Log("incremental - don't have tablechangedInformation from last fullUpdate - error");
                        await SaveSyncStatusToDatabase("Incremental don't have tablechangedInformation from last fullUpdate - error getTables", 290, 50);

                        // Returning here skips GetMembersCategories and every post, so the caller
                        // sees 0 tables synced.
                        return 0;
                    }
                    refreshMemberCategories = true;
                }
            }
            else // full update
            {
                Log("full update");
                await SaveSyncStatusToDatabase("Full update", 300, 50);

                // LastSyncDateAll is DateTime.MinValue on this path, so inside GetTablesToSynch
                // any table whose lastChanged is later than MinValue is queued.
                if ((await GetTablesToSynch(tablesToSync)) == false)
                {
                    Log("Full update GetTablesToSynch");
                    await SaveSyncStatusToDatabase("Full update GetTablesToSynch", 310, 50);

                    return 0;
                }
                refreshMemberCategories = true;
            }
            Log($"tablesAutoSync count {tablesToSync.Count}");
            await SaveSyncStatusToDatabase($"tablesAutoSync count {tablesToSync.Count}" , 320, 50);

            // Runs after table discovery and before any post, on every path that gets this far;
            // its result only updates the stored ClubStatusId.
            await GetMembersCategories();

            /*
            howToAddNewTableToSyncProcess
            step 1a - create your table with sqlite, in the database folder
            */

            var listMemberChangedDateResponse = new List<MemberChangedDateResponse>
            {
                new MemberChangedDateResponse { tableName = "Attendances", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "Benefits", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "BenefitTypes", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "Caliber", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "CaliberTypes", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "AmmunitionCategories", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "Ammunition", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "WalletTransactionHistory", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "SalesData", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "SalesDataHistory", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "AttendancesHistory", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "AttendanceStatusType", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "MemberCategories", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "Target", AllowReplaceEntireTable = true, orderBy = "" },

                new MemberChangedDateResponse { tableName = "Users", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "UserRoles", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "Permission", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "UserPermissions", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "WeaponCategory", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "WeaponKind", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "WeaponTypes", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "UserTagTypes", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "UserTags", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "Weapons", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "CanteenItems", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "WeaponsHandoutHistory", AllowReplaceEntireTable = true, orderBy = "" },
                new MemberChangedDateResponse { tableName = "IntroduceeRegister", AllowReplaceEntireTable = true, orderBy = "" },
            };

            // Because of this pass, these 27 tables are queued on every run that reaches here,
            // whatever discovery found; discovery only changes their order and adds names outside
            // this list. Example: if discovery queued Users and WeaponTypes, those two keep their
            // earlier positions and the other 25 names follow in the order written above.
            foreach (var entry in listMemberChangedDateResponse)
            {
                if (tablesToSync.Any(i => i.tableName == entry.tableName) == false)
                {
                    tablesToSync.Add(entry);
                }
            }

            // TransactionId is the writemaster
            tablesToSync.Add(new MemberChangedDateResponse { tableName = "Transactions", AllowReplaceEntireTable = true, orderBy = "" });
            // These entries skip the duplicate check used above and come after the padded list, so
            // they are posted last; if discovery already queued one of these names, it is handled
            // twice.
            tablesToSync.Add(new MemberChangedDateResponse { tableName = "TransactionDetails", AllowReplaceEntireTable = true, orderBy = "" });
            tablesToSync.Add(new MemberChangedDateResponse { tableName = "MemberInformation", AllowReplaceEntireTable = true, orderBy = "" });
            tablesToSync.Add(new MemberChangedDateResponse { tableName = "MemberTags", AllowReplaceEntireTable = true, orderBy = "" });
            tablesToSync.Add(new MemberChangedDateResponse { tableName = "Member_ChangeOfAddress", AllowReplaceEntireTable = true, orderBy = "" });
            tablesToSync.Add(new MemberChangedDateResponse { tableName = "Member_Address", AllowReplaceEntireTable = true, orderBy = "" });
            tablesToSync.Add(new MemberChangedDateResponse { tableName = "Member_Phone", AllowReplaceEntireTable = true, orderBy = "" });

            /*
            howToAddNewTableToSyncProcess
            step 1b - create your table with sqlite, in the Class WriteMasterDatabaseLocalContext
            step 2 - also create your functions to get your data from your database.
            */

            // TransactionDetails is handled in Transaction, so omit it here
            var countOfSynchronisedTable = 0;

            // Every queued entry except TransactionDetails goes through the switch in list order;
            // each post call receives the entry's orderBy and AllowReplaceEntireTable, which are
            // empty and true for every entry built in this file.
            foreach (var table in tablesToSync.Where(i => i.tableName != "TransactionDetails"))
            {
                // Member_ChangeOfAddress is still posted below; only its log line and status row
                // are left out.
                if (table.tableName != "Member_ChangeOfAddress")
                { 
                    Log($"{table.tableName}");
                    await SaveSyncStatusToDatabase(table.tableName, 330, 25);
                }

                // Each case calls its post method only when the name matches, and the when clause
                // counts the table only if that call returns true. A false result, or a name with
                // no case such as SalesData or an unknown name from the server, leaves the counter
                // unchanged and the loop continues.
                switch (table.tableName)
                {
                    case "Attendances" when await postAttendances(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "Benefits" when await postBenefits(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "BenefitTypes" when await postBenefitTypes(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "Caliber" when await postCaliber(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "CaliberTypes" when await postCaliberTypes(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "AmmunitionCategories" when await postAmmunitionCategories(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "Ammunition" when await postAmmunition(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "WalletTransactionHistory" when await postWalletTransactionHistory(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "SalesDataHistory" when await postSalesDataHistory(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "AttendancesHistory" when await postAttendanceHistory(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "AttendanceStatusType" when await postAttendanceStatusType(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "MemberCategories" when await postMemberCategories(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "Target" when await postTarget(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;

                    case "Users" when await postUsers(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "UserRoles" when await postUserRoles(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "Permission" when await postPermission(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "UserPermissions" when await postUserPermissions(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "WeaponCategory" when await postWeaponCategory(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "WeaponKind" when await postWeaponKind(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "WeaponTypes" when await postWeaponTypes(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "UserTagTypes" when await postUserTagTypes(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "UserTags" when await postUserTags(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "Weapons" when await postWeapons(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "CanteenItems" when await postCanteenItems(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "WeaponsHandoutHistory" when await postWeaponsHandoutHistory(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "IntroduceeRegister" when await postIntroduceeRegister(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    // SytarexTypes, SytarexCards, SytarexResults, Setting and UserSettings are not
                    // in the fixed list, so they are posted only when discovery queued a matching
                    // name.
                    case "SytarexTypes" when await postSytarexTypes(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "SytarexCards" when await postSytarexCards(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "SytarexResults" when await postSytarexResults(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "Setting" when await postSetting(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "UserSettings" when await postUserSettings(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;

                    // Transactions and the member tables reach these cases last because they were
                    // appended after the fixed list.
                    case "Transactions" when await postTransactions(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "MemberInformation" when await postMemberInformation(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "MemberTags" when await postMemberTags(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "Member_ChangeOfAddress" when await postMember_ChangeOfAddress(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "Member_Address" when await postMember_Address(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                    case "Member_Phone" when await postMember_Phone(table.orderBy, table.AllowReplaceEntireTable): countOfSynchronisedTable++; break;
                }
            }

            // SalesData is posted only here, after every other table; the body runs once per
            // SalesData entry, and the fixed-list pass guarantees at least one.
            foreach (var table in tablesToSync.Where(i => i.tableName == "SalesData"))
            {
                // When this setting is true, SalesDataHistory is posted again right before
                // SalesData, in addition to its pass in the main loop, and each successful call
                // adds one to the count.
                if (SetMgr.ReportedSalesTotals)
                {
                    await SaveSyncStatusToDatabase("SalesDataHistory", 340, 25);
                    if (await postSalesDataHistory(table.orderBy, table.AllowReplaceEntireTable)) { countOfSynchronisedTable++; }
                }

                await SaveSyncStatusToDatabase("SalesData", 350, 25);
                if (await postSalesData(table.orderBy, table.AllowReplaceEntireTable)) { countOfSynchronisedTable++; }
            }

            // Applied last, after all posts, and only on runs that went through GetTablesToSynch.
            if (refreshMemberCategories)
            {
                await ServiceLocator.MemberCategories.ApplyMemberCategories();
            }

            return countOfSynchronisedTable;
        }

        /// <summary>
        /// Downloads the member categories and stores the first entry's ClubStatusId in the app
        /// settings. A null list ends the method after the first status row with settings
        /// untouched; an empty list still saves settings, with ClubStatusId set by FirstOrDefault
        /// to the default value of its type.
        /// </summary>
        private async Task GetMembersCategories()
        {
            var responde = await ServiceLocator.MemberCategories.GetList();
            await SaveSyncStatusToDatabase("MemberCategories / GET /api/MemberCategories", 297, 5);
            if(responde == null)
            {
                return;
            }

            Log($"GetMembersCategories {responde.Count()}");
            await SaveSyncStatusToDatabase($"MemberCategories / GET /api/MemberCategories {responde.Count()}", 298, 5);

            var systemSettings = appSettings;
            // When appSettings is null, the downloaded list is only logged and reported in the
            // status table, not saved.
            if (systemSettings != null)
            {
                // Only the first element is read; if categories carry different ClubStatusId
                // values, the rest are ignored.
                systemSettings.ClubStatusId = responde.Select(i => i.ClubStatusId).FirstOrDefault();
                await ServiceLocator.AppSetting.Save(systemSettings);
            }
        }

        /// <summary>
        /// Queues the tables the server reports as changed and returns true. When the server's list
        /// is empty it returns false without touching tablesToSync, which makes SendData fall back
        /// to GetTablesToSynch.
        /// </summary>
        private async Task<bool> SetForIncrementalUpdate(List<MemberChangedDateResponse> tablesToSync)
        {
            var downloadedListMemberChangedDateResponse = await getLastSynchInformationGet();
            
            if (downloadedListMemberChangedDateResponse.Count > 0)
            {
                foreach (var tableName in downloadedListMemberChangedDateResponse)
                {
                    // && binds tighter than ||, so this reads getAllData || (not WeaponTypes &&
                    // lastChanged > LastSyncDateAll), and a getAllData flag queues any table,
                    // WeaponTypes included. Example: with getAllData false, Users changed one hour
                    // after LastSyncDateAll is queued, while WeaponTypes with the same time is
                    // skipped because SendData's LastSyncDateMember check handles it.
                    if (tableName.getAllData || tableName.tableName != "WeaponTypes" && tableName.lastChanged > LastSyncDateAll)
                    {
                        tablesToSync.Add(new MemberChangedDateResponse { tableName = tableName.tableName, AllowReplaceEntireTable = true, orderBy = "" });
                    }
                }
                // True is returned even when no entry passed the filter, so an incremental run
                // with nothing changed does not fall back to the full table query.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks the server for each listed table's change state, one request at a time in the order
        /// written. It queues every table with a non-empty Item2 or an Item1.lastChanged later than
        /// LastSyncDateAll, and returns true when all requests finish or false if any step throws.
        /// </summary>
        private async Task<bool> GetTablesToSynch(List<MemberChangedDateResponse> tablesToSync)
        {
            // Results are only collected here; nothing is added to tablesToSync until every
            // request has completed, so an exception from any wait call leaves the caller's list
            // as it was.
            List<MemberChangedDateResponse?> listMemberChanges = new List<MemberChangedDateResponse?>();
            try
            {
                // Each request is followed by a log line and a status row naming the table just
                // fetched, so the last status row shows how far discovery got before a failure.
                listMemberChanges.Add(await waitForAttendanceChangedDateOnWeb());
                Log($"Attendances");
                await SaveSyncStatusToDatabase("Attendances", 340, 1);

                listMemberChanges.Add(await waitForCaliberChangedDateOnWeb());
                Log($"Caliber");
                await SaveSyncStatusToDatabase("Caliber", 350, 1);

                listMemberChanges.Add(await waitForCaliberTypesOnWeb());
                Log($"CaliberTypes");
                await SaveSyncStatusToDatabase("CaliberTypes", 360, 1);

                listMemberChanges.Add(await waitForAmmunitionCategoriesOnWeb());
                Log($"AmmunitionType");
                await SaveSyncStatusToDatabase("AmmunitionType", 370, 1);

                listMemberChanges.Add(await waitForAmmunitionOnWeb());
                Log($"Ammunition");
                await SaveSyncStatusToDatabase("Ammunition", 380, 1);

                listMemberChanges.Add(await waitForWalletTransactionHistoryOnWeb());
                Log($"WalletTransactionHistory");
                await SaveSyncStatusToDatabase("WalletTransactionHistory", 380, 1);

                listMemberChanges.Add(await waitForAttendanceHistoryOnWeb());
                Log($"OnWebAttendanceHistory");
                await SaveSyncStatusToDatabase("OnWebAttendanceHistory", 390, 1);

                listMemberChanges.Add(await waitForAttendanceStatusTypesOnWeb());
                Log($"AttendanceStatusTypes");
                await SaveSyncStatusToDatabase("AttendanceStatusTypes", 400, 1);

                listMemberChanges.Add(await waitForMemberCategoriesOnWeb());
                Log($"MemberCategories");
                await SaveSyncStatusToDatabase("MemberCategories", 410, 1);

                listMemberChanges.Add(await waitForWeaponCategoryOnWeb());
                Log($"WeaponCategory");
                await SaveSyncStatusToDatabase("WeaponCategory", 420, 1);

                listMemberChanges.Add(await waitForWeaponTypesOnWeb());
                Log($"WeaponTypes");
                await SaveSyncStatusToDatabase("WeaponTypes", 430, 1);

                listMemberChanges.Add(await waitForUserTagTypesOnWeb());
                Log($"UserTagTypes");
                await SaveSyncStatusToDatabase("UserTagTypes", 440, 1);

                listMemberChanges.Add(await waitForUserTagsOnWeb());
                Log($"UserTags");
                await SaveSyncStatusToDatabase("UserTags", 450, 1);

                listMemberChanges.Add(await waitForWeaponsOnWeb());
                Log($"Weapons");
                await SaveSyncStatusToDatabase("Weapons", 460, 1);

                listMemberChanges.Add(await waitForCanteenItemsOnWeb());
                Log($"CanteenItems");
                await SaveSyncStatusToDatabase("CanteenItems", 470, 1);

                listMemberChanges.Add(await waitForWeaponsHandoutHistoryOnWeb());
                Log($"WeaponsHandoutHistory");
                await SaveSyncStatusToDatabase("WeaponsHandoutHistory", 480, 1);

                listMemberChanges.Add(await waitForIntroduceeRegisterOnWeb());
                Log($"IntroduceeRegister");
                await SaveSyncStatusToDatabase("IntroduceeRegister", 490, 1);

                listMemberChanges.Add(await waitForSytarexTypesOnWeb());
                Log($"SytarexTypes");
                await SaveSyncStatusToDatabase("SytarexTypes", 500, 1);

                listMemberChanges.Add(await waitForSytarexCardOnWeb());
                Log($"SytarexCards");
                await SaveSyncStatusToDatabase("SytarexCards", 510, 1);

                listMemberChanges.Add(await waitForSytarexResultsOnWeb());
                Log($"SytarexResults");
                await SaveSyncStatusToDatabase("SytarexResults", 520, 1);

                listMemberChanges.Add(await waitForSettingsOnWeb());
                Log($"Settings");
                await SaveSyncStatusToDatabase("Settings", 530, 1);

                listMemberChanges.Add(await waitForUserSettingsOnWeb());
                Log($"UserSettings");
                await SaveSyncStatusToDatabase("UserSettings", 531, 1);

                // Null results are skipped, so a table whose request returned null is not queued
                // here, though SendData may still add it from its fixed list.
                foreach (var tablesOnWeb in listMemberChanges)
                {
                    if (tablesOnWeb != null)
                    {
                        // Example: on a full update LastSyncDateAll is DateTime.MinValue, so any
                        // real lastChanged value queues the table; on the incremental fallback, a
                        // table last changed before LastSyncDateAll is queued only if its Item2
                        // holds at least one element.
                        if (tablesOnWeb.Item2.Count > 0 || tablesOnWeb.Item1.lastChanged > LastSyncDateAll)
                        {
                            tablesToSync.Add(new MemberChangedDateResponse { tableName = tablesOnWeb.Item1.tableName, AllowReplaceEntireTable = true, orderBy = "" });
                        }
                    }
                }
                return true;
            }
            catch (Exception  e)
            {
                Log($"{e.Message}");
                await SaveSyncStatusToDatabase($"GetTablesToSynch error {e.Message}", 300, 5);
                // Blocks the calling thread for five seconds before returning false, which sends
                // SendData to its early return of 0.
                Thread.Sleep(5000);
                return false;
            }
        }
    }
}
