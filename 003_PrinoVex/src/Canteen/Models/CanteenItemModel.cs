/*
 * Holds an editable, change-notifying copy of one canteen item and converts it to and from the
 * database CanteenItems record. ImportFrom builds a model from a record, IsValid checks it, and
 * ImportAs writes its fields back onto a given record.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Database.Models;

namespace PrinoVex.Canteen.Models;

public partial class CanteenItemModel : ObservableObject
{
    /// <summary>
    /// Overwrites the record's fields but not its RowGuid, so the record keeps its own key.
    /// </summary>
    public void ImportAs(CanteenItems provider)
    {
        provider.LineItemName = LineItemName;
        provider.PricePerItem = PricePerItem;
        provider.Favorite = Favorite;
        provider.Amount = Amount;
        // The model's RequiresCanteenMembers maps to the record's KioskMode, here and in
        // ImportFrom.
        provider.KioskMode = RequiresCanteenMembers;
        provider.Barcode = Barcode;
        provider.Description = Description;
        provider.SupplierID = SupplierID;
        provider.DisplayOrder = DisplayOrder;
        provider.IsDeleted = IsDeleted;
    }

	/// <summary>
	/// The toolkit generates a notifying public property from each marked field, such as RowGuid
	/// from rowGuid.
	/// </summary>
	[ObservableProperty]
	private Guid rowGuid;

	[ObservableProperty]
	private string? lineItemName;

	[ObservableProperty]
	private double pricePerItem;

	[ObservableProperty]
	private bool favorite;

	[ObservableProperty]
	private uint amount;

	[ObservableProperty]
	private bool requiresCanteenMembers;

	[ObservableProperty]
	private string? description;

	[ObservableProperty]
	private string? barcode;

	[ObservableProperty]
	private string? supplierID;

	[ObservableProperty]
	private int displayOrder;

	[ObservableProperty]
	private bool isDeleted;

	/// <summary>
	/// Fails on a blank name or a price of zero or less, so Tea at 0.5 passes.
	/// </summary>
	public bool IsValid()
	{
		if (string.IsNullOrWhiteSpace(LineItemName))
		{
			return false;
		}
		if (PricePerItem <= 0d)
		{
			return false;
		}
		if (Amount < 0u)
		{
			return false;
		}
		return true;
	}

	public static CanteenItemModel ImportFrom(CanteenItems? item)
	{
		if (item == null)
		{
			return new CanteenItemModel();
		}
		// An empty RowGuid is treated like null and yields a blank model.
		if (item.RowGuid == Guid.Empty)
		{
			return new CanteenItemModel();
		}
		return new CanteenItemModel
		{
			LineItemName = item.LineItemName,
			PricePerItem = item.PricePerItem,
			Favorite = item.Favorite,
			RowGuid = item.RowGuid,
			Amount = item.Amount,
			RequiresCanteenMembers = item.KioskMode,
			Barcode = item.Barcode,
			Description = item.Description,
			SupplierID = item.SupplierID,
			DisplayOrder = item.DisplayOrder,
			IsDeleted = item.IsDeleted
		};
	}
}
