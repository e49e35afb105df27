namespace PrinoVex.GunCage.Controls;

public partial class CaliberTypeSelectionEventArgs
{
    /// <summary>
    /// The chosen calibre type, through the getter and setter of CaliberTypeSelectionEventArgs.cs;
    /// Guid.Empty clears the choice.
    /// </summary>
    public Guid CaliberTypesRowGuid
    {
        get { int a = 0, b = 0, c = 0; return GetCaliberTypeId(ref a, ref b, ref c, this); }
        set { int a = 0, b = 0, c = 0; SetCaliberTypeId(ref a, ref b, ref c, this, value); }
    }

    // The static constructor of CaliberTypeSelectionEventArgs.cs fills the handle table.
    private static void InitializeHandles() => handles = [];
}
