/*
 * Shows the engine's communication state as client counts and activity lamps for LiveSync,
 * DeltaSync, the payment processor and the database, and offers a main-menu button and a confirmed
 * shutdown button. The constructor builds eight delay triggers and subscribes to 24 App.Engine
 * events. Count events copy engine properties into bindable int properties. Activity events light
 * a lamp color and call SetDelay(100) on that lamp's trigger; either the trigger's completion
 * handler or the matching completed event sets the color back to gray. Dispose cancels the
 * triggers and removes every subscription the constructor made; until it runs, the engine's events
 * hold delegates to this control and keep writing to it.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PrinoVex.Core;
using PrinoVex.Helpers;
using PrinoVex.Views;
using Microsoft.Extensions.Logging;

using System.Text.Json;
using Microsoft.Maui.ApplicationModel;

using Clipboard = Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard;
using View = Microsoft.Maui.Controls.View;

using File = System.IO.File;

namespace PrinoVex.Communication.Controls;

public partial class CommunicationStatusControl : ContentView, IDisposable
{
    /// <summary>
    /// Used only by the shutdown button's error path to record a failed engine shutdown.
    /// </summary>
    private readonly ILogger<CommunicationStatusControl> _Log;
    /// <summary>
    /// One delay trigger per lamp and direction. Each is created with 100, and its activity handler
    /// calls SetDelay(100) on it. Its OnDelayCompleted handler sets the matching color back to
    /// gray, so a lamp also returns to idle when no completed event follows the activity.
    /// </summary>
    private readonly TriggerOnDelayCompleted _DeltaSyncColorTimerSend;
    private readonly TriggerOnDelayCompleted _DeltaSyncColorTimerReceive;
    private readonly TriggerOnDelayCompleted _LiveSyncColorTimerSend;
    private readonly TriggerOnDelayCompleted _LiveSyncColorTimerReceive;
    /// <summary>
    /// The payment processor pair, like the database pair below, shares one completion handler,
    /// because each of those services has a single activity color rather than separate send and
    /// receive lamps.
    /// </summary>
    private readonly TriggerOnDelayCompleted _PaymentProcessorColorTimerSend;
    private readonly TriggerOnDelayCompleted _PaymentProcessorColorTimerReceive;
    private readonly TriggerOnDelayCompleted _DatabaseColorTimerSend;
    private readonly TriggerOnDelayCompleted _DatabaseColorTimerReceive;

    /// <summary>
    /// The engine subscriptions come after every trigger field is assigned, because the activity
    /// handlers dereference those fields as soon as an event arrives. Subscribing before the
    /// triggers exist could raise a null reference on the first engine event.
    /// </summary>
    public CommunicationStatusControl()
    {
        // App.Logger is dereferenced here, so it has to be set up before any instance of this
        // control is created.
        _Log = App.Logger.CreateLogger<CommunicationStatusControl>();
        InitializeComponent();

        // The 100 passed here matches the SetDelay(100) calls in the activity handlers; change
        // both together if the lamp timing is adjusted.
        _DeltaSyncColorTimerSend = new TriggerOnDelayCompleted(100);
        _DeltaSyncColorTimerSend.OnDelayCompleted += DeltaSyncColorTimerSend_OnDelayCompleted;

        _DeltaSyncColorTimerReceive = new TriggerOnDelayCompleted(100);
        _DeltaSyncColorTimerReceive.OnDelayCompleted += DeltaSyncColorTimerReceive_OnDelayCompleted;

        _LiveSyncColorTimerSend = new TriggerOnDelayCompleted(100);
        _LiveSyncColorTimerSend.OnDelayCompleted += LiveSyncColorTimerSend_OnDelayCompleted;

        _LiveSyncColorTimerReceive = new TriggerOnDelayCompleted(100);
        _LiveSyncColorTimerReceive.OnDelayCompleted += LiveSyncColorTimerReceive_OnDelayCompleted;

        _PaymentProcessorColorTimerSend = new TriggerOnDelayCompleted(100);
        _PaymentProcessorColorTimerSend.OnDelayCompleted += PaymentProcessorColor_OnDelayCompleted;

        _PaymentProcessorColorTimerReceive = new TriggerOnDelayCompleted(100);
        _PaymentProcessorColorTimerReceive.OnDelayCompleted += PaymentProcessorColor_OnDelayCompleted;

        _DatabaseColorTimerReceive = new TriggerOnDelayCompleted(100);
        _DatabaseColorTimerReceive.OnDelayCompleted += DatabaseColor_OnDelayCompleted;

        _DatabaseColorTimerSend = new TriggerOnDelayCompleted(100);
        _DatabaseColorTimerSend.OnDelayCompleted += DatabaseColor_OnDelayCompleted;
        
        // No current count is read from the engine here, so every count property shows its default
        // of 0 until the engine raises the matching change event.
        App.Engine.OnPaymentProcessorClientCountChanged += Engine_OnPaymentProcessorClientCountChanged;

        // A role change leads to the restart prompt in Engine_OnRolesChanged, not to a refresh of
        // PaymentProcessorIsVisible.
        App.Engine.OnRolesChanged += Engine_OnRolesChanged;

        App.Engine.OnLiveSyncClientCountChanged += Engine_OnLiveSyncClientCountChanged;
        App.Engine.OnDeltaSyncClientCountChanged += Engine_OnDeltaSyncClientCountChanged;

        // Each service gets four activity events, for sending, send completed, receiving and
        // receive completed. The handlers below pair them with the triggers declared above.
        App.Engine.OnLiveSyncReceiving += Engine_OnLiveSyncReceiving;
        App.Engine.OnLiveSyncReceiveCompleted += Engine_OnLiveSyncReceiveCompleted;
        App.Engine.OnLiveSyncSending += Engine_OnLiveSyncSending;
        App.Engine.OnLiveSyncSendCompleted += Engine_OnLiveSyncSendCompleted;

        App.Engine.OnDeltaSyncReceiving += Engine_OnDeltaSyncReceiving;
        App.Engine.OnDeltaSyncReceiveCompleted += Engine_OnDeltaSyncReceiveCompleted;
        App.Engine.OnDeltaSyncSending += Engine_OnDeltaSyncSending;
        App.Engine.OnDeltaSyncSendCompleted += Engine_OnDeltaSyncSendCompleted;

        App.Engine.OnPaymentProcessorReceivingData += Engine_OnPaymentProcessorReceivingData;
        App.Engine.OnPaymentProcessorReceiveCompleted += Engine_OnPaymentProcessorReceiveCompleted;
        App.Engine.OnPaymentProcessorSendingData += Engine_OnPaymentProcessorSendingData;
        App.Engine.OnPaymentProcessorSendCompleted += Engine_OnPaymentProcessorSendCompleted;


        App.Engine.OnDatabaseReceivingData += Engine_OnDatabaseReceivingData;
        App.Engine.OnDatabaseReceiveCompleted += Engine_OnDatabaseReceiveCompleted;
        App.Engine.OnDatabaseSendCompleted += Engine_OnDatabaseSendCompleted;
        App.Engine.OnDatabaseSendingData += Engine_OnDatabaseSendingData;

        App.Engine.OnTotalDiscoveredClientCountChanged += Engine_OnTotalDiscoveredClientCountChanged;


        App.Engine.OnDeltaSyncServerClientCountChanged += Engine_OnDeltaSyncServerClientCountChanged;
        App.Engine.OnLiveSyncServerClientCountChanged += Engine_OnLiveSyncServerClientCountChanged;
        App.Engine.OnPaymentProcessorServerClientCountChanged +=
            Engine_OnPaymentProcessorServerClientCountChanged;

        // This is read once at construction, and no handler in this class updates it later. A role
        // change therefore shows in this flag only when the control is created again, for example
        // after the restart offered by Engine_OnRolesChanged.
        PaymentProcessorIsVisible = App.Engine.IsPaymentProcessor;
    }

    #region BindableProperties

    /// <summary>
    /// Every bindable property is registered TwoWay with a default of 0, Colors.Gray or a fixed
    /// bool, so a binding can also push values back into the control. This class itself writes them
    /// only from engine events, delay handlers and the constructor.
    /// </summary>
    public static readonly BindableProperty LiveSyncClientDiscoveredCountProperty =
        BindableProperty.Create(nameof(LiveSyncClientDiscoveredCount), typeof(int),
            typeof(CommunicationStatusControl), default(int), BindingMode.TwoWay);

    public static readonly BindableProperty DeltaSyncClientDiscoveredCountProperty =
        BindableProperty.Create(nameof(DeltaSyncClientDiscoveredCount), typeof(int),
            typeof(CommunicationStatusControl), default(int), BindingMode.TwoWay);


    public static readonly BindableProperty PaymentProcessorDiscoveredCountProperty =
        BindableProperty.Create(nameof(PaymentProcessorDiscoveredCount), typeof(int),
            typeof(CommunicationStatusControl), default(int), BindingMode.TwoWay);

    /// <summary>
    /// The three server client counts are held apart from the discovered and connected client
    /// counts. Each one is fed by its own server count engine event.
    /// </summary>
    public static readonly BindableProperty LiveSyncServerClientCountProperty =
        BindableProperty.Create(nameof(LiveSyncServerClientCount), typeof(int),
            typeof(CommunicationStatusControl), default(int), BindingMode.TwoWay);

    public static readonly BindableProperty DeltaSyncServerClientCountProperty =
        BindableProperty.Create(nameof(DeltaSyncServerClientCount), typeof(int),
            typeof(CommunicationStatusControl), default(int), BindingMode.TwoWay);

    /// <summary>
    /// Fed from the engine's TotalDiscoveredClientCount, the same value the roles-changed alert
    /// quotes.
    /// </summary>
    public static readonly BindableProperty DiscoveredClientCountProperty =
        BindableProperty.Create(nameof(DiscoveredClientCount), typeof(int),
            typeof(CommunicationStatusControl), default(int), BindingMode.TwoWay);


    public static readonly BindableProperty PaymentProcessorServerClientCountProperty =
        BindableProperty.Create(nameof(PaymentProcessorServerClientCount), typeof(int),
            typeof(CommunicationStatusControl), default(int), BindingMode.TwoWay);

    public static readonly BindableProperty LiveSyncClientConnectedCountProperty =
        BindableProperty.Create(nameof(LiveSyncClientConnectedCount), typeof(int),
            typeof(CommunicationStatusControl), default(int), BindingMode.TwoWay);

    public static readonly BindableProperty DeltaSyncConnectedClientCountProperty =
        BindableProperty.Create(nameof(DeltaSyncConnectedClientCount), typeof(int),
            typeof(CommunicationStatusControl), default(int), BindingMode.TwoWay);

    public static readonly BindableProperty PaymentProcessorConnectedCountProperty =
        BindableProperty.Create(nameof(PaymentProcessorConnectedCount), typeof(int),
            typeof(CommunicationStatusControl), default(int), BindingMode.TwoWay);

    /// <summary>
    /// Gray is the idle color for every lamp. The activity handlers switch to LightGreen for
    /// LiveSync and DeltaSync traffic, Yellow for payment processor traffic, and LightBlue or
    /// Yellow for database receiving or sending.
    /// </summary>
    public static readonly BindableProperty DeltaSyncSendingDataColorProperty =
        BindableProperty.Create(nameof(DeltaSyncSendingDataColor), typeof(Color),
            typeof(CommunicationStatusControl), Colors.Gray, BindingMode.TwoWay);

    public static readonly BindableProperty DeltaSyncReceivingDataColorProperty =
        BindableProperty.Create(nameof(DeltaSyncReceivingDataColor), typeof(Color),
            typeof(CommunicationStatusControl), Colors.Gray, BindingMode.TwoWay);

    public static readonly BindableProperty LiveSyncSendingDataColorProperty =
        BindableProperty.Create(nameof(LiveSyncSendingDataColor), typeof(Color),
            typeof(CommunicationStatusControl), Colors.Gray, BindingMode.TwoWay);

    public static readonly BindableProperty LiveSyncReceivingDataColorProperty =
        BindableProperty.Create(nameof(LiveSyncReceivingDataColor), typeof(Color),
            typeof(CommunicationStatusControl), Colors.Gray, BindingMode.TwoWay);

    public static readonly BindableProperty PaymentProcessorActivityColorProperty =
        BindableProperty.Create(nameof(PaymentProcessorActivityColor), typeof(Color),
            typeof(CommunicationStatusControl), Colors.Gray, BindingMode.TwoWay);

    /// <summary>
    /// The default false keeps the payment processor indicator hidden until the constructor sets it
    /// from App.Engine.IsPaymentProcessor.
    /// </summary>
    public static readonly BindableProperty PaymentProcessorIsVisibleProperty =
        BindableProperty.Create(nameof(PaymentProcessorIsVisible), typeof(bool),
            typeof(CommunicationStatusControl), false, BindingMode.TwoWay);

    public static readonly BindableProperty DatabaseActivityColorProperty =
        BindableProperty.Create(nameof(DatabaseActivityColor), typeof(Color),
            typeof(CommunicationStatusControl), Colors.Gray, BindingMode.TwoWay);

    /// <summary>
    /// The default true makes the database indicator visible. Nothing in this class changes it, so
    /// only a binding can hide it.
    /// </summary>
    public static readonly BindableProperty DatabaseIsVisibleProperty =
        BindableProperty.Create(nameof(DatabaseIsVisible), typeof(bool),
            typeof(CommunicationStatusControl), true, BindingMode.TwoWay);
        

    #endregion BindableProperties


    #region public read/write properties

    /// <summary>
    /// Each CLR property is a thin wrapper over GetValue and SetValue. The getter's cast relies on
    /// the type given in the matching BindableProperty.Create call, so changing a registration's
    /// type means changing its wrapper as well.
    /// </summary>
    public int LiveSyncClientDiscoveredCount
    {
        get => (int)GetValue(LiveSyncClientDiscoveredCountProperty);
        set => SetValue(LiveSyncClientDiscoveredCountProperty, value);
    }

    public int DeltaSyncClientDiscoveredCount
    {
        get => (int)GetValue(DeltaSyncClientDiscoveredCountProperty);
        set => SetValue(DeltaSyncClientDiscoveredCountProperty, value);
    }


    public int PaymentProcessorDiscoveredCount
    {
        get => (int)GetValue(PaymentProcessorDiscoveredCountProperty);
        set => SetValue(PaymentProcessorDiscoveredCountProperty, value);
    }

    public int LiveSyncServerClientCount
    {
        get => (int)GetValue(LiveSyncServerClientCountProperty);
        set => SetValue(LiveSyncServerClientCountProperty, value);
    }

    public int DeltaSyncServerClientCount
    {
        get => (int)GetValue(DeltaSyncServerClientCountProperty);
        set => SetValue(DeltaSyncServerClientCountProperty, value);
    }

    public int DiscoveredClientCount
    {
        get => (int)GetValue(DiscoveredClientCountProperty);
        set => SetValue(DiscoveredClientCountProperty, value);
    }


    public int PaymentProcessorServerClientCount
    {
        get => (int)GetValue(PaymentProcessorServerClientCountProperty);
        set => SetValue(PaymentProcessorServerClientCountProperty, value);
    }

    public int LiveSyncClientConnectedCount
    {
        get => (int)GetValue(LiveSyncClientConnectedCountProperty);
        set => SetValue(LiveSyncClientConnectedCountProperty, value);
    }

    public int DeltaSyncConnectedClientCount
    {
        get => (int)GetValue(DeltaSyncConnectedClientCountProperty);
        set => SetValue(DeltaSyncConnectedClientCountProperty, value);
    }

    public int PaymentProcessorConnectedCount
    {
        get => (int)GetValue(PaymentProcessorConnectedCountProperty);
        set => SetValue(PaymentProcessorConnectedCountProperty, value);
    }

    public Color DeltaSyncSendingDataColor
    {
        get => (Color)GetValue(DeltaSyncSendingDataColorProperty);
        set => SetValue(DeltaSyncSendingDataColorProperty, value);
    }

    public Color DeltaSyncReceivingDataColor
    {
        get => (Color)GetValue(DeltaSyncReceivingDataColorProperty);
        set => SetValue(DeltaSyncReceivingDataColorProperty, value);
    }

    public Color LiveSyncSendingDataColor
    {
        get => (Color)GetValue(LiveSyncSendingDataColorProperty);
        set => SetValue(LiveSyncSendingDataColorProperty, value);
    }

    public Color LiveSyncReceivingDataColor
    {
        get => (Color)GetValue(LiveSyncReceivingDataColorProperty);
        set => SetValue(LiveSyncReceivingDataColorProperty, value);
    }

    public Color PaymentProcessorActivityColor
    {
        get => (Color)GetValue(PaymentProcessorActivityColorProperty);
        set => SetValue(PaymentProcessorActivityColorProperty, value);
    }

    /// <summary>
    /// Set by the constructor from the engine's role; no handler in this class changes it
    /// afterwards.
    /// </summary>
    public bool PaymentProcessorIsVisible
    {
        get => (bool)GetValue(PaymentProcessorIsVisibleProperty);
        set => SetValue(PaymentProcessorIsVisibleProperty, value);
    }

    public Color DatabaseActivityColor
    {
        get => (Color)GetValue(DatabaseActivityColorProperty);
        set => SetValue(DatabaseActivityColorProperty, value);
    }


    public bool DatabaseIsVisible
    {
        get => (bool)GetValue(DatabaseIsVisibleProperty);
        set => SetValue(DatabaseIsVisibleProperty, value);
    }

    #endregion public read/write properties

    /// <summary>
    /// Mirrors the constructor subscription by subscription: 8 trigger handlers and 24 engine
    /// handlers. Every += added there needs a matching -= here. Otherwise the engine, which is
    /// reached through the static App, keeps a delegate to this control after Dispose and goes on
    /// setting its properties.
    /// </summary>
    private void UnRegisterEventHandlers()
    {
        _DeltaSyncColorTimerReceive.OnDelayCompleted -= DeltaSyncColorTimerReceive_OnDelayCompleted;
        _DeltaSyncColorTimerSend.OnDelayCompleted -= DeltaSyncColorTimerSend_OnDelayCompleted;

        _LiveSyncColorTimerSend.OnDelayCompleted -= LiveSyncColorTimerSend_OnDelayCompleted;
        _LiveSyncColorTimerReceive.OnDelayCompleted -= LiveSyncColorTimerReceive_OnDelayCompleted;

        _PaymentProcessorColorTimerSend.OnDelayCompleted -= PaymentProcessorColor_OnDelayCompleted;
        _PaymentProcessorColorTimerReceive.OnDelayCompleted -= PaymentProcessorColor_OnDelayCompleted;

        _DatabaseColorTimerReceive.OnDelayCompleted -= DatabaseColor_OnDelayCompleted;
        _DatabaseColorTimerSend.OnDelayCompleted -= DatabaseColor_OnDelayCompleted;

        App.Engine.OnPaymentProcessorClientCountChanged -= Engine_OnPaymentProcessorClientCountChanged;

        App.Engine.OnRolesChanged -= Engine_OnRolesChanged;

        App.Engine.OnLiveSyncClientCountChanged -= Engine_OnLiveSyncClientCountChanged;
        App.Engine.OnDeltaSyncClientCountChanged -= Engine_OnDeltaSyncClientCountChanged;

        App.Engine.OnLiveSyncReceiving -= Engine_OnLiveSyncReceiving;
        App.Engine.OnLiveSyncReceiveCompleted -= Engine_OnLiveSyncReceiveCompleted;
        App.Engine.OnLiveSyncSending -= Engine_OnLiveSyncSending;
        App.Engine.OnLiveSyncSendCompleted -= Engine_OnLiveSyncSendCompleted;

        App.Engine.OnDeltaSyncReceiving -= Engine_OnDeltaSyncReceiving;
        App.Engine.OnDeltaSyncReceiveCompleted -= Engine_OnDeltaSyncReceiveCompleted;
        App.Engine.OnDeltaSyncSending -= Engine_OnDeltaSyncSending;
        App.Engine.OnDeltaSyncSendCompleted -= Engine_OnDeltaSyncSendCompleted;

        App.Engine.OnPaymentProcessorReceivingData -= Engine_OnPaymentProcessorReceivingData;
        App.Engine.OnPaymentProcessorReceiveCompleted -= Engine_OnPaymentProcessorReceiveCompleted;
        App.Engine.OnPaymentProcessorSendingData -= Engine_OnPaymentProcessorSendingData;
        App.Engine.OnPaymentProcessorSendCompleted -= Engine_OnPaymentProcessorSendCompleted;


        App.Engine.OnDatabaseReceivingData -= Engine_OnDatabaseReceivingData;
        App.Engine.OnDatabaseReceiveCompleted -= Engine_OnDatabaseReceiveCompleted;
        App.Engine.OnDatabaseSendCompleted -= Engine_OnDatabaseSendCompleted;
        App.Engine.OnDatabaseSendingData -= Engine_OnDatabaseSendingData;


        App.Engine.OnTotalDiscoveredClientCountChanged -= Engine_OnTotalDiscoveredClientCountChanged;

        App.Engine.OnDeltaSyncServerClientCountChanged -= Engine_OnDeltaSyncServerClientCountChanged;
        App.Engine.OnLiveSyncServerClientCountChanged -= Engine_OnLiveSyncServerClientCountChanged;
        App.Engine.OnPaymentProcessorServerClientCountChanged -=
            Engine_OnPaymentProcessorServerClientCountChanged;
    }

    /// <summary>
    /// Cancel is called on all eight triggers before the handlers are removed. The trigger fields
    /// stay assigned, so an engine event that arrives while this runs still finds non-null
    /// triggers.
    /// </summary>
    public void Dispose()
    {
        _DeltaSyncColorTimerSend.Cancel();
        _DeltaSyncColorTimerReceive.Cancel();
        _LiveSyncColorTimerSend.Cancel();
        _LiveSyncColorTimerReceive.Cancel();
        _PaymentProcessorColorTimerSend.Cancel();
        _PaymentProcessorColorTimerReceive.Cancel();
        _DatabaseColorTimerSend.Cancel();
        _DatabaseColorTimerReceive.Cancel();
        
        UnRegisterEventHandlers();
        
        //if the finalizer has been written
        GC.SuppressFinalize(this);
    }

    #region private methods

    /// <summary>
    /// Pops every page above the root of App.Page's navigation stack, leaving only the root page.
    /// </summary>
    private async void ButtonMainMenu_Clicked(object sender, EventArgs e)
    {
        await App.Page.Navigation.PopToRootAsync();
    }

    /// <summary>
    /// Asks for confirmation before shutting down. If the engine throws during shutdown, the
    /// exception is logged and Debugger.Break is called; the user is shown no message about the
    /// failure.
    /// </summary>
    private async void ImageButtonPowerDown_Clicked(object sender, EventArgs e)
    {
        // The Dutch text warns that closing here skips the 'Print rapportage' step and is meant
        // only after a fault. DisplayAlertAsync returns true for the accept button 'Ja' and false
        // for 'Nee'.
        bool answer = await App.Page.DisplayAlertAsync("Applicatie afsluiten...",
            "De applicatie wordt afgelosten zonder een 'Print rapportage' uit te voeren. Dit dientalleen gebruikt te worden als er een storing zich heeft voorgedaan.\r\n\r\nWeet u zeker dat u de applicatie wilt sluiten?",
            "Ja", "Nee");
        if (!answer) return;

        try
        {
            await App.Engine.ShutdownApplication();
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "Error while stopping engine.");
            Debugger.Break();
        }
    }

    /// <summary>
    /// Refreshes the discovered and connected counts together. The single
    /// OnLiveSyncClientCountChanged event carries plain EventArgs and does not say which of the two
    /// changed.
    /// </summary>
    private void UpdateLiveSyncCounters()
    {
        LiveSyncClientDiscoveredCount = App.Engine.LiveSyncClientDiscoveredCount;
        LiveSyncClientConnectedCount = App.Engine.LiveSyncConnectedClientCount;
    }

    /// <summary>
    /// Called when the Engine invokes the OnLiveSyncClientCountChanged event
    /// </summary>
    private void Engine_OnLiveSyncClientCountChanged(Engine source, EventArgs args)
    {
        // The engine properties are the single source for the displayed numbers.
        UpdateLiveSyncCounters();
    }

    /// <summary>
    /// Copies only the DeltaSync connected count, unlike the LiveSync and payment processor count
    /// handlers, which refresh two values each.
    /// </summary>
    private void Engine_OnDeltaSyncClientCountChanged(Engine source, EventArgs args)
    {
        DeltaSyncConnectedClientCount = App.Engine.DeltaSyncConnectedClientCount;
    }

    /// <summary>
    /// Completion handler for the LiveSync send trigger. Together with
    /// Engine_OnLiveSyncSendCompleted it gives two ways back to gray, so the lamp goes dark even
    /// when the engine raises no completed event after sending.
    /// </summary>
    private void LiveSyncColorTimerSend_OnDelayCompleted()
    {
        LiveSyncSendingDataColor = Colors.Gray;
    }

    /// <summary>
    /// The receive counterpart of the send handler above, used for the LiveSync receiving lamp.
    /// </summary>
    private void LiveSyncColorTimerReceive_OnDelayCompleted()
    {
        LiveSyncReceivingDataColor = Colors.Gray;
    }

    /// <summary>
    /// Called when the LiveSync client/server is receiving data from the dedicated server.
    /// Updates the activity indicator on the UI
    /// </summary>
    private void Engine_OnLiveSyncReceiving(Engine source, EventArgs args)
    {
        // The trigger call runs at once on the engine's thread, while the color change is queued.
        // The trigger's completion handler later returns the lamp to gray if no completed event
        // does it first.
        _LiveSyncColorTimerReceive.SetDelay(100);
        // BeginInvokeOnMainThread queues the color change on the UI thread and returns without
        // waiting, so the engine's receive path is not held up by UI work.
        MainThread.BeginInvokeOnMainThread(() => LiveSyncReceivingDataColor = Colors.LightGreen);
    }

    /// <summary>
    /// Called when the LiveSync client/server has finished receiving all data from the dedicated server.
    /// Updates the activity indicator on the UI
    /// </summary>
    private void Engine_OnLiveSyncReceiveCompleted(Engine source, EventArgs args)
    {
        // Turns the lamp gray straight away instead of waiting for the trigger. The trigger is not
        // cancelled here, so its completion handler can still run afterwards.
        MainThread.BeginInvokeOnMainThread(() => LiveSyncReceivingDataColor = Colors.Gray);
    }

    /// <summary>
    /// Called when the LiveSync client/server is sending data to the dedicated server.
    /// Updates the activity indicator on the UI
    /// </summary>
    private void Engine_OnLiveSyncSending(Engine source, EventArgs args)
    {
        // Same pattern as receiving, using the send trigger and the sending color for LiveSync.
        _LiveSyncColorTimerSend.SetDelay(100);
        MainThread.BeginInvokeOnMainThread(() => LiveSyncSendingDataColor = Colors.LightGreen);
    }

    /// <summary>
    /// Called when the LiveSync client/server has finished sending all data to the dedicated server.
    /// Updates the activity indicator on the UI
    /// </summary>
    private void Engine_OnLiveSyncSendCompleted(Engine source, EventArgs args)
    {
        MainThread.BeginInvokeOnMainThread(() => LiveSyncSendingDataColor = Colors.Gray);
    }


    /// <summary>
    /// This is async void for the event signature. The restart question is asked every time the
    /// engine reports a changed role.
    /// </summary>
    private async void Engine_OnRolesChanged(Engine source, EventArgs args)
    {
        // The count is read from the event's source engine when the event fires. With 3 discovered
        // clients, for example, the message reads 'gewijzigd naar 3.' followed by the restart
        // question. The shutdown itself goes through App.Engine.
        int clients = source.TotalDiscoveredClientCount;
        string message =
            $"Het aantal Remote Clients waarmee deze server verbonden mag zijn is gewijzigd naar {clients}.\r\n\r\nWilt je de applicatie opnieuw opstarten?";
        bool result = await App.Page.DisplayAlertAsync("Information", message, "Ja", "Nee");
        // Only 'Ja' shuts the application down. 'Nee' keeps it running with the values this
        // control already holds, including a PaymentProcessorIsVisible read at construction.
        if (result) await App.Engine.ShutdownApplication();
    }
    
    
    /// <summary>
    /// Completion handler for the DeltaSync send trigger; it returns the sending lamp to gray.
    /// </summary>
    private void DeltaSyncColorTimerSend_OnDelayCompleted()
    {
        DeltaSyncSendingDataColor = Colors.Gray;
    }

    /// <summary>
    /// Completion handler for the DeltaSync receive trigger; it returns the receiving lamp to gray.
    /// </summary>
    private void DeltaSyncColorTimerReceive_OnDelayCompleted()
    {
        DeltaSyncReceivingDataColor = Colors.Gray;
    }
    
    /// <summary>
    /// Refreshes the payment processor discovered and connected counts together, for the same
    /// reason as UpdateLiveSyncCounters: the change event does not say which of the two changed.
    /// </summary>
    private void UpdatePaymentProcessorCount()
    {
        PaymentProcessorDiscoveredCount = App.Engine.PaymentProcessorClientDiscoveredCount;
        PaymentProcessorConnectedCount = App.Engine.PaymentProcessorConnectedClientCount;
    }

    private void Engine_OnPaymentProcessorClientCountChanged(Engine source, EventArgs args)
    {
        UpdatePaymentProcessorCount();
    }

    /// <summary>
    /// Attached to both payment processor triggers, so whichever one completes sets the single
    /// shared lamp to gray.
    /// </summary>
    private void PaymentProcessorColor_OnDelayCompleted()
    {
        PaymentProcessorActivityColor = Colors.Gray;
    }
    
    #region DeltaSync event handlers

    /// <summary>
    /// Called when the DeltaSync client/server is receiving data from the dedicated server.
    /// Updates the activity indicator on the UI
    /// </summary>
    private void Engine_OnDeltaSyncReceiving(Engine source, EventArgs args)
    {
        // Mirrors the LiveSync receiving handler. It calls SetDelay on the DeltaSync receive
        // trigger, then queues the green color on the UI thread.
        _DeltaSyncColorTimerReceive.SetDelay(100);
        MainThread.BeginInvokeOnMainThread(() => DeltaSyncReceivingDataColor = Colors.LightGreen);
    }

    /// <summary>
    /// Called when the DeltaSync client/server has finished receiving all data from the dedicated server.
    /// Updates the activity indicator on the UI
    /// </summary>
    private void Engine_OnDeltaSyncReceiveCompleted(Engine source, EventArgs args)
    {
        // Resets the DeltaSync receiving lamp without touching its trigger, as the LiveSync
        // counterpart does.
        MainThread.BeginInvokeOnMainThread(() => DeltaSyncReceivingDataColor = Colors.Gray);
    }

    /// <summary>
    /// Called when the DeltaSync client/server is sending data to the dedicated server.
    /// Updates the activity indicator on the UI
    /// </summary>
    private void Engine_OnDeltaSyncSending(Engine source, EventArgs args)
    {
        // Mirrors the LiveSync sending handler, using the DeltaSync send trigger and sending
        // color.
        _DeltaSyncColorTimerSend.SetDelay(100);
        MainThread.BeginInvokeOnMainThread(() => DeltaSyncSendingDataColor = Colors.LightGreen);
    }

    /// <summary>
    /// Called when the DeltaSync client/server has finished sending all data to the dedicated server.
    /// Updates the activity indicator on the UI
    /// </summary>
    private void Engine_OnDeltaSyncSendCompleted(Engine source, EventArgs args)
    {
        // Resets the DeltaSync sending lamp immediately when the engine reports the send finished.
        MainThread.BeginInvokeOnMainThread(() => DeltaSyncSendingDataColor = Colors.Gray);
    }

    #endregion DeltaSync event handlers

    #region PaymentProcessorSync event handlers


    /// <summary>
    /// Called when the PaymentProcessor is receiving data.
    /// Updates the activity indicator on the UI
    /// </summary>
    private void Engine_OnPaymentProcessorReceivingData(Engine source, EventArgs args)
    {
        // The payment processor has one lamp for both directions, so receiving and sending both
        // show Yellow and cannot be told apart on screen.
        _PaymentProcessorColorTimerReceive.SetDelay(100);
        MainThread.BeginInvokeOnMainThread(() => PaymentProcessorActivityColor = Colors.Yellow);
    }

    /// <summary>
    /// Called when the PaymentProcessor has finished receiving all data.
    /// Updates the activity indicator on the UI
    /// </summary>
    private void Engine_OnPaymentProcessorReceiveCompleted(Engine source, EventArgs args)
    {
        // Because both directions share this lamp, a receive-completed event turns it gray even
        // while a send is still active, until the next sending or receiving event lights it again.
        MainThread.BeginInvokeOnMainThread(() => PaymentProcessorActivityColor = Colors.Gray);
    }

    /// <summary>
    /// Called when the PaymentProcessor is sending data.
    /// Updates the activity indicator on the UI
    /// </summary>
    private void Engine_OnPaymentProcessorSendingData(Engine source, EventArgs args)
    {
        // Uses the same Yellow as receiving. Both payment processor triggers end in the same
        // handler, so either one's completion turns the lamp gray.
        _PaymentProcessorColorTimerReceive.SetDelay(100);
        MainThread.BeginInvokeOnMainThread(() => PaymentProcessorActivityColor = Colors.Yellow);
    }

    /// <summary>
    /// Called when the PaymentProcessor has finished sending all data.
    /// Updates the activity indicator on the UI
    /// </summary>
    private void Engine_OnPaymentProcessorSendCompleted(Engine source, EventArgs args)
    {
        // Same shared-lamp rule as the receive-completed handler: this gray also covers any
        // receive still in progress.
        MainThread.BeginInvokeOnMainThread(() => PaymentProcessorActivityColor = Colors.Gray);
    }

    #endregion PaymentProcessorSync event handlers

    #region Database event handlers

    /// <summary>
    /// Called when the database service is receiving data from the database server.
    /// Updates the activity indicator on the UI
    /// </summary>
    private void Engine_OnDatabaseReceivingData(Engine source, EventArgs args)
    {
        // The database lamp is the only one that shows direction by color: LightBlue while
        // receiving and Yellow while sending.
        _DatabaseColorTimerReceive.SetDelay(100);
        MainThread.BeginInvokeOnMainThread(() => DatabaseActivityColor = Colors.LightBlue);
    }

    /// <summary>
    /// Called when the database service has finished receiving all data from the database server.
    /// Updates the activity indicator on the UI
    /// </summary>
    private void Engine_OnDatabaseReceiveCompleted(Engine source, EventArgs args)
    {
        // Clears the shared database lamp, so a send still in progress is no longer shown until
        // its next sending event.
        MainThread.BeginInvokeOnMainThread(() => DatabaseActivityColor = Colors.Gray);
    }

    /// <summary>
    /// Called when the database service is sending data to the database server.
    /// Updates the activity indicator on the UI
    /// </summary>
    private void Engine_OnDatabaseSendingData(Engine source, EventArgs args)
    {
        // Uses the receive trigger variable. Both database triggers end in
        // DatabaseColor_OnDelayCompleted, so the gray reset is the same either way.
        _DatabaseColorTimerReceive.SetDelay(100);
        MainThread.BeginInvokeOnMainThread(() => DatabaseActivityColor = Colors.Yellow);
    }

    /// <summary>
    /// Called when the database service has finished sending all data to the database server.
    /// Updates the activity indicator on the UI
    /// </summary>
    private void Engine_OnDatabaseSendCompleted(Engine source, EventArgs args)
    {
        // Turns the shared database lamp gray immediately after a send finishes, whichever
        // direction lit it last.
        MainThread.BeginInvokeOnMainThread(() => DatabaseActivityColor = Colors.Gray);
    }


    #endregion Database event handlers

    /// <summary>
    /// The engine property is read, as in the other count handlers.
    /// </summary>
    private void Engine_OnTotalDiscoveredClientCountChanged(Engine source, EventArgs args)
    {
        // This is the same engine value the roles-changed alert quotes as the number of remote
        // clients.
        DiscoveredClientCount = App.Engine.TotalDiscoveredClientCount;
    }

    /// <summary>
    /// The server-side DeltaSync count is updated only by this event, independently of the
    /// connected count from Engine_OnDeltaSyncClientCountChanged.
    /// </summary>
    private void Engine_OnDeltaSyncServerClientCountChanged(Engine source, EventArgs args)
    {
        DeltaSyncServerClientCount = App.Engine.DeltaSyncServerClientCount;
    }

    private void Engine_OnLiveSyncServerClientCountChanged(Engine source, EventArgs args)
    {
        // Feeds LiveSyncServerClientCount, which is kept apart from the LiveSync discovered and
        // connected counts refreshed by UpdateLiveSyncCounters.
        LiveSyncServerClientCount = App.Engine.LiveSyncServerClientCount;
    }

    private void Engine_OnPaymentProcessorServerClientCountChanged(Engine source, EventArgs args)
    {
        // Feeds PaymentProcessorServerClientCount, kept apart from the pair refreshed by
        // UpdatePaymentProcessorCount.
        PaymentProcessorServerClientCount = App.Engine.PaymentProcessorServerClientCount;
    }


    /// <summary>
    /// Called when the database activity delay has elapsed.
    /// Resets the activity indicator on the UI
    /// </summary>
    private void DatabaseColor_OnDelayCompleted()
    {
        // Both database triggers call this, so whichever completes first turns the lamp gray, even
        // if the other direction's activity has not finished.
        DatabaseActivityColor = Colors.Gray;
    }

    #endregion private methods
}
