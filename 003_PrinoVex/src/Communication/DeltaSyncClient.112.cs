/*
 * Pulls each synced table from one remote server over HTTP and mirrors it into the local database,
 * then posts a row back to the server for every row received. StartSync first requires a 200 from
 * the version endpoint and a positive newer-record answer. It then walks a fixed sequence of
 * tables, fetching each list through the base-class GetAsync and, for most tables, looking each
 * row up locally by Id to choose between the model's Add…Sync and Update…Sync call before handing
 * a row to SyncServerAsync. All requests share the server IP and port set once in the constructor.
 * Progress goes to an optional callback, and any exception ends the run with false.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Syncfusion.Pdf.Parsing;
using static System.Collections.Specialized.BitVector32;
using PrinoVex.Database.Database;

namespace PrinoVex.Communication;

/// <summary>
/// Builds on SyncClient for the HTTP helpers GetAsync, CheckIsNewerRecord and SyncServerAsync. It
/// exposes a version check, a license check, the full table sync and a bulk attendance push. An
/// instance talks to a single server, fixed when it is constructed.
/// </summary>
internal class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Host passed as the first argument to every base helper call in this class. It is only
    /// assigned in the constructor, so reaching a different server needs a new instance.
    /// </summary>
    private string _serverIp;
    /// <summary>
    /// Port paired with _serverIp on each request; like the host, it is only assigned in the
    /// constructor.
    /// </summary>
    private int _serverPort;

    /// <summary>
    /// Hands the HttpClient to the base class and keeps the address for later calls. No request is
    /// made here, so an unreachable server only shows up once a check or a sync runs.
    /// </summary>
    public DeltaSyncClient(HttpClient http, string serverIp, int serverPort) : base(http)
    {
        _serverIp = serverIp;
        _serverPort = serverPort;
    }

    /// <summary>
    /// Returns true only when the version endpoint answers with status 200 exactly. A 204 counts as
    /// false, as do 404 or 500. Any thrown exception, such as a connection failure inside GetAsync,
    /// is swallowed into false, so callers cannot tell a refused request from a network error.
    /// </summary>
    public async Task<bool> CheckVersionAsync()
    {
        try
        {
            var response = await GetAsync(_serverIp, _serverPort, "api/sync/version");
            // The status is compared as a number, so 200 passes while 201 or 204 do not.
            // CheckLicenseAsync uses the wider IsSuccessStatusCode test instead.
            if ((int)response.StatusCode == 200)
                return true;
            else
                return false;
        }
        catch
        {
            // The bare catch takes every exception type and reports it as a failed check rather
            // than letting it reach the caller.
            return false;
        }
    }

    /// <summary>
    /// Asks the license endpoint and returns true for any 2xx status. The response body is read
    /// before the status is tested, so an error while reading it also lands in the catch and gives
    /// false. StartSync does not call this method; only CheckVersionAsync gates a sync.
    /// </summary>
    public async Task<bool> CheckLicenseAsync()
    {
        try
        {
            var response = await GetAsync(_serverIp, _serverPort, "api/sync/license");
            var json = await response.Content.ReadAsStringAsync();

            // IsSuccessStatusCode covers 200 to 299, so a 204 passes here although
            // CheckVersionAsync would reject the same status.
            if ((bool)response.IsSuccessStatusCode)
                return true;
            else
                return false;
        }
        catch
        {
            // Exceptions from the request and from reading the body both end here as false.
            return false;
        }
    }

    /// <summary>
    /// Runs a full pull-and-push sync and returns true only when every table completed. It stops
    /// with false before touching the database if the version check fails or the server reports no
    /// newer record. Tables are processed one after another in the order below. A failure midway
    /// returns false, but this method does nothing to undo rows already written by earlier tables
    /// or by earlier rows of the current one. onProgress, if given, receives a label and then a
    /// count per table, always with 0 and 0 as the integers.
    /// </summary>
    public async Task<bool> StartSync(Action<string, int, int>? onProgress = null)
    {
        try
        {
            // First gate: without a 200 from the version endpoint, no table is fetched and nothing
            // local changes.
            var retValue = await CheckVersionAsync();
            
            if (!retValue)
                return false;
            // Second gate. The answer carries both the IsNewerRecord flag that decides whether to
            // continue and the LastUpdate time used in the member loop, so it is kept for the
            // whole run.
            var isNewerRecord = await CheckIsNewerRecord(_serverIp, _serverPort, "api/sync/isnewerrecord");
            // When the server reports nothing newer, the method returns false even though nothing
            // failed, so false on its own does not mean an error.
            if (!isNewerRecord.IsNewerRecord)
                return false;
            // Each table announces itself twice: first a label, then, once the list has arrived,
            // its row count as text. A caller displaying these sees pairs such as " Leden %"
            // followed by "42".
            onProgress?.Invoke(" Leden %", 0, 0);
            // Members are the first table. If this list came back null, reading Count on the next
            // line would throw and end the run with false.
            var members = await GetAsync<List<MemberChangedDateResponse>>(_serverIp, _serverPort, "api/sync/members");
            onProgress?.Invoke($"{members.Count}", 0, 0);
            foreach (var member in members)
            {
                // The remote Id is converted to int for the local lookup and write. A value that
                // cannot be converted throws and aborts the whole sync through the outer catch.
                var member1 = Convert.ToInt32(member.Id);
                // Ophalen van van latere instanties op andere pc's
                Database.Models.Member? member2 = null;
                // The local row is read before the add or update below, so member3 still holds the
                // old local values when it is chosen as the row to send back.
                var member3 = await Member.GetByIdAsync(member1);
                // member2 is set only when the server's LastUpdate is strictly later than this
                // member's ChangedAt. With LastUpdate 10:00 and ChangedAt 09:30, 10:00 > 09:30, so
                // member2 becomes the pre-update local row. A ChangedAt of 10:00 or 10:30 leaves
                // member2 null. With no local row, member3 is null, so member2 stays null either
                // way.
                if (isNewerRecord.LastUpdate > member.ChangedAt.DateTime)
                    member2 = member3;
                // No local row means an insert that keeps the server's Id; otherwise the existing
                // row is updated, and both calls take the same arguments. Each string field goes
                // through ToString, so a null reference in any of them throws and ends the run
                // with false. A null Age is passed as 0.
                if (member3 == null)
                    await Database.Models.Member.AddMemberSync(member1, member.Email.ToString(), member.EMailParents.ToString(), member.Firstname.ToString(), member.Infix.ToString(), member.Lastname.ToString(), member.Assessment.ToString(),
                        member.Gender.ToString(), member.Nickname.ToString(), member.DateOfBirth, member.DateOfInscription, member.DateOfAssessment, member.DateOfGraduation, member.DateOfStopped, member.MemberCategoryId, member.MemberNumber.ToString(), member.Postalcode.ToString(),
                        member.Housenumber.ToString(), member.Street.ToString(), member.Phone.ToString(), member.PhoneParents.ToString(), member.UseMollie, member.AccessionFeePaid, member.SytarexLicenseNumber.ToString(), member.SytarexLicenseSpecleave, member.HomeClub, member.MedicalCheck,
                        member.ParentsNames.ToString(), member.Introducee.ToString(), member.DoesCertificateOfGoodBehaviourExist.ToString(), member.IsArchived, member.ContributionFrequency.ToString(), member.CanteenDebtorRate, member.ExperienceScore, member.Age ?? 0, member.ExperienceFactor, member.Contribution,
                        member.ContributionCalculationDate, member.LastAttendance, member.ChangedBy, member.ChangedAt.DateTime, member.WalletBalance, member.IsBlocked, member.BlockComment.ToString(), member.BackColor.ToString());
                else
                    await Database.Models.Member.UpdateMemberSync(member1, member.Email.ToString(), member.EMailParents.ToString(), member.Firstname.ToString(), member.Infix.ToString(), member.Lastname.ToString(), member.Assessment.ToString(),
                        member.Gender.ToString(), member.Nickname.ToString(), member.DateOfBirth, member.DateOfInscription, member.DateOfAssessment, member.DateOfGraduation, member.DateOfStopped, member.MemberCategoryId, member.MemberNumber.ToString(), member.Postalcode.ToString(),
                        member.Housenumber.ToString(), member.Street.ToString(), member.Phone.ToString(), member.PhoneParents.ToString(), member.UseMollie, member.AccessionFeePaid, member.SytarexLicenseNumber.ToString(), member.SytarexLicenseSpecleave, member.HomeClub, member.MedicalCheck,
                        member.ParentsNames.ToString(), member.Introducee.ToString(), member.DoesCertificateOfGoodBehaviourExist.ToString(), member.IsArchived, member.ContributionFrequency.ToString(), member.CanteenDebtorRate, member.ExperienceScore, member.Age ?? 0, member.ExperienceFactor, member.Contribution,
                        member.ContributionCalculationDate, member.LastAttendance, member.ChangedBy, member.ChangedAt.DateTime, member.WalletBalance, member.IsBlocked, member.BlockComment.ToString(), member.BackColor.ToString());
                // Unlike every other table, the row sent here is member2, not the received member.
                // That is either the old local row, when the server's LastUpdate is later, or
                // null, and the call is made in both cases.
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/member", member2);
            }
            // Attendances follow the usual pattern: fetch the list, look each row up by Id, add or
            // update it, then send the received row to the server.
            onProgress?.Invoke(" Attendance %", 0, 0);
            var attendances = await GetAsync<List<Database.Models.Attendance>>(_serverIp, _serverPort, "api/sync/attendances");
            onProgress?.Invoke($"{attendances.Count}", 0, 0);
            foreach (var attendance in attendances)
            {
                // The lookup uses the server Id as it is, without the int conversion the member
                // loop needs.
                var attendance1 = await Attendance.GetByIdAsync(attendance.Id);
                if (attendance1 == null)
                    await Database.Models.Attendance.AddAttendanceSync(attendance.Id, attendance.MemberId, attendance.TrainingSchemeId, attendance.Date, attendance.AttendanceStatusTypeId, attendance.Training, attendance.DrivingTraining, attendance.Exam,
                        attendance.WeaponId, attendance.AmmuAmountCartridges, attendance.AmmuAmountShot, attendance.AmmuPriceCartridges, attendance.AmmuPriceShot, attendance.AmmuSold, attendance.AmmuPaid, attendance.CanteenAmountItems,
                        attendance.CanteenPriceItems, attendance.CanteenSold, attendance.Changed, attendance.ChangedBy, attendance.ChangedAt, attendance.NrOfTargets);
                else
                    await Database.Models.Attendance.UpdateAttendanceSync(attendance.Id, attendance.MemberId, attendance.TrainingSchemeId, attendance.Date, attendance.AttendanceStatusTypeId, attendance.Training, attendance.DrivingTraining, attendance.Exam,
                        attendance.WeaponId, attendance.AmmuAmountCartridges, attendance.AmmuAmountShot, attendance.AmmuPriceCartridges, attendance.AmmuPriceShot, attendance.AmmuSold, attendance.AmmuPaid, attendance.CanteenAmountItems,
                        attendance.CanteenPriceItems, attendance.CanteenSold, attendance.Changed, attendance.ChangedBy, attendance.ChangedAt, attendance.NrOfTargets);
                    // The else branch ends with the update statement above, so this call sits
                    // outside the if/else. It runs for every attendance, whether the row was added
                    // or updated.
                    await SyncServerAsync(_serverIp, _serverPort, "api/sync/attendance", attendance);
            }
            
            onProgress?.Invoke(" Calibers %", 0, 0);
            // Calibers and every later table repeat the attendance pattern; only the model type,
            // the argument list and the endpoints change. Each row goes to its own per-row path,
            // which differs from the list path, as calibers versus caliber here.
            var calibers = await GetAsync<List<Database.Models.Caliber>>(_serverIp, _serverPort, "api/sync/calibers");
            onProgress?.Invoke($"{calibers.Count}", 0, 0);
            foreach (var caliber in calibers)
            {
                var caliber1 = await Caliber.GetByIdAsync(caliber.Id);
                if (caliber1 == null)
                    await Database.Models.Caliber.AddCaliberSync(caliber.Id, caliber.Name, caliber.CaliberTypeId, caliber.IsArchived,
                        caliber.IsNewAmmo, caliber.Changed, caliber.ChangedBy, caliber.ChangedAt, caliber.CaliberPriceSingle, caliber.CaliberPriceCart);
                else
                    await Database.Models.Caliber.UpdateCaliberSync(caliber.Id, caliber.Name, caliber.CaliberTypeId, caliber.IsArchived,
                        caliber.IsNewAmmo, caliber.Changed, caliber.ChangedBy, caliber.ChangedAt, caliber.CaliberPriceSingle, caliber.CaliberPriceCart);
                // The received caliber is what gets sent back, not the local copy read for the
                // lookup.
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/caliber", caliber);
            }

            onProgress?.Invoke(" Caliber Types %", 0, 0);
            // Caliber types are processed after calibers, so a caliber is stored before the type
            // list it points to through CaliberTypeId is refreshed in this run.
            var calibertypes = await GetAsync<List<CaliberTypes>>(_serverIp, _serverPort, "api/sync/calibertypes");
            onProgress?.Invoke($"{calibertypes.Count}", 0, 0);
            foreach (var calibertype in calibertypes)
            {
                var calibertype1 = await CaliberTypes.GetByIdAsync(calibertype.Id);
                if (calibertype1 == null)
                    await Database.Models.CaliberTypes.AddCaliberTypeSync(calibertype.Id, calibertype.Name, calibertype.Changed, calibertype.ChangedBy, calibertype.ChangedAt);
                else
                    await Database.Models.CaliberTypes.UpdateCaliberTypeSync(calibertype.Id, calibertype.Name, calibertype.Changed, calibertype.ChangedBy, calibertype.ChangedAt);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/calibertype", calibertype);
            }

            onProgress?.Invoke(" Ammunition categories %", 0, 0);
            // Ammunition categories are processed before the ammunition rows that carry an
            // AmmunitionCategoryId.
            var ammunitioncategories = await GetAsync<List<AmmunitionCategories>>(_serverIp, _serverPort, "api/sync/ammunitioncategories");
            onProgress?.Invoke($"{ammunitioncategories.Count}", 0, 0);
            foreach (var ammunitioncategorie in ammunitioncategories)
            {
                var ammunitioncategorie1 = await AmmunitionCategories.GetByIdAsync(ammunitioncategorie.Id);
                if (ammunitioncategorie1 == null)
                    await Database.Models.AmmunitionCategories.AddAmmunitionCategorySync(ammunitioncategorie.Id, ammunitioncategorie.Name,
                        ammunitioncategorie.PriceSingle, ammunitioncategorie.PriceCart, ammunitioncategorie.Changed, ammunitioncategorie.ChangedBy, ammunitioncategorie.ChangedAt);
                else
                    await Database.Models.AmmunitionCategories.UpdateAmmunitionCategorySync(ammunitioncategorie.Id, ammunitioncategorie.Name,
                        ammunitioncategorie.PriceSingle, ammunitioncategorie.PriceCart, ammunitioncategorie.Changed, ammunitioncategorie.ChangedBy, ammunitioncategorie.ChangedAt);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/ammunitioncategorie", ammunitioncategorie);
            }

            onProgress?.Invoke(" Ammunition %", 0, 0);
            // Ammunition rows pass MemberId as well, and members were written at the start of the
            // run.
            var ammunitions = await GetAsync<List<Ammunition>>(_serverIp, _serverPort, "api/sync/ammunitions");
            onProgress?.Invoke($"{ammunitions.Count}", 0, 0);
            foreach (var ammunition in ammunitions)
            {
                var ammunition1 = await Ammunition.GetByIdAsync(ammunition.Id);
                if (ammunition1 == null)
                    await Database.Models.Ammunition.AddAmmunitionSync(ammunition.Id, ammunition.Name, ammunition.AmmunitionCategoryId, ammunition.MemberId, ammunition.Amount, ammunition.Price,
                        ammunition.Sales, ammunition.Changed, ammunition.ChangedBy, ammunition.ChangedAt);
                else
                    await Database.Models.Ammunition.UpdateAmmunitionSync(ammunition.Id, ammunition.Name, ammunition.AmmunitionCategoryId, ammunition.MemberId, ammunition.Amount, ammunition.Price,
                        ammunition.Sales, ammunition.Changed, ammunition.ChangedBy, ammunition.ChangedAt);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/ammunition", ammunition);
            }

            onProgress?.Invoke(" WalletHistories %", 0, 0);
            // Wallet history rows skip the existence check. Every received row goes straight to
            // AddWalletTransactionHistorySync with its server Id, so how an Id that already exists
            // locally is handled rests on that method.
            var walletTransactionHistories = await GetAsync<List<WalletTransactionHistory>>(_serverIp, _serverPort, "api/sync/wallettransactionhistories");
            onProgress?.Invoke($"{walletTransactionHistories.Count}", 0, 0);
            foreach (var walletTransactionHistory in walletTransactionHistories)
            {
                await Database.Models.WalletTransactionHistory.AddWalletTransactionHistorySync(walletTransactionHistory.Id, walletTransactionHistory.MemberId, walletTransactionHistory.DateTime,
                    walletTransactionHistory.Amount, walletTransactionHistory.Description, walletTransactionHistory.State, walletTransactionHistory.InvoiceNumber, walletTransactionHistory.ExternalTransactionId,
                    walletTransactionHistory.Changed, walletTransactionHistory.ChangedBy, walletTransactionHistory.ChangedAt);
                // The row is sent back after the local add, as in the tables that do check for an
                // existing row.
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/wallettransactionhistorie", walletTransactionHistory);
            }

            onProgress?.Invoke(" SalesDataHistorys %", 0, 0);
            var salesDataHistorys = await GetAsync<List<SalesDataHistory>>(_serverIp, _serverPort, "api/sync/salesdatahistories");
            onProgress?.Invoke($"{salesDataHistorys.Count}", 0, 0);
            foreach (var salesDataHistory in salesDataHistorys)
            {
                // The branch depends on whether the row already exists locally.
                var salesDataHistory1 = await Database.Models.SalesDataHistory.GetByIdAsync(salesDataHistory.Id);
                // Both branches pass Price.Value rather than Price. If Price holds no value, this
                // throws and the run ends with false, leaving earlier rows written.
                if (salesDataHistory1 == null)
                    await Database.Models.SalesDataHistory.AddSalesDataHistorySync(salesDataHistory.Id, salesDataHistory.MemberId, salesDataHistory.InvoiceNumber, salesDataHistory.Date,
                        salesDataHistory.Description, salesDataHistory.Quantity, salesDataHistory.Price.Value, salesDataHistory.Changed, salesDataHistory.ChangedBy, salesDataHistory.ChangedAt);
                else
                    await Database.Models.SalesDataHistory.UpdateSalesDataHistorySync(salesDataHistory.Id, salesDataHistory.MemberId, salesDataHistory.InvoiceNumber, salesDataHistory.Date,
                        salesDataHistory.Description, salesDataHistory.Quantity, salesDataHistory.Price.Value, salesDataHistory.Changed, salesDataHistory.ChangedBy, salesDataHistory.ChangedAt);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/salesdatahistorie", salesDataHistory);
            }

            onProgress?.Invoke(" Attendancehistories %", 0, 0);
            // Attendance history passes the same columns as the attendance calls plus
            // InvoiceNumber, and is synced the same way.
            var attendancehistories = await GetAsync<List<AttendanceHistory>>(_serverIp, _serverPort, "api/sync/attendancehistories");
            onProgress?.Invoke($"{attendancehistories.Count}", 0, 0);
            foreach (var attendancehistory in attendancehistories)
            {
                var attendancehistory1 = await AttendanceHistory.GetByIdAsync(attendancehistory.Id);
                if (attendancehistory1 == null)
                    await Database.Models.AttendanceHistory.AddAttendanceHistorySync(attendancehistory.Id, attendancehistory.InvoiceNumber, attendancehistory.MemberId, attendancehistory.TrainingSchemeId,
                        attendancehistory.Date, attendancehistory.AttendanceStatusTypeId, attendancehistory.Training, attendancehistory.DrivingTraining, attendancehistory.Exam, attendancehistory.WeaponId,
                        attendancehistory.AmmuAmountCartridges, attendancehistory.AmmuAmountShot, attendancehistory.AmmuPriceCartridges, attendancehistory.AmmuPriceShot, attendancehistory.AmmuSold, attendancehistory.AmmuPaid,
                        attendancehistory.CanteenAmountItems, attendancehistory.CanteenPriceItems, attendancehistory.CanteenSold, attendancehistory.Changed, attendancehistory.ChangedBy, attendancehistory.ChangedAt,
                        attendancehistory.NrOfTargets);
                else
                    await Database.Models.AttendanceHistory.UpdateAttendanceHistorySync(attendancehistory.Id, attendancehistory.InvoiceNumber, attendancehistory.MemberId, attendancehistory.TrainingSchemeId,
                        attendancehistory.Date, attendancehistory.AttendanceStatusTypeId, attendancehistory.Training, attendancehistory.DrivingTraining, attendancehistory.Exam, attendancehistory.WeaponId,
                        attendancehistory.AmmuAmountCartridges, attendancehistory.AmmuAmountShot, attendancehistory.AmmuPriceCartridges, attendancehistory.AmmuPriceShot, attendancehistory.AmmuSold, attendancehistory.AmmuPaid,
                        attendancehistory.CanteenAmountItems, attendancehistory.CanteenPriceItems, attendancehistory.CanteenSold, attendancehistory.Changed, attendancehistory.ChangedBy, attendancehistory.ChangedAt,
                        attendancehistory.NrOfTargets);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/attendancehistorie", attendancehistory);
            }

            onProgress?.Invoke(" Attendancestatustypes %", 0, 0);
            // Status types are processed after the attendances and attendance histories that refer
            // to them through AttendanceStatusTypeId.
            var attendancestatustypes = await GetAsync<List<AttendanceStatusType>>(_serverIp, _serverPort, "api/sync/attendancestatustypes");
            onProgress?.Invoke($"{attendancestatustypes.Count}", 0, 0);
            foreach (var attendancestatustype in attendancestatustypes)
            {
                var attendancestatustype1 = await AttendanceStatusType.GetByIdAsync(attendancestatustype.Id);
                if (attendancestatustype1 == null)
                    await Database.Models.AttendanceStatusType.AddAttendanceStatusTypeSync(attendancestatustype.Id, attendancestatustype.Name, attendancestatustype.IsArchived, attendancestatustype.Changed, attendancestatustype.ChangedBy, attendancestatustype.ChangedAt);
                else
                    await Database.Models.AttendanceStatusType.UpdateAttendanceStatusTypeSync(attendancestatustype.Id, attendancestatustype.Name, attendancestatustype.IsArchived, attendancestatustype.Changed, attendancestatustype.ChangedBy, attendancestatustype.ChangedAt);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/attendancestatustype", attendancestatustype);
            }

            onProgress?.Invoke(" Membercategories %", 0, 0);
            // Member categories come late in the run, after the members that carry a
            // MemberCategoryId.
            var membercategories = await GetAsync<List<MemberCategories>>(_serverIp, _serverPort, "api/sync/membercategories");
            onProgress?.Invoke($"{membercategories.Count}", 0, 0);
            foreach (var membercategorie in membercategories)
            {
                var membercategorie1 = await MemberCategories.GetByIdAsync(membercategorie.Id);
                if (membercategorie1 == null)
                    await Database.Models.MemberCategories.AddMemberCategorySync(membercategorie.Id, membercategorie.Name, membercategorie.IsArchived, membercategorie.Changed, membercategorie.ChangedBy, membercategorie.ChangedAt);
                else
                    await Database.Models.MemberCategories.UpdateMemberCategorySync(membercategorie.Id, membercategorie.Name, membercategorie.IsArchived, membercategorie.Changed, membercategorie.ChangedBy, membercategorie.ChangedAt);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/membercategorie", membercategorie);
            }

            onProgress?.Invoke(" Targets %", 0, 0);
            // Targets point to members and attendances through MemberId and AttendanceId, and both
            // of those tables are already processed by this point.
            var targets = await GetAsync<List<Target>>(_serverIp, _serverPort, "api/sync/targets");
            onProgress?.Invoke($"{targets.Count}", 0, 0);
            foreach (var target in targets)
            {
                var target1 = await Target.GetByIdAsync(target.Id);
                if (target1 == null)
                    await Database.Models.Target.AddTargetSync(target.Id, target.MemberId, target.SessionDate, target.BrivevioRing, target.BrivevioNumberFreeScore, target.BrivevioPriceFree, target.BrivevioClass, target.BrivevioPriceClass,
                        target.BrivevioMatch, target.BrivevioMatchPrice, target.BoschNumber, target.BoschAttendanceDate, target.BrivevioInvoiceId, target.BoschInvoiceId, target.BrivevioCost, target.BoschCost,
                        target.AttendanceId, target.Changed, target.ChangedBy, target.ChangedAt);
                else
                    await Database.Models.Target.UpdateTargetSync(target.Id, target.MemberId, target.SessionDate, target.BrivevioRing, target.BrivevioNumberFreeScore, target.BrivevioPriceFree, target.BrivevioClass, target.BrivevioPriceClass,
                        target.BrivevioMatch, target.BrivevioMatchPrice, target.BoschNumber, target.BoschAttendanceDate, target.BrivevioInvoiceId, target.BoschInvoiceId, target.BrivevioCost, target.BoschCost,
                        target.AttendanceId, target.Changed, target.ChangedBy, target.ChangedAt);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/target", target);
            }

            onProgress?.Invoke(" UserRoles %", 0, 0);
            // On UserRoles the methods are named AddUserSync and UpdateUserSync. They take only
            // Id, Name and the three change fields.
            var userroles = await GetAsync<List<UserRoles>>(_serverIp, _serverPort, "api/sync/userroles");
            onProgress?.Invoke($"{userroles.Count}", 0, 0);
            foreach (var userrole in userroles)
            {
                var userrole1 = await Database.Models.UserRoles.GetByIdAsync(userrole.Id);
                if (userrole1 == null)
                    await Database.Models.UserRoles.AddUserSync(userrole.Id, userrole.Name, userrole.Changed, userrole.ChangedBy, userrole.ChangedAt);
                else
                    await Database.Models.UserRoles.UpdateUserSync(userrole.Id, userrole.Name, userrole.Changed, userrole.ChangedBy, userrole.ChangedAt);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/userrole", userrole);
            }

            onProgress?.Invoke(" Weaponcategories %", 0, 0);
            var weaponcategories = await GetAsync<List<WeaponCategory>>(_serverIp, _serverPort, "api/sync/weaponcategories");
            onProgress?.Invoke($"{weaponcategories.Count}", 0, 0);
            foreach (var weaponcategorie in weaponcategories)
            {
                var weaponcategorie1 = await WeaponCategory.GetByIdAsync(weaponcategorie.Id);
                if (weaponcategorie1 == null)
                    await Database.Models.WeaponCategory.AddWeaponCategorySync(weaponcategorie.Id, weaponcategorie.Name, weaponcategorie.MaxNumbers, weaponcategorie.KeyPrice,
                        weaponcategorie.CostCategories, weaponcategorie.InSytarex, weaponcategorie.TrainingZil, weaponcategorie.DrivingTrainingZil,
                        weaponcategorie.ExamZil, weaponcategorie.IsArchived, weaponcategorie.Changed, weaponcategorie.ChangedBy, weaponcategorie.ChangedAt);
                else
                    await Database.Models.WeaponCategory.UpdateWeaponCategorySync(weaponcategorie.Id, weaponcategorie.Name, weaponcategorie.MaxNumbers, weaponcategorie.KeyPrice,
                        weaponcategorie.CostCategories, weaponcategorie.InSytarex, weaponcategorie.TrainingZil, weaponcategorie.DrivingTrainingZil,
                        weaponcategorie.ExamZil, weaponcategorie.IsArchived, weaponcategorie.Changed, weaponcategorie.ChangedBy, weaponcategorie.ChangedAt);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/weaponcategory", weaponcategorie);
            }

            onProgress?.Invoke(" Weaponstypes %", 0, 0);
            // Weapon categories and weapon types are both written before the weapons that point to
            // them through WeaponCategoryId and WeaponTypeId.
            var weaponstypes = await GetAsync<List<WeaponTypes>>(_serverIp, _serverPort, "api/sync/weapontypes");
            onProgress?.Invoke($"{weaponstypes.Count}", 0, 0);
            foreach (var weapontype in weaponstypes)
            {
                var weapontype1 = await Database.Models.WeaponTypes.GetByIdAsync(weapontype.Id);
                if (weapontype1 == null)
                    await Database.Models.WeaponTypes.AddWeaponTypeSync(weapontype.Id, weapontype.Name, weapontype.IsArchived, weapontype.Changed, weapontype.ChangedBy, weapontype.ChangedAt);
                else
                    await Database.Models.WeaponTypes.UpdateWeaponTypeSync(weapontype.Id, weapontype.Name, weapontype.IsArchived, weapontype.Changed, weapontype.ChangedBy, weapontype.ChangedAt);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/weapontype", weapontype);
            }

            onProgress?.Invoke(" Usertagtypes %", 0, 0);
            var usertagtypes = await GetAsync<List<UserTagTypes>>(_serverIp, _serverPort, "api/sync/usertagtypes");
            onProgress?.Invoke($"{usertagtypes.Count}", 0, 0);
            foreach (var usertagtype in usertagtypes)
            {
                var usertagtype1 = await Database.Models.UserTagTypes.GetByIdAsync(usertagtype.Id);
                if (usertagtype1 == null)
                    await Database.Models.UserTagTypes.AddUserTagTypeSync(usertagtype.Id, usertagtype.Name, usertagtype.Changed, usertagtype.ChangedBy, usertagtype.ChangedAt);
                else
                    await Database.Models.UserTagTypes.UpdateUserTagTypeSync(usertagtype.Id, usertagtype.Name, usertagtype.Changed, usertagtype.ChangedBy, usertagtype.ChangedAt);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/usertagtype", usertagtype);
            }

            onProgress?.Invoke(" Usertags %", 0, 0);
            // Tag types are processed just before tags, which refer to them through UserTagTypeId.
            var usertags = await GetAsync<List<UserTags>>(_serverIp, _serverPort, "api/sync/usertags");
            onProgress?.Invoke($"{usertags.Count}", 0, 0);
            foreach (var usertag in usertags)
            {
                var usertag1 = await UserTags.GetByIdAsync(usertag.Id);
                if (usertag1 == null)
                    await Database.Models.UserTags.AddUserTagSync(usertag.Id, usertag.UserTagTypeId, usertag.TemporaryDescription, usertag.ValidThroughDate, usertag.Changed, usertag.ChangedBy, usertag.ChangedAt);
                else
                    await Database.Models.UserTags.UpdateUserTagSync(usertag.Id, usertag.UserTagTypeId, usertag.TemporaryDescription, usertag.ValidThroughDate, usertag.Changed, usertag.ChangedBy, usertag.ChangedAt);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/usertag", usertag);
            }

            onProgress?.Invoke(" Weapons %", 0, 0);
            // Weapons differ from the other tables because the add and update calls return a
            // result whose Successful flag is checked.
            var weapons = await GetAsync<List<Weapons>>(_serverIp, _serverPort, "api/sync/weapons");
            onProgress?.Invoke($"{weapons.Count}", 0, 0);
            foreach (var weapon in weapons)
            {
                var weapon1 = await Weapons.GetByIdAsync(weapon.Id);
                if (weapon1 == null)
                {
                    var returnValue = await Database.Models.Weapons.AddWeaponSync(weapon.Id, weapon.Name, weapon.WeaponTypeId, weapon.WeaponCategoryId, weapon.LicenseNumber,
                        weapon.SerialNumber, weapon.Storage, weapon.Import, weapon.Export, weapon.IsArchived, weapon.Changed, weapon.ChangedBy, weapon.ChangedAt);
                    // When the local write reports failure, SyncToTest is awaited on the result's
                    // WeaponToSave. Either way the row is still sent to the server below and the
                    // loop moves on.
                    if (returnValue.Successful == false)
                        await returnValue.WeaponToSave.SyncToTest();
                }
                else
                {
                    var returnValue = await Database.Models.Weapons.UpdateWeaponSync(weapon.Id, weapon.Name, weapon.WeaponTypeId, weapon.WeaponCategoryId, weapon.LicenseNumber,
                        weapon.SerialNumber, weapon.Storage, weapon.Import, weapon.Export, weapon.IsArchived, weapon.Changed, weapon.ChangedBy, weapon.ChangedAt);
                    // The same fallback applies on the update path.
                    if (returnValue.Successful == false)
                        await returnValue.WeaponToSave.SyncToTest(); 
                }
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/weapon", weapon);
            }


            // Canteen items have no lookup and no change fields.
            onProgress?.Invoke(" Canteenitems %", 0, 0);
            var canteenitems = await GetAsync<List<CanteenItems>>(_serverIp, _serverPort, "api/sync/canteenitems");
            onProgress?.Invoke($"{canteenitems.Count}", 0, 0);
            foreach (var canteenitem in canteenitems)
            {
                // Each row goes to AddItemSync with Id, Name, Stock, Price and IsArchived only, so
                // the handling of an Id already present locally sits inside that method.
                await Database.Models.CanteenItems.AddItemSync(canteenitem.Id, canteenitem.Name, canteenitem.Stock, canteenitem.Price, canteenitem.IsArchived);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/canteenitem", canteenitem);
            }

            onProgress?.Invoke(" WeaponsHandoutHistory %", 0, 0);
            // Handout history rows refer to weapons and members through WeaponId and MemberId, and
            // both tables are synced earlier in the run.
            var weaponshistories = await GetAsync<List<WeaponsHandoutHistory>>(_serverIp, _serverPort, "api/sync/weaponshistories");
            onProgress?.Invoke($"{weaponshistories.Count}", 0, 0);
            foreach (var weaponshistorie in weaponshistories)
            {
                var weaponshistorie1 = await WeaponsHandoutHistory.GetByIdAsync(weaponshistorie.Id);
                if (weaponshistorie1 == null)
                {
                    var returnValue = await Database.Models.WeaponsHandoutHistory.AddWeaponHistorySync(weaponshistorie.Id, weaponshistorie.WeaponId, weaponshistorie.MemberId, weaponshistorie.Date, weaponshistorie.Export, weaponshistorie.Changed, weaponshistorie.ChangedBy, weaponshistorie.ChangedAt);
                }
                else
                {
                    var returnValue = await Database.Models.WeaponsHandoutHistory.UpdateWeaponHistorySync(weaponshistorie.Id, weaponshistorie.WeaponId, weaponshistorie.MemberId, weaponshistorie.Date, weaponshistorie.Export, weaponshistorie.Changed, weaponshistorie.ChangedBy, weaponshistorie.ChangedAt);
                }
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/weaponshistorie", weaponshistorie);
            }

            onProgress?.Invoke(" IntroduceeRegister %", 0, 0);
            var introduceeregister = await GetAsync<List<IntroduceeRegister>>(_serverIp, _serverPort, "api/sync/introduceeregister");
            onProgress?.Invoke($"{introduceeregister.Count}", 0, 0);
            foreach (var introducee in introduceeregister)
            {
                var introducee1 = await IntroduceeRegister.GetByIdAsync(introducee.Id);
                // Introducee rows pass Changed and ChangedBy but no ChangedAt, unlike most tables
                // in this method.
                if (introducee1 == null)
                    await Database.Models.IntroduceeRegister.AddIntroduceeSync(introducee.Id, introducee.MemberId, introducee.AssessmentPassed, introducee.DrivingCarLicense, introducee.Score,
                        introducee.Changed, introducee.ChangedBy);
                else
                    await Database.Models.IntroduceeRegister.UpdateIntroduceeSync(introducee.Id, introducee.MemberId, introducee.AssessmentPassed, introducee.DrivingCarLicense, introducee.Score,
                        introducee.Changed, introducee.ChangedBy);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/introduceeregister", introducee);
            }

            onProgress?.Invoke(" SytarexTypes %", 0, 0);
            // The list and row paths for this table and the two after it use an icc prefix while
            // the models are the Sytarex types, so a search by model name will not find these
            // endpoints.
            var icctypes = await GetAsync<List<SytarexTypes>>(_serverIp, _serverPort, "api/sync/icctypes");
            onProgress?.Invoke($"{icctypes.Count}", 0, 0);
            foreach (var icctype in icctypes)
            {
                var icctype1 = await SytarexTypes.GetByIdAsync(icctype.Id);
                if (icctype1 == null)
                    await Database.Models.SytarexTypes.AddSytarexTypeSync(icctype.Id, icctype.SytarexCode, icctype.SytarexDescription, icctype.Changed, icctype.ChangedBy, icctype.ChangedAt);
                else
                    await Database.Models.SytarexTypes.UpdateSytarexTypeSync(icctype.Id, icctype.SytarexCode, icctype.SytarexDescription, icctype.Changed, icctype.ChangedBy, icctype.ChangedAt);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/icctype", icctype);
            }

            // Cards come after the card types, and results after the cards they belong to through
            // SytarexId.
            onProgress?.Invoke(" SytarexCards %", 0, 0);
            var icccards = await GetAsync<List<SytarexCards>>(_serverIp, _serverPort, "api/sync/icccards");
            onProgress?.Invoke($"{icccards.Count}", 0, 0);
            foreach (var icccard in icccards)
            {
                var icccard1 = await SytarexCards.GetByIdAsync(icccard.Id);
                if (icccard1 == null)
                    await Database.Models.SytarexCards.AddSytarexCardSync(icccard.Id, icccard.MemberId, icccard.SytarexTypeId, icccard.SytarexScoreNumber, icccard.SytarexScoreDate, icccard.TrainingSchemeId, icccard.InEffect, icccard.UseScore,
                        icccard.DropScore, icccard.Total, icccard.ChampionshipPoints, icccard.ConsiderationUsed, icccard.ConsiderationPrice, icccard.HighestResult, icccard.Disqualification, icccard.Extra, icccard.Secret, icccard.LetterSent,
                        icccard.Changed, icccard.ChangedBy, icccard.ChangedAt);
                else
                    await Database.Models.SytarexCards.UpdateSytarexCardSync(icccard.Id, icccard.MemberId, icccard.SytarexTypeId, icccard.SytarexScoreNumber, icccard.SytarexScoreDate, icccard.TrainingSchemeId, icccard.InEffect, icccard.UseScore,
                        icccard.DropScore, icccard.Total, icccard.ChampionshipPoints, icccard.ConsiderationUsed, icccard.ConsiderationPrice, icccard.HighestResult, icccard.Disqualification, icccard.Extra, icccard.Secret,
                        icccard.LetterSent, icccard.Changed, icccard.ChangedBy, icccard.ChangedAt);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/icccard", icccard);
            }

            onProgress?.Invoke(" SytarexResults %", 0, 0);
            var iccresults = await GetAsync<List<SytarexResults>>(_serverIp, _serverPort, "api/sync/iccresults");
            onProgress?.Invoke($"{iccresults.Count}", 0, 0);
            foreach (var iccresult in iccresults)
            {
                var iccresult1 = await SytarexResults.GetByIdAsync(iccresult.Id);
                if (iccresult1 == null)
                    await Database.Models.SytarexResults.AddSytarexResultSync(iccresult.Id, iccresult.SytarexId, iccresult.SytarexResultType, iccresult.Date, iccresult.Result, iccresult.Score, iccresult.Changed, iccresult.ChangedBy, iccresult.ChangedAt);
                else
                    await Database.Models.SytarexResults.UpdateSytarexResultSync(iccresult.Id, iccresult.SytarexId, iccresult.SytarexResultType, iccresult.Date, iccresult.Result, iccresult.Score, iccresult.Changed, iccresult.ChangedBy, iccresult.ChangedAt);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/iccresult", iccresult);
            }

            onProgress?.Invoke(" Settings %", 0, 0);
            // Settings pass NextClass, NextMatch and NextFrl per row and are synced like any other
            // looked-up table.
            var settings = await GetAsync<List<Setting>>(_serverIp, _serverPort, "api/sync/settings");
            onProgress?.Invoke($"{settings.Count}", 0, 0);
            foreach (var setting in settings)
            {
                var setting1 = await Setting.GetByIdAsync(setting.Id);
                if (setting1 == null)
                    await Database.Models.Setting.AddSettingSync(setting.Id, setting.NextClass, setting.NextMatch, setting.NextFrl, setting.Changed, setting.ChangedBy, setting.ChangedAt);
                else
                    await Database.Models.Setting.UpdateSettingSync(setting.Id, setting.NextClass, setting.NextMatch, setting.NextFrl, setting.Changed, setting.ChangedBy, setting.ChangedAt);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/setting", setting);
            }

            onProgress?.Invoke(" UserSettings %", 0, 0);
            // User settings are the last table. A failure here still returns false even though
            // every earlier table has already been written.
            var usersettings = await GetAsync<List<UserSettings>>(_serverIp, _serverPort, "api/sync/usersettings");
            onProgress?.Invoke($"{usersettings.Count}", 0, 0);
            foreach (var usersetting in usersettings)
            {
                var usersetting1 = await UserSettings.GetByIdAsync(usersetting.Id);
                if (usersetting1 == null)
                    await Database.Models.UserSettings.AddUserSettingSync(usersetting.Id, usersetting.UserSetting, usersetting.SettingContent, usersetting.Changed, usersetting.ChangedBy, usersetting.ChangedAt);
                else
                    await Database.Models.UserSettings.UpdateUserSettingSync(usersetting.Id, usersetting.UserSetting, usersetting.SettingContent, usersetting.Changed, usersetting.ChangedBy, usersetting.ChangedAt);
                await SyncServerAsync(_serverIp, _serverPort, "api/sync/usersetting", usersetting);
            }

            // "Klaar" is the only label not followed by a count.
            onProgress?.Invoke("Klaar", 0, 0);
            // The caller's await finishes two seconds after the final progress message, and only
            // then receives true.
            await Task.Delay(2000);;
            return true;
        }
        catch (Exception ex)
        {
            // The message is only stored in a local; the exception is neither rethrown nor passed
            // on. Callers see false with no detail and cannot tell which table or row failed.
            var msg = ex.Message;
            return false;
        }
    }


    /// <summary>
    /// Sends a whole list of attendances in one call to the path StartSync reads the attendance
    /// list from. Nothing is written locally. There is no try/catch, so errors from SyncServerAsync
    /// reach the caller instead of turning into false as in the other methods.
    /// </summary>
    public async Task PushAttendancesAsync(List<Database.Models.Attendance> attendances)
        => await SyncServerAsync(_serverIp, _serverPort, "api/sync/attendances", attendances);


}
