namespace Makaretu.Dns
{
    using System.Net;

    /// <summary>
    ///   Announcement that a service instance has been stopped.
    /// </summary>
    public class ServiceInstanceShutdownEventArgs : MessageEventArgs
    {
        /// <summary>
        ///   The service instance that has been stopped.
        /// </summary>
        public DomainName ServiceInstanceName { get; set; }
    }
}
