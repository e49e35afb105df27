/*
 * Handles one live-sync request by matching its Action string and then bringing the local database
 * up to date. Some actions decode a UTF-8 JSON payload from CompressedData. Most actions instead
 * pull a fresh list through App.Engine.WebsiteAccess. Each record is written with
 * InsertOrReplaceAsync, either directly or through an App.Engine.Account save method, and is
 * logged. Every branch ends by calling IfSuccessfullTransfered: an empty string reports success
 * and "Failed" reports an error. App.Engine.Database.companyDetails is shared by several branches:
 * it guards the company id and records last-change timestamps. Any exception that escapes a branch
 * ends in the outer handler, which writes a crash log, shows an alert and reports "Failed".
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using PrinoVex.Communication.Models;
using PrinoVex.Controllers;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using EASendMail;
using ICSharpCode.SharpZipLib.Zip;
using Makaretu.Dns;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using Syncfusion.Pdf;
using DateTime = System.DateTime;

namespace PrinoVex.Communication;
internal partial class LiveSyncServer
{
    /// <summary>
    /// The Action checks are separate if statements rather than an else-if chain. A request carries
    /// one Action value, so at most one block does work; the one exception is the waiver block,
    /// which accepts two action names. The remaining checks are still evaluated but do nothing.
    /// </summary>
    private async Task LiveSyncServerExtra(ClientServerRequest cs_request)
    {
        // This outer try catches whatever a branch does not handle itself. In that case the
        // branch's own success call is skipped and "Failed" is reported instead.
        try
        {
            if (cs_request.Action == "SaveWeaponHandoutHistoryJSON")
            {
                try
                {
                    // Get weapon handout data
                    string weaponHandoutHistoryJsonString = Encoding.UTF8.GetString(cs_request.CompressedData);

                    // The payload is plain UTF-8 JSON despite the CompressedData name. If
                    // deserialization yields null, nothing is stored, but success is still
                    // reported at the end of the block.
                    SaveWeaponHandoutHistoryResponse? saveWeaponHandoutHistoryResponse = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>(weaponHandoutHistoryJsonString);

                    // Check that we are not working on the wrong database with a different encryption!
                    if (saveWeaponHandoutHistoryResponse != null)
                    {
                        // A handout whose CompanyID differs from the local company is not written;
                        // it is only logged. The transfer still counts as successful, so the
                        // sender gets no error for a mismatch.
                        if (saveWeaponHandoutHistoryResponse.CompanyID == App.Engine.Database.companyDetails.CompanyId)
                        {
                            // A response that matches the company but carries no
                            // WeaponHandoutHistory is accepted without any write.
                            if (saveWeaponHandoutHistoryResponse.WeaponHandoutHistory != null)
                            {
                                // Store the new weapon handout.
                                await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(saveWeaponHandoutHistoryResponse.WeaponHandoutHistory);
                            }
                        }
                        else
                        {
                            // otherwise report back that the DB is not the correct one!
                            App.Engine.Logging("LiveSync", "Failed", "Weaponhandout is for: " + saveWeaponHandoutHistoryResponse.CompanyID + ", where local is: " + App.Engine.Database.companyDetails.CompanyId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Because the exception is rethrown, the success call after this try never
                    // runs. The outer catch then reports "Failed" for this action.
                    Debug.WriteLine(ex.Message);
                    throw;
                }


                // The success report is reached only when deserialization and the optional insert
                // both completed without throwing.
                IfSuccessfullTransfered("");
            }

            // This block and the list-sync blocks below follow one pattern. The server is not
            // given a payload; the full list is reloaded from the website, each item is upserted
            // by its primary key, and success is reported. If the load or an insert throws, the
            // loop stops partway and the outer catch reports "Failed". Rows already written stay
            // in place.
            if (cs_request.Action == "SytarexTypes")
            {
                var sytarexTypes = await App.Engine.WebsiteAccess.LoadSytarexTypesList();

                // Items are written one at a time with an await each, so the log lines follow the
                // server's list order.
                foreach (var item in sytarexTypes)
                {
                    await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                    App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.SytarexTypeId.ToString());
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "SytarexResult")
            {
                var sytarexResults = await App.Engine.WebsiteAccess.LoadSytarexResultsList();

                foreach (var item in sytarexResults)
                {
                    await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                    App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.SytarexResultId.ToString());
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "SytarexCard")
            {
                var sytarexCards = await App.Engine.WebsiteAccess.LoadSytarexCardsList();

                foreach (var item in sytarexCards)
                {
                    await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                    App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.SytarexId.ToString());
                }

                IfSuccessfullTransfered("");
            }

            // These are the same load-and-upsert steps as above, applied to user tag types and
            // keyed by UserTagTypeId.
            if (cs_request.Action == "UserTagType")
            {
                var userTagTypes = await App.Engine.WebsiteAccess.LoadUserTagTypesList();

                foreach (var item in userTagTypes)
                {
                    await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                    App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.UserTagTypeId.ToString());
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "UserTag")
            {
                var userTags = await App.Engine.WebsiteAccess.LoadUserTagsList();

                foreach (var item in userTags)
                {
                    await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                    App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.UserTagId.ToString());
                }

                IfSuccessfullTransfered("");
            }

            // User settings depend on a matching Setting row. Each incoming item is checked
            // against the Setting table by SettingId before the item itself is stored.
            if (cs_request.Action == "UserSettings")
            {
                var userSettings = await App.Engine.WebsiteAccess.LoadUserSettingsList();

                foreach (var item in userSettings)
                {
                    // FirstOrDefaultAsync returns null when no Setting with this SettingId exists
                    // locally. That null is what triggers the creation of a placeholder row below.
                    var settings = await App.Engine.Database.DatabaseConnection.Table<Setting>().Where(x => x.SettingId == item.SettingId).FirstOrDefaultAsync();
                    if (settings == null)
                    {
                        // The placeholder Setting has only its SettingId filled in. This gives the
                        // user setting a parent row to refer to; other fields keep their defaults.
                        var setting = new Setting();
                        setting.SettingId = item.SettingId;

                        await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(setting);
                        App.Engine.Logging("Load Settings from Server", "Add setting", setting.SettingString);
                    }
                    // The user setting is upserted whether the parent already existed or was just
                    // created. For example, with SettingId 7 missing locally, a Setting with id 7
                    // is inserted first and then the user setting.
                    await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                    App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.UserSettingId.ToString());
                }

                IfSuccessfullTransfered("");
            }

            //Admin saves the signed form
            if (cs_request.Action == "SignedWaiver" || cs_request.Action == "SignedWaiverWithCorrectImages")
            {
                // In this try, a deserialization error or other failure is only written to the
                // debug output. After that, the block still reaches the success call at its end.
                try
                {
                    // The payload is a PdfResult in JSON. Its MemberID, ClubMemberNumber and
                    // PdfDocument are copied into the member's MessageInformation row.
                    PdfResult item = JsonConvert.DeserializeObject<PdfResult>(Encoding.UTF8.GetString(cs_request.CompressedData));

                    if (item != null)
                    {
                        // The vault key is the literal prefix "WV_" followed by the MemberID. A
                        // member id of 42 gives "WV_42".
                        string vaultKey = string.Format("WV_{0}", item.MemberID);
                        AuthenticationHelper loginStatus = new AuthenticationHelper();

                        // VaultLocked is awaited before anything is written. A true result means
                        // this member's waiver must not be overwritten.
                        bool success = await loginStatus.VaultLocked(vaultKey);

                        // When the vault is locked, the request is acknowledged as successful but
                        // nothing is stored. The early return skips the final success call, so
                        // success is reported only once.
                        if (success == true)
                        {
                            App.Engine.Logging("LiveSync", "Vault locked", vaultKey);
                            IfSuccessfullTransfered("");
                            return;
                        }

                        try
                        {
                            // The row is looked up by MemberID, so each member has at most one
                            // MessageInformation row. The presence or absence of that row decides
                            // between creating and updating.
                            var messageInformation = App.Engine.Database.DatabaseConnection.Table<MessageInformation>().Where(x => x.MemberID == item.MemberID).FirstOrDefaultAsync().Result;

                            // With no existing row, a new MessageInformation is built with the
                            // same three fields the update path sets. The new row is then
                            // inserted.
                            if (messageInformation == null)
                            {
                                MessageInformation memberInformation = new MessageInformation();
                                memberInformation.MemberID = item.MemberID;

                                memberInformation.ClubMemberNumber = item.ClubMemberNumber;
                                memberInformation.WaiverWithSignature = item.PdfDocument;

                                await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(memberInformation);

                                App.Engine.Logging("LiveSync", "Received form for", item.MemberID);
                            }
                            else
                            {
                                // With an existing row, its other columns are kept, and only
                                // MemberID, ClubMemberNumber and the signed PDF bytes are
                                // replaced.
                                messageInformation.MemberID = item.MemberID;

                                messageInformation.ClubMemberNumber = item.ClubMemberNumber;
                                messageInformation.WaiverWithSignature = item.PdfDocument;

                                await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(messageInformation);

                                App.Engine.Logging("LiveSync", "Received form for", item.MemberID);
                            }
                        }
                        catch
                        {
                            // A database failure while storing the waiver is reported as "Failed".
                            // The return prevents the success call at the end of the block from
                            // also running.
                            IfSuccessfullTransfered("Failed");
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors caught here, such as malformed JSON, are only written to the debug
                    // output. The transfer is still acknowledged below.
                    Debug.WriteLine(ex.Message);
                }

                // This call reports success for a stored waiver, a null payload and a swallowed
                // exception alike.
                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "Shooterdatamodel")
            {
                // Get shooter data
                string shooterdatamodelJsonString = Encoding.UTF8.GetString(cs_request.CompressedData);

                ShooterDataModel? shooterData = JsonConvert.DeserializeObject<ShooterDataModel>(shooterdatamodelJsonString);
                // The local copy is found by RowGuid. Its LastChangeDate is the value the incoming
                // record must beat when background sync is active.
                ShooterDataModel localShooterData = await App.Engine.Database.DatabaseConnection.Table<ShooterDataModel>().Where(x => x.RowGuid == shooterData.RowGuid).FirstOrDefaultAsync();

                // The fixed floor date applies when no local copy exists. It lets any incoming
                // record with a later LastChangeDate be stored.
                DateTime lastShooterChangeDate = new DateTime(2010, 1, 1);

                if (localShooterData != null)
                {
                    // An existing local row replaces the floor with its own LastChangeDate, which
                    // is cast from the stored value.
                    lastShooterChangeDate = (DateTime)localShooterData.LastChangeDate;
                }

                // Check id that we are not working the wrong database with a different encryption!
                if (shooterData.CompanyId == App.Engine.Database.companyDetails.CompanyId)
                {
                    // When background shooter-list sync is on, only strictly newer records are
                    // stored. When it is off, the incoming record always overwrites the local one.
                    if (ApplicationString.BackgroundShooterDataListSync == true)
                    {
                        // The comparison is strictly greater. An incoming record with exactly the
                        // same LastChangeDate as the local one is skipped, and so is an older
                        // record.
                        if (shooterData.LastChangeDate > lastShooterChangeDate)
                        {
                            // Store the new member.
                            await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(shooterData);

                            // The same timestamp is written both to the persisted companyDetails
                            // and to the in-memory copy. This keeps the two in agreement.
                            var sendLastChangedDate = DateTime.Now;

                            if (App.Engine.Database.companyDetails != null)
                            {
                                // Clearing ShooterDataListTransferBetweenWebsite and setting
                                // LastChangedDateShooterDataList records on the company row that a
                                // shooter record was taken from the server.
                                App.Engine.Database.companyDetails.ShooterDataListTransferBetweenWebsite = false;
                                App.Engine.Database.companyDetails.LastChangedDateShooterDataList = sendLastChangedDate;
                                App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(App.Engine.Database.companyDetails);
                                App.Engine.Database.companyDetails.LastChangedDateShooterDataList = sendLastChangedDate;
                            }

                            App.Engine.Logging("LiveSync", "Succesfully updated / added: ", shooterData.RowGuid.ToString());
                        }
                    }
                    else
                    {
                        // Without background sync there is no date comparison and no
                        // companyDetails update. The record is simply upserted.
                        await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(shooterData);

                        App.Engine.Logging("LiveSync", "Succesfully updated / added: ", shooterData.RowGuid.ToString());
                    }
                }
                else
                {
                    // otherwise report back that the DB is not the correct one!
                    App.Engine.Logging("LiveSync", "Failed", "Weaponhandout is for: " + shooterData.CompanyId + ", where local is: " + App.Engine.Database.companyDetails.CompanyId);
                }

                // A company mismatch, a skipped older record and a stored record all end with the
                // same success report.
                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "Attendance")
            {
                try
                {
                    // ChangedDate from the request is the point attendance sync starts from. It is
                    // passed through CheckMinimumDateTime before use.
                    DateTime startDate = App.Engine.CheckMinimumDateTime((DateTime)cs_request.ChangedDate);

                    DateTime endDate = DateTime.Now;

                    // The range is widened to whole months. It starts on day 1 of the start month,
                    // and dateTil is the last day of the current month.
                    DateTime dateFrom = App.Engine.CheckMinimumDateTime(new System.DateTime(startDate.Year, startDate.Month, 1));

                    //   Designates the maximum date in the calendar.
                    DateTime dateTil = App.Engine.CheckMinimumDateTime(new DateTime(endDate.Year, endDate.Month, DateTime.DaysInMonth(endDate.Year, endDate.Month)));

                    // The loop walks one month at a time, inclusive of the current month. For
                    // example, with a start on the 20th of month 3 and now in month 5, it loads
                    // months 3, 4 and 5; day 1 of month 6 is past dateTil, so the loop stops.
                    while (dateFrom <= dateTil)
                    {
                        try
                        {
                            // Each call fetches one month of attendance. Every entry goes through
                            // Account.AddNewAttendanceToDatabase rather than a direct upsert.
                            var attendances = await App.Engine.WebsiteAccess.LoadAttendanceMonth(dateFrom, CancellationToken.None);

                            foreach (var item in attendances)
                            {
                                await App.Engine.Account.AddNewAttendanceToDatabase(item);

                                App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.RowGuid.ToString());
                            }

                            dateFrom = App.Engine.CheckMinimumDateTime(dateFrom.AddMonths(1));
                        }
                        catch
                        {
                            // A failed month is skipped by advancing here as well. Without this, a
                            // month that keeps failing would repeat forever.
                            dateFrom = App.Engine.CheckMinimumDateTime(dateFrom.AddMonths(1));
                        }
                    }

                    // In case new attendance comes online.
                    if ((DateTime)cs_request.ChangedDate > new DateTime(2010, 1, 1))
                    {
                        // This second pass runs only when ChangedDate is after the fixed floor
                        // date. It restarts on day 1 of that month.
                        dateFrom = new DateTime(((DateTime)cs_request.ChangedDate).Year, ((DateTime)cs_request.ChangedDate).Month, 1);

                        // This loop uses a strict less-than against the last day of the current
                        // month. The first day of the current month is still below that bound, so
                        // the current month is included here too.
                        while (dateFrom < dateTil)
                        {
                            try
                            {
                                var attendances = await App.Engine.WebsiteAccess.LoadAttendanceMonth(dateFrom, CancellationToken.None);

                                foreach (var item in attendances)
                                {
                                    await App.Engine.Account.AddNewAttendanceToDatabase(item);

                                    App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.RowGuid.ToString());
                                }

                                dateFrom = App.Engine.CheckMinimumDateTime(dateFrom.AddMonths(1));
                            }
                            catch
                            {
                                dateFrom = App.Engine.CheckMinimumDateTime(dateFrom.AddMonths(1));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "Weapon")
            {
                // Weapons go through Account.SaveWeaponToDatabase, which returns a response with
                // Status and ErrorCode instead of throwing on a rejected item.
                var wepaons = await App.Engine.WebsiteAccess.LoadWeaponsList();

                foreach (var item in wepaons)
                {
                    var response = await App.Engine.Account.SaveWeaponToDatabase(item);

                    // A rejected weapon is logged with its ErrorCode and the loop moves on. One
                    // bad item does not stop the rest, and success is still reported for the
                    // batch.
                    if (response.Status == false)
                    {
                        App.Engine.Logging("LiveSync", $"Failed to update ({response.ErrorCode}): ", item.RowGuid.ToString());
                    }
                    else
                    {
                        App.Engine.Logging("LiveSync", $"Succesfully updated / added: ", item.RowGuid.ToString()); ;
                    }
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "WeaponCategories")
            {
                var weaponCategories = await App.Engine.WebsiteAccess.LoadWeaponCategoriesList();

                foreach (var item in weaponCategories)
                {
                    await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                    App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.WeaponCategoryId.ToString());
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "Calibers")
            {
                var calibers = await App.Engine.WebsiteAccess.LoadCalibersList();

                foreach (var item in calibers)
                {
                    // Calibers are saved through the Account layer in the same way, so a failed
                    // item is logged and then skipped.
                    var response = await App.Engine.Account.SaveCaliberToDatabase(item);

                    if (response.Status == false)
                    {
                        App.Engine.Logging("LiveSync", $"Failed to update ({response.ErrorCode}): ", item.RowGuid.ToString());
                    }
                    else
                    {
                        App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.RowGuid.ToString());
                    }
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "AmmunitionCategories")
            {
                var ammunitionCategories = await App.Engine.WebsiteAccess.LoadAmmunitionCategoriesList();

                foreach (var item in ammunitionCategories)
                {
                    await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                    App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.AmmunitionCategoryId.ToString());
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "Ammunitions")
            {
                var ammunitions = await App.Engine.WebsiteAccess.LoadAmmunitionsList();

                foreach (var item in ammunitions)
                {
                    // Ammunitions follow the same save-and-check pattern. Each item's Status
                    // decides whether it is logged as a failure or as a success.
                    var response = await App.Engine.Account.SaveAmmunitionToDatabase(item);

                    if (response.Status == false)
                    {
                        App.Engine.Logging("LiveSync", $"Failed to update ({response.ErrorCode}): ", item.RowGuid.ToString());
                    }
                    else
                    {
                        App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.RowGuid.ToString());
                    }
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "Targets")
            {
                var targets = await App.Engine.WebsiteAccess.LoadTargetsList();

                foreach (var item in targets)
                {
                    // Targets are saved through Account.SaveTargetToDatabase. Each item's outcome
                    // is logged without stopping the loop.
                    var response = await App.Engine.Account.SaveTargetToDatabase(item);

                    if (response.Status == false)
                    {
                        App.Engine.Logging("LiveSync", $"Failed to update ({response.ErrorCode}): ", item.RowGuid.ToString());
                    }
                    else
                    {
                        App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.RowGuid.ToString());
                    }
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "WalletTransactionHistories")
            {
                // A null result from the website skips the whole branch body and reports success.
                // An empty list stores nothing and sends no email.
                var walletTransactionHistories = await App.Engine.WebsiteAccess.LoadWalletTransactionHistoryListNew();

                if (walletTransactionHistories != null)
                {
                    // The del string gathers one summary entry per stored transaction. It becomes
                    // the body of the support email after the loop.
                    string del = "";

                    foreach (var item in walletTransactionHistories)
                    {
                        // SyncFromServer is set on every row before it is stored, so each local
                        // copy carries the flag that it came from the server.
                        item.SyncFromServer = true;

                        await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                        // Each entry records the RowGuid and the change date formatted as
                        // yyyyMMdd.
                        del = del + "Succesfully updated / added: " + item.RowGuid.ToString() + " ( change date: " + item.LastChangeDate.ToString("yyyyMMdd") + ")";

                        App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.WalletTransactionHistoryId.ToString() + " (" + item.RowGuid + ")");
                    }
                    // After the rows are stored, companyDetails.LastChangedDateSalesDataHistory is
                    // stamped with the current time and the company row is upserted.
                    if (App.Engine.Database.companyDetails != null)
                    {
                        App.Engine.Database.companyDetails.LastChangedDateSalesDataHistory = DateTime.Now;
                        App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(App.Engine.Database.companyDetails);
                    }

                    // The support email goes out only when at least one transaction came back. The
                    // count is checked after the loop, on the same list that was stored.
                    if (walletTransactionHistories.Count > 0)
                    {
                        await App.Engine.Email.NewEmailToSupportTesting("Wallet Transaction(s) Check", del);
                    }
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "SalesDataHistory")
            {
                // Sales data history follows the same steps as wallet transactions: flag each row,
                // upsert it, stamp the company row and email a summary when the list is not empty.
                var salesDataHistories = await App.Engine.WebsiteAccess.LoadSalesDataHistoryListNew();

                if (salesDataHistories != null)
                {
                    string del = "";

                    foreach (var item in salesDataHistories)
                    {
                        item.SyncFromServer = true;

                        await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                        // Here each summary entry ends with a CRLF, so the email lists one sales
                        // record per line.
                        del = del + "Succesfully updated / added: " + item.SalesDataHistoryId + " (" + item.RowGuid + ")\r\n";

                        App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.SalesDataHistoryId.ToString() + " (" + item.RowGuid + ")");
                    }
                    if (App.Engine.Database.companyDetails != null)
                    {
                        App.Engine.Database.companyDetails.LastChangedDateSalesDataHistory = DateTime.Now;
                        App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(App.Engine.Database.companyDetails);
                    }

                    // No email is sent for an empty list, even though the company timestamp above
                    // was still updated.
                    if (salesDataHistories.Count > 0)
                    {
                        await App.Engine.Email.NewEmailToSupportTesting("Sales Data History(s) Check", del);
                    }
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "AttendanceHistory")
            {
                // Get attendance history data
                var attendanceHistories = await App.Engine.WebsiteAccess.LoadAttendanceHistoryListNew();

                // A null attendance history list skips the loop. Success is reported in either
                // case.
                if (attendanceHistories != null)
                {
                    foreach (var item in attendanceHistories)
                    {
                        // The SyncFromServer flag is set on each attendance history row before it
                        // is upserted, as in the sales branches.
                        item.SyncFromServer = true;

                        await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                        App.Engine.Logging("LiveSync", "Successfully saved AttendanceHistory with RowGuid: ", item.RowGuid.ToString());
                    }
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "CaliberType")
            {
                var caliberTypes = await App.Engine.WebsiteAccess.LoadCaliberTypesList();

                foreach (var item in caliberTypes)
                {
                    // Caliber types are flagged SyncFromServer before storing, and the log line
                    // includes both the id and the RowGuid.
                    item.SyncFromServer = true;

                    await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                    App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.CaliberTypeId.ToString() + " (" + item.RowGuid + ")");
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "WeaponTypes")
            {
                var weaponTypes = await App.Engine.WebsiteAccess.LoadWeaponTypesList();

                foreach (var item in weaponTypes)
                {
                    item.SyncFromServer = true;

                    await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                    App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.WeaponTypeId.ToString() + " (" + item.RowGuid + ")");
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "AttendanceStatusType")
            {
                // Attendance status types are upserted without the SyncFromServer flag.
                var attendanceStatusTypes = await App.Engine.WebsiteAccess.LoadAttendanceStatusTypeList();

                foreach (var item in attendanceStatusTypes)
                {
                    await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                    App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.AttendanceStatusTypeId.ToString() + " (" + item.RowGuid + ")");
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "MemberCategories")
            {
                // Member categories are upserted directly and logged by MemberCategoryId and
                // RowGuid.
                var memberCategories = await App.Engine.WebsiteAccess.LoadMemberCategoryList();

                foreach (var item in memberCategories)
                {
                    await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                    App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.MemberCategoryId.ToString() + " (" + item.RowGuid + ")");
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "UserRoles")
            {
                // LoadUserRoleList is called with true, and every returned role is upserted by its
                // key.
                var userRoles = await App.Engine.WebsiteAccess.LoadUserRoleList(true);

                foreach (var item in userRoles)
                {
                    await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                    App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.UserRoleId.ToString());
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "CanteenItems")
            {
                var canteenItems = await App.Engine.WebsiteAccess.LoadCanteenItemsList();

                foreach (var item in canteenItems)
                {
                    // Canteen items are saved through the Account layer. A non-true Status is
                    // logged with its ErrorCode and the loop continues.
                    var response = await App.Engine.Account.SaveCanteenItemToDatabase(item);

                    if (response.Status == false)
                    {
                        App.Engine.Logging("LiveSync", $"Failed to update ({response.ErrorCode}): ", item.RowGuid.ToString());
                    }
                    else
                    {
                        App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.RowGuid.ToString());
                    }
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "Wallet")
            {
                // Wallets are upserted directly, one per item, and each is logged by WalletId.
                var wallets = await App.Engine.WebsiteAccess.LoadWalletList();

                foreach (var item in wallets)
                {
                    await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                    App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.WalletId.ToString());
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "Introduction")
            {
                // This branch sends data outward. Each introduction loaded from the website is
                // reported back through Communication before the local row is touched.
                var introductions = await App.Engine.WebsiteAccess.LoadIntroductionList();

                if (introductions != null)
                {
                    foreach (var item in introductions)
                    {
                        // The call passes the introducee's club and member ids, the
                        // ClubMemberNumber read from local settings, and the MemberState of the
                        // currently selected member. It returns a status string.
                        string status1 = await App.Engine.Communication.SendToServerToIntroductionAdded(item.ClubIdIntroducee, item.MemberIdIntroducee, LocalStorage.LoadSetting("ClubMemberNumber"), App.Engine.Users.SelectedMember.MemberState);

                        // Only an exact "OK" marks the introduction as sent and saves it. Any
                        // other reply leaves the record unchanged, and the branch still reports
                        // success.
                        if (status1 == "OK")
                        {
                            // Mark record as transferred by setting DateFieldLastTransferMessageSended
                            item.DateFieldLastTransferMessageSended = DateTime.Now;
                            // Update the local database with the modified introduction record
                            await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                            // Log the received server change
                            App.Engine.Logging("LiveSync", "Introduction Sended: ", item.IntroductionId.ToString());
                        }
                    }
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "IntroducteeRegisters")
            {
                // Introductee registers are upserted as loaded. A null list skips the loop.
                var introducteeRegisters = await App.Engine.WebsiteAccess.LoadIntroducteeRegisterListNew();

                if (introducteeRegisters != null)
                {
                    foreach (var item in introducteeRegisters)
                    {
                        await App.Engine.Database.DatabaseConnection.InsertOrReplaceAsync(item);

                        App.Engine.Logging("LiveSync", "Succesfully updated / added: ", item.RowGuid.ToString());
                    }
                }

                IfSuccessfullTransfered("");
            }

            if (cs_request.Action == "DeleteMemberID")
            {

                try
                {
                    // Without a payload there is nothing to delete, but success is still reported.
                    if (cs_request.CompressedData != null)
                    {
                        // The payload is a JSON-encoded Guid, that is, a quoted Guid string, which
                        // names the member to remove.
                        Guid memberID = JsonConvert.DeserializeObject<Guid>(Encoding.UTF8.GetString(cs_request.CompressedData)); ;

                        // Every local ShooterDataModel row whose RowGuid matches is collected. The
                        // list is empty when the member is not stored locally.
                        List<ShooterDataModel>? shooterDataModels = await App.Engine.Database.DatabaseConnection.Table<ShooterDataModel>().Where(x => x.RowGuid == memberID).ToListAsync();

                        if (shooterDataModels != null)
                        {
                            foreach (var item in shooterDataModels)
                            {
                                // Each matching row is passed to Up.DeleteMemberAsync with true,
                                // one at a time and awaited in order.
                                await App.Engine.Up.DeleteMemberAsync(item, true);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A delete failure is written to the crash log and shown to the user. It is
                    // not reported as "Failed"; the success call below still runs.
                    App.Engine.Crash.WriteCrashLog(ex);

                    await App.Engine.Dialog.DisplayAlertAsync(AppResources.Error, ex.Message, AppResources.OK);
                }

                IfSuccessfullTransfered("");
            }
        }
        catch (Exception ex)
        {
            // Any exception that escapes a branch ends here and is recorded in the crash log
            // before the alert is shown.
            App.Engine.Crash.WriteCrashLog(ex);

            await App.Engine.Dialog.DisplayAlertAsync(AppResources.Error, ex.Message, AppResources.OK);

            // "Failed" is reported only from this catch, from the waiver storage catch, and from
            // the rethrow in the handout branch. Every other path reports an empty status.
            IfSuccessfullTransfered("Failed");
        }
    }
}
