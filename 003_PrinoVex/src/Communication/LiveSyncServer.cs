/*
 * Listens for refresh notifications arriving on a NetMQ reply socket and turns each recognised
 * message text into a parameterless event raised on this class. RunServerAsync hosts ServerAsync
 * inside a NetMQRuntime on a pool thread. ServerAsync connects to a local endpoint and reads an
 * identifier frame and a message frame. It then acknowledges the message and maps its text to one
 * of the events. The caller's token ends the receive loop, while _Cts, cancelled by
 * OnViewModelDisposed, stops the runtime. OnViewModelDisposed also drops every event subscriber.
 */
using Microsoft.Extensions.Logging;
using NetMQ;
using NetMQ.Sockets;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    // Event handlers
    private event CCDTASHandler? CCDTASChanged;
    /// <summary>
    /// ServerAsync raises each event for exactly one message text, always with this instance as
    /// sender and EventArgs.Empty, so handlers learn only which kind of refresh was asked for.
    /// </summary>
    private event MemberDataChangedHandler? MemberDataChanged;
    private event AttendanceDataChangedHandler? AttendanceDataChanged;
    private event UpdateGunCageDisplayMemberDataHandler? UpdateGunCageDisplayMemberData;
    private event UpdateGunCageDisplayWeaponDataHandler? UpdateGunCageDisplayWeaponData;
    private event UpdateGunCageDisplayShoppingBasketHandler? UpdateGunCageDisplayShoppingBasket;
    private event UpdateGunCageDisplayMolliePaymentHandler? UpdateGunCageDisplayMolliePayment;
    private event UpdateGunCageDisplayAlertMesssageHandler? UpdateGunCageDisplayAlertMesssage;
    private event UpdateSytarexTypesHandler? UpdateSytarexTypes;
    private event UpdateSytarexResultsHandler? UpdateSytarexResults;
    private event UpdateSytarexCardsHandler? UpdateSytarexCards;
    private event UpdateUserSettingsHandler? UpdateUserSettings;
    private event UpdateUserTagTypeHandler? UpdateUserTagTypes;
    private event UpdateUserTagHandler? UpdateUserTags;
    private event SaveSettingHandler? SaveSetting;

    /// <summary>
    /// Each ServerAsync call replaces it. RunServerAsync passes its token to the NetMQRuntime, and
    /// OnViewModelDisposed cancels it.
    /// </summary>
    private CancellationTokenSource? _Cts;

    private ResponseSocket? _ResponseSocket;

    private bool _ApplicationShutdownRequested = false;
    private readonly ILogger<LiveSyncServer> _Log;

    private async Task ServerAsync(CancellationToken ct)
    {
        App.Engine.LogHeading("Wait to receive data from Livesync...");
        _Cts = new CancellationTokenSource();
        _ResponseSocket?.Dispose();
        // The '>' prefix makes NetMQ connect rather than bind, so the sending peer owns the
        // loopback address on port 5557. This socket belongs to the method and is disposed at its
        // end.
        var routerClient = new ResponseSocket(">tcp://127.0.0.1:5557");

        while (!ct.IsCancellationRequested)
        {
            // Each notification is two frames: an identifier, used only in the log line, and the
            // message text. The more-frames flags are discarded. A REP socket must alternate
            // receive and send, which the reply below keeps.
            var (id, _) = await routerClient.ReceiveFrameStringAsync(ct);
            var (msg, _) = await routerClient.ReceiveFrameStringAsync(ct);

            // The guard skips building the interpolated string when Information logging is off.
            if (_Log.IsEnabled(LogLevel.Information))
            {
                _Log.LogInformation($"Notification Listener received: '{msg}' from '{id}'");
            }

            App.Engine.LiveSyncReceiveCompleted();
            App.Engine.LiveSyncSending();

            try
            {
                // The reply goes out before dispatch, so the requester is answered even when a
                // handler throws. The send result is not examined.
                var result = await routerClient.SendFrameAsync("Notification sent to registered SYTAREX clients");

                // Matching is exact and case-sensitive. Any other text raises nothing but has
                // still been acknowledged.
                switch (msg)
                {
                    case "RefreshCcdTas":
                        CCDTASChanged?.Invoke(this, EventArgs.Empty);
                        break;
                    case "RefreshMember":
                        MemberDataChanged?.Invoke(this, EventArgs.Empty);
                        break;

                    case "RefreshAttendance":
                        AttendanceDataChanged?.Invoke(this, EventArgs.Empty);
                        break;

                    case "RefreshGunCageDisplayMemberData":
                        UpdateGunCageDisplayMemberData?.Invoke(this, EventArgs.Empty);
                        break;
                    case "RefreshGunCageDisplayWeaponData":
                        UpdateGunCageDisplayWeaponData?.Invoke(this, EventArgs.Empty);
                        break;

                    case "RefreshGunCageDisplayShoppingBasket":
                        UpdateGunCageDisplayShoppingBasket?.Invoke(this, EventArgs.Empty);
                        break;

                    case "RefreshMolliePaymentStatus":
                        UpdateGunCageDisplayMolliePayment?.Invoke(this, EventArgs.Empty);
                        break;

                    case "RefreshGunCageDisplayAlertMesssage":
                        UpdateGunCageDisplayAlertMesssage?.Invoke(this, EventArgs.Empty);
                        break;

                    case "RefreshSytarexTypes":
                        UpdateSytarexTypes?.Invoke(this, EventArgs.Empty);
                        break;

                    case "RefreshSytarexResults":
                        UpdateSytarexResults?.Invoke(this, EventArgs.Empty);
                        break;

                    case "RefreshSytarexCards":
                        UpdateSytarexCards?.Invoke(this, EventArgs.Empty);
                        break;

                    case "RefreshUserSettings":
                        UpdateUserSettings?.Invoke(this, EventArgs.Empty);
                        break;

                    case "RefreshUserTagTypes":
                        UpdateUserTagTypes?.Invoke(this, EventArgs.Empty);
                        break;

                    case "RefreshUserTags":
                        UpdateUserTags?.Invoke(this, EventArgs.Empty);
                        break;

                    case "RefreshSetting":
                        SaveSetting?.Invoke(this, EventArgs.Empty);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures in the send or in any handler are logged, and the loop carries on with
                // the next receive. Exceptions from the two receives are not caught here.
                _Log.LogError(ex, "Error sending notification");
            }
        }

        routerClient.Dispose();
    }

    /// <summary>
    /// Resource cleanup
    /// </summary>
    public void OnViewModelDisposed(object fSource)
    {
        // Cancelling _Cts ends NetMQRuntime.Run in RunServerAsync, even while ServerAsync waits on
        // a receive.
        _Cts?.Cancel();

        // Setting each event to null removes all of its subscribers at once, so a message still
        // being processed raises nothing.
        CCDTASChanged = null;
        AttendanceDataChanged = null;
        MemberDataChanged = null;

        UpdateGunCageDisplayMemberData = null;
        UpdateGunCageDisplayWeaponData = null;
        UpdateGunCageDisplayShoppingBasket = null;
        UpdateGunCageDisplayMolliePayment = null;
        UpdateGunCageDisplayAlertMesssage = null;

        UpdateSytarexTypes = null;
        UpdateSytarexResults = null;
        UpdateSytarexCards = null;

        UpdateUserSettings = null;
        UpdateUserTags = null;
        UpdateUserTagTypes = null;

        SaveSetting = null;

        _Cts = null;
        _ResponseSocket = null;
    }

    public async Task RunServerAsync(CancellationToken fToken)
    {
        // NetMQ's async socket calls need a NetMQRuntime on the running thread. The using block
        // disposes it once Run returns.
        using (var per = new NetMQRuntime())
        {
            // Run blocks until its task finishes or the token is cancelled, so it is moved to a
            // pool thread and awaited rather than blocking the caller.
            await Task.Run(() =>
            {
                per.Run(_Cts!.Token, ServerAsync(fToken));
            });
        }
    }

    /// <summary>
    /// Only records the request in _ApplicationShutdownRequested and completes at once.
    /// </summary>
    private Task ApplicationShutdownRequested()
    {
        _ApplicationShutdownRequested = true;
        return Task.CompletedTask;
    }
}
