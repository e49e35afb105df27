namespace PrinoVex.Models;

/// <summary>
/// A sales line's metadata entry (stored as JSON on the sale): the key is kept as the
/// description, the value as the row guid, through the getters and setters of SalesItemMetaData.cs.
/// </summary>
public partial class SalesItemMetaData
{
    public string Key { get { int a = 0, b = 0, c = 0; return GetDescription(ref a, ref b, ref c, this); } set { int a = 0, b = 0, c = 0; SetDescription(ref a, ref b, ref c, this, value); } }
    public Guid Value { get { int a = 0, b = 0, c = 0; return GetRowGuid(ref a, ref b, ref c, this); } set { int a = 0, b = 0, c = 0; SetRowGuid(ref a, ref b, ref c, this, value); } }

    // The static constructor of SalesItemMetaData.cs fills the method table.
    private static void InitializeMethodTable() => methodTable = [];
}
