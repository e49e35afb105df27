using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Networking;
using SQLite;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Timers;

namespace PrinoVex.Database
{
    /// <summary>
    /// Main data entry model - Database.db for the entire application
    /// </summary>
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// Database connection
        /// </summary>
        private readonly SQLiteAsyncConnection _database;


        /// <summary>
        /// Create database engine in the database folder
        /// </summary>
        /// <param name="inDatabasePath"></param>
        /// <exception cref="ArgumentException"></exception>
        public DatabaseEngine(string inDatabasePath)
        {
            // Rejects null, empty and whitespace-only paths before any connection is made.
            if (string.IsNullOrWhiteSpace(inDatabasePath))
                throw new ArgumentException("you must supply a valid database path", nameof(inDatabasePath));

            _database = new(inDatabasePath);
            // These create calls are not awaited, so the tables may not exist yet when the
            // constructor returns. Callers that need them should await their own create call
            // first.
            _database.CreateTableAsync<ShooterDataModel>();

            _database.CreateTableAsync<WeaponsHandoutHistory>();
            _database.CreateTableAsync<PushDevices>();
        }
    }
}
