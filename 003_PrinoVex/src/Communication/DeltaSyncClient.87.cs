/*
 * Pulls rows that changed since a given sync date from another site and writes them into the local
 * work database, one kind of record per method. Each method sends a request through the inherited
 * SendMessageWithResponse with this machine's IP, the location id, a per-table message type and
 * the date string. It then reads the reply's Data as a JSON list of database models using
 * Newtonsoft.Json. Most methods upsert: they look each item up in a repository on a new
 * WorkDatabaseClient, add it when the lookup returns null and update it otherwise; the member
 * method only patches two fields, and the two settings methods only update. Every method returns
 * true when the reply is empty or all its items are handled, and false after writing an ErrorLog
 * row for any exception. The methods share only Settings and the inherited messaging, and nothing
 * here fixes the order in which they are called.
 */
using PrinoVex.Communication.Models;
using System.Net.Sockets;
using Makaretu.Dns;
using System.Text.Json;
using System.Threading.Tasks;
using System.Security.Cryptography;
using PrinoVex.Attributes;
using PrinoVex.Rijksregister.Models;
using PrinoVex.Database.Models;
using Microsoft.Maui.Dispatching;
using PrinoVex.Models;
using PrinoVex.DeviceSpecific;
using System.Text.Json.Serialization;
using System.Net.Http.Json;
using Camera.MAUI;
using Newtonsoft.Json;
using System.Linq;
using PrinoVex.Location.Models;
using SQLite;
using PrinoVex.Weapon;

