/*
 * Answers client sync requests and reads the data for them from the local PrinoVex.db file.
 * HandleRequest picks a branch by the request's Request string, calls one of the query helpers
 * below, serializes the result to JSON into response.Data and sends it back under the tag
 * "Response_" plus the request name. Every helper opens its own DataBaseContext, does its work on
 * the thread pool and disposes the context when done. On any exception a helper logs it and
 * returns an empty list, so the client gets "[]" instead of an error.
 */
using System.Net.Security;
using System.Net.Sockets;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Context;
using PrinoVex.Database.Helpers.Security;
using PrinoVex.Database.Models;
using PrinoVex.Database.Repositories;
using PrinoVex.Helpers;
using Newtonsoft.Json;
namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// Every data case sets response.Data inside try and sends in finally, so a reply goes out
        /// even when the work throws. In that case Data keeps whatever value the caller put in it.
        /// Request names that match no case, and the "Test" case, send no reply at all. Setting
        /// response to null only clears this method's parameter; the caller's reference is
        /// unchanged.
        /// </summary>
        private async Task HandleRequest(ClientServerRequestResponse response, ClientServerRequest request)
        {
            // Every request waits at least 10 ms before its branch runs.
            await Task.Delay(10);
            switch (request.Request)
            {
                case "RequestAllMembersChangedDate":
                    try
                    {
                        // includeAll is true for this request. An empty result list serializes as
                        // "[]".
                        response.Data = JsonConvert.SerializeObject(await Task.Run(async () => await GetAllMemberChangedDates(request.Data, includeAll: true)));
                    }
                    catch (Exception ex5)
                    {
                        // Only logs the error; the finally block below still sends a reply.
                        LogError(ex5);
                    }
                    finally
                    {
                        // Builds a new object that copies just these seven properties, so the JSON
                        // holds exactly these fields. The tag sent here is
                        // "Response_RequestAllMembersChangedDate".
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse
                        {
                            Request = response.Request,
                            Object = response.Object,
                            Identifier = response.Identifier,
                            IP = response.IP,
                            PARAMs = response.PARAMs,
                            Data = response.Data,
                            Hash = response.Hash
                        }), "Response_" + request.Request);
                        // Clears only the local parameter, which the later code in this method no
                        // longer reads.
                        response = null;
                    }

                    break;
                case "RequestAllMembersAttChangedDate":
                    try
                    {
                        // Passes today's date at midnight as changedDate; the helper also reads
                        // DateTime.Now itself for the repository call.
                        response.Data = JsonConvert.SerializeObject(await Task.Run(async () =>
                            await GetAllMemberAttChangedDates(request.Data, DateTime.Now.Date)));
                    }
                    catch (Exception ex4)
                    {
                        LogError(ex4);
                    }
                    finally
                    {
                        // Unlike the copying branches, this serializes the response object itself,
                        // so every property the serializer finds on it is sent.
                        Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
                        response = null;
                    }
                    break;

                // Builds full member records. For each member it loads the member's cards, keeps
                // only the first, then loads that card's results.
                case "RequestMemberData":
                    try
                    {
                        // The returned list is the one serialized below, with card data attached
                        // to each item in place.
                        List<ShooterDataModel> list3 = await Task.Run(async () =>
                            await GetMemberDatas(request.Data));
                        // The awaits run one after another, so N members cost up to 1 + 2N
                        // separate database opens. For example, 3 members who all have cards make
                        // 1 member query, 3 card queries and 3 result queries, 7 in all.
                        foreach (ShooterDataModel item in list3)
                        {
                            // FirstOrDefault gives null when the member has no cards.
                            // GetSytarexCardsByMemberId returns an empty list on error, so an
                            // error also ends up as null here.
                            item.SytarexCardData = (await Task.Run(async () =>
                                await GetSytarexCardsByMemberId(item.ACTIEF_LID_ID))).FirstOrDefault();
                            // A per-iteration local, so the lambda below captures this item's card
                            // rather than reading item again.
                            SytarexCards sytarexCardData = item.SytarexCardData;
                            if (sytarexCardData != null)
                            {
                                // Results are looked up by the card's Iccid and stored on the card
                                // object, which is the same object held by item.
                                sytarexCardData.SytarexResults = await Task.Run(async () =>
                                    await GetSytarexResultsBySytarexCardsId(sytarexCardData.Iccid));
                            }
                        }

                        // If anything above throws, Data is never assigned and the reply carries
                        // its earlier value.
                        response.Data = JsonConvert.SerializeObject(list3);
                    }
                    catch (Exception ex3)
                    {
                        LogError(ex3);
                    }
                    finally
                    {
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse
                        {
                            Request = response.Request,
                            Object = response.Object,
                            Identifier = response.Identifier,
                            IP = response.IP,
                            PARAMs = response.PARAMs,
                            Data = response.Data,
                            Hash = response.Hash
                        }), "Response_" + request.Request);
                        response = null;
                    }

                    break;
                case "RequestFinanceData":
                    try
                    {
                        // Sends the member's wallet transaction history. Today's date at midnight
                        // is passed as changedDate.
                        response.Data = JsonConvert.SerializeObject(await Task.Run(async () =>
                            await GetAllWalletTransactionHistoryChanged(request.Data, DateTime.Now.Date)));
                    }
                    catch (Exception ex2)
                    {
                        LogError(ex2);
                    }
                    finally
                    {
                        // Serializes the response object directly, as in the attendance branch.
                        Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
                        response = null;
                    }

                    break;
                case "RequestSalesData":
                    try
                    {
                        // Sends sales history. Today's date at midnight is the changedDate filter.
                        response.Data = JsonConvert.SerializeObject(await Task.Run(async () =>
                            await GetAllSalesDataChangedDates(request.Data, DateTime.Now.Date)));
                    }
                    catch (Exception ex)
                    {
                        LogError(ex);
                    }
                    finally
                    {
                        Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
                        response = null;
                    }

                    break;
                // Handles client connect: it checks the client's encrypted login and sends back
                // the settings the client does not already hold.
                case "RequestDeltaSyncClientConnect":
                    {
                        // This request waits an extra 100 ms after the 10 ms that every request
                        // waits.
                        await Task.Delay(100);
                        try
                        {
                            // The request payload is JSON carrying Login, Password, SF, PP and the
                            // list of setting keys the client already has.
                            RequestDeltaSyncClientConnect requestDeltaSyncClientConnect = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(request.Data);
                            // GetAllSettings returns the whole Settings table; its date argument
                            // is passed along.
                            List<Setting> list = await Task.Run(async () => await GetAllSettings(DateTime.Now.Date));
                            // Keeps only settings whose Key is absent from the client's list. For
                            // example, server keys A, B, C with a client list of B leaves A and C.
                            // An empty client list keeps everything, and a null list throws into
                            // the catch below.
                            List<Setting> list2 = list.Where((Setting v) => !requestDeltaSyncClientConnect.Settings.Contains(v.Key)).ToList();
                            // Decrypts the login name from the four fields the client sent.
                            string text = AESMemberships.Decrypt(requestDeltaSyncClientConnect.Login, requestDeltaSyncClientConnect.Password, requestDeltaSyncClientConnect.SF, requestDeltaSyncClientConnect.PP);
                            // Takes the first matching row. If the lookup finds nothing, or
                            // GetUserSettings swallowed an error and returned an empty list,
                            // userSettings is null and the next line throws a
                            // NullReferenceException. The catch below logs it, and the reply still
                            // goes out.
                            UserSettings userSettings = (await Task.Run(async () => await GetUserSettings(text, DateTime.Now.Date))).FirstOrDefault();
                            // When the decrypted name equals the stored UserName, Data becomes the
                            // filtered settings. Otherwise Data becomes false only when a stored
                            // IpAddress exists and differs from this machine's value. In every
                            // other case Data stays as it came in.
                            if (!(text == userSettings.UserName))
                            {
                                // The value from CommunicationServices.GetMacAddress is compared
                                // as a string against the IpAddress column.
                                string macAddress = CommunicationServices.GetMacAddress();
                                if (userSettings.IpAddress != null && macAddress != userSettings.IpAddress)
                                {
                                    response.Data = JsonConvert.SerializeObject(false);
                                }
                            }
                            else
                            {
                                response.Data = JsonConvert.SerializeObject(list2);
                            }

                            // A break inside try still runs finally first, so both exit paths send
                            // the reply before leaving the switch.
                            break;
                        }
                        catch (Exception ex6)
                        {
                            // Logs the error; the finally block still sends whatever Data holds.
                            LogError(ex6);
                            break;
                        }
                        finally
                        {
                            // Same seven-field copy as the other copying branches.
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse
                            {
                                Request = response.Request,
                                Object = response.Object,
                                Identifier = response.Identifier,
                                IP = response.IP,
                                PARAMs = response.PARAMs,
                                Data = response.Data,
                                Hash = response.Hash
                            }), "Response_" + request.Request);
                            response = null;
                        }
                    }
                case "Test":
                    // Runs an empty delegate on the thread pool and waits another 10 ms; no reply
                    // is sent.
                    await Task.Run(delegate
                    {
                    });
                    await Task.Delay(10);
                    break;
            }
        }

        /// <summary>
        /// Reads the whole Settings table into memory. ToList runs before the using block disposes
        /// the context, so the caller gets a finished list. An exception inside Task.Run comes back
        /// through await to the catch, which logs it and returns an empty list.
        /// </summary>
        internal async Task<List<Setting>> GetAllSettings(DateTime dateTime)
        {
            try
            {
                return await Task.Run(delegate
                {
                    // The database path is the working directory plus "/PrinoVex.db", so which
                    // file opens depends on the process's current directory, not on where the
                    // executable lives.
                    using (DataBaseContext dataBaseContext = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db"))
                    {
                        return dataBaseContext.Settings.ToList();
                    }
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<Setting>();
            }
        }

        /// <summary>
        /// Returns the user-setting rows that RepositoryUserSetting.GetSettingsForUser finds for
        /// the login and date. Returns an empty list if anything throws.
        /// </summary>
        internal async Task<List<UserSettings>> GetUserSettings(string login, DateTime dateTime)
        {
            try
            {
                // The using declaration keeps the context open until the awaited repository call
                // inside this async lambda has finished.
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    RepositoryUserSetting repository = new RepositoryUserSetting(context);
                    return await repository.GetSettingsForUser(login, dateTime);
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<UserSettings>();
            }
        }

        /// <summary>
        /// Unlike the other helpers this one does not use Task.Run. One context is shared by both
        /// repositories and stays open until the try block is left, which is after every task below
        /// has been awaited.
        /// </summary>
        internal async Task<List<MemberChangedDateResponse>> GetAllMemberChangedDates(string memberId, bool includeAll)
        {
            AmmunitionRepository rep3;
            List<ShooterDataModel> list;
            WeaponsHandoutHistoryRepository rep4;
            try
            {
                using DataBaseContext context2 = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                // rep3 and rep4 share context2, so their queries must not overlap on it.
                rep3 = new AmmunitionRepository(context2);
                rep4 = new WeaponsHandoutHistoryRepository(context2);
                // Passes today's date at midnight, null as the third argument, and the caller's
                // includeAll flag.
                list = await rep3.GetAllShootersByChangedAndSalesDate(memberId, DateTime.Now.Date, null, includeAll);

                // Select with an async lambda is lazy: no lambda runs until the sequence is
                // enumerated. Each lambda calls GetInstallationCount twice, with 0 for
                // InstallationCount and 1 for RentalCount. SalesChangedDateBool is true only when
                // the sales date is today; yesterday or tomorrow gives false.
                // WalletSaldoChangedDateBool is true only within the last minute: 30 seconds ago
                // gives true, 90 seconds ago gives false. DateTime.Now is read again for each
                // member, so the one-minute window moves slightly during the loop.
                IEnumerable<Task<MemberChangedDateResponse>> list2 = list.Select(async (ShooterDataModel x) => new MemberChangedDateResponse
                {
                    MemberId = x.ACTIEF_LID_ID,
                    MemberChangedDate = x.ChangedDate.Date,
                    SalesChangedDate = x.SalesChangedDate.Date,
                    WalletSaldoChangedDate = x.WalletSaldoChangedDate,
                    InstallationCount = await rep4.GetInstallationCount(x.ACTIEF_LID_ID, 0),
                    RentalCount = await rep4.GetInstallationCount(x.ACTIEF_LID_ID, 1),
                    MemberCategories = x.MemberCategories,
                    UserRole = x.UserRole,
                    UserTag = x.UserTag,
                    SytarexCardType = x.SytarexCardType,
                    Targets = x.Targets,
                    WeaponsHandoutHistory = x.WeaponsHandoutHistory,
                    Weapons = x.Weapons,
                    WeaponCategory = x.WeaponCategory,
                    WeaponTypes = x.WeaponTypes,
                    ChangedDate = x.ChangedDate.Date,
                    SalesChangedDateBool = x.SalesChangedDate.Date > DateTime.Now.AddDays(-1.0).Date && x.SalesChangedDate.Date <= DateTime.Now.Date,
                    WalletSaldoChangedDateBool = x.WalletSaldoChangedDate > DateTime.Now.AddMinutes(-1.0) && x.WalletSaldoChangedDate < DateTime.Now
                });
                if (list2 != null)
                {
                    List<MemberChangedDateResponse> result = new List<MemberChangedDateResponse>();
                    // Each lambda starts only when the foreach reaches it and is awaited before
                    // the next one starts. That keeps the two count queries per member from
                    // overlapping on the shared context; calling ToList on list2 first would start
                    // every lambda at once.
                    foreach (Task<MemberChangedDateResponse> item in list2)
                    {
                        result.Add(await item);
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
                return new List<MemberChangedDateResponse>();
            }

            return new List<MemberChangedDateResponse>();
        }

        /// <summary>
        /// Adds attendance, attendance history, caliber and ammunition to the member fields, but
        /// leaves out the install and rental counts.
        /// </summary>
        internal async Task<List<MemberChangedDateResponse>> GetAllMemberAttChangedDates(string memberId, DateTime changedDate)
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    // Passes the full current time (not just the date) as the second argument and
                    // changedDate as the third.
                    List<ShooterDataModel> source = await new AmmunitionRepository(context).GetAllShootersByChangedAndSalesDate(memberId, DateTime.Now, changedDate);
                    // ToList runs inside the lambda, so the mapped list is complete before the
                    // context is disposed.
                    return source.Select((ShooterDataModel x) => new MemberChangedDateResponse
                    {
                        MemberId = x.ACTIEF_LID_ID,
                        ChangedDate = x.ChangedDate.Date,
                        SalesChangedDate = x.SalesChangedDate.Date,
                        WalletSaldoChangedDate = x.WalletSaldoChangedDate,
                        MemberCategories = x.MemberCategories,
                        UserRole = x.UserRole,
                        UserTag = x.UserTag,
                        SytarexCardType = x.SytarexCardType,
                        Targets = x.Targets,
                        WeaponsHandoutHistory = x.WeaponsHandoutHistory,
                        Weapons = x.Weapons,
                        WeaponCategory = x.WeaponCategory,
                        WeaponTypes = x.WeaponTypes,
                        Attendance = x.Attendances,
                        AttendanceHistory = x.AttendanceHistory,
                        Caliber = x.Caliber,
                        Ammunition = x.Ammunition
                    }).ToList();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<MemberChangedDateResponse>();
            }
        }

        /// <summary>
        /// Returns the member records that GetAllShootersById finds for memberId; HandleRequest
        /// then adds card data to each one.
        /// </summary>
        internal async Task<List<ShooterDataModel>> GetMemberDatas(string memberId)
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new AmmunitionRepository(context).GetAllShootersById(memberId);
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<ShooterDataModel>();
            }
        }

        /// <summary>
        /// Passes today's date at midnight together with changedDate; the connect-free finance
        /// branch supplies today's date as changedDate too.
        /// </summary>
        internal async Task<List<WalletTransactionHistory>> GetAllWalletTransactionHistoryChanged(string memberId, DateTime changedDate)
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new AmmunitionRepository(context).GetAllWalletTransactionHistory(memberId, DateTime.Now.Date, changedDate);
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<WalletTransactionHistory>();
            }
        }

        /// <summary>
        /// Returns sales history for memberId filtered by changedDate, or an empty list on error.
        /// </summary>
        internal async Task<List<SalesDataHistory>> GetAllSalesDataChangedDates(string memberId, DateTime changedDate)
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new AmmunitionRepository(context).GetAllSalesData(memberId, changedDate);
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<SalesDataHistory>();
            }
        }

        /// <summary>
        /// Each helper from here down follows the same pattern: a fresh context on the thread pool,
        /// one repository call, and on error a logged exception plus an empty list. The callers
        /// here cannot tell "no rows" from "query failed".
        /// </summary>
        internal async Task<List<AttendanceHistory>> GetAllAttendanceHistoryData(string memberId)
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new AmmunitionRepository(context).GetAllAttandances(memberId);
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<AttendanceHistory>();
            }
        }

        /// <summary>
        /// Reads through CaliberRepository rather than AmmunitionRepository.
        /// </summary>
        internal async Task<List<Caliber>> GetAllCalibers()
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new CaliberRepository(context).GetAllProductsAsync();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<Caliber>();
            }
        }

        internal async Task<List<AmmunitionCategories>> GetAllAmmunitionCategories()
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new AmmunitionRepository(context).GetAllAmmunitionCategories();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<AmmunitionCategories>();
            }
        }

        internal async Task<List<Ammunition>> GetAllAmmunitions()
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new AmmunitionRepository(context).GetAllAmmunitions();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<Ammunition>();
            }
        }

        /// <summary>
        /// Uses CaliberRepository again, this time for the type list.
        /// </summary>
        internal async Task<List<CaliberTypes>> GetAllCaliberTypes()
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new CaliberRepository(context).GetAllProductTypesAsync();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<CaliberTypes>();
            }
        }

        internal async Task<List<AttendanceStatusType>> GetAllAttendanceStatusTypes()
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new AmmunitionRepository(context).GetAllAttendanceStatusTypes();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<AttendanceStatusType>();
            }
        }

        internal async Task<List<MemberCategories>> GetAllMemberCategories()
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new AmmunitionRepository(context).GetAllMemberCategories();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<MemberCategories>();
            }
        }

        /// <summary>
        /// Reads all targets through TargetRepository.
        /// </summary>
        internal async Task<List<Target>> GetAllTargets()
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new TargetRepository(context).GetAllTargetsAsync();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<Target>();
            }
        }

        /// <summary>
        /// RoleRepository also backs the two user-tag helpers further down.
        /// </summary>
        internal async Task<List<UserRoles>> GetAllUserRoles()
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new RoleRepository(context).GetAllUserRolesAsync();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<UserRoles>();
            }
        }

        /// <summary>
        /// WeaponRepository backs this helper and the weapon-types and weapons helpers below.
        /// </summary>
        internal async Task<List<WeaponCategory>> GetAllWeaponCategories()
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new WeaponRepository(context).GetWeaponsCategories();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<WeaponCategory>();
            }
        }

        /// <summary>
        /// Returns every result row, not filtered to any card; the per-card lookup is at the end of
        /// the file.
        /// </summary>
        internal async Task<List<SytarexResults>> GetAllSytarexResults()
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new SytarexRepository(context).GetAllSytarexResultsAsync();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<SytarexResults>();
            }
        }

        internal async Task<List<WeaponTypes>> GetAllWeaponTypes()
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new WeaponRepository(context).GetWeaponsTypes();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<WeaponTypes>();
            }
        }

        internal async Task<List<UserTagTypes>> GetAllUserTagTypes()
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new RoleRepository(context).GetAllUserTagTypesAsync();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<UserTagTypes>();
            }
        }

        internal async Task<List<UserTags>> GetAllUserTags()
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new RoleRepository(context).GetAllUserTagsAsync();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<UserTags>();
            }
        }

        internal async Task<List<Weapons>> GetAllWeapons()
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new WeaponRepository(context).GetWeapons();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<Weapons>();
            }
        }

        /// <summary>
        /// Reads canteen items through SalesRepository.
        /// </summary>
        internal async Task<List<CanteenItems>> GetAllCanteenItems()
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new SalesRepository(context).GetAllCanteenItemsAsync();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<CanteenItems>();
            }
        }

        /// <summary>
        /// Reads all introducee records through IntroduceeRepository.
        /// </summary>
        internal async Task<List<IntroduceeRegister>> GetAllIntroduceeRegister()
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new IntroduceeRepository(context).GetAllIntroduceesAsync();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<IntroduceeRegister>();
            }
        }

        /// <summary>
        /// Uses WeaponHandoutRepository, which is a different class from the
        /// WeaponsHandoutHistoryRepository used for the counts above.
        /// </summary>
        internal async Task<List<WeaponsHandoutHistory>> GetAllWeaponsHandoutHistory()
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new WeaponHandoutRepository(context).GetWeaponsHandoutHistoryAsync();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<WeaponsHandoutHistory>();
            }
        }

        /// <summary>
        /// Returns the card type list through SytarexRepository.
        /// </summary>
        internal async Task<List<SytarexTypes>> GetAllSytarexTypes()
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new SytarexRepository(context).GetSytarexCardTypes();
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<SytarexTypes>();
            }
        }

        /// <summary>
        /// Returns all cards found for memberId; HandleRequest keeps only the first one.
        /// </summary>
        internal async Task<List<SytarexCards>> GetSytarexCardsByMemberId(string memberId)
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new SytarexRepository(context).GetSytarexCardsByIdAsync(memberId);
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<SytarexCards>();
            }
        }

        /// <summary>
        /// The argument is the card's Iccid; an empty list comes back both when nothing matches and
        /// on error.
        /// </summary>
        internal async Task<List<SytarexResults>> GetSytarexResultsBySytarexCardsId(string sytarexCardsId)
        {
            try
            {
                return await Task.Run(async delegate
                {
                    using DataBaseContext context = new DataBaseContext(Directory.GetCurrentDirectory() + "/PrinoVex.db");
                    return await new SytarexRepository(context).GetSytarexResultsByIdAsync(sytarexCardsId);
                });
            }
            catch (Exception exception)
            {
                LogError(exception);
                return new List<SytarexResults>();
            }
        }
    }
}
