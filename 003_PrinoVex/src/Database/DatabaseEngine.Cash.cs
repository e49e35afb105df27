/*
 * Computes a starting cash amount for the system member: one marker-named sales record's total as
 * base, plus every other system record's total; any exception is logged and yields 0.
 */
using PrinoVex.Database.Models;
using PrinoVex.Services;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database
{
	public partial class DatabaseEngine
	{
		private async Task<double> OnGetFastStartingAmoundAsync()
		{
			try
			{
				List<SalesData> lstStartind = await _database.Table<SalesData>().Where(i => i.MemberRowGuid == _SystemRowGuid && i.LineItemName == "!!Kas correctie!!").ToListAsync();
				// Only the first marker record counts; extra ones are dropped here and excluded by
				// the next query.
				SalesData rsltBackUp = lstStartind.Count > 0 ? lstStartind.FirstOrDefault() ??  new() : new();
				double rslt = rsltBackUp.TotalPrice ;

				var records = _database.Table<SalesData>().Where(i => i.MemberRowGuid == _SystemRowGuid && i.LineItemName != "!!Kas correctie!!");

				foreach (var record in await records.ToListAsync())
				{
					rslt += record.TotalPrice;
				}
				return rslt;
			}
			catch (Exception Ex)
			{
				_Log.LogError(Ex, "");
			}

			return 0;
		}
	}
}
