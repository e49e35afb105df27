/*
 * Collects strings for the selected ammunition into one list across interval numbers 1 to 6, then
 * hands that list and the requested quantity to ProcessHandout on the main thread.
 */
using System.Runtime.CompilerServices;
using PrinoVex.Classes;
using PrinoVex.Controls;
using PrinoVex.Tables;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Inputs;

namespace PrinoVex.GunCage.Controls;

public partial class MunitionHandoutControl : ContentView
{
    public delegate void NextHandler(MunitionHandoutControl source, EventArgs args);
    public delegate void OnItemsChangedHandler(MunitionHandoutControl source, EventArgs args);

    private async Task HandOutAmmunitionAsync(uint ammunitionQuantity)
    {
        var amount = new List<string>();
        
        // All six calls receive the same list, in order 1 to 6, before it is passed on.
        AddAmmunitionInterval(SelectedAmmunition, amount, 1);
        AddAmmunitionInterval(SelectedAmmunition, amount, 2);
        AddAmmunitionInterval(SelectedAmmunition, amount, 3);
        AddAmmunitionInterval(SelectedAmmunition, amount, 4);
        AddAmmunitionInterval(SelectedAmmunition, amount, 5);
        AddAmmunitionInterval(SelectedAmmunition, amount, 6);

        // Awaiting the main-thread call means this task completes only after ProcessHandout has
        // run.
        await MainThread.InvokeOnMainThreadAsync(() => ProcessHandout(amount, ammunitionQuantity));
    }
}
