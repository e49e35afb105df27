using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database
{
    /// <summary>
    /// provides async methods and awaitable events.
    /// </summary>
    public partial class DatabaseEngine
    {
    }
}
