/*
 * Answers two kinds of delta-sync request from a connected client by reading the records changed
 * since timestamps the client supplies and sending them back as JSON. Each LastWriten… value on
 * the incoming RequestDeltaSyncClientConnect is the lower bound for one repository query. A null
 * value becomes DateTime.MinValue, so the query starts from the earliest possible time.
 * Repositories are resolved from _Context on each call. Each result is serialized into the Data
 * string of a ClientServerRequestResponse, which is serialized again and passed to Send with a
 * label of "Response_" plus the request's Request value. The first method sends one member-change
 * message; the second sends one message per table, in a fixed order.
 */
using System.Net;
using System.Net.WebSockets;
using System.Timers;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Interfaces;
using PrinoVex.Database.Models;
using PrinoVex.Managers;
using PrinoVex.Database.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Windows.Storage.Provider;
using Newtonsoft.Json;
using Windows.Storage.AccessCache;
using Windows.Storage;
using DataSetPage = PrinoVex.Database.Repositories.DataSetPage;

namespace PrinoVex.Communication;
internal partial class DeltaSyncServer
{
/// <summary>
/// Builds the member-change reply for one client. It collects members updated since
/// LastWritenMembersChanged, adds their photo CRC and base64 photo where a stored person record
/// exists, and sends the whole list as a single message whose Request is MemberChanged. The userId
/// is copied into every entry as ReceiversId and takes no part in filtering.
/// </summary>
private async Task GetPublicKeysetLastWriteTimeUtc(RequestDeltaSyncClientConnect requestDeltaSyncClientConnect, string userId)
        {
            _Log?.LogWarning($"DeltaSyncServer:GetPublicKeysetLastWriteTimeUtc({userId})");

            var __shooterRepository = _Context.GetRequiredService<IShooterRepository>();
            // Entries with a null Id are dropped before projection, because the loop below looks
            // each person up by Id. UpdatedAt becomes MemberChanged. ToList materializes the
            // result, so the loop can fill in photo fields on these same objects and Count
            // reflects the final list. For example, a client that sends no timestamp gets every
            // member GetMembersChanged returns for DateTime.MinValue.
            var __membersChanged = ( await __shooterRepository.GetMembersChanged( requestDeltaSyncClientConnect.LastWritenMembersChanged ?? DateTime.MinValue ) ).Where(o => o.Id != null).Select(x => new MemberChangedDateResponse { MemberChanged = x.UpdatedAt, Id = x.Id, ReceiversId = userId }).ToList();
            // Makes one GetPersonAsync call per changed member, one after another, so the time
            // taken grows with the number of changed members.
            foreach ( var membersChangedItem in __membersChanged )
            {
                var __shooterDataModel = await __shooterRepository.GetPersonAsync(membersChangedItem.Id);
                // A member whose person record is not found stays in the list, but its
                // PhotoCrCData and Photo are left unset. The client therefore still receives the
                // change date for that member.
                if (__shooterDataModel == null) continue;
                membersChangedItem.PhotoCrCData = __shooterDataModel.PhotoCrc;

                // The property pattern matches only a non-null Picture with at least one byte. A
                // null or empty picture leaves Photo unset, while the CRC above is still copied.
                // Base64 turns every 3 bytes into 4 characters, so a 3-byte picture becomes a
                // 4-character string.
                if (__shooterDataModel.Picture is { Length: > 0 })
                    membersChangedItem.Photo = Convert.ToBase64String(__shooterDataModel.Picture);
            }
            _Log.LogWarning($"Found {__membersChanged.Count} MembersChanged");
            // Holds the OK code and empty ErrorReason. These values are copied field by field into
            // the object that is actually sent.
            var __clientServerRequesResponse = new ClientServerRequestResponse
            {
                Code = (int)HttpStatusCode.OK,
                ErrorReason = string.Empty
            };


            // The object that is serialized and sent. Its Code and ErrorReason come from the
            // object above, and its Request and Data are set here.
            var __clientServerRequestResponse = new ClientServerRequestResponse();

            __clientServerRequesResponse.Code = (int)HttpStatusCode.OK;

            __clientServerRequestResponse.Code = __clientServerRequesResponse.Code;

            __clientServerRequestResponse.ErrorReason = __clientServerRequesResponse.ErrorReason;

            // Request carries the name MemberChanged rather than the incoming request's name,
            // while the Send label below uses the incoming name.
            __clientServerRequestResponse.Request = nameof(RequestAction.MemberChanged);

            // The list is serialized on its own first, so the outer message carries the member
            // data as a JSON string inside JSON. A receiver must decode Data a second time.
            __clientServerRequestResponse.Data = JsonConvert.SerializeObject(__membersChanged);

            Send(JsonConvert.SerializeObject(__clientServerRequestResponse), $"Response_{requestDeltaSyncClientConnect.Request}");



            _Log?.LogWarning("End GetPublicKeysetLastWriteTimeUtc" );

        }

