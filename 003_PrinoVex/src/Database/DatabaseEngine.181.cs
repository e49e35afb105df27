/*
 * Coordinates access to the shared database through the DosLock semaphore and a lock stamp on a
 * shared target record, and saves user roles under that scheme. UnlockDb waits on DosLock, stamps
 * the target record with the current time and this device's name, and keeps the semaphore only
 * when that save is accepted. LockDb clears requireUnlock and releases DosLock. SaveUserRole calls
 * LockDb first, then inserts or updates the role depending on whether its ID is 0, and calls
 * UnlockDb last; by then requireUnlock is false, so UnlockDb returns Accept at its first check.
 */
using System.Net;
using System.Runtime.InteropServices;
using PrinoVex.Converters;
using PrinoVex.Database.Models;
using Makaretu.Dns;
using Microsoft.Extensions.Logging;
using static PrinoVex.Database.Models.Settings;
using PrinoVex.Interfaces;
using PrinoVex.Pages;
using PrinoVex.Printers;
using PrinoVex.Services;
using Microsoft.Extensions.DependencyInjection;
using SQLite;
using System.IO.Compression;
using System.Net.Sockets;
using System.Threading.Channels;
using static System.Environment;
using static System.Net.HttpStatusCode;
using Exception = System.Exception;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        
        /// <summary>
        /// Returns Accept without touching DosLock when requireUnlock is false or the DOS lock
        /// check is turned off; otherwise the caller still holds DosLock afterwards unless the
        /// response is NotNewer.
        /// </summary>
        private async Task<IsNewerRecordResponse> UnlockDb(string methodName)
        {

            #region HANDLE REQUESTED OVERRIDE OR TURN OFF DB LOCK ACTIONS

                // Check for requested unlocks contact with the DB
                bool isEnabled  = _Log.IsEnabled(LogLevel.Debug);
                if (isEnabled) LogInformation($"UnlockDb(): called by method '{methodName}'.");

                if (requireUnlock == false)
                {
                    // DosLock related code disabled, return
                    if (isEnabled) LogInformation($"UnlockDb(): Ignoring method '{methodName}': Requested DB lock override.");

                    return IsNewerRecordResponse.Accept;
                }

                // DosLock related code can be enabled (e.g. disabled temporarily for test purposes)
                if (EnableDosLockCheckInDatabase == false)
                {
                    // The complete DOS LOCK concept & code is disabled!
                    if (isEnabled) LogInformation($"UnlockDb(): Ignoring method '{methodName}': Not enabled.");

                    return IsNewerRecordResponse.Accept;
                }
                #endregion

            #region WAIT UNTIL PREVIOUS DOS LOCK HAS BEEN RELEASED OR ACCEPT FROM THE PRINTSERVER

                // Protect against overlapping request from this printserver for the lock
                await DosLock.WaitAsync();

                // Protect against overlapping request by other printservers on the same DB

                  if (isEnabled) LogInformation($"UnlockDb(): Trying to lock the database from method '{methodName}'.");

                  // The fetched target record is stamped with this device's name and the current
                  // time, so the saved lock shows who claimed the database and when.
                  Target target = await NetMQGetTargetRecord();
                  target.LockTime    = DateTime.Now;
                  target.LockedBy    = deviceName;

                  // The save decides the outcome: Accept keeps DosLock for the caller, NotNewer
                  // gives it back, and any other value falls through to the logging below with
                  // DosLock still held.
                  IsNewerRecordResponse unlockResponse = NetMQManuallySaveLockTime(new MethodArguments(target, PutNullPointerOnTop: false));
                  if (unlockResponse == IsNewerRecordResponse.Accept)
                  {

                      if (isEnabled) LogInformation($"UnlockDb(): Obtained lock on the database from method '{methodName}'.");

                      // We're the chosen printserver to continue. Update local records if newer. Save our lock time and name to DB.
                      return unlockResponse;
                  }

                  if (unlockResponse == IsNewerRecordResponse.NotNewer)
                  {
                    if (isEnabled) LogInformation($"UnlockDb(): Failed to acquire lock on the database from method '{methodName}'.");

                    // DbNewerRecords() failed or database was still locked
                    DosLock.Release();

                    return unlockResponse;
                  }

                    // Contact time-out or database unexpected locked.

                if (isEnabled) LogInformation($"UnlockDb(): No printserver contact for '{methodName}'. Waiting a few seconds, have.seconds: {true}");

                if (isEnabled) LogInformation($"UnlockDb(): No printserver contact for '{methodName}'. Waited and continuing, have.seconds: {true}");

            return unlockResponse;
            #endregion
        }

        internal async Task LockDb(string methodName)
        {
                bool isEnabled  = _Log.IsEnabled(LogLevel.Debug);
                // Logs every call when debug logging is on; otherwise logs only when requireUnlock
                // is about to change from true to false.
                if      (isEnabled)    LogInformation($"LockDb(): Locked database on call from '{methodName}'"); 
                else if (requireUnlock)LogInformation($"LockDb(): Database unlock status changed to '{false}'"); 

                // Clearing requireUnlock means a later UnlockDb call returns Accept before it ever
                // waits on DosLock.
                requireUnlock  = false;
                DosLock.Release();
        }

        /// <summary>
        /// Half of the NetMQ receive timeout, kept as a fraction; for example, 3001 ms gives 1500.5
        /// ms, while ContactTimeOut2 keeps the full 3001 ms.
        /// </summary>
        private readonly TimeSpan ContactTimeOut  = TimeSpan.FromMilliseconds(NetMQReceiveTimeOutInMs / 2.0);
        private readonly TimeSpan ContactTimeOut2 = TimeSpan.FromMilliseconds(NetMQReceiveTimeOutInMs / 1.0);


        public async Task<UserRoles> SaveUserRole(UserRoles userRole, bool FromNetMQ = false)
        { 
                  IsNewerRecordResponse result = IsNewerRecordResponse.Accept; 

                  await LockDb("SaveUserRole");

                  try
                  {
                      // An ID of 0 marks a role not yet stored, so it is inserted; any other ID
                      // updates the existing row.
                      if (userRole.ID == 0)
                      {
                          bool isEnabled  = _Log.IsEnabled(LogLevel.Information);
                          if (isEnabled) _Log.LogInformation($"SaveUserRole(). Received a user role without a DB ID, trying to add user. Requesting DB to increment row!");

                          // A local save always gets a fresh RowGuid, while a NetMQ save keeps the
                          // Guid it carried unless that Guid is empty.
                          if (!FromNetMQ || userRole.RowGuid == Guid.Empty) userRole.RowGuid = Guid.NewGuid();
                          int i = await _database.InsertAsync(userRole);
                          // The number of affected rows is checked; any count other than 1 only
                          // raises a warning, and the role is still returned.
                          if (i != 1)
                          {
                              CreateWarning($"SaveUserRole() returned result: {i}, expected value is 1");
                          }
                      }
                      else
                      {
                          // A NetMQ role that arrives with an ID is only logged here, and the
                          // update below still runs.
                          if (FromNetMQ)
                          {
                              bool isEnabled  = _Log.IsEnabled(LogLevel.Information);
                              if (isEnabled) _Log.LogInformation($"SaveUserRole(). Received a user role with a DB ID whereas expected 0!");
                          }

                          int i = await _database.UpdateAsync(userRole);
                          if (i != 1)
                          {
                             CreateWarning($"SaveUserRole() returned result: {i}, expected value is 1");
                          }
                      }
                  }
                  catch (Exception ex)
                  {
                      // A null userRole throws at userRole.ID and lands here, so the replacement
                      // below means the caller never gets null back.
                      LogError(ex, "");

                      // Prevent returning a 'null' object
                      if (userRole == null)
                      {
                          userRole = new UserRoles();
                      }
                  }

                  // This call is not awaited; because LockDb cleared requireUnlock, it returns
                  // Accept before reaching any await, so its task is already complete.
                  UnlockDb("SaveUserRole");
                  return userRole;
        }
    }
}
