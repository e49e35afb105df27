using System.Net.Mail;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Microsoft.Maui.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NewRelic.MAUI.Plugin;
using Newtonsoft.Json;
using System;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Applies change rows recorded in RecordChanged to the local tables. Each Sync method handles
    /// one TableName and reads every UPSERT row for it. A row is saved only when IsNewerRecord
    /// reports it as newer and the method's IsNewentRow gate passes. All methods return true when
    /// the query yielded any rows at all, whether or not anything was saved.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        ///  Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>true if any changes were found</returns>
        public async Task<bool> SyncMemberCategoryChanges()
        {
            // The filter values are written in double quotes. SQLite reads a double-quoted token
            // as a column name when a column of that name exists, and only otherwise as a string.
            // A column named UPSERT or MemberCategories would change what this query matches.
            List<MemberChangedDateResponse> response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE   Operation = \"UPSERT\" AND \"TableName\" = \"MemberCategories\"");

            // A null result means nothing to apply and reports no changes. An empty list also
            // returns false, through the count check at the end.
            if (response == null)
                return false;

            bool newentRow = App.Database.IsNewentRow;

            foreach (MemberChangedDateResponse row in response)
            {
                // This gate is the reverse of most methods here: the flag must be true.
                // The flag value is the one read before the loop. On a non-client the first row
                // that passes clears the flag, which later methods in the same run see.
                if (await row.IsNewerRecord() && newentRow)
                {
                    // Only a non-client clears the flag. It is cleared before the save, so any
                    // check of IsNewentRow made during or after the save sees false.
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    // A change row without a payload is skipped. It still counts toward the true
                    // result.
                    if (row.Data != null)
                    {
                        // If the JSON deserializes to null, such as the literal null, nothing is
                        // saved. Malformed JSON throws out of this method and leaves the remaining
                        // rows unapplied.
                        MemberCategories? membercat = JsonConvert.DeserializeObject<MemberCategories>(row.Data);

                        if (membercat != null)
                            _ = await App.Database.SaveMemberCategoryAsync(membercat, false);
                    }
                }
            }

            // True means at least one UPSERT row exists for this table, not that one was newer or
            // saved.
            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> UpdateMemberCategoryChanges()
        {
            // Same source as SyncMemberCategoryChanges, limited to change rows whose id has no
            // matching _id in MemberCategories yet. Only records missing locally are considered.
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE   Operation = \"UPSERT\" AND \"TableName\" = \"MemberCategories\" AND \"id\" NOT IN ( SELECT _id FROM \"MemberCategories\");");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // This method has no IsNewentRow gate, so every newer missing record is saved
                // whatever the flag holds.
                if (await row.IsNewerRecord())
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        MemberCategories? membercat = JsonConvert.DeserializeObject<MemberCategories>(row.Data);

                        if (membercat != null)
                            _ = await App.Database.SaveMemberCategoryAsync(membercat, false);
                    }
                }
            }

            // True means at least one change row referred to a category not yet stored locally.
            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncUserRoleChanges()
        {
            // Reads every UserRoles UPSERT row, including ones already stored locally.
            // IsNewerRecord decides which are applied.
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE   Operation = \"UPSERT\" AND \"TableName\" = \"UserRoles\"");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // No IsNewentRow gate here, so the flag value does not stop role saves.
                if (await row.IsNewerRecord())
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        UserRoles? userrole = JsonConvert.DeserializeObject<UserRoles>(row.Data);

                        if (userrole != null)
                        {
                            _ = await App.Database.SaveRoleAsync(userrole, false);
                        }
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> UpdateUserRoleChanges()
        {
            // Limited to UserRoles change rows whose id has no local _id yet.
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE   Operation = \"UPSERT\" AND \"TableName\" = \"UserRoles\" AND \"id\" NOT IN ( SELECT _id FROM \"UserRoles\");");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Requires the flag to be false, the opposite of SyncMemberCategoryChanges. When a
                // non-client clears the flag, these gates open for later rows and later methods in
                // the same run.
                if (await row.IsNewerRecord() && App.Database.IsNewentRow == false)
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        UserRoles? userrole = JsonConvert.DeserializeObject<UserRoles>(row.Data);

                        if (userrole != null)
                            _ = await App.Database.SaveRoleAsync(userrole, false);
                    }
                }
            }

            // True means at least one role in the change log is missing locally, whether or not it
            // was saved.
            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncTargetChanges()
        {
            // The SQL is built by concatenation. Keep the space before the equals sign, or the
            // quoted identifier and operator run together.
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE   Operation = \"UPSERT\" AND "+ "\"TableName\"" + "= \"Targets\"");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Target rows are applied only while IsNewentRow is false.
                if (await row.IsNewerRecord() && App.Database.IsNewentRow == false)
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        Target? item = JsonConvert.DeserializeObject<Target>(row.Data);

                        if (item != null)
                            _ = await App.Database.SaveTargetAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncWeaponCategoriesChanges()
        {
            // This query and the ones below end in a semicolon. SQLite accepts a single statement
            // with or without it.
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE   Operation = \"UPSERT\" AND "+"\"TableName\"" + "= \"WeaponCategories\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Weapon categories have no IsNewentRow gate. Only recency decides.
                if (await row.IsNewerRecord())
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        WeaponCategory? item = JsonConvert.DeserializeObject<WeaponCategory>(row.Data);

                        if (item != null)
                            _ = await App.Database.SaveWeaponCategoryAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncWeaponTypeChanges()
        {
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE   Operation = \"UPSERT\" AND "+ "\"TableName\"" + "= \"WeaponTypes\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Weapon types have no IsNewentRow gate.
                if (await row.IsNewerRecord())
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        WeaponTypes? item = JsonConvert.DeserializeObject<WeaponTypes>(row.Data);

                        if (item != null)
                            _ = await App.Database.SaveWeaponTypeAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncWeaponChanges()
        {
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE   Operation = \"UPSERT\" AND "+ "\"TableName\"" + "= \"Weapons\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Weapons have no IsNewentRow gate.
                if (await row.IsNewerRecord())
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        Weapons? item = JsonConvert.DeserializeObject<Weapons>(row.Data);

                        if (item != null)
                            _ = await App.Database.SaveWeaponAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncWeaponHistoryChanges()
        {
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE   Operation = \"UPSERT\" AND "+ "\"TableName\"" + "= \"WeaponHistory\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Handout history rows are applied only while IsNewentRow is false.
                if (await row.IsNewerRecord() && App.Database.IsNewentRow == false)
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        WeaponsHandoutHistory? item = JsonConvert.DeserializeObject<WeaponsHandoutHistory>(row.Data);

                        // Unlike the other saves, this one passes an extra true argument. Keep it
                        // in line with SaveWeaponHandoutHistoryAsync's signature.
                        if (item != null)
                            _ = await App.Database.SaveWeaponHandoutHistoryAsync(item, false, true);
                    }
                }
            }

            return response.Count > 0;
        }

    

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncMemberIntroducee()
        {
            // Reads the IntroduceeRegister table's UPSERT rows.
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE Operation = \"UPSERT\" AND "+"\"TableName\"" +"= \"IntroduceeRegister\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Introducee rows are applied only while IsNewentRow is false.
                if (await row.IsNewerRecord() && App.Database.IsNewentRow == false)
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        IntroduceeRegister? item = JsonConvert.DeserializeObject<IntroduceeRegister>(row.Data);

                        if (item != null)
                            _ = await App.Database.SaveIntroduceeAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncSytarexCardsChanges()
        {
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE Operation = \"UPSERT\" AND "+ "\"TableName\"" +"= \"SytarexCards\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // SYTAREX card rows are applied only while IsNewentRow is false.
                if (await row.IsNewerRecord() && App.Database.IsNewentRow == false)
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        SytarexCards? item = JsonConvert.DeserializeObject<SytarexCards>(row.Data);

                        if (item != null)
                            _ = await App.Database.SaveSytarexCardAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncSytarexTypes()
        {
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE Operation = \"UPSERT\" AND "+ "\"TableName\"" +"= \"SytarexTypes\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // SYTAREX types have no IsNewentRow gate.
                if (await row.IsNewerRecord())
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        SytarexTypes? item = JsonConvert.DeserializeObject<SytarexTypes>(row.Data);

                        if (item != null)
                            _ = await App.Database.SaveSytarexTypeAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }


        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncSytarexResults()
        {
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE Operation = \"UPSERT\" AND "+"\"TableName\"" +" = \"SytarexResults\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // SYTAREX results have no IsNewentRow gate.
                if (await row.IsNewerRecord())
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        SytarexResults? item = JsonConvert.DeserializeObject<SytarexResults>(row.Data);

                        // The save method's name is spelled SaveSytarexRsultAsync and must be called
                        // as it stands.
                        if (item != null)
                            _ = await App.Database.SaveSytarexRsultAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncSettings()
        {
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE Operation = \"UPSERT\" AND "+"\"TableName\""+"= \"Settings\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Settings rows are applied only while IsNewentRow is false.
                if (await row.IsNewerRecord() && App.Database.IsNewentRow == false)
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        Setting? item = JsonConvert.DeserializeObject<Setting>(row.Data);

                        if (item != null)
                            _ = await App.Database.SaveSettingAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }


        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncUserSettings()
        {
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE Operation = \"UPSERT\" AND "+"\"TableName\""+"= \"UserSettings\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // User settings rows are applied only while IsNewentRow is false.
                if (await row.IsNewerRecord() && App.Database.IsNewentRow == false)
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        UserSettings? item = JsonConvert.DeserializeObject<UserSettings>(row.Data);

                        if (item != null)
                            _ = await App.Database.SaveUserSettingAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncMembers()
        {
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE   Operation = \"UPSERT\" AND "+ "\"TableName\"" +"= \"Members\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Members have no IsNewentRow gate. Every newer member row is saved.
                if (await row.IsNewerRecord())
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        Member? item = JsonConvert.DeserializeObject<Member>(row.Data);

                        if (item != null)
                            _ = await App.Database.SaveMemberAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }


        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncCaliber()
        {
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE Operation = \"UPSERT\" AND " + "\"TableName\"" + "= \"Calibers\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Caliber rows are applied only while IsNewentRow is false.
                if (await row.IsNewerRecord() && App.Database.IsNewentRow == false)
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        Caliber? item = JsonConvert.DeserializeObject<Caliber>(row.Data);

                        if (item != null)
                            _ = await App.Database.SaveCaliberAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncCanteenItems()
        {
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE   Operation = \"UPSERT\" AND " + "\"TableName\"" + "= \"CanteenItems\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Canteen items have no IsNewentRow gate.
                if (await row.IsNewerRecord())
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        CanteenItems? item = JsonConvert.DeserializeObject<CanteenItems>(row.Data);

                        if (item != null)
                            _ = await App.Database.SaveCanteenItemAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncAmmunition()
        {
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE   Operation = \"UPSERT\" AND " + "\"TableName\"" +"= \"Ammunition\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Ammunition has no IsNewentRow gate.
                if (await row.IsNewerRecord())
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        Ammunition? item = JsonConvert.DeserializeObject<Ammunition>(row.Data);

                        if (item != null)
                            _ = await App.Database.SaveAmmunitionAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncWalletTransactionHistory()
        {
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE   Operation = \"UPSERT\" AND "+"\"TableName\"" + "= \"WalletTransactionHistory\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Wallet transaction rows are applied only while IsNewentRow is false.
                if (await row.IsNewerRecord() && App.Database.IsNewentRow == false)
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        WalletTransactionHistory? item = JsonConvert.DeserializeObject<WalletTransactionHistory>(row.Data);

                        if (item != null)
                            _ = await App.Database.SaveWalletTransactionHistoryAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncSalesDataHistory()
        {
            // Each SalesDataHistory change row carries a whole list, not a single record.
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE   Operation = \"UPSERT\" AND "+ "\"TableName\"" + "= \"SalesDataHistory\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Sales history is rebuilt only while IsNewentRow is false.
                if (await row.IsNewerRecord() && App.Database.IsNewentRow == false)
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        // The payload is a JSON array of sales entries.
                        List<SalesDataHistory>? items = JsonConvert.DeserializeObject<List<SalesDataHistory>>(row.Data);

                        // Sales history is rebuilt from the received list rather than saved entry
                        // by entry. There is no null check on items, so a null JSON payload
                        // reaches RebuildSalesDataHistory as null. With several newer rows, the
                        // rebuild runs once per row, in query order.
                        await App.Engine.Database.RebuildSalesDataHistory(items, true);
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncAttendanceHistory()
        {
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE Operation = \"UPSERT\" AND "+ "\"TableName\"" +"= \"AttendanceHistory\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Attendance history rows are applied only while IsNewentRow is false.
                if (await row.IsNewerRecord() && App.Database.IsNewentRow == false)
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        AttendanceHistory? item = JsonConvert.DeserializeObject<AttendanceHistory>(row.Data);

                        if (item != null)
                            _ = await App.Database.SaveAttendanceHistoryAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncCaliberTypes()
        {
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE   Operation = \"UPSERT\" AND " + "\"TableName\"" + "= \"CaliberTypes\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Caliber type rows are applied only while IsNewentRow is false.
                if (await row.IsNewerRecord() && App.Database.IsNewentRow == false)
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        CaliberTypes? item = JsonConvert.DeserializeObject<CaliberTypes>(row.Data);

                        if (item != null)
                            _ = await App.Database.SaveCaliberTypeAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncAmmunitionCategories()
        {
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE   Operation = \"UPSERT\" AND " + "\"TableName\"" + "= \"AmmunitionCategories\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Ammunition category rows are applied only while IsNewentRow is false.
                if (await row.IsNewerRecord() && App.Database.IsNewentRow == false)
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        AmmunitionCategories? item = JsonConvert.DeserializeObject<AmmunitionCategories>(row.Data);

                        if (item != null)
                            _ = await App.Database.SaveAmmunitionCategoryAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncAttendanceStatusType()
        {
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * FROM RecordChanged WHERE Operation = \"UPSERT\" AND "+"\"TableName\"" + "= \"AttendanceStatusType\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Attendance status type rows are applied only while IsNewentRow is false.
                if (await row.IsNewerRecord() && App.Database.IsNewentRow == false)
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        AttendanceStatusType? item = JsonConvert.DeserializeObject<AttendanceStatusType>(row.Data);

                        if (item != null)
                            _ = await App.Database.SaveAttendanceStatusTypeAsync(item, false);
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncUserTagsChanges()
        {
            // Reads UserTags UPSERT rows. User tag rows are gated on IsNewentRow here.
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * from RecordChanged WHERE Operation = \"UPSERT\" AND "+ "\"TableName\"" + "= \"UserTags\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // User tags are applied only while IsNewentRow is false.
                if (await row.IsNewerRecord() && App.Database.IsNewentRow == false)
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        UserTags? userrole = JsonConvert.DeserializeObject<UserTags>(row.Data);

                        if (userrole != null)
                            _ = await App.Database.SaveUserTagAsync(userrole, false);
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncAttendanceChanges()
        {
            // Each Attendance change row carries a list of attendance entries.
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * from RecordChanged WHERE Operation = \"UPSERT\" AND "+"\"TableName\"" +"= \"Attendance\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Attendance has no IsNewentRow gate.
                if (await row.IsNewerRecord())
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        // An empty array deserializes to an empty list and saves nothing. The row
                        // still counts toward the true result.
                        List<Attendance>? attendances = JsonConvert.DeserializeObject<List<Attendance>>(row.Data);

                        if (attendances != null)
                        {
                            // Entries are saved one at a time in array order. An exception partway
                            // through leaves the earlier entries saved.
                            foreach (Attendance attendance in attendances)
                                _ = await App.Database.SaveAttendanceAsync(attendance, false);
                        }
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncTokenChanges()
        {
            // Reads the same UserTags rows as SyncUserTagsChanges but without the IsNewentRow
            // gate. Running both applies each newer tag twice through SaveUserTagAsync.
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * from RecordChanged WHERE Operation = \"UPSERT\" AND "+"\"TableName\"" +"= \"UserTags\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // No IsNewentRow gate, so every newer UserTags row is saved.
                if (await row.IsNewerRecord())
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        UserTags? usertag = JsonConvert.DeserializeObject<UserTags>(row.Data);

                        if (usertag != null)
                        {
                            _ = await App.Database.SaveUserTagAsync(usertag, false);
                        }
                    }
                }
            }

            return response.Count > 0;
        }

        /// <summary>
        /// Update items that are synced by the member having changes in them
        /// </summary>
        /// <returns>If it has an existing member it returns true</returns>
        public async Task<bool> SyncTokenTypeChanges()
        {
            // Reads the UserTagTypes table's UPSERT rows.
            List<MemberChangedDateResponse>? response = await App.Engine.Database.Client.ExecuteGetDirectSql<MemberChangedDateResponse>("SELECT * from RecordChanged WHERE Operation = \"UPSERT\" AND "+ "\"TableName\"" + "= \"UserTagTypes\";");

            if (response == null)
                return false;

            foreach (MemberChangedDateResponse row in response)
            {
                // Tag types have no IsNewentRow gate.
                if (await row.IsNewerRecord())
                {
                    if (AppRuntime.Server.isClient == false)
                    {
                        App.Database.IsNewentRow = false;
                    }

                    if (row.Data != null)
                    {
                        UserTagTypes? usertag = JsonConvert.DeserializeObject<UserTagTypes>(row.Data);

                        if (usertag != null)
                        {
                            _ = await App.Database.SaveUserTagTypeAsync(usertag, false);
                        }
                    }
                }
            }

            // True means at least one UserTagTypes change row exists.
            return response.Count > 0;
        }
    }
}
