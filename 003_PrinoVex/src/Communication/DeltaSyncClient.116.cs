using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Handlers;
using PrinoVex.Views;
using Newtonsoft.Json;
using WebSocketSharp;
using ZstdSharp;
using Attendance = PrinoVex.Database.Models.Attendance;
using Timer = System.Timers.Timer;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    #region PROPERTIES, FIELDS & CONSTRUCTORS

    // Bubble event definition
    public event MessageCompleted OnBubbleMessage;

    #endregion PROPERTIES, FIELDS & CONSTRUCTORS

    #region BUBBLE EVENT FIRING

    /// <summary>
    /// Subscribers run synchronously on the caller's thread before the returned task completes; an
    /// exception thrown by a handler ends up in that task instead of propagating directly.
    /// </summary>
    private async Task BubbleOutEvents(Message message)
    {
        // With no subscribers attached, the message is dropped silently.
        OnBubbleMessage?.Invoke(message);
    }

    #endregion BUBBLE EVENT FIRING
}
