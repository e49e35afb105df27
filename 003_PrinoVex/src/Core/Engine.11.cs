/*
 * Tracks which members are logged on and reacts to database lifecycle events. Logon loads a
 * shooter by stamblad number, converts it to MemberData and adds it to the shared members list.
 * Logoff reloads the member's documents, updates the member and removes it by matching
 * Stamboeknummer. Adding or removing raises LoggedOnUserChanged so listeners can refresh. Database
 * events set start flags, and a completed backup triggers a background shutdown, deletion and
 * recreation of the database file at dbPath.
 */
using PrinoVex.Database;
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using System.Collections.Generic;

namespace PrinoVex.Core
{
    /// <summary>
    /// Engine for logging in and registering.
    /// </summary>
    internal partial class Engine
    {
        // ===== Attributes =====\\

        private string dbPath = Path.Combine("mnt", "sdcard", Container.DATABASES_DEFAULT_FOLDER, Container.DATABASE_FILENAME);


        // ===== Event Handlers ====\\

        #region Event Handlers

        public event EventHandler? LoggedOnUserChanged;

        private void EventHandlerForDbEvents(object? sender, DatabaseEventArgs e)
        {
            // A start completion records whether prepopulation is needed and whether an upgrade
            // finished, for other engine code to read.
            if (e is StartCompletedEventArgs)
            {
                var args = e as StartCompletedEventArgs;
                DbStartCompleted = true;
                DbPrepopulateDataNeeded = args.PrepopulateDataNeeded;
                DbUpgradeCompleted = args.UpgradeCompleted;
            }
            if (e is BackupCompletedEventArgs)
            {
                this._Log?.LogInformation("Database is obsolete. Starting upgrade.");
                // Runs off the event thread in a fixed order: the old engine is shut down and
                // released and finalizers run, then the file is deleted, and only then is a new
                // engine created and started at the same path.
                Task.Run(async () =>
                {
                    await this._Database.ShutDown();

                    // Start the Database switching
                    _Database = null;

                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    // Delete original Database file
                    File.Delete(dbPath);

                    // Create new Database
                    this._Database = new DatabaseEngine(dbPath);
                    this._Database.StartDatabase();
                });
            }
        }


        /// <summary>
        /// Handles events from the restore database: a start completion marks the restore as done,
        /// and a starting event marks it as in progress.
        /// </summary>
        private void EventHandlerForDbBackupEvents(object? sender, DatabaseEventArgs e)
        {
            if (e is StartCompletedEventArgs)
            {
                dbRestoreCompleted = true;
                System.Diagnostics.Debug.WriteLine("Database Restore completed");
            }
            if (e is StartingEventArgs)
            {
                dbRestoring = true;
                System.Diagnostics.Debug.WriteLine("Database Restone Starting");
            }
        }


        private void OnLoggedOnUserChanged()
        {
            LoggedOnUserChanged?.Invoke(this, EventArgs.Empty);
        }


        #endregion


        // ===== List functions ===== \\

        public async Task AddMemberToList(Shooter shooter)
        {
            var member = await MemberData.Convert(shooter);
            members.Add(member);
            this.members = null; //GC
            OnLoggedOnUserChanged();
        }

        public async Task<bool> Logoff(ShooterDataModel shooter)
        {
            try
            {
                // The conversion result is waited for with GetResult. An exception here or in the
                // document load or update ends in the catch, which shows an alert on the main
                // thread and returns false.
                var memberLoggingOut = MemberData.Convert(shooter).GetAwaiter().GetResult();

                // make sure the documents are the most recend
                await memberLoggingOut.LoadDocuments();
                // Update everything
                var result = await memberLoggingOut.Update(perform_liscence_Update: false);

                // Returns false when the member was not in the list, even though the update has
                // already run.
                return RemoveMemberFromList(memberLoggingOut);
                
            }
            catch (Exception ex)
            {
                MainThread.InvokeOnMainThreadAsync(async () => await App.Page.DisplayAlertAsync("Schutter niet afgemeld.", "Neem contact op met het bestuur of de beheerder; er is iets fout gegaan bij het afmelden", "Okay"));

                return false;
            }

        }


        public async Task LogonMember(string stambladnummer)
        {
            var shooter = await Container.database_access.MembersGet(stambladnummer, ErrorWhenNoResults: true);

            await AddMemberToList(shooter);
        }


        public bool RemoveMemberFromList(MemberData member)
        {
            var removed = false;

            // removed is set and the event raised only when memberInList finds an entry with the
            // same Stamboeknummer.
            if (memberInList(member))
            {
                members.Remove(member);
                removed = true;
                OnLoggedOnUserChanged();
            }

            this.members = null; //GC
            return removed;
        }


        public bool RemoveMemberFromList(string stambladnummer)
        {

            var shooter = GetSchutterFromList(stambladnummer);

            // If no shooter with that number is in the list, GetSchutterFromList returns null and
            // that null is passed to Convert.
            var member = MemberData.Convert(shooter).GetAwaiter().GetResult();

            return RemoveMemberFromList(member);
        }



        public Shooter GetSchutterFromList(string stambladnummer)
        {
            // Returns null when no member has that number; if several match, the first one in list
            // order is returned.
            var member = members.Where(s => s.Stamboeknummer == stambladnummer).FirstOrDefault();
            return member;
        }


        /// <summary>
        /// Check if the shooter is in the list
        /// </summary>
        /// <param name="member"></param>
        /// <returns></returns>
        public bool memberInList(MemberData member)
        {

            // A null member counts as not in the list, so callers get false instead of an
            // exception from the lambda.
            if (member == null)
            {
                return false;
            }

            if (members.Any(m => m.Stamboeknummer == member.Stamboeknummer))
            {
                return true;
            }

            return false;
        }

    }

}
