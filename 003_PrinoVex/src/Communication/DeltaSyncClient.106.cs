/*
 * Pushes locally changed records of many tables to the server and marks them synchronized in the
 * local database. Most methods follow one pattern: query the rows the database reports as
 * unsynchronized or modified, send each with SendData, and, on a non-null successful
 * acknowledgement, set Synchronized, take the acknowledgement's Message as the new ModifiedDate
 * when it is non-empty, and save the row back. A few lookup tables are only flagged as
 * synchronized locally, with nothing sent. Attendance follows a separate path: the server's
 * per-member last-change dates are fetched first, and attendance is sent only where that date is
 * not older than the local one. Progress text goes through the shared message field and
 * SendRequestUpdateMessageToScreen when setProgressBar is non-zero.
 */
using PrinoVex.Communication.Errors;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Interfaces;
using PrinoVex.Services;
using System.Diagnostics;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
    		/// <summary>
    		/// Sends modified calibers and then modified caliber types, the same work
    		/// SyncCaliberType does for types alone. A failed or null acknowledgement leaves the
    		/// row as it was, so the next query returns it again. The method returns true whatever
    		/// the per-row outcomes are.
    		/// </summary>
    		private async System.Threading.Tasks.Task<bool> SyncKalibers()
        {
            List<Caliber> batch = [];
            // The empty list created just above is replaced here, so the loop only ever sees the
            // database result.
            batch = await App.Engine.Database.GetCalibersByIsSynchronizedAndModifiedDate();
            foreach (Caliber caliberTmp in batch)
            {
                // Records go out one at a time, each awaited, so each record's acknowledgement and
                // local save finish before the next record is sent.
                BaseApi.GetAcknowledgement calibertmpAcknowledgement = await base.SendData(caliberTmp);
                // Both checks are needed: a null acknowledgement or success == false skips the
                // local update entirely.
                if (calibertmpAcknowledgement != null && calibertmpAcknowledgement.success)
                {
                    caliberTmp.Synchronized = true;
                    // The server timestamp wins when the acknowledgement carries one. For example,
                    // Message "2024-03-01 10:15" replaces the local ModifiedDate, while an empty
                    // Message keeps it. DateTime.Parse throws FormatException on text that is not
                    // a date, and that exception leaves the method.
                    caliberTmp.ModifiedDate =
                                ((!string.IsNullOrEmpty(calibertmpAcknowledgement.Message)) ? DateTime.Parse(calibertmpAcknowledgement.Message) : caliberTmp.ModifiedDate);
                    // The row is saved with isSynchonized: true, and it is saved only after the
                    // server has accepted it.
                    Caliber caliber2 = await App.Engine.Database.SaveCaliber(caliberTmp, isSynchonized: true);
                }
            }
            batch = null;
            // The caliber types are queried only after every caliber has been handled, so the
            // calibers are sent first.
            List<CaliberTypes> batch2 = await App.Engine.Database.GetCaliberTypesByIsSynchronizedAndModifiedDate();
            foreach (CaliberTypes caliberTypesTmp in batch2)
            {
                BaseApi.GetAcknowledgement caliberTypesTmpAcknowledgement = await base.SendData(caliberTypesTmp);
                if (caliberTypesTmpAcknowledgement != null && caliberTypesTmpAcknowledgement.success)
                {
                    caliberTypesTmp.Synchronized = true;
                    caliberTypesTmp.ModifiedDate =
                                ((!string.IsNullOrEmpty(caliberTypesTmpAcknowledgement.Message)) ? DateTime.Parse(caliberTypesTmpAcknowledgement.Message) : caliberTypesTmp.ModifiedDate);
                    CaliberTypes caliberTypes2 = await App.Engine.Database.SaveCaliberType(caliberTypesTmp, isSynchonized: true);
                }
            }
            batch2 = null;
            return true;
        }
        /// <summary>
        /// Flags every modified user tag type as synchronized in the local database without sending
        /// it to the server. Always returns true.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SivUserTags(int setProgressBar, int progressBarPercentage)
        {
            List<UserTagTypes> batch = await App.Engine.Database.GetUserTagTypesByIsSynchronizedAndModifiedDate();
            foreach (UserTagTypes userTagTypesTmp in batch)
            {
                // No acknowledgement is involved, so any row the query returns is saved as
                // synchronized unconditionally.
                await App.Engine.Database.SaveUserTagType(userTagTypesTmp, isSynchonized: true);
            }
            batch = null;
            return true;
        }
        /// <summary>
        /// Sends local attendance for each member the server reports, collecting a label for each
        /// failed send. Returns false after reporting those failures through ErrorHandlerService,
        /// and true otherwise, including when the server list is null.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SyncHistoricData(int setProgressBar)
        {
            List<MemberChangedDateResponse> memberChangedDateResponses = [];
            // The server list comes from GetServerHistoricDataMemberLastChangedDates, which sets
            // message to the fetch status text before this method appends to it.
            memberChangedDateResponses = await GetServerHistoricDataMemberLastChangedDates(setProgressBar);
            // Progress text is only pushed to the screen when setProgressBar is non-zero. A zero
            // value still changes message but never calls SendRequestUpdateMessageToScreen.
            if (setProgressBar != 0)
            {
                // Adds "..." unless the text already ends with it, then a newline.
                message += (message.EndsWith("...") ? "" : "...");
                message += "\n";
                SendRequestUpdateMessageToScreen();
            }
            // A null result skips the whole send loop and the method returns true. An empty list
            // has the same outcome, because the loop has nothing to run.
            if (memberChangedDateResponses != null)
            {
                List<string> lstErrors = [];
                foreach (MemberChangedDateResponse lastChangedDateResponse in memberChangedDateResponses)
                {
                    // The server's MemberId is used directly as the key for the local attendance
                    // row.
                    Attendance attendanceTmp = await App.Engine.Database.GetAttendanceById(lastChangedDateResponse.MemberId);
                    // Attendance is sent only when a local row exists and the server's
                    // LatestChangeDateAttendance is on or after the local MutationDate. For
                    // example, server 10:00 against local 09:00 sends the row, equal times also
                    // send it, and server 08:00 skips it to the Debug branch.
                    if (attendanceTmp != null && lastChangedDateResponse.LatestChangeDateAttendance >= attendanceTmp.MutationDate)
                    {
                        // Overwrites the shared message for each member rather than adding to it,
                        // so the screen shows one status per step.
                        message = "Verzend aanwezigheidsgegevens (#" + lastChangedDateResponse.MemberId + ")";
                        if (setProgressBar != 0)
                        {
                            // Example: "Verzend aanwezigheidsgegevens (#12)" becomes "Verzend
                            // aanwezigheidsgegevens (#12)...\n" before it is shown.
                            message += (message.EndsWith("...") ? "" : "...");
                            message += "\n";
                            SendRequestUpdateMessageToScreen();
                        }
                        // Uses the same acknowledgement handling as the other tables: the row is
                        // marked synchronized and saved only on success.
                        BaseApi.GetAcknowledgement attendanceAck = await base.SendData(attendanceTmp);
                        if (attendanceAck != null && attendanceAck.success)
                        {
                            attendanceTmp.Synchronized = true;
                            // The server's acknowledgement time replaces ModifiedDate.
                            // MutationDate, which the comparison above uses, is not touched here.
                            attendanceTmp.ModifiedDate =
                                        ((!string.IsNullOrEmpty(attendanceAck.Message)) ? DateTime.Parse(attendanceAck.Message) : attendanceTmp.ModifiedDate);
                            Attendance attendance3 = await App.Engine.Database.SaveAttendance(attendanceTmp, isSynchonized: true);
                            message = "Aanwezigheidsgegevens (#" + lastChangedDateResponse.MemberId + ") verzonden!";
                            if (setProgressBar != 0)
                            {
                                message += (message.EndsWith("...") ? "" : "...");
                                message += "\n";
                                SendRequestUpdateMessageToScreen();
                            }
                        }
                        else
                        {
                            // Only failed or unacknowledged sends are recorded. Rows skipped by
                            // the date check never count as errors.
                            lstErrors.Add("[aanwezigheidsdata (#" + lastChangedDateResponse.MemberId + ")]");
                            message = "Fout verzenden aanwezigheidsgegevens (#" + lastChangedDateResponse.MemberId + ")";
                            if (setProgressBar != 0)
                            {
                                message += (message.EndsWith("...") ? "" : "...");
                                message += "\n";
                                SendRequestUpdateMessageToScreen();
                            }
                        }
                    }
                    else
                    {
                        // Reached both when no local attendance exists and when the server date is
                        // older. The null-conditional keeps the print from dereferencing a null
                        // row.
                        Debug.Print($"lastChangedDateResponse.LatestChangeDateAttendance {lastChangedDateResponse.LatestChangeDateAttendance} <= attendanceTmp.MutationDate {attendanceTmp?.MutationDate} or attendanceTmp is null ?");
                    }
                }
                // Every member is processed before this check, so one failure does not stop the
                // remaining sends. The errors are reported together afterwards.
                if (lstErrors.Count > 0)
                {
                    // All collected labels go to ErrorHandlerService in one call, tagged with this
                    // method's name and Error severity.
                    ErrorHandlerService.HandleAll(lstErrors, SeverityLevel.Error, "SyncHistoricData");
                    return false;
                }
                lstErrors = null;
            }
            return true;
        }
        /// <summary>
        /// Reconciles modified weapons against the database's own record without sending anything
        /// to the server. For each weapon the query returns, IsNewerWeaponRecord supplies a record,
        /// and the local values are copied onto it only when that record passes the check below.
        /// Always returns true.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SyncWeapons()
        {
            List<Weapons> weapons = await App.Engine.Database.GetWeaponsByIsSynchronizedAndModifiedDate();
            foreach (Weapons ret in weapons)
            {
                // The response bundles the stored record with an OpenForWriting flag, and both
                // feed the decision below.
                SaveWeaponResponse row = await App.Engine.Database.IsNewerWeaponRecord(ret);
                // Copying happens only when a record came back, it is not open for writing, and
                // its IsSynchronized field is 0. In every other case the weapon is left untouched
                // for this run.
                if (row.Record != null && !row.OpenForWriting && row.Record.IsSynchronized == 0)
                {
                    // Each field is copied from the queried weapon onto the returned record,
                    // including Synchronized, so the saved row carries the queried values.
                    row.Record.Comments = ret.Comments;
                    row.Record.AmmunitionId = ret.AmmunitionId;
                    row.Record.CaliberId = ret.CaliberId;
                    row.Record.Brand = ret.Brand;
                    row.Record.Type = ret.Type;
                    row.Record.IsCycling = ret.IsCycling;
                    row.Record.StatusId = ret.StatusId;
                    row.Record.AllowableManufactureDate = ret.AllowableManufactureDate;
                    row.Record.DateOfAttestation = ret.DateOfAttestation;
                    row.Record.DateTimeAttestation = ret.DateTimeAttestation;
                    row.Record.PlaceOfAttestation = ret.PlaceOfAttestation;
                    row.Record.CategoryId = ret.CategoryId;
                    row.Record.CreatedDate = ret.CreatedDate;
                    row.Record.ModifiedDate = ret.ModifiedDate;
                    row.Record.IsCycling = ret.IsCycling;
                    row.Record.Length = ret.Length;
                    row.Record.TerminalAuthorisationNumber = ret.TerminalAuthorisationNumber;
                    row.Record.TreatyReferenceNumber = ret.TreatyReferenceNumber;
                    row.Record.StatusId = ret.StatusId;
                    row.Record.PropertyMark = ret.PropertyMark;
                    row.Record.Synchronized = ret.Synchronized;
                    row.Record.Subsystem = ret.Subsystem;
                    row.Record.InitialEntry = ret.InitialEntry;
                    row.Record.Variant = ret.Variant;
                    row.Record.Owner = ret.Owner;
                    row.Record.WeaponTypeId = ret.WeaponTypeId;
                    // The saved record is wrapped in a new response with OpenForWriting false, and
                    // the wrapper is not used further in this method.
                    SaveWeaponResponse saveWeaponResponse2 = new SaveWeaponResponse
                    {
                        Record = await App.Engine.Database.SaveWeapon(row.Record, isSynchonized: true),
                        OpenForWriting = false
                    };
                }
            }
            weapons = null;
            return true;
        }
        /// <summary>
        /// Sends modified weapon handout history rows one by one and marks each acknowledged row as
        /// synchronized. setProgressBar is never read in the body, so nothing goes to the screen.
        /// Always returns true.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SyncWeaponHandoutHistory(int setProgressBar)
        {
            List<WeaponsHandoutHistory> weaponsHandoutHistoryTmp = await App.Engine.Database.GetWeaponHandoutHistoryByIsSynchronizedAndModifiedDate();
            foreach (WeaponsHandoutHistory weaponsHandoutHistory in weaponsHandoutHistoryTmp)
            {
                // Each history row is a separate request. A failure on one row does not affect the
                // others.
                BaseApi.GetAcknowledgement weaponsHandoutHistoryAck = await base.SendData(weaponsHandoutHistory);
                if (weaponsHandoutHistoryAck != null && weaponsHandoutHistoryAck.success)
                {
                    weaponsHandoutHistory.Synchronized = true;
                    // Same timestamp rule as elsewhere: a non-empty acknowledgement Message is
                    // parsed into ModifiedDate.
                    weaponsHandoutHistory.ModifiedDate =
                                ((!string.IsNullOrEmpty(weaponsHandoutHistoryAck.Message)) ? DateTime.Parse(weaponsHandoutHistoryAck.Message) : weaponsHandoutHistory.ModifiedDate);
                    SaveWeaponHandoutHistoryResponse saveWeaponHandoutHistoryResponse = await App.Engine.Database.SaveWeaponHandoutHistory(weaponsHandoutHistory, isSynchonized: true);
                }
            }
            weaponsHandoutHistoryTmp = null;
            return true;
        }
        /// <summary>
        /// Sends modified canteen items and saves each accepted one with isSynchonized: true. The
        /// progress arguments are not read, and the result is always true.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> CanteenItems(int setProgressBar, int progressBarPercentage)
        {
            List<CanteenItems> batch = await App.Engine.Database.GetCanteenItemsByIsSynchronizedAndModifiedDate();
            foreach (CanteenItems canteenItemTmp in batch)
            {
                BaseApi.GetAcknowledgement canteenitemTmpAcknowledgement = await base.SendData(canteenItemTmp);
                if (canteenitemTmpAcknowledgement != null && canteenitemTmpAcknowledgement.success)
                {
                    canteenItemTmp.Synchronized = true;
                    canteenItemTmp.ModifiedDate =
                                ((!string.IsNullOrEmpty(canteenitemTmpAcknowledgement.Message)) ? DateTime.Parse(canteenitemTmpAcknowledgement.Message) : canteenItemTmp.ModifiedDate);
                    CanteenItems canteenItems2 = await App.Engine.Database.SaveCanteenItems(canteenItemTmp, isSynchonized: true);
                }
            }
            batch = null;
            return true;
        }
        /// <summary>
        /// Sends modified introducee register entries. Each acknowledged entry is marked
        /// synchronized, takes the server time when one is given, and is saved.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SyncIntroducee()
        {
            List<IntroduceeRegister> batch = await App.Engine.Database.GetIntroduceeRegisterByIsSynchronizedAndModifiedDate();
            foreach (IntroduceeRegister introduceeTmp in batch)
            {
                BaseApi.GetAcknowledgement introduceeAcknowledgement = await base.SendData(introduceeTmp);
                if (introduceeAcknowledgement != null && introduceeAcknowledgement.success)
                {
                    introduceeTmp.Synchronized = true;
                    introduceeTmp.ModifiedDate =
                                ((!string.IsNullOrEmpty(introduceeAcknowledgement.Message)) ? DateTime.Parse(introduceeAcknowledgement.Message) : introduceeTmp.ModifiedDate);
                    IntroduceeRegister introduceeRegister2 = await App.Engine.Database.SaveIntroduceeRegister(introduceeTmp, isSynchonized: true);
                }
            }
            batch = null;
            return true;
        }
        /// <summary>
        /// SYTAREX types are only marked synchronised locally. SYTAREX cards and results are sent first,
        /// and each is saved only after a successful acknowledgement.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SyncSYTAREX(int setProgressBar)
        {
            // The types are only flagged in the local database. No acknowledgement decides whether
            // they are saved.
            List<SytarexTypes> sytarexTypes = await App.Engine.Database.GetSytarexTypesByIsSynchronizedAndModifiedDate();
            foreach (SytarexTypes sytarexTypesTmp in sytarexTypes)
            {
                await App.Engine.Database.SaveSytarexType(sytarexTypesTmp, isSynchonized: true);
            }
            // Appends a newline to whatever message already holds, so the previous status line
            // stays visible.
            if (setProgressBar != 0)
            {
                message += "\n";
                SendRequestUpdateMessageToScreen();
            }
            // Cards are fetched only after all types have been saved.
            List<SytarexCards> sytarexCards = await App.Engine.Database.GetSytarexCardsByIsSynchronizedAndModifiedDate();
            foreach (SytarexCards sytarexCardsTmp in sytarexCards)
            {
                BaseApi.GetAcknowledgement sytarexCardsAcknowledgement = await base.SendData(sytarexCardsTmp);
                if (sytarexCardsAcknowledgement != null && sytarexCardsAcknowledgement.success)
                {
                    // For cards, only ModifiedDate is updated before the save. The synchronized
                    // state is passed to SaveSytarexCard through the isSynchronized argument.
                    sytarexCardsTmp.ModifiedDate =
                                ((!string.IsNullOrEmpty(sytarexCardsAcknowledgement.Message)) ? DateTime.Parse(sytarexCardsAcknowledgement.Message) : sytarexCardsTmp.ModifiedDate);
                    // This save uses the parameter name isSynchronized, while the other saves in
                    // this class use isSynchonized.
                    SytarexCards sytarexCards2 = await App.Engine.Database.SaveSytarexCard(sytarexCardsTmp, isSynchronized: true);
                }
            }
            if (setProgressBar != 0)
            {
                // Replaces the shared message with a bare newline instead of appending to it, so
                // earlier status text is dropped from what is sent to the screen.
                message = "\n";
                SendRequestUpdateMessageToScreen();
            }
            // Results are processed last and are marked synchronized on the object before saving,
            // as most other tables are.
            List<SytarexResults> sytarexResults = await App.Engine.Database.GetSytarexResultsByIsSynchronizedAndModifiedDate();
            foreach (SytarexResults sytarexResultsTmp in sytarexResults)
            {
                BaseApi.GetAcknowledgement sytarexResultsAcknowledgement = await base.SendData(sytarexResultsTmp);
                if (sytarexResultsAcknowledgement != null && sytarexResultsAcknowledgement.success)
                {
                    sytarexResultsTmp.Synchronized = true;
                    sytarexResultsTmp.ModifiedDate =
                                ((!string.IsNullOrEmpty(sytarexResultsAcknowledgement.Message)) ? DateTime.Parse(sytarexResultsAcknowledgement.Message) : sytarexResultsTmp.ModifiedDate);
                    SytarexResults sytarexResults2 = await App.Engine.Database.SaveSytarexResult(sytarexResultsTmp, isSynchonized: true);
                }
            }
            return true;
        }
        /// <summary>
        /// Sends global settings and then user settings, but only when App.UserData is present and
        /// has a non-empty UseradministrationLocalId. Otherwise it does nothing and still returns
        /// true.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SendSettings(int setProgressBar)
        {
            // Both collections are skipped when there is no logged-in user identity.
            if (App.UserData != null && !string.IsNullOrEmpty(App.UserData.UseradministrationLocalId))
            {
                List<Setting> settings = await App.Engine.Database.GetSettingsByIsSynchronizedAndModifiedDate();
                foreach (Setting myUserSettingTmp in settings)
                {
                    BaseApi.GetAcknowledgement myUserSettingTmpAcknowledgement = await base.SendData(myUserSettingTmp);
                    if (myUserSettingTmpAcknowledgement != null && myUserSettingTmpAcknowledgement.success)
                    {
                        myUserSettingTmp.Synchronized = true;
                        myUserSettingTmp.ModifiedDate =
                                    ((!string.IsNullOrEmpty(myUserSettingTmpAcknowledgement.Message)) ? DateTime.Parse(myUserSettingTmpAcknowledgement.Message) : myUserSettingTmp.ModifiedDate);
                        Setting setting2 = await App.Engine.Database.SaveSetting(myUserSettingTmp, isSynchonized: true);
                    }
                }
                settings = null;
                List<UserSettings> mySettings = await App.Engine.Database.GetUserSettingsByIsSynchronizedAndModifiedDate();
                foreach (UserSettings userSettingsTmp in mySettings)
                {
                    BaseApi.GetAcknowledgement userSettingsTmpAcknowledgement = await base.SendData(userSettingsTmp);
                    if (userSettingsTmpAcknowledgement != null && userSettingsTmpAcknowledgement.success)
                    {
                        userSettingsTmp.Synchronized = true;
                        userSettingsTmp.ModifiedDate =
                                    ((!string.IsNullOrEmpty(userSettingsTmpAcknowledgement.Message)) ? DateTime.Parse(userSettingsTmpAcknowledgement.Message) : userSettingsTmp.ModifiedDate);
                        // Unlike the Setting save above, SaveUserSetting is called without an
                        // isSynchonized argument. The Synchronized property set just above is what
                        // reaches the save.
                        UserSettings userSettings2 = await App.Engine.Database.SaveUserSetting(userSettingsTmp);
                    }
                }
                mySettings = null;
            }
            return true;
        }
        /// <summary>
        /// Sets the fetch status text, shows it when setProgressBar is non-zero, and returns the
        /// server's member change dates.
        /// </summary>
        private async System.Threading.Tasks.Task<List<MemberChangedDateResponse>> GetServerHistoricDataMemberLastChangedDates(int setProgressBar)
        {
            // Starts a new status text. The text already ends with "...", so the next step only
            // adds a newline.
            base.message = "Ophalen historische data...";
            if (setProgressBar != 0)
            {
                message += (message.EndsWith("...") ? "" : "...");
                message += "\n";
                SendRequestUpdateMessageToScreen();
            }
            // The returned list may be empty when device info, the introducee register or the
            // server response is missing. SyncHistoricData treats an empty list as nothing to
            // send.
            return await GetAndSendMemberLastChangedDates();
        }
        /// <summary>
        /// Sends this device's identifier and an introducee register barcode to the server and
        /// returns the per-member last-change dates it answers with. Device info must exist locally
        /// first, so it is created on demand. Each missing input yields an empty list instead of an
        /// error.
        /// </summary>
        private async System.Threading.Tasks.Task<List<MemberChangedDateResponse>> GetAndSendMemberLastChangedDates()
        {
            // Keyed by ClientName. The row is created on first use so that the lookup below can
            // find it.
            bool isClientDeviceInfoAdded = await App.Engine.Database.IsClientDeviceInfoAdded(base.ClientName);
            if (!isClientDeviceInfoAdded)
            {
                await App.Engine.Database.AddClientDeviceInfo(base.ClientName);
            }
            // Still guarded against null, because an insert that did not take effect would leave
            // nothing to read here.
            ClientDeviceInfo deviceInfo = await App.Engine.Database.GetClientDeviceInfoByDeviceId(base.ClientName);
            if (deviceInfo == null)
            {
                return [];
            }
            // The barcode of this register entry is a required request parameter. Without an entry
            // the server is never called.
            IntroduceeRegister introduceeRegisterTmp = await App.Engine.Database.GetIntroduceeRegister();
            if (introduceeRegisterTmp == null)
            {
                return [];
            }
            // Both values go to the server call: UniqueDeviceId from the local device row and
            // BarCode from the register entry.
            BaseApi.GetAcknowledgementJson getLastChangedDatesResponse = await base.GetLastChangedDatesPerMemberFromServer(deviceInfo.UniqueDeviceId, introduceeRegisterTmp.BarCode);
            List<MemberChangedDateResponse> response = [];
            // A failed, null or empty-message response leaves the empty list in place.
            if (getLastChangedDatesResponse != null && getLastChangedDatesResponse.success && !string.IsNullOrEmpty(getLastChangedDatesResponse.Message))
            {
                // The JSON in Message is turned into the list through
                // GlobalFunctions.SerializeStringToObject. SyncHistoricData checks the result for
                // null before using it.
                response = GlobalFunctions.GlobalFunctions.SerializeStringToObject<List<MemberChangedDateResponse>>(getLastChangedDatesResponse.Message);
            }
            return response;
        }
        /// <summary>
        /// Sends only modified caliber types, with the same acknowledge-then-save steps as the
        /// caliber types in SyncKalibers.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SyncCaliberType(int setProgressBar, int progressBarPercentage)
        {
            List<CaliberTypes> batch = await App.Engine.Database.GetCaliberTypesByIsSynchronizedAndModifiedDate();
            foreach (CaliberTypes caliberTypesTmp in batch)
            {
                BaseApi.GetAcknowledgement caliberTypesTmpAcknowledgement = await base.SendData(caliberTypesTmp);
                if (caliberTypesTmpAcknowledgement != null && caliberTypesTmpAcknowledgement.success)
                {
                    caliberTypesTmp.Synchronized = true;
                    caliberTypesTmp.ModifiedDate =
                                ((!string.IsNullOrEmpty(caliberTypesTmpAcknowledgement.Message)) ? DateTime.Parse(caliberTypesTmpAcknowledgement.Message) : caliberTypesTmp.ModifiedDate);
                    CaliberTypes caliberTypes2 = await App.Engine.Database.SaveCaliberType(caliberTypesTmp, isSynchonized: true);
                }
            }
            batch = null;
            return true;
        }
        /// <summary>
        /// Sends modified ammunition categories. Each accepted row is marked synchronized, takes
        /// the server time when given, and is saved with isSynchonized: true.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SyncAmmunitionCategory(int setProgressBar, int progressBarPercentage)
        {
            List<AmmunitionCategories> batch = await App.Engine.Database.GetAmmunitionCategoriesByIsSynchronizedAndModifiedDate();
            foreach (AmmunitionCategories ammunitionCategoriesTmp in batch)
            {
                BaseApi.GetAcknowledgement ammunitionCategoriesTmpAcknowledgement = await base.SendData(ammunitionCategoriesTmp);
                if (ammunitionCategoriesTmpAcknowledgement != null && ammunitionCategoriesTmpAcknowledgement.success)
                {
                    ammunitionCategoriesTmp.Synchronized = true;
                    ammunitionCategoriesTmp.ModifiedDate =
                                ((!string.IsNullOrEmpty(ammunitionCategoriesTmpAcknowledgement.Message)) ? DateTime.Parse(ammunitionCategoriesTmpAcknowledgement.Message) : ammunitionCategoriesTmp.ModifiedDate);
                    AmmunitionCategories ammunitionCategoriesTmpSaved = await App.Engine.Database.SaveAmmunitionCategory(ammunitionCategoriesTmp, isSynchonized: true);
                }
            }
            batch = null;
            return true;
        }
        /// <summary>
        /// Sends modified ammunition rows with the shared pattern. A row whose acknowledgement
        /// fails stays unsynchronized and is returned by the query again on a later run.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SyncAmmunition(int setProgressBar, int progressBarPercentage)
        {
            List<Ammunition> batch = await App.Engine.Database.GetAmmunitionByIsSynchronizedAndModifiedDate();
            foreach (Ammunition ammunitionTmp in batch)
            {
                BaseApi.GetAcknowledgement ammunitionTmpAcknowledgement = await base.SendData(ammunitionTmp);
                if (ammunitionTmpAcknowledgement != null && ammunitionTmpAcknowledgement.success)
                {
                    ammunitionTmp.Synchronized = true;
                    ammunitionTmp.ModifiedDate =
                                ((!string.IsNullOrEmpty(ammunitionTmpAcknowledgement.Message)) ? DateTime.Parse(ammunitionTmpAcknowledgement.Message) : ammunitionTmp.ModifiedDate);
                    Ammunition ammunition2 = await App.Engine.Database.SaveAmmunition(ammunitionTmp, isSynchonized: true);
                }
            }
            batch = null;
            return true;
        }
        /// <summary>
        /// Sends modified wallet transaction history rows. Accepted rows are saved through
        /// SaveWalletTransactionHistory.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SyncWalletTransactionHistory(int setProgressBar)
        {
            List<WalletTransactionHistory> batch = await App.Engine.Database.GetWalletTransactionHistoryeByIsSynchronizedAndModifiedDate();
            foreach (WalletTransactionHistory walletTransactionHistoryTmp in batch)
            {
                BaseApi.GetAcknowledgement walletTransactionHistoryTmpAcknowledgement = await base.SendData(walletTransactionHistoryTmp);
                if (walletTransactionHistoryTmpAcknowledgement != null && walletTransactionHistoryTmpAcknowledgement.success)
                {
                    walletTransactionHistoryTmp.Synchronized = true;
                    walletTransactionHistoryTmp.ModifiedDate =
                                ((!string.IsNullOrEmpty(walletTransactionHistoryTmpAcknowledgement.Message)) ? DateTime.Parse(walletTransactionHistoryTmpAcknowledgement.Message) : walletTransactionHistoryTmp.ModifiedDate);
                    // No isSynchonized argument is passed here, so the Synchronized property set
                    // above is what the save receives.
                    WalletTransactionHistory walletTransactionHistory2 = await App.Engine.Database.SaveWalletTransactionHistory(walletTransactionHistoryTmp);
                }
            }
            batch = null;
            return true;
        }
        /// <summary>
        /// Sends modified sales history rows. Each acknowledged row has its flag and time updated
        /// and is saved.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SyncSalesDataHistory(int setProgressBar)
        {
            List<SalesDataHistory> batch = await App.Engine.Database.GetSalesDataHistoryeByIsSynchronizedAndModifiedDate();
            foreach (SalesDataHistory salesDataHistoryTmp in batch)
            {
                BaseApi.GetAcknowledgement salesDataHistoryTmpAcknowledgement = await base.SendData(salesDataHistoryTmp);
                if (salesDataHistoryTmpAcknowledgement != null && salesDataHistoryTmpAcknowledgement.success)
                {
                    salesDataHistoryTmp.Synchronized = true;
                    salesDataHistoryTmp.ModifiedDate =
                                ((!string.IsNullOrEmpty(salesDataHistoryTmpAcknowledgement.Message)) ? DateTime.Parse(salesDataHistoryTmpAcknowledgement.Message) : salesDataHistoryTmp.ModifiedDate);
                    // As with wallet history, the save call takes only the row.
                    SalesDataHistory salesDataHistory2 = await App.Engine.Database.SaveSalesDataHistory(salesDataHistoryTmp);
                }
            }
            batch = null;
            return true;
        }
        /// <summary>
        /// Sends modified attendance history rows, independent of the per-member attendance check
        /// in SyncHistoricData.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SyncAttendanceHistory(int setProgressBar)
        {
            List<AttendanceHistory> attendanceHistoryTmp = await App.Engine.Database.GetAttendanceHistoryeByIsSynchronizedAndModifiedDate();
            foreach (AttendanceHistory attendanceHistory in attendanceHistoryTmp)
            {
                BaseApi.GetAcknowledgement attendanceHistoryAcknowledgement = await base.SendData(attendanceHistory);
                if (attendanceHistoryAcknowledgement != null && attendanceHistoryAcknowledgement.success)
                {
                    attendanceHistory.Synchronized = true;
                    attendanceHistory.ModifiedDate =
                                ((!string.IsNullOrEmpty(attendanceHistoryAcknowledgement.Message)) ? DateTime.Parse(attendanceHistoryAcknowledgement.Message) : attendanceHistory.ModifiedDate);
                    // Saved without an isSynchonized argument, relying on the Synchronized
                    // property set above.
                    AttendanceHistory attendanceHistory2 = await App.Engine.Database.SaveAttendanceHistory(attendanceHistory);
                }
            }
            attendanceHistoryTmp = null;
            return true;
        }
        /// <summary>
        /// Flags modified attendance status types as synchronized locally without contacting the
        /// server.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SyncAttendanceStatusType(int setProgressBar)
        {
            List<AttendanceStatusType> batch = await App.Engine.Database.GetAttendanceStatusTypeByIsSynchronizedAndModifiedDate();
            foreach (AttendanceStatusType attendanceStatusTypeTmp in batch)
            {
                await App.Engine.Database.SaveAttendanceStatusType(attendanceStatusTypeTmp, isSynchonized: true);
            }
            batch = null;
            return true;
        }
        /// <summary>
        /// Flags modified member categories as synchronized locally. Nothing is sent, and the
        /// result is always true.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SyncMemberCategory(int setProgressBar)
        {
            List<MemberCategories> batch = await App.Engine.Database.GetMemberCategoriesByIsSynchronizedAndModifiedDate();
            foreach (MemberCategories memberCategoryTmp in batch)
            {
                await App.Engine.Database.SaveMemberCategory(memberCategoryTmp, isSynchonized: true);
            }
            batch = null;
            return true;
        }
        /// <summary>
        /// Sends modified targets and saves each acknowledged one as synchronized with the server's
        /// timestamp when provided.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SyncTarget(int setProgressBar)
        {
            List<Target> batch = await App.Engine.Database.GetTargetByIsSynchronizedAndModifiedDate();
            foreach (Target targetTmp in batch)
            {
                BaseApi.GetAcknowledgement targetTmpAcknowledgement = await base.SendData(targetTmp);
                if (targetTmpAcknowledgement != null && targetTmpAcknowledgement.success)
                {
                    targetTmp.Synchronized = true;
                    targetTmp.ModifiedDate =
                                ((!string.IsNullOrEmpty(targetTmpAcknowledgement.Message)) ? DateTime.Parse(targetTmpAcknowledgement.Message) : targetTmp.ModifiedDate);
                    Target target2 = await App.Engine.Database.SaveTarget(targetTmp, isSynchonized: true);
                }
            }
            batch = null;
            return true;
        }
        /// <summary>
        /// Flags modified user roles as synchronized in the local database only. No request is
        /// made.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SyncMyUserRoles(int setProgressBar)
        {
            List<UserRoles> batch = await App.Engine.Database.GetUserRolesByIsSynchronizedAndModifiedDate();
            foreach (UserRoles userRoleTmp in batch)
            {
                await App.Engine.Database.SaveUserRole(userRoleTmp, isSynchonized: true);
            }
            batch = null;
            return true;
        }
        /// <summary>
        /// Sends modified weapon categories. A failed acknowledgement leaves the row unchanged, so
        /// it is queried again on a later run.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SyncWeaponCategory(int setProgressBar, int progressBarPercentage)
        {
            List<WeaponCategory> batch = await App.Engine.Database.GetWeaponCategoryByIsSynchronizedAndModifiedDate();
            foreach (WeaponCategory weaponCategoryTmp in batch)
            {
                BaseApi.GetAcknowledgement weaponCategoryTmpAcknowledgement = await base.SendData(weaponCategoryTmp);
                if (weaponCategoryTmpAcknowledgement != null && weaponCategoryTmpAcknowledgement.success)
                {
                    weaponCategoryTmp.Synchronized = true;
                    weaponCategoryTmp.ModifiedDate =
                                ((!string.IsNullOrEmpty(weaponCategoryTmpAcknowledgement.Message)) ? DateTime.Parse(weaponCategoryTmpAcknowledgement.Message) : weaponCategoryTmp.ModifiedDate);
                    WeaponCategory weaponCategory2 = await App.Engine.Database.SaveWeaponCategory(weaponCategoryTmp, isSynchonized: true);
                }
            }
            batch = null;
            return true;
        }
        /// <summary>
        /// Sends modified weapon types with the same acknowledge, timestamp and save steps. This is
        /// the last table handled in this part of the class.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SyncWeaponTypes(int setProgressBar, int progressBarPercentage)
        {
            List<WeaponTypes> batch = await App.Engine.Database.GetWeaponTypesByIsSynchronizedAndModifiedDate();
            foreach (WeaponTypes weaponTypesTmp in batch)
            {
                BaseApi.GetAcknowledgement weaponTypesTmpAcknowledgement = await base.SendData(weaponTypesTmp);
                if (weaponTypesTmpAcknowledgement != null && weaponTypesTmpAcknowledgement.success)
                {
                    weaponTypesTmp.Synchronized = true;
                    weaponTypesTmp.ModifiedDate =
                                ((!string.IsNullOrEmpty(weaponTypesTmpAcknowledgement.Message)) ? DateTime.Parse(weaponTypesTmpAcknowledgement.Message) : weaponTypesTmp.ModifiedDate);
                    WeaponTypes weaponTypes2 = await App.Engine.Database.SaveWeaponType(weaponTypesTmp, isSynchonized: true);
                }
            }
            batch = null;
            return true;
        }
}
}
