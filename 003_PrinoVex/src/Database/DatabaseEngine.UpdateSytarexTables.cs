/*
 * Loads every Sytarex type and result row and walks them, makes sure the Target table exists, then
 * reads all Targets only when both flags are set.
 */
using System;
using System.Threading.Tasks;
using SQLite;
using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
	public partial class DatabaseEngine : IDisposable
	{
		private async Task UpdateSytarexTablesAsync(bool updateTargets, bool approved)
		{
			using var SytarexTypesEnumerator = (await _database.Table<SytarexTypes>().ToListAsync()).GetEnumerator();
			while (SytarexTypesEnumerator.MoveNext())
			{
				var SytarexTypes = SytarexTypesEnumerator.Current;
			}

			var results = await _database.Table<SytarexResults>().ToListAsync();

			using (var SytarexResultsEnumerator = results.GetEnumerator())
			{
				while (SytarexResultsEnumerator.MoveNext())
				{
					var SytarexResults = SytarexResultsEnumerator.Current;
				}
			}

			// Runs before the Target query so the table is there; sqlite-net creates a missing
			// table or adds new columns.
			await _database.CreateTableAsync<Target>(CreateFlags.None);

			// Both flags must be true.
			if (updateTargets & approved)
			{
				using var TargetsEnumerator = (await _database.Table<Target>().ToListAsync()).GetEnumerator();
				while (TargetsEnumerator.MoveNext())
				{
					var Target = TargetsEnumerator.Current;
				}
			}
		}
	}
}
