/*
 * Builds the checkout view in code: a header, a receipt list, a separator and a bound total, then
 * payment buttons and a finalize button that share the bottom row. Payment status, alert and busy
 * overlays are stacked in the same cell of an outer grid, and all bindings take this control as
 * their source.
 */
using PrinoVex.ControlsMobile;
using PrinoVex.Converters;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.ListView;

namespace PrinoVex.Canteen.Controls
{
    public partial class CheckoutControl : ContentView
    {
        private CheckoutControl CheckoutCtrl;
        private SfListView ListReceiptItems;
        private StackLayout StackLayoutPaymentButtons;
        private Button ButtonPaymentProcessed;
        private Button ButtonPaymentIDeal;
        private Button ButtonPaymentCash;
        private Button ButtonPaymentManagement;
        private StackLayout StackLayoutNoPayment;
        private Button ButtonFinalize;
        /// <summary>
        /// Starts hidden, and its handler disconnect policy is set to manual.
        /// </summary>
        private PaymentStatusControl PaymentStatusCtrl;
        private AlertMessageControl AlertMessageCtrl;
        private SfBusyIndicator busyindicator;

        public CheckoutControl()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            CheckoutCtrl = this;

            var currencyConverter = new CurrencyToDouble();
            Resources = new ResourceDictionary();
            Resources.Add("currencyConverter", currencyConverter);

