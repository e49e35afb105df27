/*
 * Declares two delegate types nested in the sales control, each taking the control itself as its
 * first argument.
 */
using PrinoVex.Canteen.Models;
using PrinoVex.Controls;
using PrinoVex.Models;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Popup;
using System;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace PrinoVex.Canteen.Controls
{
    public partial class CanteenSalesControl : ContentView
    {
        #region Events
        /// <summary>
        /// Handlers get only the source control, with plain EventArgs as payload.
        /// </summary>
        public delegate void NextHandler(CanteenSalesControl source, EventArgs args);
        /// <summary>
        /// Passes a ManualEntryDataModel instead of EventArgs, so handlers receive entry data.
        /// </summary>
        public delegate void RequestTextEntryHandler(CanteenSalesControl source, ManualEntryDataModel manualEntryDataModel);
        #endregion
    }
}
