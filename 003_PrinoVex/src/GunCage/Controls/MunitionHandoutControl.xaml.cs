using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using PrinoVex.CustomControls;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Color = PrinoVex.CustomControls.Color;

namespace PrinoVex.GunCage.Controls;

public partial class MunitionHandoutControl : ContentView
{
    public async Task LoadBaseDataAsync()
    {
        try
        {
            await Task.Run(() => _LoadLock.WaitOne());

            AvailableAmmunition.Clear();

            AvailableAmmunition.AddRange(
                await AmmunitionTypeProvider.GetAll(isDeleted: false, showInGuncage: true));

            BuildAmmunitionButtonGrid();
        }
        finally
        {
            _LoadLock.Release();
        }
    }

    private void BuildAmmunitionButtonGrid()
    {
        GridAmmunition.Children.Clear();
        GridAmmunition.ColumnDefinitions.Clear();

        for (var index = 0; index < AvailableAmmunition.Count; index++)
        {
            if (index < 3)
                GridAmmunition.AddColumnDefinition(new ColumnDefinition { Width = GridLength.Star });

            var row = index / 3;
            var column = index % 3;
            var ammunition = AvailableAmmunition[index];

            var button = new BrivevioButton
            {
                Text = ammunition.ReceiptDetails,
                RowGuid = ammunition.RowGuid,
                Tag = ammunition,
                FontSize = 20d
            };
            button.Clicked += buttonAmmoType_Clicked;

            GridAmmunition.Add(button, column, row);
        }
    }

    private async Task _Reload(Ammunition ammunitionItem)
    {
        AmmunitionQuantity = 0;

        if (GridAmmunitionAmount.IsVisible == false) GridAmmunitionAmount.IsVisible = true;
        if (ButtonNext.IsVisible == false) ButtonNext.IsVisible = true;

        if (ammunitionItem == null || ammunitionItem.ToBeRemoved)
        {
            SelectedAmmunition = null;
            _Log.LogInformation("Ammunition item not found or is set to be removed. Reloading control.");
            return;
        }

        SelectedAmmunition = await AmmunitionProvider.GetByRowGuid(
            rowGuid: ammunitionItem.RowGuid,
            isDeleted: false);

        if (SelectedAmmunition == null)
        {
            _Log.LogWarning(
                "Selected ammunition with RowGuid {rowguid} not found. Setting SelectedAmmunition to null.",
                ammunitionItem.RowGuid);

            return;
        }

        _Log.LogInformation("Selected ammunition: {description}", SelectedAmmunition.Description);
    }

    private void buttonAmmoType_Clicked(object sender, EventArgs e)
    {
        if (sender is not BrivevioButton { Tag: Ammunition ammunitionItem })
            return;

        _TrainingAmmunition = SelectedAmmunition is { TrainingAmmunition: true };

        // Unselect last selected button.
        if (_selectedButtonAmmunitionType != null)
            _selectedButtonAmmunitionType.ResetColor();

        // Store selected button to be unselected later.
        _selectedButtonAmmunitionType = (BrivevioButton)sender;

        AvailableAmmunition.ForEach(action: async ammo =>
        {
            if (ammo.RowGuid == ammunitionItem.RowGuid)
            {
                ammo.Selected = true;

                _Log.LogInformation("Selected ammunition with RowGuid {rowguid}", ammo.RowGuid);

                await _Reload(ammunitionItem);
            }
            else
            {
                ammo.Selected = false;
            }
        });
    }

    private void _Log_It(string log)
    {
        MainThread.BeginInvokeOnMainThread(() => { Cage.Model.ScanLog.Add(log); });
    }

    private void QuantityEntryChanged(object sender, TextChangedEventArgs e)
    {
        if (SelectedAmmunition is null)
            return;

        AmmunitionSelected = new Conversion().ToBool(
            input: e.NewTextValue);

        AmmunitionQuantity = new Conversion().Round(
            unroundedQuantity: new Conversion().ToUInt32(
                input: e.NewTextValue));

        AmmunitionSelected = AmmunitionQuantity > 0;
    }


