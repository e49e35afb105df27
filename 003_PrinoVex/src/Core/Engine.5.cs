/*
 * Holds part of the engine's notification surface: a payment-processor client count whose setter
 * notifies subscribers through tor, plus delegate types and two events. The count sits in static
 * storage, so every Engine instance reads and writes the same number.
 */
using Azure.AI.Vision.ImageAnalysis;
using Camera.MAUI;
using PrinoVex.Communication;
using PrinoVex.Data;
using PrinoVex.Database.Interfaces;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Printers;
using PrinoVex.Services;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Popup;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;
using Syncfusion.XlsIO;
using System.Drawing;
using static PrinoVex.Helpers.IsoLookup;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using Color = Microsoft.Maui.Graphics.Color;
using PrinoVex.Acm.Models;




using Microsoft.Extensions.Logging;
using PrinoVex.Helpers.SoundPlayer;
using PrinoVex.Printers.BrotherPrinters;
using PrinoVex.Printers.Models;
using System.Net.NetworkInformation;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        /// <summary>
        /// Static, so the count is shared by all Engine instances rather than held per object; the
        /// instance property below is its only accessor here.
        /// </summary>
        private static int _PaymentProcessorConnectedClientCount { get; set; } = 0;
        public int PaymentProcessorConnectedClientCount
        {
            get { return _PaymentProcessorConnectedClientCount; }
            // Raises tor on every assignment, even when the value is unchanged, with this instance
            // as sender; the null-conditional call skips raising when nobody has subscribed.
            set { _PaymentProcessorConnectedClientCount = value; tor?.Invoke(this, EventArgs.Empty); }
        }
        #region Events
        /// <summary>
        /// Every delegate in this region has the same (object?, EventArgs) signature, so handlers
        /// receive no payload and must read any state from the sender.
        /// </summary>
        public delegate void DeltaSyncReceiveCompletedHandler(object? sender, EventArgs e);
        public delegate void DeltaSyncSendingHandler(object? sender, EventArgs e);
        public delegate void DeltaSyncSendCompletedHandler(object? sender, EventArgs e);         

        public delegate void LiveSyncReceiveCompletedHandler(object? sender, EventArgs e);

        public delegate void LiveSyncSendingHandler(object? sender, EventArgs e);

        public delegate void PaymentProcessorReceiveCompletedHandler(object? sender, EventArgs e);

        /// <summary>
        /// On DatabaseReceivingData eventhandler
        /// </summary>
        public event DatabaseReceivingDataHandler? DatabaseReceivingData;
        public delegate void DatabaseReceivingDataHandler(object? sender, EventArgs e);

        public delegate void DatabaseSendingDataHandler(object? sender, EventArgs e);

        public delegate void DatabaseSendCompletedHandler(object? sender, EventArgs e);

        public event EngineStarted? EngineHasStarted;

        #endregion Events

    }
}
