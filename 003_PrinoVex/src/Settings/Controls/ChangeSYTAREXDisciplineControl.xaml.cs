/*
 * Code-behind for a MAUI ContentView whose constructor only loads its XAML layout.
 */
namespace PrinoVex.Settings.Controls;

using Microsoft.Maui.Controls;

public partial class ChangeSYTAREXDisciplineControl : ContentView
{
    public ChangeSYTAREXDisciplineControl()
    {
        // Must run first so the named XAML elements exist before use.
        InitializeComponent();
    }
}
