/*
 * Stores the record lists carried by a delta sync response in the local database. HandleReceived
 * first checks the response's authentication token against App.Engine.CommunicationsPassword, then
 * tests the response against its known concrete types in a fixed order. The matching branch writes
 * each carried record through one DatabaseHandler created per call. Saves are awaited one at a
 * time, in list order. The method returns true once a known type has been processed, and false for
 * a null response, a rejected token or an unrecognised type.
 */
using Database = PrinoVex.Database.Models;
using Models = PrinoVex.Communication.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    /// <summary>
    /// A client that will sync its data with a delta sync server to keep all data in sync between this clients and the
    /// delta sync clients
    /// </summary>
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        #region HandleReceived
        /// <summary>
        /// Handles a received response from the remote
        /// </summary>
        /// <param name="response">The received response</param>
        /// <returns>True if success, false if not</returns>
        internal async Task<bool> HandleReceived(Models.IDeltaSyncResponse response)
        {
            // This check comes before the debug log below, which reads response.RequestID and
            // would throw on a null response.
            if (response == null)
            {
                return false;
            }

            // One handler serves every branch of this call. It is created before the token check,
            // so a rejected response also constructs one.
            Database.DatabaseHandler db = new Database.DatabaseHandler();

            // Only the RequestID is logged under the {response} placeholder, not the response
            // body.
            _Log.LogDebug("({remote_iip}) DeltaSync_Client: Received response: {response}", _RemoteIP, response.RequestID);

            // string.CompareTo is a culture-sensitive comparison, and 0 means equal. A null
            // AuthenticationToken compares as greater than any non-null string, so it falls
            // through to the wrong-password branch.
            if (App.Engine.CommunicationsPassword.CompareTo(response.AuthenticationToken) == 0)
            {
                // This response type saves the members it carries, except that those matching the
                // two fixed name pairs below are deleted instead. Each branch returns, so
                // the first type pattern that matches wins. A type derived from one tested earlier
                // would be handled by that earlier branch.
                if (response is Models.MemberChangedDateResponse mcdr)
                {
                    // A missing list is replaced by an empty one on the received object. The loop
                    // then runs zero times and the branch still returns true, so an empty or
                    // absent payload counts as success.
                    if (mcdr.LastAttendanceStatuses == null)
                    {
                        mcdr.LastAttendanceStatuses = new();
                    }
                    foreach (var member in mcdr.LastAttendanceStatuses)
                    {
                        // Null entries are skipped before any database call.
                        if (member == null)
                        {
                            continue;
                        }

                        // Members matching either check are neither saved nor deleted, so a local
                        // copy that already exists is left unchanged.
                        if (member.IsNoWorkspaceUser() || member.IsDeafUser())
                        {
                            continue;
                        }

                        // Temporary fix to filter out of the box admin accounts

                        // BRIVEVIO member
                        if (string.Equals(member.FirstName?.Trim(), "BRIVEVIO", StringComparison.OrdinalIgnoreCase) &&
                            string.Equals(member.LastName?.Trim(), "Member", StringComparison.OrdinalIgnoreCase))
                        {
                            // Names are trimmed and compared ordinally ignoring case, so "
                            // brivevio " / "MEMBER" also matches. The received object is what gets
                            // passed to the delete.
                            await db.Members.DeleteAsync(member);
                            // The continue is what keeps a deleted member from reaching the
                            // SaveAsync call at the bottom of the loop.
                            continue;
                        }

                        // Sectie instructeur
                        if (string.Equals(member.FirstName?.Trim(), "Sectie", StringComparison.OrdinalIgnoreCase) &&
                            string.Equals(member.LastName?.Trim(), "Instructeur", StringComparison.OrdinalIgnoreCase))
                        {
                            // This pair is matched by the same trimmed, case-insensitive rule as
                            // the first. For example, "sectie" with " INSTRUCTEUR" is deleted.
                            await db.Members.DeleteAsync(member);
                            continue;
                        }

                        // Every member that passes the filters above is saved. Whether that
                        // inserts or overwrites is left to the Members store.
                        await db.Members.SaveAsync(member);
                    }
                    // Returns true even if every entry was skipped, deleted or null.
                    return true;
                }

                // This response carries two lists, and both are normalised to empty before either
                // loop runs. Unlike the member branch, entries are passed to SaveAsync without a
                // null check.
                if (response is Models.AttendanceResponse ar)
                {
                    if (ar.Attendances == null)
                    {
                        ar.Attendances = new();
                    }
                    if (ar.AttendanceStatuses == null)
                    {
                        ar.AttendanceStatuses = new();
                    }
                    // All attendances are written before any attendance status, following the
                    // order of the two loops.
                    foreach (var att in ar.Attendances)
                    {
                        await db.Attendances.SaveAsync(att);
                    }
                    foreach (var stat in ar.AttendanceStatuses)
                    {
                        await db.AttendanceStatuses.SaveAsync(stat);
                    }
                    return true;
                }

                // Calibers and caliber types arrive in separate responses and go to separate
                // stores. Each branch only touches its own table.
                if (response is Models.CaliberResponse cr)
                {
                    if (cr.Calibers == null)
                    {
                        cr.Calibers = new();
                    }
                    foreach (var caliber in cr.Calibers)
                    {
                        await db.Calibers.SaveAsync(caliber);
                    }
                    return true;
                }

                if (response is Models.CaliberTypeResponse ctr)
                {
                    if (ctr.CaliberTypes == null)
                    {
                        ctr.CaliberTypes = new();
                    }
                    foreach (var caliberType in ctr.CaliberTypes)
                    {
                        await db.CaliberTypes.SaveAsync(caliberType);
                    }
                    return true;
                }

                // Member categories are saved as received, with no filtering of the kind applied
                // to members above.
                if (response is Models.MemberCategoryResponse mcr)
                {
                    if (mcr.MemberCategories == null)
                    {
                        mcr.MemberCategories = new();
                    }
                    foreach (var memberCategory in mcr.MemberCategories)
                    {
                        await db.MemberCategories.SaveAsync(memberCategory);
                    }
                    return true;
                }

                if (response is Models.TargetResponse tr)
                {
                    if (tr.Targets == null)
                    {
                        tr.Targets = new();
                    }
                    foreach (var target in tr.Targets)
                    {
                        await db.Targets.SaveAsync(target);
                    }
                    return true;
                }

                // The Roles list is stored through db.Roles, one awaited save per entry.
                if (response is Models.UserRoleResponse urr)
                {
                    if (urr.Roles == null)
                    {
                        urr.Roles = new();
                    }
                    foreach (var role in urr.Roles)
                    {
                        await db.Roles.SaveAsync(role);
                    }
                    return true;
                }

                if (response is Models.WeaponCategoryResponse wcr)
                {
                    if (wcr.Categories == null)
                    {
                        wcr.Categories = new();
                    }
                    foreach (var category in wcr.Categories)
                    {
                        await db.WeaponCategories.SaveAsync(category);
                    }
                    return true;
                }

                // This branch and the next both read a property named Types, but they belong to
                // different response classes. Which store is used depends only on the pattern that
                // matched.
                if (response is Models.WeaponTypesResponse wtr)
                {
                    if (wtr.Types == null)
                    {
                        wtr.Types = new();
                    }
                    foreach (var type in wtr.Types)
                    {
                        await db.WeaponTypes.SaveAsync(type);
                    }
                    return true;
                }

                if (response is Models.UserTagTypesResponse uttr)
                {
                    if (uttr.Types == null)
                    {
                        uttr.Types = new();
                    }
                    foreach (var type in uttr.Types)
                    {
                        await db.UserTagTypes.SaveAsync(type);
                    }
                    return true;
                }

                // Tags are saved independently of the tag types branch above. Nothing here checks
                // that a tag's type already exists locally.
                if (response is Models.UserTagsResponse utr)
                {
                    if (utr.Tags == null)
                    {
                        utr.Tags = new();
                    }
                    foreach (var tag in utr.Tags)
                    {
                        await db.UserTags.SaveAsync(tag);
                    }
                    return true;
                }

                // Weapons are written one by one. If a save throws, the exception leaves
                // HandleReceived and the entries after it are not written.
                if (response is Models.WeaponsResponse wr)
                {
                    if (wr.Weapons == null)
                    {
                        wr.Weapons = new();
                    }

                    foreach (var weapon in wr.Weapons)
                    {
                        await db.Weapons.SaveAsync(weapon);
                    }
                    return true;
                }

                if (response is Models.CanteenItemsResponse ci)
                {
                    if (ci.Items == null)
                    {
                        ci.Items = new();
                    }
                    foreach (var i in ci.Items)
                    {
                        await db.CanteenItems.SaveAsync(i);
                    }
                    return true;
                }

                // Handout history entries go to db.WeaponsHandoutHistory in the order the response
                // lists them.
                if (response is Models.WeaponsHandoutHistoriesResponse wri)
                {
                    if (wri.HandoutHistories == null)
                    {
                        wri.HandoutHistories = new();
                    }
                    foreach (var his in wri.HandoutHistories)
                    {
                        await db.WeaponsHandoutHistory.SaveAsync(his);
                    }
                    return true;
                }

                // Registers from this response are written to the Introductions store.
                if (response is Models.IntroduceeRegistersResponse ipr)
                {
                    if (ipr.Registers == null)
                    {
                        ipr.Registers = new();
                    }
                    foreach (var register in ipr.Registers)
                    {
                        await db.Introductions.SaveAsync(register);
                    }
                    return true;
                }

                // The three Sytarex branches are separate response types, each writing only its
                // own table: types, cards and results.
                if (response is Models.SytarexTypesResponse sytarexTypesResponse)
                {
                    if (sytarexTypesResponse.Types == null)
                    {
                        sytarexTypesResponse.Types = new();
                    }
                    foreach (var type in sytarexTypesResponse.Types)
                    {
                        await db.SytarexTypes.SaveAsync(type);
                    }
                    return true;
                }

                if (response is Models.SytarexCardsResponse sytarexCardsResponse)
                {
                    if (sytarexCardsResponse.Cards == null)
                    {
                        sytarexCardsResponse.Cards = new();
                    }
                    foreach (var type in sytarexCardsResponse.Cards)
                    {
                        await db.SytarexCards.SaveAsync(type);
                    }
                    return true;
                }

                if (response is Models.SytarexResultsResponse sytarexResultsResponse)
                {
                    if (sytarexResultsResponse.Results == null)
                    {
                        sytarexResultsResponse.Results = new();
                    }
                    foreach (var type in sytarexResultsResponse.Results)
                    {
                        await db.SytarexResults.SaveAsync(type);
                    }
                    return true;
                }

                // Sales history elements are saved one at a time, like every other list in this
                // method.
                if (response is Models.SalesDataHistoryResponse sdhr)
                {
                    if (sdhr.HistoryElements == null)
                    {
                        sdhr.HistoryElements = new();
                    }

                    foreach (var history in sdhr.HistoryElements)
                    {
                        await db.SalesDataHistory.SaveAsync(history);
                    }
                    return true;
                }

                // The last type tested. An authenticated response that matches none of the
                // branches falls out of the if block and reaches the final return false.
                if (response is Models.UserSettingsResponse usr)
                {
                    if (usr.UserSettings == null)
                    {
                        usr.UserSettings = new();
                    }
                    foreach (var setting in usr.UserSettings)
                    {
                        await db.UserSettings.SaveAsync(setting);
                    }
                    return true;
                }
            }
            else
            {
                // Only the remote IP is logged here; neither the received token nor the expected
                // one is written out.
                _Log.LogDebug("({remote_iip}) DeltaSync_Client: Received response with wrong password", _RemoteIP);
            }
            // Reached for a rejected token and for an unrecognised response type alike, so the
            // caller sees the same false for both.
            return false;
        }
        #endregion
    }
}
