namespace PrinoVex.SYTAREX.Controls;

using PrinoVex.SYTAREX.Models;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Media;

using System;
using System.Threading.Tasks;

public partial class SytarexScoreCardResultControl : Grid
{
    /// <summary>
    /// Handles the hand out of the printed score card for the current target number.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The event arguments.
    /// </param>
    async void OnButtonHandOutClicked (object? sender, EventArgs e)
    {
        // Raises the notice with the current target number; nothing happens when no handler is
        // attached.
        OnHandingOut?.Invoke (this, TargetNumber);
    }

    /// <summary>
    /// Clears the current score card row and reloads the control.
    /// </summary>
    async Task ResetScoreCardAsync ()
    {
        // Guid.Empty marks that no score card row is selected, so the reload that follows finds no
        // current row to show.
        SytarexCardRowGuid = Guid.Empty;

        await ClearForReload ();
    }
}
