/*
 * Two private upgrade steps that run on the engine's shared SQLite connection. Each one calls
 * CreateTableAsync for its models and counts a Created or Migrated result as success. It then
 * re-saves the existing rows through UpdateAsync. If an exception occurs, each step logs it and
 * returns false rather than rethrowing.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SQLite;
using Syncfusion.Maui.PdfViewer;
using System.Reflection;
using System.Security.Cryptography;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public delegate void StatusMessageChangedHandler(object sender, string message);
    /// <summary>
    /// Raised with a progress text before the sales history upgrade starts, with this engine as the
    /// sender.
    /// </summary>
    public event StatusMessageChangedHandler? StatusMessageChanged;

    private async Task<bool> UpgradeSalesDataHistory()
    {
        try
        {
            StatusMessageChanged?.Invoke(this, "Upgrading database...");

            // CreateTableAsync creates the table if it is absent, or adds columns the model has
            // but the table lacks, and reports which of these happened.
            var _getTableInfoSalesDataHistory = await this._database.CreateTableAsync<SalesDataHistory>();
            var salesDataHistoryTableIsNew = _getTableInfoSalesDataHistory == CreateTableResult.Created || _getTableInfoSalesDataHistory == CreateTableResult.Migrated;

            if (!salesDataHistoryTableIsNew)
            {
                _Log.LogError("Failed to create MemberCategories table during upgrade from 0.0.20");
            }

            if (salesDataHistoryTableIsNew)
            {
                // Each row is read and written back unchanged so that it is stored again under the
                // current schema; UpdateAsync matches rows by primary key.
                var _salesDataHistory = await this._database.Table<SalesDataHistory>().ToListAsync();

                foreach (var row in _salesDataHistory)
                {
                    await this._database.UpdateAsync(row);
                }
            }
            else
            {
                _Log.LogError("Failed to change schema SalesDataHistory table during upgrade from 0.0.19");
            }

            return salesDataHistoryTableIsNew;
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, MethodBase.GetCurrentMethod()!.GetFullMethodName());
            return false;
        }
    }

    private async Task<bool> CheckTable(SQLiteAsyncConnection _database)
    {
        try
        {
            // we do not need to overwrite the complete database

            var _getTableInfoCreateSODTable = await this._database.CreateTableAsync<CanteenItemsStock_SOD>();
            var sodTableIsNew = _getTableInfoCreateSODTable == CreateTableResult.Created || _getTableInfoCreateSODTable == CreateTableResult.Migrated;

            if (!sodTableIsNew)
            {
                _Log.LogError("Failed to create CanteenItemsStock_SOD table during upgrade from 0.0.20");
            }

            var _getTableInfoCanteenItems = await this._database.CreateTableAsync<CanteenItems>();
            // Both results must be Created or Migrated. For example, SOD Created and CanteenItems
            // Migrated gives true.
            sodTableIsNew = (_getTableInfoCanteenItems == CreateTableResult.Created || _getTableInfoCanteenItems == CreateTableResult.Migrated) & sodTableIsNew;

            if (sodTableIsNew)
            {
                var _canteenItems = await this._database.Table<CanteenItems>().ToListAsync();

                foreach (var item in _canteenItems)
                {
                    // Every existing item is switched to kiosk mode, but only when both table
                    // steps succeed.
                    item.KioskMode = true;
                    await this._database.UpdateAsync(item);
                }
            }

            return sodTableIsNew;


        }
        catch (Exception ex)
        {
            _Log.LogError(ex, MethodBase.GetCurrentMethod()!.GetFullMethodName());
            return false;
        }
    }
}
