using System.Security.Cryptography;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Settings;
using Microsoft.Maui.Controls.Shapes;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
	/// <summary>
	/// True when either the row guid or the member number is already stored.
	/// </summary>
	public async Task<bool> ShooterExists(ShooterDataModel shooterDataModel)
	{
		// Look for an existing shooter with the same row guid
		var shooter = await this._database.Table<ShooterDataModel>().Where(x => x.RowGuid == shooterDataModel.RowGuid).FirstOrDefaultAsync();
		if (shooter is not null)
			return true;

		// Look for an existing shooter with the same member number
		shooter = await this._database.Table<ShooterDataModel>().Where(x => x.Lid_NR == shooterDataModel.Lid_NR).FirstOrDefaultAsync();
		if (shooter is not null)
			return true;

		return false;
	}

	/// <summary>
	/// Moves cartridges from a stock item to a for-sale item and logs the move as a sales entry
	/// priced at zero. Returns false, with nothing saved, only when stock holds fewer than the
	/// requested amount.
	/// </summary>
	public async Task<bool> TransferAmmunitionAsync(Guid ammunitionInStockRowGuid, uint amount, Guid ammunitionForSaleRowGuid)
	{
		// Get ammunition in stock and then check if there is atleast that much as total, if not return false
		var ammunitionInStock = await this.GetAmmunitionByGuid(ammunitionInStockRowGuid);
		if (ammunitionInStock.Amount < amount)
			return false;

		// Reduce amount in stock
		ammunitionInStock.Amount -= amount;
		// Stock is saved before the for-sale side is read, so if a later step fails the stock
		// reduction stays saved.
		await this.SaveAmmunition(ammunitionInStock, false);

		// Add transfered amount to the ammunition for sale
		var ammunition = await this.GetAmmunitionByGuid(ammunitionForSaleRowGuid);
		ammunition.Amount += amount;

		var salesListMetaData = new List<SalesItemMetaData>();
		salesListMetaData.Add(new() { Key = "AmmunitionRowGuid", Value = ammunition.RowGuid });
		salesListMetaData.Add(new() { Key = "AmmunitionCategoryRowGuid", Value = ammunition.AmmunitionCategoryRowGuid });

		// Add sales data item
		SalesData ammoTransfer = new()
		{
			MemberRowGuid = this.SystemRowGuid,
			LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
			LineItemName = ammunition.Description,
			PricePerItem = 0,
			Quantity = amount,
			TotalPrice = 0,
			MetaData = JsonConvert.SerializeObject(salesListMetaData),
			TransactionId = "999999999",
		};

		// The entry records the quantity with both prices at zero, so the move adds nothing to
		// sales totals.
		await this.SaveSalesData(ammoTransfer, false);
		await this.SaveAmmunition(ammunition, false);

		return true;
	}
}
