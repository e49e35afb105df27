using System;
using static PrinoVex.Communication.Models.DnsResponderAnnounce;
using Microsoft.Extensions.Logging;
using System.Net;

namespace PrinoVex.Communication.Models
{
    internal class BrivevioDnsServerResponse : IComparable<BrivevioDnsServerResponse>, IEquatable<BrivevioDnsServerResponse>
    {
        private readonly ILogger<BrivevioDnsServerResponse> _Log;
        private string _hostName;

        internal enum EnumDeltaSyncState
        {
            not_started = 0,
            started = 1,
            completed = 2,
        }

        #region BrivevioDnsServerResponse
        public BrivevioDnsServerResponse()
        {
            _hostName = string.Empty;
            LastSeen = DateTime.Now;
            FingerPrint = Guid.Empty;
            // Stays None until Create or a caller sets an address.
            ClientIP = IPAddress.None;
            Port = 0;
            MessageType = eMessageType.not_defined;
            Version = App.Engine.CurrentVersion;
        }

        public string HostName
        {
            get { return _hostName; }
            set { _hostName = value; }
        }

        public DateTime LastSeen { get; set; }

        public Guid FingerPrint { get; set; }

        public IPAddress ClientIP { get; set; }

        public int Port { get; set; }

        public eMessageType MessageType { get; set; }

        public string Version { get; set; }

        public EnumDeltaSyncState DeltaSyncState { get; set; }

        /// <summary>
        /// Who announced this host; a changed identity means the host was restarted.
        /// </summary>
        public string HostIdentity { get; set; } = string.Empty;

        public bool SubscribeToNotifications { get; set; }

        /// <summary>
        /// Seconds since 1970 at the host's latest announcement, compared by the idle check.
        /// </summary>
        public int LastSecCounter { get; set; }

        /// <summary>
        /// Creates a new <see cref="BrivevioDnsServerResponse"/> from the data of a connecting client.
        /// </summary>
        /// <param name="clientConnectbase">Contains data about the sender.</param>
        /// <returns>The newly created <see cref="BrivevioDnsServerResponse"/>, or <see langword="null"/> if the data could not be read.</returns>
        public static BrivevioDnsServerResponse Create(ClientConnectBase clientConnectbase)
        {
            BrivevioDnsServerResponse newObject;
            Exception exception;
            BrivevioDnsServerResponse result;
            // Any failure, such as a null or unparsable IP string, is logged and returns null
            // instead of throwing.
            try
            {
                newObject = new BrivevioDnsServerResponse();
                newObject.ClientIP = IPAddress.Parse(clientConnectbase.IP);
                newObject.Port = clientConnectbase.Port;
                newObject.MessageType = clientConnectbase.MessageType;
                newObject.FingerPrint = clientConnectbase.FingerPrint;
                newObject.Version = App.Engine.CurrentVersion;
                result = newObject;
            }
            catch (Exception e)
            {
                exception = e;
                App.Engine.Logger.LogError(exception, "");
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Checks whether the response describes a usable server on the local network.
        /// </summary>
        /// <returns><see langword="true"/> if the response is valid, otherwise <see langword="false"/>.</returns>
        public bool IsValid()
        {
            if (MessageType == eMessageType.not_defined)
            {
                return false;
            }
            // Accepts ports 1 to 65534 only.
            if (!(Port > 0) || !(Port < 65535))
            {
                return false;
            }
            // Create never sets the host name, so its result fails here until HostName is
            // assigned.
            if (string.IsNullOrWhiteSpace(HostName))
            {
                return false;
            }
            // Must stay before IsLocalAddress, so that only four-byte IPv4 addresses reach its
            // byte checks.
            if (ClientIP.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
            {
                return false;
            }
            if (!IsLocalAddress(ClientIP))
            {
                return false;
            }
            if (Guid.Empty == FingerPrint)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks whether an <see cref="IPAddress"/> lies in a private network range.
        /// </summary>
        /// <param name="clientIP">The address to check.</param>
        /// <returns><see langword="true"/> if the address is private, otherwise <see langword="false"/>.</returns>
        public static bool IsLocalAddress(IPAddress clientIP)
        {
            byte[] ip = clientIP.GetAddressBytes();
            // A loopback address is this machine itself, where two stations may run side by side.
            if (ip[0] == 127)
            {
                return true;
            }
            if (ip[0] == 10)
            {
                return true;
            }
            if (ip[0] == 192 && ip[1] == 168)
            {
                return true;
            }
            if (ip[0] == 172 && !(ip[1] < 16) && !(ip[1] > 31))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Orders only by address bytes. Port, host and fingerprint play no part, and a null other
        /// sorts as -1.
        /// </summary>
        public int CompareTo(BrivevioDnsServerResponse other)
        {
            if (other == null)
            {
                return -1;
            }
            byte[] ip = ClientIP.GetAddressBytes();
            byte[] otherIp = other.ClientIP.GetAddressBytes();
            for (int index = 0; index < ip.Length; index++)
            {
                if (ip[index] != otherIp[index])
                {
                    return otherIp[index] - ip[index];
                }
            }
            // Equal addresses return 0. Equals depends on this value.
            return 0;
        }

        public bool Equals(BrivevioDnsServerResponse other)
        {
            // Two responses with the same address are equal even if port or fingerprint differ.
            return 0 == CompareTo(other);
        }

        /// <summary>
        /// Creates a copy of this <see cref="BrivevioDnsServerResponse"/>.
        /// </summary>
        public BrivevioDnsServerResponse Clone()
        {
            // LastSeen is set to the time of cloning and DeltaSyncState to not_started. The
            // IPAddress instance is shared with the source.
            BrivevioDnsServerResponse copy = new BrivevioDnsServerResponse();
            copy.ClientIP = ClientIP;
            copy.HostName = HostName;
            copy.Port = Port;
            copy.MessageType = MessageType;
            copy.Version = Version;
            copy.FingerPrint = FingerPrint;
            return copy;
        }
        #endregion BrivevioDnsServerResponse
    }
}
