/*
 * Reloads a score card result control. Loading takes a lock, queries the current results for the
 * card row and target number, redraws on the main thread, then releases the lock. A matching
 * result-change event or a new non-empty guid on a bindable property triggers a reload, and an
 * empty guid clears the card instead.
 */
using System;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace PrinoVex.SYTAREX.Controls
{
    public partial class SytarexScoreCardResultControl : Grid
    {
        public async Task Load()
        {
            try
            {
                await LockLoad();
                // Get Player
                var results = await App.Engine.Database.GetSytarexResultsCurrentAsync(SytarexCardRowGuid, TargetNumber);
                await UpdateViewAsync();
                UnlockLoad();
            }
            catch (Exception ex)
            {
                // Released on the failure path too, so a thrown load does not leave the lock held.
                UnlockLoad();
            }
        }

        private async Task UpdateViewAsync()
        {
            // LoadData updates the view, so it is marshalled to the main thread.
            await MainThread.InvokeOnMainThreadAsync(LoadData);
        }

        private async void OnSytarexResultChanged(SytarexResults sytarexResult)
        {
            // Only a result for this card row and target number triggers a reload.
            if (sytarexResult.SytarexCardRowGuid != SytarexCardRowGuid) return;
            if (sytarexResult.CardNumber == TargetNumber)
            {
                await Load();
            }
        }

        #region Static Functions
        static async void ShoppingBasketChanged(BindableObject bindable, object? oldValue, object? newValue)
        {
            if (bindable is not SytarexScoreCardResultControl) return;
            var shoppingBasket = newValue as GunCageShoppingBasketModel;
        }

        static async void LastSytarexResultsChanged(BindableObject bindable, object? oldValue, object? newValue)
        {
            var control =
                (SytarexScoreCardResultControl)bindable;
            if (newValue is not Guid guid) return;

            // An empty guid clears the card instead of loading it.
            if (guid == Guid.Empty)
            {
                await control.ClearCard();
            }
            else
            {
                await control.Load();
            }
        }
        #endregion
    }
}
