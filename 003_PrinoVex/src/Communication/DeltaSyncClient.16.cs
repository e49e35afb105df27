/*
 * Writes lists of received records into the local database through each repository's shared
 * Current instance, with one private method per record type in this part of DeltaSyncClient. Most
 * methods walk their list in order, ask the matching repository whether the incoming record is
 * newer, and save it only then, so records the repository does not report as newer leave local
 * rows untouched. Members take a fetch-then-merge path instead of a plain save. Weapons and weapon
 * handout history go to dedicated repository methods without a newer check here. Every method
 * reads the shared _cts token before each record and stops quietly once it is cancelled.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// When an incoming record is newer, it is merged into the local member found or synced by UUID
    /// rather than stored as-is.
    /// </summary>
    private async Task SaveMembers(List<MemberChangedDateResponse> members)
    {
        foreach (var member in members)
        {
            // Cancellation is polled once per record and ends the method by returning, not by
            // throwing, so the returned Task completes normally. For a list of five where the
            // token is cancelled while the third record is being written, that write still
            // finishes because the token is not passed to the repository. The loop then exits at
            // the check before the fourth, so records one to three are kept and four and five are
            // not saved.
            if (_cts.Token.IsCancellationRequested) return;

            // The newer check runs before the lookup, so a record that is not newer costs one
            // repository query and causes no fetch or merge.
            if (await Database.MemberRepository.Current.IsNewerRecord(member))
            {
                var dbUser = await Database.MemberRepository.Current.GetOrSyncMemberByUUID(member.UUID);
                // Merge runs only after the awaited lookup has returned, so it always receives the
                // fetched or synced local member as its target.
                await Database.MemberRepository.Current.Merge(dbUser, member);
            }
        }
    }
    /// <summary>
    /// Records are handled one at a time in list order, each awaited before the next. If two
    /// entries share a key, the later one's newer check runs only after the earlier one's save has
    /// finished.
    /// </summary>
    private async Task SaveAttendance(List<Attendance> members)
    {
        // A null list throws NullReferenceException at the foreach. An empty list writes nothing
        // and completes at once.
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.AttendanceRepository.Current.IsNewerRecord(member))
            {
                // Whatever SaveModel does with the record decides the stored state. Nothing in
                // this method removes local rows that are absent from the list.
                await Database.Repositories.AttendanceRepository.Current.SaveModel(member);
            }
        }
    }
    /// <summary>
    /// Same newer-only rule as Attendance, applied through the caliber repository.
    /// </summary>
    private async Task SaveCaliber(List<Caliber> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.CaliberRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.CaliberRepository.Current.SaveModel(member);
            }
        }
    }
    /// <summary>
    /// Same newer-only rule as Attendance, applied through the caliber types repository.
    /// </summary>
    private async Task SaveCaliberTypes(List<CaliberTypes> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.CaliberTypesRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.CaliberTypesRepository.Current.SaveModel(member);
            }
        }
    }

    /// <summary>
    /// Same newer-only rule as Attendance, applied through the ammunition categories repository.
    /// </summary>
    private async Task SaveAmmunitionCategories(List<AmmunitionCategories> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.AmmunitionCategoriesRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.AmmunitionCategoriesRepository.Current.SaveModel(member);
            }
        }
    }

    /// <summary>
    /// Ammunition is written only when its repository reports the incoming record as newer. A
    /// resent record that is not newer causes no write.
    /// </summary>
    private async Task SaveAmmunition(List<Ammunition> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.AmmunitionRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.AmmunitionRepository.Current.SaveModel(member);
            }
        }
    }

    /// <summary>
    /// Same newer-only rule as Attendance. A cancelled run can leave only a leading part of the
    /// transaction list stored.
    /// </summary>
    private async Task SaveWalletTransactionHistory(List<WalletTransactionHistory> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.WalletTransactionHistoryRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.WalletTransactionHistoryRepository.Current.SaveModel(member);
            }
        }
    }

    /// <summary>
    /// Same newer-only rule, applied through the sales data history repository.
    /// </summary>
    private async Task SaveSalesDataHistory(List<SalesDataHistory> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.SalesDataHistoryRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.SalesDataHistoryRepository.Current.SaveModel(member);
            }
        }
    }
    /// <summary>
    /// Same newer-only rule, applied through the attendance history repository.
    /// </summary>
    private async Task SaveAttendanceHistory(List<AttendanceHistory> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.AttendanceHistoryRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.AttendanceHistoryRepository.Current.SaveModel(member);
            }
        }
    }
    /// <summary>
    /// The method is singular but the repository name is plural. This is the attendance status
    /// types repository, and the same newer-only rule applies.
    /// </summary>
    private async Task SaveAttendanceStatusType(List<AttendanceStatusType> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.AttendanceStatusTypesRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.AttendanceStatusTypesRepository.Current.SaveModel(member);
            }
        }
    }
    /// <summary>
    /// Same newer-only rule, applied through the member categories repository.
    /// </summary>
    private async Task SaveMemberCategories(List<MemberCategories> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.MemberCategoriesRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.MemberCategoriesRepository.Current.SaveModel(member);
            }
        }
    }
    /// <summary>
    /// Same newer-only rule, applied through the target repository.
    /// </summary>
    private async Task SaveTarget(List<Target> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.TargetRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.TargetRepository.Current.SaveModel(member);
            }
        }
    }
    /// <summary>
    /// Same newer-only rule, applied through the user roles repository.
    /// </summary>
    private async Task SaveUserRoles(List<UserRoles> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.UserRolesRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.UserRolesRepository.Current.SaveModel(member);
            }
        }
    }
    /// <summary>
    /// Same newer-only rule, applied through the weapon category repository.
    /// </summary>
    private async Task SaveWeaponCategory(List<WeaponCategory> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.WeaponCategoryRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.WeaponCategoryRepository.Current.SaveModel(member);
            }
        }
    }
    /// <summary>
    /// Same newer-only rule, applied through the weapon types repository.
    /// </summary>
    private async Task SaveWeaponTypes(List<WeaponTypes> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.WeaponTypesRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.WeaponTypesRepository.Current.SaveModel(member);
            }
        }
    }

    /// <summary>
    /// Same newer-only rule, applied through the user tag types repository.
    /// </summary>
    private async Task SaveUserTagTypes(List<UserTagTypes> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.UserTagTypesRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.UserTagTypesRepository.Current.SaveModel(member);
            }
        }
    }
    /// <summary>
    /// Same newer-only rule, applied through the user tags repository.
    /// </summary>
    private async Task SaveUserTags(List<UserTags> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.UserTagsRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.UserTagsRepository.Current.SaveModel(member);
            }
        }
    }
    /// <summary>
    /// Weapons skip IsNewerRecord here and each one goes straight to SaveWeapon. What gets written
    /// for an older or equal record is decided entirely inside that method.
    /// </summary>
    private async Task SaveWeapons(List<Weapons> members)
    {
        foreach (var weapon in members)
        {
            // The cancellation check is the only condition in this loop, so each record reached
            // before cancellation is handed to SaveWeapon.
            if (_cts.Token.IsCancellationRequested) return;

            await Database.Repositories.WeaponsRepository.Current.SaveWeapon(weapon);
        }
    }
    /// <summary>
    /// Same newer-only rule, applied through the canteen items repository.
    /// </summary>
    private async Task SaveCanteenItems(List<CanteenItems> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.CanteenItemsRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.CanteenItemsRepository.Current.SaveModel(member);
            }
        }
    }

    /// <summary>
    /// Like weapons, handout history is passed without a newer check here. SaveWeaponHandoutHistory
    /// alone decides what each record changes locally.
    /// </summary>
    private async Task SaveWeaponHandoutHistory(List<WeaponsHandoutHistory> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            await Database.Repositories.WeaponHandoutHistoryRepository.Current.SaveWeaponHandoutHistory(member);
        }
    }

    /// <summary>
    /// Same newer-only rule, applied through the introducee register repository.
    /// </summary>
    private async Task SaveIntroduceeRegister(List<IntroduceeRegister> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.IntroduceeRegisterRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.IntroduceeRegisterRepository.Current.SaveModel(member);
            }
        }
    }
    /// <summary>
    /// Same newer-only rule, applied through the SytarexTypes repository.
    /// </summary>
    private async Task SaveSytarexTypes(List<SytarexTypes> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.SytarexTypesRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.SytarexTypesRepository.Current.SaveModel(member);
            }
        }
    }
    /// <summary>
    /// Cards and results are applied separately from SytarexTypes; each list relies only on its own
    /// repository's newer check.
    /// </summary>
    private async Task SaveSytarexCards(List<SytarexCards> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.SytarexCardsRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.SytarexCardsRepository.Current.SaveModel(member);
            }
        }
    }
    /// <summary>
    /// Results are checked against their own repository only. The cards list does not gate which
    /// results are stored.
    /// </summary>
    private async Task SaveSytarexResults(List<SytarexResults> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.SytarexResultsRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.SytarexResultsRepository.Current.SaveModel(member);
            }
        }
    }
    /// <summary>
    /// Settings follow the newer-only rule. A setting whose repository does not report it as newer
    /// keeps its current local value.
    /// </summary>
    private async Task SaveSetting(List<Setting> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.SettingRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.SettingRepository.Current.SaveModel(member);
            }
        }
    }
    /// <summary>
    /// User settings use the same newer-only rule through their own repository, separate from the
    /// Setting list above.
    /// </summary>
    private async Task SaveUserSettings(List<UserSettings> members)
    {
        foreach (var member in members)
        {
            if (_cts.Token.IsCancellationRequested) return;

            if (await Database.Repositories.UserSettingsRepository.Current.IsNewerRecord(member))
            {
                await Database.Repositories.UserSettingsRepository.Current.SaveModel(member);
            }
        }
    }
}
