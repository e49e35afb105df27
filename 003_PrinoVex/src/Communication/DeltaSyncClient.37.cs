/*
 * Pulls changed data from the server and writes it into the local database in one pass.
 * Synchronize first awaits two base-class requests, then walks a fixed sequence of blocks. Each
 * block is guarded by an inherited flag in _RequestUpdatedTables or _RequestUpdatedRecords and by
 * null checks on the matching inherited response field. Most lookup tables are cleared and then
 * refilled from the response. Member, sales and attendance record lists go through
 * CheckAndRetrieveData, while weapons and handout histories are fetched one by one before saving.
 * Any exception stops the remaining blocks and is reported through the returned model rather than
 * rethrown.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Utils;
using Common.Logging;
using System.Diagnostics.CodeAnalysis;

namespace PrinoVex.Communication
{
    /// <summary>
    /// The awaits below run without ConfigureAwait, so continuations resume on the captured
    /// context; the attribute silences that analyzer rule for the whole class.
    /// </summary>
    [SuppressMessage("Reliability", "CA2007:Consider calling ConfigureAwait on the awaited task")]
    class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// The returned bool always equals model.result. Only the catch path assigns model.state,
        /// so on success state keeps whatever a freshly constructed DeltaSyncProcessResponseModel
        /// holds.
        /// </summary>
        public async Task<(bool result, DeltaSyncProcessResponseModel dsprModel)> Synchronize()
        {
            DeltaSyncProcessResponseModel model = new DeltaSyncProcessResponseModel();
            // Starting at false means an exception thrown during the first request still yields
            // false.
            bool result = false;

            try
            {
                result = await base.RequestCalibers();
                // The flag returned at the end is the value from RequestMemberChangedDate, because
                // this assignment replaces the value from RequestCalibers.
                result = await base.RequestMemberChangedDate();

                // The three record lists go into separate positional slots of
                // CheckAndRetrieveData, with null in the earlier slots and the same leading false
                // in each call; ToList hands over a separate list instead of the stored sequence.
                if (_RequestUpdatedRecords.Member && _ResponseChangedMembers != null)
                {
                    await base.CheckAndRetrieveData(false, _ResponseChangedMembers.ToList());
                }

                if (_RequestUpdatedRecords.SalesData && _ResponseChangedSalesData != null)
                {
                    await base.CheckAndRetrieveData(false, null, _ResponseChangedSalesData.ToList());
                }

                if (_RequestUpdatedRecords.Attendance && _ResponseChangedAttendances != null)
                {
                    await base.CheckAndRetrieveData(false, null, null, _ResponseChangedAttendances.ToList());
                }

                // Each table block that deletes does so before its loop. An empty but non-null
                // response therefore leaves the local table empty, while a null response or a
                // cleared flag leaves it untouched. An exception partway through leaves only the
                // rows saved so far.
                if (_RequestUpdatedTables.Calibers && _CaLiberData != null && _CaLiberData.CaliberResponse != null)
                {
                    App.Engine.Database.DeleteRecords<Caliber>();

                    // Response fields are renamed on the way in: Name goes to Caliber1 and
                    // CalibertypeIds goes to CaliberTypes; every other property keeps its name.
                    foreach (var cr in _CaLiberData.CaliberResponse.ToList())
                        await App.Engine.Database.SaveCaliber(new Caliber() { Id = cr.Id, Description = cr.Description, Caliber1 = cr.Name, Multiplechoice = cr.Multiplechoice, CaliberTypes = cr.CalibertypeIds, DisplayName = cr.DisplayName, FormulaIds = cr.FormulaIds, SytarexWeaponEquipmentCode = cr.SytarexWeaponEquipmentCode, WeaponStatic = cr.WeaponStatic, ContainsHistory = cr.ContainsHistory });
                }

                if (_RequestUpdatedTables.CaliberTypes && _CaLiberData != null && _CaLiberData.CaliberTypesResponse != null)
                {
                    App.Engine.Database.DeleteRecords<CaliberTypes>();

                    foreach (var cr in _CaLiberData.CaliberTypesResponse.ToList())
                        await App.Engine.Database.SaveCaliberType(new CaliberTypes() { Id = cr.Id, Description = cr.Description, Deleted = cr.Deleted, LastChangeDate = cr.LastChangeDate, Name = cr.Name });
                }
                // Ammunition categories are refilled before ammunition, so category rows already
                // exist when the ammunition rows that carry CategoryId are saved.
                if (_RequestUpdatedTables.AmmunitionCategories && _CaLiberData != null && _CaLiberData.AmmunitionCategoryResponse != null)
                {
                    App.Engine.Database.DeleteRecords<AmmunitionCategories>();

                    foreach (var ac in _CaLiberData.AmmunitionCategoryResponse.ToList())
                        await App.Engine.Database.SaveAmmunitionCategories(new AmmunitionCategories() { Id = ac.Id, Name = ac.Name, LastChangeDate = ac.LastChangeDate });
                }
                if (_RequestUpdatedTables.Ammunitions && _CaLiberData != null && _CaLiberData.AmmunitionResponse != null)
                {
                    App.Engine.Database.DeleteRecords<Ammunition>();

                    foreach (var ac in _CaLiberData.AmmunitionResponse.ToList())
                        await App.Engine.Database.SaveAmmunition(new Ammunition() { Id = ac.Id, CategoryId = ac.CategoryId, SytarexId = ac.SytarexId, Name = ac.Name, LastChangeDate = ac.LastChangeDate });
                }

                // Wallet transaction history is saved without a prior delete, so local rows not in
                // the response stay in place and each response item is passed to the save call
                // unchanged.
                if (_RequestUpdatedTables.WalletTransactionHistories && _WalletTransactionHistoryData != null && _WalletTransactionHistoryData.WalletTransactionHistoryResponse != null)
                {
                    foreach (var wt in _WalletTransactionHistoryData.WalletTransactionHistoryResponse.ToList())
                        await App.Engine.Database.SaveWalletTransactionHistory(wt);
                }
                // This checks the SalesData flag in _RequestUpdatedTables, which is separate from
                // the _RequestUpdatedRecords.SalesData flag that gates the CheckAndRetrieveData
                // call above; either, both or neither may run.
                if (_RequestUpdatedTables.SalesData && _SalesDataHistoryData != null && _SalesDataHistoryData.SalesDataHistoryResponse != null)
                {
                    foreach (var wt in _SalesDataHistoryData.SalesDataHistoryResponse.ToList())
                        await App.Engine.Database.SaveSalesDataHistory(wt);
                }

                if (_RequestUpdatedTables.AttendanceHistories && _AttendanceHistoriesData != null && _AttendanceHistoriesData.AttendanceHistoryResponse != null)
                {
                    // The local row is built field by field. IndividualSytarexCode is taken from
                    // CompetitionSytarexCode, CompetitorId is set to the same Id as the row itself,
                    // and StatusId comes from AttendanceStatusId.
                    App.Engine.Database.DeleteRecords<AttendanceHistory>();
                    foreach (var atts in _AttendanceHistoriesData.AttendanceHistoryResponse.ToList())
                        await App.Engine.Database.SaveAttendanceHistory(new AttendanceHistory() { Id = atts.Id, ReservationSytarexId = atts.ReservationSytarexId, IndividualSytarexCode = atts.CompetitionSytarexCode, Arrived = atts.Arrived, AttendanceTypeCode = atts.AttendanceTypeCode, Name = atts.Name, CompetitorId = atts.Id, LineupSytarexCode = atts.LineupSytarexCode, SytarexEquipmentCode = atts.SytarexEquipmentCode, Reservationdate = atts.Reservationdate, RoundCode = atts.RoundCode, StatusId = atts.AttendanceStatusId, RegistrationDate = atts.RegistrationDate, RegistrationUserTagId = atts.RegistrationUserTagId, RegistrationusertagSytarexCode = atts.RegistrationusertagSytarexCode, RegistrationForSytarexCode = atts.RegistrationForSytarexCode, RegistrationType = atts.RegistrationType, SytarexCaliber = atts.SytarexCaliber, SytarexCategory = atts.SytarexCategory, SytarexDistribution = atts.SytarexDistribution, SytarexDivision = atts.SytarexDivision, SytarexWeaponCategory = atts.SytarexWeaponCategory, SytarexWeaponType = atts.SytarexWeaponType, Settled = atts.Settled, PaymentMethod = atts.PaymentMethod, ContainsHistory = atts.ContainsHistory });
                }

                // These blocks read further lists from the same _CaLiberData object as the caliber
                // blocks. Each one repeats the null check, so one missing list skips only its own
                // table.
                if (_RequestUpdatedTables.AttendanceStatusTypes && _CaLiberData != null && _CaLiberData.AttendanceStatusResponse != null)
                {
                    App.Engine.Database.DeleteRecords<AttendanceStatusType>();

                    foreach (var ac in _CaLiberData.AttendanceStatusResponse.ToList())
                        await App.Engine.Database.SaveAttendanceStatusTypes(ac);
                }
                if (_RequestUpdatedTables.MemberCategories && _CaLiberData != null && _CaLiberData.MemberCategoriesResponse != null)
                {
                    App.Engine.Database.DeleteRecords<MemberCategories>();

                    foreach (var ac in _CaLiberData.MemberCategoriesResponse.ToList())
                        await App.Engine.Database.SaveMemberCategories(ac);
                }

                // _TargetResponse is the list itself rather than a wrapper with a response
                // property, so one null check covers it.
                if (_RequestUpdatedTables.Targets && _TargetResponse != null)
                {
                    App.Engine.Database.DeleteRecords<Target>();

                    foreach (var ac in _TargetResponse.ToList())
                        await App.Engine.Database.SaveTarget(ac);
                }

                if (_RequestUpdatedTables.UserRoles && _CaLiberData != null && _CaLiberData.UserRoleResponse != null)
                {
                    App.Engine.Database.DeleteRecords<UserRoles>();

                    foreach (var ac in _CaLiberData.UserRoleResponse.ToList())
                        await App.Engine.Database.SaveUserRoles(ac);
                }

                if (_RequestUpdatedTables.WeaponCategory && _CaLiberData != null && _CaLiberData.WeaponCategoryResponse != null)
                {
                    App.Engine.Database.DeleteRecords<WeaponCategory>();

                    foreach (var ac in _CaLiberData.WeaponCategoryResponse.ToList())
                        await App.Engine.Database.SaveWeaponCategory(ac);
                }

                if (_RequestUpdatedTables.WeaponType && _CaLiberData != null && _CaLiberData.WeaponTypeResponse != null)
                {
                    App.Engine.Database.DeleteRecords<WeaponTypes>();

                    foreach (var ac in _CaLiberData.WeaponTypeResponse.ToList())
                        await App.Engine.Database.SaveWeaponType(ac);
                }

                if (_RequestUpdatedTables.UserTagTypes && _CaLiberData != null && _CaLiberData.UserTagTypesResponse != null)
                {
                    App.Engine.Database.DeleteRecords<UserTagTypes>();

                    foreach (var ac in _CaLiberData.UserTagTypesResponse.ToList())
                        await App.Engine.Database.SaveUserTagType(ac);
                }

                if (_RequestUpdatedTables.UserTags && _CaLiberData != null && _CaLiberData.UserTagResponse != null)
                {
                    App.Engine.Database.DeleteRecords<UserTags>();

                    foreach (var ut in _CaLiberData.UserTagResponse.ToList())
                        await App.Engine.Database.SaveUserTag(ut);
                }

                // The local weapons table is emptied before any weapon is retrieved. A weapon
                // whose RetrieveWeapon call returns null is skipped and so is absent locally after
                // this pass; for example, three listed weapons with one null retrieval leave two
                // rows.
                if (_RequestUpdatedTables.Weapons && _WeaponsData != null && _WeaponsData.Weapons != null)
                {
                    App.Engine.Database.DeleteRecords<Weapons>();

                    foreach (var w in _WeaponsData.Weapons.ToList())
                    {
                        // Each listed weapon costs one awaited round trip, done in sequence, so
                        // the time grows with the length of the list.
                        Database.Models.SaveWeaponResponse ret = await base.RetrieveWeapon(w.Id);
                        
                        if (ret == null)
                            continue;
                        
                        // The retrieved WeaponRecord is the base object. The listing's values then
                        // overwrite the eleven assigned properties, and any property not assigned
                        // keeps the retrieved value.
                        Weapons cupd = ret.WeaponRecord;

                        if (ret != null)
                        {
                            cupd.SytarexWeaponId = w.SytarexWeaponId;
                            cupd.WeaponCategoryId = w.WeaponCategoryId;
                            cupd.WeaponTypeId = w.WeaponTypeId;
                            cupd.CaliberId = w.CaliberId;
                            cupd.Properties = w.Properties;
                            cupd.RegistrationNumber = w.RegistrationNumber;
                            cupd.Description = w.Description;
                            cupd.AddUser = w.AddUser;
                            cupd.AddDate = w.AddDate;
                            cupd.Deleted = w.Deleted;
                            cupd.LastChangeDate = w.LastChangeDate;
                        }

                        // SaveWeapon receives the merged record: retrieved fields plus the
                        // listing's overrides.
                        await App.Engine.Database.SaveWeapon(cupd); 
                    }
                }

                if (_RequestUpdatedTables.CanteenItems && _CanteenData != null && _CanteenData.CanteenItemsResponse != null)
                {
                    App.Engine.Database.DeleteRecords<CanteenItems>();

                    foreach (var c in _CanteenData.CanteenItemsResponse.ToList())
                        await App.Engine.Database.SaveCanteenItem(c);
                }

                // Handout history is not deleted first. Existing local rows stay, and each listed
                // entry is retrieved, merged and saved in turn.
                if (_RequestUpdatedTables.WeaponsHandoutHistory && _WeaponsHandoutHistories != null && _WeaponsHandoutHistories.WeaponsHandoutHistoryResponse != null)
                {
                    foreach (var w in _WeaponsHandoutHistories.WeaponsHandoutHistoryResponse.ToList())
                    {
                        SaveWeaponHandoutHistoryResponse ret = await base.RetrieveWeaponHandoutHistory(w.Id);

                        if (ret == null)
                            continue;

                        // WeaponId, IntroduceeId and HandoutDate always come from the listing;
                        // other fields of the retrieved record are kept.
                        WeaponsHandoutHistory cupd = ret.WeaponsHandoutHistory;

                        if (ret != null)
                        {
                            cupd.WeaponId = w.WeaponId;
                            cupd.IntroduceeId = w.IntroduceeId;
                            cupd.HandoutDate = w.HandoutDate;
                            
                            // ReturnDate is copied only when the listing has one. A listing entry
                            // with a null ReturnDate keeps the retrieved value, for example a
                            // return date already set on the retrieved record.
                            if (w.ReturnDate != null)
                                cupd.ReturnDate = w.ReturnDate;
                        }

                        await App.Engine.Database.SaveWeaponHandoutHistory(cupd);
                    }
                }

                // Sytarex cards are gated by _RequestUpdatedRecords rather than
                // _RequestUpdatedTables and are saved without clearing the table; every card is
                // passed with true as the second argument.
                if (_RequestUpdatedRecords.SytarexData && _ResponseChangedSytarexCards != null)
                {
                    foreach (var sytarexCard in _ResponseChangedSytarexCards.ToList())
                        await App.Engine.Database.SaveSytarexCard(sytarexCard, true);
                }

                if (_RequestUpdatedTables.SytarexTypes && _SytarexDataTypes != null && _SytarexDataTypes.SytarexTypeResponse != null)
                {
                    App.Engine.Database.DeleteRecords<SytarexTypes>();

                    foreach (var sytarexTypes in _SytarexDataTypes.SytarexTypeResponse.ToList())
                        await App.Engine.Database.SaveSytarexTypes(sytarexTypes);
                }
                // Sytarex types are refilled before results, each from its own response object
                // with its own null check.
                if (_RequestUpdatedTables.SytarexResults && _SytarexDataResults != null && _SytarexDataResults.SytarexResultResponse != null)
                {
                    App.Engine.Database.DeleteRecords<SytarexResults>();

                    foreach (var sytarexResults in _SytarexDataResults.SytarexResultResponse.ToList())
                        await App.Engine.Database.SaveSytarexResults(sytarexResults);
                }
                // One settings list feeds both saves, split on IsUserSetting. With both flags set,
                // every entry goes to exactly one call; with only Settings set, user settings in
                // the list are dropped from this pass.
                if (_RequestUpdatedTables.Settings && _ResponseChangedSettings != null)
                    await App.Engine.Database.SaveSettings(_ResponseChangedSettings.Where(w => w.IsUserSetting == false).ToList());

                if (_RequestUpdatedTables.UserSettings && _ResponseChangedSettings != null)
                    await App.Engine.Database.SaveUserSettings(_ResponseChangedSettings.Where(w => w.IsUserSetting).ToList());
                
            }
            catch (Exception ex)
            {
                // Only the message is logged, at Warn, so the stack trace is not kept. Tables
                // already cleared or saved before the failure stay as they are.
                App.Engine.LogStatus(ex.Message, LogLevel.Warn);

                model.state = Models.DeltaSyncCode.Fail_Exception;
                // Forcing false here keeps a true from the earlier requests from reaching the
                // caller after a failure.
                result = false;
            }

            // Copied after the try/catch, so it holds on both the success and the failure path.
            model.result = result;

            return (result, model);
        }


        /// <summary>
        /// The explicit interface member forwards to the public method, so calls through IClient
        /// and direct calls behave the same.
        /// </summary>
        async Task<(bool result, DeltaSyncProcessResponseModel dsprModel)> IClient.Synchronize()
        {
            return await Synchronize();
        }
    }
}
