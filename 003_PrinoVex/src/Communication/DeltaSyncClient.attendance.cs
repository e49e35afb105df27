/*
 * Copies attendance and attendance-history rows that changed after _lastFastSync into the main
 * database. Rows are read through the connection's plain query calls, and each row's stored copy
 * is read with QueryMainDatabaseAsync. Both methods work the same way: a row is written with
 * InsertOrReplaceAsync only when the main database has no row with that RowGuid or its
 * ChangedStamp is older. _lastFastSync must be set before either method runs.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Communication;
using PrinoVex.Database.Models;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    private async Task FetchAttendances()
    {
        // A null _lastFastSync throws here, before any query runs.
        ArgumentNullException.ThrowIfNull(_lastFastSync, nameof(_lastFastSync));

        // The strict greater-than leaves out rows stamped exactly at _lastFastSync.
        var attendances = await _dbConnection.QueryAsync<Attendance>("SELECT RowGuid, ChangedStamp, MemberId, ArrivalDate, ActivityDate, RegistrationDate, ArrivalTime, DepartureTime, DepartTransport, DepartBy, DepartAssumingResponsibility, PermissionGeneralByMemberId, PermissionGeneral, PermissionGeneralExpiration, LeaveRequest, LeaveRequestStart, LeaveRequestEnd, LeaveRequestReason, LeaveRequestTransport, Rating, RatingScore, Comment, CreditFunctionary, ActiveWorkingGroupOrFeedbackGroup, AttendanceRulesType, AttendanceRules, ApprovalStatus, ChangedEarly, ChangedEarlyComment, ActivityFeedbackGroundPositions, AccommodationComment, DrinkingWater, PaymentPreferences, AllowancePaid, Balance, CompensationHours, ConsumptiesPaid, Declaration, FoodOptions, Haircut, LeaveReason, MissingReason, NoFoodOptionsWereReceived, PaymentCancelled, PaymentCurrency, PaymentDate, PaymentDateLast, PaymentMethod, PaymentReason, PaymentReceiverCity, PaymentReceiverStreet, PaymentReceiverId, PaymentReceiverIsCompany, PaymentReceiverName, PaymentReceiverNumber, PaymentReceiverHouseNumberAddition, PaymentReceiverPostalCode, PaymentReceiverCountry, PaymentReceiverBankAccountType, PaymentReceiverBankAccountNumber, PaymentReceiverBankAccountBic, PaymentReceiverBankAccountName, PaymentValue, UserRemovedPayment, ReceivedFood, RefreshmentsPaid, TariffType, TimeLineActive, TimeLineStatuses, WorkingGroupComment FROM Attendances WHERE ChangedStamp > ?", _lastFastSync);

        foreach (var attendance in attendances)
        {
            // Rows with an empty RowGuid cannot be matched to a main-database row, so they are
            // skipped.
            if (attendance.RowGuid == Guid.Empty)
                continue;

            var latestRecord = await _dbConnection.QueryMainDatabaseAsync<Attendance>("SELECT RowGuid, ChangedStamp FROM Attendances WHERE RowGuid = ?", attendance.RowGuid);
            // With a stored stamp of 100, an incoming stamp of 150 replaces the row, and an
            // incoming stamp of 100 is skipped because the test is strict. A missing row gives
            // null from FirstOrDefault and is inserted.
            var isNewer = latestRecord.FirstOrDefault() is null || latestRecord.First().ChangedStamp < attendance.ChangedStamp;
            if (isNewer)
                await _dbConnection.InsertOrReplaceAsync(attendance, CommunicationDatabase.MAIN_DATABASE);
        }
    }

    private async Task FetchAttendanceHistories()
    {
        ArgumentNullException.ThrowIfNull(_lastFastSync, nameof(_lastFastSync));

        var attendanceHistories = await _dbConnection.QueryListAsync<AttendanceHistory>("SELECT RowGuid, ChangedStamp, AttendanceId, MemberId, ChangedByMemberId, Timestamp, ArrivalTime, DepartureTime, DepartTransport, DepartBy, DepartAssumingResponsibility, PermissionGeneralByMemberId, Rating, Comment FROM AttendancesHistory WHERE ChangedStamp > ?", _lastFastSync);

        foreach (var attendanceHistory in attendanceHistories)
        {
            // A null entry in the result list throws, and the remaining histories are not
            // processed.
            ArgumentNullException.ThrowIfNull(attendanceHistory);

            if (attendanceHistory.RowGuid == Guid.Empty)
                continue;

            // Only RowGuid and ChangedStamp are read here, since only the stamp is needed for the
            // newer check.
            var latestRecord = await _dbConnection.QueryMainDatabaseAsync<AttendanceHistory>("SELECT RowGuid, ChangedStamp FROM AttendancesHistory WHERE RowGuid = ?", attendanceHistory.RowGuid);
            var isNewer = latestRecord.FirstOrDefault() is null || latestRecord.First().ChangedStamp < attendanceHistory.ChangedStamp;
            if (isNewer)
                await _dbConnection.InsertOrReplaceAsync(attendanceHistory, CommunicationDatabase.MAIN_DATABASE);
        }
    }
}
