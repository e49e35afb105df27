using System.Diagnostics.CodeAnalysis;
using PrinoVex.Database.Models; 
using PrinoVex.Database.Options;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database;

[SuppressMessage("ReSharper", "CommentTypo")]
public partial class DatabaseEngine
{
	/// <summary>
	/// Gets all UserTags records assigned to a specific record, ordered by creation date descending.
	/// </summary>
	/// <param name="memberRowGuid">The member's GUID to filter by.</param>
	/// <param name="userTagsFilterOptions">Additional filter criteria applied to the query.</param>
	/// <returns>An enumerable of UserTags records for the specified record, ordered by creation date, or an empty
	/// enumerable if an error occurs.</returns>
	public async Task<IEnumerable<UserTags>> GetUserTagsByMemberGuidAsync(Guid memberRowGuid, UserTagsFilterOptions userTagsFilterOptions)
	{
		try
		{
			var query = _database.Table<UserTags>()
				.Where(u => u.MemberRowGuid == memberRowGuid);
			// Filters are added after the member condition, so they can only narrow this member's
			// tags.
			userTagsFilterOptions.ApplyFilter(ref query);

			var results = await query.ToListAsync();

			// Sorting happens in memory after the query, newest first; ties keep the database's
			// row order.
			return results
				.OrderByDescending(u => u.Created);
		}
		catch (Exception ex)
		{
			_Log.LogError(ex, "");
		}

		// Any query or filter failure is logged and turned into an empty result, indistinguishable
		// from "no tags".
		return [];
	}
}
