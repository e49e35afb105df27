using PrinoVex.Database.Models;
using PrinoVex.Database.Options;
using SQLite; 
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
	/// <summary>
	/// Retrieves a collection of user-specified tags from the database, applying optional filtering based on the
	/// provided filter options.
	/// </summary>
	/// <remarks>If no filtering is specified in the provided options, all user-specified tags are returned.
	/// The results are ordered by their display order.</remarks>
	/// <param name="userTagTypesFilterOptions">An object containing optional criteria used to filter the user-specified tags. If null, all user-specified
	/// tags are returned without filtering.</param>
	/// <returns>A list of UserTagTypes objects that match the specified filter options, or an empty list if an error
	/// occurs.</returns>
	public async Task<List<UserTagTypes>> GetUserTagTypesAsync(UserTagTypesFilterOptions userTagTypesFilterOptions)
	{
		try
		{
			var query = _database.Table<UserTagTypes>();
			// ApplyFilter takes the query by ref and may replace it; the ordering below must come
			// after so it applies to the filtered query.
			userTagTypesFilterOptions.ApplyFilter(ref query);
			
			// Ordering is done in SQL by DisplayOrder; rows with equal DisplayOrder have no
			// defined relative order.
			query = query.OrderBy(i => i.DisplayOrder);
			return await query.ToListAsync();
		}
		catch (Exception ex)
		{
			_Log.LogError(ex, "");
		}

		return [];
	}


	/// <summary>
	/// Retrieves user tags based on the specified filter options.
	/// </summary>
	/// <param name="userTagsFilterOptions">An object containing optional filter criteria, such as member GUID, type, subtype, or approval status.
	/// If null, all user tags are returned.</param>
	/// <returns>A list of user tags that match the specified filter criteria. Returns an
	/// empty list if no tags are found or if an error occurs.</returns>
	public async Task<List<UserTags>> GetUserTagsAsync(UserTagsFilterOptions userTagsFilterOptions)
	{
		try
		{
			var query = _database.Table<UserTags>();
			userTagsFilterOptions.ApplyFilter(ref query);
			// No ordering is applied here, so row order is whatever SQLite returns.
			return await query.ToListAsync();
		}
		catch (Exception ex)
		{
			_Log.LogError(ex, "");
		}

		// Errors are logged and an empty list is returned instead of propagating.
		return [];
	}
}
