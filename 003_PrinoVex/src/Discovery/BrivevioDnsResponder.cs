/*
 * Advertises this station on multicast DNS as the "sync" instance of "_PrinoVex._tcp" on the
 * delta-sync port, with a JSON summary of its roles, ports, version and instance id stored as a
 * TXT property. The constructor builds the profile, the multicast service and the discovery that
 * wraps it. Start attaches query, answer and interface handlers, adds the JSON property,
 * advertises, starts multicast, and arms a 5000 ms timer whose handler announces again and re-arms
 * itself. Stop cancels the timer and sets the fields to null. Setting DeltaSyncServerEnabled runs
 * Stop, rebuilds the three objects and calls Start, so the new flag reaches the JSON.
 */
using System.Net;
using System.Net.NetworkInformation;
using PrinoVex.Communication;
using PrinoVex.Communication.Models;
using PrinoVex.Helpers;
using Makaretu.Dns;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using MessageEventArgs = Makaretu.Dns.MessageEventArgs;

namespace PrinoVex.Discovery;

/// <summary>
/// Announces a BRIVEVIO service
/// </summary>
internal class BrivevioDnsResponder
{
    /// <summary>
    /// Logger
    /// </summary>
    private readonly ILogger<BrivevioDnsResponder> _Log = App.Engine.LogFactory.CreateLogger<BrivevioDnsResponder>();

    /// <summary>
    /// Timer for sending announcement
    /// </summary>
    private TriggerOnDelayCompleted _SendAnnouncementTimer;

    /// <summary>
    /// The multicast service
    /// </summary>
    private MulticastService _MulticastService;

    /// <summary>
    /// The service discovery
    /// </summary>
    private ServiceDiscovery _ServiceDiscovery;

    /// <summary>
    /// Read only in Start when the announcement is built, so a change takes effect only because the
    /// property setter restarts the responder.
    /// </summary>
    private bool _DeltaSyncServerEnabled = true;
    /// <summary>
    /// Shared by Start, the timer handler and Stop. It is null after Stop, and Start and the
    /// handler both check for that and log an error instead of advertising.
    /// </summary>
    private ServiceProfile _ServiceProfile;
    
    

    /// <summary>
    /// Initializes a new instance of the <see cref="BrivevioDnsResponder"/> class.
    /// </summary>
    public BrivevioDnsResponder()
    {
        // This station's sync address, from its settings.
        IEnumerable<IPAddress> address = new[] { App.Engine.LocalIP };

        // Instance "sync" of type "_PrinoVex._tcp" on the delta-sync port, bound to that address.
        _ServiceProfile = new ServiceProfile(
            "sync", 
            "_PrinoVex._tcp",
            (ushort) CommunicationPorts.DeltaSyncPort, 
            address);

        _MulticastService = new MulticastService();

        // Start advertises through this discovery object before it starts the multicast service.
        _ServiceDiscovery = new ServiceDiscovery(_MulticastService);
        
        foreach (IPAddress ipAddress in MulticastService.GetIPAddresses())
        {
        }
    }
    

