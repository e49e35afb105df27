/*
 * Finds PrinoVex stations on the local network over multicast DNS and turns their announcements
 * into host notifications. Each interface the multicast service finds triggers a query for all
 * services and for PrinoVex instances, and each answer drives the next query: service name to PTR,
 * instance to SRV, SRV target to A. Instance answers carrying a "DnsResponderAnnounce=" JSON
 * payload are parsed and handed, with the A-record address, to the shared DnsProcessor;
 * client-server requests carrying the same payload take the same route. The processor's
 * HostDetected is re-raised as this reader's own until Stop or Dispose detaches the handlers.
 */
using PrinoVex.Communication;
using PrinoVex.Communication.Models;
using Makaretu.Dns;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Net;
using System.Net.NetworkInformation;

namespace PrinoVex.Discovery
{
    internal class BrivevioDnsReader
    {
        /// <summary>
        /// The reader itself is the source; the connection details come unchanged from the
        /// DnsProcessor.
        /// </summary>
        public delegate void HostDetectedHandler(BrivevioDnsReader source, BrivevioDnsServerResponse ConnectionDetails);

        public event HostDetectedHandler? HostDetected;

        // Make Logger
        private static readonly ILogger<BrivevioDnsReader> _Log = App.Engine.LogFactory.CreateLogger<BrivevioDnsReader>();

        /// <summary>
        /// Multicast transport that sends the PTR, SRV and A queries and reports raw answers
        /// through AnswerReceived.
        /// </summary>
        readonly MulticastService _mdns;
        readonly ServiceDiscovery _sd;

        readonly DnsProcessor _DnsProcessor;

        /// <summary>
        /// Written only by this class's handlers: host names from service names and SRV targets,
        /// the IPv4 address from A records.
        /// </summary>
        private BrivevioDnsServerResponse _dnsServerResponse;

        /// <summary>
        /// For a service name containing "PrinoVex", the name is kept as host name and a PTR query
        /// asks for its instances; other names are ignored.
        /// </summary>
        private void _sd_ServiceDiscovered(object sender, DomainName serviceName)
        {
            if (serviceName.ToString().Contains("PrinoVex"))
            {
                _dnsServerResponse.HostName = serviceName.ToString();
                _mdns.SendQuery(serviceName, DnsClass.IN, DnsType.PTR);
                return;
            }
        }

        private void _sd_ServiceInstanceDiscovered(object? sender, ServiceInstanceDiscoveryEventArgs e)
        {
            // A null instance name also passes, so such messages are still searched for an
            // announce; only the SRV follow-up below needs the name.
            if (null == e.ServiceInstanceName || e.ServiceInstanceName.ToString().Contains("PrinoVex"))
            {
                IPAddress ip = IPAddress.None;
                string value = string.Empty;
                DnsResponderAnnounce brivevioAnnounce = new DnsResponderAnnounce();
                string KeyName;
                string KeyValue;
                int index;

                // If several answers carry the key, the last one that parses wins; a parse failure
                // keeps the earlier value.
                foreach (var resource in e.Message.Answers)
                {
                    KeyName = resource.ToString();
                    KeyValue = "DnsResponderAnnounce=";
                    if (KeyName.Contains(KeyValue))
                    {
                        index = KeyName.IndexOf(KeyValue) + KeyValue.Length;
                        // Example: text ending `DnsResponderAnnounce={\"a\":1}"` leaves
                        // `{\"a\":1}"` after the key, `{\"a\":1}` after TrimEnd and `{"a":1}`
                        // after the Replace.
                        string jsonAnnounce = KeyName.Substring(index).TrimEnd('"').Replace("\\\"", "\"");
                        if (null != jsonAnnounce)
                        {
                            // deserialize JSON into object
                            try
                            {
                                // JSON "null" deserializes to null, so the fallback keeps
                                // brivevioAnnounce non-null.
                                brivevioAnnounce =
                                    JsonConvert.DeserializeObject<DnsResponderAnnounce>(jsonAnnounce)
                                ?? new DnsResponderAnnounce();
                            }
                            catch (JsonReaderException ex)
                            {
                                _Log.LogError(ex, "Failed to deserialize DnsResponderAnnounce from JSON data: {jSonData}", jsonAnnounce);
                                System.Diagnostics.Debugger.Break();
                            }
                        }
                    }
                }

                // The last A record wins; with none, ip stays IPAddress.None and value stays
                // empty, and both are still passed on below.
                foreach (var addressRecord in e.Message.Answers.OfType<AddressRecord>())
                {
                    if (addressRecord.Type == DnsType.A)
                    {
                        ip = addressRecord.Address;
                        value = addressRecord.CanonicalName;
                    }
                }

                // Runs once, after all answer records, with the announce parsed from the TXT
                // record or an empty default when there was none.
                _DnsProcessor.ProcessAnnounce(brivevioAnnounce, ip, value);
                if (null != e.ServiceInstanceName)
                {
                    // The SRV answer reaches _mdns_AnswerReceived, which then asks for the
                    // target's A record.
                    _mdns.SendQuery(e.ServiceInstanceName, DnsClass.IN, DnsType.SRV);
                }
            }
        }

