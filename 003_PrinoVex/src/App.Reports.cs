using PrinoVex.Database.Models;

namespace PrinoVex;

public partial class App
{
    /// <summary>The settings the canteen sales report reads (the quick-action item it counts per payment type).</summary>
    public static CanteenReportSettings AppSettings { get; } = new();

    /// <summary>The engine's database, under the name the weapons hand-out report reads it.</summary>
    public static Database.DatabaseEngine Database => Engine.Database;
}

/// <summary>The canteen item behind the first quick-action button; none (an empty item) until one is set.</summary>
public class CanteenReportSettings
{
    public CanteenItems SetQuickActionItem1 { get; set; } = new();
}