namespace PrinoVex.Communication
{
    /// <summary>
    /// delta synct alles van locatie af
    /// </summary>
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Gets the member change list for lastSyncDate from the other site. When a previous date
        /// was given, it copies each entry's ChangeDate and CodeQr onto the local member with the
        /// same MemberId. No member is added or removed here, and every other member field keeps
        /// its local value.
        /// </summary>
        private async Task<bool> DeltaSyncMemberChangedDate(string lastSyncDate)
        {
            try
            {
                // Every method in this class builds this same five-field request and changes only
                // messageType, so any change to its shape has to be repeated in all of them. The
                // data field carries lastSyncDate unchanged, even when it is null or empty.
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncMemberChangedDateRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                // A null or empty Data means there is nothing to apply, and that counts as
                // success. An empty JSON array "[]" is not an empty string, so it goes on to
                // deserialization and gives a list with no items.
                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                // Both branches below assign all before anything reads it; only the else branch
                // writes to the work database.
                List<MemberChangedDateResponse> all;

                if (string.IsNullOrEmpty(lastSyncDate))
                {
                    var members = await Database.Member.MemberRepository.GetAllMembersBetweenDate(new DateTime(1969, 10, 01), DateTime.Today);
                    all = members.Select(s => new MemberChangedDateResponse()
                    {
                        ChangeDate = s.ChangeDate,
                        CodeQr = s.CodeQr,
                        MemberId = s.MemberId
                    }).ToList();
                }
                else
                {
                    using WorkDatabaseClient workClient = new WorkDatabaseClient();
                    // Newtonsoft turns the JSON array into MemberChangedDateResponse items. A Data
                    // of "null" gives null, which the check below skips. Text that is not valid
                    // JSON throws into the catch.
                    all = JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(response.Data);
                    if (all is not null)
                    {
                        // Entries are applied in list order, and each one costs one lookup and one
                        // update on the same workClient.
                        foreach (var member in all)
                        {
                            // The lookup uses MemberId alone. If no local member has that id,
                            // setting ChangeDate on the null result throws, the loop stops and the
                            // method returns false; members earlier in the list have already been
                            // passed to UpdateMember.
                            var mem = await workClient.MemberRepository.GetMemberByIdsAsync(member.MemberId);
                            mem.ChangeDate = member.ChangeDate;
                            mem.CodeQr = member.CodeQr;
                            // The whole local member object is written back with the two remote
                            // values on it. The workClient declared with using at the top of this
                            // else block is disposed when the block ends.
                            await workClient.UpdateMember(mem);
                        }
                    }
                }

                // Both branches reach this line, so a call with an empty lastSyncDate also returns
                // true once the request and the local read succeed.
                return true;
            }
            catch (Exception ex)
            {
                // Any failure in the try, whether the request, the parsing or a database call,
                // becomes an ErrorLog row with the full exception text and this computer's name.
                // The caller then gets false instead of an exception.
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncMemberChangedDate"
                };
                // This log write is outside the try. If saving the log itself throws, that
                // exception leaves the method instead of producing false.
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies attendance rows changed since lastSyncDate, keyed on AttendanceId. An id not yet
        /// stored locally is inserted, and a known id has its row replaced by the incoming copy.
        /// </summary>
        private async Task<bool> DeltaSyncAttendaces(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncAttendacesRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                // This return comes before the WorkDatabaseClient below is created, so an empty
                // reply never constructs one.
                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // workClient is a using declaration, so it is disposed whenever the try block is
                // left, on the normal return and on an exception alike.
                var attendaces = JsonConvert.DeserializeObject<List<Database.Models.Attendance>>(response.Data);

                // This check only covers a Data of "null". A list that contains a null element
                // would make the AttendanceId access throw and end up in the catch.
                if (attendaces is not null)
                {
                    foreach (var attendace in attendaces)
                    {
                        // A null result is the only sign that the row is new; any non-null row,
                        // whatever its contents, leads to an update.
                        var foundAttendace = await workClient.AttendaceRepository.GetAttendanceById(attendace.AttendanceId);
                        if (foundAttendace is null)
                        {
                            await workClient.AddAttendace(attendace);
                            // continue keeps a row that was just added from also going through the
                            // update call. For example, if ids 5 and 9 arrive and only 5 exists
                            // locally, 9 is added and 5 is updated.
                            continue;
                        }
                        // If one item throws, the items before it have already been passed to
                        // workClient and the items after it are not processed.
                        await workClient.UpdateAttendace(attendace);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Message is filled from ex.ToString(), so the stack trace and any inner
                // exceptions are kept, not only the message text.
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncAttendaces"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                // false tells the caller only that this table's sync failed; the error details are
                // available only through the ErrorLog row written above.
                return false;
            }
        }

        /// <summary>
        /// Does for calibers what the attendance method does for attendance rows, keyed on
        /// CaliberId.
        /// </summary>
        private async Task<bool> DeltaSyncCalibers(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncCaliberRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                // A null Data and an empty string are handled the same way: no database work, and
                // the method returns true.
                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // With Newtonsoft's default settings, JSON properties that have no matching member
                // on the Caliber model are ignored. A field renamed on only one side therefore
                // arrives as its default value instead of raising an error.
                var caliber = JsonConvert.DeserializeObject<List<Database.Models.Caliber>>(response.Data);

                if (caliber is not null)
                {
                    foreach (var cal in caliber)
                    {
                        // The lookup by the incoming CaliberId alone decides between AddCalliber
                        // and UpdateCalliber.
                        var foundCaliber = await workClient.CaliberRepository.GetCaliberById(cal.CaliberId);
                        if (foundCaliber is null)
                        {
                            await workClient.AddCalliber(cal);
                            continue;
                        }
                        await workClient.UpdateCalliber(cal);
                    }
                }

                // true here means every caliber in the list went through an add or an update
                // without throwing.
                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"PrinoVexCalibers"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies attendance history entries changed since lastSyncDate. Unlike the tables keyed
        /// on numeric ids, these entries are matched on their Guid.
        /// </summary>
        private async Task<bool> DeltaSyncAttendaceHistory(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncAttendaceHistoryRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // The entries are deserialized into AttendanceHistory models; an empty array
                // leaves the loop with nothing to do, and the method returns true.
                var attendaceHistory = JsonConvert.DeserializeObject<List<Database.Models.AttendanceHistory>>(response.Data);

                if (attendaceHistory is not null)
                {
                    foreach (var item in attendaceHistory)
                    {
                        // The incoming entry's Guid is the only key used. A null from
                        // GetAttendanceHistoryByGuid marks the entry as missing locally.
                        var foundAttendaceHistory = await workClient.AttendaceHistoryRepository.GetAttendanceHistoryByGuid(item.Guid);
                        if (foundAttendaceHistory is null)
                        {
                            await workClient.AddAttendanceHistory(item);
                        }
                        await workClient.UpdateAttendanceHistory(item);
                    }
                }

                // Reached only if every entry's lookup and write calls completed without an
                // exception.
                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncAttendaceHistory"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies target rows changed since lastSyncDate, keyed on TargetId, using the same
        /// add-or-update rule as the other id-keyed tables.
        /// </summary>
        private async Task<bool> DeltaSyncTarget(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncTargetRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // Each element of the deserialized list is one Target row, in the order the other
                // site sent them.
                var target = JsonConvert.DeserializeObject<List<Database.Models.Target>>(response.Data);

                if (target is not null)
                {
                    foreach (var tar in target)
                    {
                        // For example, if TargetId 3 is already stored it is updated in place,
                        // while an unknown TargetId 12 is added as a new row.
                        var foundTarget = await workClient.TargetRepository.GetTargetById(tar.TargetId);
                        if (foundTarget is null)
                        {
                            await workClient.AddTarget(tar);
                            continue;
                        }
                        await workClient.UpdateTarget(tar);
                    }
                }

                // Returns true even when the list was empty, because zero items is a valid delta.
                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncTarget"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies wallet transaction history entries changed since lastSyncDate, matched on Guid
        /// in the same way as attendance history.
        /// </summary>
        private async Task<bool> DeltaSyncWalletTransactionHistory(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncWalletTransactionHistoryRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // The JSON has to be an array. A single object instead of a list makes Newtonsoft
                // throw, and the method returns false after logging.
                var walletTransactionHistory = JsonConvert.DeserializeObject<List<Database.Models.WalletTransactionHistory>>(response.Data);

                if (walletTransactionHistory is not null)
                {
                    foreach (var item in walletTransactionHistory)
                    {
                        // The lookup by Guid decides whether AddWalletTransactionHistory is called
                        // for this entry.
                        var foundTransaction = await workClient.WalletTransactionHistoryRepository.GetWalletTransactionHistoryByGuid(item.Guid);
                        if (foundTransaction is null)
                        {
                            await workClient.AddWalletTransactionHistory(item);
                        }
                        await workClient.UpdateWalletTransactionHistory(item);
                    }
                }

                // true covers both a non-empty list that was fully applied and an empty one.
                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncWalletTransactionHistory"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies sales data history entries changed since lastSyncDate, matched on Guid like the
        /// other history tables in this class.
        /// </summary>
        private async Task<bool> DeltaSyncSalesDataHistory(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncSalesDataHistoryRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                // As in every method here, no payload means no local work and a result of true.
                if(String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // The entries are deserialized into SalesDataHistory models, which are then handed
                // to the work database one at a time.
                var salesDataHistory = JsonConvert.DeserializeObject<List<Database.Models.SalesDataHistory>>(response.Data);

                if (salesDataHistory is not null)
                {
                    foreach (var item in salesDataHistory)
                    {
                        // A null from GetSalesDataHistoryByGuid is taken to mean the entry is not
                        // yet stored locally.
                        var foundSaleHistory = await workClient.SalesDataHistoryRepository.GetSalesDataHistoryByGuid(item.Guid);
                        if (foundSaleHistory is null)
                        {
                            await workClient.AddSalesDataHistory(item);
                        }
                        await workClient.UpdateSalesDataHistory(item);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncSalesDataHistory"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies attendance status types changed since lastSyncDate, keyed on
        /// AttendanceStatusTypeId, adding unknown ids and updating known ones.
        /// </summary>
        private async Task<bool> DeltaSyncAttendanceStatusType(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncAttendanceStatusTypesRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // These are deserialized into AttendanceStatusType models, one element per status
                // type.
                var attendanceStatusType = JsonConvert.DeserializeObject<List<Database.Models.AttendanceStatusType>>(response.Data);

                if (attendanceStatusType is not null)
                {
                    foreach (var item in attendanceStatusType)
                    {
                        // The incoming AttendanceStatusTypeId is the lookup key; any non-null
                        // local row leads to an update.
                        var foundAttendanceStatus = await workClient.AttendanceStatusTypeRepository.GetAttendanceStatusTypeById(item.AttendanceStatusTypeId);
                        if (foundAttendanceStatus is null)
                        {
                            await workClient.AddAttendanceStatusType(item);
                            // continue skips the update for a type that was just inserted.
                            continue;
                        }
                        await workClient.UpdateAttendanceStatusType(item);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncAttendanceStatusType"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies member categories changed since lastSyncDate, keyed on MemberCategoriesId.
        /// </summary>
        private async Task<bool> DeltaSyncMemberCategories(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncMemberCategoriesRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // A reply of "[]" gives an empty list here, so nothing is written and the method
                // still returns true.
                var memberCategories = JsonConvert.DeserializeObject<List<Database.Models.MemberCategories>>(response.Data);

                if (memberCategories is not null)
                {
                    foreach (var item in memberCategories)
                    {
                        // The lookup on MemberCategoriesId decides whether the category is added
                        // or overwritten.
                        var foundMemberCategory = await workClient.MemberCategoriesRepository.GetMemberCategoriesById(item.MemberCategoriesId);
                        if (foundMemberCategory is null)
                        {
                            await workClient.AddMemberCategories(item);
                            continue;
                        }
                        await workClient.UpdateMemberCategories(item);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncMemberCategories"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies weapon rows changed since lastSyncDate, keyed on WeaponId.
        /// </summary>
        private async Task<bool> DeltaSyncWeapons(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncWeaponsRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // These are deserialized into the Database.Models.Weapons type, which is named
                // with its full namespace here.
                var weapons = JsonConvert.DeserializeObject<List<Database.Models.Weapons>>(response.Data);

                if (weapons is not null)
                {
                    foreach (var weapon in weapons)
                    {
                        // The lookup by WeaponId decides the path: a null result means insert,
                        // anything else means update.
                        var foundWeapon = await workClient.WeaponRepository.GetWeaponById(weapon.WeaponId);
                        if (foundWeapon is null)
                        {
                            await workClient.AddWeapon(weapon);
                            continue;
                        }
                        await workClient.UpdateWeapon(weapon);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncWeapons"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies weapon categories changed since lastSyncDate, matched on WeaponCategoryId.
        /// </summary>
        private async Task<bool> DeltaSyncWeaponCategories(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncWeaponCategoriesRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // WeaponCategory is named without the Database.Models prefix, so it is resolved
                // through the using directives at the top of this file.
                var weaponCategories = JsonConvert.DeserializeObject<List<WeaponCategory>>(response.Data);

                if (weaponCategories is not null)
                {
                    foreach (var weaponCategory in weaponCategories)
                    {
                        // The lookup on WeaponCategoryId decides whether AddWeaponCategory is
                        // called.
                        var foundWeaponCat = await workClient.WeaponCategoryRepository.GetWeaponCategoryById(weaponCategory.WeaponCategoryId);
                        if (foundWeaponCat is null)
                        {
                            await workClient.AddWeaponCategory(weaponCategory);
                        }
                        await workClient.UpdateWeaponCategory(weaponCategory);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncWeaponCategories"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies weapon types changed since lastSyncDate, keyed on WeaponTypeId.
        /// </summary>
        private async Task<bool> DeltaSyncWeaponTypes(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncWeaponTypesRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // WeaponTypes is also named without a namespace prefix and resolved through the
                // using directives.
                var weaponTypes = JsonConvert.DeserializeObject<List<WeaponTypes>>(response.Data);

                if (weaponTypes is not null)
                {
                    foreach (var weaponType in weaponTypes)
                    {
                        // A null lookup result adds the type; any found row is replaced by the
                        // incoming copy.
                        var foundWeaponType = await workClient.WeaponTypesRepository.GetWeaponTypesById(weaponType.WeaponTypeId);
                        if (foundWeaponType is null)
                        {
                            await workClient.AddWeaponType(weaponType);
                            continue;
                        }
                        await workClient.UpdateWeaponType(weaponType);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncWeaponTypes"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies user tags changed since lastSyncDate, keyed on UserTagId.
        /// </summary>
        private async Task<bool> DeltaSyncUserTags(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncUserTagsRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // The user tags are deserialized into UserTags models from the reply's Data.
                var userTags = JsonConvert.DeserializeObject<List<Database.Models.UserTags>>(response.Data);

                if (userTags is not null)
                {
                    foreach (var userTag in userTags)
                    {
                        // The lookup by UserTagId chooses between AddUserTag and UpdateUserTag.
                        var foundUserTag = await workClient.UserTagRepository.GetUserTagById(userTag.UserTagId);
                        if (foundUserTag is null)
                        {
                            await workClient.AddUserTag(userTag);
                            continue;
                        }
                        await workClient.UpdateUserTag(userTag);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncUserTags"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies user roles changed since lastSyncDate, keyed on UserRoleId.
        /// </summary>
        private async Task<bool> DeltaSyncUserRoles(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncUserRolesRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                var userRoles = JsonConvert.DeserializeObject<List<Database.Models.UserRoles>>(response.Data);

                if (userRoles is not null)
                {
                    foreach (var userRole in userRoles)
                    {
                        // The lookup uses UserRoleId. A null result means the role is not stored
                        // locally yet.
                        var foundUser = await workClient.UserRolesRepository.GetUserRolesById(userRole.UserRoleId);

                        if (foundUser is null)
                        {
                            await workClient.AddUserRole(userRole);
                            continue;
                        }
                        await workClient.UpdateUserRole(userRole);
                    }
                }
                // Returns true once every role has gone through an add or an update, and also when
                // the list is empty.
                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncUserRoles"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies ammunition rows changed since lastSyncDate, keyed on AmmunitionId.
        /// </summary>
        private async Task<bool> DeltaSyncAmmunition(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncAmmunitionRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // The ammunition rows are deserialized into Ammunition models; a malformed payload
                // throws into the catch and the method returns false.
                var ammunition = JsonConvert.DeserializeObject<List<Database.Models.Ammunition>>(response.Data);

                if (ammunition is not null)
                {
                    foreach (var ammo in ammunition)
                    {
                        // The lookup by AmmunitionId decides between AddAmmunition and
                        // UpdateAmmunition.
                        var foundAmmunition = await workClient.AmmunitionRepository.GetAmmunitionById(ammo.AmmunitionId);
                        if (foundAmmunition is null)
                        {
                            await workClient.AddAmmunition(ammo);
                            continue;
                        }
                        await workClient.UpdateAmmunition(ammo);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncAmmunition"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies ammunition categories changed since lastSyncDate, keyed on AmmunitionCategoryId.
        /// </summary>
        private async Task<bool> DeltaSyncAmmunitionCategories(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncAmmunitionCategoriesRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                var ammunitionCategory = JsonConvert.DeserializeObject<List<Database.Models.AmmunitionCategories>>(response.Data);

                if (ammunitionCategory is not null)
                {
                    foreach (var ammo in ammunitionCategory)
                    {
                        // A null result from GetAmmunitionCategoriesById sends the category down
                        // the add path.
                        var foundAmmoCat = await workClient.AmmunitionCategoriesRepository.GetAmmunitionCategoriesById(ammo.AmmunitionCategoryId);
                        if (foundAmmoCat is null)
                        {
                            await workClient.AddAmmunitionCategory(ammo);
                            continue;
                        }
                        await workClient.UpdateAmmunitionCategory(ammo);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncAmmunitionCategories"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies caliber types changed since lastSyncDate, keyed on CaliberTypeId.
        /// </summary>
        private async Task<bool> DeltaSyncCaliberType(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncCaliberTypesRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // The caliber types are deserialized into CaliberTypes models.
                var calibertype = JsonConvert.DeserializeObject<List<Database.Models.CaliberTypes>>(response.Data);

                if (calibertype is not null)
                {
                    foreach (var cal in calibertype)
                    {
                        // The lookup by CaliberTypeId decides between AddCaliberType and
                        // UpdateCaliberType.
                        var foundWeaponType = await workClient.CaliberTypeRepository.GetCaliberTypeById(cal.CaliberTypeId);
                        if (foundWeaponType is null)
                        {
                            await workClient.AddCaliberType(cal);
                            continue;
                        }
                        await workClient.UpdateCaliberType(cal);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncWeaponTypes"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies weapon handout history entries changed since lastSyncDate. Unlike the other
        /// history tables here, these entries are matched on WeaponHandoutHistoryId, not on a Guid.
        /// </summary>
        private async Task<bool> DeltaSyncWeaponHandoutHistories(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncWeaponHandoutHistoriesRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // The entries are deserialized into WeaponsHandoutHistory models, one element per
                // handout record.
                var salesDataHistory = JsonConvert.DeserializeObject<List<Database.Models.WeaponsHandoutHistory>>(response.Data);

                if (salesDataHistory is not null)
                {
                    foreach (var item in salesDataHistory)
                    {
                        // The lookup by WeaponHandoutHistoryId decides the path, and continue
                        // keeps a newly added entry from also being updated.
                        var foundWeaponHandoutHistory = await workClient.WeaponHandoutHistoryRepository.GetWeaponHandoutHistoryById(item.WeaponHandoutHistoryId);
                        if (foundWeaponHandoutHistory is null)
                        {
                            await workClient.AddWeaponHandoutHistory(item);
                            continue;
                        }
                        await workClient.UpdateWeaponHandoutHistory(item);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncWeaponHandoutHistories"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies canteen items changed since lastSyncDate, keyed on CanteenItemId.
        /// </summary>
        private async Task<bool> DeltaSyncCanteenItems(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncCanteenItemsRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // The canteen items are deserialized into CanteenItems models from the reply's
                // Data.
                var weaponHandoutHistory = JsonConvert.DeserializeObject<List<Database.Models.CanteenItems>>(response.Data);

                if (weaponHandoutHistory is not null)
                {
                    foreach (var canteen in weaponHandoutHistory)
                    {
                        // A null result from GetCanteenItemById means the item is inserted;
                        // otherwise the stored item is overwritten.
                        var foundCanteen = await workClient.CanteenItemsRepository.GetCanteenItemById(canteen.CanteenItemId);

                        if (foundCanteen is null)
                        {
                            await workClient.AddCanteenItem(canteen);
                            continue;
                        }
                        await workClient.UpdateCanteenItem(canteen);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncCanteenItems"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies introducee register entries changed since lastSyncDate, keyed on
        /// IntroduceeRegisterId.
        /// </summary>
        private async Task<bool> DeltaSyncIntroduceeRegister(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncIntroduceeRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // The entries are deserialized into IntroduceeRegister models.
                var introduce = JsonConvert.DeserializeObject<List<Database.Models.IntroduceeRegister>>(response.Data);

                if (introduce is not null)
                {
                    foreach (var intro in introduce)
                    {
                        // The lookup by IntroduceeRegisterId decides whether the entry is added or
                        // updated.
                        var foundIntro = await workClient.IntroduceeRegisterRepository.GetIntroduceeRegisterById(intro.IntroduceeRegisterId);
                        if (foundIntro is null)
                        {
                            await workClient.AddIntroduceeRegister(intro);
                            continue;
                        }
                        await workClient.UpdateIntroduceeRegister(intro);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncIntroduceeRegister"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Brings SYTAREX types changed since lastSyncDate in line with the other site, matched on
        /// SytarexTypesId.
        /// </summary>
        private async Task<bool> DeltaSyncSytarexTypes(string lastSyncDate)
        {
            // A failure anywhere in this block writes an ErrorLog row and returns false; an empty
            // reply returns true without any database work.
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncSytarexTypesRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // The SYTAREX types are deserialized into SytarexTypes models from the reply's
                // Data.
                var sytarexTypes = JsonConvert.DeserializeObject<List<Database.Models.SytarexTypes>>(response.Data);

                if (sytarexTypes is not null)
                {
                    foreach (var sytarexType in sytarexTypes)
                    {
                        var foundSytarex = await workClient.SytarexTypesRepository.GetSytarexTypesById(sytarexType.SytarexTypesId);
                        if (foundSytarex is null)
                        {
                            await workClient.AddSytarexTypes(sytarexType);
                            // continue keeps a newly added type out of UpdateSytarexType.
                            continue;
                        }
                        await workClient.UpdateSytarexType(sytarexType);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncSytarexTypes"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Brings SYTAREX cards changed since lastSyncDate in line with the other site, matched on
        /// SytarexCardsId.
        /// </summary>
        private async Task<bool> DeltaSyncSytarexCards(string lastSyncDate)
        {
            // Same request, early exit and logging as the other methods, with the SYTAREX cards
            // message type.
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncSytarexCardsRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // The cards are deserialized into SytarexCards models; a reply of "null" skips the
                // loop and still returns true.
                var sytarexCard = JsonConvert.DeserializeObject<List<Database.Models.SytarexCards>>(response.Data);

                if (sytarexCard is not null)
                {
                    foreach (var icard in sytarexCard)
                    {
                        // The lookup by the incoming SytarexCardsId decides between AddSytarexCard
                        // and UpdateSytarexCard.
                        var foundSytarex = await workClient.SytarexCardsRepository.GetSytarexCardById(icard.SytarexCardsId);
                        if (foundSytarex is null)
                        {
                            await workClient.AddSytarexCard(icard);
                            continue;
                        }
                        await workClient.UpdateSytarexCard(icard);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncSytarexCards"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Brings SYTAREX results changed since lastSyncDate in line with the other site, matched on
        /// SytarexResultsId.
        /// </summary>
        private async Task<bool> DeltaSyncSytarexResults(string lastSyncDate)
        {
            // Same request, early exit and logging as the other methods, with the SYTAREX results
            // message type.
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncSytarexResultsRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // The results are deserialized into SytarexResults models.
                var iccresult = JsonConvert.DeserializeObject<List<Database.Models.SytarexResults>>(response.Data);

                if (iccresult is not null)
                {
                    foreach (var sytarex in iccresult)
                    {
                        // A null from GetSytarexResultById marks the result as new, and it is
                        // added instead of updated.
                        var foundSytarex = await workClient.SytarexResultsRepository.GetSytarexResultById(sytarex.SytarexResultsId);
                        if (foundSytarex is null)
                        {
                            await workClient.AddSytarexResult(sytarex);
                            continue;
                        }
                        await workClient.UpdateSytarexResult(sytarex);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncSytarexResults"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies settings changed since lastSyncDate. There is no lookup and no add branch: every
        /// incoming setting goes straight to UpdateSetting.
        /// </summary>
        private async Task<bool> DeltaSyncSettings(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncSettingsRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // The settings are deserialized into Setting models; with Newtonsoft's default
                // settings, properties missing from the JSON keep the model's default values.
                var setting = JsonConvert.DeserializeObject<List<Database.Models.Setting>>(response.Data);

                if (setting is not null)
                {
                    foreach (var set in setting)
                    {
                        // Whether a setting that is missing locally gets created depends entirely
                        // on UpdateSetting, because this loop makes no distinction between known
                        // and unknown settings.
                        await workClient.UpdateSetting(set);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncSettings"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }

        /// <summary>
        /// Applies user settings changed since lastSyncDate the same way as DeltaSyncSettings: each
        /// entry goes to UpdateUserSetting, with no lookup or add path.
        /// </summary>
        private async Task<bool> DeltaSyncUserSettings(string lastSyncDate)
        {
            try
            {
                var response = await SendMessageWithResponse(new
                {
                    sender = "DeltaSync",
                    senderIp = Settings.LocalIp,
                    messageType = MessageType.DeltaSyncUserSettingsRequest,
                    location = Settings.LocationId,
                    data = lastSyncDate
                });

                if (String.IsNullOrEmpty(response.Data))
                {
                    return true;
                }

                using WorkDatabaseClient workClient = new WorkDatabaseClient();
                // The user settings are deserialized into UserSettings models from the reply's
                // Data.
                var setting = JsonConvert.DeserializeObject<List<Database.Models.UserSettings>>(response.Data);

                if (setting is not null)
                {
                    foreach (var set in setting)
                    {
                        // Entries are written in the order received, so if the list holds two
                        // entries for the same setting, the later one is written last.
                        await workClient.UpdateUserSetting(set);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Database.Models.ErrorLog log = new Database.Models.ErrorLog
                {
                    ComputerName = Settings.ComputerName,
                    Message = ex.ToString(),
                    Tag = $"DeltaSyncUserSettings"
                };
                await Database.ErrorLog.ErrorLogRepository.AddErrorLog(ref log);
                return false;
            }
        }
    }
}
