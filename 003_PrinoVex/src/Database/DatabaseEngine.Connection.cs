using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;
using SQLite;
using SQLitePCL;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
  /// <summary>
  /// The database is opened through SQLite3 Multiple Ciphers (SQLite3MC.PCLRaw.bundle), which
  /// encrypts a file opened with a key. sqlite-net's own start sets its e_sqlite3 provider (which
  /// ignores the key), so that start runs first and the SQLite3MC provider is set after it.
  /// </summary>
  static DatabaseEngine()
  {
    System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SQLiteConnection).TypeHandle);
    raw.SetProvider(new SQLite3Provider_sqlite3mc());
  }

  /// <summary>
  /// Opens the database file named by the connection string, with the key and the post-key
  /// action (REGEXP) the constructor put in it.
  /// </summary>
  private SQLiteAsyncConnection OpenEncryptedDatabase() => new(_DatabaseConnectionString);

  /// <summary>
  /// The open connection under the name part of the code uses.
  /// </summary>
  private SQLiteAsyncConnection _connection => _database;

  /// <summary>
  /// Hands out access to the connection one block at a time; disposing the token releases it.
  /// </summary>
  private static class QueryLogCommunicator
  {
    private static readonly SemaphoreSlim _Gate = new(1, 1);

    public static async Task<IDisposable> RequestAccessAsync()
    {
      await _Gate.WaitAsync();
      return new Token();
    }

    private sealed class Token : IDisposable
    {
      private int _Released;

      public void Dispose()
      {
        if (Interlocked.Exchange(ref _Released, 1) == 0) _Gate.Release();
      }
    }
  }

  /// <summary>
  /// Marks the database as held by a method (the owner) while it writes. Returns false when that
  /// owner already holds it, so a caller can wait and try again.
  /// </summary>
  private Task<bool> LockDb(string owner)
  {
    bool added = LockOwners.TryAdd(owner, new LockEntry { LockOwner = owner, LockTime = DateTime.Now });
    DatabaseLocked = !LockOwners.IsEmpty;
    return Task.FromResult(added);
  }

  /// <summary>
  /// Releases what LockDb took for that owner (without an owner: every lock).
  /// </summary>
  private Task UnlockDb(string? owner = null)
  {
    if (owner is null) LockOwners.Clear();
    else LockOwners.TryRemove(owner, out _);
    DatabaseLocked = !LockOwners.IsEmpty;
    return Task.CompletedTask;
  }
}

/// <summary>
/// sqlite-net has no way to add an SQL function; this joins one through SQLitePCL's raw
/// create_function. The function gets the SQL arguments as .NET values (null, long, double,
/// string or byte[]) and its result goes back as the SQL value.
/// </summary>
public static class SQLiteConnectionFunctions
{
  public static void RegisterFunction(this SQLiteConnection connection, string name, int argumentCount,
    bool deterministic, Func<object?[], object?> function)
  {
    int flags = raw.SQLITE_UTF8 | (deterministic ? raw.SQLITE_DETERMINISTIC : 0);
    int result = raw.sqlite3_create_function(connection.Handle, name, argumentCount, flags, null,
      (ctx, _, args) =>
      {
        object?[] values = args.Select(ToValue).ToArray();
        switch (function(values))
        {
          case null: raw.sqlite3_result_null(ctx); break;
          case int i: raw.sqlite3_result_int(ctx, i); break;
          case long l: raw.sqlite3_result_int64(ctx, l); break;
          case bool b: raw.sqlite3_result_int(ctx, b ? 1 : 0); break;
          case double d: raw.sqlite3_result_double(ctx, d); break;
          case byte[] blob: raw.sqlite3_result_blob(ctx, blob); break;
          case object o: raw.sqlite3_result_text(ctx, o.ToString()); break;
        }
      });
    if (result != raw.SQLITE_OK)
      throw SQLiteException.New((SQLite3.Result)result, $"Could not register the SQL function {name}");
  }

  private static object? ToValue(sqlite3_value value) => raw.sqlite3_value_type(value) switch
  {
    raw.SQLITE_INTEGER => raw.sqlite3_value_int64(value),
    raw.SQLITE_FLOAT => raw.sqlite3_value_double(value),
    raw.SQLITE_TEXT => raw.sqlite3_value_text(value).utf8_to_string(),
    raw.SQLITE_BLOB => raw.sqlite3_value_blob(value).ToArray(),
    _ => null
  };
}
