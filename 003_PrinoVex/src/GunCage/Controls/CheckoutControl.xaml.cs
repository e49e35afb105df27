/*
 * Shows a shopping basket's receipt lines and total, and takes the operator through paying by
 * wallet balance, iDeal or cash before closing the sale. InitializeComponent builds the visual
 * tree in code. Status, alert, busy and card-reader overlays are stacked in one grid cell over the
 * checkout area. A host calls CheckoutGunCageShoppingBasket, which picks the payment buttons to
 * show and calls setMode. The button handlers then work on the GunCageShoppingBasket property,
 * FinishCheckout ends the sale, and observers learn of both through OnModeChanged and OnClosed.
 */
using System;
using System.Collections.ObjectModel;
using Syncfusion.Maui.ListView;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System.ComponentModel.DataAnnotations;
using PrinoVex.Models;
using PrinoVex.ControlsMobile;
using PrinoVex.Common;
using PrinoVex.Converters;
using Microsoft.Maui.Graphics;
using PrinoVex.SYTAREX.Controls;
using Microsoft.Maui.Platform;
using Syncfusion.Maui.Core;
using Microsoft.Maui.Layouts;
using PrinoVex.GunCage;

namespace PrinoVex.GunCage.Controls;

public partial class CheckoutControl : ContentView
{
	#region event handlers
	public class ClosedEventArgs : EventArgs
	{
		/// <summary>
		/// FinishCheckout sets this to true when either the payment-button row or the finalize row
		/// was visible at close.
		/// </summary>
		public bool IsDoorOpenend { get; set; }
	}
	public delegate void ClosedEventHandler(object source, ClosedEventArgs e);
	public event ClosedEventHandler OnClosed;
	
	public class ModeChangedEventArgs : EventArgs
	{
		public CheckoutControlMode NewMode { get; set; }
	}
	public delegate void ModeChangedEventHandler(object source, ModeChangedEventArgs e);
	public event ModeChangedEventHandler OnModeChanged;
	#endregion

    #region Enums
    /// <summary>
    /// Start resets the payment controls, and Mollie_iDealCheckout requests an iDeal payment;
    /// ManualCheckout and WalletCheckout are only announced through OnModeChanged.
    /// </summary>
    public enum CheckoutControlMode
    {
        Start,
        ManualCheckout,        
        WalletCheckout,
        Mollie_iDealCheckout
    } 
    #endregion

    #region properties

    public ObservableCollection<ReceiptItem> ReceiptItemList { get; set; }
    public GunCageShoppingBasketModel GunCageShoppingBasket { get; set; }
    /// <summary>
    /// The change notification lets the binding on the cash button follow this value.
    /// </summary>
    public bool ButtonCashPaymentIsVisible { get; set { field = value; OnPropertyChanged(); } }
    public bool ButtonPaymentProcessedIsVisible { get; set { field = value; OnPropertyChanged(); } }
    public bool ButtonFinalizeIsVisible { get; set; }
	public bool ButtonFinalizeIsEnabled { get; set; } = false;
    public bool SytarexCardReaderIsSaleMode { get; set; }
    public string Mollie_iDealBarcode { get; set; }
    public string BusyIndicatorTitle { get; set; }
    public bool BusyIndicatorRunning { get; set; }
    #endregion

    #region layout
    private SfListView ListReceiptItems;
    private StackLayout StackLayoutPaymentButtons;
    private Button ButtonPaymentProcessed;
    private Button ButtonPaymentIDeal;
    private Button ButtonPaymentCash;
    private StackLayout StackLayoutNoPayment;
    private Button ButtonFinalize;
    private PaymentStatusControl PaymentStatusCtrl;
    private AlertMessageControl AlertMessageCtrl;
    private SfBusyIndicator busyindicator;
    private SytarexCardControl SytarexCardCtrl;

