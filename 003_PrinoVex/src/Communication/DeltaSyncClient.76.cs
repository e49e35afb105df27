/*
 * Sends a delta-sync request to the server, parses the JSON reply into a response object, and
 * writes each returned record group into the local database inside a single transaction.
 * PerformDeltaRequest does the posting, parsing and applying. RollbackOpenTransaction undoes the
 * transaction when a step fails. Apart from a missing SyncGuid, every failure is logged and
 * swallowed, and the caller gets the response object back with its Error field holding the
 * outcome.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
   /// <summary>
   /// Uses the _logger, _database and PostAsync members. _logger may be null, so each logging call
   /// checks for it first.
   /// </summary>
   internal class DeltaSyncClient : SyncClient, IClient
   {
      /// <summary>
      /// Returns a response whose Error is -1 unless the server's reply sets it. The caller must
      /// read Error and ErrorMessage, because exceptions raised after validation are caught here
      /// rather than passed on.
      /// </summary>
      private async Task<DeltaSyncResponse> PerformDeltaRequest(Models.DeltaSyncRequest data)
      {
         // This check sits outside the try block, so a missing or empty SyncGuid is the only
         // failure that reaches the caller as an exception.
         if (string.IsNullOrEmpty(data.SyncGuid))
         {
            var exn = new InvalidOperationException("SyncGuid is required for delta sync");
            throw exn;
         }
         var logger = this._logger;
         if (logger != null)
         {
            logger.LogSync($"Perform delta {data.SyncGuid}", (string?)"DeltaRequest");
         }
         // Every collection starts empty, not null. Together with NullValueHandling.Ignore in the
         // populate step, this keeps each Count in the apply loops safe even when the server omits
         // a list or sends it as null.
         DeltaSyncResponse response = new DeltaSyncResponse();
         // Error starts at -1 and changes only if the reply carries an Error value. A reply that
         // leaves Error out therefore keeps -1, which fails the Error check after commit.
         response.Error = -1L;
         response.Changes = new List<MemberChangedDateResponse>();
         response.TransactionHistory = new List<WalletTransactionHistory>();
         response.SalesHistory = new List<SalesDataHistory>();
         response.AttendanceHistory = new List<AttendanceHistory>();
         response.Calibers = new List<Caliber>();
         response.CaliberTypes = new List<CaliberTypes>();
         response.AmmunitionCategories = new List<AmmunitionCategories>();
         response.Ammunition = new List<Database.Models.Ammunition>();
         response.Targets = new List<Target>();
         response.WeaponCategories = new List<WeaponCategory>();
         response.WeaponTypes = new List<WeaponTypes>();
         response.Weapons = new List<Weapons>();
         response.CanteenItems = new List<CanteenItems>();
         response.WeaponHandoutHistory = new List<WeaponsHandoutHistory>();
         response.Attendances = new List<Database.Models.Attendance>();
         response.AttendanceStatusTypes = new List<AttendanceStatusType>();
         response.MemberCategories = new List<MemberCategories>();
         response.UserTagTypes = new List<UserTagTypes>();
         response.UserTags = new List<UserTags>();
         response.IntroduceeRegisters = new List<IntroduceeRegister>();
         response.SytarexTypes = new List<SytarexTypes>();
         response.SytarexCards = new List<SytarexCards>();
         response.SytarexResults = new List<SytarexResults>();
         response.Settings = new List<Database.Models.Setting>();
         response.UserSettings = new List<UserSettings>();
         response.UserRoles = new List<UserRoles>();
         // Records whether StartTransaction has succeeded and FinishTransaction has not yet run,
         // so the catch blocks roll back only a transaction that is still open.
         bool transactionOpen = false;
         try
         {
            // The request is serialized here only for the log. PostAsync is handed the object
            // itself.
            var jsonPayload = JsonConvert.SerializeObject((object)data);
            if (this._logger != null)
            {
               var logger2 = this._logger;
               if (logger2 != null)
               {
                  logger2.LogSync("DELTA REQUEST PAYLOAD:\r\n " + jsonPayload, (string?)"DeltaRequest");
               }
            }
            else
            {
               var logger3 = this._logger;
               if (logger3 != null)
               {
                  logger3.LogError("Logger is null befor calling LogSync PayLoad");
               }
            }
            // When the request has no Device, null is passed as the user id, and the lookup may
            // return no user.
            User mobileUser = await this._database.GetMobileUser(data.Device != null ? (int?)data.Device.UserId : (int?)null);
            // A local user whose Id is -1 marks the secure-portal case. For that case the request
            // is still posted, but the reply is neither parsed nor applied.
            bool isSecurePortal = mobileUser != null && mobileUser.Id == -1L;
            // The forceDeltaMode=1 query parameter is part of the fixed endpoint path sent with
            // every delta request.
            var retval = await this.PostAsync("api/v1/DeltaSync?forceDeltaMode=1", (object)data);
            if (this._logger != null)
            {
               var logger4 = this._logger;
               if (logger4 != null)
               {
                  logger4.LogSync("DELTA RESPONSE RECIEVED: ", (string?)"DeltaResponse");
               }
            }
            else
            {
               var logger5 = this._logger;
               if (logger5 != null)
               {
                  logger5.LogError("Logger is null befor calling LogSync HasResponse");
               }
            }
            // A null reply returns the untouched default response with Error -1, and nothing is
            // written locally.
            if (retval == null)
            {
               return response;
            }
            // This early return leaves the response unpopulated as well, so a secure-portal caller
            // always sees Error -1 and empty lists.
            if (isSecurePortal)
            {
               return response;
            }
            // A string reply is treated as raw JSON. Any other object is first re-serialized so
            // PopulateObject can merge it. Ignoring nulls keeps the pre-created empty lists and
            // the -1 Error wherever the reply has null values.
            JsonConvert.PopulateObject((object)retval is string replyJson ? replyJson : JsonConvert.SerializeObject((object)retval), response, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            // All apply calls below share this one transaction. It is committed only after the
            // last group, so a failure in any group rolls back every group written before it.
            await this._database.StartTransaction();
            transactionOpen = true;
            // Null entries are skipped in this loop and in the other loops that test for null.
            // Each non-null member change is logged with its MemberDD before being applied.
            for (int i = 0; i < response.Changes.Count; i++)
            {
               if (response.Changes[i] != null)
               {
                  if (this._logger != null)
                  {
                     var logger16 = this._logger;
                     if (logger16 != null)
                     {
                        logger16.LogSync((string?)("Applying Change for member: " + response.Changes[i].MemberDD?.ToString()));
                     }
                  }
                  else
                  {
                     var logger17 = this._logger;
                     if (logger17 != null)
                     {
                        logger17.LogError("[SyncProcess.ProcessDeltaResponse] Error: Logger is null before calling LogSync Apply Change");
                     }
                  }
                  await this._database.IsNewerRecord(response.Changes[i]);
                  await this._database.ApplyChange(response.Changes[i]);
               }
            }
            // Wallet transaction history is applied after member changes. Each entry is logged
            // with its MemberDD.
            for (int i = 0; i < response.TransactionHistory.Count; i++)
            {
               if (response.TransactionHistory[i] != null)
               {
                  if (this._logger != null)
                  {
                     var logger40 = this._logger;
                     if (logger40 != null)
                     {
                        logger40.LogSync((string?)("Applying Transaction History for member: " + response.TransactionHistory[i].MemberDD?.ToString()));
                     }
                  }
                  else
                  {
                     var logger41 = this._logger;
                     if (logger41 != null)
                     {
                        logger41.LogError("[SyncProcess.ProcessDeltaResponse] Error: Logger is null before calling LogSync Apply Transaction History");
                     }
                  }
                  await this._database.ApplyTransactionHistory(response.TransactionHistory[i]);
               }
            }
            // Calibers, caliber types, ammunition categories and ammunition are applied in that
            // fixed order, with null entries skipped and return values not checked.
            for (int i = 0; i < response.Calibers.Count; i++)
            {
               if (response.Calibers[i] != null)
               {
                  await this._database.ApplyCaliber(response.Calibers[i]);
               }
            }
            for (int i = 0; i < response.CaliberTypes.Count; i++)
            {
               if (response.CaliberTypes[i] != null)
               {
                  await this._database.ApplyCaliberTypes(response.CaliberTypes[i]);
               }
            }
            for (int i = 0; i < response.AmmunitionCategories.Count; i++)
            {
               if (response.AmmunitionCategories[i] != null)
               {
                  await this._database.ApplyAmmunitionCategory(response.AmmunitionCategories[i]);
               }
            }
            for (int i = 0; i < response.Ammunition.Count; i++)
            {
               if (response.Ammunition[i] != null)
               {
                  await this._database.ApplyAmmunition(response.Ammunition[i]);
               }
            }
            for (int i = 0; i < response.SalesHistory.Count; i++)
            {
               if (response.SalesHistory[i] != null)
               {
                  await this._database.ApplySalesHistory(response.SalesHistory[i]);
               }
            }
            // Attendance history, attendance status types and member categories each log a
            // per-record line before applying. Status types log their Description and categories
            // log their Category.
            for (int i = 0; i < response.AttendanceHistory.Count; i++)
            {
               if (response.AttendanceHistory[i] != null)
               {
                  if (this._logger != null)
                  {
                     var logger42 = this._logger;
                     if (logger42 != null)
                     {
                        logger42.LogSync((string?)("Applying Attendance History for member: " + response.AttendanceHistory[i].MemberDD?.ToString()));
                     }
                  }
                  else
                  {
                     var logger43 = this._logger;
                     if (logger43 != null)
                     {
                        logger43.LogError("[SyncProcess.ProcessDeltaResponse] Error: Logger is null before calling LogSync Apply Attendance History");
                     }
                  }
                  await this._database.ApplyAttendanceHistory(response.AttendanceHistory[i]);
               }
            }
            for (int i = 0; i < response.AttendanceStatusTypes.Count; i++)
            {
               if (response.AttendanceStatusTypes[i] != null)
               {
                  if (this._logger != null)
                  {
                     var logger54 = this._logger;
                     if (logger54 != null)
                     {
                        logger54.LogSync((string?)("Applying Attendance status type : '" + response.AttendanceStatusTypes[i].Description + "'"));
                     }
                  }
                  else
                  {
                     var logger55 = this._logger;
                     if (logger55 != null)
                     {
                        logger55.LogError("[SyncProcess.ProcessDeltaResponse] Error: Logger is null before calling LogSync Apply Attendance status type");
                     }
                  }
                  await this._database.ApplyAttendanceStatusTypes(response.AttendanceStatusTypes[i]);
               }
            }
            for (int i = 0; i < response.MemberCategories.Count; i++)
            {
               if (response.MemberCategories[i] != null)
               {
                  if (this._logger != null)
                  {
                     var logger62 = this._logger;
                     if (logger62 != null)
                     {
                        logger62.LogSync((string?)("Applying Member Category : '" + response.MemberCategories[i].Category + "'"));
                     }
                  }
                  else
                  {
                     var logger63 = this._logger;
                     if (logger63 != null)
                     {
                        logger63.LogError("[SyncProcess.ProcessDeltaResponse] Error: Logger is null before calling LogSync Apply Member Category");
                     }
                  }
                  await this._database.ApplyMemberCategory(response.MemberCategories[i]);
               }
            }
            for (int i = 0; i < response.Targets.Count; i++)
            {
               if (response.Targets[i] != null)
               {
                  await this._database.ApplyTarget(response.Targets[i]);
               }
            }
            // From here on, several loops check the database's result. A failed result throws,
            // which ends the loop, skips the commit and leads to a rollback in the catch block.
            for (int i = 0; i < response.UserRoles.Count; i++)
            {
               // Any negative value returned by ApplyUserRole counts as failure. Zero and positive
               // values are accepted.
               if (await this._database.ApplyUserRole(response.UserRoles[i]) < 0L)
               {
                  throw new Exception("Could not apply user role record");
               }
            }
            // Weapon categories, weapon types, user tag types and user tags each return a result
            // whose Error must equal None. The error value is put into the exception message,
            // which is then logged.
            for (int i = 0; i < response.WeaponCategories.Count; i++)
            {
               var applyWeaponCategoryResult = await this._database.ApplyWeaponCategory(response.WeaponCategories[i]);
               if (applyWeaponCategoryResult.Error != PrinoVex.Database.ApplyWeaponCategoryError.None)
               {
                  throw new Exception($"Could not apply weapon category record ({applyWeaponCategoryResult.Error})");
               }
            }
            for (int i = 0; i < response.WeaponTypes.Count; i++)
            {
               var applyWeaponTypeResult = await this._database.ApplyWeaponType(response.WeaponTypes[i]);
               if (applyWeaponTypeResult.Error != PrinoVex.Database.ApplyWeaponTypeError.None)
               {
                  throw new Exception($"Could not apply weapon type record ({applyWeaponTypeResult.Error})");
               }
            }
            for (int i = 0; i < response.UserTagTypes.Count; i++)
            {
               var applyUserTagTypeResult = await this._database.ApplyUserTagType(response.UserTagTypes[i]);
               if (applyUserTagTypeResult.Error != PrinoVex.Database.ApplyUserTagTypeError.None)
               {
                  throw new Exception($"Could not apply user tag type record ({applyUserTagTypeResult.Error})");
               }
            }
            for (int i = 0; i < response.UserTags.Count; i++)
            {
               var applyUserTagResult = await this._database.ApplyUserTag(response.UserTags[i]);
               if (applyUserTagResult.Error != PrinoVex.Database.ApplyUserTagError.None)
               {
                  throw new Exception($"Could not apply user tag record ({applyUserTagResult.Error})");
               }
            }
            // Weapons go through SaveWeapon rather than an Apply method. Null entries are skipped,
            // and any Error other than None aborts the whole sync.
            for (int i = 0; i < response.Weapons.Count; i++)
            {
               if (response.Weapons[i] != null)
               {
                  var saveWeaponResponse = await this._database.SaveWeapon(response.Weapons[i]);
                  if (saveWeaponResponse.Error != SaveWeaponError.None)
                  {
                     throw new Exception("Could not save weapon record: " + saveWeaponResponse.Error);
                  }
               }
            }
            for (int i = 0; i < response.CanteenItems.Count; i++)
            {
               if (response.CanteenItems[i] != null)
               {
                  await this._database.ApplyCanteenItems(response.CanteenItems[i]);
               }
            }
            // For handout history, null entries are skipped, and any error result other than None
            // aborts the sync.
            for (int i = 0; i < response.WeaponHandoutHistory.Count; i++)
            {
               if (response.WeaponHandoutHistory[i] != null)
               {
                  var saveWeaponHandoutHistoryResponse = await this._database.ApplyWeaponHandoutHistory(response.WeaponHandoutHistory[i]);
                  if (saveWeaponHandoutHistoryResponse.Error != SaveWeaponHandoutHistoryError.None)
                  {
                     throw new Exception("Could not save weapon handout history record: " + saveWeaponHandoutHistoryResponse.Error);
                  }
               }
            }
            // The remaining groups (introducee registers, Sytarex types, cards and results,
            // settings and user settings) are applied without a null check or a result check, in
            // that fixed order.
            for (int i = 0; i < response.IntroduceeRegisters.Count; i++)
            {
               await this._database.ApplyIntroduceeRegister(response.IntroduceeRegisters[i]);
            }
            for (int i = 0; i < response.SytarexTypes.Count; i++)
            {
               await this._database.ApplySytarexType(response.SytarexTypes[i]);
            }
            for (int i = 0; i < response.SytarexCards.Count; i++)
            {
               await this._database.ApplySytarexCard(response.SytarexCards[i]);
            }
            for (int i = 0; i < response.SytarexResults.Count; i++)
            {
               await this._database.ApplySytarexResult(response.SytarexResults[i]);
            }
            for (int i = 0; i < response.Settings.Count; i++)
            {
               await this._database.ApplySetting(response.Settings[i]);
            }
            for (int i = 0; i < response.UserSettings.Count; i++)
            {
               await this._database.ApplyUserSetting(response.UserSettings[i]);
            }
            // Commits every group at once. transactionOpen is cleared right after, so an exception
            // raised later does not try to roll back a committed transaction.
            await this._database.FinishTransaction(commit: true);
            transactionOpen = false;
            // This check runs after the commit, so a non-zero server Error does not undo the
            // applied data. The exception is caught below, only logged, and the response is
            // returned with that Error. For example, a reply without an Error field keeps -1 and
            // lands here.
            if (response.Error != 0L)
            {
               throw new Exception("Database error " + response.Error);
            }

            // ── Detect empty DB owned by another Miles member ──
            // Allow if user is incomplete (new, never synced before) or matches the server's expected DD
            if (!string.IsNullOrEmpty(response.ExpectedMilesDD) && mobileUser?.IsServerValidationComplete == true && !string.Equals(mobileUser?.DDNummer?.Trim(), response.ExpectedMilesDD.Trim(), StringComparison.OrdinalIgnoreCase))
            {
               // Only a user who has completed server validation and whose trimmed DDNummer
               // differs, ignoring case, from ExpectedMilesDD gets this error. For example, an
               // expected value of "AB12 " with a local "ab12" passes. A null mobile user never
               // triggers it, because the == true test fails. Error 71 is set on data that has
               // already been committed.
               DeltaSyncResponse deltaSyncResponse = response;
               deltaSyncResponse.Error = 71L;
               deltaSyncResponse.ErrorMessage = $"Empty database detected for Miles: {response.ExpectedMilesDD}";
            }
            else
            {
               if (this._logger != null)
               {
                  var logger98 = this._logger;
                  if (logger98 != null)
                  {
                     // The Attendances list is only counted in the log here. No loop in this
                     // method applies it.
                     logger98.LogSync((string?)("Query Response -> Attendance.Count: " + response.Attendances.Count), (string?)null);
                  }
               }
               else
               {
                  var logger99 = this._logger;
                  if (logger99 != null)
                  {
                     logger99.LogError("Logger is null before calling LogSync");
                  }
               }
            }
         }
         catch (OutOfMemoryException oomEx)
         {
            // An out-of-memory failure is written to the debug output with a UTC timestamp, its
            // message and its stack trace. This happens even when _logger is null, and the error
            // is then logged the usual way.
            var exn2 = oomEx;
            System.Diagnostics.Debug.WriteLine($"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff}] [ApplyDeltaResponse] Error: {((Exception)exn2).Message}, StackTrace {((Exception)exn2).StackTrace}");
            var logger100 = this._logger;
            if (logger100 != null)
            {
               logger100.LogError((Exception)exn2);
            }
            // Rollback runs only while the transaction is still open. A failure before
            // StartTransaction, or after the commit, leaves the database untouched.
            if (transactionOpen)
            {
               await this.RollbackOpenTransaction();
            }
         }
         catch (Exception ex)
         {
            // Any other exception, including the ones thrown above for failed apply results or a
            // non-zero Error, is logged and not rethrown.
            var primaryException2 = ex;
            var logger101 = this._logger;
            if (logger101 != null)
            {
               logger101.LogError(primaryException2);
            }
            // Same rule as the out-of-memory path: roll back only if the transaction was started
            // and not yet finished.
            if (transactionOpen)
            {
               await this.RollbackOpenTransaction();
            }
         }
         // The full response is serialized into the log on every path that reaches this point,
         // including the failure paths, so the log shows the final Error and the lists exactly as
         // returned.
         var logger102 = this._logger;
         if (logger102 != null)
         {
            logger102.LogSync("TRANSACTION RESPONSE:\r\n " + JsonConvert.SerializeObject((object)response), (string?)"DeltaResponse");
         }
         else
         {
            var logger103 = this._logger;
            if (logger103 != null)
            {
               logger103.LogError("Logger is null before calling LogSync value response");
            }
         }
         // Early returns for a null reply or the secure-portal case skip this final log line and
         // return the default response directly.
         return response;
      }

      /// <summary>
      /// Ends the open transaction without committing. It is called only from the catch blocks of
      /// PerformDeltaRequest.
      /// </summary>
      private async Task RollbackOpenTransaction()
      {
         try
         {
            // Passing commit: false discards all groups applied since StartTransaction.
            await this._database.FinishTransaction(commit: false);
         }
         catch (Exception rollbackEx)
         {
            // A failure during rollback is only logged, so the calling catch block still finishes
            // and the response is returned instead of a second exception escaping.
            this._logger?.LogError(rollbackEx);
         }
      }
   }
}