    private async void buttonAmmoQuantities_Clicked(object sender, EventArgs e)
    {
        if (sender is not BrivevioButton { Tag: AmmunitionTypeProperty tag } || SelectedAmmunition is null)
            return;

        if (_selectedButtonAmmunitionAmount != null)
        {
            _selectedButtonAmmunitionAmount.ResetColor();
            _selectedButtonAmmunitionAmount.IsBrivevioButtonSelected = false;
        }

        // Store selected button to be unselected later.
        _selectedButtonAmmunitionAmount = (BrivevioButton)sender;

        uint magSelection = uint.Parse(tag.Tag);

        _SelectedQuantity = (uint)SelectedAmmunition.MagazineCount.GetValueOrDefault(
            1); // need default value 1 for legacy ammo with single rounds.

        _SelectedQuantity = magSelection * _SelectedQuantity;

        _Log_It(log: $"[AmmunitionSelected - {SelectedAmmunition.ArticleNumber} / {magSelection}]");

        await _DoAmmoSelect();
    }

    private async Task _DoAmmoSelect()
    {
        if (!SelectedAmmunition.TrainingAmmunition &&
            _SelectedQuantity > ShootingAdministration.Shooter?.AmmunitionDeficit)
        {
            _Log_It(log: "[Ammunition deficit EXCEEDED, exiting.]");
            return;
        }

        if (AmmunitionQuantity == 0)
        {
            _StampCardToAmmunition();
        }
        else
        {
            var givenQuantity = _SelectedQuantity;
            _SelectedQuantity = AmmunitionQuantity + _SelectedQuantity;

            await _IsAmmunitionAvailable(
                quantity: givenQuantity);
        }
    }

    private void _StampCardToAmmunition(uint ammunitionQuantity = 0)
    {
        try
        {
            AmmunitionQuantity = _SelectedQuantity > 0
                ? _SelectedQuantity
                : ammunitionQuantity;

            _Log_It(log: $"[AmmunitionQuantity - {AmmunitionQuantity}]");

            AmmunitionSelected = AmmunitionQuantity > 0;
        }
        catch (Exception e)
        {
            BrivevioMessageBox.Show(
                caption: "Error", message: $"Interne fout: {e.Message}",
                icon: MessageBoxImage.Error);
        }
    }