    /// <summary>
    /// StackLayoutPaymentButtons and StackLayoutNoPayment both sit in checkout row 4, so their
    /// IsVisible values decide which one is seen. Every overlay shares rootGrid cell 0,0, and later
    /// additions draw above earlier ones.
    /// </summary>
    private void InitializeComponent()
    {
        var currencyConverter = new CurrencyToDouble();
        Resources = new ResourceDictionary();
        Resources.Add("currencyConverter", currencyConverter);

        var rootGrid = new Grid();
        rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

        // checkout area
        var checkoutGrid = new Grid { ColumnSpacing = 10, Padding = new Thickness(10) };
        checkoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        checkoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        checkoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        checkoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        checkoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        checkoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

        var headerBorder = new Border
        {
            BackgroundColor = Colors.Green,
            Stroke = Brush.Black,
            StrokeThickness = 4,
            Content = new Label
            {
                Text = "Totaal bedrag:",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Header, typeof(Label))
            }
        };
        checkoutGrid.Add(headerBorder, 0, 0);

        ListReceiptItems = new SfListView
        {
            AutoFitMode = AutoFitMode.DynamicHeight,
            IsScrollingEnabled = true,
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill
        };
        ListReceiptItems.SetBinding(SfListView.ItemsSourceProperty, new Binding(nameof(ReceiptItemList), source: this));
        ListReceiptItems.SelectionChanged += ListReceiptItems_SelectionChanged;
        checkoutGrid.Add(ListReceiptItems, 0, 1);

        // separator line
        var separatorGrid = new Grid { Padding = new Thickness(0), ColumnSpacing = 10, RowSpacing = 10, Margin = new Thickness(2) };
        separatorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        separatorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        separatorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        separatorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        separatorGrid.Add(new Label
        {
            Text = "",
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.Teal,
            FontSize = 21
        }, 0, 0);
        separatorGrid.Add(new Label
        {
            Text = "",
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.Teal,
            HorizontalOptions = LayoutOptions.End,
            HorizontalTextAlignment = TextAlignment.End,
            WidthRequest = 100,
            FontSize = 21
        }, 1, 0);
        separatorGrid.Add(new Label
        {
            Text = "---------",
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.Teal,
            HorizontalOptions = LayoutOptions.End,
            HorizontalTextAlignment = TextAlignment.End,
            WidthRequest = 100,
            FontSize = 21
        }, 2, 0);
        checkoutGrid.Add(separatorGrid, 0, 2);

