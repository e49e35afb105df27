/*
 * Handles one incoming JSON request from a live-sync client connection and returns a log line plus
 * a flag telling the caller whether the client logged out. The raw string is deserialized to a
 * ClientServerRequest, and its session key and age are checked. It then takes one of two paths. A
 * fixed set of allowed control requests (key exchange, connect, ping, logout, status, SQL) is
 * handled directly. Any other request is a per-table sync step that reads, archives, deletes or
 * merges rows in batches of 200, selected by the request Id. Replies go back through the same
 * BrivevioClientServer object, and failures become an error reply or a reconnect signal.
 */
using System.Data;
using System.Net.Security;
using System.Security.Authentication;
using PrinoVex.Communication.Interfaces;
using PrinoVex.Communication.Models;
using PrinoVex.Communication.Models.DTO;
using PrinoVex.Common;
using PrinoVex.Database.Models;
using PrinoVex.Database.Models.DTO;
using PrinoVex.Services;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Communication
{
	internal partial class LiveSyncServer
	{
		/// <summary>
		/// Log is only text for logging, and Logout is true only for the "Logout" request. IO and
		/// authentication failures leave as ReConnectException; every other exception is answered
		/// to the client and reported in Log.
		/// </summary>
		public async Task<(string Log, bool Logout)> ReceivedMessage(BrivevioClientServer communication, string context, string req)
		{
			try
			{
				var wcr = JsonConvert.DeserializeObject<ClientServerRequest>(req);
				// The two key-exchange requests skip this check. Every other request must carry a
				// SessionKey exactly equal to context: a missing key is an error and a mismatch is
				// a Warning.
				if (wcr is 
				    { Request: not (nameof(IEncryptable.PrepareEncryption) or nameof(IEncryptable.FinalizeEncryption)) })
				{
					if (wcr.SessionKey == null)
					{
						throw new Exception("Invalid response, no session key received");
					}
					if (!context.Equals(wcr.SessionKey))
					{
						throw new Warning($"Encryption Key and Password do not match!");
					}
				}
				// Requests stamped more than 30 seconds before the local clock are rejected as a
				// Warning, e.g. a TimeStamp of 10:00:00 received at 10:00:31 fails; stamps in the
				// future pass.
				if (wcr.TimeStamp < DateTime.Now.AddSeconds(-30))
				{
					throw new Warning($"The request '{wcr.Request}' for table '{wcr.Table}' with id '{wcr.Id}' is to old!");
				}

				// AllowableRequests holds the control requests handled here. Anything not in it
				// falls through to the table-sync switch further down, while a listed name with no
				// case below reaches the default and throws.
				if (AllowableRequests.Contains(wcr.Request))
				{
					switch (wcr.Request)
					{
						case nameof(IEncryptable.PrepareEncryption):
							{
								// This reply is built with the password hash instead of the
								// password, and its Data is whatever SetHybridAndHmacContexts
								// returns for the client's data.
								communication.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPasswordHash) { RequestID = $"Response_{wcr.Request}", Data = communication.SetHybridAndHmacContexts(wcr.Data) }),
								$"Response_{wcr.Request}");
								return ($"Prepare encrypted hybred hybrid and hmac context. New session Key = '{communication.SessionKey}'", false);
							}
						case nameof(IEncryptable.FinalizeEncryption):
							{
								// The result of importing the client's context is discarded; the
								// reply always reports True and carries the session key
								// communication now holds.
								_ = communication.ImportedHybridContext(wcr.Data);
								communication.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{wcr.Request}", Data = bool.TrueString, SessionKey = communication.SessionKey }),
								$"Response_{wcr.Request}");

								return ($"Got encrypted hybred hybrid and hmac context. New session Key = '{communication.SessionKey}'", false);
							}
						case nameof(RequestLiveSyncClientConnect):
							{
								var data = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(wcr.Data);
								if (data is null)
								{
									throw new Exception("No data received 'RequestLiveSyncClientConnect'");
								}
								// Stores the connecting device on the shared engine-level
								// connection object, which the Ping and Logout log lines later
								// read.
								App.Engine.BrivevioClientServer.ClientDevice = data.DeviceId;
								// For App == 1, the DeviceId property row (only rows with
								// ModifiedAt 1 and Uploaded true) is overwritten with the client's
								// device id under the server-app lock. Its Version increments and
								// wraps from int.MaxValue back to 1 instead of overflowing.
								if (data.App == 1)
									lock (Sqlite3.LockServerApp)
										DbContext.Default.Set<GeneralProperty>()
											.Where(i => i.Key == GeneralPropertyKeys.DeviceId && i is { ModifiedAt: 1, Uploaded.Value: true }).Update(i => new() { Value = data.DeviceId, Version = i.Version == int.MaxValue ? 1 : i.Version + 1 });

								// Each task yields true or the MessageApp result; the results are
								// awaited but not inspected.
								List<Task<bool>> list = [];
								// With the AllTables list as defined, this condition always holds,
								// so UpdateQueue is emptied on its own task, running alongside the
								// per-table tasks.
								if (LiveSyncedTables.AllTables.Any(i => i.Name is "Wallet" or "IntroduceeRegister" or "SaveWeaponHandoutHistory" or "Attendance" or "SalesDataHistory"))
									list.Add(Task.Run(() => { DbContext.Default.Connection.DeleteAll<UpdateQueue>(); return true; }));

								// One task per AllTables entry, so names listed more than once
								// each get their own task and message.
								list.AddRange(LiveSyncedTables.AllTables.Select(i => Task.Run(() =>
								{
									switch (i.Name)
									{
										// ShooterDataModel only has its temporary values cleared
										// and PdfResult is skipped; neither is messaged to the
										// app.
										case "ShooterDataModel":
											ShooterDataModelService.ClearTempValues();
											return true;
										case "PdfResult":
											return true;
										}

										int messageId;
										// The tasks run concurrently, so the shared request Id is
										// incremented under a lock on list to give each table
										// message a distinct id. For example, an incoming Id of 5
										// yields 6, 7, 8 and so on, in whatever order the tasks
										// reach the lock.
										lock (list)
											messageId = ++wcr.Id;
										bool flag = this.MessageApp(communication, wcr.Request, i.Name, messageId, i.Type, context);
										return flag;
									})
								).ToList());

								// The live server is closed only after every table task has
								// finished.
								await Task.WhenAll(list);
								communication.CloseLiveServer();

								// A missing or unmatched user id yields null, so offline shooting
								// sessions are cleared only for an active admin or club cashier.
								var user = wcr.User == null ? null : DataAccess.GetTableItem<UserDataModel>(i => i.Id == wcr.User && i.IsActive == true);
								if (user?.IsAdmin == true || user?.IsClubCashier == true)
									DataAccess.ClearOfflineShootingSessions();

								return ($"Client {data.ClientDevice} online", false);
							}
						case "Ping":
							{
								communication.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{wcr.Request}", Data = bool.TrueString, SessionKey = communication.SessionKey }),
								$"Response_{wcr.Request}");
								return ($"Ping from {App.Engine.BrivevioClientServer.ClientDevice}", false);
							}
						case "Logout":
							{
								return ($"Client {App.Engine.BrivevioClientServer.ClientDevice} Logout", true);
							}
						case "_Status":
							{
								// Unlike the other cases, _Status reads Queries from the whole
								// request string rather than from wcr.Data.
								var data = JsonConvert.DeserializeObject<Queries>(req);
								if (data == null)
								{
									throw new Exception("No data received '_Status'");
								}
								// With both device id and table name set, the start id is the Id
								// of the first row this query returns, and First throws on an
								// empty queue, which the generic catch reports. Otherwise the
								// start id is 0 and every queue row is sent.
								int id = data is { Deviceid: not null, TableName: not null } ?
								App.Engine.Database.Connection.Query<UpdateQueue>($"SELECT * FROM UpdateQueue", data.Deviceid, data.TableName).First().Id : 0;

								communication.Send(JsonConvert.SerializeObject(App.Engine.Database.Connection.Query<UpdateQueue>($"SELECT * FROM UpdateQueue WHERE Id >= ?", id)), wcr.Request);

								return ($"Status send", false);
							}
						case nameof(Queries.Sql):
							{
								// The Queries payload comes from the full request when it contains
								// a quoted JsonConvertType, DataBase or path-like prefix followed
								// by ".Sql", and from wcr.Data otherwise; a null result throws.
								var data = JsonConvert.DeserializeObject<Queries>(containsKeyQueries(req, "Sql") ? req : wcr.Data) ?? throw new Exception($"No data received '{nameof(Queries.Sql)}'");
								// For DataBaseQueriesKeys the query is first run with
								// SendDatabaseFiles as a callback. It is then run again below to
								// produce the table text and count that are sent back.
								if (data is DataBaseQueriesKeys)
									DataAccess.GetDataTable(context, data.ToJSon(), communication.SendDatabaseFiles);

								var (DataTableAsString, Count) = DataAccess.GetDataTable(context, data.ToJSon());
								communication.Send(DataTableAsString, wcr.Request);

								static bool containsKeyQueries(string req, string key) => System.Text.RegularExpressions.Regex.IsMatch(req, $"\"(JsonConvertType|DataBase|[\\w\\\\\\/]+?)\\.{key}\\b", System.Text.RegularExpressions.RegexOptions.Compiled);
								return ($"Sql query, got '{Count}' result", false);
							}
						default:
							throw new Exception("Not implemented request");
					}
				}

				// The model Type is resolved by table name from DataModels; an unknown name yields
				// a default entry whose Type is null, which throws here.
				var table = App.Engine.BrivevioClientServer.DataModels.FirstOrDefault(i => i.Name == wcr.Table).Type;
				if (table is null)
				{
					throw new Exception("No data received");
				}

				switch (wcr.Request)
				{
					case nameof(IRequestItems.GetItems):
						{
							// Replies with the Id, TimeStamp and ModifiedAt of every row of the
							// table, packaged as IRequestItems.
							var messageGeItems = App.Engine.Database.GetGenericCommand<IRequestItems>($"SELECT Id, TimeStamp, ModifiedAt FROM {wcr.Table}", table);
							communication.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(context) { RequestID = $"Response_{wcr.Request}", Table = wcr.Table, Id = wcr.Id, Data = messageGeItems }),
							$"Response_{wcr.Request}");
							return ($"Table '{wcr.Table}' number of items to smal ", false);
						}
					case nameof(IRequestItems.RemoveItems):
						{
							var dataDeletedItem = JsonConvert.DeserializeObject<IRequestItems>(wcr.Data)?.ItemIds;
							// Batches hold 200 ids, batch n covering positions n*200 to n*200+199.
							// The request is rejected when the id array is missing or longer than
							// (Id + 1) * 200, e.g. Id 0 with 250 ids fails.
							if (dataDeletedItem == null || ((wcr.Id + 1) * 200) < dataDeletedItem.Length)
							{
								throw new Exception("No data received 'RemoveItems'");
							}
							// PrepareDelete archives and deletes this batch for the
							// history-tracked tables and returns the batch offset Id * 200.
							int skip = PrepareDelete(wcr, dataDeletedItem);

							// Only batch 0 has an offset below 200, so the ids are sent back only
							// for Id 0 with a non-empty array, and the call waits for the client's
							// confirmation.
							if (skip < 200 && skip < dataDeletedItem.Length)
							{
								var syncRemoveItems = new ClientServerRequestResponse(context) { RequestID = wcr.Request, Table = wcr.Table, Id = wcr.Id, Data = JsonConvert.SerializeObject(dataDeletedItem.Skip(skip).Take(200).ToArray()) };
								communication.MessageSendWithReceiveConformation(wcr.Table, wcr.Request, ref syncRemoveItems);
							}
							return ($"Table '{wcr.Table}' RemoveItems", false);
						}
					case nameof(IRequestItems.AddItems):
						{
							var asynAddItems = JsonConvert.DeserializeObject<IRequestItems>(wcr.Data)?.ItemIds;
							var delTable = App.Engine.BrivevioClientServer.DataModels.FirstOrDefault(i => i.Name == wcr.Table);
							if (delTable.Type is null)
							{
								throw new Exception($"Table '{wcr.Table}' not found");
							}

							// Rows not yet LiveSynced are selected by page (LIMIT 200 OFFSET
							// Id*200) when no ids were sent or they fit within (Id + 1) * 200.
							// Otherwise they are selected by this Id's 200-id slice, quoted
							// through SqlLiteral. For example, Id 1 with 500 ids selects positions
							// 200 to 399.
							var remoteData = new ClientServerRequestResponse(context)
							{
								RequestID = $"Response_{wcr.Request}",
								Table = wcr.Table,
								Id = wcr.Id,
								TimeStamp = wcr.TimeStamp,
								Data = App.Engine.Database.GetGenericCommand(delTable.Type,
									  $"SELECT * FROM \"{delTable.Name}\" WHERE LiveSynced is null { (asynAddItems == null || ((wcr.Id + 1) * 200) >= asynAddItems.Length ? $"LIMIT 200 OFFSET {wcr.Id * 200}" : "AND Id IN (" + String.Join(",", asynAddItems.Skip(wcr.Id * 200).Take(200).Select(SqlLiteral)) + ")")}"),
							};

							// A table missing from AllTables makes FindLast return null and the
							// Name access throw; a found entry's name equals wcr.Table.
							string tableWithDeviceColumn = LiveSyncedTables.AllTables.FindLast(i => i.Name == wcr.Table)!.Name;
							// The rows go to the client as an UpdatItems message, and the call
							// waits for its confirmation.
							communication.MessageSendWithReceiveConformation(wcr.Table, nameof(IRequestItems.UpdatItems), ref remoteData, tableName: tableWithDeviceColumn);
							return ($"Table '{wcr.Table}' AsynAddItems", false);
						}

					case nameof(IRequestItems.DelItems):
						{
							var dataDeletedItemId = JsonConvert.DeserializeObject<IRequestItems>(wcr.Data)?.ItemIds;
							if (dataDeletedItemId == null || ((wcr.Id + 1) * 200) < dataDeletedItemId.Length)
							{
								throw new Exception($"No data received '{nameof(IRequestItems.DelItems)}'");
							}
							// Receive compares these ids against the local table's ids; the third
							// argument is this batch's offset.
							this.Receive(wcr.Table!, dataDeletedItemId, (wcr.Id) * 200, table, communication);
							return ($"Table '{wcr.Table}' DelItems total = '{dataDeletedItemId.Length}', id = '{wcr.Id}'", false);
						}
					case nameof(IRequestItems.UpdatItems):
						{
							// UpdatItems and InsertItems follow the same path: the Data list is
							// handed to Receive, then BoolInfo's value is sent as the reply.
							var dataRemoteAddItems = JsonConvert.DeserializeObject<IRequestData>(wcr.Data)?.Data;
							if (dataRemoteAddItems == null)
							{
								throw new Exception("No data received");
							}

							var delTable = App.Engine.BrivevioClientServer.DataModels.FirstOrDefault(i => i.Name == wcr.Table);
							if (delTable.Type is null)
							{
								throw new Exception($"Table '{wcr.Table}' not found");
							}

							this.Receive(wcr.Table!, dataRemoteAddItems, (wcr.Id) * 200, table, communication);
							communication.Send(BoolInfo(wcr), $"Response_{wcr.Request}");

							return ($"Table '{delTable.Name}' UpdatItems", false);
						}

					case nameof(IRequestItems.InsertItems):
						{
							var dataRemoteAddItems = JsonConvert.DeserializeObject<IRequestData>(wcr.Data)?.Data;
							if (dataRemoteAddItems == null)
							{
								throw new Exception("No data received");
							}

							var delTable = App.Engine.BrivevioClientServer.DataModels.FirstOrDefault(i => i.Name == wcr.Table);
							if (delTable.Type is null)
							{
								throw new Exception($"Table '{wcr.Table}' not found");
							}

							this.Receive(wcr.Table!, dataRemoteAddItems, (wcr.Id) * 200, table, communication);
							communication.Send(BoolInfo(wcr), $"Response_{wcr.Request}");

							return ($"Table '{delTable.Name}' InsertItems", false);
						}
						
					// A bare IRequestItems request returns the ids of rows not yet LiveSynced,
					// built with 200 as the second IRequestItems argument.
					case nameof(IRequestItems):
						{
							communication.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(context) { RequestID = $"Response_{wcr.Request}", Table = wcr.Table, Id = wcr.Id, Data = JsonConvert.SerializeObject(new IRequestItems(App.Engine.Database.GetItems(table).Where(i => i.LiveSynced == null), 200)) }),
							$"Response_{wcr.Request}");
							return ($"Sync complete Table '{wcr.Table}'", false);
						}
					default:
						throw new Exception("Not implemented request");
				}
				// The reply is "True" only for tables whose lower-cased name is in
				// DbContext.OnlyPrimitiveProperties; otherwise it is null.
				string? BoolInfo(ClientServerRequest wcr) => DbContext.OnlyPrimitiveProperties.Contains(wcr.Table.ToLower()) ? "True" : null;
				// For the six named tables, copies this batch's rows into the table's history
				// table and removes them from the live table, all under Lock_SalesData so other
				// holders of that lock cannot interleave. Other tables are left untouched, and the
				// batch offset is returned either way.
				int PrepareDelete(ClientServerRequest wcr, string[] dataDeletedItem)
				{
					var main = App.Engine.BrivevioClientServer.DataModels.FirstOrDefault(i => i.Name == wcr.Table);
					if (main.Type is null)
					{
						throw new Exception($"Table '{wcr.Table}' not found");
					}

					int skip = wcr.Id * 200;

					switch (wcr.Table)
					{
						case "Attendance":
							{
								// The history table name is TableHistoryMarker, then "Items"
								// (DelItems minus its first three characters), an underscore and
								// the table, e.g. marker + "Items_Attendance".
								string tableName = $"{DbContext.TableHistoryMarker}{nameof(IRequestItems.DelItems)[3..]}_{wcr.Table}";
								// Quoted ids are joined with ", "; Aggregate throws on an empty
								// batch, and the outer catch reports that.
								string where = dataDeletedItem.Skip(skip).Take(200).Select(SqlLiteral).Aggregate((a, b) => $"{a}, {b}");
								lock (Sqlite3.Lock_SalesData)
								{
									// Order matters: existing history rows for these ids are first
									// marked Deployment = 1, then the current rows are copied in,
									// and only then deleted from the live table, so no row is
									// removed before its copy exists.
									_ = App.Engine.Database.GetGenericCommand($"UPDATE \"{tableName}\" SET Deployment = 1 WHERE Id IN (" + where + ")", any: true);
									_ = App.Engine.Database.GetGenericCommand(
										$"INSERT INTO \"{tableName}\"(`Id`, `TimeStamp`, `TimeZone`, `Deleted`, `ShooterDataModel`, `Brivevio_Database`, `ShouldPay`, `AttendanceStatusType`, `Distance`, `ModifiedAt`, `Deployment`) " +
										$"SELECT `Id`, `TimeStamp`, `TimeZone`, `Deleted`, `ShooterDataModel`, `Brivevio_Database`, `ShouldPay`, `AttendanceStatusType`, `Distance`, `ModifiedAt`, `Deployment` " +
										$"FROM Attendance WHERE Id IN (" + where + ")", any: true);
									_ = App.Engine.Database.GetGenericCommand($"DELETE FROM Attendance WHERE Id IN (" + where + ")", any: true);
								}
								break;
							}
						case "CanteenItems":
							{
								string tableName = $"{DbContext.TableHistoryMarker}{nameof(IRequestItems.DelItems)[3..]}_{wcr.Table}";

								string where = dataDeletedItem.Skip(skip).Take(200).Select(SqlLiteral).Aggregate((a, b) => $"{a}, {b}");
								lock (Sqlite3.Lock_SalesData)
								{
									_ = App.Engine.Database.GetGenericCommand($"UPDATE \"{tableName}\" SET Deployment = 1 WHERE Id IN (" + where + ")", any: true);
									_ = App.Engine.Database.GetGenericCommand(
										$"INSERT INTO \"{tableName}\"(`Id`, `TimeStamp`, `TimeZone`, `Deleted`, `LiveSynced`, `ShooterDataModel`, `Brivevio_Database`, `UserRoles`, `Name`, `VAT`, `Price`, `ModifiedAt`, `Deployment`) " +
										$"SELECT `Id`, `TimeStamp`, `TimeZone`, `Deleted`, `LiveSynced`, `ShooterDataModel`, `Brivevio_Database`, `UserRoles`, `Name`, `VAT`, `Price`, `ModifiedAt`, `Deployment` " +
										$"FROM CanteenItems WHERE Id IN (" + where + ")", any: true);
									_ = App.Engine.Database.GetGenericCommand($"DELETE FROM CanteenItems WHERE Id IN (" + where + ")", any: true);
								}
								break;
							}
						case "IntroduceeRegister":
							{
								string tableName = $"{DbContext.TableHistoryMarker}{nameof(IRequestItems.DelItems)[3..]}_{wcr.Table}";

								string where = dataDeletedItem.Skip(skip).Take(200).Select(SqlLiteral).Aggregate((a, b) => $"{a}, {b}");
								lock (Sqlite3.Lock_SalesData)
								{
									_ = App.Engine.Database.GetGenericCommand($"UPDATE \"{tableName}\" SET Deployment = 1 WHERE Id IN (" + where + ")", any: true);
									_ = App.Engine.Database.GetGenericCommand($"INSERT INTO \"{tableName}\"(`Id`, `TimeStamp`, `TimeZone`, `Deleted`, `ShooterDataModel`, `Brivevio_Database`, `Firstname`, `Infix`, `Surname`, `Birthdate`, `Gender`, `HousingNr`, `City`, `Email`, `HasPermission`, `Introducer`, `Sponsor`, `ModifiedAt`, `Deployment`) " +
										$"SELECT `Id`, `TimeStamp`, `TimeZone`, `Deleted`, `ShooterDataModel`, `Brivevio_Database`, `Firstname`, `Infix`, `Surname`, `Birthdate`, `Gender`, `HousingNr`, `City`, `Email`, `HasPermission`, `Introducer`, `Sponsor`, `ModifiedAt`, `Deployment` " +
										$"FROM IntroduceeRegister WHERE Id IN (" + where + ")", any: true);
									_ = App.Engine.Database.GetGenericCommand($"DELETE FROM IntroduceeRegister WHERE Id IN (" + where + ")", any: true);
								}

								break;
							}
						case "SalesDataHistory":
							{
								string tableName = $"{DbContext.TableHistoryMarker}{nameof(IRequestItems.DelItems)[3..]}_{wcr.Table}";

								string where = dataDeletedItem.Skip(skip).Take(200).Select(SqlLiteral).Aggregate((a, b) => $"{a}, {b}");
								lock (Sqlite3.Lock_SalesData)
								{
									_ = App.Engine.Database.GetGenericCommand($"UPDATE \"{tableName}\" SET Deployment = 1 WHERE Id IN (" + where + ")", any: true);
									_ = App.Engine.Database.GetGenericCommand(
										$"INSERT INTO \"{tableName}\"(`Id`, `TimeStamp`, `TimeZone`, `Deleted`, `CanteenItems`, `ShooterDataModel`, `Brivevio_Database`, `Ammunition`, `Caliber`, `Quantity`, `Price`, `ModifiedAt`, `Deployment`) " +
										$"SELECT `Id`, `TimeStamp`, `TimeZone`, `Deleted`, `CanteenItems`, `ShooterDataModel`, `Brivevio_Database`, `Ammunition`, `Caliber`, `Quantity`, `Price`, `ModifiedAt`, `Deployment` " +
										$"FROM SalesDataHistory WHERE Id IN (" + where + ")", any: true);
									_ = App.Engine.Database.GetGenericCommand($"DELETE FROM SalesDataHistory WHERE Id IN (" + where + ")", any: true);
								}
								break;
							}
						case "SaveWeaponHandoutHistory":
							{
								string tableName = $"{DbContext.TableHistoryMarker}{nameof(IRequestItems.DelItems)[3..]}_{wcr.Table}";

								string where = dataDeletedItem.Skip(skip).Take(200).Select(SqlLiteral).Aggregate((a, b) => $"{a}, {b}");
								lock (Sqlite3.Lock_SalesData)
								{
									_ = App.Engine.Database.GetGenericCommand($"UPDATE \"{tableName}\" SET Deployment = 1 WHERE Id IN (" + where + ")", any: true);
									_ = App.Engine.Database.GetGenericCommand($"INSERT INTO \"{tableName}\"(`Id`, `TimeStamp`, `TimeZone`, `Deleted`, `ShooterDataModel`, `Brivevio_Database`, `CanteenItems`, `ModifiedAt`, `Deployment`) " +
										$"SELECT `Id`, `TimeStamp`, `TimeZone`, `Deleted`, `ShooterDataModel`, `Brivevio_Database`, `CanteenItems`, `ModifiedAt`, `Deployment` " +
										$"FROM SaveWeaponHandoutHistory WHERE Id IN (" + where + ")", any: true);
									_ = App.Engine.Database.GetGenericCommand($"DELETE FROM SaveWeaponHandoutHistory WHERE Id IN (" + where + ")", any: true);
								}
								break;
							}
						case "WalletTransactionHistory":
							{
								string tableName = $"{DbContext.TableHistoryMarker}{nameof(IRequestItems.DelItems)[3..]}_{wcr.Table}";

								string where = dataDeletedItem.Skip(skip).Take(200).Select(SqlLiteral).Aggregate((a, b) => $"{a}, {b}");
								lock (Sqlite3.Lock_SalesData)
								{
									_ = App.Engine.Database.GetGenericCommand($"UPDATE \"{tableName}\" SET Deployment = 1 WHERE Id IN (" + where + ")", any: true);
									_ = App.Engine.Database.GetGenericCommand($"INSERT INTO \"{tableName}\"(`Id`, `TimeStamp`, `TimeZone`, `Deleted`, `ShooterDataModel`, `Brivevio_Database`, `ShouldPay`, `AttendanceStatusType`, `Distance`, `ModifiedAt`, `Deployment`) " +
										$"SELECT `Id`, `TimeStamp`, `TimeZone`, `Deleted`, `ShooterDataModel`, `Brivevio_Database`, `ShouldPay`, `AttendanceStatusType`, `Distance`, `ModifiedAt`, `Deployment` " +
										$"FROM WalletTransactionHistory WHERE Id IN (" + where + ")", any: true);
									_ = App.Engine.Database.GetGenericCommand($"DELETE FROM WalletTransactionHistory WHERE Id IN (" + where + ")", any: true);
								}
								break;
							}

						default:
							break;
					}
					return skip;
				}
			}
			catch (Exception e) when (e is IOException or AuthenticationException)
			{
				// IO and authentication failures are not answered on the failing stream; they are
				// rethrown as ReConnectException for the caller.
				throw new ReConnectException();
			}
			catch (Exception e) when (e is Warning w)
			{
				// Warnings are answered under the empty message id and logged with their message
				// only, while other errors also log the stack trace.
				communication.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{BrivevioClientServer.EmptyMessageID}", Data = $"Failed with warning! {w.Message}" }),
				$"Response_{BrivevioClientServer.EmptyMessageID}");
				return ($"{e.Message}", false);
			}
			catch (Exception e)
			{
				communication.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{BrivevioClientServer.EmptyMessageID}", Data = $"Failed! {e.Message}" }),
				$"Response_{BrivevioClientServer.EmptyMessageID}");
				return ($"{e.Message}: {e.StackTrace}", false);
			}
		}

		/// <summary>
		/// Wraps a value in single quotes and doubles embedded quotes, with null becoming an empty
		/// literal; e.g. O'Neil becomes 'O''Neil'.
		/// </summary>
		static string SqlLiteral(string value) => $"'{(value ?? string.Empty).Replace("'", "''")}'";

		/// <summary>
		/// Starts from every local id and removes each one the client sent, leaving ids present
		/// only here. If any remain, a RemoveItems response is sent per 200-step and must be
		/// confirmed, else MissingRequestItemsException is thrown.
		/// </summary>
		void Receive(string tableName, string[] dataRemoteItems, int position, Type type, BrivevioClientServer communication)
		{
			// The local list is the ItemIds from the Id, TimeStamp, ModifiedAt query, or empty
			// when that is null.
			var dataLocalItems = App.Engine.Database.GetGenericCommand<IRequestItems>($"SELECT Id, TimeStamp, ModifiedAt FROM {tableName}", type).ItemIds?.ToList() ?? [];
			foreach (string line in dataRemoteItems)
			{
				// Only exact string matches count, and one local entry is removed per matching
				// remote entry, so duplicates cancel pairwise.
				string local = dataLocalItems.FirstOrDefault(i => i == line) ?? "";
				if (local.Length > 0)
				{
					dataLocalItems.Remove(local);
					continue;
				}
			}

			if (dataLocalItems.Count is not 0)
			{
				string uploadItems = JsonConvert.SerializeObject(new IRequestItems(dataLocalItems, 200));
				// The loop runs once per started block of 200, e.g. 450 leftover ids send Ids 0, 1
				// and 2.
				for (int j = 0; j < dataLocalItems.Count; j += 200)
				{
					var syncAddItemsResponse = new ClientServerRequestResponse(communication.SessionKey!)
					{
						RequestID = $"Response_{nameof(IRequestItems.RemoveItems)}",
						Table = tableName,
						Id = j / 200,
						Data = uploadItems
					};

					if (!communication.MessageReceiveConformation(syncAddItemsResponse))
						throw new MissingRequestItemsException("Server added an item that was not on the client");
				}
			}
		}
	}
}
