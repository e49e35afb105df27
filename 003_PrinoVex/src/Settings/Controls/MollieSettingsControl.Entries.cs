namespace PrinoVex.Settings.Controls;

/// <summary>
/// The text-changed handlers MollieSettingsControl.xaml hooks to its three entries. The entries
/// keep what is typed and SaveSettings reads them on Ok or Apply, so a change needs nothing more.
/// </summary>
public partial class MollieSettingsControl
{
    private void entryMollieKeyTest_TextChanged(object? sender, TextChangedEventArgs e) { }

    private void entryMollieKeyProduction_TextChanged(object? sender, TextChangedEventArgs e) { }

    private void entryMollieWebSuccess_TextChanged(object? sender, TextChangedEventArgs e) { }
}
