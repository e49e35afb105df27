/*
 * Runs a start-of-day ammunition stock count. On construction it loads every ammunition type from
 * the database on a background task, sorts the types by description and shows them in a list
 * beside a numeric keypad. Choosing a row binds the keypad to that ammunition, and a row's own
 * correction books the difference between the counted and the stored amount straight away. The
 * ready button asks for confirmation, writes the keypad amount as a stock movement for the chosen
 * ammunition, and pops the page only when that write did not throw.
 */
using System.Collections.ObjectModel;
using PrinoVex.Models;
using PrinoVex.GunCage.PageViewModels;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.ListView;

namespace PrinoVex.GunCage;

public partial class StartOfDayAmmunitionPage : ContentPage
{
    event FinishedHandler Finished;
    readonly  ILogger<StartOfDayAmmunitionPage> _Log;
    private   readonly StartOfDayAmmunitionPageViewModel _PageViewModel;
    /// <summary>
    /// Keypad whose BindingContext becomes the chosen row's AmmunitionModel, so it supplies both
    /// the amount and the target of the ready button's write.
    /// </summary>
    private   PrinoVex.Controls.NumericControl NumericCtrl;
    private   SfListView listViewAmmunitionCheck;

    public StartOfDayAmmunitionPage()
	{
        InitializeComponent();
        
        _Log = App.Logger.CreateLogger<StartOfDayAmmunitionPage>();
        _Log.LogDebug(nameof(StartOfDayAmmunitionPage) + ".InitializeComponent : Done");
        
        _PageViewModel = new StartOfDayAmmunitionPageViewModel();
        _PageViewModel.LoadingDone += _PageViewModel_LoadingDone;
        _PageViewModel.LoadingStarted += _PageViewModel_LoadingStarted;

        // Replaces the context InitializeComponent set, so the list's AmmunitionList binding
        // resolves against this view model.
        BindingContext = _PageViewModel;
        _Log.LogDebug(nameof(StartOfDayAmmunitionPage) + ".BindingContext: Done");
        
        // Loading starts on a thread-pool thread and is not awaited, which is why the UI
        // assignment is marshalled to the main thread and OnAppearingAsync catches every exception
        // itself.
        Task.Run(OnAppearingAsync);
}

    private void InitializeComponent()
    {
        Resources = new ResourceDictionary
        {
            { "currencyConverter", new PrinoVex.Converters.CurrencyToDouble() }
        };

        Title = "Munitie voorraad controle";
        NavigationPage.SetHasBackButton(this, false);
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior { IsVisible = false, IsEnabled = false });
        BindingContext = new StartOfDayAmmunitionPageViewModel();

        var grid = new Grid
        {
            Padding = new Thickness(10),
            RowDefinitions = { new RowDefinition(GridLength.Star) },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
        };

        NumericCtrl = new PrinoVex.Controls.NumericControl
        {
            Padding = new Thickness(20),
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetRow(NumericCtrl, 0);
        Grid.SetColumn(NumericCtrl, 1);
        grid.Children.Add(NumericCtrl);

        listViewAmmunitionCheck = new SfListView
        {
            AutoFitMode = AutoFitMode.DynamicHeight,
            IsScrollingEnabled = true,
            IsStickyHeader = true,
            HeaderTemplate = CreateAmmunitionHeaderTemplate(),
            ItemTemplate = CreateAmmunitionRowTemplate()
        };
        Grid.SetRow(listViewAmmunitionCheck, 0);
        Grid.SetColumn(listViewAmmunitionCheck, 0);
        listViewAmmunitionCheck.SetBinding(SfListView.ItemsSourceProperty, new Binding(nameof(StartOfDayAmmunitionPageViewModel.AmmunitionList)));
        grid.Children.Add(listViewAmmunitionCheck);

        // The count is booked and the page closed from here: the back button is hidden.
        var buttonReady = new Button { Text = "Gereed", VerticalOptions = LayoutOptions.End };
        buttonReady.Clicked += async (_, _) => await ProcessStockCount(NumericCtrl);
        Grid.SetColumn(buttonReady, 1);
        grid.Children.Add(buttonReady);

        Content = grid;
    }
    
    private void _PageViewModel_LoadingStarted()
    {
        _Log.LogDebug($"{nameof(_PageViewModel_LoadingStarted)} : Page is in loading mode");
        
    }
    
    
    private void _PageViewModel_LoadingDone()
    {
        _Log.LogDebug($"{nameof(_PageViewModel_LoadingDone)} : Page is NOT in loading mode");
        
    }
    