        /// <summary>
        /// SRV records named with "PrinoVex" set the host name and trigger an A query for their
        /// target; A records whose own name contains "PrinoVex" set the client address. Both loops
        /// read the same message, so an A record sent along with its SRV record is taken in the
        /// same call.
        /// </summary>
        private void _mdns_AnswerReceived(object? sender, MessageEventArgs e)
        {
            // Process SRV-records
            using var srvEnum = e.Message.Answers.OfType<SRVRecord>().GetEnumerator();
            while (srvEnum.MoveNext())
            {
                var srvRecord = srvEnum.Current;

                if (srvRecord.Name.ToString().Contains("PrinoVex"))
                {
                    _dnsServerResponse.HostName = srvRecord.Target.ToString();
                    _mdns.SendQuery(srvRecord.Target, DnsClass.IN, DnsType.A);
                }
            }

            // Process A-records (IPv4)
            using var addressEnum = e.Message.Answers.OfType<AddressRecord>().GetEnumerator();
            while (addressEnum.MoveNext())
            {
                var aRecord = addressEnum.Current;

                if (aRecord.Name.ToString().Contains("PrinoVex") && aRecord.Type == DnsType.A)
                {
                    _dnsServerResponse.ClientIP = aRecord.Address;  // make globally accessible
                }
            }
        }

        /// <summary>
        /// Can run once per interface found, so the queries are repeated each time.
        /// </summary>
        private void _mdns_NetworkInterfaceDiscovered(object? sender, NetworkInterfaceEventArgs e)
        {
            _sd.QueryAllServices();
            _sd.QueryServiceInstances(new DomainName("PrinoVex.local"));
            _Log.LogDebug("Ask for the name of all services.");
        }

        /// <summary>
        /// Same key search and unescaping as the mDNS path, but the address is the request's
        /// LocalIP and its text form serves as the name. Data without the key is ignored.
        /// </summary>
        public void ProcessClientServerRequest(ClientServerRequest request)
        {
            string KeyValue = "DnsResponderAnnounce=";
            if (request.Data.Contains(KeyValue))
            {
                int index = request.Data.IndexOf(KeyValue) + KeyValue.Length;
                DnsResponderAnnounce brivevioAnnounce =
                    JsonConvert.DeserializeObject<DnsResponderAnnounce>(request.Data.Substring(index).TrimEnd('"').Replace("\\\"", "\""))
                ?? new DnsResponderAnnounce();
                _DnsProcessor.ProcessAnnounce(brivevioAnnounce, request.LocalIP, request.LocalIP.ToString());
            }
        }

        /// <summary>
        /// Handlers are attached before _mdns.Start so the interface events raised once it runs
        /// already reach the query logic.
        /// </summary>
        public BrivevioDnsReader()
        {
            _mdns = new MulticastService();
            _sd = new ServiceDiscovery(_mdns);
            _DnsProcessor = DnsProcessor.Instance;

            _dnsServerResponse = new BrivevioDnsServerResponse();

            RegisterHandlers();

            _mdns.Start();
        }

        /// <summary>
        /// Asks the network for the stations offering the PrinoVex service; their answers arrive
        /// through ServiceInstanceDiscovered.
        /// </summary>
        public void LocateBrivevioWindowsApp()
        {
            _sd.QueryServiceInstances("_PrinoVex._tcp");
        }

        void RegisterHandlers()
        {
            _mdns.NetworkInterfaceDiscovered += _mdns_NetworkInterfaceDiscovered;
            _sd.ServiceDiscovered += _sd_ServiceDiscovered;
            _sd.ServiceInstanceDiscovered += _sd_ServiceInstanceDiscovered;
            _mdns.AnswerReceived += _mdns_AnswerReceived;

            // DnsProcessor is the shared instance; UnregisterHandlers removes this subscription too,
            // so a stopped reader hands no host on to the communication manager that stopped it.
            _DnsProcessor.HostDetected += _DnsProcessor_HostDetected;
        }

        void _DnsProcessor_HostDetected(DnsProcessor source, BrivevioDnsServerResponse ConnectionDetails)
        {
            // The local copy keeps a subscriber removed between the null check and the call from
            // causing a null invocation.
            HostDetectedHandler? handler = HostDetected;
            if (handler != null)
                handler(this, ConnectionDetails);
        }

        /// <summary>
        /// Detaches first so no handler runs while the shared DnsProcessor, the transport and the
        /// discovery layer shut down.
        /// </summary>
        public void Dispose()
        {
            UnregisterHandlers();
            _DnsProcessor.Stop();
            _mdns.Stop();
            _sd.Dispose();
        }

        /// <summary>
        /// Only detaches the handlers; the multicast service keeps running, but no host notification
        /// passes through any more.
        /// </summary>
        public void Stop()
        {
            UnregisterHandlers();
        }

        void UnregisterHandlers()
        {
            _mdns.NetworkInterfaceDiscovered -= _mdns_NetworkInterfaceDiscovered;
            _sd.ServiceDiscovered -= _sd_ServiceDiscovered;
            _sd.ServiceInstanceDiscovered -= _sd_ServiceInstanceDiscovered;
            _mdns.AnswerReceived -= _mdns_AnswerReceived;
            _DnsProcessor.HostDetected -= _DnsProcessor_HostDetected;
        }
    }
}
