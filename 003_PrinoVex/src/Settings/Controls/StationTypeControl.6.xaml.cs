namespace PrinoVex.Settings.Controls;

public partial class StationTypeControl : ContentView
{
    /// <summary>
    /// Stores each station role as its own "1"/"0" setting, then applies it to the running engine.
    /// Roles are saved and applied independently, so several can be on at once; this method does
    /// not enforce any exclusivity between them.
    /// </summary>
    private async Task SaveStationType()
    {
        // The false argument is passed identically on every save.
        await App.Engine.Database.SaveSetting(new()
        {
            Key = "StandAloneMode",
            Value = IsStandAlone ? "1" : "0",
        }, false);

        await App.Engine.Database.SaveSetting(new()
        {
            Key = "IsGunCage",
            Value = IsGunCage ? "1" : "0",
        }, false);

        await App.Engine.Database.SaveSetting(new()
        {
            Key = "IsAttendanceKiosk",
            Value = IsAttendanceKiosk ? "1" : "0",
        }, false);

        await App.Engine.Database.SaveSetting(new()
        {
            Key = "IsCanteen",
            Value = IsCanteen ? "1" : "0",
        }, false);

        await App.Engine.Database.SaveSetting(new()
        {
            Key = "IsGunCageDisplay",
            Value = IsGunCageDisplay ? "1" : "0",
        }, false);

        await App.Engine.Database.SaveSetting(new()
        {
            Key = "IsPaymentProcessor",
            Value = IsPaymentProcessor ? "1" : "0",
        }, false);

        await App.Engine.Database.SaveSetting(new()
        {
            Key = "IsWorkstation",
            Value = IsWorkstation ? "1" : "0",
        }, false);


        // Roles are applied only after every setting has been awaited, so a save that throws
        // leaves the running engine unchanged.
        App.Engine.SetAsAttendanceKiosk(IsAttendanceKiosk);
        App.Engine.SetAsGunCage(IsGunCage);
        App.Engine.SetStandalone(IsStandAlone);
        App.Engine.SetAsCanteen(IsCanteen);
        App.Engine.SetAsWorkstation(IsWorkstation);
        App.Engine.SetAsPaymentProcessor(IsPaymentProcessor);
        App.Engine.SetAsGunCageDisplay(IsGunCageDisplay);
    }
}