    private async Task _IsAmmunitionAvailable(uint quantity)
    {
        _Log_It(log: $"[FindAmmunition - {SelectedAmmunition.ArticleNumber}]");

#if GUNCAGE_STUB
        _StampCardToAmmunition();
        return;
#endif

        var serviceResult = await SerialInterface.CommunicationInterface.SendRequest(
            request:
            $"FindAmmunition;{SelectedAmmunition.ArticleNumber};{quantity};Pistol",
            timeout: 3000);

        if (serviceResult.responseCode == ResponseCodes.OK)
        {
            _StampCardToAmmunition(ammunitionQuantity: quantity);
        }
        else if (serviceResult.responseString.Contains("FindAmmunitionResult;NoStock"))
        {
            var systemCountString = serviceResult.responseString.Substring(
                startIndex: serviceResult.responseString.IndexOf(
                    value: "#",
                    comparisonType: StringComparison.Ordinal) + 1);

            uint.TryParse(systemCountString, out var systemCount);

            _SelectedQuantity = systemCount;

            _StampCardToAmmunition(ammunitionQuantity: systemCount);

            MainThread.BeginInvokeOnMainThread(() =>
            {
                BrivevioMessageBox.Show(
                    caption: "Wapenverstrekking", message: $"{SelectedAmmunition.Description}\n\n" +
                                                           $"Hoeveelheid verstrekt!!\n" +
                                                           $"Aantal = {systemCount} stuks.",
                    icon: MessageBoxImage.Information);
            });
        }
        else
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                BrivevioMessageBox.Show(
                    caption: "Wapenverstrekking", message: $"{SelectedAmmunition.Description}\n\n" +
                                                           $"Niet beschikbaar, geen voorraad.",
                    icon: MessageBoxImage.Information);
            });
        }
    }

    private void EntrySearchProduct_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (e.NewTextValue != null && e.NewTextValue.Contains(value: "Execute"))
        {
            _OnTextChanged();
        }
        else
        {
            _TriggerClearBarcodeField.EnableControl();
            _TriggerFocusBarcode.DisableControl();
            EntrySearchProduct.Focus();
        }
    }

    private async void _OnTextChanged()
    {
        _Log.LogInformation("[Barcode input] Barcode scan started.");

        var maxLength = 31;

        const int Interval = 200;
        var elapsedTime = Interval;

        EntrySearchProduct.IsReadOnly = true;

        while (EntrySearchProduct.Text.Length < maxLength && elapsedTime <= 1000)
        {
            await Task.Delay(Interval);

            elapsedTime += Interval;
        }

        _Log.LogInformation("Barcode scan length: {textBarCode}", EntrySearchProduct.Text.Length);

        if (EntrySearchProduct.Text.Length == 0)
        {
            _Log.LogWarning("Empty barcode value.");
        }
        else if (EntrySearchProduct.Text.Length < 31)
        {
            _Log.LogWarning("Barcode value to short.");

            BrivevioMessageBox.Show(
                caption: "Barcode", message: $"Barcode value to short");
        }

        _Log.LogInformation(
            "[Barcode input] EntrySearchProduct_TextChanged_Mousepointer = {text}",
            EntrySearchProduct.Text);

        try
        {
            await _ProcessText();
        }
        catch (Exception exception)
        {
            _Log.LogError(
                exception: exception,
                message: "Subscribe event \"EntrySearchProduct_TextChanged\". Error: {error}",
                exception.Message);

            BrivevioMessageBox.Show(
                caption: "Error", message: $"Bericht: {exception.Message}",
                icon: MessageBoxImage.Error);
        }
        finally
        {
            _Log.LogInformation(
                "[EntrySearchProduct_TextChanged] scan duration: {scanDurationInMs} ms",
                elapsedTime);

            EntrySearchProduct.Text = string.Empty;
            EntrySearchProduct.IsReadOnly = false;

            FocusBarcode(1400);
        }
    }

    private async Task _ProcessText()
    {
        AmmunitionTypeProperty ammunitionProperty;
        try
        {
            ammunitionProperty = new AmmunitionTypeProperty
            {
                DeliveryDivisionRowGuid = GunCageShoppingBasket.DeliveryDivision.RowGuid,
                Tag = EntrySearchProduct.Text
            };

            var ammoItem = await AmmunitionProvider.GetByBarcode(
                ammunitionProperty: ammunitionProperty);

            if (ammoItem is null)
            {
                BrivevioMessageBox.Show(
                    caption: "Error",
                    message: "Munitie artikel niet gevonden of niet voorhanden.");
            }
            else
            {
                var found = AvailableAmmunition.FirstOrDefault(ammo => ammo.RowGuid == ammoItem.RowGuid);
                if (found is not null)
                {
                    _Log.LogInformation(
                        "Found existing component on display loaded with Ammunition properties: {ammoItem}",
                        ammoItem);

                    SelectedAmmunition = ammoItem;

                    EntrySearchProduct.Text = string.Empty;

                    return;
                }

                _Log.LogWarning(
                    "Could not find ammunition with barcode: {Barcode}",
                    ammunitionProperty.Tag);
            }
        }
        catch (Exception e)
        {
            _Log.LogError(
                message: "Probleem tijdens het verwerken van barcode, error: {Error}",
                e.Message);

            throw;
        }
    }

    private void EntrySearchProduct_Focused(object sender, FocusEventArgs e)
    {
        FocusBarcode(250);
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == "IsEnabled" && this.IsEnabled)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                OnItemsChanged?.Invoke(sender: this, EventArgs.Empty);

                FocusBarcode(250);
            });
        }
    }

    private void PresentationHeaderStart_Disposing(object sender, EventArgs e)
    {
        _Log.LogInformation(message: "Subscribe event \"MunitionHandoutCtrl_Disposing\".");

        OnItemsChanged = null;
    }

    private void MunitionHandoutCtrl_MeasureInvalidated(object sender, EventArgs e)
    {
        _Log.LogInformation(message: "Subscribe event \"MunitionHandoutCtrl_Disposing\".");
    }

    private void Ammunition_Clicked(object sender, EventArgs e)
    {
        if (_SelectedQuantity == 0)
        {
            _SelectedQuantity = 1;
        }

        _DoAmmoSelect();
    }

    private async Task ResetAsync()
    {
        _Log.LogInformation(message: "Reset munitie verstrekking model.");

        GridAmmunitionAmount.IsVisible = false;

        if (_selectedButtonAmmunitionType is not null)
        {
            _selectedButtonAmmunitionType.ResetColor();
            _selectedButtonAmmunitionType.IsBrivevioButtonSelected = false;
        }

        if (_selectedButtonAmmunitionAmount is not null)
        {
            _selectedButtonAmmunitionAmount.ResetColor();
            _selectedButtonAmmunitionAmount.IsBrivevioButtonSelected = false;
        }

        _SelectedQuantity = 0;

        SelectedAmmunition = null;

        AvailableAmmunition.ForEach(action: m => m.Selected = false);

        await LoadBaseDataAsync();
    }
}
