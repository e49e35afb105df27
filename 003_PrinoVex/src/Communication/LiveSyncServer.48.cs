/*
 * Answers a request by sending back the engine's client-server time difference as text, wrapped in
 * a JSON response built with the communications password.
 */
using Camera.MAUI;
using PrinoVex.Behaviors;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Interfaces;
using PrinoVex.Models;
using PrinoVex.Views.Miscellaneous;
using EASendMail;
using FluentFTP;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    private Task RespondWithPong(ClientServerRequest Request)
    {
        // A request named X yields the ID "Response_X", which is both set on the response and
        // passed to Send.
        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + Request.Request, Data = App.Engine.ClientServerTimeDifference.ToString() }), "Response_" + Request.Request);
        // Nothing is awaited, so an already completed task is returned once Send returns.
        return Task.CompletedTask;
    }
}
