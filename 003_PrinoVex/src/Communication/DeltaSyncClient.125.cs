/*
 * Synchronises the local database with a master in two phases, all inside the single Deltasync
 * method. First it downloads lookup tables, settings and changed records and writes them through
 * _dbService, storing referenced rows before the rows that point at them. Then it reads locally
 * pending items, sends each group to the master, and passes what comes back to a matching
 * _dbService removal. Each removal runs on a separate task that is not awaited. Steps run strictly
 * one after another, and an exception from any awaited call ends the method and skips every later
 * step.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;

namespace PrinoVex.Communication;

internal class DeltaSyncClient : SyncClient, IClient
{
    // from client (mobiel) to server (PC / webtoepassing)
    public async Task<bool> Deltasync()
    {
        // sync extra stuff
        var memberCategory = await GetMemberCategories();
        // Every lookup list is downloaded before any of them is written, so a failed download
        // partway through leaves none of these lists stored locally.
        var weaponCategory = await GetWeaponCategories();
        var targetType = await GetTargets();
        var caliberType = await GetCaliberTypes();
        var ammunitionCategory = await GetAmmunitionCategories();
        var userRoles = await GetUserRoles();
        var attendanceStatuses = await GetAttendanceStatusTypes();
        var weaponTypes = await GetWeaponTypes();
        var userTagTypes = await GetUserTagTypes();
        var userTags = await GetUserTags();
        var sytarexTypes = await GetSytarexTypes();
        var sytarexCards = await GetSytarexCards();
        var sytarexResults = await GetSytarexResults();
        var baSetting = await GetSettings();

        // Settings are written first, and user settings are only requested after the general
        // settings have been stored.
        foreach (var setting in baSetting)
        {
            await _dbService.AddSingleRecord(setting);
        }

        var baUserSetting = await GetUserSettings();
        foreach (var setting in baUserSetting)
        {
            await _dbService.AddSingleRecord(setting);
        }

        // Categories, types, roles, statuses and tags are stored here, before the second phase
        // adds members, weapons and attendance that may reference them.
        foreach (var memberCat in memberCategory)
        {
            await _dbService.AddSingleRecord(memberCat);
        }

        foreach (var weaponCat in weaponCategory)
        {
            await _dbService.AddSingleRecord(weaponCat);
        }

        foreach (var target in targetType)
        {
            await _dbService.AddSingleRecord(target);
        }

        foreach (var caliberT in caliberType)
        {
            await _dbService.AddSingleRecord(caliberT);
        }

        foreach (var ammunitionCat in ammunitionCategory)
        {
            await _dbService.AddSingleRecord(ammunitionCat);
        }

        foreach (var role in userRoles)
        {
            await _dbService.AddSingleRecord(role);
        }

        foreach (var status in attendanceStatuses)
        {
            await _dbService.AddSingleRecord(status);
        }

        foreach (var weaponType in weaponTypes)
        {
            await _dbService.AddSingleRecord(weaponType);
        }

        foreach (var userTagType in userTagTypes)
        {
            await _dbService.AddSingleRecord(userTagType);
        }

        foreach (var userTag in userTags)
        {
            await _dbService.AddSingleRecord(userTag);
        }

        foreach (var sytarexType in sytarexTypes)
        {
            await _dbService.AddSingleRecord(sytarexType);
        }

        foreach (var sytarexCard in sytarexCards)
        {
            await _dbService.AddSingleRecord(sytarexCard);
        }

        foreach (var sytarexResult in sytarexResults)
        {
            await _dbService.AddSingleRecord(sytarexResult);
        }

        // fetch data from master first
        var members = await GetFetchMembersChanged();
        // Changed master data is downloaded in full before any of it is applied, as with the
        // lookup lists above.
        var attendance = await GetFetchAttendanceChanged();
        var caliber = await GetFetchCalibersChanged();
        var ammunition = await GetFetchAmmunitionsChanged();
        var walletTransactionHistory = await GetWalletTransactionHistory();
        var salesDataHistory = await GetFetchSalesData();
        var attendanceHistory = await GetAttendanceHistory();
        var weapon = await GetFetchWeapon();
        var weaponHandoutHistory = await GetFetchWeaponHandout();
        var canteenItems = await GetCanteenItems();

        // needs sync because foreign key usages
        foreach (var canteenItem in canteenItems)
        {
            await _dbService.AddSingleRecord(canteenItem);
        }

        // Each member is upserted and its age recalculated, then the stored row is read back.
        // Credit profile numbers are compared with null-safe access, so two missing profiles count
        // as equal and nothing more happens. When the numbers differ, the incoming profile is
        // stored.
        foreach(var member in members)
        {
            await _dbService.AddOrUpdateMember(member);
            await _dbService.UpdateMemberAge(member.MemberNumber);
            // update member credit profile, if the credit profile is different, this mean a new one has been chosen
            var updatedMember = await _dbService.GetMemberByMemberNumberAsync(member.MemberNumber);
            if(updatedMember.MemberSytarexInfo.CreditProfile?.SytarexProfileNumber != member.MemberSytarexInfo.CreditProfile?.SytarexProfileNumber)
            {
                await _dbService.AddOrUpdateMemberCreditCardInfo(member.MemberSytarexInfo.CreditProfile);
            }
        }

        // Attendance rows are added after the members loop, so the members they belong to are
        // already present.
        foreach(var att in attendance)
        {
            await _dbService.AddSingleRecord(att);
        }

        foreach (var cal in caliber)
        {
            // check if exists and is newer
            var exists = await _dbService.IsNewerRecord(cal.CaliberNumber.ToString(), cal.lastModified, TABLE_TYPE.TABLE_CALIBER);
            // The record is only upserted when it is absent locally or the incoming lastModified
            // is newer. For example, an incoming caliber that is older than or equal to the local
            // copy leaves the local row unchanged.
            if (exists.IsNewer || exists.IsNew)
            {
                await _dbService.AddOrUpdateCaliber(cal);
            }
        }

        foreach (var amm in ammunition)
        {
            // check if exists and is newer
            var exists = await _dbService.IsNewerRecord(amm.AmmunitionNumber.ToString(), amm.lastModified, TABLE_TYPE.TABLE_AMMUNITION);
            if (exists.IsNewer || exists.IsNew)
            {
                await _dbService.AddOrUpdateAmmunition(amm);
            }
        }

        // History rows go through AddSingleRecord with no newer-record check, unlike calibers,
        // ammunition and weapons.
        foreach (var history in walletTransactionHistory)
        {
            await _dbService.AddSingleRecord(history);
        }

        // needs sync because foreign key usages
        foreach (var salesDataItem in salesDataHistory)
        {
            await _dbService.AddSingleRecord(salesDataItem);
        }

        foreach (var history in attendanceHistory)
        {
            await _dbService.AddSingleRecord(history);
        }

        foreach (var w in weapon)
        {
            // Weapons use the same newer-or-new check as calibers and ammunition, keyed on the
            // weapon number.
            var exists = await _dbService.IsNewerRecord(w.WeaponNumber.ToString(), w.lastModified, TABLE_TYPE.TABLE_WEAPON);
            if (exists.IsNewer || exists.IsNew)
            {
                await _dbService.AddOrUpdateWeapon(w);
            }
        }

        foreach (var history in weaponHandoutHistory)
        {
            await _dbService.AddSingleRecord(history);
        }



        // send data to master
        // send meembers pass, caliber and weapon license signes and photo's
        // also send memeber submitted address changes
        var isSynced = await GetSyncMemberChangedDate([]);

        // send intoducee register
        var introduceeRegisters = await _dbService.GetIntroduceeRegistersAsync();
        // The upload pattern starts here: pending local rows are sent, and the master's reply says
        // which were accepted. The removal is queued with Task.Run and not awaited, so the method
        // moves on while it runs.
        var result = await GetSyncIntroduceeRegisters(introduceeRegisters);
        var t = Task.Run(() => _dbService.RemoveSyncedIntroduceeRegister(result));

        // send editted sales data
        var salesData = await _dbService.GetSalesData();
        var salesDataResult = await GetSyncFetchSalesData(salesData);
        // t is reassigned for each background removal. Earlier tasks keep running and none of them
        // is awaited before the method returns.
        t = Task.Run(() => _dbService.RemoveSyncedSalesData(salesDataResult));

        // send member wallet transactions
        var walletTransactionRequests = await _dbService.GetSalesData(synced: SYNCED_STATUS.NOT_SYNCED);

        // should only client member wallet transactions
        walletTransactionRequests.RemoveAll(s => string.IsNullOrWhiteSpace(s.MemberNumber));
        // Only sales carrying a member number remain after the RemoveAll above. Each of their
        // lines becomes its own wallet request, so a sale with three lines produces three
        // requests.
        List<WalletTransactionRequest> walletTransactions = new List<WalletTransactionRequest>();
        foreach(var wtr in walletTransactionRequests)
        {
            foreach(var line in wtr.SalesDataLines)
            {
                var wt = new WalletTransactionRequest();
                wt.MemberNumber = wtr.MemberNumber;
                // The charged amount is the unit price times the quantity. For example, AmountEx
                // 2.50 and Amount 3 give a Deposit of 7.50, sent as a DEBIT.
                wt.Deposit = line.AmountEx * line.Amount;
                // A missing canteen item name or creation date adds nothing to that part of the
                // text. The date uses the "D" long date pattern of the current culture.
                wt.Description = "Verkoop consumptie: " +
                    line.CanteenItems?.Name + ", Aantal: " + line.Amount +
                    ", Eenheidsprijs: " + line.AmountEx + ", " + line.CreationDateTime?.ToString("D");
                wt.PaymentType = PAYMENT_TYPE.DEBIT;
                wt.lastModified = line.lastModified;
                walletTransactions.Add(wt);
            }
        }

        // request new balans from master
        var result1 = await GetWallets(walletTransactions);
        // The wallet reply goes to the same RemoveSyncedSalesData as the edited sales data above.
        t = Task.Run(() => _dbService.RemoveSyncedSalesData(result1));

        // Unsynced attendance is split by status type into two groups. Each group is sent to its
        // own call and cleaned up by its own removal.
        var attendancesForSync = await _dbService.GetAttendance(synced:SYNCED_STATUS.NOT_SYNCED,statusType: "aanmelding");
        var remoteAttendances = await GetRemoteAttendances(attendancesForSync);
        t = Task.Run(() => _dbService.RemoveSyncedMemberAttendance(remoteAttendances));

        var attendances = await _dbService.GetAttendance(synced: SYNCED_STATUS.NOT_SYNCED, statusType: "presentie");
        var updatedAttendances = await GetUpdatedAttendances(attendances);
        t = Task.Run(() => _dbService.RemoveSyncedAttendancePresence(updatedAttendances));

        // send new member requests
        var saved = await SaveNewMembers();

        // update credit card if necessary
        var sytarexForSync = await _dbService.GetSytarexResults(status: 0);
        // Member numbers are collected from results with status 0. A member with several such
        // results is listed once per result.
        var check = new List<int>();
        foreach(var result2 in sytarexForSync)
        {
            check.Add(result2.MemberNumber);
        }
        var updatedMembers = await GetUpdatedSytarexProfiles(check);
        t = Task.Run(() => _dbService.RemoveSytarexProfileSyncedMembersSytarexInfo(updatedMembers));

        // get licenses a sign if available from database
        var licenseRequests = await _dbService.GetLicenseRequests();
        // License requests follow the send-then-remove pattern, and the gun licenses and weapon
        // handouts below do the same.
        var updateLicense = await GetSyncedLicenses(licenseRequests);
        t = Task.Run(() => _dbService.RemoveSyncedLicenses(updateLicense));

        // get gun licenses
        var gunLicenses = await _dbService.GetGunLicenses(0);
        var updateGunLicenses = await GetSyncedGunLicenses(gunLicenses);
        t = Task.Run(() => _dbService.RemoveSyncedGunLicenses(updateGunLicenses));

        var weaponHandouts = await _dbService.GetWeaponHandoutHistory();
        var updateWeaponHandouts = await GetSyncedWeaponHandout(weaponHandouts);
        t = Task.Run(() => _dbService.RemoveSyncedWeapons(updateWeaponHandouts));

        // get member images, pass, weapon license and caliber license 
        var memberImages = await GetImagesImageRequests();
        // Image requests are fetched and sent, but no local removal follows, unlike the other
        // uploads.
        var isSyncedImage = await GetImages(memberImages);

        // modify attendance info
        var attendanceNoShows = await _dbService.GetAttendanceNoShows();
        // No-show attendances are handled by the master, and the modified ones it returns are
        // removed locally in the background.
        var attendanceModified = await HandleNoShows(attendanceNoShows);
        t = Task.Run(() => _dbService.RemoveModifiedAttendances(attendanceModified));

        // The return value does not depend on any reply above. Failures surface only as exceptions
        // from awaited calls.
        return true;
    }
}
