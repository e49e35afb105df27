/*
 * Looks up shooter rows by member number, row Guid or name words. The ID and Guid lookups keep the
 * matching row with the newest LastChangeDate, so duplicates resolve to the latest edit, and they
 * don't skip deleted rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using SQLite;
using System;
namespace PrinoVex.Database
{
	public partial class DatabaseEngine : IDisposable
	{
		#region New WinMD

		public async Task<ShooterDataModel?> GetSchutterByID(int memberID)
		{
			// Returns null when no row matches, whereas the next two return an empty new model.
			return ((await _database.Table<ShooterDataModel>().Where(p => p.Lid_NR == memberID).OrderByDescending(x => x.LastChangeDate).ToListAsync()).FirstOrDefault()) ?? null!;
		}

		public async Task<ShooterDataModel> GetSuperVisorSync(int memberID)
		{
			return ((await _database.Table<ShooterDataModel>().Where(p => p.Lid_NR == memberID).OrderByDescending(x => x.LastChangeDate).ToListAsync()).FirstOrDefault()) ?? new ShooterDataModel();
		}

		public async Task<ShooterDataModel> GetSchutterByGuID(Guid rowGuid)
		{
			return ((await _database.Table<ShooterDataModel>().Where(p => p.RowGuid == rowGuid).OrderByDescending(x => x.LastChangeDate).ToListAsync()).FirstOrDefault()) ?? new ShooterDataModel();
		}

		public async Task<List<ShooterDataModel>> GetSchuttersBySearchCriteria(string searchCriteria)
		{
			if (string.IsNullOrWhiteSpace(searchCriteria))
				return new List<ShooterDataModel>();

			var search = searchCriteria.Split(' ');
			var firstWord = search[0];
	
			// Only the first word and the deleted flag go to the query; a leading space makes the
			// first word empty, which matches every undeleted name.
			var shooters = (await _database.Table<ShooterDataModel>().Where(
				p => p.Naam.ToLower().Contains(firstWord.ToLower()) && !p.IsDeleted).OrderBy(x=>x.Naam).ToListAsync());

			for(int i=1;i< search.Length;i++)
			{
				var word = search[i];
				// Doubled spaces make Split return empty entries, which are skipped here.
				if (string.IsNullOrWhiteSpace(word))
					continue;
				// Each further word narrows the list, so a name must contain every word, in any
				// order and case.
				var addShooters = shooters.Where(p => p.Naam.ToLower().Contains(word.ToLower())).ToList();
				shooters = addShooters;
			}

			return shooters;
		}

		#endregion
	}
}