 /// <summary>
 /// Sends the full delta for every table except members. It runs 25 repository queries, one per
 /// table, and awaits them in sequence. It then sends 25 messages that share one header and differ
 /// only in Data. All queries finish before the first Send, so an exception in any query stops the
 /// method before anything reaches the client.
 /// </summary>
 private async Task GetPublicKeysets( RequestDeltaSyncClientConnect requestDeltaSyncClientConnect, string userId )
        {
            _Log?.LogWarning("DeltaSyncServer:HandleRequestAction:GetPublicKeysets");

            var __caliberRepository = _Context.GetRequiredService<ICaliberRepository>();

            // Every query below follows the same pattern: its own LastWriten… timestamp from the
            // request, or DateTime.MinValue when the client sent none, which asks for everything
            // from the earliest time.
            var __caliber = await __caliberRepository.GetCaliber(requestDeltaSyncClientConnect.LastWritenCaliber ?? DateTime.MinValue);

            var __caliberTypesRepository = _Context.GetRequiredService<ICaliberTypesRepository>();

            var __caliberTypes = await __caliberTypesRepository.GetCaliberTypes(requestDeltaSyncClientConnect.LastWritenCaliberTypes ?? DateTime.MinValue);

            var __categoriesRepository = _Context.GetRequiredService<IAmmunitionCategoriesRepository>();

            var __categories = await __categoriesRepository.GetCategory(requestDeltaSyncClientConnect.LastWritenAmmunitionCategory ?? DateTime.MinValue);

            var __ammunitionRepository = _Context.GetRequiredService<IAmmunitionRepository>();

            var __ammunition = await __ammunitionRepository.GetAmmunition(requestDeltaSyncClientConnect.LastWritenAmmunition ?? DateTime.MinValue);

            var __walletTransactionHistoryRepository = _Context.GetRequiredService<IWalletTransactionHistoryRepository>();

            var __walletTransactionHistory = await __walletTransactionHistoryRepository.GetWalletTransactionHistory(requestDeltaSyncClientConnect.LastWritenWalletTransactionHistory ?? DateTime.MinValue);

            var __salesDataHistoryRepository = _Context.GetRequiredService<ISalesDataHistoryRepository>();

            var __salesDataHistory = await __salesDataHistoryRepository.GetSalesDataHistory(requestDeltaSyncClientConnect.LastWritenSalesDataHistory ?? DateTime.MinValue);

            var __attendanceHistoryRepository = _Context.GetRequiredService<IAttendanceHistoryRepository>();

            var __attendanceHistory = await __attendanceHistoryRepository.GetAttendanceHistory(requestDeltaSyncClientConnect.LastWritenAttendanceHistory ?? DateTime.MinValue);

            var __attendanceRepository = _Context.GetRequiredService<IAttendanceRepository>();

            var __attendance = await __attendanceRepository.GetAttendance(requestDeltaSyncClientConnect.LastWritenAttendance ?? DateTime.MinValue);

            // Total attendance count, which is independent of the LastWritenAttendance filter. It
            // is used below as LengthMaxValue.
            var __count = await __attendanceRepository.GetCount();

            var __attendanceStatusTypeRepository = _Context.GetRequiredService<IAttendanceStatusTypeRepository>();

            var __attendanceStatusType = await __attendanceStatusTypeRepository.GetAttendanceStatusType(requestDeltaSyncClientConnect.LastWritenAttendanceStatusType ?? DateTime.MinValue);

            var __memberCategoriesRepository = _Context.GetRequiredService<IMemberCategoriesRepository>();

            var __memberCategories = await __memberCategoriesRepository.GetMemberCategories(requestDeltaSyncClientConnect.LastWritenMemberCategory ?? DateTime.MinValue);

            var __targetRepository = _Context.GetRequiredService<ITargetRepository>();

            var __target = await __targetRepository.GetTarget(requestDeltaSyncClientConnect.LastWritenTarget ?? DateTime.MinValue);

            var __roleRepository = _Context.GetRequiredService<IUserRolesRepository>();

            var __roles = await __roleRepository.GetRoles(requestDeltaSyncClientConnect.LastWritenUserRole ?? DateTime.MinValue);

            var __weaponCategoryRepository = _Context.GetRequiredService<IWeaponCategoriesRepository>();

            var __weaponCategory = await __weaponCategoryRepository.GetWeaponCategory(requestDeltaSyncClientConnect.LastWritenWeaponCategory ?? DateTime.MinValue);

            var __sytarexResultsRepository = _Context.GetRequiredService<ISytarexResultsRepository>();

            var __sytarexResults = await __sytarexResultsRepository.GetSytarexResults(requestDeltaSyncClientConnect.LastWritenSytarexResults ?? DateTime.MinValue);

            var __weaponTypesRepository = _Context.GetRequiredService<IWeaponTypesRepository>();

            var __weaponTypes = await __weaponTypesRepository.GetWeaponTypes(requestDeltaSyncClientConnect.LastWritenWeaponTypes ?? DateTime.MinValue);

            var __userTagTypesRepository = _Context.GetRequiredService<IUserTagTypesRepository>();

            var __tagTypes = await __userTagTypesRepository.GetUserTagTypes(requestDeltaSyncClientConnect.LastWritenUserTagTypes ?? DateTime.MinValue);

            var __userTagsRepository = _Context.GetRequiredService<IUserTagsRepository>();

            var __tags = await __userTagsRepository.GetUserTags(requestDeltaSyncClientConnect.LastWritenUserTags ?? DateTime.MinValue);

            var __weaponRepository = _Context.GetRequiredService<IWeaponRepository>();

            var __weapons = await __weaponRepository.GetWeapon(requestDeltaSyncClientConnect.LastWritenWeapon ?? DateTime.MinValue);

            var __canteenItemsRepository = _Context.GetRequiredService<ICanteenItemsRepository>();

            // Canteen items is the only query in this method that also receives userId, so its
            // result can depend on the requesting user.
            var __canteenItems = await __canteenItemsRepository.GetCanteenItems(requestDeltaSyncClientConnect.LastWritenCanteenItems ?? DateTime.MinValue, userId);

            var __introduceeRegisterRepository = _Context.GetRequiredService<IIntroduceeRegisterRepository>();

            var __introduceeRegister = await __introduceeRegisterRepository.GetIntroduceeRegister(requestDeltaSyncClientConnect.LastWritenIntroduceeRegister ?? DateTime.MinValue);

            var __weaponsHandoutHistoryRepository = _Context.GetRequiredService<IWeaponsHandoutHistoryRepository>();

            var __weaponsHandoutHistory = await __weaponsHandoutHistoryRepository.GetWeaponsHandoutHistory(requestDeltaSyncClientConnect.LastWritenWeaponsHandoutHistory ?? DateTime.MinValue);

            var __sytarexTypesRepository = _Context.GetRequiredService<ISytarexTypesRepository>();

            var __sytarexTypes = await __sytarexTypesRepository.GetSytarexTypes(requestDeltaSyncClientConnect.LastWritenSytarexTypes ?? DateTime.MinValue);

            var __sytarexCardsRepository = _Context.GetRequiredService<ISytarexCardsRepository>();

            var __sytarexCards = await __sytarexCardsRepository.GetSytarexCards(requestDeltaSyncClientConnect.LastWritenSytarexCards ?? DateTime.MinValue);

            var __settingRepository = _Context.GetRequiredService<ISettingRepository>();

            var __settings = await __settingRepository.GetSetting(requestDeltaSyncClientConnect.LastWritenSetting ?? DateTime.MinValue);

            // Template for Code and ErrorReason only. These values are copied into the shared
            // header below.
            var __clientServerRequesResponse = new ClientServerRequestResponse
            {
                Code = (int)HttpStatusCode.OK,

                ErrorReason = string.Empty

            };

            var __userSettingsRepository = _Context.GetRequiredService<IUserSettingsRepository>();

            var __userSettings = await __userSettingsRepository.GetUserSettings(requestDeltaSyncClientConnect.LastWritenUserSettings ?? DateTime.MinValue);


            // Shared header for all 25 messages. Request, Code, ErrorReason and LengthMaxValue are
            // set once here and carried into every clone.
            var __clientServerRequestResponse = new ClientServerRequestResponse();

            __clientServerRequestResponse.Code = __clientServerRequesResponse.Code;

            __clientServerRequestResponse.ErrorReason = __clientServerRequesResponse.ErrorReason;

            // Every message from this method carries the name Settings and the same Send label,
            // whatever table its Data holds. The messages are told apart only by their position in
            // the send sequence.
            __clientServerRequestResponse.Request = nameof(RequestAction.Settings);

            // The total attendance count, not the number of messages. With 500 attendance rows,
            // for example, every one of the 25 messages reports 500.
            __clientServerRequestResponse.LengthMaxValue = __count;    //max value of ProgressBar

            {
                // Messages go out in a fixed order that differs from the fetch order. Settings and
                // user settings come first, then roles and the category and type tables, then the
                // main tables and histories, and attendance comes last.
                _Log?.LogWarning("Datamining settings");

                // Each block works on its own clone, so setting Data here leaves the shared
                // header's Data untouched for the next block.
                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                // If a repository returned null, Data would be the JSON text null, and a message
                // would still be sent for that table.
                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__settings);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining UserSettings");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__userSettings);

                // Sent straight after Settings with the identical header, so the receiver relies
                // on order to tell the two apart.
                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining UserRoles");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__roles);

                // Roles are sent before member categories and tag data.
                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining MemberCategories");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__memberCategories);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining UserTagTypes");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__tagTypes);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining AmmunitionCategories");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__categories);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                // Caliber types go out here, well before the caliber records themselves (sent
                // later), so type data precedes the records in the sequence.
                _Log?.LogWarning("Datamining CaliberTypes");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__caliberTypes);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining SytarexTypes");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__sytarexTypes);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining SytarexResults");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__sytarexResults);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining UserTags");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__tags);

                // User tags follow the tag types sent earlier in the sequence.
                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining AttendanceStatusType");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__attendanceStatusType);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining WeaponCategory");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__weaponCategory);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining WeaponTypes");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__weaponTypes);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining Targets");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__target);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                // Caliber records follow caliber types and precede ammunition.
                _Log?.LogWarning("Datamining Caliber");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__caliber);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining Ammunition");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__ammunition);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining WalletTransactionHistory");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__walletTransactionHistory);

                // Wallet, sales and attendance histories are sent in this order, after the
                // reference tables.
                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining SalesDataHistory");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__salesDataHistory);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining AttendanceHistory");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__attendanceHistory);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining CanteenItems");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                // The canteen payload was filtered with userId, unlike its neighbours.
                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__canteenItems);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining Weapons");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__weapons);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining SytarexCards");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__sytarexCards);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining Introducee");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__introduceeRegister);

                // Introducee register data follows the Sytarex cards.
                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining WeaponsHandoutHistory");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__weaponsHandoutHistory);

                // Weapons handout history follows the weapons sent a few blocks earlier.
                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            {
                _Log?.LogWarning("Datamining Attendance");

                var __clientServerRequestResponseCopy = (ClientServerRequestResponse)__clientServerRequestResponse.Clone();

                // Attendance is the last message, after every history and reference table. Its
                // header's LengthMaxValue is the unfiltered total from GetCount, so it can exceed
                // the number of rows in this Data.
                __clientServerRequestResponseCopy.Data = JsonConvert.SerializeObject(__attendance);

                Send(JsonConvert.SerializeObject(__clientServerRequestResponseCopy), $"Response_{requestDeltaSyncClientConnect.Request}");
            }

            // Reached only after all 25 Send calls have returned.
            _Log?.LogWarning("End GetPublicKeysets");
        }
}
