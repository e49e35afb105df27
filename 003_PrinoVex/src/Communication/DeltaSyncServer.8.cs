/*
 * Answers a client's delta-sync connect request by streaming the latest sync snapshot back as a
 * long, fixed sequence of JSON messages, all sent under the same "Response_" tag built from the
 * request name. The request payload is decoded first, but a failure there is swallowed and the
 * data is still sent. Most collections go out as a one-element list of
 * ClientServerRequestResponseData, member status history is split into batches of up to 1000
 * entries, and wallet history goes out as a bare ClientServerRequestResponse. After the last
 * message the history logger is started; any exception is logged and ends the sequence.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Makaretu.Dns;
using Microsoft.Win32;
using Newtonsoft.Json;
using Plugin.Maui.Audio;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// Runs as one pass with no return value: every outgoing message goes through Send in a
        /// fixed order, and each carries a TotalRecordCount computed once up front. No message
        /// names the collection it holds, so a receiver can only tell them apart by position;
        /// adding, removing or reordering a send shifts every later one.
        /// </summary>
        public async Task RequestDeltaSyncClientConnect(ClientServerRequest request)
        {
            try
            {
                // A "T" between date and time is rewritten as a space, matching the "yyyy-MM-dd
                // HH:mm:ss" layout used for CCID_EndDT below. A null start becomes an empty
                // string, so the value echoed into the response is never null.
                request.CCID_StartDT = request.CCID_StartDT == null ? "" : request.CCID_StartDT.Replace("T", " ");
                RequestDeltaSyncClientConnect dataModel = new RequestDeltaSyncClientConnect();
                string temp = "";
                string clientname = "";
                string clientVersion = "";
                string clientDatabaseVersion = "";
                string hostname = _settingsUser.Raspberry_Name ?? "";
                string devices = "";
                // Client details are parsed in their own try block, so a malformed, empty or
                // non-JSON payload only leaves these locals at their defaults. The catch is empty,
                // nothing is logged, and the sync data below is still sent.
                try
                {
                    // The "<EOF>" marker is removed wherever it appears before the text is handed
                    // to ClientServerRequest.Decompress.
                    temp = request.Data.Replace("<EOF>", "");
                    temp = ClientServerRequest.Decompress(temp);

                    // If deserialization yields null, for example when the JSON text is "null",
                    // reading HostName throws and lands in the same empty catch.
                    dataModel = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(temp);


                    clientname = dataModel.HostName;
                    clientVersion = dataModel.ClientVersion;
                    clientDatabaseVersion = dataModel.ClientDatabaseVer;
                    // TestIfClientHostNameNull receives the parsed model after the three fields
                    // are read; any exception from it is also absorbed by the surrounding catch.
                    TestIfClientHostNameNull(dataModel);
                    devices = dataModel.HostName;
                }
                catch (Exception ex)
                {

                }

                // The snapshot is fetched for the account id held by IAccountManager, while the
                // settings sent near the end use _settingsUser.AccountId; both services are
                // resolved through DependencyService at call time. Nothing is sent until this
                // fetch completes.
                var quickObjectsToSend = await DependencyService.Get<ISettingsManager>()
                                                                         .Api.GetLatestSyncInformation(DependencyService.Get<IAccountManager>().Api.AccountId);
                // MemberChanged is used only to size the transfer; the data actually serialized
                // below is read from the matching lists directly on quickObjectsToSend. A null
                // MemberChanged or a null list in it throws here, ending the request through the
                // outer catch before any message is sent.
                MemberChanged memberChanged = quickObjectsToSend.MemberChanged;

                // returnValue holds the request name, protocol version and start/end window. Its
                // TotalRecordsCount is copied into every block, and the object itself is sent only
                // once, as the wallet-history message.
                Models.ClientServerRequestResponse returnValue = new Models.ClientServerRequestResponse();
                returnValue.Request = request.Request;
                returnValue.Version = ClientServerRequest.Version;
                returnValue.CCID_StartDT = request.CCID_StartDT;
                // The end of the window is the server's local time when the response is built,
                // formatted with a space rather than a "T".
                returnValue.CCID_EndDT = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // TotalRecordsCount sums eight MemberChanged list counts, and the user-settings
                // count is added after that fetch. For example, 40 shooters, 10 member-date
                // entries, 25 attendances, zero in the other five lists and 3 user settings give
                // 78. Lists such as SalesDataHistory, Targets or Weapons are not counted.
                returnValue.TotalRecordsCount = memberChanged.ShooterDataModel.Count;
                returnValue.TotalRecordsCount += memberChanged.MemberChangedDateResponse.Count;
                returnValue.TotalRecordsCount += memberChanged.Attendance.Count;
                returnValue.TotalRecordsCount += memberChanged.Caliber.Count;
                returnValue.TotalRecordsCount += memberChanged.CaliberTypes.Count;
                returnValue.TotalRecordsCount += memberChanged.AmmunitionCategories.Count;
                returnValue.TotalRecordsCount += memberChanged.Ammunition.Count;
                returnValue.TotalRecordsCount += memberChanged.WalletTransactionHistory.Count;

                // User settings are fetched before any message goes out because their count must
                // be in TotalRecordsCount, which the very first block already carries.
                List<UserSettings> SettingsUserListToSend = await Services.WebApiService.GetUserSettingsForDeltaSync();

                returnValue.TotalRecordsCount += SettingsUserListToSend.Count;

                // Shooters form the first message. Each one-element list like this has
                // IndexFileNumber 1 and leaves TotalFilePacketNumber at its default.
                List<ClientServerRequestResponseData> fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.ShooterDataModel)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                // The empty list matters for the status-log loop below, which derives numbering
                // from fileBlocks.Count.
                fileBlocks = new List<ClientServerRequestResponseData>();

                // Member status history is flattened into one MembersChangedStatusLog per history
                // entry and held in a buffer that is flushed every 1000 entries.
                var tempMembersChangedStatusLog = new List<MembersChangedStatusLog>();
                foreach (var item in quickObjectsToSend.MemberChangedDateResponse)
                {
                    // Items arriving without a shooter are filled from the local database by Id.
                    // If the lookup returns null, the item stays without a shooter and all of its
                    // history is skipped by the next check.
                    if (item.ShooterDataModel == null)
                    {
                        var shooter = await _databaseService.GetShooter(item.Id);
                        if (shooter != null)
                        {
                            item.ShooterDataModel = shooter;
                        }
                    }
                    // Items with no history list contribute nothing, even when a shooter is
                    // present.
                    if (item.ShooterDataModel != null && item.HistoryLog != null)
                    {
                        foreach (var log in item.HistoryLog)
                        {
                            // fileBlocks is empty whenever an entry is built here, because it is
                            // cleared after each flush. So FileNumber is 1 for every entry, and
                            // BatchID is "1_" plus the entry's position in the current buffer,
                            // running "1_1" to "1_1000" and restarting after each flush.
                            tempMembersChangedStatusLog.Add(new Database.Models.MembersChangedStatusLog
                            {
                                BatchID = fileBlocks.Count + 1 + "_" + (tempMembersChangedStatusLog.Count + 1),
                                FileNumber = fileBlocks.Count + 1,
                                ShooterDataModel = item.ShooterDataModel,
                                MemberStatus = log.MemberStatus,
                                ChangedToMemberStatus = log.ChangedStatusTo,
                                ChangedDate = log.ChangedDate
                            });
                            // The buffer is checked for equality after every add, so it never
                            // exceeds 1000. With 2500 entries it flushes at 1000 and 2000, leaving
                            // 500 for the closing block.
                            if (tempMembersChangedStatusLog.Count == 1000)
                            {
                                if (tempMembersChangedStatusLog.Count > 0)
                                {
                                    // The initializer is evaluated before Add, while fileBlocks is
                                    // still empty, so each full batch goes out with
                                    // IndexFileNumber 1 and TotalFilePacketNumber -1.
                                    fileBlocks.Add(new ClientServerRequestResponseData
                                    {
                                        TotalRecordCount = returnValue.TotalRecordsCount,
                                        IndexFileNumber = fileBlocks.Count + 1,
                                        TotalFilePacketNumber = -1,
                                        Data = JsonConvert.SerializeObject(tempMembersChangedStatusLog)
                                    });
                                    // After the send, both lists are replaced with new empty ones,
                                    // so the next batch's numbering starts from 1 again.
                                    Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                                    fileBlocks = null;
                                    tempMembersChangedStatusLog = null;
                                    fileBlocks = new List<ClientServerRequestResponseData>();
                                    tempMembersChangedStatusLog = new List<MembersChangedStatusLog>();

                                }
                            }
                        }
                    }
                }
                // Whatever remains is sent as the closing block with TotalFilePacketNumber 1;
                // fileBlocks.Count is still 0 when the initializer runs, because Add happens
                // afterwards.
                if (tempMembersChangedStatusLog.Count > 0)
                {
                    fileBlocks.Add(new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = fileBlocks.Count + 1,
                        TotalFilePacketNumber = fileBlocks.Count + 1,
                        Data = JsonConvert.SerializeObject(tempMembersChangedStatusLog)
                    });
                    Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                    fileBlocks = null;
                }
                else
                {
                    // With nothing left over, because there were no entries or the total was an
                    // exact multiple of 1000, a closing block is still sent with an empty JSON
                    // array. The right-hand side reads the old, empty fileBlocks before
                    // reassignment, so TotalFilePacketNumber is 1. The status-log stream therefore
                    // ends in exactly one block marked 1, after zero or more marked -1; exactly
                    // 2000 entries send two full blocks and then an empty closing one.
                    fileBlocks = new List<ClientServerRequestResponseData>
                    {
                        new ClientServerRequestResponseData
                        {
                            TotalRecordCount = returnValue.TotalRecordsCount,
                            IndexFileNumber = 1,
                            TotalFilePacketNumber = fileBlocks.Count + 1,
                            Data = JsonConvert.SerializeObject(tempMembersChangedStatusLog)
                        }
                    };
                    Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                    fileBlocks = null;

                }

                // From here each collection is sent as its own one-element list: attendance,
                // calibers, caliber types, ammunition categories and ammunition, then wallet
                // history, then the rest down to user settings.
                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.Attendance)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.Caliber)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.CaliberTypes)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.AmmunitionCategories)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.Ammunition)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;

                // Only the number of wallet transactions is logged to the cloud, and the logging
                // is awaited before the wallet data is sent.
                await DependencyService.Get<ILoggerService>().LogInformationToCloud("Deltasync.FromServer.WalleTransactionHistory", $"{quickObjectsToSend.WalletTransactionHistory.Count} sent");

                // Wallet history breaks the block pattern: it travels in returnValue.Data and the
                // whole ClientServerRequestResponse is serialized. This message therefore has the
                // request name, version and start/end window at its top level instead of a list of
                // blocks.
                returnValue.Data = JsonConvert.SerializeObject(quickObjectsToSend.WalletTransactionHistory);
                Send(JsonConvert.SerializeObject(returnValue), $"Response_{request.Request}");

                // The one-element block format resumes here for sales, attendance history and the
                // remaining collections.
                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.SalesDataHistory)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.AttendanceHistory)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.AttendancesNew)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.AttendanceStatusTypes)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.MemberCategories)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.Targets)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.UserRoles)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.WeaponCategories)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;


                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.SytarexResults)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.WeaponTypes)
                    }
                };
                // From WeaponTypes through UserTags fileBlocks is not set to null after Send. Each
                // following assignment replaces it anyway, so the messages sent are the same.
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.UserTagTypes)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.UserTags)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.Weapons)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.CanteenItems)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.IntroduceeRegister)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.WeaponsHandoutHistory)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.SytarexTypes)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;

                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(quickObjectsToSend.SytarexCards)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                fileBlocks = null;
                // Settings are fetched only after all the preceding collections have been sent. A
                // failure here ends the request after those messages are already out, and no
                // user-settings message follows.
                var settings = await DependencyService.Get<ISettingsManager>()
                                                        .Api.GetSettings(_settingsUser.AccountId);
                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(settings)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");

                fileBlocks = null;

                // The user settings fetched at the start form the last data message; their count
                // is already included in TotalRecordsCount.
                fileBlocks = new List<ClientServerRequestResponseData>
                {
                    new ClientServerRequestResponseData
                    {
                        TotalRecordCount = returnValue.TotalRecordsCount,
                        IndexFileNumber = 1,
                        Data = JsonConvert.SerializeObject(SettingsUserListToSend)
                    }
                };
                Send(JsonConvert.SerializeObject(fileBlocks), $"Response_{request.Request}");
                

                // The history logger is started only after every message has been passed to Send.
                // If any step above throws, control jumps to the catch and this call is skipped.
                DependencyService.Get<IHistoryLogger>().Start();
                returnValue = null;
            }
            catch (Exception ex)
            {
                // Errors are logged under LoggerType.DeltaSync with the exception attached. No
                // message marks the failure to the client, which receives only whatever was sent
                // before the throw.
                await DependencyService.Get<ILoggerService>().LogError(LoggerType.DeltaSync, "Failed to send", ex);
            }
        }
    }
}
