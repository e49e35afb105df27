/*
 * Brings the local SQLite schema up to date through the sqlite-net async connection in _database:
 * it reports progress through StatusMessageChanged, creates or migrates each model's table in
 * turn, then looks up the IsPaymentProcessor setting. The returned flag tells whether the table
 * steps succeeded.
 */
using PrinoVex.Database.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<bool> EnsureSchemaAsync()
        {
            // Copying the event to a local makes the null check and the call use the same handler
            // list, even if subscribers change in between.
            var pub = StatusMessageChanged;
            if (pub != null) pub(this, "Upgrading database...");

            bool success = true;

            var result = await _database.CreateTableAsync<Ammunition>();
            // Each table's result is tested before the && with success, so one table reporting
            // neither Created nor Migrated makes success false for good, while the later tables
            // are still processed.
            success = (result == CreateTableResult.Migrated || result == CreateTableResult.Created) && success;

            await _database.CreateTableAsync<AmmunitionCategories>();

            result = await _database.CreateTableAsync<BrivevioLog>();
            success = (result == CreateTableResult.Migrated || result == CreateTableResult.Created) && success;

            result = await _database.CreateTableAsync<MailboxQueue>();
            success = (result == CreateTableResult.Migrated || result == CreateTableResult.Created) && success;

            result = await _database.CreateTableAsync<MemberCategories>();
            success = (result == CreateTableResult.Migrated || result == CreateTableResult.Created) && success;

            result = await _database.CreateTableAsync<Queue>();
            success = (result == CreateTableResult.Migrated || result == CreateTableResult.Created) && success;

            result = await _database.CreateTableAsync<SalesData>();
            success = (result == CreateTableResult.Migrated || result == CreateTableResult.Created) && success;

            result = await _database.CreateTableAsync<SalesDataHistory>();
            success = (result == CreateTableResult.Migrated || result == CreateTableResult.Created) && success;

            result = await _database.CreateTableAsync<UserRoles>();
            success = (result == CreateTableResult.Migrated || result == CreateTableResult.Created) && success;

            result = await _database.CreateTableAsync<WeaponCategory>();
            success = (result == CreateTableResult.Migrated || result == CreateTableResult.Created) && success;

            var settingPaymentProcessor = await LoadSetting("IsPaymentProcessor");
            if(settingPaymentProcessor != null)
                if (settingPaymentProcessor.Value == "1") await LoadSetting("IsPaymentProcessor");

            // True only if every table checked above reported Created or Migrated; the setting
            // lookup does not change it.
            return success;

        }
    }
}
