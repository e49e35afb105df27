using PrinoVex.Database.Models;
using SQLite;
using System.Net.Mail;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
	public async Task<List<UserActionModel>> GetActionsForSale(string id)
	{
		// Matches actions on ShootingInvitationID, which holds the sale ID; an unknown ID yields
		// an empty list.
		var actions = await _database.Table<UserActionModel>().Where(i => i.ShootingInvitationID == id).ToListAsync();
		return actions;
	}

	/// <summary>
	/// Syncronously load a List of <see cref="UserActionModel"/> that are tied to the specified Sales Order ID
	/// </summary>
	public List<UserActionModel> GetActionsForSaleSync(string id)
	{
		var actions = _database.Table<UserActionModel>().Where(i => i.ShootingInvitationID == id).ToList();
		return actions;
	}
}
