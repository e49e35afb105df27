/*
 * Abstract page base that queues its appearing and disappearing handlers on the app dispatcher,
 * builds the member, ammo and weapon info commands, and passes a detected QR code's text to
 * LoadCode2.
 */
using Camera.MAUI;
using CommunityToolkit.Mvvm.Input;

namespace PrinoVex.Pages;

public abstract partial class BaseContentPage : ContentPage
{
    private bool _isBackButtonRegistered;

    protected BaseContentPage() : base()
    {
        Appearing += (_, _) => Application.Current?.Dispatcher.Dispatch(OnBaseContentPageAppearing); 
        Disappearing += (_, _) => Application.Current?.Dispatcher.Dispatch(OnBaseContentPageDisappearing);

        MemberInfoAsyncCommand = new AsyncRelayCommand(OnMemberInfoLoad);
        AmmoInfoAsyncCommand = new AsyncRelayCommand(OnAmmoInfoLoad);
        WeaponInfoAsyncCommand = new AsyncRelayCommand(OnWeaponInfoLoad);
    }

    private void OnBarcodeDetected(object? sender, BarcodeEventArgs e)
    {
        // Only the first result is used; empty results, null text or a non-QR format are dropped.
        if (e.Result.Length <= 0) return;
        if(e.Result[0].Text == null) return;
        if(!e.Result[0].BarcodeFormat.Equals(ZXing.BarcodeFormat.QR_CODE)) return;
        // Queued on the page's dispatcher instead of running inside the detection event.
        Dispatcher.Dispatch(() => LoadCode2(e.Result[0].Text));
    }
}
