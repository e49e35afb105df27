/*
 * A row control for checking one ammunition record, where the user either confirms the current
 * amount or enters a correction. Confirming raises OnAmmunitionCorrect with the bound record.
 * Changing hides the confirm button, checks CorrectionAmount, asks the user to confirm, then
 * writes the amount into the bound record and raises OnAmmunitionChaged. Both bindable properties
 * bind two-way by default.
 */
using PrinoVex.Models;

namespace PrinoVex.GunCage.Controls;

public partial class SOD_AmmunitionCheckRowControl : ContentView
{
    #region Static fields

    public static readonly BindableProperty SelectedAmmunitionProperty;
    public static readonly BindableProperty CorrectionAmountProperty;

    #endregion

    #region Delegates

    public delegate void OnAmmunitionChangedHandler(SOD_AmmunitionCheckRowControl source, AmmunitionModel e);
    public delegate void OnAmmunitionCorrectHandler(SOD_AmmunitionCheckRowControl source, AmmunitionModel e);

    #endregion

    #region Events

    public event OnAmmunitionChangedHandler? OnAmmunitionChaged;
    public event OnAmmunitionCorrectHandler? OnAmmunitionCorrect;

    #endregion

    #region Class constructors

    static SOD_AmmunitionCheckRowControl()
    {
        // Because of the two-way default, clearing CorrectionAmount in MainLogic also clears the
        // value at the binding source.
        SelectedAmmunitionProperty = BindableProperty.Create(nameof(SelectedAmmunition), typeof(AmmunitionModel), typeof(SOD_AmmunitionCheckRowControl), defaultBindingMode: BindingMode.TwoWay, propertyChanged: SelectedAmmunitionPropertyChanged);
        CorrectionAmountProperty = BindableProperty.Create(nameof(CorrectionAmount), typeof(uint?), typeof(SOD_AmmunitionCheckRowControl), defaultBindingMode: BindingMode.TwoWay, propertyChanged: CorrectionAmountPropertyChanged);
    }

    public SOD_AmmunitionCheckRowControl()
    {
        InitializeComponent();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Shows a yes/no dialog naming the record and its old and new amounts. A "No" answer resets
    /// CorrectionAmount to null, which is the signal the change handler checks after awaiting this
    /// method.
    /// </summary>
    private async Task MainLogic()
    {
        var response = await App.Page.DisplayAlertAsync("Weet u het zeker?", $"Het aantal {SelectedAmmunition.ReceiptDetails} dient te worden geweizigd van {SelectedAmmunition.Amount} naar {CorrectionAmount}.", "Ja", "Nee");

        if (!response)
        {
            CorrectionAmount = null;
        }
    }

    private static void SelectedAmmunitionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    private static void CorrectionAmountPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    #endregion

    #region UI Logic

    private void ButtonAmmunitionCorrect_Clicked(object? sender, EventArgs e)
    {
        OnAmmunitionCorrect?.Invoke(this, SelectedAmmunition);
    }

    /// <summary>
    /// Disables and hides the confirm button first so the row cannot be confirmed while a change is
    /// in progress. Each early exit restores the button, but a completed change leaves it hidden.
    /// </summary>
    private async void ButtonAmmunitionChange_Clicked(object? sender, EventArgs e)
    {
        ButtonAmmunitionCorrect.IsEnabled = false;
        ButtonAmmunitionCorrect.IsVisible = false;

        if (CorrectionAmount is null || CorrectionAmount < 0)
        {
            await MainThread.InvokeOnMainThreadAsync(async () => await App.Page.DisplayAlertAsync("Foutmelding", "Correctie aantal is niet ingevuld.", "Terug"));
            ButtonAmmunitionCorrect.IsEnabled = true;
            ButtonAmmunitionCorrect.IsVisible = true;
            return;
        }

        // Runs on the main thread because it shows a dialog. The handler awaits it before reading
        // CorrectionAmount again.
        await MainThread.InvokeOnMainThreadAsync(MainLogic);

        if (CorrectionAmount is null)
        {
            ButtonAmmunitionCorrect.IsEnabled = true;
            ButtonAmmunitionCorrect.IsVisible = true;
            return;
        }

        // Changes the model object in place, so listeners get the same instance the binding holds.
        // For example, an Amount of 50 with a correction of 48 becomes 48 before
        // OnAmmunitionChaged fires.
        SelectedAmmunition.Amount = CorrectionAmount ?? SelectedAmmunition.Amount;
        OnAmmunitionChaged?.Invoke(this, SelectedAmmunition);
    }

    #endregion Methods

    #region Bindable Properties

    public AmmunitionModel SelectedAmmunition
    {
        get => (AmmunitionModel)GetValue(SelectedAmmunitionProperty);
        set => SetValue(SelectedAmmunitionProperty, value);
    }

    public uint? CorrectionAmount
    {
        get => (uint?)GetValue(CorrectionAmountProperty);
        set => SetValue(CorrectionAmountProperty, value);
    }

    #endregion
}
