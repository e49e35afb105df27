/*
 * A view for entering a top-up amount, held in the two-way CashValue property. The checkout button
 * adds that amount to the bound shopping basket and then raises APrepareNextAccountRequested so
 * the host can move on. Clear resets the amount to zero, and SetFocus moves input focus to the
 * amount entry.
 */
using PrinoVex.Models;
using PrinoVex.Services;
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace PrinoVex.GunCage.Controls
{

    public partial class TopUpBalanceControl : ContentView
    {
        public delegate void NextHandler(TopUpBalanceControl source, EventArgs args);

        /// <summary>
        /// Two-way with a null default, so a basket must be assigned before the checkout button is
        /// clicked, since the click handler calls it directly.
        /// </summary>
        public static readonly BindableProperty GunCageShoppingBasketProperty = BindableProperty.Create(
            "GunCageShoppingBasket",
            typeof(GunCageShoppingBasketModel),
            typeof(TopUpBalanceControl), null, BindingMode.TwoWay);

        public static readonly BindableProperty CashValueProperty = BindableProperty.Create(
            "CashValue",
            typeof(double),
            typeof(TargetsHandoutControl), (double)0, BindingMode.TwoWay);


        public TopUpBalanceControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting CashValue to 0 is the only step, so the returned task is already complete when
        /// it comes back.
        /// </summary>
        private async Task LoadAll() {
            CashValue = 0;
        }


        public double CashValue
        {
            get => (double)GetValue(CashValueProperty);
            set => SetValue(CashValueProperty, value);
        }

        public GunCageShoppingBasketModel GunCageShoppingBasket
        {
            get => (GunCageShoppingBasketModel)GetValue(GunCageShoppingBasketProperty);
            set => SetValue(GunCageShoppingBasketProperty, value);
        }

        private void ButtonToCheckout_Clicked(object sender, EventArgs e)
        {
            // The amount is added before the event fires, so handlers already see the updated
            // basket.
            GunCageShoppingBasket.AddTopUpAmount(CashValue);
            // With no subscribers the click only updates the basket.
            APrepareNextAccountRequested?.Invoke(this, EventArgs.Empty);
        }

        public event NextHandler APrepareNextAccountRequested;

        public Task Clear() => LoadAll();

        public void SetFocus() => BrivevioEntryTopUpAmount.Focus();
    }
}
