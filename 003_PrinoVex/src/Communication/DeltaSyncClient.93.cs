/*
 * Sends locally pending records to the server. It reads each repository's grouped set and passes
 * every record, one at a time, to the sync action service's UpdateRecord. Member changed dates are
 * handled first by batch deletion, then the entity types follow in a fixed order, and each call is
 * awaited before the next starts. A network failure disposes the shared cancellation source and
 * propagates to the caller. Any other exception cancels and disposes that source, is reported for
 * tracking and is shown to the user in a popup, after which the method returns normally.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using System.Diagnostics;
using static PrinoVex.Database.DataRepositories;
using Syncfusion.Maui.Popup;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Because every await completes before the next record starts, the first exception stops all
    /// remaining records and types from being sent in this run.
    /// </summary>
    private async Task UpdatePendingChanges()
    {
        try
        {
            // Process memberchangedates before the actual changes
            foreach (List<MemberChangedDateResponse> memberChangedDates in await _memberChangedDateRepository.GetAllByGroup(true))
            {
                // Each group arrives as a list and goes to a single delete call as an array, so a
                // group with three entries produces one call with three items rather than three
                // calls.
                await _memberChangedDateRepository.DeleteMembersChangedDatesAsync(memberChangedDates.ToArray());
            }

            // The loops below share the same shape and differ only in repository and record type,
            // so adding a synced type means adding another loop at the point in the sequence where
            // it should run.
            foreach (Attendance record in await _attendanceRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (Caliber record in await _caliberRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (CaliberTypes record in await _caliberTypeRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (AmmunitionCategories record in await _ammunitionCategoryRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (Ammunition record in await _ammunitionRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (WalletTransactionHistory record in await _walletTransactionHistoryRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (SalesDataHistory record in await _salesDataHistoryRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (AttendanceHistory record in await _attendanceHistoryRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (AttendanceStatusType record in await _attendanceStatusTypeRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (MemberCategories record in await _memberCategoriesRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (Target record in await _targetRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (UserRoles record in await _userRolesRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (WeaponCategory record in await _weaponCategoryRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (WeaponTypes record in await _weaponTypeRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (UserTagTypes record in await _userTagTypesRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (UserTags record in await _userTagsRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (Weapons record in await _weaponsRepository.GetAllByGroup(true))
            {
                SaveWeaponResponse response = await _syncActionService.UpdateRecord(record);
            }
            foreach (CanteenItems record in await _canteenItemRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (WeaponsHandoutHistory record in await _weaponsHandoutHistoryRepository.GetAllByGroup(true))
            {
                SaveWeaponHandoutHistoryResponse response = await _syncActionService.UpdateRecord(record);
            }
            foreach (IntroduceeRegister record in await _introduceeRegisterRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (SytarexTypes record in await _sytarexTypesRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (SytarexCards record in await _sytarexCardsRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (SytarexResults record in await _sytarexResultsRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (Setting record in await _settingsRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
            foreach (UserSettings record in await _userSettingsRepository.GetAllByGroup(true))
            {
                await _syncActionService.UpdateRecord(record);
            }
        }
        catch (NetworkFailureException nfException)
        {
            // This branch disposes the source without cancelling it, and the bare throw keeps the
            // original stack trace so the caller can decide how to handle the network failure.
            _cancellationSource.Dispose();
            throw;
        }
        catch (Exception e)
        {
            // Cancelling must come before disposing, because cancelling a disposed source throws
            // ObjectDisposedException. Cancelling signals any operation that observes tokens from
            // this source.
            await _cancellationSource.CancelAsync();
            _cancellationSource.Dispose();
            // The failure is recorded under the "SyncNow" label, with "-" as the second value,
            // before the user sees anything.
            NewRelicManager.TrackException(e, "SyncNow", "-");
            // The Dutch alert tells the user something went wrong while updating, appends the
            // exception message and suggests trying again later. Awaiting it holds the method
            // until the user taps Ok, and no exception reaches the caller afterwards.
            await Shell.Current.CurrentPage.DisplayAlert("Probleem", $"Er ging iets fout tijdens het bijwerken {e.Message}, probeer het later eventueel nog eens", "Ok");
        }
    }
}
