using PrinoVex.Database.Models;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        /// <summary>
        /// Prints a SYTAREX result as its label (the gun cage's basket prints each result it saves).
        /// </summary>
        public Task Print(SytarexResults sytarexResult) => PrintSytarexTag(sytarexResult);

        /// <summary>
        /// Whether the internet was reachable at the last check (the iDEAL payments need it).
        /// </summary>
        public bool InternetAvailable => _isInternetAvailable;
    }
}
