/*
 * A MAUI view that hands out a gun-cage weapon. It loads the cards linked to the selected weapon
 * into a list. Choosing one opens a popup that scans a card by barcode, and the handout button is
 * enabled only if the scanned card matches the basket's card. A handout asks the operator to
 * confirm the KNSA pass was taken in, then writes two history records, first for the order card
 * and then for the weapon card, and finally marks the weapon in use. The methods share the basket
 * and two cancellation sources, one for reader loops and one for the confirmation alert.
 */
using PrinoVex.Database.Models;
using NewRelic.MAUI.Plugin;
using Syncfusion.Maui.Popup;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Maui.Controls.Shapes;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponsHandoutControl : ContentView
{
	/// <summary>
	/// Holds the selected weapon, caliber, card GUIDs, card model and handout time that every step
	/// reads or writes.
	/// </summary>
	public GunCageShoppingBasket GunCageShoppingBasket { get; set; }

	/// <summary>
	/// Cancels the card-reader loops started by the two wait methods; each call replaces it, and
	/// Reset cancels the current one.
	/// </summary>
	private CancellationTokenSource _cts;
	/// <summary>
	/// Token for the KNSA-pass confirmation alert. WaitForCardInfoToBeRead cancels it after
	/// scanning, so HandoutWeapon creates a fresh one before reusing it.
	/// </summary>
	public CancellationTokenSource _cts_alert_messages = new CancellationTokenSource();

	public WeaponsHandoutControl()
	{
		InitializeComponent();

		// Gives the control its own basket from GunCageShoppingBasket.New() when none has been
		// assigned.
		if( GunCageShoppingBasket == null)
            GunCageShoppingBasket = GunCageShoppingBasket.New();

    }

    /// <summary>
    /// Being async void, exceptions from the database call cannot be awaited or caught by the
    /// caller. Without a selected weapon the list is set to empty.
    /// </summary>
    public async void LoadWeapons()
    {
        List<SytarexCards> sytarexCards = new List<SytarexCards>();

        if (GunCageShoppingBasket.WeaponRowGuid != Guid.Empty)
        {
            // The cutoff is 18 months before the current local time, for example 2025-07-10 gives
            // 2024-01-10.
            sytarexCards = await App.Engine.Database.GetSytarexCardsForWeaponCompareIgnoreMemberWithinRangeFromDateTime(GunCageShoppingBasket.WeaponRowGuid, DateTime.Now.AddMonths(-18));
        }

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // The list drives UI, so it is set on the main thread. A null result becomes an empty
            // list and any other result is copied into a new list.
            SytarexCardsListControl.sytarexCards = sytarexCards != null ? new List<SytarexCards>(sytarexCards) : new List<SytarexCards>();
        });
    }

    public async Task ResetControl()
    {

    }

    /// <summary>
    /// Disables the button for the whole handout to block a second press. The finally block
    /// re-enables it after success, failure, early return or an exception.
    /// </summary>
    private async Task HandoutWeaponAndMoveNext()
    {
        ((VisualElement)ButtonHandoutWeapon).IsEnabled = false;

        try
        {
            // Returns silently without a weapon, so HandoutWeapon's "no weapon" alert is not shown
            // on this path.
            if (Guid.Empty == GunCageShoppingBasket.WeaponRowGuid)
                return;

            if (await HandoutWeapon())
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    // Clears the card list once the handout is stored and before MoveNext.
                    SytarexCardsListControl.sytarexCards = new List<SytarexCards>();
                });

                MoveNext();
            }
            else
            {
                // A failed handout clears the caliber in the basket.
                GunCageShoppingBasket.CaliberRowGuid = Guid.Empty;
            }
        }
        finally
        {
            ((VisualElement)ButtonHandoutWeapon).IsEnabled = true;
        }
    }

    /// <summary>
    /// Returns true once both history records are saved. The SaveWeapon response is not inspected,
    /// so its outcome does not change the result.
    /// </summary>
    public async Task<bool> HandoutWeapon()
    {
        if (Guid.Empty == GunCageShoppingBasket.WeaponRowGuid)
        {
            await Generic.DisplayAlert("Geen wapen geselecteerd!", "Selecteer eerst een wapen voor het order!", "Ok");
            return false;
        }

        try
        {
            if (_cts_alert_messages.IsCancellationRequested)
                _cts_alert_messages = new CancellationTokenSource();
            // A "no" answer returns false before anything is saved. A cancelled wait surfaces as
            // OperationCanceledException and also returns false.
            if (await AlertMessageCtrl.WaitForResponse("Heeft u de KNSA-pas ingenomen?", Microsoft.Maui.Graphics.Colors.Green, _cts_alert_messages.Token, true) == false)
                return false;

            var responseHandoutHistory = await App.Engine.Database.SaveWeaponHandoutHistory(new WeaponHandoutHistoryModel
            {
                WeaponRowGuid = GunCageShoppingBasket.WeaponRowGuid,
                ApparatusRowGuid = GeneralSettings.GeneralSettingsModel.ApparatusRowGuid,
                sytarexCardUID = GunCageShoppingBasket.CardInOrderGuid,
                CaliberRowGuid = GunCageShoppingBasket.CaliberRowGuid,
            });

            // If the order-card record fails, the weapon-card record and the weapon update are
            // skipped.
            if (responseHandoutHistory.SaveStatus != SaveWeaponHandoutHistoryResponse.eSaveStatus.SAVE_SUCCESS)
            {
                Debug.WriteLine(responseHandoutHistory.SaveStatus);

                await Generic.DisplayAlert("Firearm distribution", "Send data failed. Try again later.");
                return false;
            }

            responseHandoutHistory = await App.Engine.Database.SaveWeaponHandoutHistory(new WeaponHandoutHistoryModel
            {
                WeaponRowGuid = GunCageShoppingBasket.WeaponRowGuid,
                ApparatusRowGuid = GeneralSettings.GeneralSettingsModel.ApparatusRowGuid,
                sytarexCardUID = GunCageShoppingBasket.CardWeaponGuid, // sytarexCardGuid, weapon guid card
                CaliberRowGuid = GunCageShoppingBasket.CaliberRowGuid,
            });

            if (responseHandoutHistory.SaveStatus == SaveWeaponHandoutHistoryResponse.eSaveStatus.SAVE_SUCCESS)
            {
                // Marks the weapon InUse, with the basket's handout time as LastReceived and the
                // weapon card as CardUid.
                var response = await App.Engine.Database.SaveWeapon(new PrinoVex.Models.WeaponsModel
                {
                    rowguid = GunCageShoppingBasket.WeaponRowGuid,
                    InUse = true,
                    LastReceived = GunCageShoppingBasket.DateTimeOfHandout,
                    CardUid = GunCageShoppingBasket.CardWeaponGuid
                }, false);

                return true;
            }
            else
            {
                Debug.WriteLine(responseHandoutHistory.SaveStatus);

                await Generic.DisplayAlert("Firearm distribution", "Send data failed. Try again later.");
                return false;
            }
        }
        catch (OperationCanceledException)
        {
            return false;
        }
        catch (Exception err)
        {
            // Any other error is shown to the operator, written to the console and sent to New
            // Relic as an "Error" event keyed by the method label.
            Generic.ShowMessageBox("Wapen uitgifte probleem", err.Message);
            ConsoleWrite(err.Message, err.StackTrace);

            var attributes = new Dictionary<string, object> {
                    { "AddWeaponDialog.HandoutWeapon()", err.Message }
                };
            NewRelic.MAUI.Plugin.NewRelic.RecordCustomEvent("Error", attributes);

            return false;
        }
    }

    private async Task<bool> WaitForCardToBePlacedOnReader(string _message, int timeout)
    {
        var Parameters = new Dictionary<string, object>
        {
            { "sytarexCard", "sytarexCard" },
        };
        var popup = new CustomPopup(this, this.GetType().FullName, "CardToBePlacedOnReader", Parameters);

        _cts = new CancellationTokenSource();

        // A background loop keeps calling the HCE card read until the popup reports a response,
        // then re-enables the button on the main thread.
        _ = Task.Run(async () =>
        {
            while (popup.ShowResponse == false)
            {
                await App.Engine.Cards.HCEReadDESFireEV2Card(false, String.Format("NOTICE: {0}", _message), _cts.Token);
            }

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                ((VisualElement)ButtonHandoutWeapon).IsEnabled = true;
            });

        });

        var res = await this.ShowPopupAsync(popup);

        // Stops the read loop once the popup has returned.
        _cts.Cancel();

        if (res.Result == null) return false;
        // Returns true only when the first result value equals "ok", ignoring case.
        if (((string)res.Result.FirstOrDefault().Value).ToLower() == "ok") return true;
        return false;
    }

    /// <summary>
    /// Cancels whichever reader loop is currently using _cts.
    /// </summary>
    public void Reset()
    {
        if (_cts != null && _cts.Token.CanBeCanceled) { _cts.Cancel(); }
    }

    /// <summary>
    /// Runs the pass-confirmation alert in the background. Answering "no" closes the popup.
    /// Meanwhile the barcode lookup runs while popup.ShowResponse is false.
    /// </summary>
    private async Task<bool> WaitForCardInfoToBeRead()
    {
        var Parameters = new Dictionary<string, object>
        {
            { "WeaponHandout", "WeaponHandout" },
            { "GunCageShoppingBasket", GunCageShoppingBasket },
            { "ctrs", this}
        };

        var popup = new CustomPopup(this, string.Concat(this.GetType().FullName, ".WeaponHandoutCardInformation"), "WeaponHandoutCardInformation", Parameters);

        _cts_alert_messages = new CancellationTokenSource();

        _ = Task.Run(async () =>
        {
            bool result = await AlertMessageCtrl.WaitForResponse("Heeft u de KNSA-pas ingenomen?", Microsoft.Maui.Graphics.Colors.Green, _cts_alert_messages.Token, true);
            if (result == false)
            {
                popup.Close();
            }
        });

        _cts = new CancellationTokenSource();

        // From cards window.
        var Response = await App.Engine.Cards.LookforCardWithBarcodeReader(() => popup.ShowResponse == false, _cts.Token);

        if (Response.Success)
        {
            // Message "Jansen,Piet" shows "Piet Jansen". A message with no comma falls back to the
            // card text before the first '|'.
            string[] name = Response.Message.Split(',');
            string card = Response.Card.Split('|').First();

            // visible sytarexCard detail information
            var LabelInfo = popup.FindByName("labelSytarexCard") as Label;
            LabelInfo.IsVisible = false;

            if (name != null && name.Length >= 2)
                LabelInfo.Text = String.Format("{0} {1}", name[1], name[0]);
            else
                LabelInfo.Text = String.Format("{0}", card);

            LabelInfo.IsVisible = true;
        }


        // Cleanup runs in this order: stop the reader, close the popup, cancel the alert. This
        // runs even when no card was found.
        _cts.Cancel();

        popup.Close();
            
        _cts_alert_messages.Cancel();

        if (Response.Success)
        {
            // Compares the full Response.Card with the basket's card uid. For card "ABC|1" the
            // label shows "ABC", but the comparison uses "ABC|1".
            if (GunCageShoppingBasket.SytarexCardModel.uid == Response.Card)
            {
                var attributes = new Dictionary<string, object> {
                    { "sytarexCardGuid", GunCageShoppingBasket.CardInOrderGuid },
                    { "apparatusRowGuid", GeneralSettings.GeneralSettingsModel.ApparatusRowGuid },
                    { "eventCode", EventCodeModel.CARD_SEARCH_FAILED + EventCodeModel.SYTAREX_CARD_NOT_FOUND }
                };

                NewRelic.MAUI.Plugin.NewRelic.RecordCustomEvent(PrinoVex.Models.EventModel.CARD_SEARCH, attributes);

                return true;
            }
            else
            {
                var attributes = new Dictionary<string, object> {
                    { "sytarexCardGuid", GunCageShoppingBasket.CardInOrderGuid },
                    { "apparatusRowGuid", GeneralSettings.GeneralSettingsModel.ApparatusRowGuid },
                    { "eventCode", EventCodeModel.CARD_SEARCH_FAILED + EventCodeModel.SYTAREX_CARD_NOT_FOUND }
                };

                NewRelic.MAUI.Plugin.NewRelic.RecordCustomEvent(PrinoVex.Models.EventModel.CARD_SEARCH, attributes);
                return false;
            }
                
        }
        return false;
    }

    /// <summary>
    /// The new modifier hides the inherited PropertyChanged. Subscribers using a reference of this
    /// type attach to this separate event.
    /// </summary>
    public new event PropertyChangedEventHandler? PropertyChanged;

    private async void OnSytarexCardsSelectionChanged(object sender, EventArgs e)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            ((VisualElement)ButtonHandoutWeapon).IsEnabled = false;
        });

        // Stored before the null check, so clearing the selection also clears CardInOrderGuid and
        // leaves the button disabled.
        GunCageShoppingBasket.CardInOrderGuid = SytarexCardsListControl.carduid;

        if(SytarexCardsListControl.carduid == null)
            return;

        // Enables the button only when the scanned card matches. Otherwise it shows a long toast
        // on the main thread.
        if (await WaitForCardInfoToBeRead() != false)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                ((VisualElement)ButtonHandoutWeapon).IsEnabled = true;
            });
        }
        else
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                Toast.Make("Pas niet gevonden.", ToastDuration.Long, 25).Show();
            });
        }
    }
}
