using System.Diagnostics.CodeAnalysis;
using PrinoVex.Database.Models; 
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database;

[SuppressMessage("ReSharper", "CommentTypo")]
public partial class DatabaseEngine
{
	/// <summary>
	/// Gets the first UserTagTypes record that matches the specified RowGuid.
	/// </summary>
	/// <param name="rowGuid">The GUID to search for.</param>
	/// <returns>The first UserTagTypes record matching the GUID, or a new instance if none is found.</returns>
	public async Task<UserTagTypes> GetUserTagTypesByGuidAsync(Guid rowGuid)
	{
		// The whole match set is loaded rather than taking the first row, so that duplicates can
		// be counted and reported.
		var results = await _database.Table<UserTagTypes>()
			.Where(j => j.RowGuid == rowGuid)
			.ToListAsync();

		if (results.Count > 1 && _Log.IsEnabled(LogLevel.Information))
			_Log.LogInformation("Duplicate GUID's detected in UserTagTypes database.");

		// A missing GUID yields a default instance, never null; callers cannot tell "not found"
		// from an empty record.
		return results.FirstOrDefault() ?? new UserTagTypes();
	}
}
