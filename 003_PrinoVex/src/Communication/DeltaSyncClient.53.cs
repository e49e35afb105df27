/*
 * Runs one pull sync of the local database from the platform and returns a StatusResult describing
 * how it went. It clears cached data and stops early if no connection is alive. It then runs the
 * handshake steps: version check, settings history, last completed sync and fetching newer
 * records. Each step's ConnectionState goes into a local list that CheckResult evaluates at the
 * end. When either flag is set, cached JSON and fetched lists are merged into the database in two
 * transactions, and picture uploads and deletions then each run in their own transaction. The
 * shared LsConnectionState list gates each step: an entry is appended first, and the last entry
 * decides whether that step's data is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.IO.Compression;
using PrinoVex.Database.Models;
using PrinoVex.Database;
using PrinoVex.Communication.Models;
using System.Runtime;

namespace PrinoVex.Communication
{
    partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// The two flags only decide whether the merge stage runs and which code is passed to
        /// CheckResult. If both are false, only the handshake steps run. The result then carries no
        /// per-step evaluation, and its status is filled in as Completed at the end.
        /// </summary>
        public async Task<StatusResult> StartSyncAsync(bool IsGetChangedMemberDataOnly, bool IsUpdateApplication)
        {
            Debug.WriteLine("StartSyncAsync");
            // Data is set before anything else so that the helper methods called below have the
            // database instance to work with.
            Data = DataAccess.GetInstance();
            var myResult = new StatusResult();
            // Cached data is deleted before the connection check, so a run cancelled for lack of
            // connection still leaves the cache empty.
            DeleteCachedData();
            // This early return skips the final status fill-in and the closing CacheClear, so the
            // caller gets a result with only the message set.
            if(!await IsConnectionAliveAsync())
            {
                myResult.Message = "There is no connection! Operation canceled!";
                return myResult;
            }

            // MaxRequestSize and the cancellation token are reset on every run, before any request
            // is made.
            MaxRequestSize = 350;
            this.CancellationToken = new();

            try
            {
                // Each step picks its activity text from this list by index. Inserting or removing
                // an entry shifts the label of every later step, so indexes must be checked
                // together with the list.
                var mySyncTitles = new List<string>()
                {
                    "Start sync",
                    "SettingHistory",
                    "MemberChangedData",
                    "AttendanceData",
                    "CaliberData",
                    "CaliberTyprCaliberData",
                    "AmmoCat",
                    "AmmoData",
                    "WalletData",
                    "SalesDataHistory",
                    "AttendanceHistory",
                    "AttendanceStatusType",
                    "MemberCategories",
                    "Target",
                    "UserRoles",
                    "WeaponsCategories",
                    "WeaponType",
                    "UserTagTypes",
                    "UserTags",
                    "Weapons",
                    "WeaponsHandoutHistory",
                    "OfflineCanteenItems",
                    "IntroduceeRegister",
                    "Sytarex.Types",
                    "Sytarex.Cards",
                    "Sytarex.Results",
                    "Setting",
                    "UserSettings",
                    "UploadPictures",
                    "UploadDeleted",
                    "Status",
                    "Finish sync!"
                };

                // Collects one ConnectionState per fetch step. It is separate from
                // LsConnectionState, and only this list reaches CheckResult.
                var mySyncState = new List<ConnectionState>();

                //First ask for the GUID is a valid to sync with
                LsConnectionState.Add(ConnectionState.Active);
                // The pattern repeated below is: append Active to LsConnectionState, then hand its
                // last entry to the step method. The step's returned state goes into mySyncState.
                await CheckSyncAsync(mySyncTitles[11]);
                mySyncState.Add(CheckVersion(LsConnectionState.LastOrDefault()));
                // Task.Delay(...).Wait() blocks the calling thread for 250 ms, unlike the awaited
                // delay after the settings history step, which frees the thread while waiting.
                Task.Delay(250).Wait();

                //Get and saves the setting history
                LsConnectionState.Add(ConnectionState.Active);
                SetActivityText = mySyncTitles[1];
                mySyncState.Add(GetSettingsHistory(LsConnectionState.LastOrDefault()));
                await Task.Delay(250);

                //Get and saves the date at wich the last sync was completed
                LsConnectionState.Add(ConnectionState.Active);
                await CheckSyncAsync(mySyncTitles[1]);
                mySyncState.Add(GetLastSyncCompleted(LsConnectionState.LastOrDefault()));
                Task.Delay(250).Wait();

                SetActivityText = mySyncTitles[5];
                LsConnectionState.Add(ConnectionState.Active);
                // The runtime version's name and a reworked version string are sent along with the
                // request for newer records.
                RuntimeVersion rv = VersionTracking.RuntimeVersion;                
                string osVersion = rv.FullParsedVersion;
                // Keeps only the text before the first '.', then counts its leading digits. If the
                // text has no '.', IndexOf returns -1, Substring throws, and the catch below
                // reports the error.
                osVersion = osVersion.Substring(0, osVersion.IndexOf('.'));
                var offset = 0;
                while (offset < osVersion.Length && Int32.TryParse(osVersion.Substring(offset, 1), out int n)) { offset++; }
                // Moves the leading digits behind the rest with " alpha " between them. For
                // example, "12ab.3" becomes "12ab", offset becomes 2, and the result is "ab alpha
                // 12". With no leading digits, offset stays 0 and the result is "12ab alpha "
                // style text with an empty tail.
                osVersion = $"{osVersion.Substring(offset)} alpha {osVersion.Substring(0, offset)}";
                // This is the only fetch in the sequence that is awaited. The flag is passed
                // through so the request can be limited to changed member data.
                mySyncState.Add(await GetNewerRecordsFromPlatform(LsConnectionState.LastOrDefault(), rv.Name, osVersion, IsGetChangedMemberDataOnly));
                Task.Delay(250).Wait();

                
                // Everything from here on writes to the local database. It runs only when at least
                // one flag is set.
                if (IsGetChangedMemberDataOnly || IsUpdateApplication)
                {
                    //Ready to retreave all the changed data from BRIVEVIOData webservice for MERGE records into the local database
                    await myConnection.RunInTransactionAsync(tran =>
                    {
                        // ReadDataFromCacheFile returns the state for this read and hands back the
                        // JSON through json. The same variable is reused by every later cache read
                        // in this transaction. Only an Active state lets the data be deserialized
                        // and written.
                        LsConnectionState.Add(ReadDataFromCacheFile("MemberChangedData", out string json));
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            // Newtonsoft returns null for a JSON text of "null". The loop below
                            // would then throw, and the outer catch would end the sync.
                            var SyncMemberData = JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(json);
                            CheckSync(mySyncTitles[2]);
                            // ToList iterates over a copy, so nothing done inside the loop can
                            // disturb the enumeration.
                            foreach (var myData in SyncMemberData.ToList())
                            {
                                // A member's record, logos and pictures are saved only when the
                                // member passes the sync-access check; otherwise the whole entry
                                // is skipped.
                                if (IsMemberAccessIsInSyncAccess(myData))
                                {
                                    SaveMemberToLocalDataAsyncForSync(tran, myData);
                                    SaveCachedLogosToLocalDataAsyncForSync(tran, myData.LsLogosList);
                                    myData.LsMemberPictureList.ForEach((myNewData) =>
                                    {
                                        // Each member picture is stored as a ContentFile record
                                        // that points at the platform image through SyncUrl and
                                        // SyncHash. No image bytes are fetched here. UploadedAt is
                                        // a fixed timestamp, not the current time.
                                        ContentFile mySavedFile = new() { 
                                            LastModificationDate = myNewData.LastModificationDate,
                                            EntityGUID = myNewData.MemberGUID,
                                            EntityType = ESyncEntityType.Member,
                                            FileCategory = EFileCategory.MemberPicture,
                                            MimeType = myNewData.MimeType,
                                            UploadedAt = DateTime.Parse("2000-01-01T00:00:00.001"),
                                            RecordStatus = ERecordStatus.mtNewPictureWaitingForCacheDownload,
                                            SourceGUID = myNewData.ImageGUID,
                                            SyncHash = myNewData.Hash,
                                            SyncUrl = myNewData.Image,
                                        };
                                        SaveContentFileForSyncAsync(tran, mySavedFile);
                                    });
                                }
                            }
                        }

                        //Get the member categories
                        SetActivityText = mySyncTitles[13];
                        // Appending Active just before the call means the check after it reads
                        // that Active entry, unless the step method itself appends to or changes
                        // LsConnectionState.
                        LsConnectionState.Add(ConnectionState.Active);
                        mySyncState.Add(GetMemberCategories(LsConnectionState.LastOrDefault()));
                        // Thread.Sleep blocks the thread that runs the transaction body for the
                        // given time. Every pause of this kind inside the transaction lengthens
                        // the time the transaction stays open.
                        Thread.Sleep(100);
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            // Each save runs on the transaction, and ForEach waits for every save
                            // to finish.
                            LsMemberCategories.ForEach(myItem => DataAccess.SaveRecord(tran, myItem));
                        }

                        //Get the target types
                        SetActivityText = mySyncTitles[14];
                        LsConnectionState.Add(ConnectionState.Active);
                        mySyncState.Add(GetTarget(LsConnectionState.LastOrDefault()));
                        Thread.Sleep(100);
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            LsTargets.ForEach(myItem => DataAccess.SaveRecord(tran, myItem));
                        }

                        //Get the user roles
                        SetActivityText = mySyncTitles[15];
                        LsConnectionState.Add(ConnectionState.Active);
                        mySyncState.Add(GetUserRoles(LsConnectionState.LastOrDefault()));
                        Thread.Sleep(100);
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            LsUserRoles.ForEach(myItem => DataAccess.SaveRecord(tran, myItem));
                        }

                        //Get the user tag types
                        SetActivityText = mySyncTitles[16];
                        LsConnectionState.Add(ConnectionState.Active);
                        mySyncState.Add(GetUserTagTypes(LsConnectionState.LastOrDefault()));
                        Thread.Sleep(100);
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            LsUserTagTypes.ForEach(myItem => DataAccess.SaveRecord(tran, myItem));
                        }

                        SetActivityText = mySyncTitles[2];
                        // From here on, member-scoped rows (attendance, ammunition, wallet, sales,
                        // attendance history) are inserted with tran.Insert after the per-GUID
                        // access check. Shared reference data such as calibers and ammo categories
                        // goes through SaveRecord without any access check.
                        LsConnectionState.Add(ReadDataFromCacheFile("Attendance", out json));
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            var SyncAttendanceData = JsonConvert.DeserializeObject<List<Attendance>>(json);
                            CheckSync();
                            foreach (var myData in SyncAttendanceData)
                            {
                                // This overload of the access check takes only the member GUID and
                                // the transaction, unlike the one used for the changed member
                                // data, which takes the whole response object.
                                if (IsMemberAccessIsInSyncAccess(myData.MemberGUID, tran))
                                    tran.Insert(myData);
                            }
                        }
                        Thread.Sleep(100);
                        LsConnectionState.Add(ReadDataFromCacheFile("TargetsOnMembers.Caliber", out json));
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            var SyncCaliberData = JsonConvert.DeserializeObject<List<Caliber>>(json);
                            CheckSync();
                            foreach (var myCaliber in SyncCaliberData)
                            {
                                SaveRecord(tran, myCaliber);
                            }
                        }
                        Thread.Sleep(100);
                        LsConnectionState.Add(ReadDataFromCacheFile("TargetsOnMembers.CaliberType", out json));
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            var SyncCaliberTypeData = JsonConvert.DeserializeObject<List<CaliberTypes>>(json);
                            CheckSync();
                            foreach (var myCaliberType in SyncCaliberTypeData)
                            {
                                SaveRecord(tran, myCaliberType);
                            }
                        }
                        Thread.Sleep(100);
                        LsConnectionState.Add(ReadDataFromCacheFile("AmmoCategories", out json));
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            var SyncAmmoCatData = JsonConvert.DeserializeObject<List<AmmunitionCategories>>(json);
                            CheckSync();
                            foreach (var myAmmoCat in SyncAmmoCatData)
                            {
                                SaveRecord(tran, myAmmoCat);
                            }
                        }
                        Thread.Sleep(100);
                        LsConnectionState.Add(ReadDataFromCacheFile("Ammunition", out json));
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            var SyncAmmoData = JsonConvert.DeserializeObject<List<Ammunition>>(json);
                            CheckSync();
                            foreach (var myAmmo in SyncAmmoData)
                            {
                                if (IsMemberAccessIsInSyncAccess(myAmmo.MemberGUID, tran))
                                    tran.Insert(myAmmo);
                            }
                        }

                        Thread.Sleep(100);
                        LsConnectionState.Add(ReadDataFromCacheFile("Wallet", out json));
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            var SyncAmmoData = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(json);
                            CheckSync();
                            foreach (var mySale in SyncAmmoData)
                            {
                                if (IsMemberAccessIsInSyncAccess(mySale.MemberGUID, tran))
                                    tran.Insert(mySale);
                            }
                        }
                        Thread.Sleep(100);
                        LsConnectionState.Add(ReadDataFromCacheFile("Sales", out json));
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            var SyncAmmoData = JsonConvert.DeserializeObject<List<SalesDataHistory>>(json);
                            CheckSync();
                            foreach (var mySaleAmmo in SyncAmmoData)
                            {
                                if (IsMemberAccessIsInSyncAccess(mySaleAmmo.MemberGUID, tran))
                                    tran.Insert(mySaleAmmo.GetSalesData());
                            }
                        }
                        Thread.Sleep(100);

                        //Inserting data from the platform into the client DB
                        SetActivityText = mySyncTitles[3];
                        LsConnectionState.Add(ReadDataFromCacheFile("AttendanceHistory", out json));
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            var SyncAttendanceHistoryData = JsonConvert.DeserializeObject<List<AttendanceHistory>>(json);
                            CheckSync();
                            foreach (var myData in SyncAttendanceHistoryData)
                            {
                                if (IsMemberAccessIsInSyncAccess(myData.MemberGUID, tran))
                                    tran.Insert(myData);
                            }
                        }

                        //Get attendance status types
                        SetActivityText = mySyncTitles[12];
                        LsConnectionState.Add(ConnectionState.Active);
                        mySyncState.Add(GetAttendanceStatusType(LsConnectionState.LastOrDefault()));
                        Thread.Sleep(100);
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            // Unlike the other reference lists, each save here is started through
                            // an async lambda and Task.Run on a fresh DataAccess.GetInstance()
                            // call, rather than through a direct synchronous SaveRecord.
                            LsAttendanceStatusTypes.ForEach(async myItem => await Task.Run(() => DataAccess.GetInstance().SaveRecordAsync(tran, myItem)));
                        }

                        //Get the weapon categories
                        SetActivityText = mySyncTitles[17];
                        LsConnectionState.Add(ConnectionState.Active);
                        mySyncState.Add(GetWeaponCategories(LsConnectionState.LastOrDefault()));
                        Thread.Sleep(100);
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            LsWeaponCategories.ForEach(async myItem =>
                            {
                                // The Contains check and Replace are both ordinal and
                                // case-sensitive. Replace changes every occurrence, so "Pistool
                                // klein" is saved as "Vuurwapen klein", while "pistool" is left as
                                // it is.
                                if (myItem.Categorie.Contains("Pistool"))
                                    myItem.Categorie = myItem.Categorie.Replace("Pistool", "Vuurwapen");
                                DataAccess.SaveRecord(tran, myItem);
                            });
                        }

                        //Get the offline canteen items
                        SetActivityText = mySyncTitles[20];
                        LsConnectionState.Add(ConnectionState.Active);
                        mySyncState.Add(GetOfflineCanteen(LsConnectionState.LastOrDefault()));
                        Thread.Sleep(100);
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            LsOfflineCanteenItems.ForEach(myItem => DataAccess.SaveRecord(tran, myItem));
                        }

                        //Get the introducee register
                        SetActivityText = mySyncTitles[22];
                        // Introducee entries are filtered on IntroducerGuid, so an entry is kept
                        // only when its introducer passes the access check. Unlike the other cache
                        // reads, no CheckSync call is made here.
                        LsConnectionState.Add(ReadDataFromCacheFile("IntroduceeRegister", out json));
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            var SyncIntroRegData = JsonConvert.DeserializeObject<List<IntroduceeRegister>>(json);
                            foreach (var myIntroducee in SyncIntroRegData)
                            {
                                if (IsMemberAccessIsInSyncAccess(myIntroducee.IntroducerGuid, tran))
                                    SaveRecord(tran, myIntroducee);
                            }
                        }

                        //Get all SYTAREX types to begin with
                        SetActivityText = mySyncTitles[23];
                        LsConnectionState.Add(ConnectionState.Active);
                        // The three SYTAREX steps run in this order, types, then cards, then
                        // results, each followed by the longer pause.
                        mySyncState.Add(GetSytarexTypesAsync(LsConnectionState.LastOrDefault()));
                        // Each SYTAREX step waits 2000 ms, compared with 100 ms for the other steps.
                        Thread.Sleep(2000);
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            LsSytarexTypes.ForEach(myItem => DataAccess.SaveRecord(tran, myItem));
                        }

                        //Get all SYTAREX cards
                        SetActivityText = mySyncTitles[24];
                        LsConnectionState.Add(ConnectionState.Active);
                        mySyncState.Add(GetSytarexCardsAsync(LsConnectionState.LastOrDefault()));
                        Thread.Sleep(2000);
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            LsSytarexCards.ForEach(myItem => DataAccess.SaveRecord(tran, myItem));
                        }

                        //Get all SYTAREX results
                        SetActivityText = mySyncTitles[25];
                        LsConnectionState.Add(ConnectionState.Active);
                        mySyncState.Add(GetSytarexResultsAsync(LsConnectionState.LastOrDefault()));
                        Thread.Sleep(2000);
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            LsSytarexResults.ForEach(myItem => DataAccess.SaveRecord(tran, myItem));
                        }

                        //Get the settings
                        SetActivityText = mySyncTitles[26];
                        LsConnectionState.Add(ConnectionState.Active);
                        mySyncState.Add(GetSetting(LsConnectionState.LastOrDefault()));
                        Thread.Sleep(100);
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            // Settings and then user settings are the last writes of the first
                            // transaction. After them the lambda returns and RunInTransactionAsync
                            // ends the transaction.
                            LsSettings.ForEach(myItem => DataAccess.SaveRecord(tran, myItem));
                        }

                        //Get the user settings
                        SetActivityText = mySyncTitles[27];
                        LsConnectionState.Add(ConnectionState.Active);
                        mySyncState.Add(GetUserSettings(LsConnectionState.LastOrDefault()));
                        Thread.Sleep(100);
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            LsUserSettings.ForEach(myItem => DataAccess.SaveRecord(tran, myItem));
                        }
                    });

                    // Weapons, handouts and SYTAREX results run in a second transaction. A rollback
                    // here leaves the first transaction's data in place.
                    await myConnection.RunInTransactionAsync(tran =>
                    {

                        Thread.Sleep(100);
                        // The json variable is declared again here because this is a separate
                        // lambda with its own scope.
                        LsConnectionState.Add(ReadDataFromCacheFile("Weapons", out string json));
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            var SyncWeaponData = JsonConvert.DeserializeObject<List<Weapons>>(json);
                            CheckSync();
                            foreach (var myWeapon in SyncWeaponData)
                            {
                                if (IsMemberAccessIsInSyncAccess(myWeapon.MemberGUID, tran))
                                    tran.Insert(myWeapon);
                            }
                        }

                        Thread.Sleep(100);
                        LsConnectionState.Add(ReadDataFromCacheFile("WeaponsHandoutHistory", out json));
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            var SyncWeaponsHandoutHistory = JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>(json);
                            CheckSync();
                            foreach (var myItem in SyncWeaponsHandoutHistory)
                            {
                                // Handout history is filtered on the Photographee field, not on a
                                // MemberGUID field as the other member-scoped tables are.
                                if (IsMemberAccessIsInSyncAccess(myItem.Photographee, tran))
                                    tran.Insert(myItem);
                            }
                        }

                        SetActivityText = mySyncTitles[24];
                        // SYTAREX results are written twice: once from the list fetched above and once
                        // from the cache file. SaveRecord is used for both.
                        LsConnectionState.Add(ReadDataFromCacheFile("SytarexResults", out json));
                        if (LsConnectionState.LastOrDefault() == ConnectionState.Active)
                        {
                            var SyncSytarexResults = JsonConvert.DeserializeObject<List<SytarexResults>>(json);
                            CheckSync();
                            // Each cached result is written through SaveRecord on this second
                            // transaction, after the results list was already written in the first
                            // one.
                            SyncSytarexResults.ForEach(myItem => SaveRecord(tran, myItem));
                        }
                    });

                    // The cache is cleared once both merge transactions have finished. It is
                    // cleared again before returning, which also covers the exception path.
                    CacheClear();

                    //Sync our pictures
                    await myConnection.RunInTransactionAsync(tran =>
                    {
                        SetActivityText = mySyncTitles[29];
                        // Picture uploads and deletions each get their own transaction. An
                        // exception in the deletions step does not undo the picture changes
                        // already committed.
                        LsConnectionState.Add(GetNewerPictures(tran));
                    });

                    await myConnection.RunInTransactionAsync(tran =>
                    {
                        SetActivityText = mySyncTitles[29];
                        LsConnectionState.Add(GetDeletedPictures(tran));
                    });

                    //Fire sync completed event after the upload
                    SetActivityText = mySyncTitles[30];
                    // SyncStatus runs after the picture steps, and its state is appended to
                    // LsConnectionState, not to mySyncState.
                    LsConnectionState.Add(SyncStatus());
                    // The count is written to myResult before CheckResult runs. It reaches the
                    // caller only if CheckResult keeps it on the object it returns.
                    myResult.NotUploadedPictures = LsNewerPictures.Count;
                    // IsUpdateApplication takes precedence: with both flags set the code is "DA",
                    // and with only IsGetChangedMemberDataOnly set it is "DM".
                    myResult = CheckResult(myResult, mySyncState, IsUpdateApplication ? "DA" : IsGetChangedMemberDataOnly ? "DM" : "BRIVEVIO");
                }
            }
            catch (Exception e)
            {
                // Any exception from the handshake, the version parsing or a transaction body ends
                // up here. The message is prefixed to the exception text, and ResultEventResult is
                // signalled with false and an empty string.
                myResult.Message = "An unexpected error has occurred:" + Environment.NewLine + e.Message;
                ResultEventResult(false, string.Empty);
            }
            // This runs after the catch as well. A failed run whose status was never set therefore
            // also reports Completed, with the error text in Message. A status already set by
            // CheckResult is kept.
            myResult.Status =  myResult.Status == null || myResult.Status.Length == 0 ? StatusResult.SyncStatus.Completed : myResult.Status;
            Debug.WriteLine($"Sync finalized");
            CacheClear();
            return myResult;
        }
    }
}
