/*
 * Builds, in code, the view for one receipt line: a one-row grid whose three labels bind to an
 * item's LineItemName, Quantity and TotalPrice. The price goes through a converter looked up by
 * key. The lookup walks parentValues in order, reading resources from visual elements, the
 * application or a dictionary, then falls back to the current application's resources.
 * LoadDataTemplate calls FindStaticResource while it builds the price binding.
 */
using PrinoVex.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace PrinoVex.Canteen.Controls;

public partial class CanteenSalesControl : ContentView
{
    private sealed partial class ccr
    {
        /// <summary>
        /// Returns a new grid on each call; the bindings name no source, so they resolve against
        /// the binding context the grid later receives.
        /// </summary>
        internal object LoadDataTemplate()
        {
            // The Star first column takes the leftover width, so the name absorbs long text while
            // the two Auto columns size to the quantity and price.
            var grid = new Grid
            {
                Padding = new Thickness(0),
                ColumnSpacing = 10,
                RowSpacing = 10,
                Margin = new Thickness(2),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
            };

            var nameLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.Teal,
                FontSize = 12,
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding(nameof(ReceiptItem.LineItemName)));
            grid.Add(nameLabel, 0, 0);

            var quantityLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.Teal,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 12,
            };
            quantityLabel.SetBinding(Label.TextProperty, new Binding(nameof(ReceiptItem.Quantity)));
            grid.Add(quantityLabel, 1, 0);

            var totalPriceLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.Teal,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 12,
            };
            // A missing key, or a found value that is not an IValueConverter, makes the as-cast
            // yield null, and the price then shows unconverted.
            totalPriceLabel.SetBinding(Label.TextProperty, new Binding(nameof(ReceiptItem.TotalPrice))
            {
                Converter = FindStaticResource("currencyConverter") as IValueConverter,
            });
            grid.Add(totalPriceLabel, 2, 0);

            return grid;
        }

        private object FindStaticResource(string key)
        {
            if (parentValues != null)
            {
                foreach (var parent in parentValues)
                {
                    // Entries of any other type map to null and are skipped.
                    ResourceDictionary resources = parent switch
                    {
                        VisualElement element => element.Resources,
                        Application application => application.Resources,
                        ResourceDictionary dictionary => dictionary,
                        _ => null,
                    };

                    // The first match wins, so earlier parentValues entries shadow later ones and
                    // the application.
                    if (resources != null && resources.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
            {
                return applicationValue;
            }

            // Null when no dictionary holds the key.
            return null;
        }
    }
}
