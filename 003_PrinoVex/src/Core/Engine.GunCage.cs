using PrinoVex.Database.Models;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        /// <summary>
        /// Prints a SYTAREX result as its label (the gun cage's basket prints each result it saves).
        /// </summary>
        public Task Print(SytarexResults sytarexResult) => PrintSytarexTag(sytarexResult);
    }
}
