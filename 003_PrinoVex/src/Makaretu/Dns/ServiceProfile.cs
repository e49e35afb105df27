namespace Makaretu.Dns
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;

    /// <summary>
    ///   Defines a service and its instance name, host name and resource records.
    /// </summary>
    /// <remarks>
    ///   The constructor adds the PTR, SRV and A/AAAA records to
    ///   <see cref="Resources"/>.  You may add your own records.
    /// </remarks>
    public class ServiceProfile
    {
        private readonly DomainName instanceName;
        private DomainName serviceName;
        private DomainName hostName;
        private DomainName domain;
        private List<ResourceRecord> resources;
        private List<string> extraTxtStrings;

        /// <summary>
        ///   Creates a new instance of the <see cref="ServiceProfile"/>
        ///   class with the specified values.
        /// </summary>
        /// <param name="instanceName">
        ///   Identifies an instance of a service.  For example Bob's machine.
        /// </param>
        /// <param name="serviceName">
        ///   The TCP/IP and service name.  For example, _http._tcp.
        /// </param>
        /// <param name="port">
        ///   The TCP port number.
        /// </param>
        /// <param name="addresses">
        ///   The addresses where the specified service instance is located.
        ///   When <b>null</b>, the link local addresses are used.
        /// </param>
        public ServiceProfile(DomainName instanceName, DomainName serviceName, ushort port, IEnumerable<IPAddress> addresses = null)
        {
            this.instanceName = instanceName;
            this.serviceName = serviceName;
            // The domain must be set before the records are built, because their names are derived
            // from it.
            this.domain = new DomainName(MulticastService.MulticastDomainName);

            // Multi-label instance names use only their first label as the host; single-label
            // names are joined with the domain. For example, "bob.pc" gives host "bob", and "bob"
            // gives "bob.local". The host must be set here because the SRV and address records
            // below copy it.
            HostName = this.instanceName.Labels.Count > 1
                ? new DomainName(instanceName.Labels[0])
                : DomainName.Join(InstanceName, Domain);

            Resources = new List<ResourceRecord>
            {
                new PTRRecord
                {
                    Name = FullyQualifiedServiceName,
                    DomainName = InstanceName,
                }
            };

            // The SRV record keeps the host name and fully qualified name as they are now. Later
            // changes to HostName, ServiceName or Domain do not update it.
            Resources.Add(new SRVRecord
            {
                Name = FullyQualifiedName,
                Port = port,
                Target = HostName,
            });

            if (addresses == null)
            {
                // Only null falls back to the link-local addresses. An empty sequence adds no
                // address records at all.
                addresses = MulticastService.GetLinkLocalAddresses();
            }

            foreach (var address in addresses)
            {
                // Each address adds one record named by HostName, so a repeated address gives a
                // repeated record.
                this.Resources.Add(AddressRecord.Create(HostName, address));
            }
        }

        /// <summary>
        ///   Domain where the service instance resides.
        /// </summary>
        public DomainName Domain
        {
            get
            {
                return domain;
            }
            set
            {
                // Records already in Resources keep names built from the previous domain.
                domain = value;
            }
        }

        /// <summary>
        ///   Fully qualified name of the service instance.
        /// </summary>
        /// <value>
        ///   A concatenation of <see cref="InstanceName"/>,
        ///   <see cref="ServiceName"/> and <see cref="Domain"/>.
        /// </value>
        public DomainName FullyQualifiedName
        {
            get
            {
                // With instance "printer", service "_http._tcp" and domain "local", this gives
                // "printer._http._tcp.local".
                return DomainName.Join(InstanceName, ServiceName, Domain);
            }
        }

        /// <summary>
        ///   Fully qualified name of service name.
        /// </summary>
        /// <value>
        ///   A concatenation of <see cref="ServiceName"/> and <see cref="Domain"/>.
        /// </value>
        public DomainName FullyQualifiedServiceName
        {
            get
            {
                return DomainName.Join(ServiceName, Domain);
            }
        }

        /// <summary>
        ///   Host name of the service instance.
        /// </summary>
        public DomainName HostName
        {
            get
            {
                return hostName;
            }
            set
            {
                hostName = value;
            }
        }

        /// <summary>
        ///   Name of the service instance.
        /// </summary>
        /// <value>
        ///   A DNS label.
        /// </value>
        public DomainName InstanceName
        {
            get
            {
                return instanceName;
            }
        }

        /// <summary>
        ///   The service and transport protocols name.
        /// </summary>
        /// <value>
        ///   For example, "_http._tcp".
        /// </value>
        /// <seealso href="http://www.dns-sd.org/ServiceTypes.html">Service Types</seealso>
        public DomainName ServiceName
        {
            get
            {
                return serviceName;
            }
            set
            {
                serviceName = value;
            }
        }

        /// <summary>
        ///   Resource records for the service.
        /// </summary>
        /// <value>
        ///   Any resource records for the service, typically <see cref="TXTRecord"/>s.
        /// </value>
        public List<ResourceRecord> Resources
        {
            get
            {
                return resources;
            }
            set
            {
                resources = value;
            }
        }

        /// <summary>
        ///   Additional strings for a <see cref="TXTRecord"/>.
        /// </summary>
        /// <value>
        ///   Each string follows the key=value pattern.
        /// </value>
        public List<string> ExtraTxtStrings
        {
            get
            {
                return extraTxtStrings;
            }
            set
            {
                extraTxtStrings = value;
            }
        }

        /// <summary>
        ///   Adds a property to the <see cref="TXTRecord"/> of the service,
        ///   creating the record when there is none yet.
        /// </summary>
        /// <remarks>
        ///   The string is of the form "<i>key</i>=<i>value</i>".
        /// </remarks>
        public void AddProperty(string key, string value)
        {
            // Properties only ever go into the first TXT record in Resources. Keys are not
            // checked, so adding the same key twice appends a second string.
            switch (Resources.OfType<TXTRecord>().FirstOrDefault())
            {
                case null:
                        // The new TXT record takes its name from FullyQualifiedName at the time of
                        // the first call, so set Domain and ServiceName before adding properties.
                        var txtRecord = new TXTRecord
                        {
                            Name = FullyQualifiedName
                        };
                        Resources.Add(txtRecord);
                        txtRecord.Strings.Add($"{key}={value}");
                        break;

                case var record:
                        record.Strings.Add(key + "=" + value);
                        break;
            }
        }
    }
}
