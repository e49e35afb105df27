using PrinoVex.Controls;
using PrinoVex.CustomControls;
using PrinoVex.Data;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Shooting;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.ComponentModel;
using WinRT;

namespace PrinoVex.GunCage.Controls;

public partial class MunitionHandoutControl : ContentView
{
	public delegate void NextHandler(bool AmmunitionHandOut);
    private event NextHandler? Next;
	public delegate void OnItemsChangedHandler();
	private event OnItemsChangedHandler? OnItemsChanged;
    public MunitionHandoutControl()
    {
        try
        {
            InitializeComponent();
            SetValue(SelectedAmmunitionProperty, new AmmunitionModel());
			AmmunitionSelected = SelectedAmmunition.RowGuid == Guid.Empty ? false : true;
			_Log = ApplicationLogging.CreateLogger<MunitionHandoutControl>();

#if DEBUG
            if (IsIOS)
                EntrySearchProduct.IsVisible = true;
#endif
        }
        catch(Exception ex)
        {
			ShellMessageDialog.ShowAsync(ShellMessageDialog.DialogType.Exclamation, Shell.Current, "MunitionHandoutControl", ex.Message, Messages.MsgBoxBtn.Ok);
        }
    }
	private void InitializeComponent()
	{
		MunitionHandoutCtrl = this;

		Grid gridRoot = new Grid();
		gridRoot.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
		gridRoot.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

		Grid gridPage = new Grid();
		gridPage.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
		gridPage.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
		gridPage.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
		gridPage.Add(new Label() { Text = "Munitie uitgifte", FontSize = 60 }, 0, 0);

		Grid gridContent = new Grid() { ColumnSpacing = 10, Padding = new Thickness(10), RowSpacing = 10 };
		gridContent.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
		gridContent.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
		gridContent.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
		gridContent.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
		gridContent.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
		gridContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0) });
		gridContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

		GridAmmunition = new Grid() { RowSpacing = 10, ColumnSpacing = 10 };
		gridContent.Add(GridAmmunition, 0, 0);

		BoxView boxSelected = new BoxView() { HeightRequest = 1, Color = Colors.Black };
		boxSelected.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(AmmunitionSelected), BindingMode.TwoWay, source: MunitionHandoutCtrl));
		gridContent.Add(boxSelected, 0, 1);

		GridAmmunitionAmount = new Grid() { RowSpacing = 10, ColumnSpacing = 10 };
		gridContent.Add(GridAmmunitionAmount, 0, 2);

		BoxView boxLine = new BoxView() { HeightRequest = 1, Color = Colors.Black };
		gridContent.Add(boxLine, 2, 3);

		ButtonNext = new Button() { HeightRequest = 60, FontSize = 30, Text = "Kaarten uitgifte" };
		ButtonNext.Clicked += ButtonNext_Clicked;
		gridContent.Add(ButtonNext, 0, 4);

		EntrySearchProduct = new Entry() { Placeholder = "Zoek product...", IsVisible = true, Margin = new Thickness(5) };
		EntrySearchProduct.TextChanged += EntrySearchProduct_TextChanged;
		gridContent.Add(EntrySearchProduct, 0, 5);

		gridPage.Add(gridContent, 0, 1);
		gridRoot.Add(gridPage, 0, 0);
		Content = gridRoot;
	}
    private void FocusBarcode(int Delay)
    {
		MainThread.BeginInvokeOnMainThread(async () =>
		{
			if (Delay > 0)
                await Task.Delay(Delay);
			if (!EntrySearchProduct.IsFocused)
				EntrySearchProduct?.Focus();
		});
    }
    public bool AmmunitionSelected { get; set; } 
    public AmmunitionModel SelectedAmmunition { get { return (AmmunitionModel)GetValue(SelectedAmmunitionProperty); } }
    public uint AmmunitionQuantity { get { return (uint)GetValue(AmmunitionQuantityProperty); } }
    public GunCageShoppingBasketModel? GunCageShoppingBasket 
    { 
        get { return (GunCageShoppingBasketModel)GetValue(GunCageShoppingBasketProperty); }
        set
        {
			if (GunCageShoppingBasket != null)
				GunCageShoppingBasket.PropertyChanged -= GunCageShoppingBasket_PropertyChanged;
			SetValue(GunCageShoppingBasketProperty, value);
			if (value != null)
				value.PropertyChanged += GunCageShoppingBasket_PropertyChanged;
        }
    }
	public delegate void OnChangedHandler();
    async void GunCageShoppingBasket_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        OnItemsChanged?.Invoke();
    }

    /// <summary>
    /// Toon beschikbare munitietype
    /// </summary>
    async Task AmmunitionView(bool Training)
    {
		try
		{
			if (AvailableAmmunition.Count == 0)
			{
				AmmunitionRepository ammunitionRepository = new AmmunitionRepository();
                if(Training)
					AvailableAmmunition = (await ammunitionRepository.GetTrainingAmmunition(EntrySearchProduct.Text)).ToObservableCollection();
				else
                    AvailableAmmunition = (await ammunitionRepository.GetAmmunition(EntrySearchProduct.Text)).ToObservableCollection();

                int r = 0;
				int p = 0;
				GridAmmunition.Clear();
				GridAmmunition.RowDefinitions.Clear();
				while (r <= 50)
				{
					GridAmmunition.AddRowDefinition(new RowDefinition() { Height = GridLength.Auto });
					int c = 0;
					do
					{
						int i = (r * 3) + c;
						if (i < AvailableAmmunition.Count)
						{
							AmmunitionModel ammunition = AvailableAmmunition[(r * 3) + c];
							Grid grd = new Grid() { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
							grd.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
							grd.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

							GridAmmunition.Add(grd, c, r);
							BrivevioButton btnAmmunition = new BrivevioButton() { Text = ammunition.Name, BackgroundColor = ConvertToColor(ammunition.Color), RowGuid = ammunition.RowGuid, FontSize = 24, WidthRequest = IsMobile ? 300 : 450, Margin = 3 };
							btnAmmunition.Clicked += (s, e) => {SelectAmmunition(ammunition, btnAmmunition); };
							grd.Add(btnAmmunition, 0, 0);

							Label lbl = new Label() { HorizontalOptions = LayoutOptions.Center, Text = ammunition.AmountInStock.ToString(), FontSize = 24, TextColor = Colors.White };
							grd.Add(lbl, 0, 1);
							++p;
						}
						++c;
					}
					while (c < 3);
					++r;
				}
				AmmunitionAmountView();
				if (p == 0)
				{
					Label lblNoAmmunition = new Label() { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, Text = "Geen munitie beschikbaar.", Margin = new Thickness(5), FontSize = 16 };
					GridAmmunition.Add(lblNoAmmunition, 0, 0);
				}
			}
			else
				AmmunitionAmountView();
		}
		catch (Exception ex)
		{
            await ShellMessageDialog.ShowAsync(ShellMessageDialog.DialogType.Exclamation, Shell.Current, "MunitionHandoutControl", ex.Message, Messages.MsgBoxBtn.Ok);
        }
    }

    /// <summary>
    /// Toon de hoeveelheid munitie die toegekend kan worden
    /// </summary>
    void AmmunitionAmountView()
    {
        try
        {
            GridAmmunitionAmount.Clear();
            long AmmunitionAmount = SelectedAmmunition.Amount;
            GridAmmunitionAmount.AddRowDefinition(new RowDefinition() { Height = GridLength.Auto });
            GridAmmunitionAmount.AddRowDefinition(new RowDefinition() { Height = GridLength.Auto });

            int r = 0;
            int c = 0;
            do
            {
				long amount = SelectedAmmunition.AmountPerUnit * (r * 3 + c);
                if (amount <= AmmunitionAmount)
                {
					GridAmmunitionAmount.Add(new Label() { Text = "is gelijk aan", FontSize = 24 }, c, 0);
					uint i = (uint)(SelectedAmmunition.AmountPerUnit * (r * 3 + c));
					BrivevioButton brivevioButton = new BrivevioButton() { Text = i.ToString(), FontSize = 20, WidthRequest = 250, RowGuid = Guid.Empty };
					brivevioButton.Clicked += (s, e) => SelectAmmunitionAmount(brivevioButton);
					GridAmmunitionAmount.Add(brivevioButton, c, 1);  
                }
				++c;
			}
			while (c < 3);
        }
        catch {}
    }
	private void AddTrainingButton(BrivevioButton button, Grid target, int Row, int Column)
	{
		BrivevioButton btn = new BrivevioButton() { Text = "Training", RowGuid = Guid.Empty, FontSize = 20 };
		button = btn;
		button.Clicked += ButtonTraining_Clicked;
		target.Add(button, Row - 1, Column);
	}
	private async void ButtonTraining_Clicked(object? sender, EventArgs e)
	{
		_TrainingAmmunition = true;
		await AmmunitionView(true);
	}
	private void SelectAmmunitionAmount(BrivevioButton button)
	{
		if (_selectedButtonAmmunitionAmount != null)
		{
			_selectedButtonAmmunitionAmount.BorderColor = null;
			_selectedButtonAmmunitionAmount.BorderWidth = 0;
		}
		button.BorderColor = Colors.Green;
		button.BorderWidth = 4;
		_SelectedQuantity = uint.Parse(button.Text);
		AddToShoppingBasket(SelectedAmmunition, _SelectedQuantity, _TrainingAmmunition);

        _selectedButtonAmmunitionAmount = button;
    }
	private async void EntrySearchProduct_TextChanged(object? sender, TextChangedEventArgs e)
	{
		if (e.NewTextValue.Length == 1)
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				ButtonNext.Text = "Zoek product";
			});
		}
		else if (e.NewTextValue.Length == 0)
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				ButtonNext.Text = "Kaarten uitgifte";
			});
		}
		ButtonNext.BackgroundColor = Colors.DodgerBlue;
		AvailableAmmunition.Clear();
		await AmmunitionView(_TrainingAmmunition);
	}
	private async void ButtonNext_Clicked(object? sender, EventArgs e)
	{
		if (string.IsNullOrEmpty(EntrySearchProduct.Text))
        {
			if (GunCageShoppingBasket == null)
			{
				AddToShoppingBasket(SelectedAmmunition, _SelectedQuantity, _TrainingAmmunition);
				OnItemsChanged?.Invoke();
            }

			if (SelectedAmmunition == null || SelectedAmmunition.RowGuid == Guid.Empty)
				ShellMessageDialog.ShowAsync(ShellMessageDialog.DialogType.Stop, Shell.Current, "Foutmelding", "Er is nog geen munitie geselecteerd.");
			else if (_SelectedQuantity == 0)
				ShellMessageDialog.ShowAsync(ShellMessageDialog.DialogType.Stop, Shell.Current, "Foutmelding", "Er is geen hoeveelheid geselecteerd.");
			else if ((ulong)_SelectedQuantity <= SelectedAmmunition.Amount)
			{
				AmmunitionHandOut ammunitionHandOut = new AmmunitionHandOut(_SelectedQuantity, GunCageShoppingBasket!, SelectedAmmunition);
				await ammunitionHandOut.AmmunitionHandOutAsync(null);
                _selectedButtonAmmunitionAmount!.BorderColor = null;
                _selectedButtonAmmunitionAmount!.BorderWidth = 0;
				ClearContent();
				if(IsMobile)
					EntrySearchProduct.IsVisible = false;
				AmmunitionSelected = false;
				AvailableAmmunition.Clear();
				Next?.Invoke(ammunitionHandOut.AmmunitionHandedOut);
			}
			else
				ShellMessageDialog.ShowAsync(ShellMessageDialog.DialogType.Stop, Shell.Current, "Foutmelding", "Niet genoeg munitie op voorraad");
		}
		else
		{
			AvailableAmmunition.Clear();
			await AmmunitionView(_TrainingAmmunition);
        }
    }
    private void ClearContent()
    {
		ButtonNext.BackgroundColor = Colors.DodgerBlue;
		GridAmmunitionAmount.Clear();
        GridAmmunition.Clear();
        EntrySearchProduct.Text = "";
    }   

    /// <summary>
    /// Deze event wordt aangeroepen ten behoeve van het FormTabControl
    /// </summary>
    public event NextHandler OnNext
    { 
        add { Next = value; }
        remove { Next -= value; }
    }
}
