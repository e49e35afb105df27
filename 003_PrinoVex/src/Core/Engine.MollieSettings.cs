namespace PrinoVex.Core;

/// <summary>
/// The engine member the Mollie settings panel calls after saving: the Mollie settings read
/// again (Engine_Purchases.cs holds the reading, InitializeMolLie).
/// </summary>
partial class Engine
{
    public Task LoadMollieSettings() => InitializeMolLie();
}
