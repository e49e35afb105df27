namespace PrinoVex.Settings.Controls;

public partial class StationTypeControl : ContentView
{
    /// <summary>
    /// Stores the one station role that changed as its own "1"/"0" setting, then applies it to the
    /// running engine. Roles are saved and applied independently, so several can be on at once;
    /// this method does not enforce any exclusivity between them.
    /// </summary>
    private async Task SaveStationType(string role, bool value)
    {
        // The standalone role is stored under "StandAloneMode"; the others under their own name.
        await App.Engine.Database.SaveSetting(new()
        {
            Key = role == nameof(IsStandAlone) ? "StandAloneMode" : role,
            Value = value ? "1" : "0",
        }, false);

        // The role is applied only after its setting has been awaited, so a save that throws
        // leaves the running engine unchanged.
        switch (role)
        {
            case nameof(IsAttendanceKiosk): App.Engine.SetAsAttendanceKiosk(value); break;
            case nameof(IsGunCage): App.Engine.SetAsGunCage(value); break;
            case nameof(IsStandAlone): App.Engine.SetStandalone(value); break;
            case nameof(IsCanteen): App.Engine.SetAsCanteen(value); break;
            case nameof(IsWorkstation): App.Engine.SetAsWorkstation(value); break;
            case nameof(IsPaymentProcessor): App.Engine.SetAsPaymentProcessor(value); break;
            case nameof(IsGunCageDisplay): App.Engine.SetAsGunCageDisplay(value); break;
        }
    }
}
