using PrinoVex.SYTAREX.Models;
using Microsoft.Maui.Controls.Shapes;

namespace PrinoVex.SYTAREX.Controls
{
    public partial class SytarexCardControl : ContentView
    {
        public delegate void OnItemsChangedHandler(SytarexCardControl source, EventArgs args);

        private async Task OnCardButtonSelectedChangedAsync()
        {
            foreach (var button in SytarexCaliberButtonBar.Buttons)
            {
                // The lookup uses SytarexTypeRowGuid, not the button, so every iteration queries the
                // same record and awaits the database once per button.
                var sytarexType = await App.Engine.Database.GetSytarexTypesByRowGuid(SytarexTypeRowGuid);
                // Runs after each lookup finishes, so buttons are cleared one at a time in bar
                // order.
                button.Selected(false);
            }
        }
    }
}
