/*
 * Holds the state of one basket: its receipt lines for targets, ammunition and top-ups, the
 * selected member, the chosen weapon and caliber types, and a list of SytarexResults. Each method
 * that changes ReceiptItems ends by calling UpdateTotalPrice, which sums the lines and sends the
 * serialized list to App.Engine's message queue. Target and ammunition lines are keyed by their
 * RowGuid, so adding one again updates that line rather than adding another. Queued SytarexResults
 * are either saved and printed, or deleted from the database when ClearShoppingBasket is called
 * with isAborted set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace PrinoVex.Models;

public partial class GunCageShoppingBasketModel : ObservableObject
{
    public delegate void MemberChanged(GunCageShoppingBasketModel source, EventArgs args);

    /// <summary>
    /// Raised only when MemberRowGuid really changes, because SetProperty returns false for an
    /// equal value, or when RaiseMemberChanged is called directly.
    /// </summary>
    public event MemberChanged? OnMemberChanged;
    private Guid _CaliberRowGuid;
    private Guid _WeaponRowGuid;
    private Guid _MemberRowGuid;
    private TargetModel _target;
    private AmmunitionModel _ammunition;
    private double _TotalPrice = 0.0;
    private Guid _WeaponTypesRowGuid;
    private Guid _CaliberTypesRowGuid;
    private bool _IsCaliberTypeVisbile = false;
    private bool _IsWeaponSelectionVisbile = false;

    /// <summary>
    /// Get-only, so the same collection instance lasts for the model's life and is emptied in place
    /// by ClearShoppingBasket.
    /// </summary>
    public ObservableCollection<ReceiptItem> ReceiptItems { get; }
    public ObservableCollection<SytarexResults> SytarexResults;

    public GunCageShoppingBasketModel()
    {
        ReceiptItems = new ObservableCollection<ReceiptItem>();
        SytarexResults = new ObservableCollection<SytarexResults>();
    }

    public bool IsCaliberTypeVisbile
    {
        get => _IsCaliberTypeVisbile;
        set => SetProperty(ref _IsCaliberTypeVisbile, value);
    }

    public bool IsWeaponSelectionVisbile
    {
        get => _IsWeaponSelectionVisbile;
        set => SetProperty(ref _IsWeaponSelectionVisbile, value);
    }

    public Guid CaliberRowGuid
    {
        get => this._CaliberRowGuid;
        set => SetProperty(ref _CaliberRowGuid, value);
    }

    public Guid WeaponRowGuid
    {
        get => this._WeaponRowGuid;
        set => SetProperty(ref _WeaponRowGuid, value);
    }

    public Guid MemberRowGuid
    {
        get => this._MemberRowGuid;
        set
        {
            if (SetProperty(ref _MemberRowGuid, value))
            {
                OnMemberRowGuidChanged(value);
            }
        }
    }

    public TargetModel Target
    {
        get => this._target;
        set => SetProperty(ref _target, value);
    }

    public AmmunitionModel Ammunition
    {
        get => this._ammunition;
        set => SetProperty(ref _ammunition, value);
    }

    public double TotalPrice
    {
        get => this._TotalPrice;
        set => SetProperty(ref _TotalPrice, value);
    }

    public Guid WeaponTypesRowGuid
    {
        get => this._WeaponTypesRowGuid;
        set
        {
            // A side effect runs only on a real change, so assigning the current value again
            // leaves the visibility flags as they are.
            if (SetProperty(ref _WeaponTypesRowGuid, value))
            {
                OnWeaponTypesRowGuidChanged(value);
            }
        }
    }
    public Guid CaliberTypesRowGuid
    {
        get => this._CaliberTypesRowGuid;
        set
        {
            if (SetProperty(ref _CaliberTypesRowGuid, value))
            {
                OnCaliberTypesRowGuidChanged(value);
            }
        }
    }

    public void RaiseMemberChanged()
    {
        this.OnMemberChanged?.Invoke(this, null);
    }

    /// <summary>
    /// A quantity of zero removes the target's line. A repeat call for a target already on the
    /// receipt changes only its Quantity, so the price, name, member and metadata stay as first
    /// recorded.
    /// </summary>
    public void AddTarget(TargetModel target, uint amountUnits)
    {
        if (amountUnits == 0)
        {
            this.DeleteReceiptItem(target.RowGuid);
            return;
        }

        this.Target = target;

        ReceiptItem? item = this.ReceiptItems.FirstOrDefault(x => x.RowGuid == target.RowGuid);

        if (item != null)
        {
            item.Quantity = amountUnits;
            this.UpdateTotalPrice();
            return;
        }

        List<SalesItemMetaData> listMetaData = new();
        listMetaData.Add(new SalesItemMetaData { Key = "TargetRowGuid", Value = target.RowGuid });
        listMetaData.Add(new SalesItemMetaData { Key = "CaliberRowGuid", Value = target.CaliberRowGuid });

        // The member and the logged-on user are captured as they are now, so changing
        // MemberRowGuid later does not update lines already added.
        ReceiptItem receiptItem = new ReceiptItem
        {
            LineItemName = target.ReceiptDetails,
            RowGuid = target.RowGuid,
            ItemType = ReceiptItem.eItemType.targets,
            Quantity = amountUnits,
            PricePerItem = target.Price,
            MemberRowGuid = this.MemberRowGuid,
            LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
            MetaData = JsonConvert.SerializeObject(listMetaData)
        };

        this.ReceiptItems.Add(receiptItem);
        this.UpdateTotalPrice();
    }

    public async Task ClearShoppingBasket(bool isAborted)
    {
        // The rollback must run before SytarexResults is cleared, because it walks that same
        // collection.
        if (isAborted)
        {
            await this.RollBackSytarexResults();
        }

        this.SytarexResults.Clear();

        // The order here matters. Clearing WeaponTypesRowGuid first makes its handler also clear
        // CaliberTypesRowGuid and hide both flags, which turns the assignment after it into a
        // no-op. Clearing MemberRowGuid raises OnMemberChanged if a member was set.
        this.WeaponRowGuid = Guid.Empty;
        this.CaliberRowGuid = Guid.Empty;
        this.MemberRowGuid = Guid.Empty;
        this.WeaponTypesRowGuid = Guid.Empty;
        this.CaliberTypesRowGuid = Guid.Empty;
        // Target and Ammunition are reset to new instances, not null.
        this.Target = new();
        this.Ammunition = new();
        this.ReceiptItems.Clear();
        this.IsCaliberTypeVisbile = false;
        this.IsWeaponSelectionVisbile = false;

        this.UpdateTotalPrice();
    }

    public async Task RollBackSytarexResults()
    {
        // The deletes are awaited one at a time, so if one throws, the results after it are not
        // deleted.
        foreach (var item in this.SytarexResults)
        {
            await App.Engine.Database.DeleteSytarexResult(item);
        }
    }

    public async Task SaveAndPrintSytarexResults()
    {
        // Each result is saved and then printed before the next one is handled. If an await
        // throws, the Clear below is never reached and the results stay queued.
        foreach (var item in this.SytarexResults)
        {
            await App.Engine.Database.SaveSytarexResults(item, false);
            await App.Engine.Print(item);
        }

        this.SytarexResults.Clear();
    }

    public void AddSytarexResult(SytarexResults sytarexResult)
    {
        this.SytarexResults.Add(sytarexResult);
    }

    /// <summary>
    /// Both flags derive from the two type selections. The caliber flag is cleared first and turned
    /// on again only for a non-empty caliber type, and that case also shows the weapon selection.
    /// </summary>
    void OnCaliberTypesRowGuidChanged(Guid value)
    {
        this.IsCaliberTypeVisbile = false;

        if (value == Guid.Empty)
        {
            return;
        }

        this.IsCaliberTypeVisbile = true;

        if (!this.IsWeaponSelectionVisbile)
        {
            this.IsWeaponSelectionVisbile = true;
        }
    }

    /// <summary>
    /// Hides the weapon selection and then rebuilds the flags. With an empty weapon type, the
    /// caliber type is cleared as well. Otherwise the caliber handler runs again on the current
    /// caliber type. For example, if a weapon type is set while no caliber type is chosen, both
    /// flags end up false.
    /// </summary>
    void OnWeaponTypesRowGuidChanged(Guid value)
    {
        this.IsWeaponSelectionVisbile = false;

        if (value == Guid.Empty)
        {
            this.CaliberTypesRowGuid = value;
        }
        else
        {
            this.OnCaliberTypesRowGuidChanged(this.CaliberTypesRowGuid);
        }
    }

    void OnMemberRowGuidChanged(Guid value)
    {
        RaiseMemberChanged();
    }

    public uint GetAmountPerUnitTarget(TargetModel target)
    {
        ReceiptItem? item = this.ReceiptItems.FirstOrDefault(m => m.RowGuid == target.RowGuid);

        if (item != null)
        {
            return item.Quantity;
        }

        return 0;
    }

    /// <summary>
    /// Worked from the stored price and quantity. For example, a line at 0.5 per item with a
    /// quantity of 50 gives 25.0. An unknown RowGuid gives 0.0.
    /// </summary>
    public double GetTotalPriceReceiptItem(Guid rowGuid)
    {
        ReceiptItem? item = this.ReceiptItems.FirstOrDefault(m => m.RowGuid == rowGuid);

        if (item != null)
        {
            return item.PricePerItem * item.Quantity;
        }

        return 0.0;
    }

    public void DeleteReceiptItem(Guid rowGuid)
    {
        // When there is no match, the fallback item keeps the removal and total update from
        // running.
        var item = this.ReceiptItems.FirstOrDefault(x => x.RowGuid == rowGuid) ?? new ReceiptItem();

        if (item.RowGuid != Guid.Empty)
        {
            this.ReceiptItems.Remove(item);
            this.UpdateTotalPrice();
        }
    }

    /// <summary>
    /// The total is recomputed even when the item was not in the list.
    /// </summary>
    public void DeleteReceiptItem(ReceiptItem receiptItem)
    {
        this.ReceiptItems.Remove(receiptItem);
        this.UpdateTotalPrice();
    }

    public void AddAmmunition(AmmunitionModel ammunition, uint amountUnits, bool isTrainingAmmunition, bool isSodCorrection)
    {
        if (amountUnits == 0)
        {
            this.DeleteReceiptItem(ammunition.RowGuid);
            return;
        }

        this.Ammunition = ammunition;

        ReceiptItem? item = this.ReceiptItems.FirstOrDefault(x => x.RowGuid == ammunition.RowGuid);
        // Ammunition is priced per single unit. For example, a Price of 25.0 with an AmountPerUnit
        // of 50 gives 0.5 per item. A division that comes out NaN or infinite, as with a zero
        // AmountPerUnit, is priced at 0.0.
        double pricePerItem = ammunition.Price / ammunition.AmountPerUnit;

        if (double.IsNaN(pricePerItem) || double.IsInfinity(pricePerItem))
        {
            pricePerItem = 0.0;
        }

        if (item != null)
        {
            List<SalesItemMetaData> salesItemMetaDataList = JsonConvert.DeserializeObject<List<SalesItemMetaData>>(item.MetaData) ?? new List<SalesItemMetaData>();

            // At most one TrainingAmmunition entry is removed here, while RemoveAll drops every
            // SOD_Correction entry. The two flags then add each entry back only when set, and
            // other keys are kept.
            salesItemMetaDataList.Remove(salesItemMetaDataList.FirstOrDefault(x => x.Key == "TrainingAmmunition") ?? new SalesItemMetaData());
            salesItemMetaDataList.RemoveAll(x => x.Key == "SOD_Correction");

            if (isTrainingAmmunition == true)
            {
                salesItemMetaDataList.Add(new SalesItemMetaData { Key = "TrainingAmmunition" });
            }

            if (isSodCorrection == true)
            {
                salesItemMetaDataList.Add(new SalesItemMetaData { Key = "SOD_Correction" });
            }

            item.Quantity = amountUnits;
            // Unlike the target path, an update here also refreshes the unit price from the
            // current ammunition data.
            item.PricePerItem = pricePerItem;
            item.MetaData = JsonConvert.SerializeObject(salesItemMetaDataList);

            this.UpdateTotalPrice();
            return;
        }

        List<SalesItemMetaData> salesItemMetaDataListNew = new();

        salesItemMetaDataListNew.Add(new SalesItemMetaData { Key = "AmmunitionRowGuid", Value = ammunition.RowGuid });
        salesItemMetaDataListNew.Add(new SalesItemMetaData { Key = "AmmunitionCategoryRowGuid", Value = ammunition.AmmunitionCategoryRowGuid });

        if (isTrainingAmmunition == true)
        {
            salesItemMetaDataListNew.Add(new SalesItemMetaData { Key = "TrainingAmmunition" });
        }

        if (isSodCorrection == true)
        {
            salesItemMetaDataListNew.Add(new SalesItemMetaData { Key = "SOD_Correction" });
        }

        ReceiptItem newItem = new ReceiptItem
        {
            LineItemName = ammunition.ReceiptDetails,
            RowGuid = ammunition.RowGuid,
            ItemType = ReceiptItem.eItemType.ammunition,
            Quantity = amountUnits,
            PricePerItem = pricePerItem,
            MemberRowGuid = this.MemberRowGuid,
            LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
            MetaData = JsonConvert.SerializeObject(salesItemMetaDataListNew)
        };

        this.ReceiptItems.Add(newItem);
        this.UpdateTotalPrice();
    }

    public void AddTopUpAmount(double topUpAmount)
    {
        // Only exactly zero is skipped. Each other amount, negative ones included, adds a new
        // line, and these lines are never merged. No RowGuid is set, so DeleteReceiptItem(Guid)
        // cannot match them.
        if (topUpAmount == 0.0)
        {
            return;
        }

        this.ReceiptItems.Add(new ReceiptItem
        {
            LineItemName = "Tegoed aanvullen",
            ItemType = ReceiptItem.eItemType.top_up_amount,
            Quantity = 1,
            PricePerItem = topUpAmount,
            MemberRowGuid = this.MemberRowGuid,
            LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid
        });
        this.UpdateTotalPrice();
    }

    public uint GetAmountPerUnitAmmunition(AmmunitionModel ammunition)
    {
        // When no line matches, the quantity of a new ReceiptItem is returned.
        var item = this.ReceiptItems.FirstOrDefault(m => m.RowGuid == ammunition.RowGuid) ?? new ReceiptItem();
        return (uint)item.Quantity;
    }

    public void UpdateTotalPrice()
    {
        // TotalPrice is reset and then reassigned on each line, so a change notification can fire
        // for each step as well as for the final sum.
        this.TotalPrice = 0.0;
        using var items = this.ReceiptItems.GetEnumerator();

        while (items.MoveNext())
        {
            ReceiptItem current = items.Current;
            this.TotalPrice = this.TotalPrice + current.TotalPrice;
        }

        // Every recalculation also sends the whole serialized line list, so the queued display is
        // refreshed after each change to the basket.
        App.Engine.MessageQueue.UpdateGunCageDisplayShoppingBasket(JsonConvert.SerializeObject(this.ReceiptItems));
    }

}
