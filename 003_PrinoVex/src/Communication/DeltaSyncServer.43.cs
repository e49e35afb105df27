/*
 * Answers a client's delta-sync request by reading each synced table from the shared App.Database
 * and returning only the rows that client should receive, all packed into one
 * ResponseDeltaSyncClient. The single method deserializes the client's per-table lists of Guid and
 * ChangedDate, then walks the tables one after another with the same filter, so each table's list
 * in the reply is computed on its own. Along the way it also saves history rows whose UploadStatus
 * is Created and calls a cloud backup for today's attendance, so a sync request changes local
 * state as well as reading it. App.Database must be set before any request arrives, since every
 * step goes through it.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Microsoft.Maui.Devices.Sensors;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Has no fields of its own; each reply is computed from App.Database at the moment of the
    /// call, so the same request can yield different replies as the database changes.
    /// </summary>
    internal class DeltaSyncServer
    {
        /// <summary>
        /// Builds one delta-sync reply from a serialized RequestDeltaSyncClientConnect. For each
        /// table, a null or empty client list means the client sends everything; otherwise it gets
        /// only records it already lists with an older ChangedDate. Records the client does not
        /// list are left out, unless that table's list is empty; members it does not list are sent.
        /// </summary>
        private async Task<ResponseDeltaSyncClient> ChangedMemberData(ClientServerRequest clientRequest)
        {
            // Malformed JSON makes JsonConvert throw, and the exception leaves this method. JSON
            // that deserializes to null falls back to a default-constructed request, so the checks
            // below never dereference a null request object.
            var requestClientData = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(clientRequest.Data) ?? new RequestDeltaSyncClientConnect();

            // Holds the member rows to send; despite its name it ends up in the reply's MemberData
            // property.
            var responseChangedDate = new List<ShooterDataModel>();
            foreach (var Member in await App.Database!.GetShootersAsync())
            {
                // Null and empty are treated alike and mean a full send. For example, a client
                // that sends no member list on its first sync gets every member returned by
                // GetShootersAsync.
                if (requestClientData.MemberChangedDate is null || requestClientData.MemberChangedDate.Count == 0)
                {
                    responseChangedDate.Add(Member);
                }
                else
                {
                    // For members, a Guid the client does not list falls back to the earliest
                    // date. The comparison below then succeeds, so a member the client has never
                    // seen is sent.
                    var memberChangedDate = requestClientData.MemberChangedDate.Where(i => i.ShooterData.Guid == Member.Guid).FirstOrDefault()?.ChangedDate ?? DateTime.MinValue;

                    // The test is strictly greater, so a member the client already has at the same
                    // ChangedDate is not sent again. For example, client 10:00 and server 10:00
                    // means it is skipped; client 10:00 and server 10:05 means it is sent.
                    if (Member.ChangedDate > memberChangedDate)
                    {
                        responseChangedDate.Add(Member);
                    }
                }
            }

            // Attendance and every table after it use a filter that differs from the member
            // filter: a row whose Guid is absent from a non-empty client list is not sent.
            var responseAttendance = new List<Attendance>();
            foreach (var item in await App.Database!.GetAttendanceAsync())
            {
                if (requestClientData.Attendance is null || requestClientData.Attendance.Count == 0)
                {
                    responseAttendance.Add(item);
                }
                else if (requestClientData.Attendance.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseAttendance.Add(item);
                }
            }

            // The same two-branch filter is repeated separately for each table below, so changing
            // the rule for one table means editing that table's own copy.
            var responseCaliber = new List<Caliber>();
            foreach (var item in await App.Database!.GetCaliberAsync())
            {
                if (requestClientData.Caliber is null || requestClientData.Caliber.Count == 0)
                {
                    responseCaliber.Add(item);
                }
                else if (requestClientData.Caliber.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseCaliber.Add(item);
                }
            }

            var responseCaliberTypes = new List<CaliberTypes>();
            foreach (var item in await App.Database!.GetCaliberTypesAsync())
            {
                if (requestClientData.CaliberTypes is null || requestClientData.CaliberTypes.Count == 0)
                {
                    responseCaliberTypes.Add(item);
                }
                else if (requestClientData.CaliberTypes.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseCaliberTypes.Add(item);
                }
            }

            var responseAmmunitionCategories = new List<AmmunitionCategories>();
            foreach (var item in await App.Database!.GetAmmunitionCategoriesAsync())
            {
                if (requestClientData.AmmunitionCategories is null || requestClientData.AmmunitionCategories.Count == 0)
                {
                    responseAmmunitionCategories.Add(item);
                }
                else if (requestClientData.AmmunitionCategories.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseAmmunitionCategories.Add(item);
                }
            }

            var responseAmmunition = new List<Ammunition>();
            foreach (var item in await App.Database!.GetAmmunitionAsync())
            {
                if (requestClientData.Ammunition is null || requestClientData.Ammunition.Count == 0)
                {
                    responseAmmunition.Add(item);
                }
                else if (requestClientData.Ammunition.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseAmmunition.Add(item);
                }
            }

            var responseWalletTransactionHistory = new List<WalletTransactionHistory>();
            // The history tables differ from the reference tables by one extra step: rows whose
            // UploadStatus is Created are saved before the filter runs.
            foreach (var item in await App.Database!.GetNewWalletTransactionHistoryAsync())
            {
                // The save happens before the filter, so a Created row is written whether or not
                // it ends up in the reply. The object added to the reply afterwards is the same
                // instance that was passed to the save call.
                if (item.UploadStatus == UploadStatus.Created)
                {
                    await App.Database?.SaveWalletTransactionHistoryAsync(item); // Only save data that is generated by app from device 
                }

                // The filter is the same as for the reference tables: a full send when the client
                // list is null or empty, otherwise only listed Guids with an older ChangedDate.
                if (requestClientData.WalletTransactionHistory is null || requestClientData.WalletTransactionHistory.Count == 0)
                {
                    responseWalletTransactionHistory.Add(item);
                }
                else if (requestClientData.WalletTransactionHistory.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseWalletTransactionHistory.Add(item);
                }
            }

            var responseSalesDataHistory = new List<SalesDataHistory>();
            // Sales history follows the same order as wallet history: first save any Created row,
            // then decide whether to include it.
            foreach (var item in await App.Database!.GetNewSalesDataHistoryAsync())
            {
                if (item.UploadStatus == UploadStatus.Created)
                {
                    await App.Database?.SaveSalesDataHistoryAsync(item); // Only save data that is generated by app from device 
                }

                if (requestClientData.SalesDataHistory is null || requestClientData.SalesDataHistory.Count == 0)
                {
                    responseSalesDataHistory.Add(item);
                }
                else if (requestClientData.SalesDataHistory.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseSalesDataHistory.Add(item);
                }
            }

            var responseAttendanceHistory = new List<AttendanceHistory>();
            // Attendance history follows the same save-then-filter order. Its rows come from
            // GetNewAttendanceHistoryAsync, which is a separate call from the
            // GetTodayAttendanceAsync loop that follows.
            foreach (var item in await App.Database!.GetNewAttendanceHistoryAsync())
            {
                if (item.UploadStatus == UploadStatus.Created)
                {
                    await App.Database?.SaveAttendanceHistoryAsync(item); // Only save data that is generated by app from device 
                }

                if (requestClientData.AttendanceHistory is null || requestClientData.AttendanceHistory.Count == 0)
                {
                    responseAttendanceHistory.Add(item);
                }
                else if (requestClientData.AttendanceHistory.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseAttendanceHistory.Add(item);
                }
            }

            // Today's attendance rows are only passed to the cloud backup here. They are never
            // added to any list in the reply.
            foreach (var item in await App.Database!.GetTodayAttendanceAsync())
            {

                // Each backup runs through Task.Run and is then waited on. This blocks the current
                // thread until that backup finishes, so the backups run one at a time in the order
                // the rows are returned.
                var f = Task.Run(async () =>
                {
                    await App.Database.BackupAttendanceHistoryToCloudAsync(item);
                });

                // When a backup fails, Wait rethrows the failure wrapped in an AggregateException.
                // The empty catch discards it, so one failed backup stops neither the remaining
                // backups nor the building of the reply.
                try
                {
                    f.Wait();
                }
                catch (Exception ex)
                {

                }
            }

            // From here on the reference tables use the plain filter again, with no save step.
            var responseAttendanceStatusType = new List<AttendanceStatusType>();
            foreach (var item in await App.Database!.GetAttendanceStatusTypesAsync())
            {
                if (requestClientData.AttendanceStatusType is null || requestClientData.AttendanceStatusType.Count == 0)
                {
                    responseAttendanceStatusType.Add(item);
                }
                else if (requestClientData.AttendanceStatusType.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseAttendanceStatusType.Add(item);
                }
            }

            var responseMemberCategories = new List<MemberCategories>();
            foreach (var item in await App.Database!.GetMemberCategories())
            {
                if (requestClientData.MemberCategories is null || requestClientData.MemberCategories.Count == 0)
                {
                    responseMemberCategories.Add(item);
                }
                else if (requestClientData.MemberCategories.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseMemberCategories.Add(item);
                }
            }

            var responseTarget = new List<Target>();
            foreach (var item in await App.Database!.GetTargetAsync())
            {
                if (requestClientData.Target is null || requestClientData.Target.Count == 0)
                {
                    responseTarget.Add(item);
                }
                else if (requestClientData.Target.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseTarget.Add(item);
                }
            }

            var responseUserRoles = new List<UserRoles>();
            foreach (var item in await App.Database!.GetUserRoles())
            {
                if (requestClientData.UserRoles is null || requestClientData.UserRoles.Count == 0)
                {
                    responseUserRoles.Add(item);
                }
                else if (requestClientData.UserRoles.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseUserRoles.Add(item);
                }
            }

            var responseWeaponCategory = new List<WeaponCategory>();
            foreach (var item in await App.Database!.GetWeaponCategoryAsync())
            {
                if (requestClientData.WeaponCategory is null || requestClientData.WeaponCategory.Count == 0)
                {
                    responseWeaponCategory.Add(item);
                }
                else if (requestClientData.WeaponCategory.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseWeaponCategory.Add(item);
                }
            }

            var responseSytarexResults = new List<SytarexResults>();
            foreach (var item in await App.Database!.GetSytarexResultsAsync())
            {
                if (requestClientData.SytarexResults is null || requestClientData.SytarexResults.Count == 0)
                {
                    responseSytarexResults.Add(item);
                }
                else if (requestClientData.SytarexResults.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseSytarexResults.Add(item);
                }
            }

            var responseWeaponTypes = new List<WeaponTypes>();
            foreach (var item in await App.Database!.GetWeaponTypesAsync())
            {
                if (requestClientData.WeaponTypes is null || requestClientData.WeaponTypes.Count == 0)
                {
                    responseWeaponTypes.Add(item);
                }
                else if (requestClientData.WeaponTypes.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseWeaponTypes.Add(item);
                }
            }

            var responseUserTagTypes = new List<UserTagTypes>();
            foreach (var item in await App.Database!.GetUserTagTypesAsync())
            {
                if (requestClientData.UserTagTypes is null || requestClientData.UserTagTypes.Count == 0)
                {
                    responseUserTagTypes.Add(item);
                }
                else if (requestClientData.UserTagTypes.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseUserTagTypes.Add(item);
                }
            }

            var responseUserTags = new List<UserTags>();
            foreach (var item in await App.Database!.GetUserTagsAsync())
            {
                if (requestClientData.UserTags is null || requestClientData.UserTags.Count == 0)
                {
                    responseUserTags.Add(item);
                }
                else if (requestClientData.UserTags.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseUserTags.Add(item);
                }
            }

            var responseWeapons = new List<Weapons>();
            foreach (var item in await App.Database!.GetWeaponsAsync())
            {
                if (requestClientData.Weapons is null || requestClientData.Weapons.Count == 0)
                {
                    responseWeapons.Add(item);
                }
                else if (requestClientData.Weapons.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseWeapons.Add(item);
                }
            }

            var responseCanteenItems = new List<CanteenItems>();
            foreach (var item in await App.Database!.GetCanteenItemsAsync())
            {
                if (requestClientData.CanteenItems is null || requestClientData.CanteenItems.Count == 0)
                {
                    responseCanteenItems.Add(item);
                }
                else if (requestClientData.CanteenItems.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseCanteenItems.Add(item);
                }
            }

            var responseIntroduceeRegister = new List<IntroduceeRegister>();
            // IntroduceeRegister takes the save-then-filter path like the history tables. Rows
            // with UploadStatus Created are saved before the client's list is consulted.
            foreach (var item in await App.Database!.GetNewIntroduceeRegisterAsync())
            {

                if (item.UploadStatus == UploadStatus.Created)
                {
                    await App.Database?.SaveIntroduceeRegisterAsync(item);
                }

                if (requestClientData.IntroduceeRegister is null || requestClientData.IntroduceeRegister.Count == 0)
                {
                    responseIntroduceeRegister.Add(item);
                }
                else if (requestClientData.IntroduceeRegister.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseIntroduceeRegister.Add(item);
                }
            }

            var responseWeaponsHandoutHistory = new List<WeaponsHandoutHistory>();
            // Weapons handout history is the last table with the save step. Its rows come from
            // GetNewWeaponsHandoutHistoryAsync, not from a full-table read.
            foreach (var item in await App.Database!.GetNewWeaponsHandoutHistoryAsync())
            {
                if (item.UploadStatus == UploadStatus.Created)
                {
                    await App.Database?.SaveWeaponsHandoutHistoryAsync(item); // Only save data that is generated by app from device 
                }

                if (requestClientData.WeaponsHandoutHistory is null || requestClientData.WeaponsHandoutHistory.Count == 0)
                {
                    responseWeaponsHandoutHistory.Add(item);
                }
                else if (requestClientData.WeaponsHandoutHistory.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseWeaponsHandoutHistory.Add(item);
                }
            }

            var responseSytarexTypes = new List<SytarexTypes>();
            foreach (var item in await App.Database!.GetSytarexTypesAsync())
            {
                if (requestClientData.SytarexTypes is null || requestClientData.SytarexTypes.Count == 0)
                {
                    responseSytarexTypes.Add(item);
                }
                else if (requestClientData.SytarexTypes.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseSytarexTypes.Add(item);
                }
            }

            var responseSytarexCards = new List<SytarexCards>();
            foreach (var item in await App.Database!.GetSytarexCardsAsync())
            {
                if (requestClientData.SytarexCards is null || requestClientData.SytarexCards.Count == 0)
                {
                    responseSytarexCards.Add(item);
                }
                else if (requestClientData.SytarexCards.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseSytarexCards.Add(item);
                }
            }

            // The element type is written as Database.Models.Setting rather than Setting. The
            // reply's Setting property receives this list.
            var responseSetting = new List<Database.Models.Setting>();
            foreach (var item in await App.Database!.GetSettingsAsync())
            {
                if (requestClientData.Setting is null || requestClientData.Setting.Count == 0)
                {
                    responseSetting.Add(item);
                }
                else if (requestClientData.Setting.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseSetting.Add(item);
                }
            }

            var responseUserSettings = new List<UserSettings>();
            foreach (var item in await App.Database!.GetUserSettingsAsync())
            {
                if (requestClientData.UserSettings is null || requestClientData.UserSettings.Count == 0)
                {
                    responseUserSettings.Add(item);
                }
                else if (requestClientData.UserSettings.Where(i => i.Guid == item.Guid).FirstOrDefault()?.ChangedDate < item.ChangedDate)
                {
                    responseUserSettings.Add(item);
                }
            }

            // Every one of the 26 lists assigned here is non-null, though any may be empty. An
            // empty list in the reply means nothing qualified for that table, which is unlike an
            // empty list in the request, where it asks for everything.
            var response = new ResponseDeltaSyncClient()
            {
                MemberData = responseChangedDate,
                Attendance = responseAttendance,
                Caliber = responseCaliber,
                CaliberTypes = responseCaliberTypes,
                AmmunitionCategories = responseAmmunitionCategories,
                Ammunition = responseAmmunition,
                WalletTransactionHistory = responseWalletTransactionHistory,
                SalesDataHistory = responseSalesDataHistory,
                AttendanceHistory = responseAttendanceHistory,
                AttendanceStatusType = responseAttendanceStatusType,
                MemberCategories = responseMemberCategories,
                Target = responseTarget,
                UserRoles = responseUserRoles,
                WeaponCategory = responseWeaponCategory,
                SytarexResults = responseSytarexResults,
                WeaponTypes = responseWeaponTypes,
                UserTagTypes = responseUserTagTypes,
                UserTags = responseUserTags,
                Weapons = responseWeapons,
                CanteenItems = responseCanteenItems,
                IntroduceeRegister = responseIntroduceeRegister,
                WeaponsHandoutHistory = responseWeaponsHandoutHistory,
                SytarexTypes = responseSytarexTypes,
                SytarexCards = responseSytarexCards,
                Setting = responseSetting,
                UserSettings = responseUserSettings
            };

            // The reply is returned as an object. Serializing it and sending it to the client are
            // left to the caller.
            return response;
        }
    }
}
