/*
 * Runs one delta synchronisation as a client. ClientAsync fills the send queue with a fixed series
 * of table requests that ends in ConnectionClose, then hands over to the base SyncClient, and
 * ProcessResponse handles each reply as it comes back. Replies whose authentication token differs
 * from the engine's communications password are dropped. The rest are dispatched on their request
 * ID to the save method for that table. The GetAvailableMemberGuids reply fans out into batched
 * member-data requests added to the queue, and the ConnectionOpen and ConnectionClose replies
 * drive private events that report progress, stop the client and raise the public completion
 * events.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using System.Net;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Logger for this class, created from the engine's log factory when the client is constructed.
    /// </summary>
    private readonly ILogger<DeltaSyncClient> _Log;

    public DeltaSyncClient()
    {
        _Log = App.Engine.LogFactory.CreateLogger<DeltaSyncClient>();
        App.Engine.Log(LogLevel.Information, "Uitvoeren van Delta sync client", _LocalIP, _RemoteIP);
    }

    #region interface IClient

    /// <summary>
    /// Raised from OnReceiveCompleted, together with OnDeltaSyncCompleted, after DeltaSyncCompleted
    /// has been set to true.
    /// </summary>
    public event DeltaSyncCompletedHandler? Completed;

    public event DeltaSyncCompletedHandler? OnDeltaSyncCompleted;

    /// <summary>
    /// True once every reply up to ConnectionClose has been stored.
    /// </summary>
    public bool DeltaSyncCompleted { get; private set; }
    #endregion

    /// <summary>
    /// Counts authenticated replies; ClientAsync resets it to zero and ProcessResponse increments
    /// it before dispatching each reply.
    /// </summary>
    private int _Count;
    /// <summary>
    /// Raised on the ConnectionClose reply just before ReceiveCompletedEvent; handled by
    /// OnCommunicationCompleted.
    /// </summary>
    private event EventHandler? CompletedEvent;
    /// <summary>
    /// Raised on the ConnectionOpen reply; handled by OnConnected.
    /// </summary>
    private event EventHandler? ConnectedEvent;
    private event EventHandler? ReceiveCompletedEvent;

    /// <summary>
    /// Stores each reply of the server: the rows of the table the request named, saved as
    /// received from the network so that they are not sent on again.
    /// </summary>
    protected override async Task ProcessResponse((string, bool) result)
    {
        try
        {
            var message = Receive(result.Item1);
            // A null token compares greater than zero for string.CompareTo, so a reply without a
            // token also takes this path.
            if (App.Engine.CommunicationsPassword.CompareTo(message.AuthenticationToken) != 0)
            {
                _Log.LogDebug("({ip}) DeltaSync_Client: Authentication token mismatch.", _RemoteIP);
                // The early return still passes through finally, so the ready flag is raised even
                // for a rejected reply.
                return;
            }

            // Only replies that passed the token check are counted.
            _Count++;
            var db = App.Engine.Database;
            switch (message.RequestID)
            {
                case "Response_ConnectionOpen":
                    ConnectedEvent?.Invoke(this, EventArgs.Empty);
                    break;
                // The two events fire in this order, so the engine sees the send phase completed
                // and receiving reported before the client is stopped and the run marked complete.
                case "Response_ConnectionClose":
                    CompletedEvent?.Invoke(this, EventArgs.Empty);
                    ReceiveCompletedEvent?.Invoke(this, EventArgs.Empty);
                    break;
                case "Response_GetAvailableMemberGuids":
                    // The "?? new()" turns a JSON null into an empty list; LoadMemberDataAsync
                    // then queues a single GetMemberData request with an empty array.
                    await LoadMemberDataAsync(JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(message.Data) ?? new());
                    break;
                // Both the final member batch and the full blocks of members are stored by the
                // same method from the raw JSON payload.
                case "Response_GetMemberData":
                case "Response_GetMemberDataBlock10":
                    await SaveShooterData(message.Data);
                    break;
                case "Response_GetWalletTransactionHistory":
                    // Wallet history is passed to the engine as one list, while sales history
                    // below is stored row by row.
                    await App.Engine.PP_UpdateWalletTransactionHistory(Rows<WalletTransactionHistory>(message), true);
                    break;
                case "Response_GetSalesDataHistory":
                    foreach (var item in Rows<SalesDataHistory>(message)) await App.Engine.PP_UpdateSalesDataHistory(item, true);
                    break;
                case "Response_GetAttendanceHistory": foreach (var item in Rows<AttendanceHistory>(message)) await db.SaveAttendanceHistory(item, true); break;
                case "Response_GetCallibers": foreach (var item in Rows<Caliber>(message)) await db.SaveCaliber(item, true); break;
                case "Response_GetCalliberTypes": foreach (var item in Rows<CaliberTypes>(message)) await db.SaveCaliberType(item, true); break;
                case "Response_GetAmmunitionCategories": foreach (var item in Rows<AmmunitionCategories>(message)) await db.SaveAmmunitionCategory(item, true); break;
                case "Response_GetAmmunition": foreach (var item in Rows<Ammunition>(message)) await db.SaveAmmunition(item, true); break;
                case "Response_GetAttendanceStartingFrom": foreach (var item in Rows<Attendance>(message)) await db.SaveAttendance(item, true); break;
                case "Response_GetAttendanceStatusType": foreach (var item in Rows<AttendanceStatusType>(message)) await db.SaveAttendanceStatusType(item, true); break;
                case "Response_GetMemberCategories": foreach (var item in Rows<MemberCategories>(message)) await db.SaveMemberCategories(item, true); break;
                case "Response_GetTarget": foreach (var item in Rows<Target>(message)) await db.SaveTarget(item, true); break;
                case "Response_GetUserRoles": foreach (var item in Rows<UserRoles>(message)) await db.SaveUserRole(item, true); break;
                case "Response_GetWeaponCategory": foreach (var item in Rows<WeaponCategory>(message)) await db.SaveWeaponCategory(item, true); break;
                case "Response_GetWeaponTypes": foreach (var item in Rows<WeaponTypes>(message)) await db.SaveWeaponType(item, true); break;
                case "Response_GetWeapons": foreach (var item in Rows<Weapons>(message)) await db.SaveWeaponAsync(item, true); break;
                case "Response_GetCanteenItems": foreach (var item in Rows<CanteenItems>(message)) await db.SaveCanteenItem(item, true); break;
                case "Response_GetIntroduceeRegistered": foreach (var item in Rows<IntroduceeRegister>(message)) await db.SaveIntroduceeRegister(item, true); break;
                case "Response_GetWeaponHandoutHistory": foreach (var item in Rows<WeaponsHandoutHistory>(message)) await db.SaveWeaponsHandoutHistory(item, true); break;
                case "Response_GetSytarexCards": foreach (var item in Rows<SytarexCards>(message)) await db.SaveSytarexCards(item, true); break;
                case "Response_GetSytarexTypes": foreach (var item in Rows<SytarexTypes>(message)) await db.SaveSytarexTypes(item, true); break;
                case "Response_GetSytarexResults": foreach (var item in Rows<SytarexResults>(message)) await db.SaveSytarexResults(item, true); break;
                case "Response_GetSettingsFromPaymentProcessor": foreach (var item in Rows<Setting>(message)) await db.SaveSetting(item, true); break;
                case "Response_GetUserSettings": foreach (var item in Rows<UserSettings>(message)) await db.SaveUserSettings(item, true); break;
                case "Response_GetUserTagTypes": foreach (var item in Rows<UserTagTypes>(message)) await db.SaveUserTagTypes(item, true); break;
                case "Response_GetUserTags": foreach (var item in Rows<UserTags>(message)) await db.SaveUserTags(item, true); break;
                // Unknown request IDs are not treated as errors; the ID and payload are only
                // written to the debug log.
                default:
                    _Log.LogDebug("({ip}) {requestId}: {data}", _RemoteIP, message.RequestID, message.Data);
                    break;
            }
        }
        catch (Exception ex)
        {
            // Any exception from parsing, deserialising or saving ends up here, so one bad reply
            // is logged and the remaining queued requests still proceed.
            _Log.LogError(ex, "({ip}) DeltaSync_Client: reply could not be stored.", _RemoteIP);
        }
        finally
        {
            // Set from finally so that it is raised on every exit: after a stored reply, a token
            // mismatch or a caught exception.
            _ReadyForNextcommand = true;
        }
    }

    /// <summary>
    /// A null or empty payload and a payload that deserialises to null all give an empty list, so
    /// the save loops simply do nothing; malformed JSON throws and is caught by ProcessResponse.
    /// </summary>
    private static List<T> Rows<T>(ClientServerRequestResponse message)
        => string.IsNullOrEmpty(message.Data) ? new List<T>() : JsonConvert.DeserializeObject<List<T>>(message.Data) ?? new List<T>();

    #region Call Back Functions

    /// <summary>
    /// Runs on the ConnectionOpen reply and tells the base class and the engine that sending has
    /// started.
    /// </summary>
    private void OnConnected(object? sender, EventArgs e)
    {
        SendStarted();
        App.Engine.DeltaSyncSending();
    }

    /// <summary>
    /// Runs on the ConnectionClose reply: marks the send phase done in the engine and base class,
    /// then reports to the engine that receiving is in progress.
    /// </summary>
    private void OnCommunicationCompleted(object? sender, EventArgs e)
    {
        App.Engine.DeltaSyncSendCompleted();
        SendCompleted();

        App.Engine.DeltaSyncReceiving();
    }

    /// <summary>
    /// Runs right after OnCommunicationCompleted for the same ConnectionClose reply and finishes
    /// the run.
    /// </summary>
    private void OnReceiveCompleted(object? sender, EventArgs e)
    {
        Stop();
        
        App.Engine.DeltaSyncReceiveCompleted();

        // Set before the public events fire, so their handlers already read true.
        DeltaSyncCompleted = true;
        Completed?.Invoke(this, EventArgs.Empty);
        OnDeltaSyncCompleted?.Invoke(this, EventArgs.Empty);
    }
    #endregion

    #region IClient Implementation
    /// <summary>
    /// Queues every request of the run and then awaits the base connection loop, which sends them
    /// and feeds each reply to ProcessResponse.
    /// </summary>
    protected override async Task ClientAsync(IPAddress ip, int port, CancellationToken token)
    {
        // The handlers are attached before base.ClientAsync is awaited, so they are in place when
        // the ConnectionOpen reply is processed.
        CompletedEvent += OnCommunicationCompleted;
        ConnectedEvent += OnConnected;
        ReceiveCompletedEvent += OnReceiveCompleted;

        _Count = 0;
        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetWalletTransactionHistory",
            Data = string.Empty,
            StatusMessage = "Tegoed ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetSalesDataHistory",
            Data = string.Empty,
            StatusMessage = "Verkoop historie ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetAttendanceHistory",
            Data = string.Empty,
            StatusMessage = "Aanwezigheid historie ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetCallibers",
            Data = string.Empty,
            StatusMessage = "Kalibers data ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetCalliberTypes",
            Data = string.Empty,
            StatusMessage = "Kalibers types ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetAmmunitionCategories",
            Data = string.Empty,
            StatusMessage = "Munitie categorien ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetAmmunition",
            Data = string.Empty,
            StatusMessage = "Munitie ophalen..."
        });

        // Its reply does not store rows but triggers LoadMemberDataAsync, which adds the
        // member-data requests.
        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetAvailableMemberGuids",
            Data = string.Empty,
            StatusMessage = "Leden data ophalen..."
        });

        // Sends the current local date as yyyy-MM-dd, so only attendance from today onward is
        // requested.
        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetAttendanceStartingFrom",
            Data = DateTime.Now.Date.ToString("yyyy-MM-dd"),
            StatusMessage = "Leden historie ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetAttendanceStatusType",
            Data = string.Empty,
            StatusMessage = "Aanewzigheid status definitie..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetMemberCategories",
            Data = string.Empty,
            StatusMessage = "Leden categorien ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetTarget",
            Data = string.Empty,
            StatusMessage = "Kaarten voorraad ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetUserRoles",
            Data = string.Empty,
            StatusMessage = "Gebruikersrollen ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetWeaponCategory",
            Data = string.Empty,
            StatusMessage = "Wapen categorien ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetWeaponTypes",
            Data = string.Empty,
            StatusMessage = "Wapen types ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetWeapons",
            Data = string.Empty,
            StatusMessage = "Wapens ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetCanteenItems",
            Data = string.Empty,
            StatusMessage = "Kantine voorraad ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetIntroduceeRegistered",
            Data = string.Empty,
            StatusMessage = "Geregistreerde introducees ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetWeaponHandoutHistory",
            Data = string.Empty,
            StatusMessage = "Wapen history ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetSytarexCards",
            Data = string.Empty,
            StatusMessage = "SYTAREX cards ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetSytarexTypes",
            Data = string.Empty,
            StatusMessage = "SYTAREX types ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetSytarexResults",
            Data = string.Empty,
            StatusMessage = "SYTAREX resultaten ophalen..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetSettingsFromPaymentProcessor",
            Data = string.Empty,
            StatusMessage = "Instellingen sync..."
        });
        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetUserSettings",
            Data = string.Empty,
            StatusMessage = "Instellingen sync..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetUserTagTypes",
            Data = string.Empty,
            StatusMessage = "User tag types sync..."
        });

        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "GetUserTags",
            Data = string.Empty,
            StatusMessage = "User tags sync..."
        });

        // Both branches queue ConnectionClose as the last request; a hub processor additionally
        // calls RequestClientToConnect with "Request_DSC_Connect" first.
        if (App.Engine.IsHubProcessor)
        {
            RequestClientToConnect("Request_DSC_Connect");
            AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
            {
                Request = "ConnectionClose",
                Data = string.Empty,
                StatusMessage = "Verbinding sluiten..."
            });
        }
        else
        {
            AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
            {
                Request = "ConnectionClose",
                Data = string.Empty,
                StatusMessage = "Verbinding sluiten..."
            });
        }

        // The base loop runs only after the whole queue has been built, so the order of the
        // AddToQueue calls above is the order in which the requests are queued.
        await base.ClientAsync(ip, port, token);
    }
    #endregion

    #region
    /// <summary>
    /// Builds the member-data requests from the member list in the GetAvailableMemberGuids reply
    /// and adds them to the send queue with one InsertInQueue call.
    /// </summary>
    Task LoadMemberDataAsync(List<MemberChangedDateResponse> memberIDs)
    {
        // The work runs on a pool thread; the reply handler awaits it, so the member requests are
        // queued, in one batch at the front, before the next queued request (ConnectionClose at
        // the latest) is sent.
        return Task.Run(async () =>
        {
            // Batch number used only in the status text, which shows counter times ten as the
            // progress figure.
            int counter = 1;
            List<MemberChangedDateResponse> update = new List<MemberChangedDateResponse>();
            List<ClientServerRequest> requests = new List<ClientServerRequest>();

            foreach (var member in memberIDs)
            {
                // Both branches add the member, so every received entry is requested.
                if (await App.Engine.Database.MemberExists(member))
                    update.Add(member);
                else
                    update.Add(member);

                // A block is cut once the list holds more than ten entries, so each
                // GetMemberDataBlock10 request carries eleven members; for 25 members this gives
                // two blocks of eleven and a final request of three.
                if (update.Count > 10)
                {
                    requests.Add(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
                    {
                        Request = "GetMemberDataBlock10",
                        Data = Newtonsoft.Json.JsonConvert.SerializeObject(update),
                        StatusMessage = $"({counter * 10}/{memberIDs.Count}) Leden synchroniseren..."
                    });

                    counter += 1;
                    // Cleared after each block so the next block starts empty; whatever remains
                    // after the loop goes into the final request.
                    update.Clear();
                }
            }

            // Always added, even when the remainder is empty, as with 0 or 22 members, where it
            // carries an empty JSON array.
            requests.Add(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
            {
                Request = "GetMemberData",
                Data =  Newtonsoft.Json.JsonConvert.SerializeObject(update),
                StatusMessage = $"({counter * 10}/{memberIDs.Count}) Leden synchroniseren..."
            });

            // All requests are inserted together after the loop, so none of them is queued until
            // every member has been checked.
            InsertInQueue(requests);
        });
    }
    #endregion
}