    /// <summary>
    /// Start announcing this service
    /// </summary>
    /// <param name="cancellationToken">The cancellation token</param>
    public void Start(CancellationToken cancellationToken = default)
    {
        _MulticastService?.QueryReceived += (_, eventArgs) =>
        {
            IEnumerable<string> names = 
                eventArgs.Message.Questions.Select(q => $"{q.Name} {q.Type}");
        };

        _MulticastService?.AnswerReceived += (_, eventArgs) =>
        {
            IEnumerable<string> names = 
                eventArgs.Message.Answers.Select(q => $"{q.Name} {q.Type}").Distinct();
        };

        _MulticastService?.NetworkInterfaceDiscovered += (_, eventArgs) =>
        {
            if (eventArgs.NetworkInterfaces != null)
            {
                foreach (NetworkInterface networkInterface in eventArgs.NetworkInterfaces)
                {
                }
            }
        };

        // The four ports go into the JSON in a fixed order: live sync, delta sync, payment
        // processor, mobile announce.
        DnsResponderAnnounce announce = new DnsResponderAnnounce
        {
            DeltaSyncServer = _DeltaSyncServerEnabled,
            LveSyncServer = true,
            HubProcessor = App.Engine.IsHubProcessor,
            PaymentProcessor = App.Engine.IsPaymentProcessor,
            MobileAnnounceProcessor = App.Engine.IsPaymentProcessor,
            Ports =
            {
                (int) CommunicationPorts.LiveSyncPort,
                (int) CommunicationPorts.DeltaSyncPort,
                (int) CommunicationPorts.PaymentProcessorPort,
                (int) CommunicationPorts.MobileAnnouncePort,
            },
            AppVersion = App.Engine.CurrentVersion,
            CID = App.Engine.GetUniqueInstanceID,
        };

        // A null profile ends Start before advertising, starting multicast or arming the timer,
        // but after the handlers above are attached.
        if (_ServiceProfile == null)
        {
            _Log.LogError("Service profile is null");
            return;
        }

        // The setter builds a fresh profile before each restart, so each profile receives this
        // property from only one Start.
        _ServiceProfile.AddProperty("DnsResponderAnnounce", JsonConvert.SerializeObject(announce));

        _ServiceDiscovery.Advertise(_ServiceProfile);
            
        _MulticastService?.Start();
        // The handler calls SetDelay again, so announcements repeat about every 5000 ms until Stop
        // cancels the timer and sets it to null.
        _SendAnnouncementTimer = new TriggerOnDelayCompleted();
        _SendAnnouncementTimer.DelayCompleted += BrivevioDnsResponder_OnDelayCompleted;
        // announce every 5 seconds
        _SendAnnouncementTimer.SetDelay(5000);
    }

    private void BrivevioDnsResponder_OnDelayCompleted(TriggerOnDelayCompleted sender, EventArgs args)
    {
        try
        {
            if (_ServiceProfile == null)
            {
                _Log.LogError("Service profile is null");
                return;
            }

            if (_Log.IsEnabled(LogLevel.Debug))
            {
                _Log.LogDebug("Announcing services");
            }

            _ServiceDiscovery?.Announce(_ServiceProfile);

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // When there is no TXT record, an empty TXTRecord is used instead, so an empty
                // string is passed rather than null.
                var txtRecord = _ServiceProfile.Resources.OfType<TXTRecord>().FirstOrDefault() ?? new TXTRecord();
                App.Engine.MessageQueue.MobileAnnounce(txtRecord.Strings.LastOrDefault() ?? string.Empty);
            }
        }
        finally
        {
            // This runs in finally, so the timer is re-armed even when announcing throws. After
            // Stop the timer field is null and nothing is re-armed.
            _SendAnnouncementTimer?.SetDelay(5000);
        }
    }


    /// <summary>
    /// Stop the Responder
    /// </summary>
    public void Stop()
    {
        // Afterwards every field is null. A later Start without the setter's rebuild skips the
        // handlers through the null checks, then logs the error and returns.
        _SendAnnouncementTimer?.Cancel();
        _SendAnnouncementTimer = null;
        _MulticastService?.Stop();
        _MulticastService = null;

        _ServiceDiscovery?.Dispose();
        _ServiceDiscovery = null;

        _MulticastService?.Dispose();
        _MulticastService = null;

        _ServiceProfile = null;
    }
    
    
    
    /// <summary>
    /// The property is write-only, and any assignment restarts the responder, even when the value
    /// is unchanged.
    /// </summary>
    public bool DeltaSyncServerEnabled
    {
        set
        {
            _DeltaSyncServerEnabled = value;
            
            Stop();

            // Stop released the profile and the multicast services; they are made again as the
            // constructor makes them, else Start finds no profile and nothing is announced.
            _ServiceProfile = new ServiceProfile("sync", "_PrinoVex._tcp", (ushort) CommunicationPorts.DeltaSyncPort, new[] { App.Engine.LocalIP });
            _MulticastService = new MulticastService();
            _ServiceDiscovery = new ServiceDiscovery(_MulticastService);
            
            Start(CancellationToken.None);
        }
    }
}
