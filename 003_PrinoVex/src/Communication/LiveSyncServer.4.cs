/*
 * Relays messages from connected gun cage display clients to the app as events, and queues alert
 * messages so they are shown one at a time. Incoming bytes are decoded as UTF-8 JSON, and the
 * Action field picks a branch. Connect requests register the sender in the shared Clients
 * collection. Refresh requests reload shooter data through DataAccess and then raise the matching
 * Update event on the main thread. A loop started by StartDeviceClientSync polls DisplayAlerts
 * under _alertLockObject and publishes the next alert only when none is current, while the public
 * Refresh methods offer the same reloads to local callers.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Communication.Models;
using PrinoVex.Models;
using PrinoVex.Helpers;
using Newtonsoft.Json;
using PrinoVex.GunCageClientDisplay;
using GunCageDisplay_App.Communication.Models;
using Microsoft.Maui.ApplicationModel;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    
    /// <summary>
    /// Being async void, it hands control back to the message source at its first await, and no
    /// failure after that can reach the caller, so the outer try/catch below is the last place
    /// errors are handled.
    /// </summary>
    private async void ConnectedLapLaneClientReceivedAsync(object? sender, Message e)
    {
        try
        {
            //create string from received data
            string dataReceived = System.Text.Encoding.UTF8.GetString(e.Body);
            //deserialze the message content
            ClientServerRequest serverRequest = JsonConvert.DeserializeObject<ClientServerRequest>(dataReceived);
            // JSON that deserializes to nothing, such as the literal null, ends handling here.
            if (serverRequest == null)
                return;
            // Each branch deserializes the same JSON text again into its own type, so a message
            // must carry Action alongside that branch's fields.
            switch (serverRequest.Action)
            {
                // The key is "Name#ServiceInstanceName", so sender name LaneA with instance 3
                // gives "LaneA#3", and a reconnect from the same sender lands on the same entry.
                case ("Request_LUC_Connect"):
                    //combine client name and roomnumber
                    string keyCombined = e.Sender.ServiceName.Name + "#" + e.Sender.ServiceName.ServiceInstanceName;

                    //hook up to create method to remove client from connection
                    ClientDisconnected += OnClientDisconnected;

                    // An existing entry keeps its ConnectionId and ShooterDataModel but gets a
                    // fresh TemplateIdList and GunCageDisplayID. A new entry gets the entry count
                    // plus one, so with 2 clients stored the third gets 3. The lock keeps two
                    // connects from reading the same count.
                    LapLaneClient client;
                    //lock item when setting data
                    lock (Clients)
                    {
                        //check if combined name of client and roomnumer already excists
                        if (Clients.ContainsKey(keyCombined))
                        {
                            //set data form old object to new object
                            client = new LapLaneClient()
                            {
                                ConnectionId = Clients[keyCombined].ConnectionId,
                                ShooterDataModel = Clients[keyCombined].ShooterDataModel,
                                ClientName = keyCombined,
                                TemplateIdList = new List<int>(),
                                GunCageDisplayID = new()
                            };
                        }
                        else
                        {
                            //craet new connection object
                            client = new LapLaneClient()
                            {
                                ConnectionId = Clients.Keys.Count + 1,
                                ShooterDataModel = null,
                                ClientName = keyCombined,
                                TemplateIdList = new List<int>(),
                                GunCageDisplayID = new()
                            };
                        }
                        //add client to collection
                        Clients[keyCombined] = client;
                    }
                    //invoke method
                    ClientConnected(new RequestLiveSyncClientConnect() { ClientId = "GunCageDisplay#" + e.Sender.ServiceName.ToString() + "#" + keyCombined, Location = keyCombined });
                    break;
                // The three refresh branches share one pattern: read the request, look up the
                // client, reload the shooter by ID, then raise the event through MainThread so UI
                // handlers run on the main thread.
                case ("RefreshShooterData"):
                    try
                    {
                        var reqRefreshDataGCD = JsonConvert.DeserializeObject<RefreshGunCageDisplayData>(dataReceived);
                        if (reqRefreshDataGCD != null)
                        {
                            // If this lookup or the database call throws, the empty catch below
                            // swallows it and no event is raised for this message.
                            LapLaneClient connectedClient = Clients[reqRefreshDataGCD.ConnectionId];
                            var shooter = await DataAccess.GetShooterDataModel(reqRefreshDataGCD.ShooterDataModel.ID);
                            if(shooter!= null) 
                            {
                             // The ID is copied into a local so the queued lambda captures only
                             // that Guid.
                             Guid shooterId = shooter.ID;
                             MainThread.BeginInvokeOnMainThread(() => UpdateGunCageDisplayMemberData?.Invoke(this, shooterId));
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                       
                    }                
                break;
                case ("RefreshShooterWeapons"):
                    try
                    {
                        var reqRefreshDataGCD = JsonConvert.DeserializeObject<RefreshGunCageDisplayData>(dataReceived);
                        if (reqRefreshDataGCD != null)
                        {
                            LapLaneClient connectedClient = Clients[reqRefreshDataGCD.ConnectionId];
                            var shooter = await DataAccess.GetShooterDataModel(reqRefreshDataGCD.ShooterDataModel.ID);
                            if (shooter != null)
                            {
                                Guid shooterId = shooter.ID;
                                MainThread.BeginInvokeOnMainThread(() => UpdateGunCageDisplayWeaponData?.Invoke(this, shooterId));
                            }
                        }
                    }
                    catch (Exception ex)
                    {


                    }
                    break;
                case ("RefreshShoppingBasket"):
                    try
                    {
                        var reqRefreshDataGCD = JsonConvert.DeserializeObject<RefreshGunCageDisplayData>(dataReceived);
                        if (reqRefreshDataGCD != null)
                        {
                            LapLaneClient connectedClient = Clients[reqRefreshDataGCD.ConnectionId];
                            var shooter = await DataAccess.GetShooterDataModel(reqRefreshDataGCD.ShooterDataModel.ID);
                            if (shooter != null)
                            {
                                // Only the receipt items are passed on, taken from the freshly
                                // loaded shooter rather than from the request.
                                var receiptItems = shooter.ReceiptItems;
                                MainThread.BeginInvokeOnMainThread(() => UpdateGunCageDisplayShoppingBasket?.Invoke(this, receiptItems));
                            }
                        }
                    }
                    catch (Exception ex)
                    {


                    }
                    break;
                // This branch and the alert branch need no database lookup; the deserialized
                // payload itself goes to the handler on the main thread.
                case ("UpdateMollieTransaction"):
                    try
                    {
                        var transactionData = JsonConvert.DeserializeObject<MolliePaymentUpdate>(dataReceived);
                        if(transactionData != null)
                            MainThread.BeginInvokeOnMainThread(() => UpdateGunCageDisplayMollie?.Invoke(this, transactionData));
                    }
                    catch (Exception ex)
                    {

                        
                    }
                    break;
                case ("UpdateAlertMessage"):
                    try
                    {
                        var alertData = JsonConvert.DeserializeObject<DisplayAlertMessage>(dataReceived);
                        if (alertData != null)
                            MainThread.BeginInvokeOnMainThread(() => UpdateGunCageDisplayAlertMesssage?.Invoke(this, alertData));
                    }
                    catch (Exception ex)
                    {


                    }
                    break;
                
                // Unknown actions are ignored and get no reply.
                default:
                    break;
            }
            
        }
        catch (Exception ex)
        {
        }
    }

    #region Extended Device Client Live Sync

    /// <summary>
    /// Pending alerts in arrival order; the queue loop reads and removes from index 0 while holding
    /// _alertLockObject.
    /// </summary>
    public List<Models.DisplayAlertMessage> DisplayAlerts { get; set; } = [];
    /// <summary>
    /// The alert currently shown; while it is non-null, no further alert is taken from
    /// DisplayAlerts.
    /// </summary>
    private DisplayAlertMessage? _currentAlert = null;
    private Lock _alertLockObject = new();
    public event UpdateGunCageDisplayMemberDataHandler UpdateGunCageDisplayMemberData;
    public event UpdateGunCageDisplayWeaponDataHandler UpdateGunCageDisplayWeaponData;
    public event UpdateGunCageDisplayShoppingBasketHandler UpdateGunCageDisplayShoppingBasket;
    public event UpdateGunCageDisplayMolliePaymentHandler UpdateGunCageDisplayMollie;
    public event UpdateGunCageDisplayAlertMesssageHandler UpdateGunCageDisplayAlertMesssage;
    
    /// <summary>
    /// Starts the alert loop without awaiting it, and the discarded task polls for as long as the
    /// process runs; a second call would start another loop over the same list and lock.
    /// </summary>
    public void StartDeviceClientSync()
    {
        _ = ProcessAlertMessageQueue();
    }    
    
    /// <summary>
    /// fetch from server
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ShooterDataModel?> RefreshShooterDataMember(Guid id)
    {
        // The member event is raised with the requested id even when the lookup returns null, and
        // the possibly null shooter is returned. Unlike the receive handler, these methods raise
        // events on the caller's thread, not through MainThread.
        var shooter = await DataAccess.GetShooterDataModel(id);
        UpdateGunCageDisplayMemberData?.Invoke(this, id);
        return shooter;
       
        
    }
    /// <summary>
    /// fetch data from server
    /// </summary>
    /// <param name="ClientId"></param>
    public async void RefreshShooterDataWeapons(Guid ClientId)
    {
        // Callers cannot await this method; the weapon event fires only when the shooter exists.
        var shooter = await DataAccess.GetShooterDataModel(ClientId);
        if (shooter != null)
        {
            UpdateGunCageDisplayWeaponData?.Invoke(this, ClientId);
        }
    }
    /// <summary>
    /// fetch data from server
    /// </summary>
    /// <param name="ClientId"></param>
    public async void RefreshShopingBasket(Guid ClientId)
    {
        var shooter = await DataAccess.GetShooterDataModel(ClientId);
        if (shooter != null)
        {
            // The basket event carries the receipt items of the freshly loaded shooter.
            UpdateGunCageDisplayShoppingBasket?.Invoke(this, shooter.ReceiptItems);
        }
    }
    
    private async Task ProcessAlertMessageQueue()
    {
        // The loop has no exit condition.
        while (true)
        {
            lock (_alertLockObject)
            {
                var firstAlert = DisplayAlerts.FirstOrDefault();
                // An alert is taken only when none is current and the list is non-empty, so alerts
                // go out one at a time in list order.
                if (_currentAlert == null && firstAlert != null)
                {
                    

                    // Remove the first alert from the list
                    DisplayAlerts.RemoveAt(0);
                    _currentAlert = firstAlert;

                    // The event is raised inside the lock, so a handler that blocks also blocks
                    // every other access to the queue.
                    UpdateGunCageDisplayAlertMesssage?.Invoke(this, _currentAlert);

                }
            }

            // The half-second pause means a queued alert is picked up within about 500 ms, and it
            // keeps the loop from spinning on the lock.
            await Task.Delay(500); // Yield to UI thread
        }
    }

    #endregion

}
