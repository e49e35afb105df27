/*
 * Clears and reloads the card whenever Show turns true, and lets callers reload one of ten score
 * card result controls picked by a card number from 1 to 10.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Inputs;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexCardControl : ContentView
{
    /// <summary>
    /// Change callback for the Show property; it reads control.Show rather than newValue, and does
    /// nothing when Show turns false or the bindable is not this control type.
    /// </summary>
    private static async void OnShowChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = bindable as SytarexCardControl;
        if (control is null)
        {
            return;
        }

        if (control.Show)
        {
            // Clear runs before Load is awaited, so loading begins only after clearing.
            control.Clear();
            await control.Load();
        }
    }

    public async void ReloadScoreCardResult(uint cardNumber)
    {
        switch (cardNumber)
        {
            case 1:
                await SytarexScoreCardResultCtrl1.Reload();
                break;
            case 2:
                await SytarexScoreCardResultCtrl2.Reload();
                break;
            case 3:
                await SytarexScoreCardResultCtrl3.Reload();
                break;
            case 4:
                await SytarexScoreCardResultCtrl4.Reload();
                break;
            case 5:
                await SytarexScoreCardResultCtrl5.Reload();
                break;
            case 6:
                await SytarexScoreCardResultCtrl6.Reload();
                break;
            case 7:
                await SytarexScoreCardResultCtrl7.Reload();
                break;
            case 8:
                await SytarexScoreCardResultCtrl8.Reload();
                break;
            case 9:
                await SytarexScoreCardResultCtrl9.Reload();
                break;
            case 10:
                await SytarexScoreCardResultCtrl10.Reload();
                break;
            // Any number outside 1 to 10, such as 0 or 11, reloads nothing and only calls
            // Debugger.Break.
            default:
                Debugger.Break();
                break;
        }
    }
}
