using PrinoVex.Database.Models;

namespace PrinoVex.Models;

/// <summary>
/// The target's values as properties, through the getters and setters of TargetModel.cs.
/// </summary>
public partial class TargetModel
{
    public string TargetName { get { int a = 0, b = 0, c = 0; return GetTargetName(ref a, ref b, ref c, this); } set { int a = 0, b = 0, c = 0; SetTargetName(ref a, ref b, ref c, this, value); } }
    public Guid RowGuid { get { int a = 0, b = 0, c = 0; return GetRowGuid(ref a, ref b, ref c, this); } set { int a = 0, b = 0, c = 0; SetRowGuid(ref a, ref b, ref c, this, value); } }
    public Guid CaliberRowGuid { get { int a = 0, b = 0, c = 0; return GetCaliberRowGuid(ref a, ref b, ref c, this); } set { int a = 0, b = 0, c = 0; SetCaliberRowGuid(ref a, ref b, ref c, this, value); } }
    public uint Amount { get { int a = 0, b = 0, c = 0; return GetAmount(ref a, ref b, ref c, this); } set { int a = 0, b = 0, c = 0; SetAmount(ref a, ref b, ref c, this, value); } }
    public string Barcode { get { int a = 0, b = 0, c = 0; return GetBarcode(ref a, ref b, ref c, this); } set { int a = 0, b = 0, c = 0; SetBarcode(ref a, ref b, ref c, this, value); } }
    public string Description { get { int a = 0, b = 0, c = 0; return GetDescription(ref a, ref b, ref c, this); } set { int a = 0, b = 0, c = 0; SetDescription(ref a, ref b, ref c, this, value); } }
    public double Price { get { int a = 0, b = 0, c = 0; return GetPrice(ref a, ref b, ref c, this); } set { int a = 0, b = 0, c = 0; SetPrice(ref a, ref b, ref c, this, value); } }
    public string ReceiptDetails { get { int a = 0, b = 0, c = 0; return GetReceiptDetails(ref a, ref b, ref c, this); } set { int a = 0, b = 0, c = 0; SetReceiptDetails(ref a, ref b, ref c, this, value); } }

    public static TargetModel Convert(Target target) { int a = 0, b = 0, c = 0; return FromTarget(ref a, ref b, ref c, target); }

    /// <summary>The receipt line shows the target's name.</summary>
    public void UpdateReceipt() { int a = 0, b = 0, c = 0; CopyTargetNameToReceipt(ref a, ref b, ref c, this); }

    // A changed amount or price changes the receipt line.
    private void OnAmountChanged(uint value) { int a = 0, b = 0, c = 0; RefreshReceipt(ref a, ref b, ref c, this); }
    private void OnPriceChanged(double value) { int a = 0, b = 0, c = 0; RefreshReceiptOnChange(ref a, ref b, ref c, this); }

    // The static constructor of TargetModel.cs fills the method table.
    private static void InitializeMethodTable() => methodTable = [];
}
