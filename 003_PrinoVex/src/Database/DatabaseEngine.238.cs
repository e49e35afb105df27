/*
 * Brings the app's SQLite schema up to date by creating or migrating one table per model in a
 * fixed order, reporting progress through the optional pub callback first. Each step that throws
 * SQLiteException logs an error and, at every step except the Ammunition row read, returns false,
 * so later tables are left untouched.
 */
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database
{
  public partial class DatabaseEngine : IDisposable
  {
    public async Task<bool> InitializeTables()
    {
      // pub is optional, so a null callback skips progress reporting instead of throwing.
      if (pub != null)
      {
        pub(this, "Upgrading database...");
      }

      CreateTableResult ShooterDataModelResult;

      try
      {
        ShooterDataModelResult = await _database.CreateTableAsync<Models.ShooterDataModel>();
      }
      catch (SQLiteException)
      {
        _Log.LogError("Failed to create ShooterDataModel table during upgrade from 0.0.23");
        return false;
      }

      // Only Created or Migrated lets the upgrade go on to the other tables; any other result
      // returns false without logging.
      if ((ShooterDataModelResult != CreateTableResult.Migrated) &&
          (ShooterDataModelResult != CreateTableResult.Created))
      {
        return false;
      }

      // Rows are read only after the table has been created or migrated, so the query runs against
      // the current ShooterDataModel schema.
      List<Models.ShooterDataModel> ShooterDataModellist =
          await _database.Table<Models.ShooterDataModel>().ToListAsync();

      try
      {
        foreach (var ShooterDataModelItem in ShooterDataModellist)
        {
        }
      }
      catch (SQLiteException)
      {
        _Log.LogError("Failed to change schema ShooterDataModel table during upgrade from 0.0.23");
        return false;
      }

      CreateTableResult SytarexTypesResult;
      try
      {
        SytarexTypesResult = await _database.CreateTableAsync<Models.SytarexTypes>();
      }
      catch (SQLiteException)
      {
        _Log.LogError("Failed to change schema ShooterDataModel table during upgrade from 0.0.23");
        return false;
      }

      // Ammunition rows are read before its CreateTableAsync call, so this list reflects the table
      // as it stood before migration.
      List<Models.Ammunition> Ammunitionlist =
          await _database.Table<Models.Ammunition>().ToListAsync();

      try
      {
        foreach (Models.Ammunition AmmunitionItem in Ammunitionlist)
        {
        }
      }
      catch (SQLiteException)
      {
        // Unlike the other handlers, this one does not return, so the upgrade carries on to the
        // Ammunition table.
        _Log.LogError("Failed to change schema ShooterDataModel table during upgrade from 0.0.23");
      }
      CreateTableResult AmmunitionResult;
      try
      {
        // From here on, the CreateTableAsync results are not checked; only an exception ends the
        // method with false.
        AmmunitionResult = await _database.CreateTableAsync<Models.Ammunition>();
      }
      catch (SQLiteException)
      {
        _Log.LogError("Failed to change schema ShooterDataModel table during upgrade from 0.0.23");
        return false;
      }

      CreateTableResult AmmunitionCategoriesResult;
      try
      {
        AmmunitionCategoriesResult = await _database.CreateTableAsync<Models.AmmunitionCategories>();
      }
      catch (SQLiteException)
      {
        _Log.LogError("Failed to change schema ShooterDataModel table during upgrade from 0.0.23");
        return false;
      }

      CreateTableResult EvidenceTypesResult;
      try
      {
        EvidenceTypesResult = await _database.CreateTableAsync<Models.EvidenceTypes>();
      }
      catch (SQLiteException)
      {
        _Log.LogError("Failed to change schema ShooterDataModel table during upgrade from 0.0.23");
        return false;
      }

      return true;
    }
  }
}
