/*
 * Gathers email addresses of secretary shooters who aren't deleted.
 */
using PrinoVex.Database.Models;
using SQLite;
using System.Net.Mail;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
	public async Task<IEnumerable<string>> GetShooterSecretaryEmailMessageAddress()
	{
		var shooters        = await _database.Table<ShooterDataModel>().Where(i => i.Secretary && !i.IsDeleted).ToListAsync();
		// Blank addresses are dropped. This filter is deferred and runs on the loaded list when
		// the caller enumerates it.
		return shooters.Select(i => i.EmailAddress).Where(i => string.IsNullOrWhiteSpace(i) == false);
	}
}
