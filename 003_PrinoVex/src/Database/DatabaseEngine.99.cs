/*
 * Opens the async SQLite connection that the class's other methods share, then uses a version
 * table to report whether the database holds data. It also looks up an introducee by a
 * case-insensitive match on surname and initials.
 */
using SQLite;
using Tasks = System.Threading.Tasks;
using PrinoVex.Database.Models;

namespace PrinoVex.Database {

    public partial class DatabaseEngine : IDisposable {
        /// <summary>
        /// Must run first, since it assigns _database, which the other methods read.
        /// </summary>
        public async Task<bool> CreateTablesAsync() {
            // Initialize database
            _database = new SQLiteAsyncConnection(DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);

            // Create table
            CreateTableResult createResult = await _database.CreateTableAsync<DatabaseVersion>();
            // A table created just now has no rows, so RebuildDatabase returns false here.
            if (createResult == CreateTableResult.Created)
                return await RebuildDatabase(_database);

            List<DatabaseVersion> versions = await _database.Table<DatabaseVersion>().ToListAsync();
            if (versions.Count == 0)
                return await RebuildDatabase(_database);
            return true;
        }

        public async Task<bool> UpdateIntroduceeSick(IntroduceeRegister? introduceeRegister, TimeSpan timeSpan) {
            DateTime endTime = DateTime.Now.Add(timeSpan);
            DateTime startTime = DateTime.Now;
            List<IntroduceeRegister> register = await _database.Table<IntroduceeRegister>().ToListAsync();
            foreach (IntroduceeRegister item in register) {
                // Uses an ordinal ignore-case comparison, so "Smith" matches "SMITH"; the first
                // row matching both fields returns true.
                if (item.SurName.AsSpan().CompareTo(introduceeRegister.SurName, StringComparison.OrdinalIgnoreCase) == 0 &&
                    item.Initials.AsSpan().CompareTo(introduceeRegister.Initials, StringComparison.OrdinalIgnoreCase) == 0) {

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes nothing: returns true only when the connection is set and the version table has
        /// at least one row.
        /// </summary>
        private async Task<bool> RebuildDatabase(SQLiteAsyncConnection sqlConnection) {
            if (sqlConnection == null)
                return false;

            var databases = await sqlConnection.Table<DatabaseVersion>().ToListAsync();

            if (databases.Count == 0)
                return false;
            return true;
        }
    }
}