    async Task OnAppearingAsync()
    {
        _Log.LogDebug($"{nameof(OnAppearingAsync)} : Calling procedure LoadJgnDataList");
        
        // Nothing observes the task from Task.Run, so a failure here is only logged and the list
        // stays empty.
        try
        {
            await LoadAmmunitionsList();
            
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, $"{nameof(OnAppearingAsync)} : Loading the ammunition list failed");
            
        }
            
    }


    protected async Task LoadAmmunitionsList()
    {
        ObservableCollection<PrinoVex.Models.AmmunitionModel> AllItems = new ObservableCollection<PrinoVex.Models.AmmunitionModel>();

        // The collection was just created empty, so the load always runs.
        if (AllItems.Count==0)
        {
            _Log.LogDebug($"Loading AmmunitionMoveItems :: DataStore.AmmunitionTypesList iss empty, loading data");
            AllItems = await ListAmmunitions();
            _Log.LogDebug($"Loading AmmunitionMoveItems :: Done :: Count {AllItems.Count}");
            
        }
        
        foreach (PrinoVex.Models.AmmunitionModel item in AllItems)
        {
            await AddAmmunitionCheckItem(item);
            _Log.LogDebug($"Loading AmmunitionMoveItems :: Added Ammunition {item.Description} to the stock check list");
        }
        
        // Both the view model's list and ItemsSource are set on the main thread, sorted by
        // Description, for example "B" before "C" whatever order the database returned.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            _PageViewModel.AmmunitionList = new ObservableCollection<AmmunitionModel>(AllItems.OrderBy(p => p.Description));
            
            listViewAmmunitionCheck.ItemsSource = _PageViewModel.AmmunitionList;
        });
    }

    private async Task AddAmmunitionCheckItem(AmmunitionModel AmmunitionM)
    {
        _Log.LogDebug($"{nameof(AddAmmunitionCheckItem)} : Instantiating ammunition");
        
        _Log.LogDebug($"{nameof(AddAmmunitionCheckItem)} : Preloading the control done");
    }

    /// <summary>
    /// The count is confirmed first; the stock write is then awaited and the page closes only
    /// when the write has succeeded.
    /// </summary>
    private async Task ProcessStockCount(PrinoVex.Controls.NumericControl NumericCtrl)
    {
        var answer = await DisplayAlert("Voorraad bijwerken", "Heeft zojuist geteld en weten alles zeker?", "Ja", "Nee");
        if (!answer)
        {
            return;
        }

        try
        {
            // A throw here shows the failure alert and keeps the page open, so the count can be
            // retried.
            await WriteStockMovementAsync(NumericCtrl);
        }
        catch (Exception)
        {
            await DisplayAlert("Voorraad bijwerken", "Het bijwerken van de voorraad is mislukt.", "OK");
            return;
        }

        ClosePage();
    }

    private void ClosePage()
    {
        // The pop is started but not awaited, so the caller continues at once.
        Navigation.PopAsync();
    }

    private async Task WriteStockMovementAsync(PrinoVex.Controls.NumericControl NumericCtrl)
    {
        _Log.LogDebug($"{nameof(WriteStockMovementAsync)} : Start");
        
        // A keypad value of 0 writes nothing and returns normally, so ProcessStockCount still
        // closes the page.
        if (NumericCtrl.KeyPadNumber < 1)
        {
            _Log.LogDebug($"{nameof(WriteStockMovementAsync)} : Numeric control value is less than 1 : Exit");
           return;
        }
        
        try
        {
            // The cast needs a row to have been chosen first; otherwise the cast or the member
            // access throws, which is logged and rethrown to ProcessStockCount.
            AmmunitionModel ammo = (AmmunitionModel)NumericCtrl.BindingContext;
            
            _Log.LogDebug($"{nameof(WriteStockMovementAsync)} : Writing stock data for ammunition {ammo.Description}");
    
            // Passes true, the same flag the row correction passes when the counted amount exceeds
            // the stock.
            await ammo.WriteStockMovement(true, NumericCtrl.KeyPadNumber);
            _Log.LogInformation($"Logged stock data for ammunition {ammo.Description}");
            
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, $"{nameof(WriteStockMovementAsync)} : Writing the stock movement failed");
            throw;
            
        }
    }

    private async void ConfirmAndClose()
    {
        // Asks the same question as ProcessStockCount but closes without writing any stock.
        var answer = await DisplayAlert("Voorraad bijwerken", "Heeft zojuist geteld en weten alles zeker?", "Ja", "Nee");
        
        // Answering "Nee" leaves the page open.
        if (answer)
        {
            ClosePage();
        }
        
    }

    delegate void FinishedHandler();

    /// <summary>
    /// Every ammunition type in stock, as models for the count.
    /// </summary>
    private static async Task<ObservableCollection<AmmunitionModel>> ListAmmunitions()
    {
        var list = new ObservableCollection<AmmunitionModel>();
        // Each record is converted and awaited one at a time, in database order; the sorting
        // happens later.
        foreach (Database.Models.Ammunition ammunition in await App.Engine.Database.GetAmmunitionForSale(true))
            list.Add(await AmmunitionModel.Convert(ammunition));
        return list;
    }

    /// <summary>
    /// A row was chosen: the keypad counts for its ammunition.
    /// </summary>
    private void SOD_AmmunitionCheckRowControl_OnAmmunitionChanged(Controls.SOD_AmmunitionCheckRowControl source, AmmunitionModel ammunition)
        => NumericCtrl.BindingContext = ammunition;

    /// <summary>
    /// The counted amount of a row differs from the stock: the difference is booked as a stock
    /// movement.
    /// </summary>
    private async void SOD_AmmunitionCheckRowControl_OnAmmunitionCorrect(Controls.SOD_AmmunitionCheckRowControl source, AmmunitionModel ammunition)
    {
        // Returns when the row holds no uint correction amount, so nothing is booked.
        if (source.CorrectionAmount is not uint counted)
            return;
        // With 12 counted and 10 stored the difference is 2, giving WriteStockMovement(true, 2);
        // with 7 counted it is -3, giving (false, 3), and equal amounts write nothing.
        int difference = (int)counted - (int)ammunition.Amount;
        if (difference != 0)
            await ammunition.WriteStockMovement(difference > 0, Math.Abs(difference));
    }
}
