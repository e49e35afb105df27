/*
 * Adds profile, attendance, reservation, canteen, backup, event and table-trimming operations to
 * DatabaseEngine, all built on the generic record helpers GetRecords, GetRecord, UpdateRecord,
 * DeleteRecord and SaveItemAsync. Most write operations pass a fromNetMQ flag straight through to
 * those helpers. ActivateCanteenAccount and BuyCanteenItems share one running flag, two balance
 * fields and one lock. Both fill in a transaction's previous and new balance before handing it to
 * the DatabaseResult-returning ActivateCanteenAccount overload. HourlyJob chains attendance,
 * profile and target lookups to sign out young members who hold no target.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        // Other
        private readonly ConcurrentQueue<DbAction> _tableQueue = [];
        /// <summary>
        /// Set at the start of ActivateCanteenAccount or BuyCanteenItems and cleared at their end,
        /// so while either is running both return false instead of waiting.
        /// </summary>
        private bool _activateCanteenAccountRunning;
        /// <summary>
        /// Scratch balances for the current canteen transaction, written only inside
        /// _lockActivateCanteenAccount.
        /// </summary>
        private double _oldBalance;
        private double _newBalance;
        private readonly object _lockActivateCanteenAccount = new();

        public Task<int> ReserveRandomRecord<T>(Guid rowGuid) where T : new()
        {
            // Picks an index from 0 to count-2; with 10 records, NextDouble()*8 is rounded, giving
            // 0 to 8.
            var randomRecord = Convert.ToInt32(Math.Round(Random.Shared.NextDouble() * (GetCount<T>() - 2)));
            bool fromNetMq = false;
            lock (_lockReserveTable)
            {
                // The Lock row is written with fromNetMq false, and the random index is returned
                // whether or not it relates to rowGuid.
                Lock lockRecord = new(rowGuid, fromNetMq);
                UpdateRecord<Lock>(lockRecord);
                return Task.FromResult(randomRecord);
            }
        }

        public async Task<bool> CreateProfile(Profile profile, bool fromNetMQ, bool askIndividualTerms = false, bool isShooting = false)
        {
            Logger.LogVerbose($"Creating profile. {profile.FirstName} {profile.LastName}");

            // The profile is saved before its state is checked, so a non-active profile is still
            // written and the method returns true either way; only the account step is skipped.
            UpdateRecord<Profile>(profile, fromNetMQ);

            if (profile.ProfileState == ProfileState.Active)
            {
                Account? account = await GetMemberAccount(profile.RowGuid);

                // An account is created only when none exists, starting at balance 0, so calling
                // this again for the same member adds no second account.
                if (account == null)
                {
                    account = new(Guid.CreateVersion7(), 0, profile.RowGuid);
                    UpdateRecord<Account>(account, fromNetMQ);
                }

                // A membership number of "0" counts as missing; the profile is still created and
                // this is only logged.
                if (string.IsNullOrEmpty(profile.MembershipNumber) || profile.MembershipNumber == "0")
                {
                    Logger.LogInformation($"Profile {profile.FirstName} {profile.LastName} does not have a membership number.");
                }
            }
            else
            {
                Logger.LogWarning($"Not Creating profile. {profile.ProfileState}");
            }

            return true;
        }

        public async Task<Attendance?> SwitchAttendance(Guid memberRowGuid, bool fromNetMQ, bool sendData = true)
        {
            DateTime date = DateTime.UtcNow;
            // Looks up the member's attendance for the current UTC date.
            Attendance? attendance = await GetMemberAttendance(memberRowGuid, date);
            int isPresent = 1;

            if (attendance != null)
            {
                // Toggles the state: a present record (IsPresent > 0) becomes -1 for sign-out,
                // anything else becomes 1 for sign-on.
                isPresent = attendance.IsPresent > 0 ? -1 : 1;
            }
            else
            {
                Profile? profile = await GetRecord<Profile>(memberRowGuid);
                attendance = new(profile);
                // A newly created record keeps isPresent at 1, so a member's first switch of the
                // day is always a sign-on.
                AppendData(attendance);
            }

            if (isPresent < 0)
            {
                attendance.SignOut = DateTime.UtcNow;
            }
            else
            {
                attendance.SignOn = DateTime.UtcNow;
                attendance.IsActive = 1;
            }

            // The record is saved only when the state actually changes, but the timestamps above
            // are set on the returned object in every case.
            if (attendance.IsPresent != isPresent)
            {
                attendance.IsPresent = isPresent;
                UpdateRecord<Attendance>(attendance, fromNetMQ);
            }

            return attendance;
        }

        public async Task<bool> DeleteProfile(Guid rowGuid, bool fromNetMQ)
        {
            // An unknown rowGuid returns false and deletes nothing.
            Profile? profile = await GetRecord<Profile>(rowGuid);
            if (profile != null)
            {
                // Delete related records that should be removed when a profile is deleted
                
                // Delete account if it exists
                Account? account = await GetMemberAccount(rowGuid);
                if (account != null)
                {
                    DeleteRecord<Account>(account.RowGuid, fromNetMQ);
                }
                
                // Delete CD reservations for this member
                List<CDReservation> cdReservations = await GetRecords<CDReservation>();
                foreach (CDReservation reservation in cdReservations.Where(r => r.UserRowGuid == rowGuid))
                {
                    DeleteRecord<CDReservation>(reservation.RowGuid, fromNetMQ);
                }
                
                // Delete weapon handout history for this member
                List<WeaponsHandoutHistory> weaponHistory = await GetWeaponsHandoutHistory(rowGuid);
                foreach (WeaponsHandoutHistory history in weaponHistory)
                {
                    DeleteRecord<WeaponsHandoutHistory>(history.RowGuid, fromNetMQ);
                }
                
                // Delete user-target mappings
                List<UserTarget> userTargets = await GetRecords<UserTarget>();
                foreach (UserTarget userTarget in userTargets.Where(ut => ut.UserRowGuid == rowGuid))
                {
                    DeleteRecord<UserTarget>(userTarget.RowGuid, fromNetMQ);
                }
                
                // Set the profile state to deleted and save on the database
                profile.ProfileState = ProfileState.Deleted;
                // The profile row is kept and only marked Deleted; the related rows above are
                // removed first.
                await SaveItemAsync(profile, fromNetMQ);
                return true;
            }
            return false;
        }

        public async Task<bool> CreateProfileChangeRequest(ProfileChangeRequest request)
        {
            // Mark as pullable from client
            request.ReadFromServer = false;
            // A blank or whitespace requester defaults to "client".
            if (string.IsNullOrWhiteSpace(request.RequestedBy))
                request.RequestedBy = "client";
            request.RequestedAt = DateTime.UtcNow;

            // Always saved with fromNetMQ false, together with ReadFromServer false and a fresh
            // UTC RequestedAt.
            await SaveItemAsync(request, fromNetMQ: false);
            Logger.LogInformation($"Profile change request queued for {request.ProfileRowGuid}. Type={request.RequestType}");
            return true;
        }

        public async Task<bool> ReserveTargets(string? userName, Guid memberRowGuid, List<Target> targets)
        {
            // Reserve each target
            foreach (Target target in targets)
            {
                // Stops at the first failed reservation; targets reserved earlier in the loop stay
                // reserved. An empty list returns true.
                var reserveGuestResult = await ReserveTargetForMember(target.RowGuid, memberRowGuid);

                if (!reserveGuestResult.Success)
                {
                    return false;
                }
            }

            return true;
        }

        public async Task HourlyJob(bool fromNetMQ)
        {
            // GetReservedTargets runs before the targets are read below.
            await GetReservedTargets(fromNetMQ);

            var attendanceItems = await GetAttendance(DateTime.UtcNow);
            var reservedTargets = await GetRecords<Target>();

            foreach (var attendance in attendanceItems)
            {
                // Profiles are reloaded for every attendance row and kept only if they match that
                // row and are under 12.
                var members = (await GetRecords<Profile>())
                    .Where(t => t.RowGuid == attendance.UserRowGuid && Helpers.GetAge(t.DateOfBirth) < 12)
                    .ToList();

                if (members.Count > 0)
                {
                    foreach (var member in members)
                    {
                        // A child with no target whose ReservedByGuid is their RowGuid is signed
                        // out; for example a 10-year-old present without a target is signed out,
                        // while a 14-year-old is never touched.
                        var reservation = reservedTargets.Where(t => t.ReservedByGuid == member.RowGuid).FirstOrDefault();

                        if (reservation == null)
                        {
                            SignOutMember(attendance, fromNetMQ);
                        }
                    }
                }
            }
        }

        public async Task BackupDatabase()
        {
            var storageFolderPath = Preferences.Get(PreferenceKeys.StorageFolderPath, "");
            // Backups go into one folder per UTC day under the stored path; if no path is stored,
            // the folder is relative to the working directory.
            var backupFolderPath = Path.Combine(storageFolderPath, $"{DateTime.UtcNow:yyyy-MM-dd}");

            if (!Directory.Exists(backupFolderPath))
            {
                try
                {
                    Directory.CreateDirectory(backupFolderPath);
                }
                catch (Exception ex)
                {
                    // A failure to create the folder is only logged, and the copy below still
                    // runs.
                    Logger.LogError($"Error creating directory: {ex.Message}");
                }
            }

            if (!string.IsNullOrEmpty(_dbPath))
            {
                // The name carries the time to the second, and overwrite is true, so two backups
                // in the same second leave one file.
                var fileName = $"{DateTime.UtcNow:yyyy-MM-dd HH-mm-ss}.bak";
                var destinationPath = Path.Combine(backupFolderPath, fileName);
                File.Copy(_dbPath, destinationPath, true);
                Logger.LogVerbose("Backup created successfully.");
            }
        }

        private void OnTargetsChanged(Target target)
        {
            // These raise the stored handler, if any, with this engine as sender.
            ptw?.Invoke(this, target);
        }

        private void OnSalesDataChanged(SalesData salesData)
        {
            pty?.Invoke(this, salesData);
        }

        private void OnSytarexResultsChanged(SytarexResults sytarexResults)
        {
            puc?.Invoke(this, sytarexResults);
        }

        private void OnGuestsChanged(Guests guest)
        {
            pud?.Invoke(this, guest);
        }

        public void OnStatusMessageChanged(string message, EventLogEntryType eventLogEntryType = EventLogEntryType.Information)
        {
            pub?.Invoke(this, message, eventLogEntryType);
        }

        public void RegisterPropertyChanged(StartCompleted action)
        {
            // Handlers are combined, so adding the same delegate twice makes it run twice.
            ptq += action;
        }

        // Extra Helper Methods

        /// <summary>
        /// Perform a Deep Copy on the object.
        /// </summary>
        public static T? DeepCopy<T>(T? self)
        {
            if (self == null)
                return default;

            // The copy goes through JSON, so only members Newtonsoft.Json serializes are carried
            // over.
            string jsonString = JsonConvert.SerializeObject(self);
            T? cloned = JsonConvert.DeserializeObject<T>(jsonString);
            return cloned;
        }

        public async Task<bool> ActivateCanteenAccount(AddPayment addPayment, bool fromNetMQ)
        {
            // Returns false at once when a canteen operation is already running; the call is not
            // queued.
            if (_activateCanteenAccountRunning)
                return false;

            _activateCanteenAccountRunning = true;
            bool success = false;

            if (addPayment.Transaction != null)
            {
                Account? account = await GetAccount(addPayment.Transaction.AccountRowGuid);

                if (account != null)
                {
                    lock (_lockActivateCanteenAccount)
                    {
                        _oldBalance = account.Balance;

                        // Example: balance 20 and amount 15 give PreviousBalance 20 and Balance
                        // 35.
                        addPayment.Transaction.PreviousBalance = _oldBalance;

                        _newBalance = _oldBalance + addPayment.Transaction.Amount;

                        addPayment.Transaction.Balance = _newBalance;

                        // Only a positive amount is accepted as a credit.
                        success = addPayment.Transaction.Amount > 0;
                    }
                }
            }

            if (success)
            {
                // The add-credit flag from the payment is passed on, and the overload's result
                // becomes the return value.
                DatabaseResult result = await ActivateCanteenAccount(addPayment.AddCredit, addPayment.Transaction, fromNetMQ);
                success = result.Success;
            }

            lock (_lockActivateCanteenAccount)
            {
                // The flag is cleared whether the operation succeeded or not.
                _activateCanteenAccountRunning = false;
            }

            return success;
        }
        public async Task<bool> BuyCanteenItems(Transaction transaction, bool fromNetMQ)
        {
            if (_activateCanteenAccountRunning)
                return false;

            _activateCanteenAccountRunning = true;
            bool success = false;

            Account? account = await GetAccount(transaction.AccountRowGuid);

            if (account != null)
            {
                lock (_lockActivateCanteenAccount)
                {
                    _oldBalance = account.Balance;

                    transaction.PreviousBalance = _oldBalance;

                    _newBalance = _oldBalance + transaction.Amount;

                    transaction.Balance = _newBalance;

                    // A purchase must have a negative amount; balance 20 with amount -4.5 gives
                    // Balance 15.5.
                    success = transaction.Amount < 0;
                }
            }

            if (success)
            {
                // Purchases always pass false for adding credit.
                DatabaseResult result = await ActivateCanteenAccount(false, transaction, fromNetMQ);
                success = result.Success;
            }

            lock (_lockActivateCanteenAccount)
            {
                _activateCanteenAccountRunning = false;
            }

            return success;
        }

        public async Task<IsNewerRecordResponse> CreatePermission(UserRoles userRole, bool fromNetMQ)
        {
            Logger.LogInformation($"Updating Permission. {userRole.RowGuid} TagId = {userRole.TagId}");

            // The response from IsNewerRecord is returned as is; this method itself only logs when
            // the record is not newer.
            IsNewerRecordResponse response = await IsNewerRecord<UserRoles>(userRole, fromNetMQ);

            if (!response.IsNewer)
                Logger.LogInformation("Not newer Permission, do not update database.");

            return response;
        }

        public async Task<bool> BackupDb()
        {
            BackupDatabase();
            return true;
        }

        public async Task GetErrorReportUrl(DateTime reportingDate)
        {

        }

        /// <summary>
        /// Create a buffer of targets that will be printed.
        /// </summary>
        public async Task PrintTargets(List<Target> targets)
        {
            Logger.LogInformation("Printing targets...");
            // The disc number text is passed to the printer exactly as given.
            await P201UsbPrinter.PrintTargets(targets, discNumber: "Join 40-44");
        }

        /// <summary>
        /// Clear the buffer of targets that will be printed.
        /// </summary>
        public void CancelTargetPrint()
        {
            P201UsbPrinter.StopPrinting();
        }

        /// <summary>
        /// Will return the difference between the count of all records of candidates to remove minus the max number of records.
        /// </summary>
        public async Task<int> RemoveOnLogDifference<T>(int maxCount) where T : new()
        {
            // Example: 120 records with maxCount 100 returns 20; 80 records returns 0.
            int count = (await GetRecords<T>()).Count;

            if (count > maxCount)
            {
                return count - maxCount;
            }

            return 0;
        }

        /// <summary>
        /// Get all records to remove from a table.
        /// </summary>
        /// <param name="numberOfRecordsToRemove">if supplied, this is the number of records to remove. If 0 or not supplied the value will be reversed engineered it from the maxCount value of the table.</param>
        public async Task<List<T>> GetRecordsToRemove<T>(int numberOfRecordsToRemove = 0) where T : new()
        {
            // Zero means the number is derived from the table's configured maximum.
            if (numberOfRecordsToRemove == 0)
            {
                int tableMaxCount = Parameter.GetTableMaxCount<T>();

                // Example: 150 records with a maximum of 100 gives 50; a table under its maximum
                // gives a negative number.
                numberOfRecordsToRemove = GetCount<T>() - tableMaxCount;
            }

            // Takes the first N records in the order GetRecords returns them; Take returns an
            // empty list when N is zero or negative.
            List<T> recordsToRemove = (await GetRecords<T>()).Take(numberOfRecordsToRemove).ToList();

            return recordsToRemove;
        }
    }

    /// <summary>
    /// In order to work on SQLite.NET associations are not valid. You can't have a parent - child (1-n) relation.
    /// </summary>
    public class DatabaseAssociationAttribute : Attribute
    {
        /// <summary>
        /// Specify a fieldname from your parent table (eq. primary key).
        /// </summary>
        public string ForeignKeyField { get; set; }

        /// <summary>
        /// Stores the name of the parent field that this association points to.
        /// </summary>
        public DatabaseAssociationAttribute(string foreignKeyField)
        {
            ForeignKeyField = foreignKeyField;
        }
    }
}
