/*
 * Applies a delta sync response from the server to the local database, one data category after
 * another. HandleDeltaSyncResponse works through each list in the response in a fixed order and
 * passes its records to the matching save method on App.Engine.Database. It reports progress after
 * most categories through SetSyncDataActionText. Member changes go to HandleMemberChanged, and the
 * handout history returned by each weapon save goes to HandleWeaponHandoutHistory. After a
 * non-null response, it adds six sync actions to the shared UnavailableSyncActions collection.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    partial class DeltaSyncClient : SyncClient, IClient
    {

        /// <summary>
        /// Every save is awaited before the next one starts, so records are written one after
        /// another in the order the sections appear. A null response saves nothing, adds no
        /// unavailable actions and returns false. An exception from any save stops the method:
        /// later sections are left unsaved and the UnavailableSyncActions additions at the end are
        /// skipped.
        /// </summary>
        private async Task<bool> HandleDeltaSyncResponse(DeltaVersionResponse? Response)
        {
            // Only the member-changes section assigns this flag, so the return value reports that
            // step alone. For example, a response with no MemberChanged entries but ten calibers
            // saves all ten calibers and still returns false. With three member changes, the
            // result is whatever HandleMemberChanged returns.
            bool Status = false;

            if (Response != null)
            {
                // Members are handled first, before attendance and every other list. They go
                // through HandleMemberChanged as one list rather than a save per record, and this
                // section sets no progress text of its own.
                if (Response.MemberChanged != null && Response.MemberChanged.Count > 0)
                {
                    Status = await HandleMemberChanged(Response.MemberChanged);
                }

                if (Response.Attendance != null && Response.Attendance.Count > 0)
                {
                    foreach (Attendance Record in Response.Attendance)
                    {
                        await App.Engine.Database.SaveAttendance(Record, true);
                    }

                    // The progress text is set once, after the whole list has been saved, so it
                    // names the category just finished rather than each record. A null or empty
                    // list leaves the previous text in place.
                    SetSyncDataActionText("Members rollcall");
                }

                if (Response.Caliber != null && Response.Caliber.Count > 0)
                {
                    foreach (Caliber Record in Response.Caliber)
                    {
                        await App.Engine.Database.SaveCaliber(Record, true);
                    }

                    SetSyncDataActionText("Calibers");
                }

                if (Response.CaliberTypes != null && Response.CaliberTypes.Count > 0)
                {
                    foreach (CaliberTypes Record in Response.CaliberTypes)
                    {
                        await App.Engine.Database.SaveCaliberType(Record, true);
                    }

                    SetSyncDataActionText("Caliber types");
                }

                if (Response.AmmunitionCategories != null && Response.AmmunitionCategories.Count > 0)
                {
                    foreach (AmmunitionCategories Record in Response.AmmunitionCategories)
                    {
                        await App.Engine.Database.SaveAmmunitionCategory(Record, true);
                    }

                    SetSyncDataActionText("Ammunition categories");
                }

                if (Response.Ammunition != null && Response.Ammunition.Count > 0)
                {
                    foreach (Ammunition Record in Response.Ammunition)
                    {
                        await App.Engine.Database.SaveAmmunition(Record, true);
                    }

                    SetSyncDataActionText("Ammunition");
                }

                // These records arrive in a server response, so each one is stored already marked
                // CommitedToApi. The whole list is saved in one call, with no per-record loop and
                // no progress text.
                if (Response.WalletTransactionHistory != null && Response.WalletTransactionHistory.Count > 0)
                {
                    Response.WalletTransactionHistory.ForEach(_ => _.CommitedToApi = true);
                    await App.Engine.Database.SaveWalletTransactionHistory(Response.WalletTransactionHistory);
                }

                if (Response.SalesDataHistory != null && Response.SalesDataHistory.Count > 0)
                {
                    // Sales history gets the same treatment as wallet history: every item is
                    // flagged, the list is saved as one batch, and no progress text is set.
                    Response.SalesDataHistory.ForEach(_ => _.CommitedToApi = true);
                    await App.Engine.Database.SaveSalesDataHistory(Response.SalesDataHistory);
                }

                if (Response.AttendanceHistory != null && Response.AttendanceHistory.Count > 0)
                {
                    foreach (AttendanceHistory Record in Response.AttendanceHistory)
                    {
                        await App.Engine.Database.SaveAttendanceHistory(Record, true);
                    }

                    SetSyncDataActionText("Attendance history");
                }

                if (Response.AttendanceStatusTypes != null && Response.AttendanceStatusTypes.Count > 0)
                {
                    foreach (AttendanceStatusType Record in Response.AttendanceStatusTypes)
                    {
                        await App.Engine.Database.SaveAttendanceStatusType(Record, true);
                    }

                    SetSyncDataActionText("Attendance source types");
                }

                if (Response.MemberCategories != null && Response.MemberCategories.Count > 0)
                {
                    foreach (MemberCategories Record in Response.MemberCategories)
                    {
                        await App.Engine.Database.SaveMemberCategories(Record, true);
                    }

                    SetSyncDataActionText("Member categories");
                }

                if (Response.Targets != null && Response.Targets.Count > 0)
                {
                    foreach (Target Record in Response.Targets)
                    {
                        await App.Engine.Database.SaveTarget(Record, true);
                    }

                    SetSyncDataActionText("Targets");
                }

                if (Response.UserRoles != null && Response.UserRoles.Count > 0)
                {
                    foreach (UserRoles Record in Response.UserRoles)
                    {
                        await App.Engine.Database.SaveUserRole(Record, true);
                    }

                    SetSyncDataActionText("User roles");
                }

                if (Response.WeaponCategory != null && Response.WeaponCategory.Count > 0)
                {
                    foreach (WeaponCategory Record in Response.WeaponCategory)
                    {
                        await App.Engine.Database.SaveWeaponCategory(Record, true);
                    }

                    SetSyncDataActionText("Weapon categories");
                }

                if (Response.WeaponType != null && Response.WeaponType.Count > 0)
                {
                    foreach (WeaponTypes Record in Response.WeaponType)
                    {
                        await App.Engine.Database.SaveWeaponType(Record, true);
                    }

                    SetSyncDataActionText("Weapon types");
                }

                if (Response.UserTagType != null && Response.UserTagType.Count > 0)
                {
                    foreach (UserTagTypes Record in Response.UserTagType)
                    {
                        await App.Engine.Database.SaveUserTagType(Record, true);
                    }

                    SetSyncDataActionText("User tag types");
                }

                if (Response.UserTags != null && Response.UserTags.Count > 0)
                {
                    foreach (UserTags Record in Response.UserTags)
                    {
                        await App.Engine.Database.SaveUserTag(Record, true);
                    }

                    SetSyncDataActionText("User tags");
                }

                if (Response.Weapons != null && Response.Weapons.Count > 0)
                {
                    // Declared outside the loop but reassigned on every pass, so it only ever
                    // holds the result of the current weapon. If SaveWeapon returns null, the
                    // null-conditional access passes null to HandleWeaponHandoutHistory.
                    SaveWeaponResponse? SaveWeaponResult = null;
                    foreach (Weapons Record in Response.Weapons)
                    {
                        SaveWeaponResult = await App.Engine.Database.SaveWeapon(Record, true);
                        // Each weapon's result is passed on as soon as it is saved, so the handout
                        // history returned for every weapon in the batch is handled.
                        await HandleWeaponHandoutHistory(SaveWeaponResult?.WeaponsHandoutHistory);
                    }

                    SetSyncDataActionText("Weapons");
                }

                if(Response.CanteenItems != null && Response.CanteenItems.Count > 0)
                {
                    foreach (CanteenItems Record in Response.CanteenItems)
                    {
                        await App.Engine.Database.SaveCanteenItem(Record, true);
                    }

                    SetSyncDataActionText("Canteen items");
                }

                // This list is saved after the weapons section. Handout history carried in the
                // response itself is therefore written after any handout history returned by the
                // weapon saves above. Neither this section nor the introducee register that
                // follows sets progress text.
                if(Response.WeaponsHandoutHistory != null && Response.WeaponsHandoutHistory.Count > 0)
                {
                    foreach (WeaponsHandoutHistory Record in Response.WeaponsHandoutHistory)
                        await App.Engine.Database.SaveWeaponHandoutHistory(Record, true);
                }

                if (Response.IntroduceeRegister != null && Response.IntroduceeRegister.Count > 0)
                {
                    foreach (IntroduceeRegister Record in Response.IntroduceeRegister)
                        await App.Engine.Database.SaveIntroduceeRegister(Record, true);
                }

                // The SYTAREX types and cards sections keep the count check and set progress text
                // only when they saved at least one record.
                if(Response.SytarexTypes != null && Response.SytarexTypes.Count > 0)
                {
                    foreach (SytarexTypes Record in Response.SytarexTypes)
                        await App.Engine.Database.SaveSytarexType(Record, true);

                    SetSyncDataActionText("SYTAREX Types");
                }

                if(Response.SytarexCards != null && Response.SytarexCards.Count > 0)
                {
                    foreach (SytarexCards Record in Response.SytarexCards)
                        await App.Engine.Database.SaveSytarexCard(Record, true);

                    SetSyncDataActionText("SYTAREX Cards");
                }

                // Unlike the earlier lists, there is no count check here, so an empty list still
                // shows the "SYTAREX Results" progress text while saving nothing. The same holds for
                // both settings lists below.
                if(Response.SytarexResults != null)
                {
                    foreach (SytarexResults Record in Response.SytarexResults)
                        await App.Engine.Database.SaveSytarexResult(Record, true);

                    SetSyncDataActionText("SYTAREX Results");
                }

                if(Response.Settings != null)
                {
                    foreach (Setting Setting in Response.Settings)
                        await App.Engine.Database.SaveSetting(Setting, true);

                    SetSyncDataActionText("Global settings");
                }

                if (Response.UserSettings != null)
                {
                    foreach (UserSettings Setting in Response.UserSettings)
                        await App.Engine.Database.SaveUserSettings(Setting, true);

                    SetSyncDataActionText("User settings");
                }

                // These six sync actions are added for any non-null response, even one whose lists
                // are all null or empty, and whether or not member handling succeeded. They are
                // added only after every save above has completed without throwing.
                UnavailableSyncActions.Add(SyncAction.SyncMembers);
                UnavailableSyncActions.Add(SyncAction.SyncRollcalls);
                UnavailableSyncActions.Add(SyncAction.SyncWallet);
                UnavailableSyncActions.Add(SyncAction.SyncWeapons);
                UnavailableSyncActions.Add(SyncAction.SyncSytarexKaart);
                UnavailableSyncActions.Add(SyncAction.SyncAmmo);
            }

            // Returns false both for a null response and for a response without member changes.
            // Callers cannot tell from this value whether any other category was saved.
            return Status;
        }
    }
}
