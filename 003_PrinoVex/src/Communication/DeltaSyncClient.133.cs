/*
 * Pulls tables from a server into the local database one at a time, and reports progress and
 * errors through callbacks supplied by the caller. SyncAllTablesFromServer first retries a
 * pre-sync server access call with growing waits. Only if IsDeviceTheSameAsLastSync holds does it
 * run a fixed chain of per-table fetchers, each returning null on success or an exception message,
 * and the chain stops at the first message. Most fetchers follow one pattern: read a local
 * last-updated stamp, ask SyncManager whether the server holds newer rows, fetch them, and hand
 * them with that stamp to a database manager singleton. GetSyncStatus and CheckForUpdate reuse the
 * same version and connection checks to report state without fetching any tables.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;
using Common.Logging;
using PrinoVex.Database.Managers;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Communication.Models;
using Mollie.Api.Models.Payment;
using Plugin.Maui.Biometric;
using Setting = PrinoVex.Database.Models.Setting;
using Syncfusion.Maui.Core;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Declares no fields of its own. Each method looks up SyncManager.Instance and the manager
    /// singletons when it runs, so nothing fetched is kept on the client between calls.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    
    {
        /// <summary>
        /// Returns a non-null string only when pre-sync server access never succeeds. Every other
        /// outcome, including a failed table, returns null and is reported through the callbacks
        /// instead, so callers must watch errorCallback rather than the return value.
        /// progressCallback receives the state, a fixed 0, the upper bound max_progress-1 and the
        /// current step. errorCallback receives a table label and a message.
        /// </summary>
        public async Task<string?> SyncAllTablesFromServer(Action<SyncResult, int, int, int>? progressCallback, Action<string, string>? errorCallback)
        {
        	SyncResult result = SyncResult.Success;
            // The upper bound given to callbacks is this sum minus one. For example, 30 tables
            // plus 1 pre-sync table gives max_progress 31, and callbacks see 30. The cast to
            // ushort wraps any sum above 65535.
            ushort max_progress = (ushort)(Constants.AllTableCount + Constants.PreSyncTableCount);
            // Incremented only once, at the first progress report, so every step value passed to a
            // callback in this method is either 0 or 1.
            int count_progress = 0;
            // Never assigned in this method, so both error paths pass "-" as the table label.
            string? lastTable = null;
            
            // Catches what is thrown outside the per-table fetchers, which trap their own
            // exceptions. This covers PreSyncAccess, the device check, the update check and the
            // callbacks themselves.
            try
            {
            	///////////////////////////////////////////////////////////////
            	// Pre-sync table to get the current server time stamp 
                int failed_attempts = 1;
            	
        		// count_progress becomes 1 here, so the caller sees step 1 before any network call
        		// is made.
        		progressCallback?.Invoke(SyncResult.Processing, 0, max_progress-1, ++count_progress);
        		
        		var syncManager = SyncManager.Instance;
                // Because && short-circuits, PreSyncAccess is called only while failed_attempts is
                // below MaxFailedAttempts. With MaxFailedAttempts = 4 it is called at most three
                // times, at failed_attempts 1, 2 and 3. A 30 s wait follows the second failure and
                // a 45 s wait follows the third, and no call comes after that last wait. If
                // MaxFailedAttempts is 1 or less, no call is made at all and control goes straight
                // to the failure branch.
                while (failed_attempts<syncManager.MaxFailedAttempts && !await syncManager.PreSyncAccess())
                {
            		// No wait follows the first failure. Each later failure waits failed_attempts
            		// × 15 seconds, so the pause grows by 15 s per round.
            		if (failed_attempts>1)
                    {
                        // Add exponential wait time between attempts
                        result = SyncResult.WaitProcessing;
                        // While waiting, the reported step drops to count_progress-1, which is 0.
                        progressCallback?.Invoke(SyncResult.WaitProcessing, 0, max_progress-1, count_progress-1);
                        await Task.Delay(TimeSpan.FromSeconds(failed_attempts*15));
                    }
                    failed_attempts++;	 
                }
                // Hitting the limit is the only way the loop ends without a successful
                // PreSyncAccess, so this test alone separates success from exhaustion. A success
                // on the last allowed call leaves failed_attempts one below the limit.
                if (failed_attempts>=syncManager.MaxFailedAttempts)
                {
                    result = SyncResult.Failed;
                    // Failure is reported as step 0. The method then returns its only non-null
                    // result and skips every table.
                    progressCallback?.Invoke(SyncResult.Failed, 0, max_progress-1, count_progress-1);
                    // Avsluta appen
                    return "Kan inte hämta servertid";
                }
                else 
                {
                	result = SyncResult.Processing;
                    // Returns to Processing at step 1 once server access has succeeded.
                    progressCallback?.Invoke(SyncResult.Processing, 0, max_progress-1, count_progress);
                }
            	///////////////////////////////////////////////////////////////
            	string? err_msg = null;
            	
                // If the device check fails, nothing below it runs and err_msg stays null. The
                // method then still reports Success, so a device mismatch ends in a success report
                // with no tables fetched.
                if (await IsDeviceTheSameAsLastSync())
            	{
					
					// Controll if the app want to retrive new app version
					if (userSettings.bUpdateApp)
						await CheckIfAppIsUpdated();
					
					// err_msg is still null here, so GetMemberStatuses always runs. From this
					// point each fetcher runs only while every earlier one returned null. The
					// first fetcher to return a message stops the chain, and its message is the
					// one handed to errorCallback.
					if (err_msg == null)
						err_msg = await GetMemberStatuses();
					// GetMembersChangedDate, GetMembers and GetIsNewerRecordResponse all send a
					// UserRoleFilterRecord with FromClient set to All when asking whether newer
					// data exists.
					if (err_msg == null)
						err_msg = await GetMembersChangedDate();
					if (err_msg == null)
						err_msg = await GetMembers();
					if (err_msg == null)
						err_msg = await GetIsNewerRecordResponse();
                    // Caliber, caliber type, ammunition category and ammunition follow in this
                    // order. Moving a call changes which tables are skipped when an earlier one
                    // fails.
                    if (err_msg == null)  
                        err_msg = await GetCaliber();
                    if (err_msg == null) 
                        err_msg = await GetCaliberType();
                    if (err_msg == null) 
                        err_msg = await GetAmmunitionCategory();
					if (err_msg == null)
						err_msg = await GetAmmunition();
                    // Wallet transactions and sales data are each saved as one list; attendance
                    // history is saved row by row.
                    if (err_msg == null) 
                        err_msg = await GetWalletTransactionHistory();
                    if (err_msg == null) 
                        err_msg = await GetSalesDataHistory();
                    if (err_msg == null) 
                        err_msg = await GetAttendanceHistory();
                    
                    // Attendance rows come first, then the status types, which
                    // GetAttendanceStatusType routes by TypeId.
                    if (err_msg == null)
						err_msg = await GetAttendance();
					if (err_msg == null)
						err_msg = await GetAttendanceStatusType();
					if (err_msg == null)
						err_msg = await GetMemberCategory();        
					if (err_msg == null)
						err_msg = await GetTarget();
					if (err_msg == null)
						err_msg = await GetUserRole();
                    // Weapon categories and weapon types are fetched before GetWeapons further
                    // down the chain.
                    if (err_msg == null)
                        err_msg = await GetWeaponCategory();
                    if (err_msg == null)
                        err_msg = await GetWeaponTypes();

					if (err_msg == null)
						err_msg = await GetUserTagTypes();
					if (err_msg == null)
						err_msg = await GetUserTag();

					// GetWeapons and GetWeaponsHandoutHistory both call CheckIntegrity on their
					// managers whenever they save no rows.
					if (err_msg == null)
						err_msg = await GetWeapons();

                    if (err_msg == null)
                        err_msg = await GetCanteenItems();
                    
                    if (err_msg == null)
                   		err_msg = await GetWeaponsHandoutHistory();

					// Introducee register rows are saved one at a time through TrainingManager.
					if (err_msg == null)
						err_msg = await GetIntroduceeRegister();

					// The three Sytarex tables are fetched in this order: types, then cards, then
					// results.
					if (err_msg == null)
						err_msg = await GetSytarexTypes();
					if (err_msg == null)
						err_msg = await GetSytarexCards();
					if (err_msg == null)
						err_msg = await GetSytarexResults();
					////////////////////////////////////////
					// Special tables
					if (err_msg == null)
						err_msg = await GetReports();

					// GetUserSettings stores its stamp under LAST_APP_STARTED_TIMESTAMP on every
					// run. GetSetting does so only when a LAST_APP_STARTED_DATETIME setting is
					// present.
					if (err_msg == null)
						err_msg = await GetSetting();
					if (err_msg == null)
						err_msg = await GetUserSettings();
            	}
            	// Reached both after the full chain and after the device check skipped it. Success
            	// is reported as step count_progress-1, which is 0.
            	if (err_msg == null)
                {
                	result = SyncResult.Success;
                    progressCallback?.Invoke(SyncResult.Success, 0, max_progress-1, count_progress-1);
                }
                else
                {
                	result = SyncResult.Error;
                    // Only the first failing table's message arrives here. The label is "-"
                    // because lastTable stays null.
                    errorCallback?.Invoke(lastTable??"-", err_msg);
                }
            }
            catch (Exception e)
            {
            	result = SyncResult.Error;
                // The exception text is passed on unchanged. No retry follows, and the method
                // still returns null.
                errorCallback?.Invoke(lastTable??"-", e.Message);
            }

            // Null on success and on error alike; the callbacks carry the outcome.
            return null;
        }
        
        /// <summary>
        /// Returns UpToDate only when the server lists a version string equal to the running app's
        /// version. Every other case, including an empty list, yields Error.
        /// </summary>
        public async Task<ClientUpdateStatus> CheckForUpdate()
        {
            return await GetApplicationVersionMatch();
        }
        
        /// <summary>
        /// Fills three flags one after another. ApplicationInSync comes from the version match.
        /// ConnectionToServerOk comes from a single PreSyncAccess call, with none of the retries
        /// used during a full sync. RestTableSynced depends on the checks below.
        /// </summary>
        public async Task<ClientSyncStatus> GetSyncStatus(string deviceName, string deviceOwner, DateTime? lastSync, LoginToken login_token)
        {
            ClientSyncStatus syncStatus = new ClientSyncStatus();

            // Computed before, and independently of, the connection check, so a version mismatch
            // does not stop the other two flags from being filled.
            syncStatus.ApplicationInSync = (await GetApplicationVersionMatch()) == ClientUpdateStatus.UpToDate;
          
            var syncManager = SyncManager.Instance;
            syncStatus.ConnectionToServerOk = await syncManager.PreSyncAccess();
            // Starts false, so when the connection fails the table flag stays unset without any
            // further calls.
            syncStatus.RestTableSynced = false;
            if (syncStatus.ConnectionToServerOk)
            {
            	// Both the device check and the login lookup run before either result is tested,
            	// so both calls are made even when the first one already fails.
            	var sync_ok = await IsDeviceTheSameAsLastSync();
        		// Kolla även att inloggningen fortfarande äg giltig 
                // detta omfattar även en grundläggande tabell kontroll
        		OnlineLoginResult loginResult = await syncManager.GetLoginResult(login_token);
                // The table flag is set only when the device matches the last sync and the login
                // token still yields LoginResultEnum.Ok.
                if (sync_ok && 
                    (loginResult.LoginResultEnum == LoginResultEnum.Ok))
        		{
        			syncStatus.RestTableSynced = true;
        		}
            }
            
            // syncStatus is already complete, so wrapping it in Task.FromResult and awaiting it
            // just hands it back.
            return await Task.FromResult<ClientSyncStatus>(syncStatus);
        }

        #region Private 

        /// <summary>
        /// Compares each listed version with Utils.GetApplicationVersion() by string equality. The
        /// loop does not stop at a match, but later matches only set the same value again.
        /// </summary>
        private async Task<ClientUpdateStatus> GetApplicationVersionMatch()
        {
            // Error is the default and is kept when the list is empty or no entry matches.
            ClientUpdateStatus updateStatus = ClientUpdateStatus.Error;
            var syncManager = SyncManager.Instance;

            var list = await syncManager.GetApplicationVersion();

            // Exact string comparison, so two version strings that differ in any character count
            // as a mismatch.
            for (int i = 0; i < list.Count; i++)
            {
                ApplicationVersion applicationVersion = list[i];

                if (applicationVersion.Version == Utils.GetApplicationVersion())
                {
                    updateStatus = ClientUpdateStatus.UpToDate;
                }
            }
            return updateStatus;
        }
        
        /// <summary>
        /// Finds the highest version the server lists, comparing them through
        /// Utils.ApplicationVersionToInt. If that version is above the running one, it picks the
        /// first of its files for which UpdateHelper.PlatformMatch returns true. The chosen file is
        /// held in new_version_required.
        /// </summary>
        private async Task CheckIfAppIsUpdated()
        {
            var syncManager = SyncManager.Instance;

            var list = await syncManager.GetApplicationVersion();
            ApplicationVersionFile? new_version_required = null;
            // Remains this default-constructed instance when no listed version converts to a value
            // above 0.
            ApplicationVersion new_application_version = new ApplicationVersion();
            int new_application_version_int = 0;
            // The running version as an integer; the chosen server version must exceed it to count
            // as newer.
            int current_application_version_int = Utils.ApplicationVersionToInt(Utils.GetApplicationVersion());
        	// Get the new application version
            for (int i = 0; i < list.Count; i++)
        	{
        		ApplicationVersion applicationVersion = list[i];
        		int new_version = Utils.ApplicationVersionToInt(applicationVersion.Version);
        		// Strict > keeps the first of several equal maxima. For example, entries
        		// converting to 120, 135 and 135 select the first 135 entry, and with the running
        		// version at 125 that entry counts as newer.
        		if (new_version>new_application_version_int)
        		{
        			new_application_version_int = new_version;
        			new_application_version = applicationVersion;
        		}
        	}
        	// Is the new version newer than the current one ?
        	if (new_application_version_int > current_application_version_int)
        	{
                // Is the need for update Required
        		for (int i = 0; new_version_required==null && i < new_application_version.ApplicationVersionFiles.Count; i++)
                {
                    ApplicationVersionFile application_version_file = new_application_version.ApplicationVersionFiles[i];

                    // The loop condition checks new_version_required, so scanning stops at the
                    // first file PlatformMatch accepts; later matching files for the same version
                    // are ignored.
                    if (UpdateHelper.PlatformMatch(application_version_file.Platform))                    
                    {
                        // When update is required this file will be non-null
                        new_version_required = application_version_file;
                    }
                }

        	}
        }
        
        // ---------------------------
        //         MemberStatuses
        // ---------------------------
        private async Task<string?> GetMemberStatuses()
        {
            // Template for most fetchers below: read the local stamp, ask the server whether it
            // holds newer rows, fetch them, and store them with that stamp. Returns null on
            // success or when nothing is newer, and returns the exception message on any failure,
            // which ends the chain in SyncAllTablesFromServer.
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                // BusyScope is disposed when this block ends, including when an exception leaves
                // it.
                using (new BusyScope(this))
                {
                    lastUpdated = await syncManager.GetMemberStatusesLastUpdated();

                    // A null answer fails the test below just as false does, so nothing is
                    // fetched.
                    bool? isNewer = await syncManager.IsNewerMemberStatuses(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var table_lsit = await syncManager.GetMemberStatuses();
                        // Rows are stored only when the list is non-empty and a local stamp
                        // exists, so with a null stamp the fetched rows are not written. A null
                        // list throws at Count, and the catch turns that into the returned
                        // message.
                        if (table_lsit.Count > 0 && lastUpdated != null)
                        {
                            bool result = await MemberStatusManager.Instance.SaveMemberStatusAsync(table_lsit, lastUpdated);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The message is both logged and returned, which lets the caller skip the
                // remaining tables.
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }            

            return null;        
       	}

        // ----------------------------
        //         MemberCategory
        //------------------------------
        private async Task<string?> GetMemberCategory()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    // Same pattern as GetMemberStatuses, with the list stored through
                    // MemberCategoriesManager.
                    lastUpdated = await syncManager.GetMemberCategoryLastUpdated();

                    bool? isNewer = await syncManager.IsNewerMemberCategory(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var table_lsit = await syncManager.GetMemberCategory();
                        // Same save rule: non-empty list and non-null stamp.
                        if (table_lsit.Count > 0 && lastUpdated != null)
                        {
                            bool result = await MemberCategoriesManager.Instance.SaveMemberCategoryAsync(table_lsit, lastUpdated);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }            

            return null;        
       	}


        // ----------------------------
        //         AttendanceStatusType
        //------------------------------

        private async Task<string?> GetAttendanceStatusType()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;
            try
            {
                using (new BusyScope(this))
                {
                    // The stamp read here is used only for the newer-check and the save condition;
                    // this method does not pass it on to either manager.
                    lastUpdated = await syncManager.GetAttendanceStatusTypeLastUpdated();

                    bool? isNewer = await syncManager.IsNewerAttendanceStatusType(lastUpdated);

                    // Unlike the other fetchers, a null answer is treated as newer here, so an
                    // undetermined state still fetches the status types.
                    if (isNewer == null || (bool)isNewer)
                    {
                        var table_lsit = await syncManager.GetAttendanceStatusType();
                        if (table_lsit.Count > 0 && lastUpdated != null)
                        {
                            if (table_lsit.Count > 0 && lastUpdated != null)
                            {
                                // Each status type is saved on its own, with no stamp passed, and
                                // is routed by TypeId.
                                foreach (var item in table_lsit)
                                {
                                    // TypeIds 1 to 5 are saved through TrainingManager, and any
                                    // other id through AttendanceManager. For example, an item
                                    // with TypeId 3 goes to TrainingManager, while one with TypeId
                                    // 7 goes to AttendanceManager.
                                    switch (item.TypeId)
                                    {
                                        case 4: // Delta class
                                        case 2: // Late
                                        case 1: // Approved
                                        case 5: // Present
                                        case 3: // Waiting list
                                            await TrainingManager.Instance.SaveAttendanceStatusType(item);
                                            break;
                                        // Any TypeId outside 1 to 5 is stored by
                                        // AttendanceManager.
                                        default:
                                            // Save in db 
                                            await AttendanceManager.Instance.SaveAttendanceStatusType(item);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }            

            return null;        
       	}
        
        // -----------------------------------
        //          GetMembersChangedDate
        // -----------------------------------
        private async Task<string?> GetMembersChangedDate()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;
            List<MemberChangedDateResponse>?TableList;
            try
            {
                using (new BusyScope(this))
                {
                    lastUpdated = await syncManager.GetMembersChangedDateLastUpdated();

                    // Only FromClient is set on the filter, to All, before it is sent with the
                    // local stamp.
                    var user_role_filter = new UserRoleFilterRecord();
                    user_role_filter.FromClient = (int)Communication.Models.UserRoleFilterFromClient.All;

                    bool? isNewer = await syncManager.IsNewerMembersChangedDate(user_role_filter, lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    { 
                        TableList = await syncManager.GetMembersChangedDateResponse();
                        // Prints the current time and the local stamp before the save; the
                        // matching line after the save prints the time again.
                        Console.WriteLine(" * GetMembersChangedDate:" + System.DateTime.Now.ToString() + " lastUpdated:" + lastUpdated.ToString());

                        if (TableList.Count > 0 && lastUpdated != null)
                        {
                            // The whole list is handed to the manager together with the stamp, and
                            // the list is cleared afterwards.
                            bool result = await MembersChangedDateResponseManager.Instance.SaveMembersChangedDateResponseAsync(TableList, lastUpdated);
                            TableList.Clear();
                        }
                        Console.WriteLine(" * GetMembersChangedDateResponse2:" + System.DateTime.Now.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }

            return null;
        }

        // ---------------------------------
        //             GetAttendance
        //----------------------------------
        
        
        private async Task<string?> GetAttendance()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;
            List<Attendance>?TableList;
            try
            {
                using (new BusyScope(this))
                {
                    // Attendance uses its own stamp and newer-check, with no filter.
                    lastUpdated = await syncManager.GetAttendanceLastUpdated();

                    bool? isNewer = await syncManager.IsNewerAttendance(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    { 
                        TableList = await syncManager.GetAttendance();
                        if (TableList.Count > 0 && lastUpdated != null)
                        {
                            // Rows are saved one at a time. If one save throws, the remaining rows
                            // are not handed to SaveAttendance, and the message ends the chain.
                            foreach (var poAttendance in TableList)
                            {
                                await AttendanceManager.Instance.SaveAttendance(poAttendance);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }            

            return null;
        }
        
        
        // ----------------------------
        //       GetIsNewerRecord
        //------------------------------
        private async Task<string?> GetIsNewerRecordResponse()
        {
            List<IsNewerRecordResponse>?TableList;
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    lastUpdated = await syncManager.GetIsNewerRecordResponseLastUpdated();

                    var user_role_filter = new UserRoleFilterRecord();
                    user_role_filter.FromClient = (int)UserRoleFilterFromClient.All;

                    // Same filter and console tracing as GetMembersChangedDate; storage goes
                    // through IsNewerRecordResponseManager.
                    bool? isNewer = await syncManager.IsNewerRecordResponse(user_role_filter, lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        TableList = await syncManager.GetIsNewerRecordResponse();
                        Console.WriteLine(" * GetIsNewerRecordResponse:" + System.DateTime.Now.ToString() + " lastUpdated:" + lastUpdated.ToString());

                        if (TableList.Count > 0 && lastUpdated != null)
                        {
                            // The list is stored only when non-empty and the stamp is non-null.
                            bool result = await IsNewerRecordResponseManager.Instance.SaveIsNewerRecordResponseAsync(TableList, lastUpdated);
                        }
                        Console.WriteLine(" * GetIsNewerRecordResponse2:" + System.DateTime.Now.ToString());
                    }
                } 
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }

            return null;
        }
        
        // ------------------------
        //        GetMembers
        //--------------------------
        private async Task<string?> GetMembers()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    lastUpdated = await syncManager.GetMembersLastUpdated();

                    var user_role_filter = new UserRoleFilterRecord();
                    user_role_filter.FromClient = (int)UserRoleFilterFromClient.All;

                    // The member newer-check is sent with the same All filter used for changed
                    // dates and newer-record responses.
                    bool? isNewer = await syncManager.IsNewerMembers(user_role_filter, lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var table_lsit = await syncManager.GetMembers();
                        if (table_lsit.Count > 0 && lastUpdated != null)
                        {
                            // MemberManager receives the list with the stamp; the list is cleared
                            // after the call returns.
                            bool result = await MemberManager.Instance.SaveMemberAsync(table_lsit, lastUpdated);
                            table_lsit.Clear();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }

            return null;
        }

        // ----------------------------
        //         Caliber
        //------------------------------
        private async Task<string?> GetCaliber()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    // Caliber follows the common pattern without a filter.
                    lastUpdated = await syncManager.GetCaliberLastUpdated();

                    bool? isNewer = await syncManager.IsNewerCaliber(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var TableList = await syncManager.GetCaliber();
                        if (TableList.Count > 0 && lastUpdated != null)
                        {
                            bool result = await CaliberManager.Instance.SaveCaliberAsync(TableList, lastUpdated);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }            

            return null;        
       	}
        
        // ----------------------------
        //         CaliberTypes
        //------------------------------
        private async Task<string?> GetCaliberType()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    // Caliber types are stored through CaliberTypesManager under the same save
                    // rule.
                    lastUpdated = await syncManager.GetCaliberTypeLastUpdated();

                    bool? isNewer = await syncManager.IsNewerCaliberType(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var TableList = await syncManager.GetCaliberType();
                        if (TableList.Count > 0 && lastUpdated != null)
                        {
                            bool result = await CaliberTypesManager.Instance.SaveCaliberTypesAsync(TableList, lastUpdated);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }            

            return null;        
       	}
        
        // ----------------------------
        //         AmmunitionCategory
        //------------------------------
        private async Task<string?> GetAmmunitionCategory()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    // Ammunition categories are stored through AmmunitionCategoriesManager under
                    // the same save rule.
                    lastUpdated = await syncManager.GetAmmunitionCategoryLastUpdated();

                    bool? isNewer = await syncManager.IsNewerAmmunitionCategory(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var TableList = await syncManager.GetAmmunitionCategory();
                        if (TableList.Count > 0 && lastUpdated != null)
                        {
                            bool result = await AmmunitionCategoriesManager.Instance.SaveAmmunitionCategoriesAsync(TableList, lastUpdated);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }            

            return null;        
       	}

        // ------------------------------
        //        GetAmmunition
        //-------------------------------
        private async Task<string?> GetAmmunition()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    lastUpdated = await syncManager.GetAmmunitionLastUpdated();

                    bool? isNewer = await syncManager.IsNewerAmmunition(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        // Ammunition rows are saved as one list and the list is then cleared.
                        var table_lsit = await syncManager.GetAmmunition();
                        if (table_lsit.Count > 0 && lastUpdated != null)
                        {
                            bool result = await AmmunitionManager.Instance.SaveAmmunitionAsync(table_lsit, lastUpdated);
                            table_lsit.Clear();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }

            return null;
        }
        
        // ----------------------------
        //        WalletTransactionHistory
        //------------------------------
        private async Task<string?> GetWalletTransactionHistory()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    lastUpdated = await syncManager.GetWalletTransactionHistoryLastUpdated();

                    // Wallet transaction history uses its own stamp and is saved as one list.
                    bool? isNewer = await syncManager.IsNewerWalletTransactionHistory(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var TableList = await syncManager.GetWalletTransactionHistory();
                        if (TableList.Count > 0 && lastUpdated != null)
                        {
                            bool result = await WalletTransactionHistoryManager.Instance.SaveWalletTransactionHistoryAsync(TableList, lastUpdated);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }            

            return null;        
       	}
	
	    /// <summary>
	    /// Same pattern for sales data history, stored as one list through SalesDataHistoryManager.
	    /// </summary>
	    private async Task<string?> GetSalesDataHistory()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    lastUpdated = await syncManager.GetSalesDataHistoryLastUpdated();

                    bool? isNewer = await syncManager.IsNewerSalesDataHistory(lastUpdated);

                    // Unlike the history table below, the list is saved in a single manager call.
                    if (isNewer != null && (bool)isNewer)
                    {
                        var table_list = await syncManager.GetSalesDataHistory();
                        if (table_list.Count > 0 && lastUpdated != null)
                        {
                            bool result = await SalesDataHistoryManager.Instance.SaveSalesDataHistoryAsync(table_list, lastUpdated);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }

            return null;
        }

        /// <summary>
        /// Attendance history is fetched like the others, but its rows are saved one by one without
        /// passing the stamp.
        /// </summary>
        private async Task<string?> GetAttendanceHistory()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    lastUpdated = await syncManager.GetAttendanceHistoryLastUpdated();

                    bool? isNewer = await syncManager.IsNewerAttendanceHistory(lastUpdated);

                    if (isNewer != null && (bool)isNewer)
                    {
                        var table_lsit = await syncManager.GetAttendanceHistory();
                        if (table_lsit.Count > 0 && lastUpdated != null)
                        {
                            // A throw on any row leaves the later rows unsaved and returns the
                            // message.
                            foreach (var poAttendanceHistory in table_lsit)
                            {
                                await AttendanceHistoryManager.Instance.SaveAttendanceHistory(poAttendanceHistory);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }

            return null;
        }
        
        // ----------------------------
        //        WeaponCategory
        //------------------------------
        private async Task<string?> GetWeaponCategory()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    lastUpdated = await syncManager.GetWeaponCategoryLastUpdated();

                    // Weapon categories follow the common pattern.
                    bool? isNewer = await syncManager.IsNewerWeaponCategory(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var table_list = await syncManager.GetWeaponCategory();
                        if (table_list.Count > 0 && lastUpdated != null)
                        {
                            var result = await WeaponCategoryManager.Instance.SaveWeaponCategoryAsync(table_list, lastUpdated);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }            

            return null;        
       	}
	
	
        // ----------------------------
        //         WeaponTypes
        //------------------------------
        private async Task<string?> GetWeaponTypes()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    // Weapon types follow the common pattern.
                    lastUpdated = await syncManager.GetWeaponTypesLastUpdated();

                    bool? isNewer = await syncManager.IsNewerWeaponTypes(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var TableList = await syncManager.GetWeaponTypes();
                        if (TableList.Count > 0 && lastUpdated != null)
                        {
                            var result = await WeaponTypesManager.Instance.SaveWeaponTypesAsync(TableList, lastUpdated);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }            

            return null;        
       	}


        // ----------------------------
        //         Target
        //------------------------------
        private async Task<string?> GetTarget()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    lastUpdated = await syncManager.GetTargetLastUpdated();

                    // Targets follow the common pattern; the list is cleared after saving.
                    bool? isNewer = await syncManager.IsNewerTarget(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var table_lsit = await syncManager.GetTarget();
                        if (table_lsit.Count > 0 && lastUpdated != null)
                        {
                            bool result = await TargetManager.Instance.SaveTargetAsync(table_lsit, lastUpdated);
                            table_lsit.Clear();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }

            return null;
        }

        // ----------------------------
        //         UserRole
        //------------------------------
        private async Task<string?> GetUserRole()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    lastUpdated = await syncManager.GetUserRoleLastUpdated();

                    // User roles are stored through UserRolesManager.
                    bool? isNewer = await syncManager.IsNewerUserRole(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var TableList = await syncManager.GetUserRole();
                        if (TableList.Count > 0 && lastUpdated != null)
                        {
                            bool result = await UserRolesManager.Instance.SaveUserRoleAsync(TableList, lastUpdated);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }            

            return null;        
       	}

   
        // --------------------------- 
        //      GetUserTagTypes
        // --------------------------
        private async Task<string?> GetUserTagTypes()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))  
                {
                    lastUpdated = await syncManager.GetUserTagTypesLastUpdated();

                    // User tag types are fetched before user tags in the chain.
                    bool? isNewer = await syncManager.IsNewerUserTagTypes(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var table_list = await syncManager.GetUserTagTypes();
                        if (table_list.Count > 0 && lastUpdated != null)
                        {
                            bool result = await UserTagTypesManager.Instance.SaveUserTagTypesAsync(table_list, lastUpdated);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }

            return null;        
       	}

        // --------------------------- 
        //      GetUserTag
        // --------------------------
        private async Task<string?> GetUserTag()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))  
                {
                    lastUpdated = await syncManager.GetUserTagLastUpdated();

                    bool? isNewer = await syncManager.IsNewerUserTag(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        // The rows are fetched with GetUserTag_Received and stored through
                        // UserTagsManager.
                        var table_list = await syncManager.GetUserTag_Received();
                        if (table_list.Count > 0 && lastUpdated != null)
                        {
                            bool result = await UserTagsManager.Instance.SaveUserTagAsync(table_list, lastUpdated);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }

            return null;        
       	}

        // ------------------------------
        //        GetWeapons
        //------------------------------
        private async Task<string?> GetWeapons()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    lastUpdated = await syncManager.GetWeaponsLastUpdated();

                    // From here, CheckIntegrity runs on both paths that save nothing.
                    bool? isNewer = await syncManager.IsNewerWeapons(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var TableList = await syncManager.GetWeapons();
                        // After a successful save, CheckIntegrity is not called. It runs instead
                        // when the fetched list is empty or the stamp is null, and when the server
                        // reports nothing newer.
                        if (TableList.Count > 0 && lastUpdated != null)
                        {
                            var result = await WeaponsManager.Instance.SaveWeaponAsync(TableList, lastUpdated);
                            TableList.Clear();
                        }
                        else
                        {
                            WeaponsManager.Instance.CheckIntegrity();
                        }
                    }
                    else
                    {
                        // Reached when the newer-check returns null or false.
                        WeaponsManager.Instance.CheckIntegrity();
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }

            return null;
        }
        
        
        // ------------------------------
        //        GetCanteen
        //------------------------------
        private async Task<string?> GetCanteenItems()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    lastUpdated = await syncManager.GetCanteenItemsLastUpdated();

                    bool? isNewer = await syncManager.IsNewerCanteenItems(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var TableList = await syncManager.GetCanteenItems();
                        if (TableList.Count > 0 && lastUpdated != null)
                        {
                            bool result = await CanteenItemsManager.Instance.SaveCanteenItemsAsync(TableList, lastUpdated);
                            TableList.Clear();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }

            return null;
        }
        
        // ------------------------------
        //        GetWeaponsHandoutHistory
        //------------------------------
        private async Task<string?> GetWeaponsHandoutHistory()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    lastUpdated = await syncManager.GetWeaponsHandoutHistoryLastUpdated();

                    // The newer-check is IsNewerWeaponHandoutHistory, named differently from the
                    // stamp getter.
                    bool? isNewer = await syncManager.IsNewerWeaponHandoutHistory(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var TableList = await syncManager.GetWeaponsHandoutHistory();
                        // Same branching as GetWeapons: save and clear, or else CheckIntegrity on
                        // every non-saving path.
                        if (TableList.Count > 0 && lastUpdated != null)
                        {
                            var result = await WeaponsHandoutHistoryManager.Instance.SaveWeaponsHandoutHistoryAsync(TableList, lastUpdated);
                            TableList.Clear();
                        }
                        else
                        {
                            WeaponsHandoutHistoryManager.Instance.CheckIntegrity();
                        }
                    }
                    else
                    {
                        WeaponsHandoutHistoryManager.Instance.CheckIntegrity();
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }

            return null;
        }
        
        // ------------------------------
        //         IntroduceeRegister
        //-------------------------------
        private async Task<string?> GetIntroduceeRegister()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    lastUpdated = await syncManager.GetIntroduceeRegisterLastUpdated();

                    // The introducee-register stamp is checked with
                    // IsNewerTrainingWiithNewUserFilter.
                    bool? isNewer = await syncManager.IsNewerTrainingWiithNewUserFilter(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var TableList = await syncManager.GetIntroduceeRegister();
                        if (TableList.Count > 0 && lastUpdated != null)
                        {
                            // Update local DB table
                            foreach (var introduceeRegister in TableList)
                            {
                                // Each row is saved through TrainingManager without the stamp.
                                await TrainingManager.Instance.SaveIntroduceeRegister(introduceeRegister);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }

            return null;
        }

        // ---------------------------
        //        GetSytarexTypes
        // ---------------------------

        private async Task<string?> GetSytarexTypes()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    lastUpdated = await syncManager.GetSytarexTypesLastUpdated();

                    // Sytarex types follow the common pattern.
                    bool? isNewer = await syncManager.IsNewerSytarexTypes(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var TableList = await syncManager.GetSytarexTypes();
                        if (TableList.Count > 0 && lastUpdated != null)
                        {
                            bool result = await SytarexTypesManager.Instance.SaveSytarexTypesAsync(TableList, lastUpdated);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }

            return null;
        }

        // ---------------------------
        //        GetSytarexCards
        // ---------------------------
        private async Task<string?> GetSytarexCards()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    lastUpdated = await syncManager.GetSytarexCardsLastUpdated();

                    // Sytarex cards follow the common pattern.
                    bool? isNewer = await syncManager.IsNewerSytarexCards(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var TableList = await syncManager.GetSytarexCards();
                        if (TableList.Count > 0 && lastUpdated != null)
                        {
                            bool result = await SytarexCardsManager.Instance.SaveSytarexCardsAsync(TableList, lastUpdated);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }

            return null;
        }

        // ---------------------------
        //        GetSytarexResults
        // ---------------------------
        private async Task<string?> GetSytarexResults()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    lastUpdated = await syncManager.GetSytarexResultsLastUpdated();

                    // Sytarex results follow the common pattern.
                    bool? isNewer = await syncManager.IsNewerSytarexResults(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var TableList = await syncManager.GetSytarexResults();
                        if (TableList.Count > 0 && lastUpdated != null)
                        {
                            bool result = await SytarexResultsManager.Instance.SaveSytarexResultsAsync(TableList, lastUpdated);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }

            return null;
        }


        // ---------------------------
        //        GetReports
        // ---------------------------
        private async Task<string?> GetReports()
        {
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    // The stamp for cached objects serves both the newer-check and the start of
                    // the fetch window.
                    lastUpdated = await syncManager.GetCachedObjectsLastUpdated();

                    // CachedObjects carries FromClient set to All for the newer-check.
                    var cached_objects = new CachedObjects();
                    cached_objects.FromClient = (int)UserRoleFilterFromClient.All;

                    bool? isNewer = await syncManager.IsNewerCachedObjects(cached_objects, lastUpdated);

                    if (isNewer != null && (bool)isNewer)
                    {
                        // Handle incremental updates - only fetch the delta
                        var i =(int)UserRoleFilterFromClient.All;
                        {
                            // Uses the stored stamp when present, and otherwise 24 hours before
                            // the current local time. Both branches give that same rule, so
                            // recordsSince always has a value.
                            var recordsSince = lastUpdated != null ? lastUpdated ?? DateTime.Now.AddDays(-1) : DateTime.Now.AddDays(-1);
                            // Both tests already hold at this point, so the fetch always runs.
                            if (recordsSince != null && (bool)isNewer)
                            {
                                // The filter sends UserId and UserRoleId as 0 and FromClient as
                                // All, and recordsSince appears both in the filter and as the
                                // second argument.
                                var cachedObjectResponse = await syncManager.GetCachedObjects(
                                    new UserRoleFilterRecord() { UserId = 0, UserRoleId = 0, FromClient = i, RecordsSince = recordsSince },
                                    recordsSince);

                                // A null response stores nothing. Unlike the list-based fetchers,
                                // a missing local stamp does not block this save.
                                if (cachedObjectResponse != null)
                                {
                                    await ReportsManager.Instance.SaveCachedObjectsAsync(i, cachedObjectResponse, recordsSince);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }

            return null;
        }
        
        // ---------------------------
        //        GetSetting
        // ---------------------------
        private async Task<string?> GetSetting()
        {
            SettingManager settingManager = SettingManager.Instance;
            var syncManager = SyncManager.Instance;
            DateTime? lastUpdated;
            // Starts true, but the comparison below always overwrites it.
            Boolean is_same_device = true;
            // Empty names count as different devices, so if they are never loaded, the local
            // setting stamp is reset below.
            var local_device_name = "";
            var server_device_name = "";

            try
            {
                using (new BusyScope(this))
                {
            		// Save time stamp to be able to determin if the database on the application is deleted
                    lastUpdated = await syncManager.GetSettingLastUpdated();
                    
            		// The LAST_APP_STARTED_DATETIME setting acts as the gate. Without a row for
            		// it, no timestamp is stored and both device names stay empty.
            		var read_list = await settingManager.GetSettingAsync(Models.Settings.LAST_APP_STARTED_DATETIME);
            		// When the gate row exists, lastUpdated is stored under
            		// LAST_APP_STARTED_TIMESTAMP. The device names are loaded only if that row's
            		// own LastUpdated is set.
            		if (read_list!=null && read_list.Count>0)
            		{
            		    // Save value
				        await settingManager.SaveSettingAsync(Models.Settings.LAST_APP_STARTED_TIMESTAMP, lastUpdated);

            			// For some reason the list returns null when the database is empty i.e. not holding any value
						if (read_list[0].LastUpdated!=null)
						{
							//Determin if the timestamp on the device is not overwitten by another device if so this device has to be the same device used at last sync	
							// Get stored device names
							read_list = await settingManager.GetSettingAsync(Models.Settings.DEVICE_NAME);
							// Only the first row of each device-name setting is read; a missing
							// setting leaves the name empty.
							if (read_list!=null && read_list.Count>0)
							{
								local_device_name = read_list[0].Value;
							}
							// The second name is read the same way and keeps "" when absent.
							read_list = await settingManager.GetSettingAsync(Models.Settings.DEVICE_NAME_SERVER);
							if (read_list!=null && read_list.Count>0)
							{
								server_device_name = read_list[0].Value;
							}
						}
						
						// Remove part of the name that not is about the device 
						local_device_name = Constants.GetDeviceTimeStamp(local_device_name);
						// Both names pass through Constants.GetDeviceTimeStamp before being
						// compared, including when they were never loaded and are still empty.
						server_device_name = Constants.GetDeviceTimeStamp(server_device_name);
            		}						
            		
            			
            		// Determine if the device is not altered then application database correspond to server database.
            		// If the device is altered then force download of settings...
            		// Settings are not device specific, but this gives the possibility to check if a device run the database written by 
            		// another device user ( probably that is not your intention)
            		// Force fetch based on dive id
					if (local_device_name!=null && local_device_name.Length>0 && local_device_name.Equals(server_device_name))
                            is_same_device = true;
                        else
                            is_same_device = false;
					
                   	// The device counts as the same only when the local name is non-null,
                   	// non-empty and equal to the server name. Otherwise the stored setting stamp
                   	// is cleared with SaveLastSettingUpdated(null). lastUpdated was read before
                   	// that reset, so the value passed to IsNewerSetting below is not changed by
                   	// it.
                   	if (!is_same_device)
                   	{
            			// reset last upadte value locally - to force fetch via service.
                        SettingManager.Instance.SaveLastSettingUpdated(null);
                    }
                    // Asks whether the server holds settings newer than the stamp read at the
                    // start of this method.
                    bool? isNewer = await syncManager.IsNewerSetting(lastUpdated);

                    // If equal the device running the bases is a device that has altered the database and used least time stamp on server
                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var TableList = await syncManager.GetSetting();
                        // Same save rule: a non-empty list and a non-null stamp.
                        if (TableList.Count > 0 && lastUpdated != null)
                        {
                            var result = await SettingManager.Instance.SaveSettingAsync(TableList, lastUpdated);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }
            
            return null;
        }
        
        
        // ---------------------------
        //        GetUserSettings
        // ---------------------------
        private async Task<string?> GetUserSettings()
        {
            var syncManager = SyncManager.Instance;
            AuthManager authManager = AuthManager.Instance;
            DateTime? lastUpdated;

            try
            {
                using (new BusyScope(this))
                {
                    // The stamp is stored through AuthManager under LAST_APP_STARTED_TIMESTAMP
                    // right after this, on every run, including when it is null.
                    lastUpdated = await syncManager.GetUserSettingsLastUpdated();

					// Save time stamp to be able to determin if the database on the application is deleted
					await authManager.SaveUserSettings(Models.UserSettings.LAST_APP_STARTED_TIMESTAMP, lastUpdated);
                
                    // By this point the stamp has already been stored, whatever this check
                    // returns.
                    bool? isNewer = await syncManager.IsNewerUserSettings(lastUpdated);

                    if (isNewer!=null && (bool)isNewer!)
                    {
                        var TableList = await syncManager.GetUserSettings();
                        if (TableList.Count > 0 && lastUpdated != null)
                        {
                            // User settings are stored through UserSettingsManager only when the
                            // list is non-empty and the stamp is non-null.
                            bool result = await UserSettingsManager.Instance.SaveUserSettingAsync(TableList, lastUpdated);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogManager.Instance.LogErrorMessage(e.Message);
                return e.Message;
            }

            return null;
        }


        #endregion               
    }
}
