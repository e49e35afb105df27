namespace Makaretu.Dns
{
    using System.Net;

    /// <summary>
    ///   Announcement of a service instance has been discovered.
    /// </summary>
    public class ServiceInstanceDiscoveryEventArgs : MessageEventArgs
    {
        /// <summary>
        ///   The service instance that has been discovered.
        /// </summary>
        public DomainName ServiceInstanceName { get; set; }
    }
}
