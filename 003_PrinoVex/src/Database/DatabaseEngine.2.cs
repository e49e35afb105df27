using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Services;
using Microsoft.Extensions.Logging;
using SQLite;
using System.Security.Cryptography;
namespace PrinoVex.Database;

/// <summary>
/// Represents the database engine responsible for managing the application's data, including
/// ammunition, calibers, SYTAREX cards and results, sales data, wallets, user roles, user settings
/// and the introducee register.
/// </summary>
public partial class DatabaseEngine : IDisposable
{
    #region Events

    /// <summary>
    /// Signals that start-up has finished; it carries no data, so a handler has to read whatever
    /// state it needs from the engine itself.
    /// </summary>
    public delegate void StartCompleted();
    public delegate void TargetsChanged(Target arg);
    /// <summary>
    /// Delivers attendance already grouped by category, so a handler gets the grouped collection
    /// and does not have to regroup it.
    /// </summary>
    public delegate void AttendanceChanged(Collections.AttendencesByCategories arg);
    public delegate void SalesDataChanged(SalesData arg);
    public delegate void SytarexResultsChanged(SytarexResults arg);
    /// <summary>
    /// Unlike the other delegates, this one and the next carry the Handler suffix, so search for
    /// both forms when tracing the event wiring.
    /// </summary>
    public delegate void UserTagTypeChangedHandler(UserTagType arg);
    public delegate void UserTagChangedHandler(UserTag arg);

    #endregion
    /// <summary>
    /// Initializes a new instance of the <see cref="Database.DatabaseEngine"/> class with the specified logger.
    /// </summary>
    /// <param name="logger">
    /// The <see cref="ILogger{TCategoryName}"/> instance used for logging database operations and errors.
    /// The category name is set to <see cref="DatabaseEngine"/>.
    /// </param>
    public DatabaseEngine(ILogger<DatabaseEngine> logger) => _Log = logger ?? throw new ArgumentNullException(nameof(logger), "Logger instance cannot be null.");
}
