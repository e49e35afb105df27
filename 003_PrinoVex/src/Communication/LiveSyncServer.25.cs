/*
 * Runs the end-of-day routine for the sync server. The engine's own end-of-day runs first, then
 * one role-specific processor chosen by wallet type. Any failure is logged and passed to the
 * exception processor instead of being thrown to the caller.
 */
using PrinoVex.Communication;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Processors;
using PrinoVex.Services;
using PrinoVex.Utils;
using PrinoVex.Views;
using PrinoVex.XamlExtensions;
using Makaretu;
using Makaretu.Dns;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// Each step is awaited in turn, so the role processor starts only after the engine's
        /// end-of-day has finished.
        /// </summary>
        private async Task EndOfDay()
        {
            try
            {
                string filenameSuccessExecutedEndOfDay = string.Empty;
                filenameSuccessExecutedEndOfDay = $"Succesfully executed EndOfDay: {DateTime.Now.ToString("yyyyMMddHHmmss")}";
                await App.Engine.EndOfDay(DateTime.Now, false, true);
				// Cold is checked before hot, so the cold path wins if both flags are set; with
				// neither set, the node is handled as a hub.
				if (App.Engine.IsColdWallet)
				{
					await EndOfDayProcessor.EndOfDayForColdWallet(new(), DateTime.Now, false);
                } 
				else if (App.Engine.IsHotWallet)
				{
                    await EndOfDayProcessor.EndOfDayForHotWallet(new(), DateTime.Now, false);
                }
                else 
                {
                    await EndOfDayProcessor.EndOfDayForHubProcessor(new(), DateTime.Now, false);
                }
            }
            catch (Exception exc)
            {
                // Log the error
                await Logger.LogInformation("LiveSyncServer.EndOfDay", $"Failed to generate PDF for EndOfDay: {exc.Message}", true);
                // Builds a qualified source name from namespace, class and method, then hands the
                // exception over and discards the result.
                _ = await new ExceptionsProcessor().ParseException(GetType().Namespace + "." + GetType().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod()?.Name, exc);
            }
        }
    }
}
