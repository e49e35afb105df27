/*
 * Builds the row template for the receipt lines in the checkout view, entirely in code. Each row
 * is a one-row, three-column grid whose labels bind to a ReceiptItem's name, quantity and total
 * price. The total is formatted by a converter that is looked up first in the control's own
 * resources and then in the application's.
 */
namespace PrinoVex.GunCage.Controls;

using PrinoVex.Models;

public partial class CheckoutControl : ContentView
{
    private DataTemplate CreateReceiptItemTemplate()
    {
        // The factory lambda runs once for each displayed item, so every row gets its own grid and
        // labels. Their bindings resolve against that row's ReceiptItem.
        return new DataTemplate(() =>
        {
            var grid = new Grid
            {
                Padding = new Thickness(0),
                ColumnSpacing = 10,
                RowSpacing = 10,
                Margin = new Thickness(2)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The star column gives the name all the width left over. The two Auto columns size to
            // their 100-wide labels, which keeps quantity and total aligned in every row.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var nameLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.Teal,
                FontSize = 21
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, static (ReceiptItem item) => item.LineItemName);
            grid.Children.Add(nameLabel);

            var quantityLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.Teal,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                WidthRequest = 100,
                FontSize = 21
            };
            Grid.SetRow(quantityLabel, 0);
            Grid.SetColumn(quantityLabel, 1);
            quantityLabel.SetBinding(Label.TextProperty, static (ReceiptItem item) => item.Quantity);
            grid.Children.Add(quantityLabel);

            var totalLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.Teal,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                WidthRequest = 100,
                FontSize = 21
            };
            Grid.SetRow(totalLabel, 0);
            Grid.SetColumn(totalLabel, 2);
            // The converter lookup runs each time a row is built. If it returns null, TotalPrice
            // is shown without formatting.
            totalLabel.SetBinding(Label.TextProperty, static (ReceiptItem item) => item.TotalPrice, converter: FindCurrencyConverter());
            grid.Children.Add(totalLabel);

            return grid;
        });
    }

    private IValueConverter FindCurrencyConverter()
    {
        // The control's own dictionary is checked first, so a converter stored locally under the
        // same key overrides the application-wide one.
        if (Resources.TryGetValue("currencyConverter", out var converter))
        {
            return (IValueConverter)converter;
        }

        if (Application.Current != null && Application.Current.Resources.TryGetValue("currencyConverter", out converter))
        {
            return (IValueConverter)converter;
        }

        // Null is returned when neither dictionary holds the key.
        return null;
    }
}