        // total price
        var totalGrid = new Grid { Padding = new Thickness(0), ColumnSpacing = 10, RowSpacing = 10, Margin = new Thickness(2) };
        totalGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        totalGrid.Add(new Label
        {
            Text = "",
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.Teal,
            FontSize = 21
        }, 0, 0);
        totalGrid.Add(new Label
        {
            Text = "",
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.Teal,
            HorizontalOptions = LayoutOptions.End,
            HorizontalTextAlignment = TextAlignment.End,
            WidthRequest = 100,
            FontSize = 21
        }, 1, 0);
        var totalPriceLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.Teal,
            HorizontalOptions = LayoutOptions.End,
            HorizontalTextAlignment = TextAlignment.End,
            WidthRequest = 100,
            FontSize = 21
        };
        totalPriceLabel.SetBinding(Label.TextProperty, new Binding("GunCageShoppingBasket.TotalPrice", converter: currencyConverter, source: this));
        totalGrid.Add(totalPriceLabel, 2, 0);
        checkoutGrid.Add(totalGrid, 0, 3);

        // payment buttons
        StackLayoutPaymentButtons = new StackLayout { Orientation = StackOrientation.Horizontal, IsVisible = false, Spacing = 10 };

        ButtonPaymentProcessed = new Button { Text = "Betaal met tegoed" };
        ButtonPaymentProcessed.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ButtonPaymentProcessedIsVisible), source: this));
        ButtonPaymentProcessed.Clicked += ButtonPaymentProcessed_Clicked;
        StackLayoutPaymentButtons.Children.Add(ButtonPaymentProcessed);

        ButtonPaymentIDeal = new Button { Text = "Betaal met iDeal" };
        ButtonPaymentIDeal.Clicked += ButtonPaymentIDeal_Clicked;
        StackLayoutPaymentButtons.Children.Add(ButtonPaymentIDeal);

        ButtonPaymentCash = new Button { Text = "Betaal met contant" };
        ButtonPaymentCash.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ButtonCashPaymentIsVisible), source: this));
        ButtonPaymentCash.Clicked += ButtonPaymentCash_Clicked;
        StackLayoutPaymentButtons.Children.Add(ButtonPaymentCash);

        checkoutGrid.Add(StackLayoutPaymentButtons, 0, 4);

        StackLayoutNoPayment = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10 };
        ButtonFinalize = new Button { Text = "Afronden", FontSize = 40 };
        ButtonFinalize.Clicked += ButtonFinalize_Clicked;
        StackLayoutNoPayment.Children.Add(ButtonFinalize);
        checkoutGrid.Add(StackLayoutNoPayment, 0, 4);

        rootGrid.Add(checkoutGrid, 0, 0);

        // overlays
        PaymentStatusCtrl = new PaymentStatusControl { IsVisible = false };
        HandlerProperties.SetDisconnectPolicy(PaymentStatusCtrl, HandlerDisconnectPolicy.Manual);
        PaymentStatusCtrl.SetBinding(PaymentStatusControl.Mollie_iDealBarcodeProperty, new Binding(nameof(Mollie_iDealBarcode), source: this));
        PaymentStatusCtrl.SetBinding(PaymentStatusControl.TotalPriceProperty, new Binding("GunCageShoppingBasket.TotalPrice", source: this));
        PaymentStatusCtrl.Cancelled += PaymentStatusCtrl_OnCancelled;
        rootGrid.Add(PaymentStatusCtrl, 0, 0);

        AlertMessageCtrl = new AlertMessageControl();
        rootGrid.Add(AlertMessageCtrl, 0, 0);

        busyindicator = new SfBusyIndicator
        {
            AnimationType = AnimationType.Cupertino,
            SizeFactor = 1,
            WidthRequest = 400,
            HeightRequest = 400,
            FontSize = 30,
            IndicatorColor = Colors.White,
            TextColor = Colors.White,
            OverlayFill = new RadialGradientBrush(new GradientStopCollection
            {
                new GradientStop(new Color(0f, 0f, 0f, 1f), 0.1f),
                new GradientStop(new Color(0f, 0f, 0f, 1f), 0.3f),
                new GradientStop(Colors.Transparent, 0.5f)
            })
        };
        busyindicator.SetBinding(SfBusyIndicator.TitleProperty, new Binding(nameof(BusyIndicatorTitle), source: this));
        busyindicator.SetBinding(SfBusyIndicator.IsRunningProperty, new Binding(nameof(BusyIndicatorRunning), source: this));
        busyindicator.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(BusyIndicatorRunning), source: this));
        rootGrid.Add(busyindicator, 0, 0);

        SytarexCardCtrl = new SytarexCardControl();
        SytarexCardCtrl.SetValue(SytarexCardControl.SaleModeProperty, true);
        SytarexCardCtrl.SetValue(SytarexCardControl.ShowProperty, false);
        rootGrid.Add(SytarexCardCtrl, 0, 0);

        Content = rootGrid;
    }
    #endregion

    /// <summary>
    /// The visibility setters run after the tree exists, so the bound buttons pick up their initial
    /// state; the control then starts with an empty receipt list.
    /// </summary>
    public CheckoutControl()
    {
        InitializeComponent();

        ButtonPaymentProcessedIsVisible = false;
        ButtonPaymentIDealIsVisible = false;
        ButtonCashPaymentIsVisible = false;
        ButtonFinalizeIsVisible = true;

		recreateSortedItems();
    }

    public void CheckoutGunCageShoppingBasket(GunCageShoppingBasketModel gunCageShoppingBasket, CheckoutControlMode mode)
    {
		// Start only resets. For any other value the mode is derived from the basket instead of
		// taken from the argument. A zero or negative total skips the buttons and the mode change
		// and only enables finalizing.
		if (mode == CheckoutControlMode.Start)
		{
		    setMode(CheckoutControlMode.Start);
		}
		else
		{
            // 1. update payment buttons and choose the correct one
            if (gunCageShoppingBasket.TotalPrice > 0)
            {
                // Cash is offered for any positive total.
                ButtonCashPaymentIsVisible = true;

                // With a total of 12.50 and a wallet balance of 10, the wallet button stays hidden
                // and ManualCheckout is chosen. A balance of exactly 12.50 passes the >= test and
                // WalletCheckout is chosen. A null WalletInfo short-circuits before Balance is
                // read.
                ButtonPaymentProcessedIsVisible = (gunCageShoppingBasket.WalletInfo != null) && (gunCageShoppingBasket.WalletInfo.Balance >= gunCageShoppingBasket.TotalPrice);

                if (ButtonPaymentProcessedIsVisible)
                {
                    // 1a. automatically use wallet to pay if it has a high enough balance
                    setMode(CheckoutControlMode.WalletCheckout);
                }
                else
                {
                    // 1b. let the operator choose any other remaining payment method
                    setMode(CheckoutControlMode.ManualCheckout);
                }
            }

            // 2. wait for the completion of the payment
            ButtonFinalizeIsEnabled = (gunCageShoppingBasket.TotalPrice <= 0);
		}
    }

	/// <summary>
	/// Because this is async void, callers continue before an iDeal request finishes, and
	/// OnModeChanged for that mode is raised only after the request returns.
	/// </summary>
	protected async void setMode(CheckoutControlMode mode)
	{
		if (mode == CheckoutControlMode.Start)
		{
			// clear all checkout status controls
            ButtonCashPaymentIsVisible = false;
            ButtonPaymentIDealIsVisible = false; 
            ButtonPaymentProcessedIsVisible = false; 
            ButtonFinalizeIsEnabled = false;
			PaymentStatusCtrl.Clear();
		}
		else if (mode == CheckoutControlMode.Mollie_iDealCheckout)
		{
            ButtonCashPaymentIsVisible = false;
            ButtonPaymentIDealIsVisible = false; 
            ButtonPaymentProcessedIsVisible = false; 
			
			// 2a. iDeal
            string Mollie_iDealBarcode = await GunCageShoppingBasket.CreatePaymentiDeaL(BusyIndicatorTitle);
            // A null or empty barcode means no payment was created, so the operator is sent back
            // to manual checkout.
            if (!String.IsNullOrEmpty(Mollie_iDealBarcode))
            {
                ShowiDeal(
                    Mollie_iDealBarcode,
                    GunCageShoppingBasket.TotalPrice
                    );
				ButtonFinalizeIsEnabled = true;
            }
            else
			{
				// return to manual checkout
				setMode(CheckoutControlMode.ManualCheckout);
			}
		}
		
		// raise event
		if (OnModeChanged != null)
		{
			ModeChangedEventArgs e = new ModeChangedEventArgs();
			e.NewMode = mode;
			OnModeChanged(this, e);
		}
	}
	
    /// <summary>
    /// A free basket saves and prints its results here before it is cleared.
    /// </summary>
    protected async Task FinishCheckout()
    {
	    // A paid basket stored its score cards when it was booked; a free one stores them at its close.
	    if (GunCageShoppingBasket.TotalPrice <= 0)
	        await GunCageShoppingBasket.SaveAndPrintSytarexResults();
	    // clear any previous shopping baskets that might have been created and destroy the receipt item list
	    _ = GunCageShoppingBasket.ClearShoppingBasket(false);
		// ClearShoppingBasket is started without being awaited, so OnClosed can fire before it
		// completes.
		ReceiptItemList = null;

        // notify observers
        if (OnClosed != null)
        {
            ClosedEventArgs evt = new ClosedEventArgs { IsDoorOpenend = ((StackLayoutPaymentButtons.IsVisible == true) || (StackLayoutNoPayment.IsVisible == true))};
            OnClosed(this, evt);
        }
    }

    #region UI event handlers
    private void ListReceiptItems_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
    {
        // Only a single newly added item changes PaymentMethod; no addition or several additions
        // leave it as it was.
        if (!SytarexCardReaderIsSaleMode)   // don't allow selection changes while an SYTAREX card checkout is in progress
		{
			ReceiptItem item = (e.AddedItems.Count == 1) ? (ReceiptItem)e.AddedItems[0] : (ReceiptItem)null;
			if (item != null)
			{
				if (item.PaymentType == EnumPaymentType.credit)
				{
					PaymentMethod = EnumPaymentType.credit;
				}
				else
				{
					PaymentMethod = item.PaymentType;
				}
			}
		}
    }

    protected  async void ButtonPaymentProcessed_Clicked(object sender, EventArgs e)
    {
        BusyIndicatorTitle = "";

        BusyIndicatorRunning = true;
        // A successful wallet payment shows the tick and closes the checkout at once, with no
        // Afronden press. A failure leaves the buttons in place for a retry.
        bool success = await GunCageShoppingBasket.CreatePaymentWallet(ButtonPaymentProcessed.Text);
        BusyIndicatorRunning = false;
        if (success)
        {
            ShowPaymentProcessedTick(GunCageShoppingBasket.TotalPrice, EnumToStringConverter.GetPaymentTypeForLable(EnumPaymentType.credit));
            ButtonFinalizeIsEnabled = true;
            await FinishCheckout();
        }
        else
        {
            await App.Page.DisplayAlertAsync("Fout", "Betaling is niet gelukt. Probeer opnieuw.", "Okay");
        }
    }

    protected async void ButtonPaymentIDeal_Clicked(object sender, EventArgs e)
    {
        BusyIndicatorTitle = "";
        BusyIndicatorRunning = true;
        // The barcode is stored in the property bound to PaymentStatusCtrl. If no barcode comes
        // back, finalizing stays disabled.
        Mollie_iDealBarcode = await GunCageShoppingBasket.CreatePaymentiDeaL(ButtonPaymentIDeal.Text);
        BusyIndicatorRunning = false;
        if (!String.IsNullOrEmpty(Mollie_iDealBarcode))
        {
            ShowiDeal(
                Mollie_iDealBarcode,
                GunCageShoppingBasket.TotalPrice
                );
            ButtonFinalizeIsEnabled = true;
        }
        else
        {
            await App.Page.DisplayAlertAsync("Fout", "Betaling is niet gelukt. Probeer opnieuw.", "Okay");
        }
    }

    protected async void ButtonPaymentCash_Clicked(object sender, EventArgs e)
    {
        BusyIndicatorTitle = "";

        // Cash is recorded and persisted before the tick is shown, but the checkout stays open
        // until Afronden is pressed.
        GunCageShoppingBasket.PaymentType = EnumPaymentType.cash;
        await GunCageShoppingBasket.UpdateDatabaseAsync();

        // manually checkout
        ShowCashPaymentTick(GunCageShoppingBasket.TotalPrice);
        ButtonFinalizeIsEnabled = true;
    }

    protected async void ButtonFinalize_Clicked(object sender, EventArgs e)
    {
        await FinishCheckout();
    }

    /// <summary>
    /// Cancelling the status overlay ends the checkout the same way Afronden does, clearing the
    /// basket.
    /// </summary>
    private async void PaymentStatusCtrl_OnCancelled(PaymentStatusControl source, EventArgs e)
    {
        await FinishCheckout();
    }

	/// <summary>
	/// The collection is replaced rather than cleared, so holders of the old list keep its items.
	/// </summary>
	private void recreateSortedItems()
	{
		ReceiptItemList = new ObservableCollection<ReceiptItem>();
	}
    #endregion
}
