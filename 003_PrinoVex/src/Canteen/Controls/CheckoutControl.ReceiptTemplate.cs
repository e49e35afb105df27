/*
 * Defines how each receipt line is drawn at checkout. The returned DataTemplate builds a one-row,
 * three-column grid per item, with teal bold labels bound to a ReceiptItem's name, quantity and
 * total price. The price label formats its value through a currency converter. The converter is
 * looked up first in this control's resources and then in the application's resources.
 * TotalPriceAll is a plain property alongside the template code.
 */
using PrinoVex.GunCage.Controls;
using PrinoVex.GunCage.Models;
using System.Net.Security;
using System.Drawing;
using CommunityToolkit.Maui.Core;

namespace PrinoVex.Canteen.Controls;

public partial class CheckoutControl :ContentView
{


    /// <summary>
    /// Plain auto-property with no change notification, so a binding to it is not refreshed when
    /// the value is set later.
    /// </summary>
    public double TotalPriceAll { get; set; }

    private Microsoft.Maui.Controls.DataTemplate CreateReceiptItemTemplate()
    {
        // The factory lambda runs once for each row the list realizes, so every row gets its own
        // grid and labels, bound to that row's ReceiptItem as BindingContext.
        return new Microsoft.Maui.Controls.DataTemplate(() =>
        {
            var grid = new Microsoft.Maui.Controls.Grid
            {
                Padding = new Microsoft.Maui.Thickness(0),
                ColumnSpacing = 10,
                RowSpacing = 10,
                Margin = new Microsoft.Maui.Thickness(2)
            };
            grid.RowDefinitions.Add(new Microsoft.Maui.Controls.RowDefinition { Height = Microsoft.Maui.GridLength.Auto });
            // The star column gives the name all width left over, while the two auto columns size
            // to the quantity and price labels, which each request 100 units.
            grid.ColumnDefinitions.Add(new Microsoft.Maui.Controls.ColumnDefinition { Width = Microsoft.Maui.GridLength.Star });
            grid.ColumnDefinitions.Add(new Microsoft.Maui.Controls.ColumnDefinition { Width = Microsoft.Maui.GridLength.Auto });
            grid.ColumnDefinitions.Add(new Microsoft.Maui.Controls.ColumnDefinition { Width = Microsoft.Maui.GridLength.Auto });

            var nameLabel = new Microsoft.Maui.Controls.Label
            {
                FontAttributes = Microsoft.Maui.Controls.FontAttributes.Bold,
                TextColor = Microsoft.Maui.Graphics.Colors.Teal,
                FontSize = 21
            };
            nameLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, nameof(PrinoVex.Models.ReceiptItem.LineItemName));
            Microsoft.Maui.Controls.Grid.SetRow(nameLabel, 0);
            Microsoft.Maui.Controls.Grid.SetColumn(nameLabel, 0);
            grid.Children.Add(nameLabel);

            var quantityLabel = new Microsoft.Maui.Controls.Label
            {
                FontAttributes = Microsoft.Maui.Controls.FontAttributes.Bold,
                TextColor = Microsoft.Maui.Graphics.Colors.Teal,
                HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.End,
                HorizontalTextAlignment = Microsoft.Maui.TextAlignment.End,
                WidthRequest = 100,
                FontSize = 21
            };
            // Quantity has no converter, so it is shown by the binding's default string
            // conversion.
            quantityLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, nameof(PrinoVex.Models.ReceiptItem.Quantity));
            Microsoft.Maui.Controls.Grid.SetRow(quantityLabel, 0);
            Microsoft.Maui.Controls.Grid.SetColumn(quantityLabel, 1);
            grid.Children.Add(quantityLabel);

            var totalPriceLabel = new Microsoft.Maui.Controls.Label
            {
                FontAttributes = Microsoft.Maui.Controls.FontAttributes.Bold,
                TextColor = Microsoft.Maui.Graphics.Colors.Teal,
                HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.End,
                HorizontalTextAlignment = Microsoft.Maui.TextAlignment.End,
                WidthRequest = 100,
                FontSize = 21
            };
            // The converter is resolved again for each row created; a null converter leaves the
            // price unformatted.
            totalPriceLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty,
                new Microsoft.Maui.Controls.Binding(nameof(PrinoVex.Models.ReceiptItem.TotalPrice), converter: FindCurrencyConverter()));
            Microsoft.Maui.Controls.Grid.SetRow(totalPriceLabel, 0);
            Microsoft.Maui.Controls.Grid.SetColumn(totalPriceLabel, 2);
            grid.Children.Add(totalPriceLabel);

            return grid;
        });
    }

    private Microsoft.Maui.Controls.IValueConverter FindCurrencyConverter()
    {
        // A key in the control's own Resources wins over the application's; if that entry is not
        // an IValueConverter, the cast yields null and the application resources are not checked.
        if (Resources.TryGetValue("currencyConverter", out var converter))
            return converter as Microsoft.Maui.Controls.IValueConverter;

        if (Microsoft.Maui.Controls.Application.Current != null
            && Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue("currencyConverter", out converter))
            return converter as Microsoft.Maui.Controls.IValueConverter;

        // Reached when neither dictionary has the key; the price binding then runs without a
        // converter.
        return null;
    }
  
}