            var mainGrid = new Grid();
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            mainGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));

            var contentGrid = new Grid
            {
                ColumnSpacing = 10,
                Padding = new Thickness(10)
            };
            contentGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            contentGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            contentGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            contentGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            contentGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

            // Header with the total amount caption
            var headerLabel = new Label
            {
                Text = "Totaal bedrag:",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            headerLabel.FontSize = Device.GetNamedSize(NamedSize.Header, typeof(Label));
            var headerBorder = new Border
            {
                BackgroundColor = Colors.Green,
                Stroke = Brush.Black,
                StrokeThickness = 4,
                Content = headerLabel
            };
            Grid.SetRow(headerBorder, 0);
            Grid.SetColumn(headerBorder, 0);
            contentGrid.Children.Add(headerBorder);

            // Receipt items
            ListReceiptItems = new SfListView
            {
                AutoFitMode = AutoFitMode.DynamicHeight,
                IsScrollingEnabled = true,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(ListReceiptItems, 1);
            Grid.SetColumn(ListReceiptItems, 0);
            ListReceiptItems.SetBinding(SfListView.ItemsSourceProperty, new Binding("ReceiptItemList", source: this));
            ListReceiptItems.SelectionChanged += ListReceiptItems_SelectionChanged;
            ListReceiptItems.ItemTemplate = new DataTemplate(LoadReceiptItemTemplate);
            contentGrid.Children.Add(ListReceiptItems);

            Label CreateTotalLabel(string text, int column, bool alignEnd)
            {
                var label = new Label
                {
                    Text = text,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Colors.Teal,
                    FontSize = 21
                };
                if (alignEnd)
                {
                    label.HorizontalOptions = LayoutOptions.End;
                    label.HorizontalTextAlignment = Microsoft.Maui.TextAlignment.End;
                    label.WidthRequest = 100;
                }
                Grid.SetRow(label, 0);
                Grid.SetColumn(label, column);
                return label;
            }

            Grid CreateTotalGrid(int row)
            {
                var grid = new Grid
                {
                    Padding = new Thickness(0),
                    ColumnSpacing = 10,
                    RowSpacing = 10,
                    Margin = new Thickness(2)
                };
                grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
                grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
                Grid.SetRow(grid, row);
                Grid.SetColumn(grid, 0);
                return grid;
            }

            // Separator line above the total
            var separatorGrid = CreateTotalGrid(2);
            separatorGrid.Children.Add(CreateTotalLabel("", 0, false));
            separatorGrid.Children.Add(CreateTotalLabel("", 1, true));
            separatorGrid.Children.Add(CreateTotalLabel("---------", 2, true));
            contentGrid.Children.Add(separatorGrid);

            // Total price
            var totalGrid = CreateTotalGrid(3);
            totalGrid.Children.Add(CreateTotalLabel("", 0, false));
            totalGrid.Children.Add(CreateTotalLabel("", 1, true));
            var totalPriceLabel = CreateTotalLabel(null, 2, true);
            totalPriceLabel.SetBinding(Label.TextProperty, new Binding("CanteenShoppingBasket.TotalPrice", converter: currencyConverter, source: this));
            totalGrid.Children.Add(totalPriceLabel);
            contentGrid.Children.Add(totalGrid);

            // Payment buttons
            StackLayoutPaymentButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };
            Grid.SetRow(StackLayoutPaymentButtons, 4);
            Grid.SetColumn(StackLayoutPaymentButtons, 0);

            ButtonPaymentProcessed = new Button { Text = "Betaal met tegoed" };
            ButtonPaymentProcessed.SetBinding(VisualElement.IsVisibleProperty, new Binding("ButtonPaymentProcessedIsVisible", source: this));
            ButtonPaymentProcessed.Clicked += ButtonPaymentProcessed_Clicked;
            StackLayoutPaymentButtons.Children.Add(ButtonPaymentProcessed);

            ButtonPaymentIDeal = new Button { Text = "Betaal met iDeal" };
            ButtonPaymentIDeal.SetBinding(VisualElement.IsVisibleProperty, new Binding("ButtonPaymentIDealIsVisible", source: this));
            ButtonPaymentIDeal.Clicked += ButtonPaymentIDeal_Clicked;
            StackLayoutPaymentButtons.Children.Add(ButtonPaymentIDeal);

            ButtonPaymentCash = new Button { Text = "Betaal met contant" };
            ButtonPaymentCash.SetBinding(VisualElement.IsVisibleProperty, new Binding("ButtonCashPaymentIsVisible", source: this));
            ButtonPaymentCash.Clicked += ButtonPaymentCash_Clicked;
            StackLayoutPaymentButtons.Children.Add(ButtonPaymentCash);

            ButtonPaymentManagement = new Button { Text = "Bestuursrekening" };
            ButtonPaymentManagement.SetBinding(VisualElement.IsVisibleProperty, new Binding("ButtonPaymentManagementIsVisible", source: this));
            ButtonPaymentManagement.Clicked += ButtonPaymentManagement_Clicked;
            StackLayoutPaymentButtons.Children.Add(ButtonPaymentManagement);

            contentGrid.Children.Add(StackLayoutPaymentButtons);

            // Finalize button
            StackLayoutNoPayment = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };
            Grid.SetRow(StackLayoutNoPayment, 4);
            Grid.SetColumn(StackLayoutNoPayment, 0);

            ButtonFinalize = new Button
            {
                Text = "Afronden",
                FontSize = 40
            };
            ButtonFinalize.Clicked += ButtonFinalize_Clicked;
            StackLayoutNoPayment.Children.Add(ButtonFinalize);

            contentGrid.Children.Add(StackLayoutNoPayment);

            Grid.SetRow(contentGrid, 0);
            Grid.SetColumn(contentGrid, 0);
            mainGrid.Children.Add(contentGrid);

            // Payment status overlay
            PaymentStatusCtrl = new PaymentStatusControl();
            Grid.SetRow(PaymentStatusCtrl, 0);
            Grid.SetColumn(PaymentStatusCtrl, 0);
            HandlerProperties.SetDisconnectPolicy(PaymentStatusCtrl, HandlerDisconnectPolicy.Manual);
            PaymentStatusCtrl.OnCancelled += PaymentStatusCtrl_OnCancelled;
            PaymentStatusCtrl.SetBinding(PaymentStatusControl.Mollie_iDealBarcodeProperty, new Binding("Mollie_iDealBarcode", source: this));
            PaymentStatusCtrl.SetBinding(PaymentStatusControl.TotalPriceProperty, new Binding("CanteenShoppingBasket.TotalPrice", source: this));
            PaymentStatusCtrl.IsVisible = false;
            mainGrid.Children.Add(PaymentStatusCtrl);

            // Alert messages
            AlertMessageCtrl = new AlertMessageControl();
            Grid.SetRow(AlertMessageCtrl, 0);
            Grid.SetColumn(AlertMessageCtrl, 0);
            mainGrid.Children.Add(AlertMessageCtrl);

            // Busy indicator
            busyindicator = new SfBusyIndicator();
            Grid.SetRow(busyindicator, 0);
            Grid.SetColumn(busyindicator, 0);
            busyindicator.SetBinding(SfBusyIndicator.TitleProperty, new Binding("BusyIndicatorTitle", source: this));
            busyindicator.SetBinding(SfBusyIndicator.IsRunningProperty, new Binding("BusyIndicatorRunning", source: this));
            busyindicator.AnimationType = AnimationType.Cupertino;
            busyindicator.SizeFactor = 1;
            busyindicator.WidthRequest = 400;
            busyindicator.FontSize = 30;
            busyindicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("BusyIndicatorRunning", source: this));
            busyindicator.HeightRequest = 400;
            busyindicator.IndicatorColor = Colors.White;
            busyindicator.TextColor = Colors.White;

            var overlayBrush = new RadialGradientBrush();
            overlayBrush.GradientStops.Add(new GradientStop(new Color(0f, 0f, 0f, 1f), 0.1f));
            overlayBrush.GradientStops.Add(new GradientStop(new Color(0f, 0f, 0f, 1f), 0.3f));
            overlayBrush.GradientStops.Add(new GradientStop(Colors.Transparent, 0.5f));
            busyindicator.OverlayFill = overlayBrush;
            mainGrid.Children.Add(busyindicator);

            Content = mainGrid;
        }
    }
}
