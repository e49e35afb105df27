using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Pages.Components.ManageLocalLiveSync;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

/// <summary>
/// This class will run as server and listen to the network.
/// It will also reply with data requested
/// </summary>

internal partial class LiveSyncServer
{
    /// <summary>
    /// Null requests and requests whose Password differs from the engine's CommunicationsPassword
    /// return without any reply, so the sender gets no response at all.
    /// </summary>
    internal async Task HandleNetworkMessageReceived(ClientServerRequest? wcr)
    {
        //We need a password to sync data so that even if someone (not our app and with right socket)
        //requests databaseData, it will reject it
        if (wcr == null) return;
        
        
        
        if (wcr.Password != App.Engine.CommunicationsPassword)
        {
            //Do not reply to an attacker
            return;
        }   
        
        
        //some other tasks can only be executed by the main database processor, if other
        //hubs need to request data from the "main" database
        //then that hosthub will return a result, showing that the feature is not supported
        //the UI should make sure that these features are only available if IsHubProcessor == true
        
        switch (wcr.Request)
        {
            case "UpdateWeaponForwardedToGunCageDisplay":
                // A request with null Data throws here, before any background work starts or any
                // response is sent.
                var item = JsonConvert.DeserializeObject<DbItemGuid>(wcr.Data
                                                                        ??
                                                                        throw new Exception("No item sent"));
                // The database update runs detached and is not awaited, so the confirmation below
                // is sent before the forward time is actually saved and says nothing about whether
                // the save succeeded.
                TaskExtensions.Forget(Task.Run(async () =>
                {
                    // A device that is not the hub processor resets its database processor first,
                    // so the read and save use a fresh one.
                    if (!App.Engine.IsHubProcessor)
                    {
                        Debug.WriteLine("Refreshing because of update guncage forwarded to display");
                        App.Engine.ResetDatabaseProcessor();
                    }
                    var song = new Song(App.Engine.Database); 
                    var songItem = song.Read(item.Guid);
                    songItem.ForwardDateTime = item.Dt;
                    song.Save(songItem);
                    Debug.WriteLine($"Set forwarded to displayboard after try for weapon: {item.Guid}");
                }));
                
                
                // The reply's RequestID is "Response_" plus the request name, e.g.
                // "Response_UpdateWeaponForwardedToGunCageDisplay".
                var resultString =
                    $"Succesfully updated forwarded to GunCageDisplay weapon rowguid: {item.ToString()}";
                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                {
                    RequestID = $"Response_{wcr.Request}",
                    Data = resultString
                }), $"Response_{wcr.Request}");
                break;
        }
        
    }

}
