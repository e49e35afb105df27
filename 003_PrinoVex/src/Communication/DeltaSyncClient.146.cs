/*
 * Applies one change message to the local database of a gym. The message's entity name picks a
 * table, and its JSON Data is read as a list of that table's records. Only the first record's key
 * is used to look up the local row. When that row exists, the same JSON is parsed again as a
 * FieldParameter and passed to the table's Update with the fromUser flag; when it does not,
 * nothing is written. Attendance history and weapon handout messages first compare dates against
 * related stored rows, and ammunition is passed to SaveAmmunitionRecord. A failed Update becomes
 * an unsuccessful ApiResult with a Dutch message and the exception text, and it is logged to
 * controlLogger; the other paths that return a result report success.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Handlers;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Newtonsoft.Json;
using static PrinoVex.Dictionaries.Dictionary;

namespace PrinoVex.Communication;

/// <summary>
/// Holds the per-table handling for incoming change messages. DownloadItems relies on the
/// controlLogger member for error logging and on the settings member for formatting dates and times
/// in one of its messages.
/// </summary>
internal class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Returns an unsuccessful ApiResult only when an Update call inside one of the per-table try
    /// blocks throws. A skipped record, a stale change, an unknown entity or a successful write all
    /// yield successful = true with the same fixed message. Exceptions raised outside those try
    /// blocks are not caught here and reach the caller; examples are parsing the list, indexing the
    /// first entry and the Read calls. gym is passed to every Read and Update, and fromUser is
    /// handed to Update unchanged.
    /// </summary>
    private async Task<ApiResult> DownloadItems(Gym gym, string url, SseMessage msg, bool fromUser)
    {
        // msg.entity is compared with each handler's tableName, so every case label must be a
        // compile-time constant and no two handlers may share a value. An entity that matches none
        // of them goes to default.
        switch(msg.entity)
        {
            case AttendanceHandler.tableName:
                {
                    // msg.response and its Data are asserted non-null with !, so a message without
                    // them throws here. JSON text of null deserializes to a null list, which the
                    // next line handles; this is the only case that checks the list for null.
                    List<AttendanceStatusType>? all = JsonConvert.DeserializeObject<List<AttendanceStatusType>>(msg.response!.Data!);
                    // A null list ends the case without touching the database, and the method
                    // reports success.
                    if (all == null)
                        break;

                    ExistingAttendanceHandler exists = new ExistingAttendanceHandler("id");
                    // Only the first element's Id is looked up, in the table named
                    // AttendanceStatusType rather than AttendanceHandler.tableName, and any
                    // further elements are ignored. An empty list makes all![0] throw here,
                    // outside the try, so that exception leaves the method.
                    FieldParameter? existingRecord = await exists.Read(gym, "AttendanceStatusType", "Id", all![0].Id.ToString());
                    // A null Value means the row is not stored locally. The case then falls to
                    // break and nothing is inserted, because this code only updates rows that
                    // already exist.
                    if(existingRecord!.Value != null!)
                    {
                        try
                        {
                            // The same Data string that was read as a list is parsed again, now as
                            // one FieldParameter, and that object is the update payload. If the
                            // JSON does not fit that shape, the exception is caught below and
                            // turned into a failed result instead of escaping.
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            // fromUser is passed through as received; DownloadItems itself never
                            // branches on it.
                            await exists.Update(gym, "AttendanceStatusType", updateParam, fromUser);
                        }
                        catch(Exception err)
                        {
                            // The exception text is appended after the <br>, so the message shows
                            // the incoming entry's Code and Description first and the technical
                            // cause on the next line.
                            string xA = err.Message;
                            // gelijk de response versturen
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = $"Nieuwe afwezigheidsstatus '{all[0].Code}' omschrijving '{all[0].Description}' kon niet opgeslagen worden.<br>" + xA
                            };

                            // Logged under the fixed source tag DeltaSyncClient/DownloadItems with
                            // exactly the text that is returned, so the log entry and the caller
                            // see the same message.
                            await this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            // Returning here skips the shared success result at the end; the
                            // caller receives successful = false and the message built above.
                            return apiResult;
                        }
                    }
                }
                // Reached after a successful update or when no local row was found; both end in
                // the success result below.
                break;
            // Attendance history is not matched by its own Id. The incoming entry leads to its
            // Attendance row, that row names its current history row, and the write happens only
            // when the incoming entry is at least as new as that current row.
            case AttendanceHistoryHandler.tableName:
                {
                    // Haal eerst de volledige attendance(status)-data op, die te maken heeft met de attendanceHistory die moet worden toegevoegd.
                    List<AttendanceHistory>? all = JsonConvert.DeserializeObject<List<AttendanceHistory>>(msg.response!.Data!);

                    // One ExistingAttendanceHandler performs both lookups below, once in the
                    // attendance table and once in the history table, by passing the table name to
                    // each Read.
                    ExistingAttendanceHandler exists = new ExistingAttendanceHandler("id");
                    // The key is AttendanceId_id of the first incoming history entry. This case
                    // has no null check on the list, so null JSON or an empty list throws here.
                    FieldParameter? existingAtt = await exists.Read(gym, AttendanceHandler.tableName, "Id", all![0].AttendanceId_id.ToString());
                    // Without a local Attendance row there is nothing to compare against, so the
                    // change is skipped and the method reports success.
                    if(existingAtt!.Value != null!)
                    {
                        // The stored Value's string form is parsed as JSON into an Attendance,
                        // whose AttendanceHistoryId points to the history row currently linked to
                        // it.
                        Attendance existAtt = JsonConvert.DeserializeObject<Attendance>(existingAtt!.Value!.ToString()!)!;
                        // Voordat de attendanceHistory wordt toegevoegd, wordt eerst de attendancehistory van het record opgehaald.
                        FieldParameter? histField = await exists.Read(gym, AttendanceHistoryHandler.tableName, "Id", existAtt.AttendanceHistoryId.ToString());

                        // If that linked history row is missing, the change is skipped as well;
                        // the date comparison that follows runs only when a current row exists.
                        if (histField!.Value != null!)
                        {
                            // attendanceHistory is de nieuwe AttendanceHistoryRecord
                            AttendanceHistory attendanceHistory = JsonConvert.DeserializeObject<AttendanceHistory>(histField!.Value!.ToString()!)!;
                            // Als de nieuwe afwezigheidsstatus-record == null of niet gelijk is aan het grootste record, wordt de record opgeslagen als nieuwe "officiele" record voor de afwezigheid.
                            if (attendanceHistory == null! || all![0].Date >= attendanceHistory.Date)
                            {
                                // Verwachtsrecord is de record die kan (maar niet hoeft) worden vervangen.
                                attendanceHistory = all![0];
                            }
                            else
                            {
                                // Reached when the incoming Date is earlier than the stored one.
                                // For example, stored 14:00 with incoming 13:30 ends the case here
                                // with no write and a success result. Incoming 14:00 or later
                                // continues, so a change with an equal timestamp is written again.
                                break;
                            }

                            // From here on, attendanceHistory holds the incoming entry, so the
                            // Lesname used in the failure text below comes from the incoming
                            // entry, not the stored one.
                            try
                            {
                                // The payload is the whole Data string parsed as a FieldParameter,
                                // not the attendanceHistory object chosen above; that object only
                                // decides whether to write and supplies text for the failure
                                // message.
                                FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                                await exists.Update(gym, AttendanceHistoryHandler.tableName, updateParam, fromUser);
                            }
                            catch (Exception err)
                            {
                                string xA = err.Message;
                                // The name of the record's kind comes from a CaliberTypeAdapter
                                // built on the incoming entry's Parent; its ForDisplay fills
                                // placeholder {0} of the message.
                                CaliberTypeAdapter adapter = new CaliberTypeAdapter(all![0].Parent);

                                // The text returned by ContainsOrAttendanceSchemaValue(true) on
                                // the incoming entry fills placeholder {1}, directly after the
                                // quoted display name.
                                string xx = all[0].ContainsOrAttendanceSchemaValue(true);
                                // xy and xz are both empty when Lesname is null or empty.
                                // Otherwise xy adds a fixed lesson label and xz adds the quoted
                                // name, so a Lesname of Pistool appends " Les  omschrijving
                                // (Omschrijving 'Pistool')" after {1}.
                                string xy = (!string.IsNullOrEmpty(attendanceHistory!.Lesname)) ? $" Les  omschrijving" : string.Empty;
                                string xz = (!string.IsNullOrEmpty(attendanceHistory!.Lesname)) ? $" (Omschrijving '{attendanceHistory.Lesname}')" : string.Empty;

                                // string.Format fills {0} to {3} with the display name and the
                                // three parts above. The exception text is then appended directly
                                // after the closing sentence, with no separator.
                                ApiResult apiResult = new ApiResult()
                                {
                                    successful = false,
                                    msg = string.Format("de nieuwe '{0}' {1}{2}{3} kon niet worden opgeslagen.<br>Probeer het eventueel handmatig opnieuw.", adapter.ForDisplay, xx, xy, xz) + xA
                                };
                                // Logged under the same source tag as every other case, with the
                                // text that is returned to the caller.
                                this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                                return apiResult;
                            }
                        }
                    }
                }
                // An older incoming entry, a missing Attendance row or a missing linked history
                // row all reach this break, so the caller sees success in each of those
                // situations.
                break;
            // Caliber changes use the read-then-update pattern. The first entry is kept in
            // newCaliber so the catch block can describe it.
            case CaliberHandler.tableName:
                {
                    List<Caliber>? all = JsonConvert.DeserializeObject<List<Caliber>>(msg.response!.Data!);
                    Caliber newCaliber = all![0];

                    // ExistingCaliberHandler receives the table name as well as the key column,
                    // unlike most handlers in this method, which receive only the key column.
                    ExistingCaliberHandler exists = new ExistingCaliberHandler(CaliberHandler.tableName, "id");
                    FieldParameter? existingRecord = await exists.Read(gym, CaliberHandler.tableName, "Id", newCaliber.Id.ToString());
                    // A caliber that is not found locally is skipped; only rows that already exist
                    // are updated.
                    if(existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, CaliberHandler.tableName, updateParam, fromUser);
                        }
                        catch(Exception err)
                        {
                            string xA = err.Message;
                            // gelijk de response versturen
                            CaliberTypeAdapter adapter = new CaliberTypeAdapter(newCaliber.Parent);
                            string xx = newCaliber.FieldValueForKeyValuesDescription();
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = $"Nieuw '{adapter.ForDisplay}' {xx} kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>" + xA
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            // Caliber types are looked up by the first entry's Id. Their failure text quotes
            // CaliberTypeKey and CaliberTypeDescription of that entry.
            case CaliberTypesHandler.tableName:
                {
                    List<CaliberTypes>? all = JsonConvert.DeserializeObject<List<CaliberTypes>>(msg.response!.Data!);

                    ExistingCaliberTypesHandler exists = new ExistingCaliberTypesHandler("id");
                    // As in the other cases, an empty list throws at all![0] before the try, so
                    // that failure is not converted into an ApiResult.
                    FieldParameter? existingRecord = await exists.Read(gym, CaliberTypesHandler.tableName, "Id", all![0].Id.ToString());
                    if(existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, CaliberTypesHandler.tableName, updateParam, fromUser);
                        }
                        catch(Exception err)
                        {
                            string xA = err.Message;
                            // gelijk de response versturen
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = $"Nieuw type kaliber '{all![0].CaliberTypeKey}' omschrijving '{all[0].CaliberTypeDescription}' kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>" + xA
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            // Ammunition categories follow the same pattern. Category and Description of the first
            // entry appear in the failure text.
            case AmmunitionCategoriesHandler.tableName:
                {
                    List<AmmunitionCategories>? all = JsonConvert.DeserializeObject<List<AmmunitionCategories>>(msg.response!.Data!);

                    ExistingAmmunitionCategorieshandler exists = new ExistingAmmunitionCategorieshandler("id");
                    FieldParameter? existingRecord = await exists.Read(gym, AmmunitionCategoriesHandler.tableName, "Id", all![0].Id.ToString());
                    if (existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, AmmunitionCategoriesHandler.tableName, updateParam, fromUser);
                        }
                        catch (Exception err)
                        {
                            string xA = err.Message;
                            // gelijk de response versturen
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = $"Nieuw type munitiecategorie '{all![0].Category}' omschrijving '{all[0].Description}' kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>"
                                + xA
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            // Ammunition is the only entity not handled inline. The lookup and write are left to
            // SaveAmmunitionRecord, and no ApiResult is built from its outcome here.
            case AmmunitionHandler.tableName:
                {
                    List<Ammunition>? all = JsonConvert.DeserializeObject<List<Ammunition>>(msg.response!.Data!);

                    // The handler, the first parsed entry and the raw Data string are all passed
                    // on. Unless SaveAmmunitionRecord throws, this case ends at break and the
                    // method reports success.
                    ExistingAmmunitionHandler exists = new ExistingAmmunitionHandler("id");
                    // Tot versie 3.4 kon het voor komen dat er twee of meer identieke munitierecords aangemaakt konden worden.
                    await SaveAmmunitionRecord(gym, fromUser, exists, all![0], msg.response!.Data!);
                }
                break;
            // Wallet transaction history uses no descriptive field, so the failure text identifies
            // the row by the same Id that was looked up.
            case WalletTransactionHistoryHandler.tableName:
                {
                    List<WalletTransactionHistory>? all = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(msg.response!.Data!);

                    ExistingWalletTransactionHistoryHandler exists = new ExistingWalletTransactionHistoryHandler("id");
                    FieldParameter? existingRecord = await exists.Read(gym, WalletTransactionHistoryHandler.tableName, "Id", all![0].Id.ToString());
                    if(existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, WalletTransactionHistoryHandler.tableName, updateParam, fromUser);
                        }
                        catch(Exception err)
                        {
                            // gelijk de response versturen
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = "Wallettransactiegeschiedenis ID '" + all![0].Id.ToString() + "' kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>"
                                + err.Message
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            // Sales data history is looked up by Id, but its failure text shows ItemId, so the
            // number in the message is not the key that was searched for.
            case SalesDataHistoryHandler.tableName:
                {
                    List<SalesDataHistory>? all = JsonConvert.DeserializeObject<List<SalesDataHistory>>(msg.response!.Data!);

                    ExistingSalesDataHistoryHandler exists = new ExistingSalesDataHistoryHandler("id");
                    FieldParameter? existingRecord = await exists.Read(gym, SalesDataHistoryHandler.tableName, "Id", all![0].Id.ToString());
                    if(existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, SalesDataHistoryHandler.tableName, updateParam, fromUser);
                        }
                        catch(Exception err)
                        {
                            // gelijk de response versturen
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = "Nieuwe verkoopgegevens ID '" + all![0].ItemId.ToString() + "' kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>"
                                + err.Message
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            // Member categories follow the same pattern. The failure text quotes CategorieType and
            // Description of the first entry.
            case MemberCategoriesHandler.tableName:
                {
                    List<MemberCategories>? all = JsonConvert.DeserializeObject<List<MemberCategories>>(msg.response!.Data!);

                    ExistingMemberCategoriesHandler exists = new ExistingMemberCategoriesHandler("id");
                    FieldParameter? existingRecord = await exists.Read(gym, MemberCategoriesHandler.tableName, "Id", all![0].Id.ToString());
                    if (existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, MemberCategoriesHandler.tableName, updateParam, fromUser);
                        }
                        catch (Exception err)
                        {
                            // gelijk de response versturen
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = $"Nieuwe sportlidcategorie '{all![0].CategorieType}' omschrijving '{all[0].Description}' kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>"
                                + err.Message
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            // Targets keep the first entry in newTarget so the catch block can read its
            // FieldValues.
            case TargetHandler.tableName:
                {
                    List<Target>? all = JsonConvert.DeserializeObject<List<Target>>(msg.response!.Data!);
                    Target newTarget = all![0];

                    ExistingTargetHandler exists = new ExistingTargetHandler("id");
                    FieldParameter? existingRecord = await exists.Read(gym, TargetHandler.tableName, "Id", newTarget.Id.ToString());
                    if (existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, TargetHandler.tableName, updateParam, fromUser);
                        }
                        catch (Exception err)
                        {
                            // gelijk de response versturen
                            FieldValueIdentifier identifier = new FieldValueIdentifier(newTarget.FieldValues);
                            string xA = err.Message;
                            // The failure text is built from entries 1 and 2 of the identifier's
                            // KeyValuePairs over the target's FieldValues, each quoted and joined
                            // by " - ", with the exception text after <br>.
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = $"Nieuwe ronde '{identifier.KeyValuePairs[1].Value}' - '{identifier.KeyValuePairs[2].Value}' " +
                                        $"kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>"
                                + xA
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            // User roles follow the same pattern; only Description of the first entry appears in
            // the failure text.
            case UserRolesHandler.tableName:
                {
                    List<UserRoles>? all = JsonConvert.DeserializeObject<List<UserRoles>>(msg.response!.Data!);

                    ExistingUserRolesHandler exists = new ExistingUserRolesHandler("id");
                    FieldParameter? existingRecord = await exists.Read(gym, UserRolesHandler.tableName, "Id", all![0].Id.ToString());
                    if (existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, UserRolesHandler.tableName, updateParam, fromUser);
                        }
                        catch (Exception err)
                        {
                            // gelijk de response versturen
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = $"Nieuwe rolomschrijving '{all![0].Description}' kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>"
                                + err.Message
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            // Weapon categories follow the same pattern; CategoryDescription identifies the entry
            // in the failure text.
            case WeaponCategoryHandler.tableName:
                {
                    List<WeaponCategory>? all = JsonConvert.DeserializeObject<List<WeaponCategory>>(msg.response!.Data!);

                    ExistingWeaponCategoryHandler exists = new ExistingWeaponCategoryHandler("id");
                    FieldParameter? existingRecord = await exists.Read(gym, WeaponCategoryHandler.tableName, "Id", all![0].Id.ToString());
                    if (existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, WeaponCategoryHandler.tableName, updateParam, fromUser);
                        }
                        catch (Exception err)
                        {
                            // gelijk de response versturen
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = $"Nieuw wapencategorie '{all![0].CategoryDescription}' kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>"
                                + err.Message
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            // Weapon types follow the same pattern. The failure text quotes DisplayType first and
            // WeaponTypeKey after the word omschrijving.
            case WeaponTypesHandler.tableName:
                {
                    List<WeaponTypes>? all = JsonConvert.DeserializeObject<List<WeaponTypes>>(msg.response!.Data!);

                    ExistingWeaponTypesHandler exists = new ExistingWeaponTypesHandler("id");
                    FieldParameter? existingRecord = await exists.Read(gym, WeaponTypesHandler.tableName, "Id", all![0].Id.ToString());
                    if (existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, WeaponTypesHandler.tableName, updateParam, fromUser);
                        }
                        catch (Exception err)
                        {
                            // gelijk de response versturen
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = $"Nieuw wapentype '{all![0].DisplayType}' omschrijving '{all![0].WeaponTypeKey}' kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>"
                                + err.Message
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            // User tag types keep the first entry in newUserTagType so the catch block can read
            // its FieldValues.
            case UserTagTypesHandler.tableName:
                {
                    List<UserTagTypes>? all = JsonConvert.DeserializeObject<List<UserTagTypes>>(msg.response!.Data!);
                    UserTagTypes newUserTagType = all![0];

                    ExistingUserTagTypesHandler exists = new ExistingUserTagTypesHandler("id");
                    FieldParameter? existingRecord = await exists.Read(gym, UserTagTypesHandler.tableName, "Id", newUserTagType.Id.ToString());
                    if (existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, UserTagTypesHandler.tableName, updateParam, fromUser);
                        }
                        catch (Exception err)
                        {
                            // gelijk de response versturen
                            string xA = err.Message;
                            FieldValueIdentifier identifier = new FieldValueIdentifier(newUserTagType.FieldValues);
                            // Only entry 1 of the identifier's KeyValuePairs names the tag type in
                            // the failure text.
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = $"Nieuw kaarttype '{identifier.KeyValuePairs[1].Value}' kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>" + xA
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            // User tags keep the first entry in newTag for the catch block.
            case UserTagsHandler.tableName:
                {
                    List<UserTags>? all = JsonConvert.DeserializeObject<List<UserTags>>(msg.response!.Data!);
                    UserTags newTag = all![0];

                    ExistingUserTagsHandler exists = new ExistingUserTagsHandler("id");
                    FieldParameter? existingRecord = await exists.Read(gym, UserTagsHandler.tableName, "Id", newTag.Id.ToString());
                    if (existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, UserTagsHandler.tableName, updateParam, fromUser);
                        }
                        catch (Exception err)
                        {
                            // gelijk de response versturen
                            FieldValueIdentifier identifier = new FieldValueIdentifier(newTag.FieldValues);
                            // Entries 1 and 3 of the identifier's KeyValuePairs are joined by " -
                            // " inside a single pair of quotes. For example, values A and C give
                            // 'A - C'.
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = $"Nieuwe tag '{identifier.KeyValuePairs[1].Value} - {identifier.KeyValuePairs[3].Value}' kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>"
                                + err.Message
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            // Weapons follow the same pattern. As with calibers, ExistingWeaponsHandler receives
            // the table name and the key column, and the failure text shows Description and serial
            // number SN of the first entry.
            case WeaponsHandler.tableName:
                {
                    List<Weapons>? all = JsonConvert.DeserializeObject<List<Weapons>>(msg.response!.Data!);
                    Weapons? newWeapons = all![0];

                    ExistingWeaponsHandler exists = new ExistingWeaponsHandler(WeaponsHandler.tableName, "id");
                    FieldParameter? existingRecord = await exists.Read(gym, WeaponsHandler.tableName, "Id", newWeapons.Id.ToString());
                    if (existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, WeaponsHandler.tableName, updateParam, fromUser);
                        }
                        catch (Exception err)
                        {
                            // gelijk de response versturen
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = "Nieuw wapen '" + all![0].Description + "' met serienummer '" + all[0].SN + "'" +
                                        $" kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>"
                                        + err.Message
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            // Weapon handout history passes two date checks before it is written. The incoming
            // handout must not be older than the weapon's LastUsed, and it must not be older than
            // the stored handout with the same Id.
            case WeaponsHandoutHistoryHandler.tableName:
                {
                    List<WeaponsHandoutHistory>? all = JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>(msg.response!.Data!);

                    // A single ExistingWeaponsHandler reads both the weapon and the handout,
                    // because Read is given the table name each time.
                    ExistingWeaponsHandler exists = new ExistingWeaponsHandler(WeaponsHandler.tableName, "id");
                    // Haal eerst het laatste wapenrecord op
                    FieldParameter? existingWeapon = await exists.Read(gym, WeaponsHandler.tableName, "Id", all![0].WeaponId.ToString());
                    // The weapon is found through WeaponId of the first incoming handout. An
                    // unknown weapon skips the change, and the method reports success.
                    if (existingWeapon!.Value != null!)
                    {
                        // The next test passes when the handout was returned after it went out and
                        // that return is at or after LastUsed, or when it went out at or after
                        // LastUsed; && binds before ||. Example with LastUsed 10:00: out 09:00 and
                        // returned 11:00 passes. Out 09:00 and returned 09:30 fails both parts, so
                        // nothing is written.
                        Weapons existWeapon = JsonConvert.DeserializeObject<Weapons>(existingWeapon!.Value!.ToString()!)!;
                        // Maar alleen als de laatste opslag van de bewegingen later was, dan de record die deze response over wilde schrijven.
                        if ((all![0].DateOut < all![0].DateReturned && all![0].DateReturned >= existWeapon!.LastUsed) || all![0].DateOut >= existWeapon!.LastUsed)
                        {
                            // Haal ook de laatste overdracht op
                            FieldParameter? existingWeaponsHandout = await exists.Read(gym, WeaponsHandoutHistoryHandler.tableName, "Id", all![0].Id.ToString());
                            // A handout Id that is not present locally is skipped, like an unknown
                            // Id in the other cases.
                            if (existingWeaponsHandout!.Value == null!)
                                break;
                            // The following test has the same shape as the first, now against the
                            // stored handout: a return at or after its DateReturned, or a DateOut
                            // at or after its DateOut. With stored out 08:00 and returned 12:00,
                            // incoming out 08:00 and returned 10:00 still passes through the equal
                            // DateOut.
                            WeaponsHandoutHistory? existWeaponXx = JsonConvert.DeserializeObject<WeaponsHandoutHistory>(existingWeaponsHandout!.Value!.ToString()!);
                            // Kijk of het wapen later moet worden opgeslagen
                            if (all![0].DateOut < all![0].DateReturned && all![0].DateReturned >= existWeaponXx!.DateReturned || all![0].DateOut >= existWeaponXx!.DateOut)
                            {
                                // The write happens only when both date checks pass. The payload
                                // is again the whole Data string parsed as a FieldParameter,
                                // written to the handout table.
                                try
                                {
                                    FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                                    await exists.Update(gym, WeaponsHandoutHistoryHandler.tableName, updateParam, fromUser);
                                }
                                catch (Exception err)
                                {
                                    // The failure text shows the incoming DateOut formatted once
                                    // with settings.DateFormat and once with settings.TimeFormat,
                                    // joined by a space, followed by the exception text.
                                    string xA = err.Message;
                                    // gelijk de response versturen
                                    ApiResult apiResult = new ApiResult()
                                    {
                                        successful = false,
                                        msg = $"Laatste wapenoverdracht op '{all![0].DateOut.ToString(settings.DateFormat) + " " + all![0].DateOut.ToString(settings.TimeFormat)}'" +
                                                        $" kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>"
                                                        + xA
                                    };
                                    this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                                    return apiResult;
                                }
                            }
                        }
                    }
                }
                // A failed date check, an unknown weapon or an unknown handout Id all end here
                // with a success result.
                break;
            // Introducees follow the same pattern; Name of the first entry identifies it in the
            // failure text.
            case IntroduceeRegisterHandler.tableName:
                {
                    List<IntroduceeRegister>? all = JsonConvert.DeserializeObject<List<IntroduceeRegister>>(msg.response!.Data!);

                    ExistingIntroduceeRegisterHandler exists = new ExistingIntroduceeRegisterHandler("id");
                    FieldParameter? existingRecord = await exists.Read(gym, IntroduceeRegisterHandler.tableName, "Id", all![0].Id.ToString());
                    if (existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, IntroduceeRegisterHandler.tableName, updateParam, fromUser);
                        }
                        catch (Exception err)
                        {
                            // gelijk de response versturen
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = $"Nieuw introducé '{all![0].Name}' kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>"
                                + err.Message
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            // SYTAREX card types quote TypeKey and Description of the first entry in their failure
            // text.
            case SytarexTypesHandler.tableName:
                {
                    List<SytarexTypes>? all = JsonConvert.DeserializeObject<List<SytarexTypes>>(msg.response!.Data!);

                    ExistingSytarexTypesHandler exists = new ExistingSytarexTypesHandler("id");
                    // SYTAREX card types follow the same read-then-update pattern.
                    FieldParameter? existingRecord = await exists.Read(gym, SytarexTypesHandler.tableName, "Id", all![0].Id.ToString());
                    if (existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, SytarexTypesHandler.tableName, updateParam, fromUser);
                        }
                        catch (Exception err)
                        {
                            // gelijk de response versturen
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = $"Nieuw SYTAREX-kaarttype '{all![0].TypeKey}' omschrijving '{all[0].Description}' " +
                                        $"kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>"
                                + err.Message
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            case SytarexCardsHandler.tableName:
                {
                    List<SytarexCards>? all = JsonConvert.DeserializeObject<List<SytarexCards>>(msg.response!.Data!);

                    ExistingSytarexCardsHandler exists = new ExistingSytarexCardsHandler("id");
                    // SYTAREX cards are identified only by Id in the message, because no name is used.
                    FieldParameter? existingRecord = await exists.Read(gym, SytarexCardsHandler.tableName, "Id", all![0].Id.ToString());
                    // Only cards already stored locally are updated; others fall to break and the
                    // method reports success.
                    if (existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, SytarexCardsHandler.tableName, updateParam, fromUser);
                        }
                        catch (Exception err)
                        {
                            // gelijk de response versturen
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = $"Nieuw SYTAREX-kaartbeoordeling id '{all![0].Id}' kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>"
                                + err.Message
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            case SytarexResultsHandler.tableName:
                {
                    List<SytarexResults>? all = JsonConvert.DeserializeObject<List<SytarexResults>>(msg.response!.Data!);

                    ExistingSytarexResultsHandler exists = new ExistingSytarexResultsHandler("id");
                    // SYTAREX results are identified only by Id in the message.
                    FieldParameter? existingRecord = await exists.Read(gym, SytarexResultsHandler.tableName, "Id", all![0].Id.ToString());
                    // Results that are not found locally are skipped in the same way as cards.
                    if (existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, SytarexResultsHandler.tableName, updateParam, fromUser);
                        }
                        catch (Exception err)
                        {
                            // gelijk de response versturen
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = $"Nieuw SYTAREX resultaat id '{all![0].Id}' kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>"
                                + err.Message
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            // Settings follow the same pattern; Description of the first entry appears in the
            // failure text.
            case SettingHandler.tableName:
                {
                    List<Setting>? all = JsonConvert.DeserializeObject<List<Setting>>(msg.response!.Data!);

                    ExistingSettingHandler exists = new ExistingSettingHandler("id");
                    FieldParameter? existingRecord = await exists.Read(gym, SettingHandler.tableName, "Id", all![0].Id.ToString());
                    if(existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, SettingHandler.tableName, updateParam, fromUser);
                        }
                        catch(Exception err)
                        {
                            // gelijk de response versturen
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = $"Nieuwe instelling '{all![0].Description}' kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>"
                                + err.Message
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            // User settings follow the same pattern, but their failure text contains no field of
            // the record, only the generic sentence and the exception text.
            case UserSettingsHandler.tableName:
                {
                    List<UserSettings>? all = JsonConvert.DeserializeObject<List<UserSettings>>(msg.response!.Data!);

                    ExistingUserSettingsHandler exists = new ExistingUserSettingsHandler("id");
                    FieldParameter? existingRecord = await exists.Read(gym, UserSettingsHandler.tableName, "Id", all![0].Id.ToString());
                    if(existingRecord!.Value != null!)
                    {
                        try
                        {
                            FieldParameter updateParam = JsonConvert.DeserializeObject<FieldParameter>(msg.response!.Data!)!;
                            await exists.Update(gym, UserSettingsHandler.tableName, updateParam, fromUser);
                        }
                        catch(Exception err)
                        {
                            // gelijk de response versturen
                            ApiResult apiResult = new ApiResult()
                            {
                                successful = false,
                                msg = $"Nieuwe gebruikersinstelling kon niet opgeslagen worden. Probeer het eventueel handmatig opnieuw.<br>"
                                + err.Message
                            };
                            this.controlLogger.SaveErrorMessage("DeltaSyncClient/DownloadItems", apiResult.msg);

                            return apiResult;
                        }
                    }
                }
                break;
            // An entity name that matches no case is answered with success and the same fixed
            // message, so the caller cannot tell an unhandled entity apart from an applied change.
            default:
                {
                    ApiResult apiResult = new ApiResult()
                    {
                        successful = true,
                        msg = "Are we there yet?"
                    };

                    return apiResult;
                }
        }

        // Every case that ends with break arrives here, so a successful update, a skipped unknown
        // row and a stale change all produce this identical successful result.
        ApiResult result = new ApiResult()
        {
            successful = true,
            msg = "Are we there yet?"
        };

        return result;
    }
}
