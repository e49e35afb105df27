/*
 * Pulls one delta for a given sync point from the server and writes it into the local repository
 * in a fixed order: members, attendances, the definition tables, introducees, Sytarex data and
 * settings. Each section falls back to an empty set when the server sends no delta, so a null
 * response saves nothing and leaves the introducee register untouched. Saves are awaited one at a
 * time, and the first save that throws ends the run, skipping every later section. After the last
 * save, a member upload is started in the background and the method reports success, even for a
 * null delta.
 */
using System.Runtime.ExceptionServices;
using Microsoft.Extensions.Logging;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;

namespace PrinoVex.Communication;

/// <summary>
/// Applies server deltas through the logger, repository, Post helper and upload method it inherits
/// from SyncClient, since none of them are declared here.
/// </summary>
internal class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Returns true once every section has been saved; failures reach the caller as exceptions
    /// rather than as a false result.
    /// </summary>
    public async Task<bool> GetAllCustData(int syncPoint, Func<string, Task>? progress = null)
    {
        // Any exception from the post or from a save lands in the catch below, which rethrows it
        // with its original stack trace.
        try
        {
            // The sync point is the request payload, and the result is nullable, which is why
            // every section below reads it through ?. with an empty fallback.
            var deltaData = await Post<SetDeltasDto?>("all/members/delta", syncPoint);

            var members = deltaData?.Members ?? [];
            // The IsEnabled guard keeps the interpolated message from being built when Information
            // logging is off; the same guard is used for each count below.
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{members.Count} members to update.");
            foreach (var member in members)
            {
                // Members are the only records checked against local state before saving: when the
                // repository reports the local record as newer than the server's ChangedDate, the
                // server copy is dropped so the local edit survives.
                var isNewerRecord = await _repo.IsClientRecordNewerThenServerRecord(member.Id, member.ChangedDate);
                if (isNewerRecord.IsNewer)
                {
                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation($"Skipping member {member.Id}.");
                }
                else
                {
                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation($"Save member {member.Id}.");
                    // SaveMemberWithDate is used here, not a plain save, so the server's change
                    // date goes in with the member and later comparisons have a date to check
                    // against.
                    await _repo.SaveMemberWithDate(member);
                }
            }

            var attendances = deltaData?.Attendances ?? [];
            // Attendances are saved with no newer-check and no logged count.
            foreach (var record in attendances) await _repo.SaveAttendance(record);

            // A null delta gives empty definitions, so each of the loops below runs zero times.
            var definitions = deltaData?.Definitions ?? [];
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{definitions.Calibers.Count} calibers to update.");
            foreach (var record in definitions.Calibers) await _repo.SaveCaliber(record);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{definitions.CaliberTypes.Count} calibertypes to update.");
            foreach (var record in definitions.CaliberTypes) await _repo.SaveCaliberType(record);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{definitions.AmmunitionCategories.Count} ammunitioncategories to update.");
            foreach (var record in definitions.AmmunitionCategories) await _repo.SaveAmmunitionCategories(record);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{definitions.Ammunitions.Count} ammunition to update.");
            foreach (var record in definitions.Ammunitions) await _repo.SaveAmmunition(record);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{definitions.WalletTransactionHistories.Count} wallettransactionhistory to update.");
            foreach (var record in definitions.WalletTransactionHistories) await _repo.SaveWalletTransaction(record);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{definitions.SalesDataHistories.Count} solddatahistory to update.");
            foreach (var record in definitions.SalesDataHistories) await _repo.SaveSalesData(record);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{definitions.AttendanceHistories.Count} attendancehistory to update.");
            foreach (var record in definitions.AttendanceHistories) await _repo.SaveAttendanceHistory(record);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{definitions.AttendanceStatusTypes.Count} attendancestatustype to update.");
            foreach (var record in definitions.AttendanceStatusTypes) await _repo.SaveAttendanceStatusType(record);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{definitions.MemberCategories.Count} membercategories to update.");
            foreach (var record in definitions.MemberCategories) await _repo.SaveMemberCategory(record);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{definitions.Targets.Count} targets to update.");
            foreach (var record in definitions.Targets) await _repo.SaveTarget(record);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{definitions.UserRoles.Count} userroles to update.");
            foreach (var record in definitions.UserRoles) await _repo.SaveUserRole(record);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{definitions.WeaponCategories.Count} weaponcategories to update.");
            foreach (var record in definitions.WeaponCategories) await _repo.SaveWeaponCategory(record);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{definitions.WeaponTypes.Count} weapontypes to update.");
            foreach (var record in definitions.WeaponTypes) await _repo.SaveWeaponType(record);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{definitions.Tags.Count} tags to update.");
            foreach (var record in definitions.Tags) await _repo.SaveTags(record);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{definitions.TagTypes.Count} tagtypes to update.");
            foreach (var record in definitions.TagTypes) await _repo.SaveTagTypes(record);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{definitions.Weapons.Count} weapons to update.");
            // Weapons are saved after calibers, caliber types, weapon categories and weapon types,
            // whose ids each weapon record carries.
            foreach (var record in definitions.Weapons)
            {
                try
                {
                    await _repo.SaveWeapon(record);
                }
                catch (Exception ex)
                {
                    // The serial number goes in as a structured property, so the failing weapon
                    // can be found in the logs without the Information-level dump below.
                    _Log.LogError(ex, "Failed to save weapon with serial number '{SerialNumber}'.", record.SerialNumber);
                    if (_Log.IsEnabled(LogLevel.Information))
                    {
                        // The anonymous object gathers the record's ids and fields into one log
                        // entry so the row that failed can be inspected; it is only built when
                        // Information logging is enabled.
                        _Log.LogInformation("Current weapon: {Weapon}", new
                        {
                            record.MemberId,
                            record.SerialNumber,
                            record.WeaponTypeId,
                            record.WeaponCategoryId,
                            record.CaliberId,
                            record.CaliberTypeId,
                            record.LpKey,
                            record.CheckDate,
                            record.CheckIndicationId,
                            record.StillInUse,
                            record.LocationFound,
                            record.FinancialNumber,
                        });
                    }
                    // Rethrowing stops the whole sync at the first bad weapon: the remaining
                    // weapons, canteen items, handout histories, introducees, Sytarex data and
                    // settings are not saved, and no upload is started.
                    throw;
                }
            }

            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{definitions.CanteenItems.Count} canteenitems to update.");
            foreach (var record in definitions.CanteenItems)
            {
                await _repo.SaveCanteenItem(record);
            }

            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{definitions.WeaponsHandoutHistories.Count} weaponshandouthistories to update.");
            foreach (var record in definitions.WeaponsHandoutHistories) await _repo.Save(record);

            var introducees = deltaData?.Introducee ?? [];
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{introducees.Count} introducees to update.");
            // Introducees are cleared only once a delta has arrived and every save above has
            // succeeded, so a failed post or save leaves the local register as it was.
            if (deltaData != null)
                await _repo.Write(() => _repo.SyncDb.ExecuteAsync("DELETE FROM IntroduceeRegister"));
            // After the delete, this loop refills the register from this delta alone; for example,
            // a non-null delta with zero introducees leaves the register empty.
            foreach (var record in introducees) await _repo.Save(record);

            // The fallback holds three empty lists, matching the types, cards and results read
            // below, so a null delta skips all three loops.
            var sytarexData = deltaData?.Sytarex ?? new SytarexDataDto([], [], []);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{sytarexData.SytarexTypes.Count} icctypes to update.");
            foreach (var record in sytarexData.SytarexTypes) await _repo.Save(record);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{sytarexData.SytarexCards.Count} iccs to update.");
            foreach (var record in sytarexData.SytarexCards) await _repo.Save(record);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{sytarexData.SytarexResults.Count} iccresults to update.");
            foreach (var record in sytarexData.SytarexResults) await _repo.Save(record);

            // The fallback holds two empty lists, one for settings and one for user settings.
            var settingsData = deltaData?.Settings ?? new SettingsDataDto([], []);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{settingsData.Settings.Count} settings to update.");
            foreach (var record in settingsData.Settings) await _repo.Save(record);
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"{settingsData.UserSettings.Count} UserSettings to update.");
            foreach (var record in settingsData.UserSettings) await _repo.Save(record);

            //Need to upload current data back to server, because admin must also play by those rules
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"Request upload to server members, because admin must be the same as client..");
            
            // The upload runs on the thread pool and is not awaited, so the method returns true
            // before it finishes, and an error in it never reaches this method's caller.
            _ = Task.Run(async () => await UploadMemberUpdates(new(), true));

            return true;
        }
        catch (Exception ex)
        {
            // Preserve the original stack trace.
            ExceptionDispatchInfo.Capture(ex).Throw();
            return false;
        }
    }
}
