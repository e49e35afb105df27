/*
 * Runs one delta synchronisation between the local database and the server over the socket it
 * inherits. First, local member changes and locally stored sales histories are uploaded; if that
 * step reports failure, nothing else happens. Next, every local row flagged Changed is packed into
 * one SYNC request and written to the socket as JSON, and the reply is read back. When the reply
 * succeeds, each server record is merged into the matching local row, usually only when the
 * server's Updated stamp is newer. AppState.IsSyncing is set for the whole run and cleared at the
 * end, and the socket is always handed back to ReadSocketMessages afterwards.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Helpers;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using System.Text;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Uses the database context, organization and TcpClient-style Socket from SyncClient. A single
    /// RequestModel built from these serves both the upload phase and the merge phase of a sync.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Returns nothing and never throws to its caller: every exception inside the connected
        /// branch is logged and swallowed. When the socket is missing or not connected, the method
        /// does nothing at all, and that includes the final handback to ReadSocketMessages.
        /// </summary>
        public async Task GetDeltaAsync()
        {
            // The same RequestModel reads the local rows that go into the request and writes the
            // server rows back afterwards. Both phases therefore work against one context and one
            // organization.
            var requestModel = new RequestModel(base.dBContext, base.organization);
            // The whole try/catch/finally sits inside this check. So IsSyncing, MemberUpdated and
            // ReadSocketMessages are only touched when a connected socket exists.
            if (base.Socket != null && base.Socket.Client.Connected)
            {
                // The finally block copies the largest Updated in this list into
                // AppState.MemberUpdated, but only when the list has at least one entry. An empty
                // list leaves MemberUpdated as it was.
                var memberChangedDates = new List<MemberChangedDateResponse>();
                try
                {
                    // Set before any upload starts, so the flag covers both phases. It is cleared
                    // both on the early return below and in the finally block.
                    AppState.IsSyncing = true;

                    // Uploading must finish first. If it returns false, for example because model
                    // errors were recorded, no SYNC request is sent. The finally block still runs,
                    // so ReadSocketMessages is still called.
                    var uploaded = await UploadLocalChanges(requestModel);
                    if (!uploaded)
                    {
                        // Cleared here as well as in finally. The return below passes through
                        // finally, which clears it again and resumes socket reading.
                        AppState.IsSyncing = false;
                        return;
                    }

                    // Request data
                    var req = new RequestPackage()
                    {
                        Action = RequestActionTypes.SYNC,
                        User = AppState.LoggedInUser,
                        Data = new Database.Models.DeltaSyncResponse()
                        {
                            Weapons = requestModel.GetWeapons(new WeaponsRequestModel()
                            {
                                HasHistoryWeaponId = AppState.WeaponId,
                                ModifiedOnly = true,
                                Archived = true,
                                InActive = true,
                            }).Items.Where(w => w.Changed == true).Select(w => new Weapons_Sync() { Id = w.Id, CatNumber = w.CatNumber, Serial = w.Serial, ReceivedOn = w.ReceivedOn, IsLongWeapon = w.WeaponCategory.IsLongWeapon, IsSemiAutoAllowed = w.WeaponCategory.IsSemiAutoAllowed, IsFromPreviousSeason = w.WeaponType.IsFromPreviousSeason, MarkingId = w.Marking.Id, BrandLocalizationKey = w.Brand.LocalizationKey, TypeLocalizationKey = w.WeaponType.LocalizationKey, WeaponReceivedTypeLocalizationKey = w.WeaponReceivedType != null ? w.WeaponReceivedType.LocalizationKey : "", Reason = w.Reason }).ToList(),
                            WeaponHandoutHistory = requestModel.GetWeaponsHandoutHistory(AppState.WeaponId, 0).Where(w => w.Changed == true).Select(w =>
                            new WeaponHandoutHistory_Sync()
                            {
                                Id = w.Id,
                                HandoutDate = w.HandoutDate,
                                ReturnedDate = w.ReturnedDate,
                                CaliberId = w.Caliber != null ? w.Caliber.Id : null,
                                AmmunitionId = w.Ammunition != null ? w.Ammunition.Id : null,
                                WeaponCategoryId = w.WeaponCategory != null ? w.WeaponCategory.Id : 0,
                                WeaponTypeId = w.WeaponType != null ? w.WeaponType.Id : 0,
                                SerialNumber = w.SerialNumber,
                                CatNumber = w.CatNumber,
                                Weapons = (List<Weapons_Sync>)w.Weapons.Select(w => new Weapons_Sync() { Id = w.Id, CatNumber = w.CatNumber, Serial = w.Serial, ReceivedOn = w.ReceivedOn, IsLongWeapon = w.WeaponCategory.IsLongWeapon, IsSemiAutoAllowed = w.WeaponCategory.IsSemiAutoAllowed, IsFromPreviousSeason = w.WeaponType.IsFromPreviousSeason, MarkingId = w.Marking.Id, BrandLocalizationKey = w.Brand.LocalizationKey, TypeLocalizationKey = w.WeaponType.LocalizationKey, WeaponReceivedTypeLocalizationKey = w.WeaponReceivedType != null ? w.WeaponReceivedType.LocalizationKey : "" }).ToList(),
                                AttendanceIds = w.AttendanceIds,
                            }).ToList(),
                            MemberCategories = requestModel.GetMemberCategories().Where(m => m.Changed == true).ToList(),
                            Targets = requestModel.GetTargets().Where(t => t.Changed == true).ToList(),
                            Attendance = requestModel.GetAttendances(0, '1', false).Where(a => a.Changed).Select(a =>
                            new Attendance_Sync()
                            {
                                Id = a.Id,
                                AttendanceDate = a.AttendanceDate,
                                TypeLocalizationKey = a.Type.LocalizationKey,
                                TypeAdditionLocalizationKey = a.TypeAddition != null ? a.TypeAddition.LocalizationKey : null,
                                Arrival = a.Arrival,
                                Departure = a.Departure,
                                StatusLocalizationKey = a.Status.LocalizationKey,
                                LeftToRightNumbers = a.LeftToRightNumbers,
                                IssueCanteenReceipt = a.IssueCanteenReceipt,
                                DoesNotComply = a.DoesNotComply,
                            }).ToList(),
                            AttendanceHistory = requestModel.GetAttendancesHistories(AppState.WeaponId).Where(m => m.Changed == true).Select(m =>
                            new AttendanceHistory_Sync()
                            {
                                Id = m.Id,
                                TypeLocalizationKey = m.Attendance.Type.LocalizationKey,
                                TypeAdditionLocalizationKey = m.Attendance.TypeAddition != null ? m.Attendance.TypeAddition.LocalizationKey : null,
                                Arrival = m.Attendance.Arrival,
                                Departure = m.Attendance.Departure,
                                StatusLocalizationKey = m.Attendance.Status.LocalizationKey,
                                ArriveTime = m.Attendance.ArriveTime,
                                AttendanceDate = m.Attendance.AttendanceDate,
                                LeftToRightNumbers = m.Attendance.LeftToRightNumbers,
                                IssueCanteenReceipt = m.Attendance.IssueCanteenReceipt,
                                Weapons = m.Attendance.Weapons.Select(w => new Weapons_Sync() { Id = w.Id, CatNumber = w.CatNumber, Serial = w.Serial, ReceivedOn = w.ReceivedOn, IsLongWeapon = w.WeaponCategory.IsLongWeapon, IsSemiAutoAllowed = w.WeaponCategory.IsSemiAutoAllowed, IsFromPreviousSeason = w.WeaponType.IsFromPreviousSeason, MarkingId = w.Marking.Id, BrandLocalizationKey = w.Brand.LocalizationKey, TypeLocalizationKey = w.WeaponType.LocalizationKey, WeaponReceivedTypeLocalizationKey = w.WeaponReceivedType != null ? w.WeaponReceivedType.LocalizationKey : "" }).ToList(),
                            }).ToList(),
                            AttendanceStatusTypes = requestModel.GetAttendanceStatusTypes().Where(m => m.Changed == true).ToList(),
                            UserRoles = requestModel.GetUserRoles().Where(m => m.Changed == true).ToList(),
                            UserSettings = requestModel.GetUserSettings().Where(m => m.Changed == true).ToList(),
                            Settings = requestModel.GetSettings().Where(m => m.Changed == true).ToList(),
                            Calibers = requestModel.GetCalibers().Where(m => m.Changed == true).ToList(),
                            CaliberTypes = requestModel.GetCaliberTypes().Where(m => m.Changed == true).ToList(),
                            Ammunitions = requestModel.GetAmmunition().Where(m => m.Changed == true).ToList(),
                            AmmunitionCategories = requestModel.GetAmmunitionCategories().Where(m => m.Changed == true).ToList(),
                            WeaponCategories = requestModel.GetWeaponCategories().Where(m => m.Changed == true).ToList(),
                            IntroduceeRegisters = requestModel.GetIntroducees().Where(m => m.Changed == true).ToList(),
                            SytarexCards = requestModel.GetSytarexCards().Where(m => m.Changed == true).ToList(),
                            UserTags = requestModel.GetUserTags().Where(m => m.Changed == true).ToList(),
                            UserTagTypes = requestModel.GetUserTagTypes().Where(m => m.Changed == true).ToList(),
                            SytarexResults = requestModel.GetSytarexResults().Where(m => m.Changed == true).ToList(),
                            SytarexTypes = requestModel.GetSytarexTypes().Where(m => m.Changed == true).ToList(),
                            WeaponTypes = requestModel.GetWeaponTypes().Where(m => m.Changed == true).ToList(),
                            WalletTransactionHistory = requestModel.GetWalletTransactionHistoryByParams().Where(m => m.Changed == true).ToList(),
                            CanteenItems = requestModel.GetCanteenItems().Where(m => m.Changed == true).OrderBy(m => m.CanteenItemCategoryId).ToList(),
                            SalesDataHistory = requestModel.GetSalesDataHistories(AppState.WeaponId).Where(m => m.Changed == true).ToList()
                                .Select(a => new SalesDataHistory_Sync()
                                {
                                    Id = a.Id,
                                    CanteenItemId = a.CanteenItem.Id,
                                    Date = a.Date.ToUniversalTime(),
                                    Price = a.Price,
                                    ManagementId = a.Management != null ? a.Management.Id : 0,
                                    MemberId = a.Member != null ? a.Member.Id : (int?)null,
                                    AmountOrdered = a.AmountOrdered,
                                    TypeLocalizationKey = a.Type.LocalizationKey,
                                    WeaponId = a.Weapon != null ? a.Weapon.Id : (int?)null,
                                    WalletTransactionHistoryId = a.WalletTransactionHistory != null ? a.WalletTransactionHistory.Id : (int?)null,
                                }).ToList(),                            
                        }
                    };

                    // The request carries, for each table, only the rows whose Changed flag is
                    // true. Navigation properties are flattened into ids and localization keys so
                    // the server can resolve them on its side. Weapons without a received type
                    // send an empty string, while attendance type additions send null. Sales dates
                    // are converted to UTC before sending.
                    var reqJson = JsonConvert.SerializeObject(req);

                    // Write to socket
                    base.Socket.GetStream().Write(Encoding.UTF8.GetBytes(reqJson));

                    // A single buffer of the socket's receive size is reused for every read. The
                    // request above was written as raw UTF-8 bytes with no length prefix, so the
                    // reply is read until the stream reports that no more data is waiting.
                    var buffer = new byte[base.Socket.Client.ReceiveBufferSize];
                    // Holds the decoded reply text; it receives a single Append after all bytes
                    // have been collected.
                    var builder = new StringBuilder();

                    // NetworkStream.ReadTimeout is in milliseconds, so a Read waits at most 1.8
                    // seconds. If it times out, Read throws an IOException, which the catch block
                    // below logs, and the sync ends without merging anything.
                    base.Socket.GetStream().ReadTimeout = 1800;

                    // A single Read returns at most ReceiveBufferSize bytes, so reading goes on
                    // while more data is available and all bytes are decoded together.
                    using var received = new MemoryStream();
                    int bytes;
                    do
                    {
                        // Read may return fewer bytes than the buffer holds. Only the count it
                        // returns is copied into the memory stream, so stale bytes from an earlier
                        // pass never enter the reply.
                        bytes = base.Socket.GetStream().Read(buffer, 0, base.Socket.Client.ReceiveBufferSize);
                        // Bytes are gathered raw rather than decoded per chunk. This way a
                        // multi-byte UTF-8 character split across two reads is not broken into
                        // invalid characters.
                        received.Write(buffer, 0, bytes);
                    } while (bytes > 0 && base.Socket.GetStream().DataAvailable);
                    // One GetString over the complete byte array decodes the full reply. For
                    // example, a reply read as 8192 bytes plus 300 bytes is decoded as a single
                    // 8492-byte array.
                    builder.Append(Encoding.UTF8.GetString(received.ToArray()));

                    // Trim removes surrounding whitespace or line breaks before the envelope is
                    // parsed. Invalid JSON throws here and ends up in the catch block.
                    var response = JsonConvert.DeserializeObject<ResponsePackage>(builder.ToString().Trim());


                    // When Success is false, nothing is merged and the method simply returns
                    // through finally. Changed flags on local rows are not touched in that case.
                    if (response.Success)
                    {
                        // Data is turned back into JSON text with ToString and parsed a second
                        // time, this time into the same DeltaSyncResponse shape that was sent.
                        var respData = JsonConvert.DeserializeObject<Database.Models.DeltaSyncResponse>(response.Data.ToString());

                        // Stays null when the server returns no handout history. After the loop it
                        // holds the last processed history, which the seeding check further down
                        // inspects.
                        WeaponsHandoutHistory weaponHandoutHistory = null;
                        // Count() is called on the collection the server sent. If that collection
                        // is null, an exception is thrown and caught by the outer handler.
                        if (respData.WeaponHandoutHistory.Count() > 0)
                        {
                            weaponHandoutHistory = new WeaponsHandoutHistory();
                            // Each history is processed on its own. An error in one history is
                            // recorded as a model error, but it does not stop the following ones.
                            foreach (var history in respData.WeaponHandoutHistory)
                            {
                                // Remove irrelevant data
                                history.Weapons.RemoveAll(w => !respData.Weapons.Any(rw => rw.Id == w.Id));

                                // Set history
                                weaponHandoutHistory = requestModel.SetCalibersToWeaponHandoutHistory(history);
                                // SetProcessedPackage returns the entity that is actually saved.
                                // Its Exists flag decides below whether the entity is inserted or
                                // reported as an error.
                                weaponHandoutHistory = requestModel.SetProcessedPackage(weaponHandoutHistory);

                                // Errors are collected per history, so each history's failures are
                                // saved separately.
                                var modelErrors = new List<IModelError.Error>();
                                // Only histories that do not exist yet are saved. An existing one
                                // is never overwritten; it produces an error entry holding the
                                // serialized entity and an empty stack trace.
                                if (!weaponHandoutHistory.Exists)
                                {
                                    var result = await requestModel.SaveWeaponHandoutHistoryAsync(weaponHandoutHistory);
                                    // A failed save does not throw. Its Errors list is added to
                                    // the errors for this history.
                                    if (!result.Saved)
                                        modelErrors.AddRange(result.Errors);
                                }
                                else
                                {
                                    modelErrors.Add(new IModelError.Error
                                    {
                                        Description = "Required Id is 0 or already exists. Not saving implicated WeaponHandoutHistory",
                                        Package = JsonConvert.SerializeObject(weaponHandoutHistory),
                                        Stacktrace = ""
                                    });
                                }

                                // Errors are only written when this history produced at least one.
                                // Histories that saved cleanly leave no trace in the error table.
                                if (modelErrors.Count > 0)
                                {
                                    // Errors already attached to the entity, presumably from
                                    // earlier processing, are merged into the same batch so they
                                    // are stored together.
                                    if ((weaponHandoutHistory.Errors != null && weaponHandoutHistory.Errors.Count > 0))
                                    {
                                        // Select with a side effect only runs because ToList
                                        // forces it. The result replaces the entity's list with
                                        // the same error objects, now flagged as not uploaded.
                                        weaponHandoutHistory.Errors = weaponHandoutHistory.Errors.Select(e => { e.UploadedToServer = false; return e; }).ToList();
                                        modelErrors.AddRange(weaponHandoutHistory.Errors);
                                    }

                                    // All is used as a loop. It stops at the first false, so a
                                    // lambda that always returns true visits every error and marks
                                    // each one as not yet uploaded.
                                    modelErrors.All(e => { e.UploadedToServer = false; return true; });
                                    // Saving with UploadedToServer set to false keeps these errors
                                    // marked as still to be reported to the server.
                                    requestModel.SaveModelErrors(modelErrors);
                                }
                            }
                        }

                        // Settings are matched by LocalizationKey rather than Id. Every local row
                        // with that key is updated, and all of them are saved in one batch.
                        var settings = new List<Setting>();
                        // Becomes true only when the batch save below reports success. That in
                        // turn triggers reseeding of the drop-down values.
                        var anySettingChanged = false;
                        foreach (var setting in respData.Settings)
                        {
                            // Unlike most tables below, settings ignore the Updated stamp: the
                            // server's Value and Favorite always overwrite the local row.
                            foreach (var s in requestModel.DbContext.Settings.Where(s => s.LocalizationKey.Equals(setting.LocalizationKey)).GetAll())
                            {
                                // Changed is set only when the outgoing request also contained
                                // this key and the server sent a non-empty value. For example, if
                                // key K was sent and the server returns "5", Changed becomes true
                                // and Value becomes "5". If the server returns "", Changed keeps
                                // its loaded value, but Value still becomes "".
                                if (req.Data.Settings.Any(sett => sett.LocalizationKey.Equals(s.LocalizationKey) && setting.Value != null && setting.Value.Length > 0))
                                    s.Changed = true;
                                s.Value = setting.Value;
                                s.Favorite = setting.Favorite;
                                // Every matching local row is added, even when nothing differs, so
                                // the batch may re-save rows whose values are unchanged.
                                settings.Add(s);
                            }    
                        }

                        // SaveSettings is skipped for an empty list. Short-circuit evaluation
                        // means Saved is only read after a real save.
                        if (settings.Any() && requestModel.SaveSettings(settings).Saved)
                            anySettingChanged = true;

                        // Seeding runs only when the server sent weapons, at least one handout
                        // history was processed, and the last one processed still has Id 0.
                        if (respData.Weapons.Count > 0 && weaponHandoutHistory != null && weaponHandoutHistory.Id == 0)
                            DataSeeder.SeedWinkelpaspoort(requestModel, true);
                        // Drop-down values are reseeded only after a successful settings save,
                        // because they can depend on the setting values that just changed.
                        if (anySettingChanged)
                            DataSeeder.SeedFirstTimeDropDownValues(requestModel, true, true);

                        // From here on, most tables follow one pattern. The local row is loaded by
                        // the server Id, and rows missing locally are skipped rather than
                        // inserted. The row is saved only when the local Updated is older than the
                        // server's. The saved object takes Id and Organization from the local row
                        // and its data fields from the server.
                        foreach (var mcres in respData.MemberCategories)
                        {
                            var memcat = await requestModel.GetMemberCategoryAsync(mcres.Id);
                            if (memcat != null && memcat.Updated < mcres.Updated)
                            {
                                // Changed is explicitly false, so a category taken over from the
                                // server is not sent back in the next SYNC request.
                                await requestModel.SaveMemberCategoryAsync(new MemberCategories() {
                                    Id = memcat.Id,
                                    Description = mcres.Description,
                                    IsTemporaryLicense = mcres.IsTemporaryLicense,
                                    LocalizationKey = mcres.LocalizationKey,
                                    Updated = mcres.Updated,
                                    Organization = memcat.Organization,
                                    OrganizationId = memcat.OrganizationId,
                                    Changed = false,
                                });
                            }
                        }

                        // Targets follow the same newer-wins rule.
                        foreach (var target in respData.Targets)
                        {
                            var targ = await requestModel.GetTargetAsync(target.Id);
                            if (targ != null && targ.Updated < target.Updated)
                            {
                                // Only the shooting date, the ownership fields and Updated are set
                                // on the new object. Any other Target property keeps its default
                                // value in what is passed to the save.
                                await requestModel.SaveTargetAsync(new Target()
                                {
                                    Id = targ.Id,
                                    TargetShootingDate = target.TargetShootingDate,
                                    Organization = targ.Organization,
                                    OrganizationId = targ.OrganizationId,
                                    Updated = target.Updated,
                                });
                            }
                        }

                        // Attendances are changed in place on the loaded entity rather than
                        // rebuilt. The comparison is written as server newer than local, which is
                        // the same rule as elsewhere.
                        foreach (var att in respData.Attendance)
                        {
                            var attendance = new Attendance();
                            // The loaded entity replaces the instance created just before it. A
                            // null result skips the server record.
                            attendance = await requestModel.GetAttendanceAsync(att.Id);
                            if (attendance != null && att.Updated > attendance.Updated)
                            {
                                attendance.Id = att.Id;
                                attendance.AttendanceDate = att.AttendanceDate;
                                // Types are resolved by localization key. An unknown key leaves
                                // Type null because FirstOrDefault finds nothing.
                                attendance.Type = requestModel.GetAttendanceTypes().Where(aty => aty.LocalizationKey.Equals(att.TypeLocalizationKey)).FirstOrDefault();
                                // When the server sent a null TypeAdditionLocalizationKey,
                                // Equals(null) is false for every entry, so TypeAddition becomes
                                // null.
                                attendance.TypeAddition = requestModel.GetAttendanceTypeAdditions().FirstOrDefault(ata => ata.LocalizationKey.Equals(att.TypeAdditionLocalizationKey));
                                attendance.Arrival = att.Arrival;
                                attendance.Departure = att.Departure;
                                attendance.Status = requestModel.GetAttendanceStatusTypes().Where(ast => ast.LocalizationKey.Equals(att.StatusLocalizationKey)).FirstOrDefault();
                                // The server value is used when present. When it is null, the
                                // value comes from the random-starting-order setting: false if
                                // that setting's Value equals NO_ENUM as text, otherwise true. For
                                // example, a null server value and a setting equal to NO_ENUM give
                                // false.
                                attendance.LeftToRightNumbers = att.LeftToRightNumbers ?? (requestModel.GetSetting(Constants.Constant.SETTING_GENERATE_STARTING_ORDER_RANDOMLY).Value == Constants.Constant.NO_ENUM.ToString() ? false : true);
                                attendance.IssueCanteenReceipt = att.IssueCanteenReceipt;
                                attendance.DoesNotComply = att.DoesNotComply;
                                // Copying the server stamp makes the local row as new as the
                                // server's. A repeated sync with the same data then skips it.
                                attendance.Updated = att.Updated;

                                // Saved per record, so a failure on a later attendance does not
                                // undo the earlier ones. An exception still aborts the remaining
                                // merge.
                                await requestModel.SaveAttendanceAsync(attendance);
                            }
                        }

                        // The attendance is found through the history row it owns, not by its own
                        // Id. This pass changes the tracked entity without saving it.
                        foreach (var attHist in respData.AttendanceHistory)
                        {
                            // FirstOrDefaultAsync returns null when no local attendance owns a
                            // history with this Id, and that server record is then skipped.
                            var attendance = await requestModel.DbContext.Attendance.Where(a => a.AttendanceHistories.Any(ah => ah.Id == attHist.Id)).FirstOrDefaultAsync();
                            // Updated is not changed in this pass. The same comparison in the
                            // later pass over this list therefore still holds for the same rows.
                            if (attendance != null && attHist.Updated > attendance.Updated)
                            {
                                attendance.AttendanceDate = attHist.AttendanceDate;
                                attendance.Type = requestModel.GetAttendanceTypes().Where(aty => aty.LocalizationKey.Equals(attHist.TypeLocalizationKey)).FirstOrDefault();
                                attendance.TypeAddition = requestModel.GetAttendanceTypeAdditions().FirstOrDefault(ata => ata.LocalizationKey.Equals(attHist.TypeAdditionLocalizationKey));
                                attendance.Arrival = attHist.Arrival;
                                attendance.Departure = attHist.Departure;
                                attendance.Status = requestModel.GetAttendanceStatusTypes().Where(ast => ast.LocalizationKey.Equals(attHist.StatusLocalizationKey)).FirstOrDefault();
                                // Here the server value is taken as it is, without the
                                // setting-based fallback used for plain attendances.
                                attendance.LeftToRightNumbers = attHist.LeftToRightNumbers;
                                attendance.IssueCanteenReceipt = attHist.IssueCanteenReceipt;
                            }
                        }

                        // Status types carry display data (icon, CSS colour and class) as well as
                        // flags. All of these are replaced by the server's values.
                        foreach (var attstat in respData.AttendanceStatusTypes)
                        {
                            var ast = await requestModel.GetAttendanceStatusTypeAsync(attstat.Id);
                            // An unknown status Id or an older server stamp leaves the local row
                            // unchanged.
                            if (ast != null && ast.Updated < attstat.Updated)
                            {
                                await requestModel.SaveAttendanceStatusTypeAsync(new AttendanceStatusType()
                                {
                                    Id = ast.Id,
                                    Archived = attstat.Archived,
                                    LocalizationKey = attstat.LocalizationKey,
                                    Warning = attstat.Warning,
                                    IsExcused = attstat.IsExcused,
                                    IsShootingPresent = attstat.IsShootingPresent,
                                    IsAttendingAsMember = attstat.IsAttendingAsMember,
                                    Icon = attstat.Icon,
                                    CssColor = attstat.CssColor,
                                    CssClass = attstat.CssClass,
                                    Organization = ast.Organization,
                                    OrganizationId = ast.OrganizationId,
                                    Updated = attstat.Updated,
                                });
                            }
                        }

                        // User roles keep their local Users collection and ownership. Everything
                        // else, including Changed, comes from the server.
                        foreach (var uro in respData.UserRoles)
                        {
                            var ur = await requestModel.GetUserRoleAsync(uro.Id);
                            // Same newer-wins rule; roles not present locally are skipped.
                            if (ur != null && ur.Updated < uro.Updated)
                            {
                                await requestModel.SaveUserRoleAsync(new UserRoles()
                                {
                                    Id = ur.Id,
                                    Description = uro.Description,
                                    LocalizationKey = uro.LocalizationKey,
                                    IsDefaultRole = uro.IsDefaultRole,
                                    Changed = uro.Changed,
                                    DateFormat = uro.DateFormat,
                                    Language = uro.Language,
                                    Name = uro.Name,
                                    Users = ur.Users,
                                    Organization = ur.Organization,
                                    OrganizationId = ur.OrganizationId,
                                    Updated = uro.Updated,
                                });
                            }
                        }

                        foreach (var uset in respData.UserSettings)
                        {
                            var userSetting = requestModel.DbContext.UserSettings.Where(u => u.Name.Equals(uset.Name) && u.UserId == uset.UserId).FirstOrDefault();
                            // User settings are matched by Name and UserId, not by Id. The local
                            // time stamp is converted to UTC before it is compared
                            // with the server value.
                            if (userSetting != null && userSetting.Updated.ToUniversalTime() < uset.Updated)
                            {
                                // Organization comes from the local row, but OrganizationId is
                                // read from the request model's organization. The stored Updated
                                // is the server's value.
                                await requestModel.SaveUserSettingAsync(new UserSettings()
                                {
                                    Id = userSetting.Id,
                                    Name = uset.Name,
                                    Organization = userSetting.Organization,
                                    OrganizationId = requestModel.GetOrganization().Id,
                                    User = userSetting.User,
                                    UserId = userSetting.UserId,
                                    Value = uset.Value,
                                    Updated = uset.Updated,
                                });
                            }
                        }

                        // Calibers keep their local CaliberType link. Only the current and old
                        // codes and Updated come from the server.
                        foreach (var cal in respData.Calibers)
                        {
                            var cali = await requestModel.GetCaliberAsync(cal.Id);
                            // The local row must exist and be older before anything is written.
                            if (cali != null && cali.Updated < cal.Updated)
                            {
                                await requestModel.SaveCaliberAsync(new Caliber()
                                {
                                    Id = cali.Id,
                                    CaliberCode = cal.CaliberCode,
                                    OldCaliberCode = cal.OldCaliberCode,
                                    CaliberType = cali.CaliberType,
                                    CaliberTypeId = cali.CaliberTypeId,
                                    Organization = cali.Organization,
                                    OrganizationId = cali.OrganizationId,
                                    Updated = cal.Updated,
                                });
                            }
                        }

                        // Caliber types take only Name and Updated from the server.
                        foreach (var caltype in respData.CaliberTypes)
                        {
                            var ctype = await requestModel.GetCaliberTypeAsync(caltype.Id);
                            if (ctype != null && ctype.Updated < caltype.Updated)
                            {
                                await requestModel.SaveCaliberTypeAsync(new CaliberTypes()
                                {
                                    Id = ctype.Id,
                                    Name = caltype.Name,
                                    Organization = ctype.Organization,
                                    OrganizationId = ctype.OrganizationId,
                                    Updated = caltype.Updated,
                                });
                            }
                        }

                        // The lookup here is synchronous, unlike most of the other tables.
                        foreach (var amm in respData.Ammunitions)
                        {
                            var ammo = requestModel.GetAmmunition(amm.Id);
                            if (ammo != null && ammo.Updated < amm.Updated)
                            {
                                // AmmunitionCategory and Caliber are read from the server object
                                // to get their Ids, so both are expected in the reply. A missing
                                // one throws and ends the merge in the catch block.
                                await requestModel.SaveAmmunitionAsync(new Ammunition()
                                {
                                    Id = ammo.Id,
                                    Organization = ammo.Organization,
                                    OrganizationId = ammo.OrganizationId,
                                    AmmunitionCategoryId = amm.AmmunitionCategory.Id,
                                    CaliberId = amm.Caliber.Id,
                                    Brand = amm.Brand,
                                    Name = amm.Name,
                                    Updated = amm.Updated,
                                });
                            }
                        }

                        // Ammunition categories take only Name and Updated from the server.
                        foreach (var ammCat in respData.AmmunitionCategories)
                        {
                            var ammunitionCategory = requestModel.GetAmmunitionCategory(ammCat.Id);
                            if (ammunitionCategory != null && ammunitionCategory.Updated < ammCat.Updated)
                            {
                                await requestModel.SaveAmmunitionCategoryAsync(new AmmunitionCategories()
                                {
                                    Id = ammunitionCategory.Id,
                                    Name = ammCat.Name,
                                    Organization = ammunitionCategory.Organization,
                                    OrganizationId = ammunitionCategory.OrganizationId,
                                    Updated = ammCat.Updated,
                                });
                            }
                        }

                        // Weapon categories copy the long-weapon and semi-auto flags.
                        foreach (var wCat in respData.WeaponCategories)
                        {
                            var weaponCategory = await requestModel.GetWeaponCategoryAsync(wCat.Id);
                            if (weaponCategory != null && weaponCategory.Updated < wCat.Updated)
                            {
                                // A category without an ammunition category on the server gets a
                                // null AmmunitionCategoryId instead of an exception.
                                await requestModel.SaveWeaponCategoryAsync(new WeaponCategory()
                                {
                                    Id = weaponCategory.Id,
                                    LocalizationKey = wCat.LocalizationKey,
                                    IsLongWeapon = wCat.IsLongWeapon,
                                    IsSemiAutoAllowed = wCat.IsSemiAutoAllowed,
                                    AmmunitionCategoryId = wCat.AmmunitionCategory != null ? wCat.AmmunitionCategory.Id : null,
                                    Organization = weaponCategory.Organization,
                                    OrganizationId = weaponCategory.OrganizationId,
                                    Updated = wCat.Updated,
                                });
                            }
                        }

                        // Introducees keep their local Title. All other personal fields come from
                        // the server, and IntroduceeType must be present on the server object.
                        foreach (var intro in respData.IntroduceeRegisters)
                        {
                            var introdcuee = await requestModel.GetIntroduceeAsync(intro.Id);
                            if (introdcuee != null && introdcuee.Updated < intro.Updated)
                            {
                                await requestModel.SaveIntroducee(new IntroduceeRegister()
                                {
                                    Id = introdcuee.Id,
                                    Attachment = intro.Attachment,
                                    IntroduceeTypeId = intro.IntroduceeType.Id,
                                    IsBpvScholier = intro.IsBpvScholier,
                                    Title = introdcuee.Title,
                                    Address = intro.Address,
                                    BirthDate = intro.BirthDate,
                                    City = intro.City,
                                    EnDate = intro.EnDate,
                                    IntroduceeName = intro.IntroduceeName,
                                    IsPermanent = intro.IsPermanent,
                                    PostalCode = intro.PostalCode,
                                    Telnr = intro.Telnr,
                                    StDate = intro.StDate,
                                    Organization = introdcuee.Organization,
                                    OrganizationId = introdcuee.OrganizationId,
                                    Updated = intro.Updated,
                                });
                            }
                        }

                        // Card types are merged before cards, and cards refer to them through
                        // SytarexTypeId.
                        foreach (var cityp in respData.SytarexTypes)
                        {
                            // Types are looked up straight from the DbContext by Id, without a
                            // request-model helper.
                            var icctyp = requestModel.DbContext.SytarexTypes.Where(ic => ic.Id.Equals(cityp.Id)).FirstOrDefault();
                            if (icctyp != null && icctyp.Updated < cityp.Updated)
                            {
                                await requestModel.SaveSytarexTypeAsync(new SytarexTypes()
                                {
                                    Id = icctyp.Id,
                                    LocalizationKey = cityp.LocalizationKey,
                                    Organization = icctyp.Organization,
                                    OrganizationId = icctyp.OrganizationId,
                                    Updated = cityp.Updated,
                                });
                            }
                        }

                        // Cards keep their local Member link. Dates, card number and type Id come
                        // from the server, so the server object must include SytarexType.
                        foreach (var c in respData.SytarexCards)
                        {
                            var icccard = requestModel.DbContext.SytarexCards.Where(ic => ic.Id.Equals(c.Id)).FirstOrDefault();
                            if (icccard != null && icccard.Updated < c.Updated)
                            {
                                await requestModel.SaveSytarexCardAsync(new SytarexCards()
                                {
                                    Id = icccard.Id,
                                    Organization = icccard.Organization,
                                    OrganizationId = icccard.OrganizationId,
                                    CardNumber = c.CardNumber,
                                    CardRegistrationDate = c.CardRegistrationDate,
                                    ClosingDate = c.ClosingDate,
                                    SytarexTypeId = c.SytarexType.Id,
                                    Member = icccard.Member,
                                    OpeningDate = c.OpeningDate,
                                    Updated = c.Updated,
                                });
                            }
                        }

                        // Tags are merged here before their tag types, which come next.
                        foreach (var uTgy in respData.UserTags)
                        {
                            var userTag = requestModel.DbContext.UserTags.Where(ut => ut.Id.Equals(uTgy.Id)).FirstOrDefault();
                            if (userTag != null && userTag.Updated < uTgy.Updated)
                            {
                                // Only Id, ownership, MemberId and UserTagTypeId are set on the
                                // new object. The server's Updated is not copied to it.
                                await requestModel.SaveUserTagAsync(new UserTags()
                                {
                                    Id = userTag.Id,
                                    Organization = userTag.Organization,
                                    OrganizationId = userTag.OrganizationId,
                                    MemberId = uTgy.MemberId,
                                    UserTagTypeId = uTgy.UserTagType.Id,
                                });
                            }
                        }

                        // Tag types keep their local UserTags collection and take key, icon and
                        // system flag from the server.
                        foreach (var uTyp in respData.UserTagTypes)
                        {
                            var userTagType = requestModel.DbContext.UserTagTypes.Where(ut => ut.Id.Equals(uTyp.Id)).FirstOrDefault();
                            if (userTagType != null && userTagType.Updated < uTyp.Updated)
                            {
                                await requestModel.SaveUserTagTypeAsync(new UserTagTypes()
                                {
                                    Id = userTagType.Id,
                                    UserTags = userTagType.UserTags,
                                    Organization = userTagType.Organization,
                                    OrganizationId = userTagType.OrganizationId,
                                    LocalizationKey = uTyp.LocalizationKey,
                                    Icon = uTyp.Icon,
                                    IsSystemTag = uTyp.IsSystemTag,
                                    Updated = uTyp.Updated,
                                });
                            }
                        }

                        // Results take the Id from the server record. Since the row was matched by
                        // that same Id, this equals the local Id.
                        foreach (var icRes in respData.SytarexResults)
                        {
                            var icResult = requestModel.DbContext.SytarexResults.Where(i => i.Id.Equals(icRes.Id)).FirstOrDefault();
                            if (icResult != null && icResult.Updated < icRes.Updated)
                            {
                                // SytarexCard and SytarexTypeResult must be present on the server
                                // object, because only their Ids are stored.
                                await requestModel.SaveSytarexResultAsync(new SytarexResults()
                                {
                                    Id = icRes.Id,
                                    ChangedDate = icRes.ChangedDate,
                                    ExamDate = icRes.ExamDate,
                                    ExpireDate = icRes.ExpireDate,
                                    SytarexCardId = icRes.SytarexCard.Id,
                                    SytarexTypeResultId = icRes.SytarexTypeResult.Id,
                                    IsPermanent = icRes.IsPermanent,
                                    IsValid = icRes.IsValid,
                                    OverrideValidation = icRes.OverrideValidation,
                                    Result = icRes.Result,

                                    Updated = icRes.Updated,
                                    Organization = icResult.Organization,
                                    OrganizationId = icResult.OrganizationId,
                                });
                            }
                        }

                        // Weapons arrive with flattened keys, which are turned back into local
                        // foreign keys before saving.
                        foreach (var w in respData.Weapons)
                        {
                            var weapon = await requestModel.GetWeaponAsync(w.Id);
                            if (weapon != null && weapon.Updated < w.Updated)
                            {
                                // The null-conditional makes an unknown received-type key give a
                                // null Id instead of throwing.
                                var weaponReceivedTypeId = requestModel.GetWeaponReceivedTypes().Where(t => t.LocalizationKey.Equals(w.WeaponReceivedTypeLocalizationKey)).FirstOrDefault()?.Id;

                                // Brand and Type use FirstOrDefault().Id, so an unknown key throws
                                // and aborts the merge. Reason and ArchivedReasonId fall back to
                                // the local values. For example, a null server Reason keeps the
                                // local text, and a null ArchivedReasonLocalizationKey keeps the
                                // local ArchivedReasonId.
                                await requestModel.SaveWeaponAsync(new Weapons()
                                {
                                    Id = weapon.Id,
                                    ReceivedOn = w.ReceivedOn,
                                    CatNumber = w.CatNumber,
                                    Serial = w.Serial,
                                    MarkingId = (await requestModel.GetMarkingIdAsync(w.MarkingId)).Id,
                                    BrandId = requestModel.GetWeaponBrands().Where(t => t.LocalizationKey.Equals(w.BrandLocalizationKey)).FirstOrDefault().Id,
                                    TypeId = requestModel.GetWeaponTypes().Where(t => t.LocalizationKey.Equals(w.TypeLocalizationKey)).FirstOrDefault().Id,
                                    WeaponReceivedTypeId = weaponReceivedTypeId,
                                    Reason = w.Reason ?? weapon.Reason,
                                    ArchivedReasonId = w.ArchivedReasonLocalizationKey != null ? requestModel.GetArchivedReason().Where(t => t.LocalizationKey.Equals(w.ArchivedReasonLocalizationKey)).FirstOrDefault().Id : weapon.ArchivedReasonId,
                                    Organization = weapon.Organization,
                                    OrganizationId = weapon.OrganizationId,
                                    Updated = w.Updated,
                                });
                            }
                        }

                        // Canteen items are loaded with their link collections. An older local
                        // item has its caliber and weapon-category links rebuilt, and its price
                        // list replaced.
                        foreach (var limatt in respData.CanteenItems)
                        {
                            var ccItem = await requestModel.GetCanteenItemAsync(limatt.Id, true);
                            // The newer-wins rule applies; unknown or up-to-date items are left as
                            // they are.
                            if (ccItem != null && ccItem.Updated < limatt.Updated)
                            {
                                // Every caliber link is deleted in turn. The links are
                                // deleted and the collection is emptied before the server's links
                                // are attached below.
                                foreach (var w in ccItem.Weapons_Calibers.ToList()) await requestModel.DbContext.DeleteAsync(w);
                                // The list is copied with ToList before the links are deleted.
                                // Deleting while enumerating the live collection would change it
                                // during the loop.
                                ccItem.Weapons_Calibers.Clear();

                                // Weapon-category links get the same delete-then-clear treatment
                                // as caliber links.
                                foreach (var w in ccItem.Weapons_WeaponCategories.ToList()) await requestModel.DbContext.DeleteAsync(w);
                                ccItem.Weapons_WeaponCategories.Clear();

                                // All with a lambda that always returns true visits every server
                                // link and points it at the local item.
                                limatt.Weapons_WeaponCategories.All(w => { w.CanteenItem = ccItem; return true; });
                                limatt.Weapons_Calibers.All(w => { w.CanteenItem = ccItem; return true; });

                                // The item is looked up again in the context. Only Description,
                                // NeedsStatistics and Archived are copied onto this instance
                                // before saving.
                                var foundItem = requestModel.DbContext.CanteenItems.FirstOrDefault(c => c.Id == limatt.Id);
                                if (foundItem != null)
                                {
                                    foundItem.Description = limatt.Description;
                                    foundItem.NeedsStatistics = limatt.NeedsStatistics;
                                    foundItem.Archived = limatt.Archived;
                                    await requestModel.SaveCanteenItemAsync(foundItem);

                                    // Called for its effect on the item's stock. The returned
                                    // value is not used.
                                    await requestModel.GetWritableCanteenStockAsync(false, foundItem.Id);

                                    // The old price history is removed first, so the loop below
                                    // writes only the server's prices, each under its server Id.
                                    requestModel.RemovePriceHistory(foundItem.Id);
                                    foreach (var limatt_price in limatt.Prices)
                                    {
                                        await requestModel.SavePriceAsync(new Prices()
                                        {
                                            Id = limatt_price.Id,
                                            CanteenItem = foundItem,
                                            CanteenItemId = foundItem.Id,
                                            AmountInPack = limatt_price.AmountInPack,
                                            BuyingPrice = limatt_price.BuyingPrice,
                                            DiscountPercentage = limatt_price.DiscountPercentage,
                                            Price = limatt_price.Price,
                                            ValidFrom = limatt_price.ValidFrom
                                        });
                                    }
                                }
                            }
                        }

                        // Local sales histories are loaded once and searched for each server
                        // record. Unlike the tables above, no Updated comparison is made, so every
                        // matching row is rewritten.
                        var swh = requestModel.GetSalesDataHistories(AppState.WeaponId);
                        foreach (var history in respData.SalesDataHistory)
                        {
                            // Where never returns null, so FirstOrDefault alone decides whether a
                            // match exists.
                            var foundHistory = swh.Where(swh => swh.Id == history.Id)?.FirstOrDefault();
                            if (foundHistory != null)
                            {
                                // Amount, date, price, MemberId and type come from the server.
                                // Changed, Updated, the management and the links keep their local
                                // values.
                                await requestModel.SaveSalesDataHistorieAsync(new SalesDataHistory()
                                {
                                    Id = foundHistory.Id,
                                    Changed = foundHistory.Changed,
                                    AmountOrdered = history.AmountOrdered,
                                    CanteenItem = foundHistory.CanteenItem,
                                    Date = history.Date,
                                    ManagementId = foundHistory.ManagementId,
                                    Member = foundHistory.Member,
                                    MemberId = history.MemberId,
                                    Price = history.Price,
                                    Organization = foundHistory.Organization,
                                    OrganizationId = foundHistory.OrganizationId,
                                    Type = requestModel.GetCanteenItemSalesTypes().FirstOrDefault(c => c.LocalizationKey.Equals(history.TypeLocalizationKey)),
                                    Updated = foundHistory.Updated,
                                    Weapon = foundHistory.Weapon,
                                    WalletTransactionHistory = foundHistory.WalletTransactionHistory,
                                });
                            }
                        }

                        // Wallet transactions are matched by Id against a fresh query for each
                        // server record.
                        foreach (var walHistory in respData.WalletTransactionHistory)
                        {

                            var foundTransactionItem = requestModel.GetWalletTransactionHistoryByParams().Where(m => m.Id == walHistory.Id).FirstOrDefault();
                            if (foundTransactionItem != null)
                            {
                                // Only Updated comes from the server. Balances, price and links
                                // are written back from the local row.
                                await requestModel.SaveWalletTransactionHistoryAsync(new WalletTransactionHistory()
                                {
                                    Id = foundTransactionItem.Id,
                                    Created = foundTransactionItem.Created,
                                    Member = foundTransactionItem.Member,
                                    MemberId = foundTransactionItem.MemberId,
                                    NewBalance = foundTransactionItem.NewBalance,
                                    PreviousBalance = foundTransactionItem.PreviousBalance,
                                    Price = foundTransactionItem.Price,
                                    Organization = foundTransactionItem.Organization,
                                    OrganizationId = foundTransactionItem.OrganizationId,
                                    SalesDataHistories = foundTransactionItem.SalesDataHistories,
                                    Updated = walHistory.Updated,
                                    Managements = foundTransactionItem.Managements,
                                });
                            }
                        }

                        // This second pass finds attendances through the history record they own
                        // and saves only when the server copy is newer.
                        foreach (var attHist in respData.AttendanceHistory)
                        {
                            // This pass saves the attendances that the earlier pass only modified.
                            // The same newer-wins check applies.
                            var attendance = await requestModel.DbContext.Attendance.Where(a => a.AttendanceHistories.Any(ah => ah.Id == attHist.Id)).FirstOrDefaultAsync();
                            if (attendance != null && attHist.Updated > attendance.Updated)
                            {
                                attendance.AttendanceDate = attHist.AttendanceDate;
                                attendance.Type = requestModel.GetAttendanceTypes().Where(aty => aty.LocalizationKey.Equals(attHist.TypeLocalizationKey)).FirstOrDefault();
                                attendance.TypeAddition = requestModel.GetAttendanceTypeAdditions().FirstOrDefault(ata => ata.LocalizationKey.Equals(attHist.TypeAdditionLocalizationKey));
                                attendance.Arrival = attHist.Arrival;
                                attendance.Departure = attHist.Departure;
                                attendance.Status = requestModel.GetAttendanceStatusTypes().Where(ast => ast.LocalizationKey.Equals(attHist.StatusLocalizationKey)).FirstOrDefault();
                                attendance.LeftToRightNumbers = attHist.LeftToRightNumbers;
                                attendance.IssueCanteenReceipt = attHist.IssueCanteenReceipt;

                                // Each matching attendance is saved on its own, so its update is
                                // stored even if a later record fails.
                                await requestModel.SaveAttendanceAsync(attendance);
                            }
                        }

                    }

                    // Returning here still runs finally, which clears IsSyncing and resumes socket
                    // reading.
                    return;
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed. Records already saved before the failure
                    // stay saved, and the rest are not merged.
                    AppState.Logger.LogError($"Error on {nameof(GetDeltaAsync)}, '{ex.Message}'", ex);


                    // The full exception, including its stack trace, also goes to standard error.
                    Console.Error.WriteLine(ex);
                }
                finally
                {
                    // MemberUpdated is only overwritten when dates were collected. The cast to
                    // nullable DateTime gives Max a nullable result.
                    if (memberChangedDates.Any())
                    {
                        AppState.MemberUpdated = memberChangedDates.Max(m => (DateTime?)m.Updated);
                    }

                    // Cleared on every path out of the connected branch: success, early return and
                    // exception.
                    AppState.IsSyncing = false;

                    // Socket reading is resumed only after the request and reply exchange is
                    // finished.
                    this.ReadSocketMessages();
                }
            }
        }

        /// <summary>
        /// Uploads in three steps: changed members, locally stored sales histories, then a final
        /// error check. Returns true only when no model errors are left to report. Errors are saved
        /// and false is returned otherwise, and an exception in the final step also gives false.
        /// </summary>
        private async Task<bool> UploadLocalChanges(RequestModel requestModel)
        {
            // First upload new/changed information to the server
            var modelErrors = new List<IModelError.Error>();

            #region New/Changed members
            // Blocks on the async query with Result. The list is loaded even when disconnected,
            // because the final check reads its count.
            var newOrChangedMembers = requestModel.DbContext.Members.Where(m => m.Changed == true).ToListAsync().Result;            

            // Members are only uploaded while connected. When disconnected, this block is skipped
            // and no member errors are added.
            if (Connected())
            {
                try
                {

                    // An empty list skips the loop.
                    if (newOrChangedMembers.Any())
                    {                        
                        foreach (var member in newOrChangedMembers)
                        {
                            member.Copy();
                            // Save failures are collected without stopping the loop, so every
                            // changed member is tried.
                            var result = await requestModel.SaveMemberAsync(member);
                            if (!result.Saved)
                                modelErrors.AddRange(result.Errors);                            
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception while saving members is logged. Errors collected before it
                    // still count in the final check.
                    AppState.Logger.LogError($"Error on {nameof(GetDeltaAsync)} > {nameof(UploadLocalChanges)}, '{ex.Message}'", ex);

                }
            }
            #endregion

            #region New Sales Data History
            // Saves one sales history, then updates the statistic values of its canteen item. Some
            // failures are retried by calling itself with a higher attempt count.
            async Task<bool> SaveSalesDataHistory(int countTry, SalesDataHistory history)
            {
                // This list shadows the outer one. Errors from a sales-history attempt go only to
                // the error table inside this function and never reach the outer final check.
                var modelErrors = new List<IModelError.Error>();
                // Each call, including each retry, works on a new DbContext and RequestModel that
                // share the outer connection.
                var shDbContext = new DbContext((ISqlClient)requestModel.DbContext.Connection);
                var shReqModel = new RequestModel(shDbContext, requestModel.DbContext.GetOrganization());

                bool result = false;
                try
                {
                    {
                        // The saved entity comes back on the result object, and its CanteenItemId
                        // decides whether statistics are refreshed.
                        var srSalesDataHistory = (await shReqModel.SaveSalesDataHistorieAsync(history)).SalesDataHistory;
                        // CanteenItemId 0 means there is no canteen item, so no statistic values
                        // are touched.
                        if (srSalesDataHistory.CanteenItemId != 0)
                            foreach (var p in shReqModel.GetStatisticDrinkValues(srSalesDataHistory.CanteenItemId))
                            {
                                // A statistic value counts as changed when a row with its Id
                                // already exists in the outer context.
                                p.Changed = requestModel.DbContext.StatisticDrinkValues.Any(s => s.Id == p.Id);
                                // ConfigureAwait(false) lets the rest of this method continue
                                // without returning to the captured context.
                                modelErrors.AddRange((await requestModel.SaveStatisticDrinkValues(p).ConfigureAwait(false)).Errors);
                            }
                        
                    }
                }
                catch (Exception ex) 
                {
                    // A cancellation is not recorded. With no errors collected, finally then
                    // reports success for this history.
                    if (ex is not OperationCanceledException)
                    {
                        // Other exceptions become one model error that holds the serialized
                        // history and the nested error messages.
                        modelErrors.Add(new IModelError.Error
                        {
                            Description = $"General error: {ex.Message}",
                            Package = JsonConvert.SerializeObject(history),
                            Stacktrace = ex.StackTrace,
                            Errors = ModelErrors.ErrorMessages(ex)
                        });
                    }
                }
                finally
                {
                    // The retry decision is made in finally, so it covers both save errors and
                    // caught exceptions.
                    if (modelErrors.Any())
                    {
                        bool error;
                        // The count is raised before it is checked. Starting at 0, the calls run
                        // with counts 0 to 5, which is six attempts at most.
                        countTry++;
                        // A foreign-key error on CanteenItemId, MemberId or WeaponId is treated as
                        // final. A retry is only made when none of the collected errors is one of
                        // these.
                        error = !(ModelErrors.IsForeignKeyError(modelErrors, "CanteenItemId") 
                            || ModelErrors.IsForeignKeyError(modelErrors, "MemberId")
                            || ModelErrors.IsForeignKeyError(modelErrors, "WeaponId"));
                        // For example, a timeout on every try retries with counts 1 to 5. The call
                        // with count 5 raises it to 6, stops, stores its errors and reports true.
                        if (error && countTry <= 5)
                        {
                            result = await SaveSalesDataHistory(countTry, history);
                        }
                        else
                        {
                            // Errors are stored for later reporting, and true is returned so the
                            // remaining histories are still uploaded.
                            requestModel.SaveModelErrors(modelErrors);
                            // Reporting true after giving up means one failing history does not
                            // stop the loop over the others.
                            result = true;
                        }
                    }
                    else result = true;
                }

                // On a retry, this is the result of the deepest call.
                return result;
            }

            try
            {
                // Only histories stored locally are uploaded here, and only while connected.
                var swhs = requestModel.GetLocalSalesDataHistories();
                // An empty list skips the upload, and StatisticsCount is left as it was.
                if ( Connected() && swhs.Count > 0) {
                    var statisticsCount = 0;
                    foreach (SalesDataHistory swh in swhs) {
                        // The connection is checked before each history. A history skipped while
                        // disconnected is still counted.
                        if ( Connected() ) 
                            if ( !await SaveSalesDataHistory( 0, swh ) )
                                return false;

                        statisticsCount++;

                        // Published after each history so the UI can show upload progress.
                        AppState.StatisticsCount = statisticsCount;
                    }
                }
            }
            catch (Exception ex)
            {                
                // An exception here is logged but does not end the upload. The member error check
                // still follows.
                AppState.Logger.LogError($"Error on {nameof(GetDeltaAsync)} > Saving SalesDataHistory, '{ex.Message}'", ex);
            }
            #endregion

            try
            {
                    // Also add modelerrors of new members                      
                    if (RequestHelper.GetRequestStatus(newOrChangedMembers.Count, RequestStatusTypes.DANGER) == RequestStatusTypes.DANGER)
                    {
                        // Something went wrong saving new memberdata locally                        
                        var serializeMods = newOrChangedMembers.Where(m => modelErrors.Any(me => me.Package.Contains(JsonConvert.SerializeObject(m)))).ToList();

                        // Members whose serialized JSON appears in the Package of a collected
                        // error also have their own Errors added.
                        modelErrors.AddRange(serializeMods.Where(m => m.Errors.Any()).SelectMany(sm => sm.Errors));
                    }

                    // Any error left here is saved and makes the upload report failure, so
                    // GetDeltaAsync ends before sending the SYNC request.
                    if (modelErrors.Any())
                    {
                        // Something went wrong saving data to server
                        requestModel.SaveModelErrors(modelErrors);
                        return false;
                    }

                    // No errors collected: the caller goes on to request the server delta.
                    return true;
                }
            catch (Exception ex)
            {
                // An exception during the final check is logged, and the method falls through to
                // report failure.
                AppState.Logger.LogError($"Error on {nameof(GetDeltaAsync)} > {nameof(UploadLocalChanges)}, '{ex.Message}'", ex);

            }

            // Only reached after such an exception, so the sync is skipped.
            return false;
        }

    }
}
