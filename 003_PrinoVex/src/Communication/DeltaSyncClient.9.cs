/*
 * Pulls changed records from a server one table at a time into a local repository, then confirms
 * the resulting data version back to the server. GetData checks server health first. For each
 * table it reads a cut-off date from _requestDateService, fetches a DeltaSyncResponse through
 * ExecuteAsync, and turns its Data string into a typed list with Newtonsoft.Json. It writes the
 * items through _repository, mostly after IsNewerRecord has decided whether and how each applies.
 * The first rejected response or record sets Error and stops the run with false.
 * ConfirmStamDataVersie posts the dates from _syncManager.GetCompareDates(true) and then updates
 * the request date on the same _requestDateService that GetData reads.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Sync client whose private async steps report success as true and failure as false instead of
    /// throwing. A rejected server response or a rejected record leaves its detail in Error. An
    /// exception only leaves a line through Log, and Error is not changed on that path.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Runs the whole download as one fixed sequence of table blocks, from Calibers down to
        /// UserSettings, and returns true only when every block completes. It returns false in five
        /// cases: a failed health check, a response with status Error or Failure, a record rejected
        /// by IsNewerRecord, a failed weapon or handout save, or any exception. Each table sits in
        /// its own brace block, so the locals lastSyncDate, response and items can be declared
        /// again in every block without a name clash.
        /// </summary>
        private async Task<bool> GetData()
        {
            // One try spans the health check and every table, so an exception from HTTP, JSON or
            // the repository in any block ends the whole run at the catch below. Later tables are
            // then not fetched.
            try
            {
                // Because || short-circuits, the HealthCheck request against _settings.Url is sent
                // only when IsHealthy returns true. If either check fails, the method returns
                // before any table is requested.
                if (!HttpClientHelper.IsHealthy() || !await ExecuteAsync(() => HttpClientHelper.HealthCheck(_settings.Url)))
                {
                    // This path sets only the info text and returns false, and Error is left as it
                    // was. A caller therefore cannot tell a failed health check from other
                    // failures through Error alone.
                    InfoMessage.Content = "Geen server connectie";
                    return false;
                }
                {
                    InfoMessage.Content = "Checking members...";
                    // Both status texts are set one after the other with no await between them, so
                    // Content holds this second text once the block ends.
                    InfoMessage.Content = "New or changed members downloaden...";
                }
                {
                    // The same cut-off date is read again at the start of every table block.
                    // Nothing in this method changes it, so all tables in one run ask for changes
                    // since the same moment. The format string uses "HH", which is the 24-hour
                    // hour. For example, 14:07:09.123 is sent as
                    // 14:07:09.123. The space and colons go into the URL path as they are, because
                    // this code does no escaping.
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    // The status text is set before the request is awaited, so while the download
                    // runs the visible message names the table in progress.
                    InfoMessage.Content = "Downloaden nieuwe calibers";
                    // The table name is a fixed path segment after DeltaSyncController/GetData,
                    // followed by the formatted cut-off. The API key travels with the call as a
                    // separate argument, not in the path.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/Calibers/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    // Only the Error and Failure statuses stop the run. Any other status value
                    // falls through to deserializing response.Data, so a new status kind added on
                    // the server would be treated as success here.
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        // CustomError carries the server's own Message in ErrorMessage. The fixed
                        // Message text names the table, which lets the user see which download
                        // failed.
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de Calibers",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        // Calibers is the first table block, so a failure here ends the run before
                        // anything has been written locally.
                        return false;
                    }
                    // Data holds a JSON array as a string. The JSON literal null yields a null
                    // list and the table is skipped, an empty array yields an empty list and
                    // nothing is written, and text that cannot be read as this array throws into
                    // the catch.
                    List<Caliber>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Caliber>>(response.Data);

                    if (items != null)
                    {
                        foreach (Caliber item in items)
                        {
                            // IsNewerRecord is awaited once per item. The code then reads the
                            // Insert, Overwrite and Invalid flags from item.IsNewerRecordQuery, so
                            // this call must come before those reads.
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            // When Apply is false the item is skipped with no error and the loop
                            // goes on to the next one.
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            // A failed check or an Invalid flag stops the whole run, not just this
                            // item. ErrorMessage names the item's runtime type and Id; for
                            // example, a Caliber with Id 7 gives Module: Caliber; Nummer: 7.
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid)
                            {
                                // MemberOrWeapon is the error type for rejected records in every
                                // table, not only in member or weapon tables.
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                // Items earlier in this list were already inserted or updated, and
                                // this return does not undo them.
                                return false;
                            }
                            // Insert is tested before Overwrite, so when both flags are set the
                            // item is inserted. When neither flag is set the item is left
                            // unwritten even though Apply was true.
                            if (item.IsNewerRecordQuery.Insert)
                            {
                                await _repository.InsertItem(item);
                            }
                            else if (item.IsNewerRecordQuery.Overwrite)
                            {
                                await _repository.UpdateItem(item);
                            }
                        }
                    }
                }
                {
                    // The CaliberTypes block repeats the Calibers pattern exactly. Only the path
                    // segment, the status and error texts, and the item type differ.
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe CaliberTypes";
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/CaliberTypes/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de CaliberTypes",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        // By this point the Calibers changes are already stored. Returning false
                        // leaves them in place, while CaliberTypes and every later table wait for
                        // another run.
                        return false;
                    }
                    List<CaliberTypes>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CaliberTypes>>(response.Data);

                    if (items != null)
                    {
                        foreach (CaliberTypes item in items)
                        {
                            // The same sequence applies as for Calibers: decide with
                            // IsNewerRecord, skip when Apply is false, stop on Success false or
                            // Invalid, then insert or overwrite from the item's own query flags.
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid)
                            {
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                            // If both flags are false the item is left unchanged locally. This is
                            // the same outcome as when Apply is false, but reached after the
                            // validity check.
                            if (item.IsNewerRecordQuery.Insert)
                            {
                                await _repository.InsertItem(item);
                            }
                            else if (item.IsNewerRecordQuery.Overwrite)
                            {
                                await _repository.UpdateItem(item);
                            }
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe AmmunitionCategories";
                    // AmmunitionCategories is fetched after both caliber tables and before
                    // Ammunition, in the fixed order of the blocks in this method.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/AmmunitionCategories/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de AmmunitionCategories",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }
                    // A shape mismatch between Data and List<AmmunitionCategories> throws into the
                    // catch. That path logs the message and returns false without setting Error.
                    List<AmmunitionCategories>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AmmunitionCategories>>(response.Data);
                    if (items != null) {
                        foreach (AmmunitionCategories item in items) {
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply) {
                                continue;
                            }
                            // A rejected category stops the run before the Ammunition block, so no
                            // ammunition rows from this run get written.
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid) {
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                            if (item.IsNewerRecordQuery.Insert) {
                                await _repository.InsertItem(item);
                            } else if (item.IsNewerRecordQuery.Overwrite) {
                                await _repository.UpdateItem(item);
                            }
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe Ammunition";
                    // Ammunition comes after the caliber and category tables in the run order. A
                    // failure here still keeps those earlier tables written.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/Ammunition/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de Ammunition",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }

                    // Ammunition items go through the same IsNewerRecord flow as the tables before
                    // it.
                    List<Ammunition>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Ammunition>>(response.Data);

                    if (items != null)
                    {
                        foreach (Ammunition item in items)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid)
                            {
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                            if (item.IsNewerRecordQuery.Insert)
                            {
                                await _repository.InsertItem(item);
                            }
                            else if (item.IsNewerRecordQuery.Overwrite)
                            {
                                // Overwrite hands the incoming item to UpdateItem. Nothing in this
                                // method merges it with the stored row, so what UpdateItem does
                                // with the row is up to the repository.
                                await _repository.UpdateItem(item);
                            }
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe WalletTransactionHistory";
                    // WalletTransactionHistory uses the same request and status handling as the
                    // other tables, but writes its items differently below.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/WalletTransactionHistory/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de WalletTransactionHistory",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }
                    // A null list skips the table. Any non-null list is written item by item
                    // without a per-item check.
                    List<WalletTransactionHistory>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(response.Data);
                    if (items != null) {
                        // This loop makes no IsNewerRecord call. Every received transaction is
                        // passed to InsertItem whatever is stored locally, so how a repeat
                        // delivery is treated depends on InsertItem alone.
                        foreach (WalletTransactionHistory item in items) {
                            // An exception from one insert lands in the catch. Transactions
                            // inserted before it stay written, and the rest of the list plus all
                            // later tables are skipped.
                            await _repository.InsertItem(item);
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe SalesDataHistory";
                    // SalesDataHistory follows the same insert-only handling as
                    // WalletTransactionHistory.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/SalesDataHistory/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de SalesDataHistory",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }
                    List<SalesDataHistory>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SalesDataHistory>>(response.Data);
                    if (items != null) {
                        foreach (SalesDataHistory item in items) {
                            // No age check or overwrite happens here, so each received sales entry
                            // is inserted, and nothing in this method updates an existing one.
                            await _repository.InsertItem(item);
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe AttendanceHistory";
                    // AttendanceHistory uses IsNewerRecord for validation but picks between insert
                    // and update with its own date comparison. It does not use the query flags.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/AttendanceHistory/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de AttendanceHistory",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }
                    List<AttendanceHistory>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AttendanceHistory>>(response.Data);
                    if (items != null)
                    {
                        foreach (AttendanceHistory item in items)
                        {
                            // Apply, Success and Invalid are honoured as in the other tables. The
                            // Insert and Overwrite flags on item.IsNewerRecordQuery are not read
                            // in this block.
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid)
                            {
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }

                            // Item holds the stored counterpart when one was found. When it is
                            // null the incoming record is treated as new and inserted.
                            if (isNewerRecordResponse.Item != null)
                            {
                                // The comparison is strict, so equal timestamps cause no write.
                                // For example, incoming 10:00:01 against stored 10:00:00 updates
                                // the row, while 10:00:00 against 10:00:00 leaves it unchanged.
                                if (item.LastModified > isNewerRecordResponse.Item.LastModified)
                                {
                                    // The existing local row is updated with the incoming
                                    // record.
                                    await _repository.UpdateItem(item);
                                }
                            }
                            else
                            {
                                // Inserting is reached only when IsNewerRecord found no stored
                                // counterpart. It does not depend on any date.
                                await _repository.InsertItem(item);
                            }
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe AttendanceStatusType";
                    // AttendanceStatusType goes back to the flag-driven pattern, even though it
                    // comes after AttendanceHistory in the run order.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/AttendanceStatusType/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de AttendanceStatusType",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }
                    // As with every table, a JSON null skips the table and an empty array writes
                    // nothing.
                    List<AttendanceStatusType>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AttendanceStatusType>>(response.Data);
                    if (items != null)
                    {
                        foreach (AttendanceStatusType item in items)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            // A rejected status type stops the run, and the AttendanceHistory rows
                            // written just before it stay in place.
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid)
                            {
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                            if (item.IsNewerRecordQuery.Insert)
                            {
                                await _repository.InsertItem(item);
                            }
                            else if (item.IsNewerRecordQuery.Overwrite)
                            {
                                await _repository.UpdateItem(item);
                            }
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe MemberCategories";
                    // MemberCategories is fetched after the attendance tables and before Target.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/MemberCategories/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de MemberCategories",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }

                    // The list is processed in the order the server sent it, and each item is
                    // awaited before the next one starts.
                    List<MemberCategories>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MemberCategories>>(response.Data);

                    if (items != null)
                    {
                        foreach (MemberCategories item in items)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            // Error text and type are the same as in the other flag-driven tables;
                            // only the type name in ErrorMessage changes.
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid)
                            {
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                            if (item.IsNewerRecordQuery.Insert)
                            {
                                await _repository.InsertItem(item);
                            }
                            else if (item.IsNewerRecordQuery.Overwrite)
                            {
                                await _repository.UpdateItem(item);
                            }
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe Target";
                    // Target follows the standard pattern of health-independent fetch, status
                    // check, per-item newer-record decision, then insert or overwrite.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/Target/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de Target",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }
                    // A null list means no Target changes are applied in this run.
                    List<Target>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Target>>(response.Data);
                    if (items != null)
                    {
                        foreach (Target item in items)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid)
                            {
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                            if (item.IsNewerRecordQuery.Insert)
                            {
                                await _repository.InsertItem(item);
                            }
                            else if (item.IsNewerRecordQuery.Overwrite)
                            {
                                await _repository.UpdateItem(item);
                            }
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe UserRoles";
                    // UserRoles is replaced as a whole rather than merged item by item.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/UserRoles/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de UserRoles",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }
                    List<UserRoles>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserRoles>>(response.Data);
                    // The delete runs only for a non-null list. A JSON null leaves the stored
                    // roles untouched, while an empty array clears them and inserts none.
                    if (items != null) {
                        // The delete must come before the inserts, or the received roles would be
                        // added next to the old ones. If an insert then throws, the table is left
                        // holding only the roles inserted so far.
                        await _repository.DeleteItems<UserRoles>();
                        foreach (UserRoles item in items) {
                            // Inserts run without IsNewerRecord, since the table was emptied just
                            // above.
                            await _repository.InsertItem(item);
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe WeaponCategories";
                    // The path segment here is the singular WeaponCategory, while the status and
                    // error texts say WeaponCategories. The server path is the one that matters
                    // for the request.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/WeaponCategory/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de WeaponCategories",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }
                    // The list type is WeaponCategory to match the path, and items go through the
                    // usual IsNewerRecord flow.
                    List<WeaponCategory>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<WeaponCategory>>(response.Data);
                    if (items != null)
                    {
                        foreach (WeaponCategory item in items)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            // A rejected category stops the run before WeaponTypes and Weapons are
                            // fetched.
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid)
                            {
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                            if (item.IsNewerRecordQuery.Insert)
                            {
                                await _repository.InsertItem(item);
                            }
                            else if (item.IsNewerRecordQuery.Overwrite)
                            {
                                await _repository.UpdateItem(item);
                            }
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe WeaponTypes";
                    // WeaponTypes is fetched after WeaponCategory and before UserTagTypes,
                    // UserTags and Weapons.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/WeaponTypes/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de WeaponTypes",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }

                    // Items are deserialized as WeaponTypes and applied with the standard flags.
                    List<WeaponTypes>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<WeaponTypes>>(response.Data);

                    if (items != null)
                    {
                        foreach (WeaponTypes item in items)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid)
                            {
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                            if (item.IsNewerRecordQuery.Insert)
                            {
                                await _repository.InsertItem(item);
                            }
                            else if (item.IsNewerRecordQuery.Overwrite)
                            {
                                await _repository.UpdateItem(item);
                            }
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe UserTagTypes";
                    // UserTagTypes comes before UserTags in the run order, and both use the
                    // standard pattern.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/UserTagTypes/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de UserTagTypes",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }
                    // An empty array writes nothing here, just as in the other flag-driven tables.
                    List<UserTagTypes>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserTagTypes>>(response.Data);
                    if (items != null) {
                        foreach (UserTagTypes item in items) {
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply) {
                                continue;
                            }
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid) {
                                Error = new CommunicationError {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                            if (item.IsNewerRecordQuery.Insert) {
                                await _repository.InsertItem(item);
                            } else if (item.IsNewerRecordQuery.Overwrite) {
                                await _repository.UpdateItem(item);
                            } 
                        }
                    }

                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe UserTags";
                    // UserTags is fetched after UserTagTypes and before Weapons.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/UserTags/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de UserTags",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }

                    // Each tag is checked and written in the order received.
                    List<UserTags>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserTags>>(response.Data);

                    if (items != null)
                    {
                        foreach (UserTags item in items)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid)
                            {
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                            if (item.IsNewerRecordQuery.Insert)
                            {
                                await _repository.InsertItem(item);
                            }
                            else if (item.IsNewerRecordQuery.Overwrite)
                            {
                                await _repository.UpdateItem(item);
                            }
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe Weapons";
                    // Weapons keeps the shared fetch and validation, but hands the write to
                    // SaveWeapon instead of choosing between insert and update here.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/Weapons/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de Weapons",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }

                    List<Weapons>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Weapons>>(response.Data);

                    if (items != null)
                    {
                        foreach (Weapons item in items)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            // Validation is identical to the other tables and still runs before
                            // any save is tried.
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid)
                            {
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }

                            // SaveWeapon receives the whole IsNewerRecordResponse, so it has the
                            // found stored item, if any, when it decides how to store the weapon.
                            // The Insert and Overwrite flags are not read in this block.
                            SaveWeaponResponse saveWeaponResponse = await _repository.SaveWeapon(item, isNewerRecordResponse);

                            // A failed save is a second stop point that the plain tables lack. The
                            // run ends with Error set and later tables unfetched.
                            if (!saveWeaponResponse.Success)
                            {
                                // The verb in Message is toevoegen when no stored item was found
                                // and aanpassen otherwise. ErrorMessage adds the save status after
                                // a line break; for example, Weapons with Id 12 gives Module:
                                // Weapons; Nummer: 12, then the status on the next line.
                                Error = new CommunicationError
                                {
                                    Message = $"Fout tijdens {(isNewerRecordResponse.Item == null ? "toevoegen" : "aanpassen")} Weapon",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}\n{saveWeaponResponse.Status.ToString()}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe CanteenItems";
                    // CanteenItems returns to the standard flag-driven pattern after the
                    // weapon-specific save.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/CanteenItems/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de CanteenItems",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }
                    // A null or empty list leaves the stored canteen items untouched.
                    List<CanteenItems>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CanteenItems>>(response.Data);
                    if (items != null)
                    {
                        foreach (CanteenItems item in items)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid)
                            {
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                            if (item.IsNewerRecordQuery.Insert)
                            {
                                await _repository.InsertItem(item);
                            }
                            else if (item.IsNewerRecordQuery.Overwrite)
                            {
                                await _repository.UpdateItem(item);
                            }
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe WeaponsHandoutHistory";
                    // WeaponsHandoutHistory mirrors the Weapons block. It runs the shared
                    // validation first and then a dedicated save whose result is checked.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/WeaponsHandoutHistory/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de WeaponsHandoutHistory",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }
                    List<WeaponsHandoutHistory>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>(response.Data);

                    if (items != null)
                    { 
                        foreach (WeaponsHandoutHistory item in items)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid)
                            {
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                            // SaveWeaponsHandoutHistory receives the full IsNewerRecordResponse,
                            // and this block reads neither the Insert nor the Overwrite flag.
                            SaveWeaponHandoutHistoryResponse saveWeaponHandoutHistoryResponse = await _repository.SaveWeaponsHandoutHistory(item, isNewerRecordResponse);

                            if (!saveWeaponHandoutHistoryResponse.Success)
                            {
                                // Message reuses the Weapon wording, with toevoegen or aanpassen
                                // chosen by whether Item is null. The handout record is named
                                // through its type in ErrorMessage, together with the save status.
                                Error = new CommunicationError
                                {
                                    Message = $"Fout tijdens {(isNewerRecordResponse.Item == null ? "toevoegen" : "aanpassen")} Weapon",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}\n{saveWeaponHandoutHistoryResponse.Status.ToString()}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe IntroduceeRegister";
                    // IntroduceeRegister follows the standard pattern after the handout history.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/IntroduceeRegister/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de IntroduceeRegister",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }
                    // Entries are applied in the order the server sent them.
                    List<IntroduceeRegister>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<IntroduceeRegister>>(response.Data);
                    if (items != null)
                    {
                        foreach (IntroduceeRegister item in items)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid)
                            {
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                            if (item.IsNewerRecordQuery.Insert)
                            {
                                await _repository.InsertItem(item);
                            }
                            else if (item.IsNewerRecordQuery.Overwrite)
                            {
                                await _repository.UpdateItem(item);
                            }
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe SytarexTypes";
                    // SytarexTypes is fetched before SytarexCards and SytarexResults in the run order.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/SytarexTypes/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de SytarexTypes",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }
                    // Sytarex types are applied with the standard flags before any card or result
                    // is fetched.
                    List<SytarexTypes>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SytarexTypes>>(response.Data);
                    if (items != null)
                    {
                        foreach (SytarexTypes item in items)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid)
                            {
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                            if (item.IsNewerRecordQuery.Insert)
                            {
                                await _repository.InsertItem(item);
                            }
                            else if (item.IsNewerRecordQuery.Overwrite)
                            {
                                await _repository.UpdateItem(item);
                            }
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe SytarexCards";
                    // SytarexCards comes after SytarexTypes and before SytarexResults.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/SytarexCards/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de SytarexCards",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }
                    // Cards use the same newer-record decision as the other flag-driven tables.
                    List<SytarexCards>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SytarexCards>>(response.Data);
                    if (items != null)
                    {
                        foreach (SytarexCards item in items)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid)
                            {
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                            if (item.IsNewerRecordQuery.Insert)
                            {
                                await _repository.InsertItem(item);
                            }
                            else if (item.IsNewerRecordQuery.Overwrite)
                            {
                                await _repository.UpdateItem(item);
                            }
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe SytarexResults";
                    // SytarexResults is the last of the Sytarex tables in the run order.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/SytarexResults/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de SytarexResults",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }
                    // Results are the last of the three Sytarex tables written in this run.
                    List<SytarexResults>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SytarexResults>>(response.Data);
                    if (items != null)
                    {
                        foreach (SytarexResults item in items)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid)
                            {
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                            if (item.IsNewerRecordQuery.Insert)
                            {
                                await _repository.InsertItem(item);
                            }
                            else if (item.IsNewerRecordQuery.Overwrite)
                            {
                                await _repository.UpdateItem(item);
                            }
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe Settings";
                    // Settings is fetched near the end of the run, so a failure in any earlier
                    // table keeps it from being updated in that run.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/Settings/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de Settings",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }
                    // Setting is the item type, in the singular, while the path and texts use
                    // Settings.
                    List<Setting>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Setting>>(response.Data);
                    if (items != null) {
                        foreach (Setting item in items) {
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid) {
                                Error = new CommunicationError {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                            if (item.IsNewerRecordQuery.Insert) {
                                await _repository.InsertItem(item);
                            } else if (item.IsNewerRecordQuery.Overwrite) {
                                await _repository.UpdateItem(item);
                            }
                        }
                    }
                }
                {
                    DateTime lastSyncDate = _requestDateService.GetLastSuccessRequestDate();
                    InfoMessage.Content = "Downloaden nieuwe UserSettings";
                    // UserSettings is the final table block, and its success is the last step
                    // before GetData returns true.
                    DeltaSyncResponse response = await ExecuteAsync(() => HttpClientHelper.GetAsync<DeltaSyncResponse>(_settings.Url, $"DeltaSyncController/GetData/UserSettings/{lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", _settings.ApiKey));
                    if (response.Status == ResponseStatus.Error || response.Status == ResponseStatus.Failure)
                    {
                        Error = new CommunicationError
                        {
                            Message = "Fout tijdens het downloaden van de UserSettings",
                            ErrorMessage = response.Message,
                            CommunicationErrorType = CommunicationErrorType.CustomError
                        };
                        return false;
                    }
                    // Items are deserialized as UserSettings and applied with the standard flags.
                    List<UserSettings>? items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserSettings>>(response.Data);

                    if (items != null)
                    {
                        foreach (UserSettings item in items)
                        {
                            IsNewerRecordResponse isNewerRecordResponse = await _repository.IsNewerRecord(item);
                            if (!isNewerRecordResponse.Apply)
                            {
                                continue;
                            }
                            if (!isNewerRecordResponse.Success || item.IsNewerRecordQuery.Invalid)
                            {
                                Error = new CommunicationError
                                {
                                    Message = "De 'Laatst gewijzigd' datum voor het record is incorrect!",
                                    ErrorMessage = $"Module: {item.GetType().Name}; Nummer: {item.Id}",
                                    CommunicationErrorType = CommunicationErrorType.MemberOrWeapon
                                };
                                return false;
                            }
                            if (item.IsNewerRecordQuery.Insert)
                            {
                                await _repository.InsertItem(item);
                            }
                            else if (item.IsNewerRecordQuery.Overwrite)
                            {
                                await _repository.UpdateItem(item);
                            }
                        }
                    }
                }
                // This return is reached only when every table block ran without an early return
                // or an exception.
                return true;
            }
            catch (Exception ex)
            {
                // Only ex.Message is logged and Error is not set, so an exception leaves the
                // caller with false and whatever Error held before.
                Log("Get data exception: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Reports the local data version to the server and then moves the stored request date
        /// forward through _requestDateService. It returns true only when the compare dates were
        /// read and the post completed without an exception.
        /// </summary>
        private async Task<bool> ConfirmStamDataVersie()
        {
            // Relative endpoint name, combined with _settings.Url inside
            // HttpClientHelper.PostAsync.
            string url = "confirmDataVersie";
            // The text ends with a line break from Environment.NewLine, so anything appended to
            // Content afterwards starts on a new line.
            InfoMessage.Content = $"Versie bevestigen bij de server...{Environment.NewLine}";
            try
            {
                // GetCompareDates is called with true, and the array it returns becomes the body
                // posted to the server as is.
                DateTime[] newLastModifiedDates = await _syncManager.GetCompareDates(true);
                // The value produced by the post, if any, is not inspected. Only an exception
                // stops the method before the request date is updated.
                await ExecuteAsync(() => HttpClientHelper.PostAsync(_settings.Url, _settings.ApiKey, url, newLastModifiedDates));
                // This runs only after the post has completed without throwing, so a failed
                // confirmation leaves the stored request date unchanged. UpdateLastRequestDate is
                // called with false.
                _requestDateService.UpdateLastRequestDate(false);
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from GetCompareDates, the post or the date update all land here. Only
                // the message is logged, Error is not set, and the method returns false.
                Log("Confirm data versie:" + ex.Message);
            }
            return false;
        }
    }
}
