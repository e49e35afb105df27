/*
 * Declares an asynchronous ResolveLoadResults on DatabaseEngine whose body is empty, so it
 * completes immediately.
 */
using PrinoVex.Database.Models;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        public async Task ResolveLoadResults()
        {
        }

    }
}
