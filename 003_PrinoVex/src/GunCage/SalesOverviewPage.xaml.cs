using PrinoVex.GunCage.Controls;
using PrinoVex.GunCage.PageViewModels;

namespace PrinoVex.GunCage;

public partial class SalesOverviewPage : ContentPage
{
    public delegate void NextHandler(SalesOverviewPage source, EventArgs args);
    /// <summary>
    /// Raised with null args after closing; handlers must not read them.
    /// </summary>
    public event NextHandler Next;

    /// <summary>
    /// Primary constructor.
    /// </summary>
    public SalesOverviewPage()
    {
        InitializeComponent();
    }

    private async void ButtonClosePage_Clicked(object sender, EventArgs e)
    {
        // Pop first so the opener is back on top of the stack before Next runs; subscribers then
        // act on a visible page.
        await Navigation.PopAsync();

        //Indien gesloten, dan de eigenaar het ik-ben-weer-beschikbaar event laten afhandelen.
        Next?.Invoke(this, null);
    }
}
