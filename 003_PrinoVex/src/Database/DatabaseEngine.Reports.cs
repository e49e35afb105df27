using PrinoVex.Database.Models;

namespace PrinoVex.Database;

/// <summary>
/// What the attendance overview (XlsReports/OverviewAttendance) asks of the database.
/// </summary>
public partial class DatabaseEngine
{
    public Task<MemberCategories> GetMemberCategory(Guid rowGuid) => GetMemberCategoryAsync(rowGuid);

    /// <summary>The members of a category (ShooterDataModel.MemberCategorie holds its key), deleted ones left out.</summary>
    public Task<List<ShooterDataModel>> GetAllMembers(MemberCategories category) =>
        _database.Table<ShooterDataModel>().Where(i => i.MemberCategorie == category.ID && !i.IsDeleted).ToListAsync();

    /// <summary>The member's attendances from the given day on.</summary>
    public Task<int> GetAttendanceHistoryCount(Guid memberRowGuid, DateTime from) => AttendanceSameDayEntryCount(memberRowGuid, from);
}
