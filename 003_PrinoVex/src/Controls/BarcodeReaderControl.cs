/*
 * Checks typed or scanned member numbers from the entry field, asks the user to confirm them and
 * raises OnBarcodeScanned once the user accepts. ProcessBarcodeData reads BarcodeData and applies
 * the length rules from AllowClubNumbers. It parses the text, shows the confirmation alert on the
 * main thread and then either raises the event or rewrites the text and refocuses the entry.
 * ClearForUse and FocusBarcodeEntry reset the field after a failure or for the next entry.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Core.Platform;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Controls;

public partial class BarcodeReaderControl : ContentView
{
    private readonly ILogger<BarcodeReaderControl> _Logger;
    private readonly TriggerOnDelayCompleted waitForDataEntry = new TriggerOnDelayCompleted();

    public delegate void OnBarcodeScannedHandler(BarcodeReaderControl source, EventArgs e);

    /// <summary>
    /// Raised only after the user confirms the parsed number. The arguments are empty, so handlers
    /// read BarcodeData from the source control.
    /// </summary>
    public event OnBarcodeScannedHandler? OnBarcodeScanned;

    public static readonly BindableProperty BarcodeDataProperty = BindableProperty.Create
    (
        "BarcodeData",
        typeof(string),
        typeof(BarcodeReaderControl),
        defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay,
        validateValue: null,
        propertyChanged: BarcodeDataPropertyChanged,
        propertyChanging: null,
        coerceValue: null,
        defaultValueCreator: null
    );

    /// <summary>
    /// Defaults to true. When it is false, only text of 4 to 6 characters gets past the length
    /// check in ProcessBarcodeData.
    /// </summary>
    public static readonly BindableProperty AllowClubNumbersProperty = BindableProperty.Create
    (
        "AllowClubNumbers",
        typeof(bool),
        typeof(BarcodeReaderControl),
        defaultValue: true,
        defaultBindingMode: BindingMode.TwoWay,
        validateValue: null,
        propertyChanged: AllowClubNumbersPropertyChanged,
        propertyChanging: null,
        coerceValue: null,
        defaultValueCreator: null
    );

    public string BarcodeData
    {
        get => (string)GetValue(BarcodeDataProperty);
        set => SetValue(BarcodeDataProperty, value);
    }

    public bool AllowClubNumbers
    {
        get => (bool)GetValue(AllowClubNumbersProperty);
        set => SetValue(AllowClubNumbersProperty, value);
    }

    public BarcodeReaderControl()
    {
        InitializeComponent();
        // Replaces the null default, so the bound text starts as an empty string.
        SetValue(BarcodeDataProperty, string.Empty);
        waitForDataEntry.SetDelay(1000);
    }

    private static void BarcodeDataPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    private static void AllowClubNumbersPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    private async void ProcessBarcodeData()
    {
        int memberID = 0;
        bool isCorrect;

        // Text shorter than three characters ends processing silently, with no alert and no
        // clearing.
        if (string.IsNullOrWhiteSpace(BarcodeData) || BarcodeData.Length < 3)
            return;

        // With AllowClubNumbers false, "123" (length 3) gives -1 and "1234" is parsed. With it
        // true, every length of at least 3 is parsed.
        if ((BarcodeData.Length < 4 || BarcodeData.Length > 6) && !AllowClubNumbers)
        {
            memberID = -1;
        }
        else
        {
            try
            {
                // Non-numeric input or a value beyond int range throws here; the catch alerts,
                // logs and clears, then processing ends.
                memberID = int.Parse(BarcodeData);
            }
            catch (Exception ex)
            {
                DisplayEntryErrorAlert();
                _Logger.LogError(ex, "Parsing barcode failed.");
                ClearForUse();
                return;
            }
        }

        // The rejected-length case returns here and leaves the entered text in place.
        if (memberID == -1)
            return;

        isCorrect = true;
        // The keyboard and the alert must run on the main thread. isCorrect is written inside the
        // lambda and read only after the await completes.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            if (EntryBarcodeData.IsSoftKeyboardShowing())
                await HideKeyboard();

            isCorrect = await App.Page.DisplayAlertAsync("Kloppen de gegevens?", "Het ingevoerde KNSA nummer is: " + memberID.ToString() + ".\r\n\r\nIs dit correct?", "Ja", "Nee");
        });

        if (isCorrect)
        {
            OnBarcodeScanned?.Invoke(this, EventArgs.Empty);
            return;
        }

        // When the user answers no, the text is normalized from the parsed value. For example,
        // "042" becomes "42", "000" formats to an empty string under "###", and "001234" becomes
        // "1234".
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            if (AllowClubNumbers)
            {
                if (memberID < 999)
                    BarcodeData = memberID.ToString("###");
            }
            else if (memberID >= 1000 && memberID <= 999999)
            {
                BarcodeData = memberID.ToString();
            }

            FocusBarcodeEntry();
        });
    }

    public void ClearForUse()
    {
        try
        {
            BarcodeData = string.Empty;
            FocusBarcodeEntry();
        }
        catch (Exception ex)
        {
            _Logger.LogError(ex, "Error resetting the barcode data...");
        }
    }

    private static void DisplayEntryErrorAlert()
    {
        // This call is not awaited. The alert is queued and the caller continues, so ClearForUse
        // runs before the alert is dismissed.
        MainThread.BeginInvokeOnMainThread(async delegate
        {
            await App.Page.DisplayAlertAsync("Verkeerd gegevens gelezen", "Er is een verkeerde ingevoer gedaan, of u heeft te lang gewacht.", "Probeer opnieuw");
        });
    }

    private async Task HideKeyboard()
    {
        if (EntryBarcodeData.IsSoftKeyboardShowing())
            await EntryBarcodeData.HideKeyboardAsync(CancellationToken.None);
    }

    public void FocusBarcodeEntry()
    {
        // Focus is queued on the main thread, so callers running on other threads can use this
        // method.
        MainThread.BeginInvokeOnMainThread(delegate
        {
            this.EntryBarcodeData.Focus();
        });
    }
}
