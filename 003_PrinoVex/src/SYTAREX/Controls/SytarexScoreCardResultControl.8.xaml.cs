/*
 * Part of a MAUI Grid control: a reload awaits clearing and then loading, a bindable-property
 * callback starts a load, and two delegate types carry a target number for handout and reprint
 * handlers.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace PrinoVex.SYTAREX.Controls
{
    public partial class SytarexScoreCardResultControl : Grid
    {
        private async Task WriteAsync()
        {
            // Clearing is awaited before Load starts, so the two steps never overlap.
            await this.ClearForReload();
            await this.Load();
        }

        private static async void OnPropertyValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SytarexScoreCardResultControl control = (SytarexScoreCardResultControl)bindable;
        }

        private static async void OnLoaded(BindableObject bindable, object oldValue, object newValue)
        {
            // The cast throws if this callback is registered on another type.
            await ((SytarexScoreCardResultControl)bindable).Load();
        }

        public delegate void OnCardHandoutHandler(SytarexScoreCardResultControl source, uint targetNumber);

        public delegate void OnPrintAgainHandler(SytarexScoreCardResultControl source, uint targetNumber, Guid sytarexCardRowGuid);
    }
}
