/*
 * Loads calibers, ammunition categories and the ammunition stock from App.Engine.Database, and
 * shows the stock as rows, each with an edit button, padded with blank rows to fill the visible
 * height. The database reads run off the UI thread, and each step that touches controls is sent to
 * the main thread. An edit form feeds CheckInput, which validates the entries and copies them into
 * AmmunitionStock. OnSaveCaliber then inserts or updates that record and rebuilds the list. The
 * calibers and ammunitionStock fields carry fetched data between Load and the rendering methods.
 */
using System.ComponentModel;
using PrinoVex.Database.Models;
using PrinoVex.GunCage.ViewModels;
using PrinoVex.Models;
using PrinoVex.Views;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.Popup;

namespace PrinoVex.GunCage.Controls;

public partial class AmmunitionManagementControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Load is started but not awaited, so the constructor returns before any data arrives, and
        /// the rows appear later when Load reaches its main-thread steps.
        /// </summary>
        public AmmunitionManagementControl()
        {
            InitializeComponent();

            Load();
        }
        
        /// <summary>
        /// Calibers are fetched before the combo boxes are filled, and the stock is fetched after.
        /// frameGrid is made visible before the rows are built because LoadAmmunitionStock reads
        /// its Height to work out the padding.
        /// </summary>
        private async Task Load()
        {
            calibers = await App.Engine.Database.GetCalibers();

            // The loaders touch controls, so they run on the main thread while the awaited
            // database call before them does not need to.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                LoadAmmunitionCategories();

                LoadCalibers();
            });
            ammunitionStock = await App.Engine.Database.GetAmmunitionStock();

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                frameGrid.IsVisible = true;

                await LoadAmmunitionStock();
            });
        }

        /// <summary>
        /// While stackLayoutAmmunition is cleared and refilled, the scroll view shows an invisible
        /// empty layout in its place. The rebuilt list is only put back once all rows and padding
        /// have been added.
        /// </summary>
        private async Task LoadAmmunitionStock()
        {
            // Returns while ammunitionStock is still unset, leaving the current rows as they are.
            if (ammunitionStock is null) return;
            stackLayoutAmmunition.Children.Clear();

            this.scrollView.Content = new VerticalStackLayout()
            {
                Opacity = 0
            };

            foreach (var item in ammunitionStock)
            {
                var grid = new Grid();

                var descriptionLabel = new Label 
                {
                     Text = $"{item.Description} {item.Grain} {item.Kaliber} ({item.Vendor})",
                     Style = (Style)Resources["labelMediumBold"],
                     VerticalTextAlignment = TextAlignment.Center,
                     Margin = new Thickness(5)
                };
                Grid.SetColumn(descriptionLabel, 0);

                var quantityLabel = new Label
                {
                     Text = $"(Aantal: {item.Quantity})",
                     Style = (Style)Resources["labelMediumBold"],
                     Margin = new Thickness(5)
                };
                Grid.SetColumn(quantityLabel, 1);

                var button = new Button()
                {
                    Text = "Bewerken",
                    Margin = new Thickness(5, 0, 5, 5),
                    BackgroundColor = Colors.Orange,
                    TextColor = Colors.White,
                    CornerRadius = 15
                };
                // When the control's BThemeIsLight is true and the button is enabled, the colours
                // are swapped to a white background with orange text. In every other case the
                // button keeps the orange and white set above.
                button.Triggers.Add(
                    new MultiTrigger(typeof(Button)) 
                    {
                        Conditions = 
                        {
                            new BindingCondition()
                            {
                                Binding = new Binding("BThemeIsLight", source: this),  
                                Value = true
                            },
                            new BindingCondition()
                            {
                                Binding = new Binding("IsEnabled", source: button),
                                Value = true
                            }
                        },                        
                        Setters =
                        {
                            new Setter
                            {
                                Property = Button.BackgroundColorProperty, Value = Colors.White
                            },
                            new Setter
                            {
                                Property = Button.TextColorProperty, Value = Colors.Orange
                            }
                        }
                    });
                // Each loop pass gets its own item variable, so every button opens the stock item
                // of its own row.
                button.Clicked += (s, e) => OnStockItemDoubleClick(item);                   

                // The row background comes from the ColorBackground2 resource. It falls back to
                // transparent when that resource is missing or is not a Color.
                var frame = new Frame
                {
                    Margin = new Thickness(5),
                    BackgroundColor = Colors.Transparent,
                    BorderColor = Colors.Transparent,
                    Padding = new Thickness(0),
                    Content = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        Margin = new Thickness(1, 1, 1, 3),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 0,
                        MinimumHeightRequest = 40,
                        BackgroundColor = Resources["ColorBackground2"] as Color ?? Colors.Transparent,
                        Children =
                        {
                            grid,
                            button
                        }
                    }
                };

                grid.Children.Add(descriptionLabel);
                grid.Children.Add(quantityLabel);

                _ = stackLayoutAmmunition.Children.Add(frame);                

                // Yields after each row so the loop does not hold the main thread for the whole
                // list at once.
                await Task.Yield();

                // The children were cleared above, so the count here is just the rows added, and
                // rendering stops after ten of them.
                if (stackLayoutAmmunition.Children.Count == 10) break;
            }

            // For example, with a frameGrid height of 550 the available height is 500. If 10 rows
            // measure 400 in total, each takes 40, so maxItems is 12 and 2 blank 40-high labels
            // are added.
            var availableHeight = this.frameGrid.Height - 50;

            var heightPerItem = stackLayoutAmmunition.Height / stackLayoutAmmunition.Children.Count;

            // Calculate the maximum number of items that can fit in the available height
            var maxItems = (int) Math.Floor(availableHeight / heightPerItem);

            var i = maxItems - stackLayoutAmmunition.Children.Count;                            
            while (i > 0)
            {
                Label padding = new()
                {
                    HeightRequest = 40
                };
                _ = stackLayoutAmmunition.Children.Add(padding);

                i--;
            }

            this.scrollView.Content = stackLayoutAmmunition;
        }

        /// <summary>
        /// Builds a record with fixed defaults: 1 per gun, 50 per unit, quantity 0 and price 75.
        /// The vendor depends on whether the caliber text starts with "9". The caliber lookup
        /// throws before anything is written, so an unknown caliber adds nothing. The new record is
        /// read back by description rather than by key.
        /// </summary>
        public static async Task<PrinoVex.Database.Models.Ammunition?> AddNewAmmunition(string description, string grain, string caliber)
        {
            var newAmmunition = new PrinoVex.Database.Models.Ammunition
            {
                AmountPerGun = 1,
                AmountPerUnit = 50,
                Caliber = caliber,
                Description = description,
                Grain = grain,
                Quantity = 0,
                Price = 75,
                Vendor = caliber.StartsWith("9") ? "DAG" : "Nammo",
                Barcode = "",
                DisplayOrder = 0,
                LimitedSupply = 0
            };

            _ = await App.Engine.Database.GetCaliberAsync(caliber) ?? throw new Exception($"Kaliber '{caliber}' staat nog niet in de database.");

            _ = await App.Engine.WriteAmmunition(newAmmunition);

            return await App.Engine.Database.GetAmmunitionItemByDescription(description);
        }

        private async Task<bool> CheckInput()
        {
            // The price is stored in hundredths, so an entry of 12.50 becomes 1250. Empty entries
            // are passed to the parser as an empty string.
            var price = ParseWithExtraDecimals(this.EntryPrice.Text ?? "") * 100;
            var ammunitionAmmount = ParseWithExtraDecimals(this.EntryAmmunitionAmmount.Text ?? "");
            var quantityPerUnit = ParseWithExtraDecimals(this.EntryQuantityPerUnit.Text ?? "");
            var barcode = this.EntryBarcode.Text;
            var vendor = this.EntryAmmunitionsVendor.Text;
            var description = this.EntryAmmunitionDescription.Text;
            var grain = this.EntryGrain.Text;
            var displayOrder = ParseWithExtraDecimals(this.EntryDisplayOrder.Text ?? "");
            // When nothing is selected, a fresh model is used instead of null.
            var caliber = comboBoxCaliber.SelectedItem as CaliberModel ?? new CaliberModel();
            var ammunitionCategory = comboBoxAmmunitionCategory.SelectedItem as AmmunitionCategoryModel ?? new AmmunitionCategoryModel();

            if (ammunitionCategory is null)
            {
                _ = await App.ShowPopUpAsync("Er is geen munitie categorie ingelezen", UI.Shared.AlertSoundEnum.Error, "Nieuwe munitie niet opslaan", ToolsPopUp.enmMessageType.OkOnly, 2, 0, autoClose: true);

                return false;
            }

            // A zero per-unit amount with a 13-character barcode gets a default. It becomes 1 when
            // the amount entry is read-only, and 50 otherwise.
            if (quantityPerUnit == 0 && barcode is not null && barcode.Length == 13)
            {
                quantityPerUnit = this.EntryAmmunitionAmmount.ReadOnly ? 1 : 50;
            }

            // This check runs after the barcode default, so a 13-character barcode can make up for
            // a zero per-unit amount but not for a zero price.
            if (quantityPerUnit == 0 || price == 0)
            {
                _ = await App.ShowPopUpAsync("Prijs of hoeveelheid mag niet nul zijn", UI.Shared.AlertSoundEnum.Error, "Nieuwe munitie niet opslaan", ToolsPopUp.enmMessageType.OkOnly, 2, 0, autoClose: true);

                return false;
            }

            // Fields are copied only after every check has passed, so a rejected input leaves
            // AmmunitionStock unchanged.
            this.AmmunitionStock.Price = price;
            this.AmmunitionStock.Amount = ammunitionAmmount;
            this.AmmunitionStock.AmountPerUnit = quantityPerUnit;
            this.AmmunitionStock.Barcode = barcode;
            this.AmmunitionStock.Vendor = vendor;
            this.AmmunitionStock.Description = description;
            this.AmmunitionStock.Grain = grain;
            this.AmmunitionStock.DisplayOrder = displayOrder;
            this.AmmunitionStock.Kaliber = caliber?.Description ?? "";
            // The category's RowGuid is stored as the record's category; the record keeps its own
            // RowGuid, which OnSaveCaliber uses to choose between insert and update.
            this.AmmunitionStock.AmmunitionCategoryRowGuid = ammunitionCategory.RowGuid;

            return true;
        }

        #region Save

        /// <summary>
        /// An empty RowGuid means the record has not been stored yet, so it is inserted and the
        /// returned model is used. Otherwise the record is updated in place.
        /// </summary>
        private async void OnSaveCaliber(object sender, EventArgs e)
        {
            try
            {
                if (!await CheckInput()) return;

                AmmunitionModel ammunition;

                if (this.AmmunitionStock.RowGuid == Guid.Empty)
                {
                    // new caliber
                    ammunition = await App.Engine.Database.AddAmmunitionAsync(this.AmmunitionStock);
                }
                else
                {
                    await App.Engine.Database.UpdateAmmunitionAsync(this.AmmunitionStock);
                    ammunition = this.AmmunitionStock;
                }

                if (ammunition.RowGuid != Guid.Empty)
                {
                    // For a limited-supply record, the item is also looked up by RowGuid in
                    // App.Current's database. If it is absent, RowGuid is cleared and it is added.
                    // If it is present, it is updated. If the lookup or update throws, the record
                    // is added again with a cleared RowGuid.
                    if (this.AmmunitionStock.LimitedSupply > 0)
                    {
                        try
                        {
                            var doubleCheckAmmunition = App.Current?.Database.GetAmmunitionItem(ammunition.RowGuid);
                            
                            if (doubleCheckAmmunition is null)
                            {
                                this.AmmunitionStock.RowGuid = Guid.Empty;

                                ammunition = App.Current?.Database.AddAmmunitionItem(this.AmmunitionStock) ?? throw new ArgumentNullException("no ammo");
                            }
                            else
                            {
                                _ = App.Current?.Database.UpdateAmmunitionItem(ammunition.RowGuid, this.AmmunitionStock);
                            }
                        }
                        catch(Exception )
                        {
                            this.AmmunitionStock.RowGuid = Guid.Empty;

                            ammunition = App.Current?.Database.AddAmmunitionItem(this.AmmunitionStock) ?? throw new ArgumentNullException("no ammo");
                        }                        
                    }
                }

                reloadButton.Focus();
            }
            catch (Exception ex)
            {
                // Any failure in validation or saving is shown as a popup. The reload below still
                // runs, so the list always shows what the database holds.
                _ = await App.ShowPopUpAsync(ex.Message, UI.Shared.AlertSoundEnum.Error);
            }

            ammunitionStock = await App.Engine.Database.GetAmmunitionStock();
            await LoadAmmunitionStock();
        }

        #endregion

        /// <summary>
        /// Resets the form to a fresh record, with each entry showing that record's values. Each
        /// combo box selects the entry whose RowGuid is empty, or nothing if there is none. Load
        /// then refetches calibers, categories and stock.
        /// </summary>
        private async Task OnClearAmmunition()
        {
            this.AmmunitionStock = GetNewAmmunitionStock();

            this.EntryPrice.Text = this.AmmunitionStock.Price.ToString();
            this.EntryAmmunitionAmmount.Text = this.AmmunitionStock.Amount.ToString();
            this.EntryQuantityPerUnit.Text = this.AmmunitionStock.AmountPerUnit.ToString();
            this.EntryBarcode.Text = this.AmmunitionStock.Barcode;
            this.EntryAmmunitionsVendor.Text = this.AmmunitionStock.Vendor;
            this.EntryAmmunitionDescription.Text = this.AmmunitionStock.Description;
            this.EntryGrain.Text = this.AmmunitionStock.Grain;
            this.EntryDisplayOrder.Text = this.AmmunitionStock.DisplayOrder.ToString();
            this.comboBoxCaliber.SelectedItem = this.CaliberList.FirstOrDefault(x => x.RowGuid == Guid.Empty);

            this.comboBoxAmmunitionCategory.SelectedItem = this.AmmunitionCategoryList.FirstOrDefault(x => x.RowGuid == Guid.Empty);

            await Load();
        }

        /// <summary>
        /// These are partial methods, so when no part of the class implements them, calls to them
        /// compile to nothing.
        /// </summary>
        partial void OnComboBoxAmmunitionCategorySelectionChanged();

        partial void OnComboBoxCaliberSelectionChanged();
    }
