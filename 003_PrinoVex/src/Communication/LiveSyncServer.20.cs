/*
 * Handles one incoming sync message: it turns the JSON text into a ClientServerRequest, drops it
 * unless CheckHash passes, then dispatches on the request type to database reads, writes, PDF
 * exports or live-sync routines on App.Engine. Request/response cases reply through Send with a
 * ClientServerRequestResponse whose RequestID echoes the incoming Request value, and whose second
 * argument is "Response_" plus that same value. The client can pair replies with requests this
 * way. The live-sync trigger cases send no reply from here. Any exception inside the dispatch is
 * logged to debug output, and no reply goes back.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Rest;
using PrinoVex.Services;
using Microsoft.Maui.Controls;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using static PrinoVex.Communication.Models.ClientServerResponse;

namespace PrinoVex.Communication
{
internal partial class LiveSyncServer
{
    /// <summary>
    /// Because this is async void, callers cannot await it or observe its exceptions. Everything up
    /// to the first await runs on the caller's thread, and every failure has to be handled by the
    /// catch block below.
    /// </summary>
    private async void MessageReceived(string message)
    {
        // Declared outside the try so it is visible in every case. It stays null when
        // deserialization fails or the message is empty.
        ClientServerRequest request = null;

        // A null or empty message is only logged. No reply is sent, because there is no request id
        // to answer to.
        if (string.IsNullOrEmpty(message))
        {
            System.Diagnostics.Debug.WriteLine($"LiveSync: No message received from server! Exitting...");
            return;
        }
        else
        {
            try
            {
                // Malformed JSON throws here and lands in the catch block. JSON that reads as the
                // literal null gives a null request, which the next check rejects.
                request = JsonConvert.DeserializeObject<ClientServerRequest>(message);

                // Requests that fail the hash check are dropped silently. The sender gets no
                // "Failed" reply and will simply see no response.
                if (request == null || !request.CheckHash())
                {
                    Console.WriteLine("Hashes do not match!");
                    return;
                }

                // The numeric Type is cast to the enum. A value with no matching case, including
                // an undefined number, falls through to the default "Failed" reply.
                switch ((RequestType)request.Type)
                {
                    case RequestType.UnitTest:
                        {
                            Unittest test = JsonConvert.DeserializeObject<Unittest>(request.Data);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Send Unittest"
                            }), $"Response_{request.Request}");
                            break;
                        }
                    case RequestType.SyncShootersMathing:
                        {
                            ShooterDataModel query = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data);

                            // Despite its name, count holds the list of shooters. The reply text
                            // uses the MemberId of its first entry, so an empty list throws and
                            // the sender gets no reply.
                            var count = await App.Engine.SqlExecutor.GetShootersDataAsync();

                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Send shooter " + count[0].MemberId
                            }), $"Response_{request.Request}");
                            break;
                        }
                    case RequestType.GetAttendance:
                        {
                            // Attendance is looked up for the moment exactly one day before now in
                            // UTC. For example, a request handled at 00:30 UTC asks for 00:30 UTC
                            // of the previous day. The Parser then formats that moment into the
                            // string form the SQL query expects.
                            DateTime target = DateTime.UtcNow.AddDays(-1);
                            string parsed = App.Engine.Parser.ParseDateTime(target);

                            var attendance = await App.Engine.SqlExecutor.GetAttendanceListAsync(parsed);

                            // The attendance list is serialized on its own and placed as a string
                            // inside Data, so the outer response carries JSON nested within JSON.
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = JsonConvert.SerializeObject(attendance)
                            }), $"Response_{request.Request}");
                            break;
                        }
                    case RequestType.IsAttendanceRegistered:
                        {
                            // Here request.Data is passed as-is as the serial number, not
                            // deserialized. It is checked against the same one-day-back UTC moment
                            // used by GetAttendance.
                            bool isRegistered = await App.Engine.SqlExecutor.IsShooterRegisteredBySerialNumberAndDateAsync(request.Data, DateTime.UtcNow.AddDays(-1));

                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = isRegistered.ToString()
                            }), $"Response_{request.Request}");
                            break;
                        }
                    case RequestType.RegisterAttendance:
                        {
                            // A JSON body of null makes attendance null, and the next line then
                            // throws. The catch block handles that and no reply is sent.
                            Attendance? attendance = JsonConvert.DeserializeObject<Attendance>(request.Data);
                            // MemberSerialNumber must be a GUID string. Anything else makes
                            // Guid.Parse throw a FormatException, which is caught below, and no
                            // response is sent.
                            Guid id = Guid.Parse(attendance.MemberSerialNumber);
                            ShooterDataModel query = new ShooterDataModel()
                            {
                                Id = id
                            };

                            // Only the Id is filled in on the query object, so the lookup is by
                            // GUID alone.
                            var count = await App.Engine.SqlExecutor.GetShooterDataAsync(query);

                            // When the lookup returns null, only an AttendanceHistory row is
                            // written. The reply then reports whether that one insert succeeded.
                            if (count == null)
                            {
                                bool success = await App.Engine.SqlExecutor.AddAttendanceAsync(new AttendanceHistory()
                                {
                                    MemberSerialNumber = attendance.MemberSerialNumber,
                                    MemberId = attendance.MemberId,
                                    Timestamp = attendance.Timestamp
                                });

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = request.Request,
                                    Data = success.ToString()
                                }), $"Response_{request.Request}");
                                break;
                            }

                            // When a shooter record is found, the attendance row and a matching
                            // history row are both written. The reply is the fixed string "true",
                            // whatever these two calls returned.
                            await App.Engine.SqlExecutor.AddAttendanceAsync(attendance);
                            await App.Engine.SqlExecutor.AddAttendanceAsync(new AttendanceHistory()
                            {
                                MemberSerialNumber = attendance.MemberSerialNumber,
                                MemberId = attendance.MemberId,
                                Timestamp = attendance.Timestamp
                            });

                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "true"
                            }), $"Response_{request.Request}");
                            break;
                        }
                    case RequestType.GetWeaponCategoriesData:
                        {
                            WeaponCategory? category = JsonConvert.DeserializeObject<WeaponCategory>(request.Data);

                            // The deserialized category is not passed to the query. The full
                            // weapon category list is returned.
                            var weaponCategories = await App.Engine.SqlExecutor.GetWeaponCategoryDataAsync();

                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = JsonConvert.SerializeObject(weaponCategories)
                            }), $"Response_{request.Request}");
                            break;
                        }
                    case RequestType.GetCaliberData:
                        {
                            Caliber? caliber = JsonConvert.DeserializeObject<Caliber>(request.Data);

                            // As with weapon categories, the full caliber list is returned,
                            // whatever request.Data contained.
                            var calibers = await App.Engine.SqlExecutor.GetCaliberDataAsync();

                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = JsonConvert.SerializeObject(calibers)
                            }), $"Response_{request.Request}");
                            break;
                        }
                    case RequestType.SaveWeapon:
                        {
                            SaveWeaponResponse? response = JsonConvert.DeserializeObject<SaveWeaponResponse>(request.Data);
                            // SaveWeaponUsage takes the weapon, its usage history and its usages
                            // from the deserialized payload. A null payload throws here and ends
                            // in the catch block.
                            var weaponResponse = App.Engine.SqlExecutor.SaveWeaponUsage(response.Weapon, response.UsageHistory, response.Usages);

                            // The reply is the ToString of whatever SaveWeaponUsage returned.
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = weaponResponse.ToString()
                            }), $"Response_{request.Request}");
                            break;
                        }
                    case RequestType.GetAmmunitionCategoriesData:
                        {
                            AmmunitionCategories? category = JsonConvert.DeserializeObject<AmmunitionCategories>(request.Data);

                            // The full ammunition category list is returned. The deserialized
                            // category does not filter it.
                            var ammunitionCategories = await App.Engine.SqlExecutor.GetAmmunitionCategoryDataAsync();

                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = JsonConvert.SerializeObject(ammunitionCategories)
                            }), $"Response_{request.Request}");
                            break;
                        }
                    case RequestType.SaveAmmunition:
                        {
                            Ammunition? response = JsonConvert.DeserializeObject<Ammunition>(request.Data);
                            // The result of SaveAmmunitionDataToTable is sent back through
                            // ToString.
                            var success = App.Engine.SqlExecutor.SaveAmmunitionDataToTable(response);

                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = success.ToString()
                            }), $"Response_{request.Request}");
                            break;
                        }
                    case RequestType.SaveTarget:
                        {
                            Target? target = JsonConvert.DeserializeObject<Target>(request.Data);
                            // SaveTargetsTable receives the deserialized target directly, and its
                            // result goes back as text.
                            var success = App.Engine.SqlExecutor.SaveTargetsTable(target);

                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = success.ToString()
                            }), $"Response_{request.Request}");
                            break;
                        }
                    case RequestType.AssignWallet:
                        {
                            Wallet? wallet = JsonConvert.DeserializeObject<Wallet>(request.Data);

                            // The deserialized wallet is handed to AssignWalletToMember, and the
                            // returned value is sent back as text.
                            var success = await App.Engine.SqlExecutor.AssignWalletToMember(wallet);

                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = success.ToString()
                            }), $"Response_{request.Request}");
                            break;
                        }
                    case RequestType.SaveNewBankTransaction:
                        {
                            WalletTransactionHistory? transaction = JsonConvert.DeserializeObject<WalletTransactionHistory>(request.Data);

                            // The transaction is stored through SaveNewBankTransaction, and its
                            // returned value goes back through ToString.
                            var success = await App.Engine.SqlExecutor.SaveNewBankTransaction(transaction);

                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = success.ToString()
                            }), $"Response_{request.Request}");
                            break;
                        }
                    case RequestType.SaveCanteenHistory:
                        {
                            SalesDataHistory? sale = JsonConvert.DeserializeObject<SalesDataHistory>(request.Data);

                            // The sale record is saved through SaveCanteenHistory, and the reply
                            // carries its result as a string.
                            var success = await App.Engine.SqlExecutor.SaveCanteenHistory(sale);

                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = success.ToString()
                            }), $"Response_{request.Request}");
                            break;
                        }
                    case RequestType.LiveSyncInitiate:
                        {
                            // This and the following live-sync cases send no response from this
                            // method. StartupLiveSync is called directly on the handler's thread.
                            StartupLiveSync();
                            break;
                        }
                    case RequestType.LiveSyncComboBoxesData:
                        {
                            // Each live-sync data routine runs on the thread pool and is awaited.
                            // Its exceptions therefore come back here and are logged by the catch
                            // block.
                            await Task.Run(SyncLivesyncComboBoxesData);
                            break;
                        }
                    case RequestType.LiveSyncUsersData:
                        {
                            await Task.Run(SyncLiveSyncUsersData);
                            break;
                        }
                    case RequestType.LiveSyncWeaponsData:
                        {
                            await Task.Run(SyncLiveSyncWeaponsData);
                            break;
                        }
                    case RequestType.LiveSyncAmmunitionData:
                        {
                            await Task.Run(SyncLiveSyncAmmunitionData);
                            break;
                        }
                    case RequestType.LiveSyncWalletsData:
                        {
                            await Task.Run(SyncLiveSyncWalletsData);
                            break;
                        }
                    case RequestType.LiveSyncTargetsData:
                        {
                            await Task.Run(SyncLiveSyncTargetsData);
                            break;
                        }
                    case RequestType.LiveSyncCanteenData:
                        {
                            await Task.Run(SyncLiveSyncCanteenData);
                            break;
                        }
                    case RequestType.LiveSyncSettingsData:
                        {
                            await Task.Run(SyncLiveSyncSettingsData);
                            break;
                        }
                    case RequestType.ExportDailyAttendanceListAsPdf:
                        {
                            SearchListHistory? history = JsonConvert.DeserializeObject<SearchListHistory>(request.Data);
                            // SelectedDate is used twice: as a formatted string for the query, and
                            // through DistinctDayOfTheWeek and ToDateText for the heading labels.
                            string parsed = App.Engine.Parser.ParseDateTime(history.SelectedDate);

                            // The same page width and height are used for both PDF exports. Width
                            // is also copied into the data object, so the two values must change
                            // together.
                            double width = 2067;
                            double height = 2925;

                            var attendance = await App.Engine.SqlExecutor.GetAttendanceHistoryListAsync(parsed);

                            PdfDataTableObject data = new PdfDataTableObject()
                            {
                                Rows = App.Engine.SqlExecutor.GetPdfDataTableRowsFromAttendanceList(attendance.ToArray(), false),
                                DayText = $"Presentielijst {history.SelectedDate.DistinctDayOfTheWeek()}",
                                DateText = $"Datum: {history.SelectedDate.ToDateText()}",
                                Width = width
                            };
                            // The PdfResult is serialized into Data whole, so the client receives
                            // it as nested JSON.
                            PdfResult result = await PortableDocument.CreateDailyAttendanceListAsync(data, width, height);

                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = JsonConvert.SerializeObject(result)
                            }), $"Response_{request.Request}");
                            break;
                        }
                    case RequestType.ExportAllTimeAttendanceListAsPdf:
                        {
                            // This payload is deserialized but not used after this point. The
                            // export always covers every stored attendance record.
                            SearchListHistory? history = JsonConvert.DeserializeObject<SearchListHistory>(request.Data);
                            double width = 2067;
                            double height = 2925;

                            var list = await App.Engine.SqlExecutor.GetAllTimeAttendanceHistoryListAsync();

                            // Rows are first built from the full history with the true flag.
                            // GetAllDatesBetween then receives both the raw list and these rows to
                            // produce the final table rows.
                            var rows = App.Engine.SqlExecutor.GetPdfDataTableRowsFromAttendanceList(list.ToArray(), true);
                            PdfDataTableObject data = new PdfDataTableObject()
                            {
                                Rows = App.Engine.Parser.GetAllDatesBetween(list, rows),
                                DayText = $"Alle tijden presentielijsten",
                                DateText = $"Datum: {DateTime.UtcNow.ToDateText()}",
                                Width = width
                            };
                            // The extra true argument marks this call apart from the single-day
                            // export, which calls the same method without it.
                            PdfResult result = await PortableDocument.CreateDailyAttendanceListAsync(data, width, height, true);

                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = JsonConvert.SerializeObject(result)
                            }), $"Response_{request.Request}");
                            break;
                        }
                    default:
                        {
                            // Unknown request types are the only path that still replies with a
                            // plain "Failed" string. Hash failures and exceptions reply with
                            // nothing.
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), $"Response_{request.Request}");
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The request goes unanswered, so a client
                // waiting on its response id has to rely on its own timeout.
                System.Diagnostics.Debug.WriteLine($"LiveSync: Failed to handle request: {ex.Message}");
            }
        }
    }
}
}
