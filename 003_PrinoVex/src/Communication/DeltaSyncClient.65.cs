/*
 * Pulls remote changes for one server into the local database, then pushes local changes back,
 * returning 0 when the push completes or 992 when it throws. InnerSync reads the stored last
 * change date. When the client connection status is false, it fetches the change list, asks the
 * database which records are newer, and fetches and saves each nonempty category in turn. For
 * weapons and introducee registers it then runs two retrying document steps: one copies a document
 * GUID onto records whose existing GUID differs from their proof field, and the other writes
 * document content to a local path. Both steps use a Try helper that reads the engine cache and,
 * on a miss while connected, requests the document so that a later attempt can find it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Invoking.Models;
using PrinoVex.UI;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Copies a proof document GUID onto each weapon whose ExistingProofDocumentGuid differs
        /// from ProofOfPosession, retrying while documents are still missing. A weapon counts as
        /// resolved once a returned document has content or proof metadata; it then leaves the
        /// pending dictionary, so later attempts skip it. Null or empty input, or a list with no
        /// mismatched weapons, returns at once without logging.
        /// </summary>
        private async Task UpdateExistingWeaponDocumentGuidsFromEngine(List<Weapons> weapons, DateTime fromTime)
        {
            if (weapons == null || weapons.Count == 0)
            {
                return;
            }

            // Weapons whose GUIDs already match need no lookup; for example, if 5 weapons arrive
            // and 2 already match, only 3 enter the retry loop.
            List<Weapons> weaponsToUpdate = weapons
                .Where(item => item.ExistingProofDocumentGuid != item.ProofOfPosession)
                .ToList();

            if (weaponsToUpdate.Count == 0)
            {
                return;
            }

            // A retry count of 0 gives a single attempt with no delay, while a negative count
            // skips the loop entirely and logs every pending weapon as unavailable.
            int fetchProofDocumentRetries = GetFetchProofDocumentRetries();
            int fetchProofDocumentRetryDelayMs = GetFetchProofDocumentRetryDelayMs();
            // Keyed by WeaponId so resolved weapons can be dropped by id; ToDictionary throws
            // ArgumentException if two weapons share a WeaponId, and that exception leaves
            // InnerSync because this call sits outside its try block.
            var remainingWeaponsToUpdate = weaponsToUpdate.ToDictionary(item => item.WeaponId);

            // The loop runs retries + 1 times: with 3 retries it makes 4 attempts and waits 3
            // times between them, never after the last one.
            for (int attempt = 0; attempt <= fetchProofDocumentRetries; attempt++)
            {
                // Reset on every attempt, so the Info message on success reports only the weapons
                // resolved in the final attempt, not the total across attempts.
                int resolvedCount = 0;

                foreach (Weapons weapon in weaponsToUpdate)
                {
                    if (!remainingWeaponsToUpdate.ContainsKey(weapon.WeaponId))
                    {
                        continue;
                    }

                    DocumentItem documentWeapon = TryGetWeaponProofDocument(fromTime, weapon);
                    // A missing document, or one with neither content nor metadata, leaves the
                    // weapon pending for the next attempt; unlike the persist step, metadata alone
                    // is enough here.
                    if (documentWeapon == null || (documentWeapon.Content == null && !HasWeaponProofDocumentMetadata(documentWeapon)))
                    {
                        continue;
                    }

                    weapon.ExistingProofDocumentGuid = (Guid)documentWeapon.DocumentGuid;
                    // Removing the id is what stops this weapon from being looked up again in
                    // later attempts.
                    remainingWeaponsToUpdate.Remove(weapon.WeaponId);
                    resolvedCount++;
                }

                if (remainingWeaponsToUpdate.Count == 0)
                {
                    App.Engine.Logging.Log(LogLevel.Info, $"Resolved proof document details for {resolvedCount} weapons.");
                    return;
                }

                // Logged after every attempt that leaves weapons pending, including the last one,
                // which is then followed by the Error entry below.
                App.Engine.Logging.Log(LogLevel.Warning, $"Resolved proof document details for {resolvedCount} weapons in attempt {attempt + 1}. Still waiting for {remainingWeaponsToUpdate.Count} weapons.");

                if (attempt < fetchProofDocumentRetries)
                {
                    await Task.Delay(fetchProofDocumentRetryDelayMs);
                }
            }

            // Reached only when every attempt ended with weapons still pending; those weapons keep
            // their previous ExistingProofDocumentGuid and the method returns normally so the sync
            // carries on.
            App.Engine.Logging.Log(LogLevel.Error, $"Expected proof document details for {remainingWeaponsToUpdate.Count} weapons, but they were unavailable after retry.");
        }

        /// <summary>
        /// Returns a cached document or null. The cache lookup is keyed by fromTime alone, and the
        /// weapon is used only for the follow-up request. On a miss while the client connection
        /// status is true, it asks ProofDocumentReceptionist to fetch the document and still
        /// returns null, which is why the callers wait and retry; when the receptionist is null,
        /// the ?. skips the request.
        /// </summary>
        private DocumentItem? TryGetWeaponProofDocument(DateTime fromTime, Weapons weapon)
        {
            DocumentItem? document = App.Engine.FetchAndAddWeaponProofDocumentFromLocalEngineCache(fromTime);
            if (document != null)
            {
                return document;
            }

            if (App.Engine.GetClientConnectionStatus())
            {
                App.Engine.ProofDocumentReceptionist?.FetchWeaponProofDocumentFromLocalEngine(weapon);
            }

            return null;
        }

        /// <summary>
        /// Saves the content of each weapon's proof document to a local file, using the same
        /// retries + 1 attempt loop as the GUID step. Unlike that step, every weapon in the list is
        /// processed, not only mismatched ones, and a document needs non-null content to count.
        /// </summary>
        private async Task PersistWeaponProofDocuments(List<Weapons> weapons, DateTime fromTime)
        {
            if (weapons == null || weapons.Count == 0)
            {
                return;
            }

            int persistProofDocumentRetries = GetPersistProofDocumentRetries();
            int persistProofDocumentRetryDelayMs = GetPersistProofDocumentRetryDelayMs();
            // Same duplicate rule as the GUID step: a repeated WeaponId makes ToDictionary throw
            // before any attempt runs.
            var remainingWeaponsToPersist = weapons.ToDictionary(item => item.WeaponId);

            for (int attempt = 0; attempt <= persistProofDocumentRetries; attempt++)
            {
                int persistedCount = 0;

                foreach (Weapons weapon in weapons)
                {
                    if (!remainingWeaponsToPersist.ContainsKey(weapon.WeaponId))
                    {
                        continue;
                    }

                    DocumentItem documentWeapon = TryGetWeaponProofDocument(fromTime, weapon);
                    // A document with metadata but null content stays pending here, so a weapon
                    // already resolved by the GUID step can still end up in the Error log below.
                    if (documentWeapon == null || documentWeapon.Content == null)
                    {
                        continue;
                    }

                    // The weapon is marked done before the save is awaited; if the save throws,
                    // the exception leaves this method and InnerSync instead of counting as a
                    // failed attempt.
                    remainingWeaponsToPersist.Remove(weapon.WeaponId);
                    persistedCount++;
                    // The timestamp handed to the path builder is the local clock at save time,
                    // taken separately for each document, not the fromTime used for the lookup.
                    DateTime retrievalTime = DateTime.Now;
                    string destinationPath = App.Engine.GlobalFunctions.GetWeaponDocumentFullPath((Guid)documentWeapon.DocumentGuid, retrievalTime);
                    await App.Engine.GlobalFunctions.SaveDocumentToLocalPath(
                        documentWeapon.Content,
                        destinationPath);
                }

                if (remainingWeaponsToPersist.Count == 0)
                {
                    App.Engine.Logging.Log(LogLevel.Info, $"Persisted proof documents for {persistedCount} weapons.");
                    return;
                }

                App.Engine.Logging.Log(LogLevel.Warning, $"Persisted proof documents for {persistedCount} weapons in attempt {attempt + 1}. Still waiting for {remainingWeaponsToPersist.Count} weapons.");

                if (attempt < persistProofDocumentRetries)
                {
                    await Task.Delay(persistProofDocumentRetryDelayMs);
                }
            }

            // Pending weapons have no local file after this point; the method still returns
            // normally so the remaining categories are synced.
            App.Engine.Logging.Log(LogLevel.Error, $"Expected proof documents for {remainingWeaponsToPersist.Count} weapons, but they could not be saved after retry.  The files are mentioned in the weapons table.");
        }

        /// <summary>
        /// Introducee counterpart of the weapon GUID step: records whose ExistingProofDocumentGuid
        /// differs from ProofOfPatent are resolved with invitation letters, keyed by
        /// IntroduceeRegisterId, with the same attempt count, delay and per-attempt counting.
        /// </summary>
        private async Task UpdateExistingProofDocumentGuidsFromEngine(List<IntroduceeRegister> introducees, DateTime fromTime)
        {
            if (introducees == null || introducees.Count == 0)
            {
                return;
            }

            List<IntroduceeRegister> introduceesToUpdate = introducees
                .Where(item => item.ExistingProofDocumentGuid != item.ProofOfPatent)
                .ToList();

            if (introduceesToUpdate.Count == 0)
            {
                return;
            }

            int fetchProofDocumentRetries = GetFetchProofDocumentRetries();
            int fetchProofDocumentRetryDelayMs = GetFetchProofDocumentRetryDelayMs();
            // A repeated IntroduceeRegisterId makes ToDictionary throw, which propagates out of
            // InnerSync.
            var remainingIntroduceesToUpdate = introduceesToUpdate.ToDictionary(item => item.IntroduceeRegisterId);

            for (int attempt = 0; attempt <= fetchProofDocumentRetries; attempt++)
            {
                int resolvedCount = 0;

                foreach (IntroduceeRegister introducee in introduceesToUpdate)
                {
                    if (!remainingIntroduceesToUpdate.ContainsKey(introducee.IntroduceeRegisterId))
                    {
                        continue;
                    }

                    DocumentItem invitationLetter = TryGetInvitationLetter(fromTime, introducee);
                    // As with weapons, either content or invitation letter metadata is enough for
                    // the record to resolve; anything else stays pending for the next attempt.
                    if (invitationLetter == null || (invitationLetter.Content == null && !HasInvitationLetterMetadata(invitationLetter)))
                    {
                        continue;
                    }

                    // Reached when metadata is present but content is null, or when content is a
                    // zero-length array; the record is still resolved, and only a warning is
                    // logged.
                    if (invitationLetter.Content == null || invitationLetter.Content.Length == 0)
                    {
                        App.Engine.Logging.Log(LogLevel.Warning, $"Proof of patent for introducee {introducee.IntroduceeRegisterId} has no content.");
                    }

                    introducee.ExistingProofDocumentGuid = (Guid)invitationLetter.DocumentGuid;
                    remainingIntroduceesToUpdate.Remove(introducee.IntroduceeRegisterId);
                    resolvedCount++;
                }

                if (remainingIntroduceesToUpdate.Count == 0)
                {
                    App.Engine.Logging.Log(LogLevel.Info, $"Resolved proof document details for {resolvedCount} introductions.");
                    return;
                }

                App.Engine.Logging.Log(LogLevel.Warning, $"Resolved proof document details for {resolvedCount} introductions in attempt {attempt + 1}. Still waiting for {remainingIntroduceesToUpdate.Count} introductions.");

                if (attempt < fetchProofDocumentRetries)
                {
                    await Task.Delay(fetchProofDocumentRetryDelayMs);
                }
            }

            // Unresolved introducees keep their previous ExistingProofDocumentGuid, and the sync
            // continues.
            App.Engine.Logging.Log(LogLevel.Error, $"Expected proof document details for {remainingIntroduceesToUpdate.Count} introductions, but they were unavailable after retry.");
        }

        /// <summary>
        /// Same cache-then-request pattern as TryGetWeaponProofDocument: the invitation letter
        /// cache is keyed by fromTime, and the introducee is used only for the fetch request when
        /// the lookup misses while connected.
        /// </summary>
        private DocumentItem? TryGetInvitationLetter(DateTime fromTime, IntroduceeRegister introducee)
        {
            DocumentItem? document = App.Engine.FetchAndAddInvitationLetterDocumentFromLocalEngineCache(fromTime);
            if (document != null)
            {
                return document;
            }

            if (App.Engine.GetClientConnectionStatus())
            {
                App.Engine.ProofDocumentReceptionist?.FetchInvitationLetterDocumentFromLocalEngine(introducee);
            }

            return null;
        }

        /// <summary>
        /// Writes invitation letter content for every introducee in the list, mirroring
        /// PersistWeaponProofDocuments in its attempts, delays and logging.
        /// </summary>
        private async Task PersistProofDocuments(List<IntroduceeRegister> introducees, DateTime fromTime)
        {
            if (introducees == null || introducees.Count == 0)
            {
                return;
            }

            int persistProofDocumentRetries = GetPersistProofDocumentRetries();
            int persistProofDocumentRetryDelayMs = GetPersistProofDocumentRetryDelayMs();
            var remainingIntroduceesToPersist = introducees.ToDictionary(item => item.IntroduceeRegisterId);

            for (int attempt = 0; attempt <= persistProofDocumentRetries; attempt++)
            {
                int persistedCount = 0;

                foreach (IntroduceeRegister introducee in introducees)
                {
                    if (!remainingIntroduceesToPersist.ContainsKey(introducee.IntroduceeRegisterId))
                    {
                        continue;
                    }

                    DocumentItem invitationLetter = TryGetInvitationLetter(fromTime, introducee);
                    // Only null content is rejected; a zero-length letter passes and is written,
                    // after the GUID step has already warned about it.
                    if (invitationLetter == null || invitationLetter.Content == null)
                    {
                        continue;
                    }

                    // As in the weapon version, the record leaves the pending set before the save,
                    // so a failing save throws out of the method instead of being retried.
                    remainingIntroduceesToPersist.Remove(introducee.IntroduceeRegisterId);
                    persistedCount++;
                    // The local clock at save time, not fromTime, is what the path builder
                    // receives.
                    DateTime retrievalTime = DateTime.Now;
                    string destinationPath = App.Engine.GlobalFunctions.GetInvitationLetterFullPath((Guid)invitationLetter.DocumentGuid, retrievalTime);
                    await App.Engine.GlobalFunctions.SaveDocumentToLocalPath(
                        invitationLetter.Content,
                        destinationPath);
                }

                if (remainingIntroduceesToPersist.Count == 0)
                {
                    App.Engine.Logging.Log(LogLevel.Info, $"Persisted proof documents for {persistedCount} introductions.");
                    return;
                }

                App.Engine.Logging.Log(LogLevel.Warning, $"Persisted proof documents for {persistedCount} introductions in attempt {attempt + 1}. Still waiting for {remainingIntroduceesToPersist.Count} introductions.");

                if (attempt < persistProofDocumentRetries)
                {
                    await Task.Delay(persistProofDocumentRetryDelayMs);
                }
            }

            App.Engine.Logging.Log(LogLevel.Error, $"Expected proof documents for {remainingIntroduceesToPersist.Count} introductions, but they could not be saved after retry.");
        }



        /// <summary>
        /// Runs one sync pass against server. It returns 0 when the push completes, whatever
        /// PushChanges returns, and 992 when the push throws. Exceptions raised in the pull phase
        /// are not caught here and reach the caller.
        /// </summary>
        private async Task<long> InnerSync(Server server)
        {
            // The stored last change date bounds FetchChanges and is also the time used for the
            // document cache lookups; when no value is stored, DateTime.MinValue is used.
            DateTime LastChangeDate = await App.Engine.Database.GetSetting(Constantes.SettingLastChangeDate, DateTime.MinValue);

            //pull aanvagen lijst met wijzigingen
            var Changes = new List<MemberChangedDateResponse>();
            // When the client connection status is true, the whole pull is skipped and Changes
            // stays empty, so the push below receives DateTime.MinValue.
            if (!App.Engine.GetClientConnectionStatus())    // Only fetch changes is not called by SignalR
            {
                Changes = await FetchChanges(server, LastChangeDate);

                //checken welke members nieuwer zijn dan de lokale versie
                foreach (var Change in Changes)
                {
                    // The database compares this change entry with local data and returns lists of
                    // ids per table; each block below runs only when its list is nonempty, in the
                    // fixed order written here.
                    IsNewerRecordResponse NewItems = await App.Engine.Database.IsNewerRecord(Change);

                    //members pullen en nieuwe members pushen
                    if (NewItems.NewIdList.Count > 0)
                    {
                        CrudRecords records = await FetchMemberChanges(NewItems.NewIdList, server);

                        // Adjust pictures of members and introducees
                        foreach (Member member in records.Member)
                        {
                            // Each member gets every picture carrying its MemberId, so a member
                            // with no match gets an empty list rather than null.
                            member.Pictures = records.Picture.Where(m => m.MemberId == member.MemberId).ToList();
                        }
                        foreach (Introducee introducee in records.Introducee)
                        {
                            // An introducee gets at most one picture: the first whose
                            // IntroduceeRegisterId matches, or null when none do.
                            introducee.Picture = records.Picture.Where(m => m.IntroduceeRegisterId == introducee.IntroduceeRegisterId).FirstOrDefault();
                        }

                        // Locally changed ids are pushed only inside this block, so they go out
                        // only when the server also reported newer member records for this change
                        // entry.
                        await PushMemberChanges(server, NewItems.LocalChangedIdList);
                    }

                    //Attendance aanpassingen pullen
                    if (NewItems.NewAttendance.Count > 0)
                    {
                        List<Attendance> attendance = await FetchAttendanceChanges(NewItems.NewAttendance, server);
                        await App.Engine.Database.SaveAttendance(attendance);

                    }

                    //Calibers aanpassingen pullen
                    if (NewItems.NewCalibers.Count > 0)
                    {
                        List<Caliber> Calibers = await FetchCaliberChanges(NewItems.NewCalibers, server);
                        await App.Engine.Database.SaveCaliber(Calibers);
                    }

                    //Caliber types aanpassingen pullen
                    if (NewItems.NewCaliberTypes.Count > 0)
                    {
                        List<CaliberTypes> CaliberTypes = await FetchCaliberTypesChanges(NewItems.NewCaliberTypes, server);
                        await App.Engine.Database.SaveCaliberType(CaliberTypes);
                    }

                    //Ammunition Categories aanpassingen pullen
                    if (NewItems.NewAmmunitionCategories.Count > 0)
                    {
                        List<AmmunitionCategories> AmmunitionCategories = await FetchAmmunitionCategoriesChanges(NewItems.NewAmmunitionCategories, server);
                        await App.Engine.Database.SaveAmmunitionCategory(AmmunitionCategories);
                    }

                    //Ammunitie aanpassingen pullen
                    if (NewItems.NewAmmunition.Count > 0)
                    {
                        List<Ammunition> Ammunition = await FetchAmmunitionChanges(NewItems.NewAmmunition, server);
                        await App.Engine.Database.SaveAmmunition(Ammunition);
                    }

                    //WalletTransactionHistory aanpassingen pullen
                    if (NewItems.NewWalletTransactionHistory.Count > 0)
                    {
                        List<WalletTransactionHistory> WalletTransactionHistory = await FetchWalletTransactionHistoryChanges(NewItems.NewWalletTransactionHistory, server);
                        App.Engine.Database.SaveWalletTransactionList(WalletTransactionHistory.ToList());
                    }

                    //SalesData aanpassingen pullen
                    if (NewItems.NewSalesData.Count > 0)
                    {
                        List<SalesDataHistory> SalesDataHistory = await FetchSalesDataChanges(NewItems.NewSalesData, server);
                        App.Engine.Database.SaveSalesDataList(SalesDataHistory.ToList());
                    }

                    //Attendance history aanpassingen pullen
                    if (NewItems.NewAttendanceHistory.Count > 0)
                    {
                        List<AttendanceHistory> AttendanceHistory = await FetchAttendanceHistoryChanges(NewItems.NewAttendanceHistory, server);
                        await App.Engine.Database.SaveAttendanceHistory(AttendanceHistory);
                    }

                    //Attendance status types aanpassingen pullen
                    if (NewItems.NewAttendanceStatusTypes.Count > 0)
                    {
                        List<AttendanceStatusType> AttendanceStatusTypes = await FetchAttendanceStatusTypesChanges(NewItems.NewAttendanceStatusTypes, server);
                        await App.Engine.Database.SaveAttendanceStatusType(AttendanceStatusTypes);
                    }

                    //Member Categories aanpassingen pullen
                    if (NewItems.NewMemberCategories.Count > 0)
                    {
                        List<MemberCategories> MemberCategories = await FetchMemberCategoriesChanges(NewItems.NewMemberCategories, server);
                        await App.Engine.Database.SaveMemberCategory(MemberCategories);
                    }

                    //Targets aanpassingen pullen
                    if (NewItems.NewTargets.Count > 0)
                    {
                        List<Target> Targets = await FetchTargetChanges(NewItems.NewTargets, server);
                        await App.Engine.Database.SaveTarget(Targets);
                    }

                    //User Roles aanpassingen pullen
                    if (NewItems.NewUserRoles.Count > 0)
                    {
                        List<UserRoles> UserRoles = await FetchUserRolesChanges(NewItems.NewUserRoles, server);
                        await App.Engine.Database.SaveUserRole(UserRoles);
                    }

                    //Weapon Category aanpassingen pullen
                    if (NewItems.NewWeaponCategory.Count > 0)
                    {
                        List<WeaponCategory> WeaponCategory = await FetchWeaponCategoryChanges(NewItems.NewWeaponCategory, server);
                        await App.Engine.Database.SaveWeaponCategory(WeaponCategory);
                    }

                    //Weapon Types aanpassingen pullen
                    if (NewItems.NewWeaponTypes.Count > 0)
                    {
                        List<WeaponTypes> WeaponTypes = await FetchWeaponTypesChanges(NewItems.NewWeaponTypes, server);
                        await App.Engine.Database.SaveWeaponType(WeaponTypes);
                    }

                    //Tag Types aanpassingen pullen
                    if (NewItems.NewUserTagTypes.Count > 0)
                    {
                        List<UserTagTypes> TagTypes = await FetchTagTypesChanges(NewItems.NewUserTagTypes, server);
                        await App.Engine.Database.SaveTagType(TagTypes);
                    }

                    //Tags aanpassingen pullen
                    if (NewItems.NewUserTags.Count > 0)
                    {
                        List<UserTags> MemberTags = await FetchUserTagsChanges(NewItems.NewUserTags, server);
                        await App.Engine.Database.SaveMemberTag(MemberTags);
                    }

                    //Weapons aanpassingen pullen
                    if (NewItems.NewWeapons.Count > 0)
                    {

                        // The weapons are saved first, then the same objects go through the GUID
                        // step and the file step, both with LastChangeDate as the cache lookup
                        // time; the file step finds documents that the GUID step's fetch requests
                        // may already have placed in the cache.
                        List<Weapons> WeaponsChanges = await FetchWeaponsChanges(NewItems.NewWeapons, server);
                        await App.Engine.Database.SaveWeaponsList(WeaponsChanges);
                        await UpdateExistingWeaponDocumentGuidsFromEngine(WeaponsChanges, LastChangeDate);
                        await PersistWeaponProofDocuments(WeaponsChanges, LastChangeDate);
                    }

                    //Canteen aanpassingen pullen
                    if (NewItems.NewCanteenItems.Count > 0)
                    {

                        List<CanteenItems> CanteenChanges = await FetchCanteenItemsChanges(NewItems.NewCanteenItems, server);
                        await App.Engine.Database.SaveCanteenItem(CanteenChanges);
                    }

                    //Weapons handout history aanpassingen pullen
                    if (NewItems.NewWeaponHandoutHistory.Count > 0)
                    {

                        List<WeaponsHandoutHistory> HandoutChanges = await FetchWeaponHandoutHistoryChanges(NewItems.NewWeaponHandoutHistory, server);
                        await App.Engine.Database.SaveWeaponHandoutHistoryList(HandoutChanges);
                    }

                    //Introducee register aanpassingen pullen
                    if (NewItems.NewIntroduceeRegister.Count > 0)
                    {

                        // Same sequence as for weapons: save the records, resolve invitation
                        // letter GUIDs, then write the letter files, each lookup using
                        // LastChangeDate.
                        List<IntroduceeRegister> IntroduceeChanges = await FetchIntroduceeRegisterChanges(NewItems.NewIntroduceeRegister, server);
                        await App.Engine.Database.SaveIntroduceeRegister(IntroduceeChanges);
                        await UpdateExistingProofDocumentGuidsFromEngine(IntroduceeChanges, LastChangeDate);
                        await PersistProofDocuments(IntroduceeChanges, LastChangeDate);
                    }

                    //SYTAREX aanpassingen pullen
                    if (NewItems.NewSytarexTypes.Count > 0)
                    {
                        List<SytarexTypes> SytarexTypes = await FetchSytarexTypesChanges(NewItems.NewSytarexTypes, server);
                        await App.Engine.Database.SaveSytarexType(SytarexTypes);
                    }

                    //SytarexCards aanpassingen pullen
                    if (NewItems.NewSytarexCards.Count > 0)
                    {
                        List<SytarexCards> SytarexCard = await FetchSytarexCardChanges(NewItems.NewSytarexCards, server);
                        await App.Engine.Database.SaveSytarexCard(SytarexCard);
                    }

                    //SytarexResults aanpassingen pullen
                    if (NewItems.NewSytarexResults.Count > 0)
                    {
                        List<SytarexResults> SytarexResult = await FetchSytarexResultChanges(NewItems.NewSytarexResults, server);
                        await App.Engine.Database.SaveSytarexResult(SytarexResult);
                    }

                    //Settings aanpassingen pullen
                    if (NewItems.NewSettings.Count > 0)
                    {
                        List<Setting> Settings = await FetchSettingChanges(NewItems.NewSettings, server);
                        await App.Engine.Database.SaveSetting(Settings);
                    }

                    //User Settings aanpassingen pullen
                    if (NewItems.NewUserSettings.Count > 0)
                    {
                        List<UserSettings> UserSettings = await FetchUserSettingsChanges(NewItems.NewUserSettings, server);
                        await App.Engine.Database.SaveUserSettings(UserSettings);
                    }
                }
            }

            //wijzigingen naar server brengen
            try
            {
                // The push date is the latest LastChangeDate in Changes, or DateTime.MinValue when
                // none were fetched; for example, entries at 10:00 and 12:00 send 12:00.
                if (!await PushChanges(Changes.Count() > 0 ? Changes.Max(m => m.LastChangeDate) : DateTime.MinValue, server))
                    return 0;

                return 0;
            }
            catch (Exception ex)
            {
                // Only exceptions raised while pushing are caught here; they are logged as a
                // warning with the full exception text.
                App.Engine.Logging.Log(LogLevel.Warning, $"Synchronization exception: {ex}");
                return 992; //er was iets fout;
            }

        }
    }
}
